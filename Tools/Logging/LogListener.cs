/*
 * Writes each accepted trace line to a dated text file in a Logs folder, opening the file,
 * appending one timestamped line and closing it again on every write. LogPortal attaches it to
 * Trace with a LogFilter. A category write goes through the base class, which applies the filter
 * and hands the line back to WriteLine(string) as 'category: message'. _Category carries the
 * category across that hand-off, so the prefix is cut off and the '|' separated fields become tab
 * separated columns.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Norbevik.Tools.Logging
{
    public enum LogCategory { Application, HostLogic, CoreModule, UnattendedModule, STCore, ThirdPartyControl }

    public class LogListener : TextWriterTraceListener
    {
        #region "Low-Level Support"

        /// <summary>
        /// Day the current file name is built for; SetFilePath runs before each write, so the first
        /// write after midnight goes to a new file.
        /// </summary>
        private DateTime _CurrentFileDate;
        private string _File = string.Empty;
        private string _BaseFileName = string.Empty;
        private string _Category = null;

        public LogListener(string LogFile)
        {
            try
            {
                _BaseFileName = LogFile;
                SetFilePath();
            }
            catch
            { }
        }

        public override void Close()
        {
            Flush();
            base.Close();
        }

        public override void Flush()
        {
            base.Flush();
        }

        public override void Write(string message)
        {
            // ignored due to lack of parameters
        }

        public override void Write(string message, string category)
        {
            // ignored due to lack of parameters
        }
            
        public override void WriteLine(string message)
        {
            string[] MessageParts = null;

            try
            {
                // Trace.WriteLine with a category reaches this overload as "category: message".
                // Only such a line has its prefix cut off and its '|' separators turned into tabs.
                if (_Category != null && message.StartsWith(_Category + ": "))
                {
                    // Splits at the first colon only, so colons in the text stay; 'CoreModule:
                    // CoreModule|ERROR|Disk full' is written as the columns 'CoreModule', 'ERROR'
                    // and 'Disk full'.
                    MessageParts = message.Split(new char[] { ':' }, 2);
                    OpenLogAndClose(MessageParts[1].Trim().Replace('|', '\t'));
                }
                else
                {
                    OpenLogAndClose(message);
                }
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
            finally
            {
                Flush();
            }
        }

        public override void WriteLine(string message, string category)
        {
            try
            {
                // Set only for the span of the base call; it is null outside it, so plain
                // WriteLine calls are written unchanged.
                _Category = category;
                base.WriteLine(message, category);
                _Category = null;
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        private void SetFilePath()
        {
            string Location = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            
            // Logs go to a "Logs" folder beside the folder that holds the assembly, one file per
            // base name and day. The folder is made when it is missing.
            Location = Directory.GetParent(Path.GetDirectoryName(Location)).FullName + "\\Logs\\";
            Directory.CreateDirectory(Location);


            try
            {
                if (_CurrentFileDate != System.DateTime.Now.Date)
                {
                    _CurrentFileDate = System.DateTime.Now.Date;
                }

                // A base name of 'Shop Log' gives 'Shop Log ', then the date as yyyy-MM-dd, then
                // '.txt'.
                _File = Location + _BaseFileName + " " + _CurrentFileDate.ToString("yyyy-MM-dd") + ".txt";
            }
            catch
            {
                _File = Location + _BaseFileName + " .txt";
            }
        }

        private void OpenLogAndClose(string Text)
        {
            DateTime TimerStart = DateTime.Now;

            bool GoodToGo = false;

            try
            {
                SetFilePath();

                while (!GoodToGo)
                {
                    try
                    {
                        // The file is opened anew for each line and closed right after, so other
                        // writers can reach it between lines; base.WriteLine is the
                        // TextWriterTraceListener version, writing to Writer without coming back
                        // through this class's WriteLine.
                        Writer = File.AppendText(_File);
                        base.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "\t" + Text);

                        Close();
                        GoodToGo = true;
                    }
                    catch (IOException)
                    {
                        // A locked file is retried every 25 ms for about 250 ms, after which the
                        // line is dropped; any other error drops it at once.
                        if (TimerStart.AddMilliseconds(250) < DateTime.Now)
                        {
                            GoodToGo = true;
                        }
                        else
                        {
                            Thread.Sleep(25);
                        }
                    }
                    catch (Exception)
                    {
                        GoodToGo = true;
                    }
                }
            }
            catch (Exception)
            { }
        }
        #endregion
    }
}
