namespace Norbevik.Core.Session
{
	using System;
	using System.Collections;
	using System.Data;
	using Norbevik.Core.DataManager;
	
	/// <summary>
	/// Class that manages cyterix
	/// </summary>
	[Serializable]
	public class SessionState : DataMain
	{
		#region "Enumerations"

		// ============================================================================================
		// SessionState - Return Codes
		// ============================================================================================
		/// <summary>
		/// Enum of returns to application/calling entity
		/// </summary>
		[Serializable]
		public enum enumReturn
		{
			/// <summary>
			/// No error
			/// </summary>
			NoError = 0,
			/// <summary>
			/// Database connection failure
			/// </summary>
			DBConnectionFailed = 1,
			/// <summary>
			/// General failure to process request
			/// </summary>
			UnableToProcessRequest = 2,
			/// <summary>
			/// Unknown error - usually some kind of code execption
			/// </summary>
			Unknown = 3
		}


		// ============================================================================================
		// CyteRix Values
		// ============================================================================================
		/// <summary>
		/// SessionState - Values allowed for State
		/// </summary>
		[Serializable]
		public enum enumState
		{
			/// <summary>
			/// Process is fully running
			/// </summary>
			Running = 0,
			/// <summary>
			/// Process is paused - or waiting
			/// </summary>
			Paused = 1,
			/// <summary>
			/// Process is ready - or waiting for more work
			/// </summary>
			Ready = 2,
			/// <summary>
			/// No change to current value
			/// </summary>
			Null = 3
		}


		#endregion



		// ============================================================================================
		// CyteRix Initializations
		// ============================================================================================

		private int mSessionID;				// Session ID to log data against
		private Log mLog;					// Logging facility instantiation
		private Log.enumReturn mLogRet;		// Log return value




		/// <summary>
		/// Constructor to initialize the cyterix object
		/// </summary>
		/// <param name="sessionID">Session to be handling records</param>
		/// <param name="ret">Return code from this call</param>
		public SessionState(int sessionID, out enumReturn ret)
		{
			mMachine = string.Empty;
			ret = enumReturn.NoError;
			try
			{
				// =============================================================================
				// Setup Call for Logging
				// =============================================================================
				mSessionID = sessionID;
				// The Log object is created before any other member is used. Every failure path in
				// this class reports through it.
				mLog = new Log(out mLogRet);		// Setup Event Logging Object for Core Services
				mLog.SessionID = sessionID;
				mLog.Source = "ralmefenCodes";
				mLog.ServiceType = "Core";
				ret = enumReturn.NoError;
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				ret = enumReturn.Unknown;
			}
		}

		// ============================================================================================
		// CyteRix Destructor
		// ============================================================================================


