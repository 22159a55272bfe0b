/*
 * Manages user accounts in the database: looking a user up by ID, creating or disabling users,
 * changing or resetting passwords, and deleting access-control entries, with User holding one
 * looked-up account. Each database method opens a connection with Connect, runs a named stored
 * procedure through ProcessRequest, and closes it with Disconnect in a finally block, where a
 * failed disconnect turns the result into false and Unknown. Passwords are hashed together with
 * the upper-cased user name, so every caller that compares or stores a hash applies the same
 * upper-casing. When a write procedure fails, its RETURN_VALUE output can map to a specific code;
 * otherwise its messageOut output is logged.
 */
using System;
using System.Data;
using System.Collections;

namespace Norbevik.Core.Security
{
	public class UserMain : Norbevik.Core.DataManager.DataMain
	{
		/// <summary>
		/// Creates the Log that the methods write failures to. If that setup throws, retValUser
		/// comes back as InitFailed, so callers should check it before using the object.
		/// </summary>
		public UserMain(out enumReturn retValUser)
		{
			try
			{
				mLog = new Norbevik.Core.DataManager.Log (out mLogRet);
				mLog.Source = "telreVio User";
				mLog.ServiceType = "Core";
				retValUser = enumReturn.NoError;
			}
			catch (Exception exp)
			{
				if (mLog != null)
				{
					mLog.LogEvent(exp, out mLogRet);
				}
				retValUser = enumReturn.InitFailed;
			}
		}
		/// <summary>
		/// Status codes for the out parameters. InvalidAccessControl covers two cases:
		/// AccessControlDeleteItem returning -101, and ResetPassword's authorizing user not being
		/// in an administrator group.
		/// </summary>
		public enum enumReturn
		{
			NoError = 0,
			InitFailed = 1,
			DBConnectionFailed = 2,
			DBResetFailed = 3,
			DBStoredProcFailed = 4,
			InvalidGroup = 5,
			CryptoError = 6,
			UserNotFound = 7,
			UserAlreadyExists = 8,
			NullPassword = 9,
			InvalidServiceType = 10,
			InvalidAccessControl = 11,
			Unknown = 99
		}
		/// <summary>
		/// Hash computed by the last CreateUser call with userID 0 that hashed successfully. Other
		/// calls and methods leave it unchanged.
		/// </summary>
		private string mAccountHash;
		private Norbevik.Core.DataManager.Log mLog;
		private Norbevik.Core.DataManager.Log.enumReturn mLogRet;
		private bool mDebug;
		/// <summary>
		/// Releases the log through Dispose when the caller never disposed the object.
		/// </summary>
		~UserMain() 
		{
			Dispose();
		}
		
		/// <summary>
		/// Disposes and clears the log, ignoring any exception from it, and suppresses finalization
		/// so the finalizer does not call Dispose again.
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
		public string AccountHash
		{
			get {return mAccountHash;}
		}
		/// <summary>
		/// Fills UserObj from the first row that UserGetItem returns for the ID. A missing user
		/// returns true with UserNotFound and a null UserObj, so callers must check both the code
		/// and the object, not just the bool.
		/// </summary>
		public bool GetUserByID(int userID, out User UserObj, out enumReturn retValUser)
		{
			UserObj = null;
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet;
			bool functionReturn = false;
			retValUser = enumReturn.NoError;
			dmRet = dmEnumReturn.NoError;
			try
			{
				SortedList InParams = new SortedList();
				SortedList OutParams = new SortedList( new CaseInsensitiveComparer());
				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					// Even these early returns pass through the finally block, so Disconnect still
					// runs and can change the result to false and Unknown.
					return false;
				}
				InParams.Clear();
				InParams.Add("userID", userID);
				if (ProcessRequest("UserGetItem", InParams, DataReturn.AsDataRows, null, ref OutParams, out dmRet) == false)
				{
					retValUser = enumReturn.DBStoredProcFailed;
					mLog.LogEvent("UserGetItem Failed for User: " + userID.ToString(), out mLogRet);
					return false; 
				}
				System.Data.DataRowCollection drc = DataRowsOut;
				if (drc.Count  > 0)
				{
					System.Data.DataRow datarow = drc[0];
					UserObj = new User();
					// GroupName must be a column of the UserGetItem result; a missing column
					// throws and is reported as Unknown.
					UserObj.GroupID = Convert.ToInt32(datarow["GroupID"]);
					UserObj.UserName = datarow["UserName"].ToString();
					UserObj.UserID = Convert.ToInt32(datarow["UserID"]);
					UserObj.GroupName = datarow["GroupName"].ToString();
					functionReturn = true;
				}

				else
				{
					retValUser = enumReturn.UserNotFound;
					mLog.LogEvent("User entry not found for user: " + userID.ToString(), out mLogRet);
					functionReturn = true;
				}
			}
			catch (Exception exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				functionReturn = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					functionReturn = false;
				}
			}

