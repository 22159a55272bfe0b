/*
 * Loads the staff directory when an object is built and keeps it in StaffList, along with a
 * last-name-first flag taken from the first row. Lookups by extension, cross-reference identifier
 * or keypad prefix are answered from that cache without touching the database. Add and delete use
 * the same pattern of Connect, a stored procedure, and Disconnect in a finally block; a failed
 * Disconnect overrides the result with DisconnectFailed, and on success the cache is replaced with
 * the list the procedure returns. The lookups depend on the constructor's load having succeeded.
 * Results come back through enumReturn out parameters, and exceptions are logged through mLog and
 * become Unknown.
 */
using System;
using System.Collections;
using System.Data;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.StaffDirectory
{
    /// Summary description for StaffDirectoryMain.
    public class StaffDirectoryMain : DataMain
    {
        #region Declares
        /// <summary>
        /// Cached staff table that all three lookups read. A successful load, add or delete
        /// replaces it; it stays null if the first load failed.
        /// </summary>
        private DataSet mStaffList;
        /// <summary>
        /// Directory-wide flag read from the first loaded row and passed into every StaffMember the
        /// lookups create. It stays false until a load returns rows.
        /// </summary>
        private bool mMapLastNameFirstYN=false;
        /// <summary>
        /// Receives the data layer's code from each call and is overwritten each time.
        /// </summary>
        private dmEnumReturn mRetValDM;
        private int mSessionID;
        private Log mLog;
        private Log.enumReturn mLogRet;
        private string mServiceType;
        #endregion

        #region Properties
        public bool MapLastNameFirstYN
        {
            get{return mMapLastNameFirstYN;}
            set{mMapLastNameFirstYN=value;}
        }

        public DataSet StaffList{ get{return mStaffList;}}
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the log before loading, because the load's catch block writes to it. Any load
        /// failure reaches the caller only as Unknown; the specific code stays in enumRetVal.
        /// </summary>
        public StaffDirectoryMain(int sessionID,string serviceType, out StaffDirectoryMain.enumReturn retVal)
        {
            mServiceType = string.Empty;

            try
            {
                retVal = enumReturn.NoError;
                enumReturn enumRetVal = enumReturn.NoError;
                mSessionID=sessionID;
                mServiceType = serviceType;
                mLog = new Log(out mLogRet);
                mLog.Source = "melleDexMain";
                mLog.ServiceType="Core";
                bool bRet = GetStaffDirectoryInformation(out enumRetVal);
                if(!bRet)
                    retVal = enumReturn.Unknown;
            }
            catch{ retVal = enumReturn.Unknown; }
        }
      
        #endregion

        #region Enums
        /// <summary>
        /// Same names and values as InspectorStaffMain.enumReturn but a separate type, so comparing
        /// codes from the two classes needs a cast.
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
                // Disposes the log once and sets the field to null so the finalizer's call skips
                // it. The data methods log through mLog, so call them only before Dispose.
                if (mLog != null)
                {
                    mLog.Dispose();
                    mLog = null;
                }
			}
			catch{}
			finally
			{
				// Runs even if disposing the log throws, so an explicit Dispose always suppresses
				// the finalizer.
				System.GC.SuppressFinalize(this);
			}
        }
			
		
        ///	deallocate memory for this object.
        ~StaffDirectoryMain()
        {
            Dispose();
        }
		
        #endregion

        #region melleDexMain functions
        /// Load the staff list and cache it for this instance of the class.

        bool GetStaffDirectoryInformation(out enumReturn retVal)
        {
            const string PROC_NAME = "melleDexMain.GetStaffDirectoryInformation";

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
                    // Passes employeeType Staff to StaffGetItem, the same value StaffMember uses
                    // as its default EmployeeType.
                    siRequestParameters.Add("employeeType", "Staff");

                    if (!ProcessRequest("StaffGetItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRet = false;
                    }
                    else
                    {
                        //save staff recordset for future use.
                        mStaffList = DataSetOut;
                        // The flag is read only when at least one row exists, so an empty result
                        // leaves it at its previous value. Only the text 1 sets it true; 0, any
                        // other text, or DBNull (which prints as an empty string) sets it false.
                        // If the column is missing the read throws to the catch, after mStaffList
                        // has already been replaced.
                        if(mStaffList.Tables.Count > 0 && mStaffList.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = mStaffList.Tables[0].Rows[0];
                            //map it the normal way
                            if(dr["MapLastNameFirstYN"].ToString() == "1")
                                MapLastNameFirstYN = true;
                            else
                                MapLastNameFirstYN = false;
                        }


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
                // Runs on every path; a failed Disconnect turns even a successful load into false
                // with DisconnectFailed.
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Sends the member's fields to StaffAddItem and, on success, caches the list the procedure
        /// returns. The directory's MapLastNameFirstYN is not re-read from that list and keeps its
        /// value from the load.
        /// </summary>
        public bool AddStaffMember(StaffMember staffMember, out enumReturn retVal)
        {
            const string PROC_NAME = "melleDexMain.AddStaffMember";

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
                    // Sends the flag as the text 1 or 0, the form the load compares against.
                    int iMapLastNameFirst=0;
                    if(staffMember.MapLastNameFirstYN)
                        iMapLastNameFirst=1;
                    
                    siRequestParameters.Add("firstName", staffMember.FirstName);
                    siRequestParameters.Add("lastName", staffMember.LastName);
                    siRequestParameters.Add("extension", staffMember.Extension);
                    siRequestParameters.Add("keyPadMapping", staffMember.KeyPadMapping);
                    siRequestParameters.Add("MapLastNameFirstYN", iMapLastNameFirst.ToString());
                    siRequestParameters.Add("pin", staffMember.Pin);
                    // OutOfOfficeYN is passed as a bool, not turned into 1 or 0 like
                    // MapLastNameFirstYN.
                    siRequestParameters.Add("outOfOfficeYN", staffMember.OutOfOfficeYN);
                    siRequestParameters.Add("outOfOfficePromptID", staffMember.OutOfOfficePromptID);
                    siRequestParameters.Add("namePromptID", staffMember.NamePromptID);
                    siRequestParameters.Add("optionalGreetingPromptID", staffMember.OptionalGreetingPromptID);
                    siRequestParameters.Add("outOfOfficePhone", staffMember.OutOfOfficePhone);
                    siRequestParameters.Add("employeeType", staffMember.EmployeeType);
                    siRequestParameters.Add("productXRefIdentifier", staffMember.ProductXRefIdentifier);
                    siRequestParameters.Add("staffID", staffMember.StaffID);

                    if (!ProcessRequest("StaffAddItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        // If RETURN_VALUE is missing or not numeric, the read below throws and the
                        // catch gives Unknown.
                        retVal = enumReturn.ProcessRequestFailed;
                        // Second, resolve the return code.
                        int intReturnvalue = Convert.ToInt32(siReturnParameters["RETURN_VALUE"].ToString());
                        // Codes -111 and -101 keep ProcessRequestFailed, -103 and -104 give
                        // DuplicateRecord, and any other code, for example -200, gives
                        // DBStoredProcFailed after messageOut is logged.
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
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Deletes one member through StaffDeleteItem. On success the cache is replaced with the
        /// list the procedure returns, so later lookups no longer see the deleted row if the
        /// procedure left it out.
        /// </summary>
        public bool DeleteStaffMember(int staffID, out enumReturn retVal)
        {
            const string PROC_NAME = "melleDexMain.DeleteStaffMember";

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
                    if (!ProcessRequest("StaffDeleteItem", siRequestParameters, DataReturn.AsDataSet,
                        "StaffList", ref siReturnParameters, out mRetValDM))
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        // Second, resolve the return code.
                        int intReturnvalue = Convert.ToInt32(siReturnParameters["RETURN_VALUE"].ToString());
                        // For a delete, -101 means NoRecordFound, while -111 and -103 keep
                        // ProcessRequestFailed. Other codes give DBStoredProcFailed and log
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
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRet = false;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Searches only the cached table, using a DataTable.Select filter; for example, extension
        /// 204 builds Extension='204'. Returns null with NoRecordFound when the cache has no table,
        /// no rows or no match. If the cache was never loaded, reading mStaffList.Tables throws,
        /// and the result is null with Unknown.
        /// </summary>
        public StaffMember GetMemberByExtension(string extensionIn, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            StaffMember staffMember=null;

            try
            {
                if (mStaffList.Tables.Count > 0)
                {
                    DataTable dt=mStaffList.Tables[0];
                    string filter="Extension='"+extensionIn+"'";
                    if(dt.Rows.Count > 0)
                    {
                        DataRow[] drows = dt.Select(filter);

                        if(drows.Length > 0)
                        {
                            // Only six fields are copied, so Extension, the names, Pin and StaffID
                            // keep their defaults, such as StaffID 0. When several rows match,
                            // each one overwrites the previous, so the last matching row wins.
                            staffMember=new StaffMember(MapLastNameFirstYN);
                            foreach(DataRow dr in drows)
                            {
                                // Convert.ToInt32 throws on a DBNull prompt ID, which the catch
                                // reports as Unknown.
                                staffMember.NamePromptID=Convert.ToInt32(dr["NamePromptID"]);
                                staffMember.NamePromptNumber=dr["NamePromptNumber"].ToString();
                                staffMember.EmployeeType = dr["EmployeeType"].ToString();
                                staffMember.ProductXRefIdentifier=dr["ProductXRefIdentifier"].ToString();
                                staffMember.OptionalGreetingPromptID=Convert.ToInt32(dr["OptionalGreetingPromptID"]);
                                staffMember.OptionalGreetingPromptNumber=dr["OptionalGreetingPromptNumber"].ToString();
                            }
                        }
                        else
                            retVal=enumReturn.NoRecordFound;
                    }
                    else
                        retVal=enumReturn.NoRecordFound;
                }
                else
                    retVal=enumReturn.NoRecordFound;
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
            }

            return staffMember;
        }

        /// <summary>
        /// Works like GetMemberByExtension but matches on ProductXRefIdentifier, with the same null
        /// returns, result codes and six copied fields.
        /// </summary>
        public StaffMember GetMemberByProductXRefID(string identifierIn, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            StaffMember staffMember=null;

            try
            {
                if (mStaffList.Tables.Count > 0)
                {
                    DataTable dt=mStaffList.Tables[0];
                    string filter="ProductXRefIdentifier='"+identifierIn+"' ";
                    if(dt.Rows.Count > 0)
                    {
                        DataRow[] drows = dt.Select(filter);

                        if(drows.Length > 0)
                        {
                            staffMember=new StaffMember(MapLastNameFirstYN);
                            foreach(DataRow dr in drows)
                            {
                                staffMember.NamePromptID=Convert.ToInt32(dr["NamePromptID"]);
                                staffMember.NamePromptNumber=dr["NamePromptNumber"].ToString();
                                staffMember.EmployeeType = dr["EmployeeType"].ToString();
                                staffMember.ProductXRefIdentifier=dr["ProductXRefIdentifier"].ToString();
                                staffMember.OptionalGreetingPromptID=Convert.ToInt32(dr["OptionalGreetingPromptID"]);
                                staffMember.OptionalGreetingPromptNumber=dr["OptionalGreetingPromptNumber"].ToString();
                            }
                        }
                        else
                            retVal=enumReturn.NoRecordFound;
                    }
                    else
                        retVal=enumReturn.NoRecordFound;
                }
                else
                    retVal=enumReturn.NoRecordFound;
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
            }

            return staffMember;
        }

        /// <summary>
        /// Returns every cached row whose KeyPadMapping starts with keyPadIn, as a SortedList of
        /// StaffMember keyed by the StaffID text. The list is never null. A cache with no table or
        /// no rows gives NoRecordFound, but rows with no match give NoError and an empty list.
        /// </summary>
        public SortedList GetMemberByKeyPadMapping(string keyPadIn, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            SortedList slStaff = new SortedList();

            try
            {
                if (mStaffList.Tables.Count > 0)
                {
                    DataTable dt=mStaffList.Tables[0];
                    // Like with a trailing % is a prefix match: 56 matches 56, 563 and 5600 but
                    // not 456.
                    string filter="KeyPadMapping Like '"+keyPadIn+"%'";
                    if(dt.Rows.Count > 0)
                    {
                        slStaff=new SortedList();
                        DataRow[] drows = dt.Select(filter);

                        if(drows.Length > 0)
                        {
                            foreach(DataRow dr in drows)
                            {
                                StaffMember sm=new StaffMember(MapLastNameFirstYN);
                                // Extension is copied here and NamePromptID is not, the reverse of
                                // the single-member lookups, so NamePromptID stays 0.
                                sm.Extension=dr["Extension"].ToString();
                                sm.NamePromptNumber=dr["NamePromptNumber"].ToString();
                                sm.EmployeeType=dr["EmployeeType"].ToString();
                                sm.ProductXRefIdentifier=dr["ProductXRefIdentifier"].ToString();
                                sm.OptionalGreetingPromptID=Convert.ToInt32(dr["OptionalGreetingPromptID"]);
                                sm.OptionalGreetingPromptNumber=dr["OptionalGreetingPromptNumber"].ToString();
                                // Keys are strings and sort as text, so 10 comes before 9. A
                                // repeated StaffID makes Add throw; the catch reports Unknown, and
                                // the entries added before it stay in the list.
                                slStaff.Add(dr["StaffID"].ToString(), sm);
                                sm=null;
                            }
                        }
                    }
                    else
                        retVal=enumReturn.NoRecordFound;
                }
                else
                    retVal=enumReturn.NoRecordFound;
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
            }

            return slStaff;
        }
        #endregion



    }
}
