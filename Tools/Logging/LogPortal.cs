/*
 * Gives the program one object through which to log under a source name, turning each call into a
 * System.Diagnostics.Trace call that the listeners it registers pick up. The constructor replaces
 * every listener in the process-wide Trace collection with a log listener, and an audit listener
 * joins on the first AddAudit. The listeners are named '<Source> Log' and '<Source> Audit', and
 * AddAudit and Dispose find them by those names. Level methods write 'category|LEVEL|text' with a
 * category, which only the log filter passes, while audit text goes out as an Information event,
 * which only the audit filter passes.
 */
using System;
using System.Text.RegularExpressions;

namespace Norbevik.Tools.Logging
{
    public class LogPortal
    {

        #region "Low-Level Support"

        private string _Source = string.Empty;

        public LogPortal(string Source)
        {
            try
            {
                _Source = Source;
                
                // The collection is shared by the whole process, so this also removes the default
                // listener and any listener an earlier LogPortal added.
                System.Diagnostics.Trace.Listeners.Clear();
                AddListener(LogFilePurpose.Log);
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        private void AddListener(LogFilePurpose purpose)
        {
            LogListener Dev = null;
            LogFilter Policy = null;

            try
            {
                // The same string is the file base name and the listener name, so for source
                // 'Shop' log lines go to files starting 'Shop Log' and audits to 'Shop Audit'.
                Dev = new LogListener(_Source + " " + purpose.ToString());
                Dev.TraceOutputOptions = System.Diagnostics.TraceOptions.None;
                Dev.Name = _Source + " " + purpose.ToString();

                // Both purposes read the same settings file, 'ShopTracing.xml' for source 'Shop'.
                Policy = new LogFilter(_Source, purpose);
                Dev.Filter = Policy;

                System.Diagnostics.Trace.Listeners.Add(Dev);
            }
            catch
            { }
            finally
            {
                Policy = null;
                Dev = null;
            }
        }

        #endregion

        #region "Audit"

        public void AddAudit(string Identifier, string Name, string Value)
        {
            // Joins the three trimmed values with tabs into one audit line; a null argument throws
            // here, outside the try below.
            AddAudit(Identifier.Trim() + "\t" + Name.Trim() + "\t" + Value.Trim());
        }

        public void AddAudit(string Text)
        {
            try
            {
                // created when first needed...
                if (System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Audit.ToString()] == null)
                {
                    AddListener(LogFilePurpose.Audit);
                }

                // Each listener receives this as an Information event; the log filter passes only
                // Verbose events, so the log file does not record it.
                System.Diagnostics.Trace.TraceInformation(Text);
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        #endregion

        #region "Traced Exceptions"

        public void AddDebug(LogCategory TheCategory, string Text)
        {
            try
            {
                // LogThreshold.VERBOSE is written by name, giving for example
                // 'HostLogic|VERBOSE|text'; the filter keeps it only with a VERBOSE threshold and
                // HostLogic among its categories.
                System.Diagnostics.Trace.WriteLine(TheCategory.ToString() + "|" + LogThreshold.VERBOSE + "|" + Text, TheCategory.ToString());
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        public void AddInfo(LogCategory TheCategory, string Text)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(TheCategory.ToString() + "|" + LogThreshold.INFO + "|" + Text, TheCategory.ToString());
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        public void AddWarning(LogCategory TheCategory, string Text)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(TheCategory.ToString() + "|" + LogThreshold.WARNING + "|" + Text, TheCategory.ToString());
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        public void AddError(LogCategory TheCategory, string Text)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(TheCategory.ToString() + "|" + LogThreshold.ERROR + "|" + Text, TheCategory.ToString());
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        public void AddException(LogCategory TheCategory, Exception TheException)
        {
            Match TheMatches = null;
            string Summary = string.Empty;

            try
            {
                // Takes the first stack-trace line shaped 'at Method in X:\path:line N': group 2
                // is the method, 4 the file and 6 the line number. Without file and line
                // information there is no match and those fields are empty. A null StackTrace, as
                // on an exception never thrown, throws here, and nothing is logged for it or its
                // inner exceptions.
                TheMatches = Regex.Match(TheException.StackTrace.Trim(), "(at )(.*)( in )(.{1}:.*)(:line )(.*)");

                Summary = "Type: " + TheException.GetType().ToString() + "\tMessage: " + TheException.Message.ToString() + "\tFile: " + TheMatches.Groups[4].Value.Trim() + "\tMethod: " + TheMatches.Groups[2].Value.Trim() + "\tLine: " + TheMatches.Groups[6].Value.Trim();

                // Inner exceptions are logged innermost first before the outer summary, so in the
                // file they appear ahead of the exception that wraps them.
                if (TheException.InnerException != null)
                {
                    AddException(TheCategory, TheException.InnerException);
                }

                // EXCEPTION messages pass the filter whatever their category, unless the threshold
                // is OFF.
                System.Diagnostics.Trace.WriteLine(TheCategory.ToString() + "|" + LogThreshold.EXCEPTION + "|" + Summary, TheCategory.ToString());
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        #endregion

        #region "Disposal"

        public void Dispose()
        {
            try
            {
                // Each listener is looked up by the name AddListener gave it, then closed,
                // disposed and removed; one never created, such as the audit listener before any
                // AddAudit, is skipped.
                if (System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Log.ToString()] != null)
                {
                    System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Log.ToString()].Close();
                    System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Log.ToString()].Dispose();
                    System.Diagnostics.Trace.Listeners.Remove(System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Log.ToString()]);
                }

                if (System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Audit.ToString()] != null)
                {
                    System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Audit.ToString()].Close();
                    System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Audit.ToString()].Dispose();
                    System.Diagnostics.Trace.Listeners.Remove(System.Diagnostics.Trace.Listeners[_Source + " " + LogFilePurpose.Audit.ToString()]);
                }
            }
            catch (Exception ex)
            {
                ex.Message.Trim();
            }
        }

        #endregion

    }
}
