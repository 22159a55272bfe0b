/*
 * Authenticates a user against the database and exposes the resulting identity, and also returns
 * user and user-group data sets. Each database method follows the same pattern: Connect from the
 * DataMain base, run a named stored procedure through ProcessRequest with a SortedList of inputs,
 * read DataRowsOut or DataSetOut, then Disconnect in a finally block. Every method reports both a
 * bool and an enumReturn out code, and a failed Disconnect overrides both with false and Unknown.
 * AuthenticateUser stores the identity and a session token in fields that the read-only properties
 * expose until the next call.
 */
using System;
using System.Data;
using System.Collections;
namespace Norbevik.Core.Security
{
	public class AuthenticationMain : Norbevik.Core.DataManager.DataMain
	{
		/// <summary>
		/// Creates the Log that the methods write failures to. If that setup throws, retValSecurity
		/// comes back as InitFailed, so callers should check it before using the object.
		/// </summary>
		public AuthenticationMain(out enumReturn retValSecurity)
		{
			retValSecurity = enumReturn.NoError;
			try
			{
				mLog = new Norbevik.Core.DataManager.Log(out mLogRet);
				mLog.Source = "telreVio Auth";
				mLog.ServiceType = "Core";
				retValSecurity = enumReturn.NoError;
			}
			catch (Exception exp)
			{
				if (mLog != null)
				{
					mLog.LogEvent(exp, out mLogRet);
				}
				retValSecurity = enumReturn.InitFailed;
			}
		}
		/// <summary>
		/// Status codes for the out parameters. Unknown is used for caught exceptions and failed
		/// disconnects, and in the two query methods also for a failed stored procedure call.
		/// </summary>
		public enum enumReturn
		{
			NoError = 0,
			InitFailed = 1,
			InvalidUser = 2,
			DBConnectionFailed = 3,
			DBResetFailed = 4,
			DBStoredProcFailed = 5,
			CryptoError = 6,
			Unknown = 99
		}
		/// <summary>
		/// Token built by AuthenticateUser from the account hash, the caller's IP and a new GUID,
		/// so two logins by the same user from the same IP still get different tokens.
		/// </summary>
		private string mSecurityHash;
		private bool mIsAuthenticated;
		private string mUserName;
		private int mGroupID;
		private int mUserID;
		private bool mDebug;
		private Norbevik.Core.DataManager.Log mLog;
		private Norbevik.Core.DataManager.Log.enumReturn mLogRet;
		/// <summary>
		/// Releases the log through Dispose when the caller never disposed the object.
		/// </summary>
		~AuthenticationMain() 
		{
			Dispose();
		}
		
		/// <summary>
		/// Disposes and clears the log, ignoring any exception from it, and suppresses finalization
		/// so the finalizer does not call Dispose a second time.
		/// </summary>
		public override void Dispose() 
		{
			try
			{
				if (mLog != null)
				{
					mLog.Dispose ();
					mLog = null;
				}
			}
			catch {}
			finally
			{
				GC.SuppressFinalize(this);
			}
		}
		public bool Debug
		{
			get { return mDebug; }
			set { mDebug = value; }
		}
		public string SecurityHash
		{
			get {return mSecurityHash;}
		}
		public bool IsAuthenticated
		{
			get {return mIsAuthenticated;}
		}
		public string UserName
		{
			get {return mUserName;}
		}
		public int GroupID
		{
			get {return mGroupID;}
		}
		public int UserID
		{
			get {return mUserID;}
		}

