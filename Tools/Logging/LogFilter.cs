/*
 * Decides, for one listener, whether a trace call reaches its file, using settings read from an
 * XML file named after the source. The constructor reads the file at once. ShouldTrace reads it
 * again once the last successful read is over two minutes old, so setting changes take effect
 * without a restart. An audit filter passes only Information events while auditing is ON, and a
 * log filter passes only Verbose events shaped 'category|LEVEL|text'. A failed read falls back to
 * exceptions only, and any failure while judging a message rejects it.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Collections;
using System.Diagnostics;

namespace Norbevik.Tools.Logging
{
    enum LogFilePurpose { Audit, Log }
    enum LogAuditThreshold { OFF, ON }
    /// <summary>
    /// ShouldTrace compares these by position: a message passes when its level is at or before the
    /// configured threshold, so an OFF threshold rejects EXCEPTION and every later level.
    /// </summary>
    enum LogThreshold { OFF, EXCEPTION, ERROR, WARNING, INFO, VERBOSE }

    class LogFilter : TraceFilter
    {
        #region "Low-Level Support"

        private string _Source = string.Empty;
        private LogFilePurpose _Type = LogFilePurpose.Log;
        private ArrayList _AllowedCategories = new ArrayList();

        /// <summary>
        /// Only a successful read moves this time forward, so once a failed read is two minutes old
        /// every ShouldTrace call tries the file again.
        /// </summary>
        private DateTime _LastSetupCheck = DateTime.Now;
        private LogThreshold _Threshold;
        private LogAuditThreshold _AuditThreshold;

        public LogFilter(string LogSource, LogFilePurpose LogType)
        {
            _Source = LogSource;
            _Type = LogType;
            ReadSetupXML();
        }

        private void ReadSetupXML()
        {
            XmlDocument SetupDoc = null;
            XmlNode MainNode = null;
            XmlTextReader SetupReader = null;
            string Categories = string.Empty;
            string[] Pieces = null;

            try
            {
                SetupDoc = new XmlDocument();
                string Location = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
                Location = Path.GetDirectoryName(Location);
                // Expects '<Source>Tracing.xml' in the assembly's folder, with a root 'tracing'
                // element carrying threshold, auditing and categories attributes.
                SetupReader = new XmlTextReader(Location + "\\" + _Source + "Tracing.xml");
                SetupDoc.Load(SetupReader);
                MainNode = SetupDoc.SelectSingleNode("/tracing");

                // Values are upper-cased before parsing, so 'warning' reads as WARNING; a missing
                // attribute or unknown name throws and lands in the fallback below.
                _Threshold = (LogThreshold)Enum.Parse(typeof(LogThreshold), MainNode.Attributes["threshold"].Value.ToUpper());
                _AuditThreshold = (LogAuditThreshold)Enum.Parse(typeof(LogAuditThreshold), MainNode.Attributes["auditing"].Value.ToUpper());
                Categories = MainNode.Attributes["categories"].Value.Trim();

                // 'Application, CoreModule' yields the entries 'Application' and 'CoreModule'.
                Pieces = Categories.Split(',');

                _AllowedCategories.Clear();
                foreach (string piece in Pieces)
                {
                    _AllowedCategories.Add(piece.Trim());
                }

                _LastSetupCheck = DateTime.Now;
            }
            catch (FileNotFoundException)
            {
                // Without a settings file only EXCEPTION messages are logged and no audit line
                // passes.
                _Threshold = LogThreshold.EXCEPTION;
                _AuditThreshold = LogAuditThreshold.OFF;
                _AllowedCategories.Clear();
            }
            catch (Exception ex)
            {
                ex.Message.Trim();

                _Threshold = LogThreshold.EXCEPTION;
                _AuditThreshold = LogAuditThreshold.OFF;
                _AllowedCategories.Clear();
            }
            finally
            {
                if (SetupReader != null)
                {
                    SetupReader.Close();
                }
            }
        }

        #endregion

        #region "Custom Filter"

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            bool ShouldTrace = false;
            string[] MessageParts = null;
            LogThreshold CurrentThreshold = LogThreshold.OFF;

            try
            {
                if (_LastSetupCheck.AddMinutes(2) < DateTime.Now)
                {
                    ReadSetupXML();
                }

                if (_Type == LogFilePurpose.Audit)
                {
                    if (eventType == TraceEventType.Information && _AuditThreshold > 0)
                    {
                        ShouldTrace = true;
                    }
                }
                else
                {
                    // Verbose is the event type the base listener hands to the filter for
                    // WriteLine with a category, which is how LogPortal's level methods arrive.
                    if (eventType == TraceEventType.Verbose)
                    {
                        // At most three parts, so a '|' inside the text survives; fewer than two
                        // parts or an unknown level throws, and the empty catch leaves the result
                        // false.
                        MessageParts = formatOrMessage.Split(new char[] { '|' }, 3);
                        CurrentThreshold = (LogThreshold)Enum.Parse(typeof(LogThreshold), MessageParts[1].Trim().ToUpper());

                        // With threshold WARNING and categories 'CoreModule': 'CoreModule|ERROR|x'
                        // passes, 'HostLogic|ERROR|x' fails on category, 'HostLogic|EXCEPTION|x'
                        // passes regardless, and 'CoreModule|INFO|x' fails because INFO comes
                        // after WARNING.
                        if (CurrentThreshold <= _Threshold)
                        {
                            if (CurrentThreshold == LogThreshold.EXCEPTION)
                            {
                                ShouldTrace = true;
                            }
                            else if (_AllowedCategories.Contains(MessageParts[0].Trim()))
                            {
                                ShouldTrace = true;
                            }
                        }
                    }
                }
            }
            catch
            { }
      
            return ShouldTrace;
        }

        #endregion
    }
}