		private string mMachine;
		/// <summary>
		/// Dispose of the object
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if (mLog != null)
				{
					// mLog is set to null after disposal so that Dispose can safely be called more
					// than once.
					mLog.Dispose();
					mLog = null;
				}
			}
			catch
			{
			}
			finally
			{
				// Finalization is suppressed even if disposing the log threw, because the catch
				// above swallows that error.
				GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// The finalizer runs Dispose so the Log is released when the caller never disposes this
		/// object. Dispose sets mLog to null, so a second call does nothing.
		/// </summary>
		~SessionState()
		{
			this.Dispose();
		}

		#region "Private Worker Functions"

		/// <summary>
		/// Add an Object to the session list
		/// </summary>
		/// <param name="processName">Name of the process</param>
		/// <param name="application">Application</param>
		/// <param name="portalType">Portal Type</param>
		/// <param name="machine">Machine</param>
		/// <param name="line">Line number</param>
		/// <returns></returns>
		private bool AddSessionStateItem(string processName, string portalType, string machine, int line, string application)
		{
			bool myReturn = false;
			dmEnumReturn ret;
			// A session ID of 0 means this object has nothing to record against, so the call
			// returns false at once without opening the database.
			if (this.mSessionID != 0)
			{
				try
				{

					// Open Database
					if (!this.Connect(out ret))
					{
						// Returning here still runs the finally block, so Disconnect is called
						// even when Connect failed.
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						return false;
					}

					// Create List for Parameters
					SortedList list = new SortedList();
					// Output parameter names are matched without regard to case.
					SortedList outParams = new SortedList(new CaseInsensitiveComparer());

					// Add Session ID and item attributes
					list.Add("sessionID", this.mSessionID.ToString());
					list.Add("processName", processName);
					list.Add("portalType", portalType);
					list.Add("machine", machine);
					list.Add("line", line);
					list.Add("application", application);

					// Process the Request
					if (this.ProcessRequest("SessionStateAdd", list, DataReturn.AsNonQuery, string.Empty, ref outParams, out ret))
					{
						// NonQueryOut is the number of rows the procedure affected. Zero rows
						// counts as failure, so a call that finds no matching record returns
						// false.
						int count = this.NonQueryOut;
						if (count > 0)
							myReturn = true;
						else
							myReturn = false;
						this.Disconnect(out ret);
					}
					else
					{
						myReturn = false;
					}
				}
				catch (Exception e)
				{
					mLog.LogDebug(e, out mLogRet);
					myReturn = false;
				}
				finally
				{
					// A failed Disconnect turns an otherwise successful add into false.
					if (!this.Disconnect(out ret)) myReturn = false;
				}
			}
			else
			{
				myReturn = false;
			}
			return myReturn;
		}
		

		/// <summary>
		/// Removes the object from the cyterix table completely
		/// </summary>
		/// <returns>True or False</returns>
		private bool EndSessionStateItem()
		{
			// =============================================================================
			// SessionState - EndSessionStateItem
			// =============================================================================
			bool myReturn = false;
			dmEnumReturn ret;
			// With no session ID there is no row to remove, so nothing is sent.
			if (this.mSessionID != 0)
			{
				try
				{

					// Open Database
					if (!this.Connect(out ret))
					{
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						return false;
					}

					// Create List for Parameters
					SortedList list = new SortedList();
					SortedList outParams = new SortedList(new CaseInsensitiveComparer());

					// Add Session ID
					list.Add("sessionID", this.mSessionID.ToString());

					// Process the Request
					if (this.ProcessRequest("SessionStateEnd", list, DataReturn.AsNonQuery, string.Empty, ref outParams, out ret))
					{
						// Zero affected rows, for example when the row was already removed, gives
						// false here.
						int count = this.NonQueryOut;
						if (count > 0)
							myReturn = true;
						else
							myReturn = false;
					}
					else
					{
						myReturn = false;
					}
				}
				catch (Exception e)
				{
					mLog.LogDebug(e, out mLogRet);
					myReturn = false;
				}
				finally
				{
					if (!this.Disconnect(out ret)) myReturn = false;
				}
			}
			else
			{
				myReturn = false;
			}
			return myReturn;

		}

		/// <summary>
		/// Update the main attributes of the the cyterix object
		/// </summary>
		/// <param name="childSessionID">ID of the application's database session ('core_SessionLog'.'SessionID' <> 0)</param>
		/// <param name="application">Application</param>
		/// <param name="state">State Value of session</param>
		/// <param name="action">What action the session is currently performing</param>
		/// <param name="lastError">Last error message</param>
		/// <param name="sessionTime">Amount of time the session has been connected</param>
		/// <returns>True or False</returns>
		private bool UpdateSessionStateItem(int childSessionID, string application, enumState state, string action, string lastError, int sessionTime)
		{
			// =============================================================================
			// SessionState - UpdateSessionStateItem
			// For this Function
			// To be a valid call, you must provide at least one index value (can be a dup)
			// To be a valid call, you must provide at least one attribute to update or 
			// parameterless is also accepted. If an attribute is NOT given, then that value
			// will not be updated. PASSED Objects set to null, -1, or "-1" will also not
			// be changed. This prevents unwanted updates of data values vs. the WHERE
			// CLAUSE attributes listed out in the function
			// =============================================================================
			bool myReturn = false;
			dmEnumReturn ret;
			// The session ID is the only key sent to SessionStateUpdate, so every update targets
			// this session's row.
			if (this.mSessionID != 0)
			{
				try
				{

					// Open Database
					if (!this.Connect(out ret))
					{
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						return false;
					}

					// Create List for Parameters
					SortedList list = new SortedList();
					SortedList outParams = new SortedList(new CaseInsensitiveComparer());

					// Add Session ID
					list.Add("sessionID", this.mSessionID.ToString());

					// Add attributes to update, including the Child Session ID
					list.Add("application", application);
					// enumState.Null is passed through like any other state. Its documented
					// meaning is that the stored state is left unchanged.
					list.Add("state", state);
					list.Add("action", action);
					list.Add("sessionTime", sessionTime);
					list.Add("childSessionID", childSessionID);
					// A null lastError is sent as "-1". Under the rule above, the stored last
					// error is then kept.
					if (lastError == null)
						list.Add("lastError", "-1");
					else
						list.Add("lastError", lastError);
					

					// Process the Request
					if (this.ProcessRequest("SessionStateUpdate", list, DataReturn.AsNonQuery, string.Empty, ref outParams, out ret))
					{
						int count = this.NonQueryOut;
						if (count > 0)
							myReturn = true;
						else
							myReturn = false;
					}
					else
					{
						myReturn = false;
					}
				}
				catch (Exception e)
				{
					mLog.LogDebug(e, out mLogRet);
					myReturn = false;
				}
				finally
				{
					// A Disconnect failure makes the update report false even when rows were
					// changed.
					if (!this.Disconnect(out ret)) myReturn = false;
				}
			}
			else
			{
				myReturn = false;
			}
			return myReturn;

		}

		#endregion



		// ============================================================================================
		// CyteRix - Add Item Methods
		// ============================================================================================
		// To be called with only one of each are sufficient
		// DLL Name & Machine
		// DLL Name, Machine & Application
		// DLL Name, Machine, App & Line

		/// <summary>
		/// Start and Add A Session Object to the Database
		/// </summary>
		/// <param name="processName">Name of the process</param>
		/// <param name="portalType">portal Type</param>
		/// <param name="machine">Machine</param>
		/// <param name="application">Application</param>
		/// <param name="ret">Return Value of this call</param>
		/// <returns>True or False</returns>
		public bool Start(string processName, string portalType, string machine, string application, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - Start (string, string, string, string, out SessionState.enumReturn)
			// =============================================================================
			try
			{
				// This overload has no line, so -1 is sent in its place.
				if (AddSessionStateItem(processName, portalType, machine, -1, application))
				{
					// The machine is kept on success. GetSessionState without a machine
					// argument depends on it.
					this.mMachine = machine;
					myReturn = true;
				}
				else
				{
					ret = enumReturn.UnableToProcessRequest;
					myReturn = false;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;
		}


		/// <summary>
		/// Start A Session Object and Add It to the Database
		/// </summary>
		/// <param name="processName">Name of the process</param>
		/// <param name="portalType">portal Type</param>
		/// <param name="machine">Machine</param>
		/// <param name="line">line</param>
		/// <param name="ret">Return Value of this call</param>
		/// <returns>True or False</returns>
		public bool Start(string processName, string portalType, string machine, int line, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - Start (string, string, string, int, out SessionState.enumReturn)
			// =============================================================================
			try
			{
				// No application is given here, so an empty string is sent rather than "-1".
				if (AddSessionStateItem(processName, portalType, machine, line, string.Empty))
				{
					this.mMachine = machine;
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;
		}
		

		// ============================================================================================
		// CyteRix - Update Item Methods
		// ============================================================================================
		// To be called with only one of each are sufficient
		// 

		/// <summary>
		/// Sub Application Calls Use Only! Allows the Sub Application to Start A new SessionLog
		/// Session for handling some internal state. For example, received a request for
		/// 20 new addresses and a wait for 5 seconds. This eats up one SessionLogID,
		/// one SessionStateID, and one portalID but calls back to the original and
		/// in the end returns only the 1 SessionLogID, SessionStateID and portalID with
		/// some relating info for this original request.
		/// </summary>
		/// <param name="childSessionID">ID of the application's database session ('core_SessionLog'.'SessionID' <> 0)</param>
		/// <param name="application">The application being worked on</param>
		/// <param name="state">The state of the DLL (Running, Paused, Ready)</param>
		/// <param name="action">The current action that the DLL is doing</param>
		/// <param name="ret">Any special error messages</param>
		/// <returns>True or False</returns>
		public bool StartIVRApp(int childSessionID, string application, enumState state, string action, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - StartIVRApp
			// =============================================================================
			try
			{
				// The child session ID ties the sub-application to this row. A sessionTime of 1 is
				// sent here, while the Update overloads send 0.
				if (UpdateSessionStateItem(childSessionID, application, state, action, null, 1))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					// A failure here is reported as Unknown, not UnableToProcessRequest as in the
					// other public methods.
					ret = enumReturn.Unknown;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;

		}


		/// <summary>
		/// Sub Application Calls Use Only! Allows Sub Application to close a SessionLog and SessionState
		/// created by a StartIVRApp and Log Events. This is usually to handle extraneous some
		/// processing that occured from a single call in?
		/// </summary>
		/// <param name="ret">Ret value</param>
		/// <returns>True or False</returns>
		public bool StopIVRApp(out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - StopIVRApp
			// =============================================================================
			try
			{
				// The child session ID is reset to 0, the application is cleared and the state
				// goes back to Ready. A sessionTime of 2 is sent.
				if (UpdateSessionStateItem(0, string.Empty, enumState.Ready, string.Empty, null, 2))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;

		}



		/// <summary>
		/// Update Application, State and Action by Object
		/// </summary>
		/// <param name="application">Application</param>
		/// <param name="state">State</param>
		/// <param name="action">Action</param>
		/// <param name="ret">Return Value of Call</param>
		/// <returns>True or False</returns>
		public bool Update(string application, enumState state, string action, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - Update (string, enumState, string, out enumReturn)
			// =============================================================================
			try
			{
				// A null application is added to the list as is and is not changed to "-1".
				if (UpdateSessionStateItem(0, application, state, action, null, 0))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;

		}


		/// <summary>
		/// Update the state and Action by Object
		/// </summary>
		/// <param name="state">State</param>
		/// <param name="action">Action</param>
		/// <param name="ret">Return Value of Call</param>
		/// <returns></returns>
		public bool Update(enumState state, string action, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - Update (enumState, string, out enumReturn)
			// =============================================================================
			try
			{
				// An application of "-1" leaves the stored application unchanged, so only state
				// and action are written.
				if (UpdateSessionStateItem(0, "-1", state, action, null, 0))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				ret = enumReturn.Unknown;
				myReturn = false;
			}
			return myReturn;


		}


		/// <summary>
		/// Update the Action by Object
		/// </summary>
		/// <param name="action">Action value to update on record</param>
		/// <param name="ret">Return Value of Call</param>
		/// <returns>True or False</returns>
		public bool Update(string action, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - Update (string, out enumReturn)
			// =============================================================================
			try
			{
				// enumState.Null and an application of "-1" leave both stored values unchanged, so
				// only the action is written.
				if (UpdateSessionStateItem(0, "-1", enumState.Null, action, null, 0))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}

			return myReturn;
		}


		/// <summary>
		/// Update LastError Column in SessionState
		/// </summary>
		/// <param name="lastError">error message</param>
		/// <param name="ret">Error return</param>
		/// <returns>True or false</returns>
		public bool LastError(string lastError, out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - LastError (string, out enumReturn)
			// =============================================================================
			try
			{
				// An action of "-1" together with the other "-1" and Null values means only the
				// last error is written. A null lastError is also sent as "-1", so a null argument
				// changes nothing.
				if (UpdateSessionStateItem(0, "-1", enumState.Null, "-1", lastError, 0))
				{
					myReturn = true;
				}
				else
				{
					myReturn = false;
					ret = enumReturn.UnableToProcessRequest;
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}

			return myReturn;
		}


		// ============================================================================================
		// CyteRix - Remove Item Methods
		// ============================================================================================
		// To be called with only one of each are sufficient
		// 

		/// <summary>
		/// Close A Session Object and Remove It From the Database
		/// </summary>
		/// <param name="ret">Return Value of Call</param>
		/// <returns>True or False</returns>
		public bool End(out enumReturn ret)
		{
			bool myReturn = false;
			ret = enumReturn.NoError;
			// =============================================================================
			// SessionState - End
			// =============================================================================
			try
			{
				myReturn = this.EndSessionStateItem();
				if (!myReturn) ret = enumReturn.UnableToProcessRequest;
			}
			catch (Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				myReturn = false;
				ret = enumReturn.Unknown;
			}
			return myReturn;
		} 

		// ============================================================================================
		// CyteRix - Get CyteRix
		// ============================================================================================
		// To be called with only one of each are sufficient
		// 
		/// <summary>
		/// Public overload to return all session states on local machine
		/// </summary>
		/// <param name="sessions">SessionStates Dataset</param>
		/// <param name="ret">Error return</param>
		/// <returns>True or false</returns>
		public bool GetSessionState(out DataSet sessions, out enumReturn ret)
		{
			// This uses the machine stored by Start. It stays empty until Start succeeds.
			return this.GetSessionState(this.mMachine, out sessions, out ret);
		}


		/// <summary>
		/// Public overload to return all session states on remote machine
		/// </summary>
		/// <param name="machine">Machine in question</param>
		/// <param name="sessions">SessionStates Dataset</param>
		/// <param name="ret">Error return</param>
		/// <returns>True or false</returns>
		public bool GetSessionState(string machine, out DataSet sessions, out enumReturn ret)
		{
			// =============================================================================
			// SessionState - GetSessionState
			// =============================================================================
			ret = enumReturn.NoError;
			dmEnumReturn retVal = dmEnumReturn.NoError;
			bool myReturn = false;
			sessions = null;

			// With a session ID of 0 this returns false, leaves sessions null and leaves ret at
			// NoError.
			if (this.mSessionID != 0)
			{
				try
				{

					// Open Database
					if (!this.Connect(out retVal))
					{
						ret = enumReturn.DBConnectionFailed;
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						return false;
					}

					// Create List for Parameters
					SortedList list = new SortedList();
					SortedList outParams = new SortedList(new CaseInsensitiveComparer());
					list.Add("machine", machine);
					// A sessionStateID of 0 is sent along with the machine for every call.
					list.Add("sessionStateID", 0);

					// Process the Request
					if (!this.ProcessRequest("SessionStateGetItem", list, DataReturn.AsDataSet, "SessionStates", ref outParams, out retVal))
					{
						myReturn = false;
						ret = enumReturn.UnableToProcessRequest;
					}
					else
					{
						// The DataSet is read only after a successful request. On any failure
						// sessions stays null.
						sessions = this.DataSetOut;
						myReturn = true;
					}
				}
				catch (Exception e)
				{
					mLog.LogDebug(e, out mLogRet);
					myReturn = false;
					ret = enumReturn.Unknown;
				}
				finally
				{
					// A Disconnect failure overrides any earlier code, including Unknown, with
					// DBConnectionFailed and returns false. Any DataSet already read is still
					// returned in sessions.
					if (!this.Disconnect(out retVal))
					{
						myReturn = false;
						ret = enumReturn.DBConnectionFailed;
					}
				}
			}
			return myReturn;
		}

		// ============================================================================================
		// CyteRix - Get Debug
		// ============================================================================================
		/// <summary>
		/// Support for Debugging Sessions
		/// This returns an amount of session states and its associated log events
		/// </summary>
		/// <param name="whereClause">The WHERE CLAUSE for the call</param>
		/// <param name="maxRecords">Maximum number of records to return</param>
		/// <param name="sessions">SessionStates Dataset</param>
		/// <param name="ret">Error return</param>
		/// <returns>True or false</returns>
		public bool GetDebug(string whereClause, int maxRecords, out DataSet sessions, out enumReturn ret)
		{
			// =============================================================================
			// SessionState - GetDebug
			// =============================================================================
			ret = enumReturn.NoError;
			dmEnumReturn retVal = dmEnumReturn.NoError;
			bool myReturn = false;
			sessions = null;

			if (this.mSessionID != 0)
			{
				try
				{

					// Open Database
					if (!this.Connect(out retVal))
					{
						ret = enumReturn.DBConnectionFailed;
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						return false;
					}

					// Create List for Parameters
					SortedList list = new SortedList();
					SortedList outParams = new SortedList(new CaseInsensitiveComparer());
					// The where clause is passed as a procedure parameter. How it is applied is
					// decided by SessionStateGetDebug.
					list.Add("whereClause", whereClause);
					list.Add("maxRecords", maxRecords);

					// Process the Request
					if (!this.ProcessRequest("SessionStateGetDebug", list, DataReturn.AsDataSet, "SessionStateDebug", ref outParams, out retVal))
					{
						myReturn = false;
						ret = enumReturn.UnableToProcessRequest;
					}
					else
					{
						sessions = this.DataSetOut;
						myReturn = true;
					}

				}
				catch (Exception e)
				{
					mLog.LogDebug(e, out mLogRet);
					ret = enumReturn.Unknown;
					myReturn = false;
				}
				finally
				{
					// As in GetSessionState, a Disconnect failure takes precedence over the
					// earlier return code.
					if (!this.Disconnect(out retVal))
					{
						myReturn = false;
						ret = enumReturn.DBConnectionFailed;
					}
				}
			}
			return myReturn;

		}
	}

}
