/*
 * Reads and updates log records by running named stored procedures through the inherited data
 * layer. Every method follows the same order: Connect, fill a case-insensitive SortedList of
 * procedure parameters, call ProcessRequest with a procedure name, a return mode and a table name,
 * read DataSetOut or NonQueryOut, then Disconnect. Each method reports its outcome through an
 * enumReturn out parameter, alongside a bool or DataSet return value. The constructor runs this
 * same sequence once to cache the service types, which stay held until Dispose.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace Norbevik.Core.DataManager
{
	/// <summary>
	/// All Data Access Layer methods for the log data.
	/// </summary>
	public class LogData : DataMain
	{
		/// <summary>
		/// Status codes for the methods below; a true return can still come with a non-NoError
		/// code, so callers should check both.
		/// </summary>
		public enum enumReturn
		{
			NoError, CouldNotConnect, CouldNotDisconnect, ErrorProcessingRequest, NoRecordsFound, Unknown
		}
	

		#region "Private Variables"
		/// <summary>
		/// Service types loaded by the constructor; stays null if the connect or the request fails.
		/// </summary>
		private DataSet mServiceTypes;
		#endregion

		#region "Properties"
		public DataSet ServiceTypes
		{
			get{return mServiceTypes;}
		}
		#endregion


		#region "Public Methods"
		/// <summary>
        /// Load the service types.
		/// </summary>
		/// <param name="logRet">Return value</param>
		public LogData(out LogData.enumReturn logRet)
		{
			//Defaults
			logRet = enumReturn.NoError;

			try
			{
				//Connect to the data source.
				dmEnumReturn dmRet = dmEnumReturn.NoError;
				if(!Connect(out dmRet))
				{
					logRet = enumReturn.CouldNotConnect;
				}
				else
				{

					// The service type procedure takes no parameters, so the list stays empty.
					SortedList pa = new SortedList(new System.Collections.CaseInsensitiveComparer());
					SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Run the procedure
					if (!ProcessRequest("ServiceTypeGetItem", pa, DataReturn.AsDataSet, "Log", ref retIdentity, out dmRet))
					{
						logRet = enumReturn.ErrorProcessingRequest;
					}
					else
					{
						// Held for the life of this object and disposed in Dispose.
						mServiceTypes = this.DataSetOut;

						if(!Disconnect(out dmRet))
							logRet = enumReturn.CouldNotDisconnect;
					}
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
				logRet = enumReturn.Unknown;
			}
			
		}


		#region IDisposable
		/// <summary>
		/// Releases the cached service types before the base class cleans up; exceptions are
		/// swallowed, so Dispose never throws.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if(mServiceTypes != null)
				{
					mServiceTypes.Dispose();
					mServiceTypes = null;
				}
				base.Dispose();
			}
			catch
			{
			}
			finally
			{
				System.GC.SuppressFinalize(this);
			}
		}


		/// <summary>
		/// Runs Dispose if the object was never disposed; the finalizer is suppressed once Dispose
		/// completes.
		/// </summary>
		~LogData()
		{
			Dispose();
		}
		#endregion
		

		/// <summary>
		/// Retrieve a single log data value for a confirmation number.
		/// </summary>
		/// <param name="confirmationNo"></param>
		/// <param name="dataName"></param>
		/// <param name="dataValue"></param>
		/// <param name="logRet">Return value</param>
		/// <returns>True if successful</returns>
		public bool GetLogDataByConfNum(string confirmationNo, string dataName, out string dataValue, out LogData.enumReturn logRet)
		{
			// Defaults used when the connect or the request fails, or when no row matches.
			bool retVal = false;
			dataValue = string.Empty;


			//Defaults
			logRet = enumReturn.NoError;

			try
			{
				//Connect to the data source.
				dmEnumReturn dmRet = dmEnumReturn.NoError;
				if(!Connect(out dmRet))
				{
					logRet = enumReturn.CouldNotConnect;
				}
				else
				{
					SortedList paUpdate = new SortedList(new System.Collections.CaseInsensitiveComparer());
					// Parameter keys match the procedure's argument names; the case-insensitive
					// comparer lets "ConfirmationNo" and "confirmationNo" collide as duplicates.
					paUpdate.Add("confirmationNo", confirmationNo);
					paUpdate.Add("dataName", dataName);
					SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Run the procedure
					if(!ProcessRequest("GetLogDataByConfNum", paUpdate, DataReturn.AsDataSet, "Log", ref retIdentity, out dmRet))
					{
						logRet = enumReturn.ErrorProcessingRequest;
						retVal = false;
					}
					else
					{
						DataSet ds = this.DataSetOut;
						// Only the first row of the first table is read. If the procedure returns
						// one empty table, dataValue stays string.Empty, logRet is NoRecordsFound
						// and the method still returns true.
						if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
						{
							System.Data.DataTable dt = ds.Tables[0];
							System.Data.DataRow r = dt.Rows[0];
							dataValue = r["DataValue"].ToString();
							r = null;
							dt.Dispose();
							retVal = true;
						}
						else
						{
							logRet = enumReturn.NoRecordsFound;
							retVal = true;
						}
						
						// A disconnect failure turns the result false even though dataValue may
						// already hold the value that was read.
						if(!Disconnect(out dmRet))
						{
							logRet = enumReturn.CouldNotDisconnect;
							retVal = false;
						}
					}
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
			}

			return retVal;
		}


		/// <summary>
		/// Retrieve all log data for a confirmation number.
		/// </summary>
		/// <param name="confirmationNo"></param>
		/// <param name="LogDetailsDS"></param>
		/// <param name="logRet">Return value</param>
		/// <returns>True if successful</returns>
		public bool GetLogDataByConfNum(string confirmationNo, out DataSet LogDetailsDS, out LogData.enumReturn logRet)
		{
			bool retVal = false;
			// Stays null unless the request succeeds, so callers must check the return value
			// before using it.
			LogDetailsDS = null;


			//Defaults
			logRet = enumReturn.NoError;

			try
			{
				//Connect to the data source.
				dmEnumReturn dmRet = dmEnumReturn.NoError;
				if(!Connect(out dmRet))
				{
					logRet = enumReturn.CouldNotConnect;
				}
				else
				{
					SortedList paUpdate = new SortedList(new System.Collections.CaseInsensitiveComparer());
					paUpdate.Add("confirmationNo", confirmationNo);
					SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
					

					//Run the procedure
					if(!ProcessRequest("GetLogDataByConfNum", paUpdate, DataReturn.AsDataSet, "Log", ref retIdentity, out dmRet))
					{
						logRet = enumReturn.ErrorProcessingRequest;
						retVal = false;
					}
					else
					{
						LogDetailsDS = this.DataSetOut;

						// Only a missing table counts as no records; a table with zero rows
						// returns true with NoError.
						if(LogDetailsDS.Tables.Count == 0)
						{
							logRet = enumReturn.NoRecordsFound;
							retVal = true;
						}
						else
						{
							retVal = true;
						}
						
						if(!Disconnect(out dmRet))
						{
							logRet = enumReturn.CouldNotDisconnect;
							retVal = false;
						}
					}
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
			}

			return retVal;
		}

		/// <summary>
		/// Returns the debug log rows as a DataSet, or null when the connect or the request fails;
		/// logRet tells which step failed.
		/// </summary>
		public DataSet LogDebugGetItem(string machineName, string serviceType, int offset, out enumReturn logRet)
		{
			dmEnumReturn retValData = dmEnumReturn.NoError;
			logRet = enumReturn.NoError;
			DataSet retVal = null;

			try
			{
				//Connect to the data source.
				if(!Connect(out retValData))
				{
					logRet = enumReturn.CouldNotConnect;
				}
				else
				{
					SortedList pa = new SortedList(new System.Collections.CaseInsensitiveComparer());
					pa.Add("machineName", machineName);
					pa.Add("serviceType", serviceType);
					// The offset is sent as its decimal string, for example 25 becomes "25".
					pa.Add("offset", offset.ToString());
					SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Run the procedure
					if (!ProcessRequest("LogDebugGetItem", pa, DataReturn.AsDataSet, "LogData", ref retIdentity, out retValData))
					{
						logRet = enumReturn.ErrorProcessingRequest;
					}
					else
					{
						retVal = this.DataSetOut;

						if(!Disconnect(out retValData))
							logRet = enumReturn.CouldNotDisconnect;
					}
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
			}
			return retVal;

		}

		/// <summary>
		/// Runs a procedure with no parameters and returns its DataSet; logRet tells which step
		/// failed when the result is null.
		/// </summary>
		public DataSet HostDataExceptionList(out enumReturn logRet)
		{
			//Defaults
			dmEnumReturn retValData = dmEnumReturn.NoError;
			logRet = enumReturn.NoError;
			DataSet retVal = null;

			try
			{
				//Connect to the data source.
				if(!Connect(out retValData))
				{
					logRet = enumReturn.CouldNotConnect;
				}
				else
				{
					retVal = new DataSet();
					SortedList pa = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Run the procedure
					SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
					if (!ProcessRequest("HostDataExceptionGetList", pa, DataReturn.AsDataSet, "HostDataException", ref retIdentity, out retValData))
					{
						logRet = enumReturn.ErrorProcessingRequest;
					}
					else
					{
						retVal = this.DataSetOut;

						if(!Disconnect(out retValData))
							logRet = enumReturn.CouldNotDisconnect;
					}
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
			}
			return retVal;

		}


		/// <summary>
        /// Mark the host data exception as viewed.
		/// </summary>
		/// <param name="hostDataExceptionID"></param>
		/// <param name="logRet">Return value</param>
		/// <returns>True if successful</returns>
		public virtual bool HostExceptionMarkAsViewed(int hostDataExceptionID, out enumReturn logRet)
		{
			//Defaults
			bool retVal = true;
			// Tracks the data layer status through each step; the caller only sees logRet and the
			// return value.
			dmEnumReturn retValData = DataMain.dmEnumReturn.NoError;
			logRet = enumReturn.NoError;

			try
			{
				//Connect to the data source.
				if(!Connect(out retValData))
				{
					logRet = enumReturn.CouldNotConnect;
					// Leaves at once, so no disconnect is attempted when the connection never
					// opened.
					return false;
				}

				//Mark the record.
				SortedList retIdentity = new SortedList(new System.Collections.CaseInsensitiveComparer());
				SortedList pa = new SortedList(new System.Collections.CaseInsensitiveComparer());
				// Unlike the other methods, the ID is added as an int rather than as a string.
				pa.Add("hostDataExceptionID", hostDataExceptionID);
				if(ProcessRequest("HostDataExceptionMarkAsViewed", pa, DataReturn.AsNonQuery, "", ref retIdentity, out retValData))
				{
					// Zero affected rows, for example when no record has that ID, makes the method
					// return false while logRet stays NoError.
					if(this.NonQueryOut <= 0)
					{
						retValData = dmEnumReturn.InsertOfNewRecordFailed;
						retVal = false;
					}
				}
				else
				{
					logRet = enumReturn.ErrorProcessingRequest;
					return false;
				}

				//Disconnect from the data source.
				if(!Disconnect(out retValData))
				{
					retVal = false;
					logRet = enumReturn.CouldNotDisconnect;
				}
			}
			catch(System.Exception Ex)
			{
				LogEvent(Ex);
				retValData = dmEnumReturn.LogHostDataExceptionFailed;
				LogEvent(Ex);
				retVal = false;
			}

			return retVal;
		}



		#endregion

	}
}
