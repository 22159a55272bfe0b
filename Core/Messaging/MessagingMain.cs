/*
 * Stores and looks up voice-message records through named database requests made over the
 * connection inherited from DataMain, and builds the file paths for their audio files. The
 * constructor reads the message root directory from configuration, and every path is built as
 * root\serviceType\messageType\. Each database method connects, sends one or more requests through
 * ProcessRequest, reads the result from DataSetOut, DataRowsOut or NonQueryOut, and disconnects in
 * a finally block; a failed disconnect forces a false result with status Unknown. Name/value pairs
 * queued with AddValue are held in a shared sorted list that AddMessage writes as details of the
 * new message through MessageAppend and then clears, so AddValue calls must come before AddMessage
 * on the same instance. Results come back as a bool, with an enumReturn status through an out
 * parameter.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

using Norbevik.Core.Config;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.Messaging
{
	public class MessagingMain : DataMain
	{
        /// <summary>
        /// Machine key passed to GetConfig together with "Core" and "Messaging"; the root path is
        /// read only from the entry found under these three keys.
        /// </summary>
        private const string MACHINE_GLOBAL = "*Global";
        
		/// <summary>
		/// Status codes returned through out parameters. Some of them stand for stored procedure
		/// return codes, and the mapping depends on the request: "-101" becomes InvalidMessageID in
		/// MessageAppend but InvalidServiceType in AddMessage.
		/// </summary>
		public enum enumReturn
		{
            NoError                       = 0,
            InitFailed                    = 1,
            ReqConfigItemRootDirectoryNotFound  = 2,
            NoRecordsFound                = 3,
            ErrorOnGetUniqueFileName      = 4,
            InvalidServiceType            = 5,
            MessageDetailInsertFailed     = 6,
            InvalidMessageID              = 7,
            UnableToProcessRequest        = 8,
            InsertOfNewRecordFailed       = 9,
            DBLogicError                  = 10,
            InvalidMessageType            = 11,
            MessageDetailRecordAlreadyExist= 12,
            InvalidAttachmentID           = 13,
            MessageInsertFailed           = 14,
            MesasgeUpdateFailed           = 15,
            
            
            Unknown  = 16
		}
		
		/// <summary>
		/// Created in the constructor before any config work, so each catch block in this class can
		/// write to it.
		/// </summary>
		private Log mLog;
		/// <summary>
		/// Receives the status of every log call; each call overwrites it.
		/// </summary>
		private Log.enumReturn mLogRet;

		/// <summary>
		/// Detail pairs waiting to be written, keyed by data name and kept in key order. AddValue
		/// fills it, AddMessage empties it into MessageAppend calls, and ResetValues replaces it
		/// with an empty list.
		/// </summary>
		private SortedList mAddElementArray;

        /// <summary>
        /// Passed to ConfigMain in the constructor and copied into the log before error entries are
        /// written.
        /// </summary>
        private int       mSessionID;
        /// <summary>
        /// Set by AddMessage from the request's messageID output; it is the message that the queued
        /// detail pairs are attached to.
        /// </summary>
        private int       mMessageID;

		/// <summary>
		/// Reads the message root from the global Core/Messaging configuration. Failures are
		/// reported through retValMsg and never thrown, so callers must check it before using the
		/// object. The config lookup runs with the given session ID.
		/// </summary>
		public MessagingMain(int sessionID, string serviceType, out enumReturn retValMsg)
		{
            this.mSessionID     = sessionID;
            // Both start empty, so if configuration fails MessageRoot still builds a path, only
            // without a root: MessageRoot("Voice", "Greeting") gives "\Voice\Greeting\".
            this.mRootDirectory = "";
            this.mServiceType   = "";

            ConfigMain configMain = null;
            retValMsg = enumReturn.NoError;

		    // Creates the pending-pairs list; AddValue would throw a NullReferenceException if
		    // this list were never created.
		    ResetValues();

            string norbevikVersion = null;
            string norbevikReleaseDate = null;
            object configValues = null;
		    
            // The log is built outside the try blocks, so an exception thrown by the Log
            // constructor propagates out of this constructor.
            mLog            = new Log(out mLogRet);
            mLog.Source     = "ellaVio";
            mLog.ServiceType= "Core";
            try
            {
                Norbevik.Core.Config.ConfigMain.enumReturn configRet;
				configRet = Norbevik.Core.Config.ConfigMain.enumReturn.NoError;

                try
                {
                    // configRet is overwritten by the constructor and again by GetConfig but is
                    // not read afterwards; only GetConfig's bool result decides the outcome.
                    configMain = new ConfigMain(mSessionID, out configRet);
				
                    if(configMain.GetConfig(MACHINE_GLOBAL, "Core", "Messaging", out norbevikVersion, out norbevikReleaseDate, out configValues, out configRet))
                    {
                        // The config values must be a SortedList; any other type throws an
                        // InvalidCastException, which the inner catch turns into Unknown.
                        SortedList sortedList = (SortedList)configValues;
                        if(sortedList.ContainsKey("Message Root Path"))
                        {
                            // Trailing backslashes and spaces are trimmed so that appending "\"
                            // later gives a single separator, e.g. "D:\Msgs\ " becomes "D:\Msgs".
                            // The service type is stored only on this branch, so it stays empty
                            // whenever the root path is missing.
                            this.mRootDirectory       = System.Convert.ToString(sortedList["Message Root Path"]).TrimEnd(new char[]{'\\',' '});
                            this.mServiceType         = serviceType;
                        }
                        else
                        {
                            retValMsg = enumReturn.ReqConfigItemRootDirectoryNotFound;
                            mLog.LogEvent("ellaVio looking for ConfigItem--Installation Directory", out mLogRet);
                        }
                    }
                    else
				    {
					    retValMsg = enumReturn.InitFailed;
				    }
                }
                catch(Exception e)
                {
                    mLog.LogDebug(e, out mLogRet);
                    retValMsg = enumReturn.Unknown;
                }
                finally
                {
                    // Runs whether the lookup succeeded, failed or threw, so the config object is
                    // released on every path.
                    if(configMain != null) 
                        configMain.Dispose();

                }
            }
            catch
            {
                // Reached only by exceptions the inner catch does not handle, such as those thrown
                // by configMain.Dispose or by the LogDebug call.
                mLog.LogEvent("Session.SystemLogin failed in ellaVio", out mLogRet);
                retValMsg = enumReturn.Unknown;
            }
		}

        private string mRootDirectory;
		
		private string mServiceType;
        

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public override void Dispose()
        {
            // Releases only the log. Setting it to null makes a repeated Dispose call skip it, and
            // any exception raised while disposing the log is swallowed.
            try
            {
                try
                {
                    if (mLog != null)
                    {
                        mLog.Dispose();
                        mLog = null;
                    }
                }
                catch { }
            }
            finally
            {
                // Suppressing finalization here means the finalizer runs only for instances that
                // were never disposed explicitly.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Safety net that calls Dispose when the object is collected without being disposed.
        /// </summary>
        ~MessagingMain()
        {
            Dispose();
        }
        /// <summary>
        /// Name of the service making the log entry
        /// </summary>
        public new string ServiceType
        {
            get { return mServiceType; }
            set { mServiceType = value; }
        }

        /// <summary>
        /// SessionID - needed for Logging
        /// </summary>
        public new int SessionID
        {
            get { return mSessionID; }
            set { mSessionID = value; }
        }


        /// <summary>
        /// Pure string building with no database call. It uses the serviceType argument rather than
        /// mServiceType: root "D:\Msgs", "Voice", "Greeting" gives "D:\Msgs\Voice\Greeting\".
        /// </summary>
        public string MessageRoot(string serviceType, string messageType)
        {
            return (mRootDirectory)+"\\"+serviceType+"\\"+messageType+"\\";
        }

        /// <summary>
        /// Matches the ".wav" that GetFileName appends and the "wav" fileExt that AddMessage sends.
        /// </summary>
        public string MessageExt
        {
            get { return (".wav"); }
        }

		/// <summary>
		/// Discards every queued pair. It is called by the constructor, at the end of AddMessage,
		/// when a detail append fails, and by MessageAppend when an exception occurs.
		/// </summary>
		public void ResetValues()
		{
			mAddElementArray = new SortedList();
		}

		/// <summary>
		/// SortedList.Add throws an ArgumentException for a name already queued and an
		/// ArgumentNullException for a null name. Values wait here until the next AddMessage call.
		/// </summary>
		public void AddValue(string dataName, string dataValue)
		{
			mAddElementArray.Add(dataName, dataValue);
		}

		/// <summary>
		/// Convenience overload that runs the lookup below and discards the record ID.
		/// </summary>
		public bool GetMessage(string confirmationNo, out string fileName, out enumReturn retValMsg)
		{
            int recordID = 0;
            return GetMessage(confirmationNo, out fileName, out recordID, out retValMsg);
		}

        /// <summary>
        /// Looks a message up by confirmation number alone. The first returned row gives FileName
        /// and MessageID; when ProcessRequest fails, the method returns false with the status still
        /// NoError, so callers must check the bool.
        /// </summary>
        public bool GetMessage(string confirmationNo, out string fileName, out int recordID, out enumReturn retValMsg)
        {
            fileName = string.Empty;
            retValMsg = enumReturn.NoError;
            recordID = 0;

            dmEnumReturn retVal = new dmEnumReturn();
            bool returnValue = false;

            try
            {
                // The connect result is not checked here; the outcome depends on ProcessRequest
                // and Disconnect.
                base.Connect(out retVal);

                SortedList paramSL = new SortedList();
                // The case-insensitive comparer lets output parameter names be matched regardless
                // of letter case.
                SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());

                paramSL.Add("confirmationNo"  , confirmationNo);

                returnValue = this.ProcessRequest("MessageGetItem", paramSL, DataReturn.AsDataSet, "Message", ref paramOutSL, out retVal);

                if(returnValue)
                {
                    DataSet ds = base.DataSetOut;
                    if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        DataRow dr = dt.Rows[0];
                        fileName = dr["FileName"].ToString();
                        // The unboxing cast requires MessageID to come back as an Int32; any other
                        // type throws, and the catch reports Unknown.
                        recordID = (int)dr["MessageID"];
                        dt.Dispose();
                    }
                    else
                    {
                        retValMsg = enumReturn.NoRecordsFound;
                    }
                    ds.Dispose();
                }
            }
            catch(Exception e)
            {
                mLog.LogEvent(e, out mLogRet);
                retValMsg = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                // Runs on every path, including after an exception, and a failed disconnect
                // overrides a successful result.
                if(!base.Disconnect(out retVal))
                {
                    retValMsg = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a one-table DataSet named "AllMessages" in which every detail DataName becomes a
        /// string column. It takes three steps: fetch messages whose primary detail (dataName =
        /// messageType) has the given value, fetch all their details in one request, then flatten
        /// the details onto the message rows.
        /// </summary>
        public bool GetMessage(string primaryDataValue, string messageType, out DataSet messagesOut, out enumReturn retValMsg)
        {
            messagesOut                        = null;
            retValMsg                          = enumReturn.NoError;

            dmEnumReturn retVal = new dmEnumReturn();
            bool returnValue = false;

            try
            {
                base.Connect(out retVal);

                SortedList paramSL = new SortedList();
                SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());
				
                paramSL.Add("serviceType"    , mServiceType);
                paramSL.Add("messageType"    , messageType);
                paramSL.Add("displayName"    , ""                );
                paramSL.Add("dataName"       , messageType       );
                paramSL.Add("dataValue"      , primaryDataValue  );
				
                returnValue = this.ProcessRequest("MessageGetItem", paramSL, DataReturn.AsDataSet, "Message", ref paramOutSL, out retVal);
				
                if(returnValue)
                {
                    DataSet ds = base.DataSetOut;
                    // Copied because a DataTable can belong to only one DataSet; adding the
                    // original to messagesOut would throw.
                    DataTable messageDT = ds.Tables[0].Copy();
                    
                    messagesOut = new DataSet();
                    
                    messagesOut.Tables.Add(messageDT);
                    
                    messageDT.Dispose();
                    ds.Dispose();

                    // Builds the XML list of IDs for the detail request: messages 7 and 9 give
                    // "<Root><Message MessageID='7'/><Message MessageID='9'/></Root>". With no
                    // messages the result is just "<Root></Root>".
                    string messageIDs = "<Root>";
                    foreach(DataRow drMessage in messagesOut.Tables[0].Rows)
                    {
                        messageIDs += "<Message MessageID='" + drMessage["MessageID"].ToString() + "'/>";
                    }

                    messageIDs += "</Root>";
                    paramSL.Clear();
                    paramOutSL.Clear();
                    paramSL.Add("xmlText", messageIDs);
                    returnValue = this.ProcessRequest("MessageGetDetailsByIDs", paramSL, DataReturn.AsDataSet, "MessageDetails", ref paramOutSL, out retVal);

                    if (returnValue)
                    {
                        ds = base.DataSetOut;
                        if (ds.Tables.Count > 0)
                        {
                            DataTable detailDT = ds.Tables[0].Copy();
                            messagesOut.Tables.Add(detailDT);
                            // Relates the two tables by their first columns. Adding the relation
                            // also adds constraints, so a duplicate parent key or a detail key
                            // with no parent throws, and the catch turns that into Unknown.
                            messagesOut.Relations.Add("myRelation", messagesOut.Tables[0].Columns[0], messagesOut.Tables[1].Columns[0]);
                            detailDT.Dispose();
                        }
                        ds.Dispose();
                    }
                    
                    // The copy becomes the flattened output, while messagesOut is kept to walk the
                    // relation below.
                    DataSet messageDS = new DataSet("AllMessages");
                    DataTable messageTable = messagesOut.Tables[0].Copy();
                    messageDS.Tables.Add(messageTable);
                    messageTable.Dispose();

                    //create table columns from datanames
                    ArrayList dataNames = new ArrayList();
                    // Adds one string column per distinct DataName, in the order the names first
                    // appear among the detail rows.
                    foreach (DataRow drDetail in messagesOut.Tables[1].Rows)
                    {
                        if (!dataNames.Contains(drDetail["DataName"]))
                        {
                            dataNames.Add(drDetail["DataName"].ToString());
                            DataColumn detailColumn = new DataColumn();
                            detailColumn.DataType = System.Type.GetType("System.String");
                            detailColumn.ColumnName = drDetail["DataName"].ToString();
                            detailColumn.ReadOnly = false;
                            detailColumn.Unique = false;
                            messageTable.Columns.Add(detailColumn);
                            detailColumn.Dispose();
                        }
                    }

                    //put data into columns and into new datasource

                    foreach (DataRow newRow in messagesOut.Tables[0].Rows)
                    {
                        // For each detail of each message, finds the output row with the same
                        // MessageID (compared as text) and writes DataValue into the column named
                        // by DataName. For example, detail (Extension, "204") on message 7 sets
                        // row 7's Extension to "204".
                        foreach (DataRow drSelect in newRow.GetChildRows(messagesOut.Relations[0]))
                        {
                            foreach (DataRow tableRow in messageTable.Rows)
                            {
                                if (tableRow["MessageID"].ToString() == newRow["MessageID"].ToString())
                                {
                                    // When a message has two details with the same DataName, the
                                    // later one overwrites the earlier.
                                    tableRow[drSelect["DataName"].ToString()] = drSelect["DataValue"].ToString();
                                }
                            }
                        }
                    }

                    // The two-table set is released, and the caller receives only the flattened
                    // set.
                    messagesOut.Dispose();
                    messagesOut = messageDS;
                }
                else
                {
                    // Reached when the first request fails: an error entry is logged, and the
                    // method returns false with the status still NoError.
                    mLog.Source        = "ralmefenMessage - GetMessage";
                    mLog.ServiceType   = mServiceType;
                    mLog.SessionID     = mSessionID;
                    mLog.LogDebug(Log.LogDebugEnum.Error,out mLogRet);
                    returnValue = false;
                }
            }
            catch(Exception e)
            {
                mLog.LogEvent(e, out mLogRet);
                retValMsg = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if(!base.Disconnect(out retVal))
                {
                    retValMsg = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the full path of a new audio file whose base name comes from the database. It
        /// uses the serviceType argument, not mServiceType, and neither creates the directory nor
        /// checks for the file.
        /// </summary>
        public bool GetFileName(string serviceType, string messageType, 
                                out string filePathOut, out enumReturn retValMsg)
        {
            filePathOut = string.Empty;
            bool returnValue;

            dmEnumReturn retVal = new dmEnumReturn();

            //The reason i am calling stored procedure here to assign a name
            //is becuase i don't generate unique id out of IIS  that may lead to
            //possible mutiple request of the same time.  It's not impossible
            //to make it sequentially at this level but rather than doing it
            //from here, it is better to make it at DB level
            SortedList paramSL    = new SortedList();
            SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());

            try
            {
                retValMsg = enumReturn.NoError;

                // Provisional value, so that a failed request still leaves the directory part in
                // filePathOut.
                filePathOut        = mRootDirectory+"\\"+serviceType+"\\"+messageType+"\\";

                paramSL.Clear();
                paramOutSL.Clear();
                base.Connect(out retVal);

                // Sends no parameters; the first column of the first returned row is the name. A
                // value of "10452" gives "D:\Msgs\Voice\Greeting\10452.wav".
                returnValue = this.ProcessRequest("GetUniqueFileName", paramSL, DataReturn.AsDataRows, "none", ref paramOutSL, out retVal);

                if(returnValue)
                {
                    DataRowCollection drc = base.DataRowsOut;
                    if(drc.Count > 0)
                    {
                        DataRow dr;

                        dr                 = drc[0];
                        filePathOut        = mRootDirectory+"\\"+serviceType+"\\"+messageType+"\\"+dr[0].ToString()+".wav";

                        returnValue = true;
                    }
                    else
                    {
                        // An empty row set is the only case reported as ErrorOnGetUniqueFileName;
                        // a failed request returns false with the status still NoError.
                        retValMsg = enumReturn.ErrorOnGetUniqueFileName;
                        returnValue = false;
                    }
                }
                else
                {
                    returnValue = false;
                }
            }
            catch(Exception e)
            {
                mLog.LogEvent(e, out mLogRet);
                retValMsg = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if(!base.Disconnect(out retVal))
                {
                    retValMsg = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the target delete date of one message. A failed request is logged and returns
        /// false, while the status stays NoError.
        /// </summary>
        public bool UpdateMessageTargetDeleteDate(int messageRequestID, DateTime targetDeleteDate, out enumReturn retValMsg)
        {
            retValMsg = enumReturn.NoError;

            dmEnumReturn retVal = new dmEnumReturn();
            bool returnValue = false;

            try
            {
                base.Connect(out retVal);

                SortedList paramSL = new SortedList();
                SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());

                paramSL.Add("messageID"       , messageRequestID);
                // DateTime.ToString() formats the date using the current culture, so the text sent
                // depends on the culture of the running thread.
                paramSL.Add("targetDeleteDate", targetDeleteDate.ToString());

                returnValue = this.ProcessRequest("MessageUpdateTargetDelete", paramSL, DataReturn.AsDataSet, "Message", ref paramOutSL, out retVal);

                if(returnValue)
                {
                    returnValue = true;
                }
                else
                {
                    mLog.Source        = "ellaVio - MessageUpdateTargetDeleteDate";
                    mLog.ServiceType   = mServiceType;
                    mLog.SessionID     = mSessionID;
                    mLog.LogDebug(Log.LogDebugEnum.Error,out mLogRet);
                    returnValue = false;
                }
            }
            catch(Exception e)
            {
                mLog.LogEvent(e, out mLogRet);
                retValMsg = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if(!base.Disconnect(out retVal))
                {
                    retValMsg = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds one name/value detail to an existing message. Unlike the other methods, it returns
        /// InitFailed without attempting the request when Connect fails.
        /// </summary>
        public bool MessageAppend(
                                     int             messageID
                                    ,string          dataName
                                    ,string          dataValue
									,out enumReturn retValMsgDetail
                                 )
		{
            dmEnumReturn retVal = dmEnumReturn.NoError;
			bool returnValue = true;

			retValMsgDetail = enumReturn.NoError;
			
            // If this connect fails, neither the try block nor the Disconnect in its finally runs.
            if(!(Connect(out retVal)))
            {
                returnValue        = false;
				retValMsgDetail = enumReturn.InitFailed;
            }

            if(returnValue)
            {
                try
                {
                    SortedList paramSL = new SortedList();

                    paramSL.Add("dataName", dataName);
                    paramSL.Add("dataValue", dataValue);
                    // The message ID is sent as text, while AddMessage sends logID as an int.
                    paramSL.Add("messageID", messageID.ToString());

                    SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());

                    returnValue = this.ProcessRequest("MessageDetailAddItem", paramSL, DataReturn.AsNonQuery, "Message", ref paramOutSL, out retVal);

                    // A failed request that produced no RETURN_VALUE is reported as
                    // UnableToProcessRequest. If the request failed but did return a code, the
                    // code mapping below runs instead.
                    if(!returnValue && !paramOutSL.ContainsKey("RETURN_VALUE"))
                    {
						retValMsgDetail  = enumReturn.UnableToProcessRequest;
						returnValue = false;						
                    }
                    else
                    {
                        // A negative return code is mapped below; a detail that inserted no row
                        // is reported as InsertOfNewRecordFailed.
                        if(base.NonQueryOut > 0 || !returnValue)
                        {
							if(paramOutSL.ContainsKey("RETURN_VALUE"))
							{
                                // The cast expects RETURN_VALUE to be a string; any other type
                                // throws and ends in the catch below. Trace: a false request with
                                // "-110" gives MessageDetailInsertFailed, while a false request
                                // with an unlisted code keeps status NoError and returns false.
                                switch(((string)paramOutSL["RETURN_VALUE"]))
                                {
                                    case "0":
                                        retValMsgDetail = enumReturn.NoError;
                                        break;
                                    case "-101":
                                        // Invalid messageID
                                        retValMsgDetail  = enumReturn.InvalidMessageID;
                                        returnValue = false;						
                                        break;
                                    case "-110":
                                        // Messagedetail not created
                                        retValMsgDetail  = enumReturn.MessageDetailInsertFailed;
                                        returnValue = false;						
                                        break;
                                    default:
                                        break;
                                }
							}
							else
							{
                                //Default to this message, appears to be only intance
                                //this message would be called
                                retValMsgDetail  = enumReturn.InsertOfNewRecordFailed;
                                returnValue = false;
														
							}
                        }
                        else
                        {
                            retValMsgDetail  = enumReturn.InsertOfNewRecordFailed;
                            returnValue = false;
                        }
                        
                    }
                }
                catch(Exception e)
                {
                    // The exception is logged through DataMain, and the queued pairs are cleared,
                    // including any that AddMessage is still iterating over.
                    retVal = dmEnumReturn.Unknown;
                    ResetValues();
                    base.LogEvent(e);
                    returnValue = false;
                }
                finally
                {
                    if(!(Disconnect(out retVal)))
                    {
						retValMsgDetail        = enumReturn.Unknown;
                        returnValue = false;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Inserts a message row with its primary detail, then appends each queued AddValue pair as
        /// a further detail. The queue is cleared before the method returns, on every path that
        /// does not throw from the final Disconnect.
        /// </summary>
        public bool AddMessage(
                                  int             logID
                                 ,string          messageType
                                 ,string          displayName
                                 ,string          fileName
                                 ,string          primaryDataValue
                                 ,DateTime        targetDelete
                                 ,out enumReturn  retValMsg
                              )
        {
            retValMsg   = enumReturn.NoError;

            dmEnumReturn retVal = dmEnumReturn.NoError;

            SortedList paramSL = new SortedList();
            SortedList paramOutSL = new SortedList(new CaseInsensitiveComparer());

            bool returnValue = false;

            string returnValueAsString;
            
            int i;
            bool detailAppended;

            try
            {
                base.Connect(out retVal);

                paramSL.Add("messageType"          , messageType                                 );   
                paramSL.Add("fileName"             , fileName                                    );   
                // The extension is fixed to "wav", matching MessageExt.
                paramSL.Add("fileExt"              , "wav"                                       );   
                paramSL.Add("displayName"          , displayName                                 );   
                paramSL.Add("serviceType"          , mServiceType                                );
                paramSL.Add("logID"                , logID                                       );

                paramSL.Add("dataName"             , messageType                                 );   
                paramSL.Add("dataValue"            , primaryDataValue                            );   
                // Marks the dataName/dataValue pair sent with this request as the message's
                // primary detail, the one the primary-value GetMessage overload searches by.
                paramSL.Add("primaryDataValueYN"   , "1"                                         );   
                paramSL.Add("targetDeleteDate"     , targetDelete                                );
                // Sent as "0"; the ID of the new message is read back from the messageID output
                // parameter.
                paramSL.Add("messageID"            , "0");

                returnValue = ProcessRequest("MessageAddItem", paramSL, DataReturn.AsNonQuery, "Message", ref paramOutSL, out retVal);

                // Entered when the request succeeded or the database returned a code. Otherwise,
                // an error entry is logged and false is returned with the status still NoError.
                if(returnValue || paramOutSL.ContainsKey("RETURN_VALUE"))
                {
                    // A failed request or a zero or negative affected-row count means nothing was
                    // inserted; a negative return code then sets the status below.
                    if(!returnValue || base.NonQueryOut <= 0)
                    {
						retValMsg = enumReturn.InsertOfNewRecordFailed;
                        returnValue = false;						
                    }
                    else if(paramOutSL.Count > 0)
                    {
                        // Convert.ToInt32 turns a missing (null) messageID into 0. The value is
                        // kept so that the detail appends below attach to this message.
                        mMessageID = Convert.ToInt32(paramOutSL["messageID"]);
                        
                        // The cast expects fullPathOut to be a string. An empty path sets
                        // DBLogicError.
                        if((string)paramOutSL["fullPathOut"] == "")
                        {
                            //trap error case that is not protected
							retValMsg = enumReturn.DBLogicError;
                        }
                        else
                        {
                            returnValue = true;
                        }
                    }
                    else
                    {
						retValMsg = enumReturn.InsertOfNewRecordFailed;
                        returnValue = false;
                    }

                    // A listed negative return code overrides the status set above. A "0" or a
                    // code not listed here keeps the earlier status.
                    if(paramOutSL.ContainsKey("RETURN_VALUE"))
					{
						returnValueAsString =(string)paramOutSL["RETURN_VALUE"];

						switch(returnValueAsString)
						{
							case "0":
								break;
							case "-101":
								retValMsg = enumReturn.InvalidServiceType;
								returnValue = false;						
								break;
							case "-103":
								retValMsg = enumReturn.InvalidAttachmentID;
								returnValue = false;						
								break;
							case "-104":
								retValMsg = enumReturn.MessageDetailRecordAlreadyExist;
								returnValue = false;						
								break;
							case "-105":
								retValMsg = enumReturn.InvalidMessageType;
								returnValue = false;						
								break;
							case "-110":
								retValMsg = enumReturn.MessageInsertFailed;
								returnValue = false;						
								break;
							case "-111":
								retValMsg = enumReturn.MesasgeUpdateFailed;
								returnValue = false;						
								break;
						} 
						
					}
					
					// The queued pairs are appended in key order: AddValue("B","2") then
					// AddValue("A","1") appends A first. Each MessageAppend call overwrites
					// retValMsg, so after full success the status is that of the last append.
					if(returnValue==true)
					{
                        detailAppended = false;

                        if(mAddElementArray.Count>0)
                        {
						    for(i=0;i<mAddElementArray.Count;i++)
						    {
							    detailAppended = MessageAppend(
															mMessageID
														   ,mAddElementArray.GetKey(i).ToString()
														   ,mAddElementArray.GetByIndex(i).ToString()
														   ,out retValMsg
														);
                                if(!(detailAppended))
                                {
                                    mLog.Source        = "ralmefenMessage-AddMessage";
                                    mLog.ServiceType   = mServiceType;
                                    mLog.SessionID     = mSessionID;
                                    mLog.LogDebug(Log.LogDebugEnum.Error,out mLogRet);
                                    // Clearing the queue here matters because the return skips the
                                    // ResetValues at the end of the method. The return still runs
                                    // the finally block, so Disconnect is called.
                                    ResetValues();
                                    return(false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    mLog.Source        = "ralmefenMessage - AddMessage";
                    mLog.ServiceType   = mServiceType;
                    mLog.SessionID     = mSessionID;
                    mLog.LogDebug(Log.LogDebugEnum.Error,out mLogRet);
                    returnValue = false;
                }

            }
            catch(Exception e)
            {
                // An exception does not skip the final ResetValues, because the catch completes
                // normally.
                mLog.LogEvent(e, out mLogRet);
                retValMsg = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if(!base.Disconnect(out retVal))
                {
                    retValMsg = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            // Clears the queue so that pairs given for one message never carry over into the next
            // AddMessage call.
            ResetValues();
            return returnValue;
        }
	}
}
