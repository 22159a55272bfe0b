/*
 * Loads the inspector staff list when an object is built, keeps it in StaffList, and adds or
 * deletes inspectors through stored procedures. Each database method follows the same pattern:
 * Connect, run one ProcessRequest or ProcessSQLRequest, then call Disconnect in a finally block. A
 * failed Disconnect overrides any earlier result with DisconnectFailed. Results come back as a
 * bool plus an enumReturn out parameter, and exceptions are written to mLog, which the constructor
 * creates before the first load. GetSubsetList connects with a separate configuration file and
 * reloads the default one afterward.
 */
using System;
using System.Collections;
using System.Data;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.StaffDirectory
{
    /// Summary description for InspectorStaffMain.
    public class InspectorStaffMain : DataMain
    {
        #region Declares
        /// <summary>
        /// Cached inspector list. The constructor's load fills it and each successful add replaces
        /// it; it stays null if the first load failed.
        /// </summary>
        private DataSet mStaffList;
        /// <summary>
        /// Receives the data layer's code from every Connect, request and Disconnect call. Each
        /// call overwrites it, and none of these codes reaches the caller.
        /// </summary>
        private dmEnumReturn mRetValDM;
        private int mSessionID;
        private Log mLog;
        /// <summary>
        /// Status from each Log call; each call overwrites it.
        /// </summary>
        private Log.enumReturn mLogRet;
        private string mServiceType;
        #endregion


        #region Properties
        public DataSet StaffList{ get{return mStaffList;}}
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the session, creates the log and then loads the list, in that order, because the
        /// load's catch block writes to mLog. The caller sees only NoError or Unknown: a failed
        /// load or any exception gives Unknown, and the load's specific code stays in the local
        /// enumRetVal.
        /// </summary>
        public InspectorStaffMain(int sessionID,string serviceType, out InspectorStaffMain.enumReturn retVal)
        {
            mServiceType = string.Empty;

            try
            {
                retVal = enumReturn.NoError;
                enumReturn enumRetVal = enumReturn.NoError;
                mSessionID=sessionID;
                mServiceType = serviceType;
                mLog = new Log(out mLogRet);
                mLog.Source = "InspectorStaffMain";
                mLog.ServiceType="Core";
                bool bRet = GetInspectorStaffInformation(out enumRetVal);
                if(!bRet)
                    retVal = enumReturn.Unknown;
            }
            catch{ retVal = enumReturn.Unknown; }
        }
      
        #endregion

        #region Enums
        /// <summary>
        /// Result codes returned through the out parameters. The values are set explicitly, so
        /// casting to int gives fixed numbers, for example 8 for DBStoredProcFailed and 99 for
        /// Unknown.
        /// </summary>
        public enum enumReturn
        {
            NoError = 0,
            Ambiguous = 1,
            ConnectFailed = 2,
            ProcessRequestFailed = 3,
            DisconnectFailed = 4,
            ResetFailed = 5,
            RequiredSessionIDNotSupplied = 6,
            DuplicateRecord = 7,
            DBStoredProcFailed = 8,
            NoRecordFound = 9,
            Unknown = 99
        }
        #endregion

        #region IDisposable Support
        ///	Dispose of this object.
        public override void Dispose()
        {
			try
			{
                // Disposes the log once and sets the field to null, so a later call from the
                // finalizer skips it. The data methods log through mLog in their catch blocks, so
                // call them only before Dispose.
                if (mLog != null)
                {
                    mLog.Dispose();
                    mLog = null;
                }
			}
			catch{}
			finally
			{
				// Runs even if disposing the log throws, so the finalizer is suppressed after any
				// explicit Dispose.
				System.GC.SuppressFinalize(this);
			}
        }
			
		
        ///	deallocate memory for this object.
        ~InspectorStaffMain()
        {
            // Reached only when Dispose was never called, since Dispose suppresses finalization.
            Dispose();
        }
		
        #endregion

        #region InspectorstaffMain functions
        /// Load the inspector staff list and cache it for this instance of the class.

        bool GetInspectorStaffInformation(out enumReturn retVal)
        {
            const string PROC_NAME = "InspectorStaffMain.GetInspectorStaffInformation";

            bool bRet = true;
            retVal = enumReturn.NoError;
            try
            {
                // When Connect fails no request is made, but the finally block still calls
                // Disconnect.
                if (!Connect(out mRetValDM))
                {
                    bRet = false;
                    retVal = enumReturn.ConnectFailed;
                }
                else
                {
                    SortedList siRequestParameters = new SortedList(new CaseInsensitiveComparer());
                    // Case-insensitive keys let RETURN_VALUE and messageOut be found whatever
                    // casing the data layer uses.
                    SortedList siReturnParameters = new SortedList(new CaseInsensitiveComparer());

                    // Runs InspectorStaffGetItem with no parameters and asks for a DataSet whose
                    // table is named StaffList; the result is read from DataSetOut.
                    if (!ProcessRequest("InspectorStaffGetItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRet = false;
                    }
                    else
                    {
                        //save staff recordset for future use.
                        mStaffList = DataSetOut;


                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                // Runs on every path, so a failed Disconnect turns even a successful load into
                // false with DisconnectFailed.
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the subset list from the database named in DataManagerConfigIHH.xml rather than
        /// through the default connection. On success subSetDS holds the query result; on failure
        /// it is the empty DataSet created at the start.
        /// </summary>
        public bool GetSubsetList(out DataSet subSetDS, out enumReturn retVal)
        {
            const string PROC_NAME = "InspectorStaffMain.GetSubsetList";

            bool bRet = true;
            subSetDS = new DataSet();
            retVal = enumReturn.NoError;
            try
            {
                // Builds the config path from the systemroot environment variable, for example
                // C:\Windows gives C:\Windows\DataManagerConfigIHH.xml. If the variable is unset,
                // null plus a backslash gives \DataManagerConfigIHH.xml, at the root of the
                // current drive.
                string strfullname=System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("systemroot")+@"\", System.IO.Path.GetFileName("DataManagerConfigIHH.xml"));
                if (!Connect(strfullname,out mRetValDM))
                {
                    bRet = false;
                    retVal = enumReturn.ConnectFailed;
                }
                else
                {
                    SortedList siRequestParameters = new SortedList(new CaseInsensitiveComparer());
                    SortedList siReturnParameters = new SortedList(new CaseInsensitiveComparer());
                    // Every row gets a constant Selected value of 0 next to its id and name.
                    string qryText = "Select subset_id, 0 as Selected, Subset_name from hh_subset";

                    // Sends the query text directly instead of calling a stored procedure, and
                    // names the result table Subsetlist.
                    if (!ProcessSQLRequest(qryText, DataReturn.AsDataSet,
                        "Subsetlist", out mRetValDM))
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRet = false;
                    }
                    else
                    {
                        //save subset recordset for future use.
                        subSetDS = DataSetOut;

                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                // Disconnect comes before the config reload below, so the IHH connection is closed
                // while its settings are still loaded.
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }

                // The connection string now holds the IHH keys: load the default ones
                // again, so later calls on this object reach the default database.

                LoadConfig(null, out mRetValDM);
            }

            return bRet;
        }

        /// <summary>
        /// Sends all seven InspectorStaffMember fields to InspectorStaffAddItem and, on success,
        /// replaces StaffList with the list the procedure returns. A null staffMember throws inside
        /// the try, so the connection is still closed and the result is Unknown.
        /// </summary>
        public bool AddInspectorStaffMember(InspectorStaffMember staffMember, out enumReturn retVal)
        {
            const string PROC_NAME = "InspectorStaffMain.AddInspectorStaffMember";

            bool bRet = true;
            retVal = enumReturn.NoError;
            try
            {
                if (!Connect(out mRetValDM))
                {
                    bRet = false;
                    retVal = enumReturn.ConnectFailed;
                }
                else
                {
                    SortedList siRequestParameters = new SortedList(new CaseInsensitiveComparer());
                    SortedList siReturnParameters = new SortedList(new CaseInsensitiveComparer());
                    
                    siRequestParameters.Add("firstName", staffMember.FirstName);
                    siRequestParameters.Add("lastName", staffMember.LastName);
                    siRequestParameters.Add("initials", staffMember.Initials);
                    siRequestParameters.Add("pin", staffMember.Pin);
                    siRequestParameters.Add("userID", staffMember.UserID);
                    siRequestParameters.Add("subset", staffMember.Subset);
                    siRequestParameters.Add("staffID", staffMember.StaffID);

                    // The procedure returns the inspector list, and DataSetOut replaces the
                    // cache after success.
                    if (!ProcessRequest("InspectorStaffAddItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        // The return code is read only after a failed request. If RETURN_VALUE is
                        // missing the SortedList lookup gives null and ToString throws; a value
                        // that is not numeric makes Convert throw. Either way the catch turns the
                        // result into Unknown.
                        retVal = enumReturn.ProcessRequestFailed;
                        // Second, resolve the return code.
                        int intReturnvalue = Convert.ToInt32(siReturnParameters["RETURN_VALUE"].ToString());
                        // Narrows ProcessRequestFailed. Codes -111 and -101 keep it, -103 and -104
                        // give DuplicateRecord, and any other code, for example -200, gives
                        // DBStoredProcFailed after messageOut is written to the event log.
                        switch(intReturnvalue)
                        {
                            case -111:
                            case -101:
                                break;
                            case -103:
                                retVal = enumReturn.DuplicateRecord;
                                break;
                            case -104:
                                retVal = enumReturn.DuplicateRecord;
                                break;
                            default:
                                retVal = enumReturn.DBStoredProcFailed;
                                mLog.LogEvent(siReturnParameters["messageOut"].ToString(), out mLogRet);
                                break;

                        }


                        bRet = false;
                    }
                    else
                    {
                        mStaffList = DataSetOut;

                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Removes one inspector by staffID through InspectorStaffDeleteItem. Success leaves the
        /// cached StaffList unchanged, so it can still list the deleted inspector until a later add
        /// replaces the cache.
        /// </summary>
        public bool DeleteInspectorStaffMember(int staffID, out enumReturn retVal)
        {
            const string PROC_NAME = "InspectorStaffMain.DeleteInspectorStaffMember";

            bool bRet = true;
            retVal = enumReturn.NoError;
            SortedList siRequestParameters = new SortedList();
            SortedList siReturnParameters = new SortedList(new CaseInsensitiveComparer());
	
            try
            {
                if (!Connect(out mRetValDM))
                {
                    bRet = false;
                    retVal = enumReturn.ConnectFailed;
                }
                else
                {
                    siRequestParameters.Add("staffID", staffID);
                    if (!ProcessRequest("InspectorStaffDeleteItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        // Second, resolve the return code.
                        int intReturnvalue = Convert.ToInt32(siReturnParameters["RETURN_VALUE"].ToString());
                        // For a delete, -101 means NoRecordFound, while -111 and -103 keep
                        // ProcessRequestFailed. Any other code gives DBStoredProcFailed and logs
                        // messageOut.
                        switch(intReturnvalue)
                        {
                            case -111:
                            case -103:
                                break;
                            case -101:
                                retVal = enumReturn.NoRecordFound;
                                break;
                            default:
                                retVal = enumReturn.DBStoredProcFailed;
                                mLog.LogEvent(siReturnParameters["messageOut"].ToString(), out mLogRet);
                                break;

                        }


                        bRet = false;
                    }
                    else
                    {
                        bRet = true;

                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

		#endregion


    }
}