			return functionReturn;

		}
		/// <summary>
		/// Deletes one access-control entry by ID. The ID is sent to the procedure as a string, not
		/// an int.
		/// </summary>
		public bool DeleteAccessControl(int accessControlID, out enumReturn retValUser)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet;
			bool functionReturn = false;
			retValUser = enumReturn.NoError;
			dmRet = dmEnumReturn.NoError;
			try
			{
				SortedList InParams = new SortedList();
				SortedList OutParams = new SortedList( new CaseInsensitiveComparer());
				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					return false;
				}
				InParams.Clear();
				InParams.Add("accessControlID", accessControlID.ToString());
				if (ProcessRequest("AccessControlDeleteItem", InParams, DataReturn.AsNonQuery, null, ref OutParams, out dmRet) == false)
				{
					// RETURN_VALUE decides the failure code: -101 gives InvalidAccessControl
					// without logging, and any other value gives DBStoredProcFailed with
					// messageOut logged. If RETURN_VALUE is absent, the ToString call throws and
					// the catch reports Unknown.
					int sqlRetValue = Convert.ToInt32(OutParams["RETURN_VALUE"].ToString());
					if (sqlRetValue == -101)
						retValUser = enumReturn.InvalidAccessControl;
					else
					{
						retValUser = enumReturn.DBStoredProcFailed;
						mLog.LogEvent(OutParams["messageOut"].ToString(), out mLogRet);
					}
					functionReturn = false;
				}
				else
					functionReturn = true;
			}
			catch (Exception exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				functionReturn = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					functionReturn = false;
				}
			}
			return functionReturn;
		}
		/// <summary>
		/// When userID is 0, hashes the password and adds a user. When userID is nonzero, no hash
		/// is made, so the password parameter is sent as the empty string. On success userID is
		/// overwritten with the procedure's userID output, and names are upper-cased first.
		/// </summary>
		public bool CreateUser(ref int userID, string userName, string password, string xmlText, out enumReturn retValUser)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = default;
			bool functionReturn = false;
			retValUser = enumReturn.NoError;
			string accountHash;
			Norbevik.Core.DataManager.Crypto.enumReturn cryptoRet;
			try
			{
				accountHash = string.Empty;

				Norbevik.Core.DataManager.Crypto cryptoLib = new Norbevik.Core.DataManager.Crypto (out cryptoRet);
				
				userName = userName.ToUpper();

				// We set the password to null if the name of the user is a system default
				if (userName.StartsWith("SYS_"))
					password = null;

				// The connection is opened before hashing, so a hash failure still goes through
				// Disconnect in the finally block.
				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					functionReturn = false; 
				}
				
				else
				{
					bool canExec = false;
					if (userID==0)
					{
						
						if (!cryptoLib.GenPasswordHash(userName, password, out accountHash, out cryptoRet))
						{
							retValUser = enumReturn.CryptoError;
							mLog.LogEvent("GetPasswordHash Failed for user " + userName, out mLogRet);
							canExec = false;
							functionReturn = false;
						}
						else
						{
							mAccountHash = accountHash;
							canExec = true;
						}
					}
					else
						canExec = true;

					if (canExec)
					{
						SortedList InParams = new SortedList();
						InParams.Add("userName", userName);
						InParams.Add("password", accountHash);
						InParams.Add("xmlText", xmlText);
						InParams.Add("userID", userID);

						SortedList OutParams = new SortedList( new CaseInsensitiveComparer());				
						if (ProcessRequest("UserAddItem", 
							InParams, 
							DataReturn.AsNonQuery, null,
							ref OutParams,
							out dmRet) == false)
						{
							// -104 maps to UserAlreadyExists without logging. Any other value
							// gives DBStoredProcFailed with the procedure's messageOut logged.
							int sqlRetValue = Convert.ToInt32(OutParams["RETURN_VALUE"].ToString());
							switch (sqlRetValue)
							{
								case -104:
									retValUser = enumReturn.UserAlreadyExists;
									break;
								default:
									retValUser = enumReturn.DBStoredProcFailed;
									mLog.LogEvent(OutParams["messageOut"].ToString(), out mLogRet);
									break;
							}
							functionReturn = false;
						}
						else
						{
							// Because OutParams uses a case-insensitive comparer, the userID
							// output is found whatever case the procedure gives its key.
							userID = Convert.ToInt32(OutParams["userID"]);
							functionReturn = true;
						}
					}
				}
			}
			catch (SystemException exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				functionReturn = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					functionReturn = false;
				}
			}
			return functionReturn;
		}
		/// <summary>
		/// Calls the DisableUser procedure for the upper-cased name. Every procedure failure gives
		/// DBStoredProcFailed with messageOut logged.
		/// </summary>
		public bool DeleteUser(string userName, out enumReturn retValUser)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = dmEnumReturn.NoError;
			bool functionReturn = false;
			retValUser = enumReturn.NoError;
			try
			{
				userName = userName.ToUpper();

				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					functionReturn = false; 
				}
				
				else
				{
					SortedList InParams = new SortedList();
					SortedList OutParams = new SortedList( new CaseInsensitiveComparer());
					InParams.Add("userName", userName);
					if (ProcessRequest("DisableUser", 
						InParams,
						DataReturn.AsNonQuery, null,
						ref OutParams,
						out dmRet) == false)
					{
						int sqlRetValue = Convert.ToInt32(OutParams["RETURN_VALUE"].ToString());
						retValUser = enumReturn.DBStoredProcFailed;
						mLog.LogEvent(OutParams["messageOut"].ToString(), out mLogRet);
						functionReturn = false; 
					}
					else
					{
						functionReturn = true;
					}
				}
			}	
			catch (SystemException exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				functionReturn = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					functionReturn = false;
				}
			}
			return functionReturn;
		}
		/// <summary>
		/// Treats password as plain text, so it is hashed before the current credentials are
		/// checked.
		/// </summary>
		public bool ChangePassword(String userName, string password, string newPassword, out enumReturn retValUser)
		{
			return ChangePassword(userName, password, true, newPassword, out retValUser);
		}
		/// <summary>
		/// Checks the current credentials with GetUser, then stores a hash of newPassword through
		/// UserLoginUpdate. Each step is guarded by goodExit, so the first failure sets the code
		/// and skips the rest. When hashPassword is false, password is taken as an existing hash
		/// and sent unchanged.
		/// </summary>
		public bool ChangePassword(String userName, string password, bool hashPassword, string newPassword, out enumReturn retValUser)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = default;
			bool Return = false;
			retValUser = enumReturn.NoError;
			string accountHash;
			System.Data.DataRowCollection drc;
			SortedList InParams;
			SortedList OutParams;
			Norbevik.Core.DataManager.Crypto.enumReturn cryptoRet;
			try
			{
				accountHash = string.Empty;
				InParams = new SortedList();
				OutParams = new SortedList( new CaseInsensitiveComparer());
				//  Generate the password hash.
				Norbevik.Core.DataManager.Crypto cryptoLib = new Norbevik.Core.DataManager.Crypto (out cryptoRet);
				
				userName = userName.ToUpper();

				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					Return = false; 
				}
				
				else
				{	// Validate input and make sure user name is valid.
					bool goodExit = true;
					// Only the current password is checked for null or empty here; newPassword
					// goes straight to GenPasswordHash.
					if (password == null || password == string.Empty)
					{
						retValUser = enumReturn.NullPassword;
						mLog.LogEvent("Null/Empty Password not allowed", out mLogRet);
						goodExit = false;
						Return = false;
					}
					if (goodExit)
					{
						// The nested if has no braces, so the hash is generated only when
						// hashPassword is true. Otherwise accountHash stays empty until it is set
						// from password below.
						if (hashPassword)
							if (!cryptoLib.GenPasswordHash(userName, password, out accountHash, out cryptoRet))
							{
								retValUser = enumReturn.CryptoError;
								mLog.LogEvent("GenPasswordHash Failed for user " + userName, out mLogRet);
								goodExit = false;
								Return = false;
							}
					}
					if (goodExit)
					{
						if (!hashPassword)
							accountHash = password;
						InParams.Add("userName", userName);
						InParams.Add("password", accountHash);
						if (ProcessRequest("GetUser", 
							InParams, 
							DataReturn.AsDataRows, 
							null, ref OutParams, out dmRet) == false)
						{
							retValUser = enumReturn.DBStoredProcFailed;
							mLog.LogEvent("GetUser Failed for user " + userName, out mLogRet);
							goodExit = false;
							Return = false;
						}
					}
					
					if (goodExit)
					{
						drc = DataRowsOut;
						if (drc.Count == 0) // User does not exist then return error.
						{
							retValUser = enumReturn.UserNotFound;
							goodExit = false;
							Return = false;
						}
					}
					// Reset runs after GetUser has produced its rows and before the update call. A
					// failure gives DBResetFailed.
					if (goodExit && !Reset(out dmRet))
					{
						retValUser = enumReturn.DBResetFailed;
						mLog.LogEvent("Reset Failed for user " + userName, out mLogRet);
						goodExit = false;
						Return = false;
					}	
					// The new password is always hashed, whatever hashPassword was, using the same
					// upper-cased name.
					if (goodExit && !cryptoLib.GenPasswordHash(userName, newPassword, out accountHash, out cryptoRet))
					{
						retValUser = enumReturn.CryptoError;
						mLog.LogEvent("Gen User Hash Failed for user " + userName, out mLogRet);
						goodExit = false;
						Return = false;
					}
					if (goodExit)
					{
						// Both lists are cleared so the GetUser inputs and outputs are not sent to
						// or mixed into UserLoginUpdate.
						InParams.Clear();
						InParams.Add("userName", userName);
						InParams.Add("password", accountHash);
						OutParams.Clear();
						if (ProcessRequest("UserLoginUpdate", InParams, DataReturn.AsNonQuery, null, ref OutParams, out dmRet) == false)
						{
							// -103 maps to UserNotFound without logging. Other values give
							// DBStoredProcFailed with messageOut logged.
							int sqlRetValue = Convert.ToInt32(OutParams["RETURN_VALUE"].ToString());
							switch (sqlRetValue)
							{
								case -103:
									retValUser = enumReturn.UserNotFound;
									break;
								default:
									retValUser = enumReturn.DBStoredProcFailed;
									mLog.LogEvent(OutParams["messageOut"].ToString(), out mLogRet);
									break;
							}
							Return = false;
						}
						else
						{
							Return = true;
						}
					}
				}
			}
			catch (SystemException exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				Return = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					Return = false;
				}
			}
			return Return;
		}
		/// <summary>
		/// Sets userName's password without the old one, but only if the first UserGroupGetItem row
		/// for authUserName has GroupName "System Administrator" or "Administrator". The new hash
		/// is made before that check. The target user is not looked up first; a missing target only
		/// shows up as UserLoginUpdate returning -103.
		/// </summary>
		public bool ResetPassword(String userName, string newPassword, string authUserName, out enumReturn retValUser)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = default;
			bool Return = false;
			retValUser = enumReturn.NoError;
			string accountHash = default;
			System.Data.DataRowCollection drc;
			SortedList InParams;
			SortedList OutParams;
			Norbevik.Core.DataManager.Crypto.enumReturn cryptoRet;
			try
			{
				InParams = new SortedList();
				OutParams = new SortedList( new CaseInsensitiveComparer());
				//  Generate the password hash.
				Norbevik.Core.DataManager.Crypto cryptoLib = new Norbevik.Core.DataManager.Crypto (out cryptoRet);
				userName = userName.ToUpper();

				if (Connect(out dmRet) == false)
				{
					retValUser = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					Return = false; 
				}
				
				else
				{	// Validate input and make sure user name is valid.
					bool goodExit = true;
					if (!cryptoLib.GenPasswordHash(userName, newPassword, out accountHash, out cryptoRet))
					{
						retValUser = enumReturn.CryptoError;
						mLog.LogEvent("Gen User Hash Failed for user " + userName, out mLogRet);
						goodExit = false;
						Return = false;
					}
					if (goodExit)
					{// Make sure account is authroized to change ANY password.
						// An empty groupName is sent with the authorizing user's name, which is
						// not upper-cased like userName.
						InParams.Add("groupName", "");
						InParams.Add("userName", authUserName);
						if (ProcessRequest("UserGroupGetItem", 
							InParams, 
							DataReturn.AsDataRows, 
							null, 
							ref OutParams, 
							out dmRet) == false)
						{
							retValUser = enumReturn.DBStoredProcFailed;
							mLog.LogEvent("UserGroupGetItem Failed for user " + userName, out mLogRet);
							goodExit = false;
							Return = false; 
						}
					}	
				
					if (goodExit)
					{
						drc = DataRowsOut;
						if (drc.Count == 0) // User does not exist then return error.
						{
							retValUser = enumReturn.UserNotFound;
							goodExit = false;
							Return = false;
						}
						else
						{
							System.Data.DataRow datarow = drc[0];
							// The comparison is exact and case-sensitive, so any other spelling or
							// group name is refused with InvalidAccessControl.
							if (datarow["GroupName"].ToString() != "System Administrator" &&
								    datarow["GroupName"].ToString() != "Administrator")
							{
								retValUser = enumReturn.InvalidAccessControl;
								goodExit = false;
								Return = false;
							}
						}

	
					}
					if (goodExit && !Reset(out dmRet))
					{
						retValUser = enumReturn.DBResetFailed;
						mLog.LogEvent("Reset Failed for user " + userName, out mLogRet);
						goodExit = false;
						Return = false;
					}	
					
					if (goodExit)
					{
						InParams.Clear();
						InParams.Add("userName", userName);
						InParams.Add("password", accountHash);
						OutParams.Clear();
						if (ProcessRequest("UserLoginUpdate", InParams, DataReturn.AsNonQuery, null, ref OutParams, out dmRet) == false)
						{
							int sqlRetValue = Convert.ToInt32(OutParams["RETURN_VALUE"].ToString());
							switch (sqlRetValue)
							{
								case -103:
									retValUser = enumReturn.UserNotFound;
									break;
								default:
									retValUser = enumReturn.DBStoredProcFailed;
									mLog.LogEvent(OutParams["messageOut"].ToString(), out mLogRet);
									break;
							}
							Return = false;
						}
						else
						{
							Return = true;
						}
					}
				}
			}
			catch (SystemException exp)
			{
				retValUser = enumReturn.Unknown;   
				mLog.LogEvent(exp, out mLogRet);
				return false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					retValUser = enumReturn.Unknown;  
					Return = false;
				}
			}
			return Return;
		}
	}

	/// <summary>
	/// Plain holder for one account filled by GetUserByID. The string properties start as empty
	/// strings rather than null.
	/// </summary>
	public class User
	{
		private string mUserName = "";
		private int mGroupID;
		private int mUserID = 0;
		private string mGroupName = "";
		public User()
		{
				
		}
		public string UserName
		{
			get
			{
				return mUserName;
			}
			set
			{
				mUserName = value;
			}
		}
		public int GroupID
		{
			get
			{
				return mGroupID;
			}
			set
			{
				mGroupID = value;
			}
		}
		public int UserID
		{
			get
			{
				return mUserID;
			}
			set
			{
				mUserID = value;
			}
		}
		public string GroupName
		{
			get
			{
				return mGroupName;
			}
			set
			{
				mGroupName = value;
			}
		}
	}
}
