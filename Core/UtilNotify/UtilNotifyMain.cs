/*
 * Wraps two stored procedures on the inherited data layer to add and fetch utility inspection
 * notifications. The constructor needs a non-zero session ID and builds the Log used by both
 * public methods' error handlers. Each public method connects, builds a SortedList of named
 * parameters from a UtilItem and runs its procedure. It then translates the outcome into
 * enumReturn through an out parameter and disconnects in finally. The fetch keeps the returned
 * DataSet in UtilList and then filters its first table in memory to pick the record.
 */
using System;
using System.Data;
using System.Collections;


namespace Norbevik.Core.UtilNotify 
{

	/// <summary>
	/// Stores and retrieves utility inspection notification records.
	/// </summary>
	public class UtilNotifyMain : Norbevik.Core.DataManager.DataMain
	{

		/// <summary>
		/// Status codes handed back through the out parameters; the values are explicit so callers
		/// can store or compare the numbers.
		/// </summary>
		public enum enumReturn : int
		{
			NoError = 0,
			Ambiguous = 1,
			ConnectFailed = 2,
			CallIDNotFound = 3,
			ProcessRequestFailed = 4,
			DisconnectFailed = 5,
			ResetFailed = 6,
			RequiredSessionIDNotSupplied = 7,
			DuplicateRecord = 8,
			DBStoredProcFailed = 9,
			NoRecordFound = 10,
			UpdateFailed = 11,
			InsertFailed = 12,
			Unknown = 99,
		}

		#region Constants and Data Structures


		#endregion 

		#region Variables


            /// <summary>
            /// Holds the DataSet from the latest successful fetch; it is not cleared on failure, so
            /// UtilList can still show an earlier call's rows.
            /// </summary>
            private DataSet mUtilList;
		    private Norbevik.Core.DataManager.DataMain.dmEnumReturn mRetValDM;
            private int mSessionID;
            private Norbevik.Core.DataManager.Log mLog;
            private Norbevik.Core.DataManager.Log.enumReturn mLogRet;

		#endregion
	
		#region Properties

            public DataSet UtilList
            {
                get
                {
                    return mUtilList;
                }
            }

		#endregion


		#region Initialize and Destroy
		/// <summary>
		/// Constructor
		/// </summary>
		public UtilNotifyMain(int sessionID, out enumReturn retVal )
		{

			try 
			{

				// Set first so the out parameter is assigned on every path; the later branches
				// overwrite it.
				retVal = enumReturn.NoError;

                // A zero session ID sets the status and skips both storing the session and
                // creating the Log.
                if (sessionID == 0)
                {
                    retVal = enumReturn.RequiredSessionIDNotSupplied;
                }
                else
                {
                    mSessionID = sessionID;
                    mLog = new Norbevik.Core.DataManager.Log(out mLogRet);
                    mLog.SessionID = mSessionID;
                    mLog.Source = "calsaFen";
                    mLog.ServiceType = "Core";
                }
			}
			catch(Exception ex) 
			{
                // The base class logger is used here because mLog may not exist yet when the
                // exception is thrown.
                base.LogEvent(ex);

				retVal = enumReturn.Unknown;
			}
		}

        /// <summary>
        /// Destory object
        /// </summary>
        public override void Dispose()
        {
            // Nulling mLog after disposing it lets Dispose run again, from the finalizer or a
            // second call, without disposing the log twice; any exception is swallowed.
            try
            {
                if (mLog != null)
                {
                    mLog.Dispose();
                    mLog = null;
                }
            }
            catch { }
            finally
            {
                // Runs even if disposal threw, so the garbage collector does not run the finalizer
                // after an explicit Dispose.
                GC.SuppressFinalize(this);
            }
        }

		/// <summary>
		/// Destructor
		/// </summary>
		~UtilNotifyMain()
		{
			Dispose();
        }


		#endregion


		#region Public Functions
		

