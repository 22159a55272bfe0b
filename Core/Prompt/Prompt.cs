/*
 * Keeps an in-memory list of prompt records for one session. Callers add prompts either as
 * ready-made structs or from separate fields, and the field-based path also builds a relative .wav
 * path. Failed adds are logged through the session's log object and return false. PromptsReset
 * swaps in a new list, and Dispose releases the log and drops the list.
 */
using System;
using System.Collections;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.Prompt
{
    public class Prompt
    {
        /// <summary>
        /// One prompt entry. FilePath is filled only by the field-based AddPrompt, and Phonetic is
        /// never set in this class.
        /// </summary>
        public struct PromptStruct
        {
            public string Name;
            public string Text;
            public string FilePath;
            public string Number;
            public string Category;
            public string Language;
            public string ServiceType;
            public string Phonetic;
            public int PromptID;
        }

        #region Return Type Declarations
        /// <summary>
        /// Status reported through the out parameter of AddPrompt. This class only ever assigns
        /// NoError or Unknown.
        /// </summary>
        public enum enumReturn
        {
            NoError = 0,
            
            //Errors
            ReqPropertyNotSet = 1,
            InsertOfNewRecordFailed = 2,
            SessionInvalid = 3,
            Unknown = 99
        }
        #endregion

        #region Contructor/Dispose

        public Prompt(int sessionID)
        {
            // The list is created before the try block, so it exists even if log setup throws.
            mPromptArray = new ArrayList();

            try
            {
                mSessionID = sessionID;
                mLog = new Log(out mLogRet);
                mLog.SessionID = sessionID;
                mLog.Source = "ralmefenCodes";
                mLog.ServiceType = "Core";
            }
            catch (Exception err)
            {
                mLog.LogDebug(err, out mLogRet);
            }
        }

        /// <summary>
        /// Cleanup exceptions are swallowed. The null check on mLog keeps repeated calls from
        /// disposing the log twice.
        /// </summary>
        public void Dispose()
        {
            try
            {
                mPromptArray = null;
                if (mLog != null)
                {
                    mLog.Dispose();
                    mLog = null;
                }
            }
            catch{}
            finally
            {
                System.GC.SuppressFinalize(this);
            }
        }

        ~Prompt()
        {
            Dispose();
        }
        #endregion

        #region Variables
        private int mSessionID;
        private Log mLog;
        private Log.enumReturn mLogRet;
        private ArrayList mPromptArray;
        #endregion Variables

        #region Methods
        /// <summary>
        /// Replaces the list rather than clearing it, so a list obtained earlier through Prompts
        /// keeps its old entries.
        /// </summary>
        public void PromptsReset()
        {
            mPromptArray = new ArrayList();
        }

        /// <summary>
        /// Returns the live list, so callers can change it directly. It is null after Dispose.
        /// </summary>
        public ArrayList Prompts
        {
            get{return mPromptArray;}
        }

        /// <summary>
        /// Stores the struct exactly as given, and no FilePath is computed.
        /// </summary>
        public virtual bool AddPrompt(Prompt.PromptStruct p)
        {
            try
            {
                mPromptArray.Add(p);
                return true;
            }
            catch (Exception err)
            {
                mLog.LogDebug(err, out mLogRet);
                return false;
            }
        }

        public virtual bool AddPrompt(string promptName, string promptText, string promptNumber, 
                                     string category, string language, string serviceType, 
                                     int promptID, out Prompt.enumReturn functionReturn)
        {
            bool addPrompt = false;

            functionReturn = Prompt.enumReturn.NoError;
            PromptStruct newPrompt = new PromptStruct();

            newPrompt.Name = promptName;
            newPrompt.Text = promptText;
            newPrompt.Number = promptNumber;
            newPrompt.Category = category;
            newPrompt.Language = language;
            newPrompt.ServiceType = serviceType;
            newPrompt.PromptID = promptID;
            // Builds serviceType\language\category\promptName.wav. For example, "svc", "en",
            // "menu" and "welcome" give svc\en\menu\welcome.wav. The 200 is only the initial
            // capacity.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(200);
            sb.Append(serviceType);
            sb.Append(@"\");
            sb.Append(language);
            sb.Append(@"\");
            sb.Append(category);
            sb.Append(@"\");
            sb.Append(promptName);
            sb.Append(".wav");
            newPrompt.FilePath = sb.ToString();
            try
            {
                mPromptArray.Add(newPrompt);
                addPrompt = true;
            }
            catch (Exception err)
            {
                mLog.LogDebug(err, out mLogRet);
                // A failed add returns false with Unknown. A successful one returns true with
                // NoError.
                functionReturn = Prompt.enumReturn.Unknown;
            }
            return (addPrompt);
        }
        #endregion
    }


}