		/// <summary>
		/// Returns true only when GetUser finds a row for the upper-cased name and its password
		/// hash, that row's UserName equals the upper-cased name exactly, and a token is created.
		/// The hash input uses the upper-cased name, so "admin" and "ADMIN" hash the same way for
		/// the same password.
		/// </summary>
		public bool AuthenticateUser(string userName, string password, string ip, out enumReturn retValSecurity)
		{
			bool functionReturn = false;
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = dmEnumReturn.NoError;
			string accountHash;
			Norbevik.Core.DataManager.Crypto.enumReturn cryptoRet;
			try
			{
				System.Data.DataRowCollection drc;
				SortedList InParams = new SortedList();
				retValSecurity = enumReturn.NoError;
				// Clears the results of any earlier call so this attempt does not start with
				// another user's values in the properties.
				mIsAuthenticated = false;
				mGroupID = 0;
				mUserID = 0;
				mSecurityHash = null;
				mUserName = null;
				
				//  Generate the password hash.
				Norbevik.Core.DataManager.Crypto cryptoLib = new Norbevik.Core.DataManager.Crypto (out cryptoRet);
				// A hash failure stops here, before any database connection is opened.
				if (!cryptoLib.GenPasswordHash(userName.ToUpper() , password, out accountHash, out cryptoRet))
				{
					retValSecurity = enumReturn.CryptoError;
					mLog.LogEvent("Unable to Generate Password Hash for user " + userName, out mLogRet);
					functionReturn = false;
				}
					
				else
				{	
					// The upper-cased value is what is sent to GetUser and compared with the
					// returned row.
					userName = userName.ToUpper();
					if (Connect(out dmRet) == false)
					{
						retValSecurity = enumReturn.DBConnectionFailed;
						mLog.LogEvent("Unable to Connect to DB", out mLogRet);
						functionReturn = false; 
					}
				
					else
					{
						InParams.Add("userName", userName);
						InParams.Add("password", accountHash);
					
						// Output parameter keys are looked up without regard to case.
						SortedList OutParams = new SortedList( new CaseInsensitiveComparer());
						if (ProcessRequest("GetUser", 
							InParams, 
							DataReturn.AsDataRows, 
							null,
							ref OutParams, 
							out dmRet) == false)
						{
							retValSecurity = enumReturn.DBStoredProcFailed;
							mLog.LogEvent("GetUser Failed for user " + userName, out mLogRet);
							functionReturn = false; 
						}
					
						else
						{
							drc = DataRowsOut;
							if (drc.Count > 0)
							{
								System.Data.DataRow datarow = drc[0];
						
								//  Need to check if the user names match as '' not provided for the user
								//  names result in a match.
								if (datarow["UserName"].ToString() != userName)
								{
									retValSecurity = enumReturn.InvalidUser;
									mLog.LogEvent("UserName not in return values for user " + userName, out mLogRet);
									functionReturn = false;
								}
							
								else
								{
									// GroupID and UserID are stored before the token is created,
									// so they keep these values even if CreateToken then fails.
									mGroupID = Convert.ToInt32(datarow["GroupID"]);
									mUserID = Convert.ToInt32(datarow["UserID"]);
								
									if (cryptoLib.CreateToken(accountHash + ip + Guid.NewGuid().ToString(),
											out mSecurityHash,
											out cryptoRet) == false)
									{
										mIsAuthenticated = false;
										retValSecurity = enumReturn.CryptoError;
										mLog.LogEvent("Create Token Failed for user " + userName, out mLogRet);
										functionReturn = false;
									}
									else
									{
										mIsAuthenticated = true;
										retValSecurity = enumReturn.NoError;   
										functionReturn = true;
									}
								}
							}
							else
							{
								// No matching row means a wrong name or password; this case
								// returns InvalidUser without logging.
								mIsAuthenticated = false;   
								retValSecurity = enumReturn.InvalidUser;   
								functionReturn = false;
							}
							// Set whenever GetUser succeeds, including failed logins, so callers
							// must check IsAuthenticated rather than UserName.
							mUserName = userName;
						}
					}
				}	
			}
			catch (SystemException exp)
			{
				mIsAuthenticated = false;
				mGroupID = 0;
				mUserID = 0;
				mSecurityHash = null;
				mUserName = null;
				retValSecurity = enumReturn.Unknown;            
				mLog.LogEvent(exp, out mLogRet);
				functionReturn = false;
			}
			finally
			{
				// Runs on every path, including early failures, and overrides the result if the
				// connection cannot be closed.
				if (!Disconnect(out dmRet))
				{
					retValSecurity = enumReturn.Unknown;  
					functionReturn = false;
				}
			}		
			return functionReturn;		
		}
		/// <summary>
		/// Returns the UserGetItem result for the name and service type as a DataSet; User stays
		/// null on any failure. Unlike AuthenticateUser, the name is passed as given, not
		/// upper-cased.
		/// </summary>
		public bool GetUserByServiceType(String userName, String serviceType, out DataSet User, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = dmEnumReturn.NoError;

			User = null;
			bool functionReturnValue = false;
			try
			{
				if (Connect(out dmRet) == false)
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					functionReturnValue = false;
				}
				
				else
				{
					SortedList OutParams =  new SortedList( new CaseInsensitiveComparer());
					SortedList InParams = new SortedList();

					InParams.Add("userName", userName);
					InParams.Add("serviceType", serviceType);
					if (ProcessRequest("UserGetItem", InParams, DataReturn.AsDataSet, "User", ref OutParams, out dmRet) == false)
					{
						functionReturn = enumReturn.Unknown;
						mLog.LogEvent("GetUsers Failed ", out mLogRet);
						functionReturnValue = false; 
					}
				
					else
					{
						User = DataSetOut;
						functionReturnValue = true;
					}
				}
			}
			catch
			{
				functionReturn = enumReturn.Unknown;
				mLog.LogEvent("System Exception in telreVio.GetUsers", out mLogRet);
				functionReturnValue = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;  
					functionReturnValue = false;
				}
			}
			return functionReturnValue;
		}
		/// <summary>
		/// Calls UserGroupGetItem with an empty input list and returns its whole result as a
		/// DataSet; userGroups stays null on failure.
		/// </summary>
		public bool GetUserGroups(out DataSet userGroups, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = dmEnumReturn.NoError;
			bool functionReturnValue = false;
			userGroups = null;

			try
			{
				if (Connect(out dmRet) == false)
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					functionReturnValue = false;
				}
				
				else
				{
					SortedList OutParams =  new SortedList( new CaseInsensitiveComparer());
					SortedList InParams = new SortedList();

					if (ProcessRequest("UserGroupGetItem", InParams, DataReturn.AsDataSet, "User", ref OutParams, out dmRet) == false)
					{
						functionReturn = enumReturn.Unknown;
						mLog.LogEvent("GetUserGroups Failed ", out mLogRet);
						functionReturnValue = false; 
					}
				
					else
					{
						userGroups = DataSetOut;
						functionReturnValue = true;
					}
				}
			}
			catch
			{
				functionReturn = enumReturn.Unknown;
				mLog.LogEvent("System Exception in telreVio.GetUserGroups", out mLogRet);
				functionReturnValue = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;  
					functionReturnValue = false;
				}
			}
			return functionReturnValue;
		}
	}
}