		/// <summary>
		/// Add utility notification record to the database.
		/// </summary>
		/// <param name="utilItem">Record to add</param>
		/// <param name="retVal">Status of the request</param>
		/// <returns>True when the record was stored</returns>
		public bool UtilFaxAddRecord( UtilItem utilItem, out enumReturn retVal )
		{

			bool taskSuccess = true;
			retVal = enumReturn.NoError;
			SortedList paramListIn = new SortedList();
			// Case-insensitive keys let the RETURN_VALUE lookup match whatever letter case the
			// data layer uses for that key.
			SortedList paramListOut = new SortedList(new CaseInsensitiveComparer());
			
			try
			{

				if (!Connect(out mRetValDM))
				{
					taskSuccess = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{



                    // SortedList orders the parameters by name and Add throws on a repeated key,
                    // so each name must appear once.
                    paramListIn.Add("CallDate", utilItem.CallDate);
                    paramListIn.Add("Utility", utilItem.Utility);
                    paramListIn.Add("DeliveryLocation", utilItem.DeliveryLocation);
                    paramListIn.Add("PermitNumber", utilItem.PermitNumber);
                    paramListIn.Add("InspectionType", utilItem.InspectionType);
                    paramListIn.Add("InspectionDate", utilItem.InspectionDate);
                    paramListIn.Add("SiteAddress", utilItem.SiteAddress);
                    paramListIn.Add("CallID", utilItem.CallID);


                    // With DataReturn.AsNonQuery no result set is read; success or failure is taken from
                    // the stored procedure's return value only.
                    if (!ProcessRequest("UtilNotifyAddItem", paramListIn, DataReturn.AsNonQuery, null, ref paramListOut, out mRetValDM))
                        {
                            // The procedure's return code picks the status, e.g. -104 gives
                            // DuplicateRecord and an unlisted code such as -1 gives
                            // DBStoredProcFailed; if there is no RETURN_VALUE entry, the indexer
                            // returns null and the resulting exception lands in the catch as
                            // Unknown.
                            switch (Convert.ToInt32(paramListOut["RETURN_VALUE"].ToString()))
                            {
                                case -101: //insert failed
                                    retVal = enumReturn.InsertFailed;
                                    break;
                                case -102: //call id not found
                                    retVal = enumReturn.CallIDNotFound;
                                    break;
                                case -103: //update failed
                                    retVal = enumReturn.UpdateFailed;
                                    break;
                                case -104: //duplicate records
                                    retVal = enumReturn.DuplicateRecord;
                                    break;
                                default:
                                    retVal = enumReturn.DBStoredProcFailed;
                                    break;
                            }
                            taskSuccess = false;
                        }
                        else
                        {
                            taskSuccess = true;
                        }
				}
			}
			catch (Exception ex)
			{
                // Any exception, including a failed conversion of the return code, is logged
                // through the session's Log and reported as Unknown.
                mLog.LogDebug(ex, out mLogRet);

                retVal = enumReturn.Unknown;
                taskSuccess = false;
   			}
			finally
			{ 

				//Disconnect 
				if (!Disconnect(out mRetValDM))
				{
					// Disconnect runs even after a failed connect or an exception, and its failure
					// replaces whatever status was set earlier.
					retVal = enumReturn.DisconnectFailed;
					taskSuccess = false;
				}
              

                paramListIn = null; 
                paramListOut = null; 
			}

			return taskSuccess;

		}

		/// <summary>
		/// Get utility notification record matching utility, delivery location, permit number, inspection type and inspection date.
		/// </summary>
		/// <param name="utilItem">Search values</param>
		/// <param name="retVal">Status of the request</param>
		/// <returns>The matching record, or null when none was found</returns>
		public UtilItem UtilFaxGetRecord( UtilItem utilItem, out enumReturn retVal )
		{

            retVal = enumReturn.NoError;
            UtilItem foundUtilItem = null;
			SortedList paramListIn = new SortedList();
			SortedList paramListOut = new SortedList(new CaseInsensitiveComparer());

			try
			{

				if (!Connect(out mRetValDM))
				{
					retVal = enumReturn.ConnectFailed;
				}
				else
				{

                    // Only the five match fields are sent; CallID, CallDate and SiteAddress of the
                    // search item are ignored.
                    paramListIn.Add("Utility", utilItem.Utility);
                    paramListIn.Add("DeliveryLocation", utilItem.DeliveryLocation);
                    paramListIn.Add("PermitNumber", utilItem.PermitNumber);
                    paramListIn.Add("InspectionType", utilItem.InspectionType);
                    paramListIn.Add("InspectionDate", utilItem.InspectionDate);

                    if (!ProcessRequest("UtilNotifyGetItem", paramListIn, DataReturn.AsDataSet, "UtilList", ref paramListOut, out mRetValDM))
					{
						// The only case is default, so every return code maps to
						// DBStoredProcFailed and foundUtilItem stays null.
						switch(Convert.ToInt32(paramListOut["RETURN_VALUE"].ToString()))
						{
							default:
								retVal = enumReturn.DBStoredProcFailed;
								break;
						}
					}
					else
					{
						mUtilList = base.DataSetOut;
					}
				}

			    // This check runs only when the connect and the stored procedure succeeded, so a
			    // failure keeps its own status and no earlier call's result is searched.
			    if (retVal == enumReturn.NoError && mUtilList.Tables.Count > 0)
			    {
				    DataTable table = mUtilList.Tables[0];

                    // The rows are filtered again by the same five values, compared exactly as
                    // strings; a null value adds nothing between the quotes, so it is compared
                    // with an empty string.
                    string filter = "Utility='" + EscapeFilterValue(utilItem.Utility) + "'";
                    filter += " And DeliveryLocation='" + EscapeFilterValue(utilItem.DeliveryLocation) + "'";
                    filter += "And PermitNumber='" + EscapeFilterValue(utilItem.PermitNumber) + "'";
                    filter += "And InspectionType='" + EscapeFilterValue(utilItem.InspectionType) + "'";
                    filter += "And InspectionDate='" + EscapeFilterValue(utilItem.InspectionDate) + "'";

					if (table.Rows.Count > 0)
					{


						DataRow[] dataRows = table.Select(filter);
						
						if ( dataRows.Length > 0 )
						{
							
                            foundUtilItem = new UtilItem();

							// When several rows match, each overwrites the same object, so the
							// last row in Select's order is returned; e.g. two matches with CallID
							// 5 then 9 return CallID 9.
							foreach(DataRow dr in dataRows)
                            {
                                // Parsing through ToString throws for a non-numeric CallID, and
                                // the catch turns that into Unknown.
                                foundUtilItem.CallID = Convert.ToInt32(dr["CallID"].ToString());
                                foundUtilItem.CallDate = dr["CallDate"].ToString();
                                foundUtilItem.Utility = dr["Utility"].ToString();
                                foundUtilItem.DeliveryLocation = dr["DeliveryLocation"].ToString();
                                foundUtilItem.PermitNumber = dr["PermitNumber"].ToString();
                                foundUtilItem.InspectionType = dr["InspectionType"].ToString();
                                foundUtilItem.InspectionDate = dr["InspectionDate"].ToString();
                                foundUtilItem.SiteAddress = dr["SiteAddress"].ToString();
							}

						}
						else
						{
							retVal = enumReturn.NoRecordFound;
						}

					}
					else
					{
						// An empty first table and a table with no matching row both report
						// NoRecordFound with a null result.
						retVal = enumReturn.NoRecordFound;
					}

					
				}
				else if (retVal == enumReturn.NoError)
				{
					retVal = enumReturn.NoRecordFound;
				}

			}
			catch (Exception ex)
			{
                mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
			}
			finally
			{ 

				//Disconnect 
				if (!Disconnect(out mRetValDM))
				{
					// Replaces the status even after a successful match, so foundUtilItem can be
					// non-null while retVal is DisconnectFailed.
					retVal = enumReturn.DisconnectFailed;
				}

                paramListIn = null;
                paramListOut = null;
			}


 			// Callers should read retVal alongside this: null means no record was built, but a
 			// non-null record does not by itself mean NoError.
 			return foundUtilItem;
             
        }


		#endregion

		#region Private Functions

		/// <summary>
		/// Escape quotes in a value used inside a row filter expression.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			// Doubling each single quote keeps a value such as it's inside its DataTable.Select
			// string literal as it''s; null passes through as null.
			return value == null ? null : value.Replace("'", "''");
		}

		#endregion

	}

}
