using System;
using System.Collections;

namespace Norbevik.Core.Customer 
{
	public class CustomerMain : Norbevik.Core.DataManager.DataMain
	{
		private int		mSessionID = 0;
		private Norbevik.Core.DataManager.Log	mLog;
		private Norbevik.Core.DataManager.Log.enumReturn	mLogRet;

		public CustomerMain()
		{
		}

		/// <summary>
		/// A session ID of 0 is rejected through retVal rather than an exception. The object is
		/// still created, but mLog stays null.
		/// </summary>
		public CustomerMain(int	sessionID,
		                    out	enumReturn retVal)	
		{
			retVal = enumReturn.NoError;

			try
			{
				if (sessionID == 0)
				{
					retVal = enumReturn.RequiredSessionIDNotSupplied;
				}
				else
				{
					this.mSessionID = sessionID;

					// Create so other methods can be used.
					this.mLog =  new Norbevik.Core.DataManager.Log(out this.mLogRet);

					// Every log entry from this object is tagged with this session and source.
					this.mLog.SessionID   = this.mSessionID;
					this.mLog.Source      = "raltaRio";
					this.mLog.ServiceType = "Core";
				}
			}
			catch	(Exception ex)
			{
				// Trap errors.
				base.LogEvent(ex);
				// Construction errors are logged through the base class because mLog may not exist
				// yet.
				retVal = enumReturn.Unknown; 
			}
		}

		// Explicity call from program that uses this object to free up
		// resources as soon as possible. 
		public override void Dispose()
		{
			try
			{
				// The null check and reset make repeated Dispose calls harmless, including the
				// call from the finalizer.
				if (this.mLog != null)
				{
					this.mLog.Dispose();
					this.mLog = null;
				}
			
				base.Dispose();
			}
			catch {}
			finally
			{
				// Clear up object.
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Only reached when Dispose was not called, because Dispose suppresses finalization.
		/// </summary>
		~CustomerMain()
		{
			this.Dispose();
		}

		public bool GetCustomer(string	Account,
                                out	SortedList customerSL,
		                        out	enumReturn retVal) 
		{
			// Passed as out to Connect, ProcessRequest and Disconnect, so it carries the data
			// layer's status from the last of those calls.
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmConnectRetVal = default(Norbevik.Core.DataManager.DataMain.dmEnumReturn);

			retVal = enumReturn.NoError;
			bool gResetOK			= true;
			customerSL				= null;
			bool			blnRet;
			// Return Values.
			int				intRetVal				= 0;
			string			strErrMsg				= string.Empty;

			try
			{
				// Ensure no trailing spaces
				Account = Account.Trim();

				// Check mandatory items
				if (Account == string.Empty)
				{
					retVal = enumReturn.AccountRequired;
					gResetOK = false;
				}
				else
				{
					// Connect to server.
					gResetOK = base.Connect(out dmConnectRetVal);
					if (!gResetOK)
					{
						retVal   = enumReturn.ConnectFailed; 
						gResetOK = false;
					}
					else
					{
						// Prepare parameter list send and expected return.
						SortedList 	responseSL = new SortedList(new CaseInsensitiveComparer());
						// Key order in sendSL follows the SortedList ordering, not the order of
						// the Add calls.
						SortedList	sendSL     = new SortedList();

						sendSL.Add("Account",   Account);
						// RetVal and ErrMsg go out as 0 and empty. The RetVal that comes back in
						// responseSL decides the outcome below.
						sendSL.Add("RetVal",    intRetVal);
						sendSL.Add("ErrMsg",    strErrMsg);

						// Set up before call.
						blnRet = base.ProcessRequest("CustomerGetItem",
						                             sendSL,
							                         DataReturn.AsDataSet,
						                             null,
						                             ref responseSL,
						                             out dmConnectRetVal);

						// Now check return processing.
						if (blnRet == false)
						{
							// Get return value.
							// Allow return from SQL Server.
							if (Convert.ToInt32(responseSL["RetVal"].ToString()) != 0)
							{
								switch (Convert.ToInt32(responseSL["RetVal"].ToString()))
								{
									// The same server code means different things per request:
									// -103 is AccountIncorrect here but DeleteFailed in
									// DeleteCustomer.
									case -100:
										retVal = enumReturn.AccountRequired;
										gResetOK = false;
										break;
									case -103:
										retVal = enumReturn.AccountIncorrect;
										gResetOK = false;
										break;
									default:
										// customerSL is only assigned on the success branch, so any
										// other code means no record came back.
										if (customerSL == null)
										{
											retVal = enumReturn.NoItems;
											gResetOK = false;
										}
										break;
								}
							}
							else
							{
								// Process has failed.
								retVal = enumReturn.ProcessRequestFailed;
								gResetOK = false;
							}
						}
						else
						{
							// Everything worked.

							// Returns return values and data items as Sorted List.
							// Need this to pass data items back.
							customerSL = responseSL;

							retVal = enumReturn.NoError;
							gResetOK = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// mLog is only set by the session-ID constructor. This object must be built that
				// way for this handler to log.
				if (this.mLog != null)
				{
					this.mLog.LogDebug(ex, out this.mLogRet);
				}
				retVal = enumReturn.Unknown;
				gResetOK = false;
			}
			finally
			{
				// Runs even when Connect was never called or failed. A failed disconnect replaces
				// whatever status was set earlier with DisconnectFailed and returns false.
				if (!base.Disconnect(out dmConnectRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					gResetOK = false;
				}
			}
			return gResetOK;
		}

		public bool UpdateCustomer(string	Account,
			string	CustomerPIN,
			string	POCode,
			string	POBox,
		    string	CustomerPhone,
			out	SortedList customerSL,
			out	enumReturn retVal) 
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmConnectRetVal = default(Norbevik.Core.DataManager.DataMain.dmEnumReturn);

			retVal = enumReturn.NoError;
			bool gResetOK			= true;
			customerSL				= null;
			bool			blnRet;
			// Return Values.
			int				intRetVal				= 0;
			string			strErrMsg				= string.Empty;

			try
			{
				// Ensure no trailing spaces
				Account = Account.Trim();
				if (CustomerPIN != null)
				{
					CustomerPIN = CustomerPIN.Trim();
				}
				if (POCode != null)
				{
					POCode = POCode.Trim();
				}
				if (POBox != null)
				{
					POBox = POBox.Trim();
				}
				if (CustomerPhone != null)
				{
					CustomerPhone = CustomerPhone.Trim();
				}

				// Check mandatory items
				if (Account == string.Empty)
				{
					retVal = enumReturn.AccountRequired;
					gResetOK = false;
				}
				else if (string.IsNullOrEmpty(CustomerPIN))
				{
					retVal = enumReturn.PINRequired;
					gResetOK = false;
				}
				else if (string.IsNullOrEmpty(POCode))
				{
					retVal = enumReturn.POCodeRequired;
					gResetOK = false;
				}
				else if (string.IsNullOrEmpty(POBox))
				{
					retVal = enumReturn.POBoxRequired;
					gResetOK = false;
				}
				else if (string.IsNullOrEmpty(CustomerPhone))
				{
					retVal = enumReturn.CustomerPhoneRequired;
					gResetOK = false;
				}
				else
				{
					// Connect to server.
					gResetOK = base.Connect(out dmConnectRetVal);
					if (!gResetOK)
					{
						retVal   = enumReturn.ConnectFailed; 
						gResetOK = false;
					}
					else
					{
						// Prepare parameter list send and expected return.
						SortedList 	responseSL = new SortedList(new CaseInsensitiveComparer());
						SortedList	sendSL     = new SortedList();

						sendSL.Add("Account",   Account);
						sendSL.Add("CustomerPIN", CustomerPIN);
						sendSL.Add("POCode", POCode);
						sendSL.Add("POBox", POBox);
						sendSL.Add("CustomerPhone", CustomerPhone);
						sendSL.Add("RetVal",    intRetVal);
						sendSL.Add("ErrMsg",    strErrMsg);

						// Set up before call.
						blnRet = base.ProcessRequest("CustomerUpdateItem",
							sendSL,
							DataReturn.AsNonQuery,
							null,
							ref responseSL,
							out dmConnectRetVal);

						// Now check return processing.
						if (blnRet == false)
						{
							retVal = enumReturn.ProcessRequestFailed;
							gResetOK = false;
						}
						else
						{
							// Everything worked.
							// Returns return values and data items as Sorted List.
							// Need this to pass data items back.
							customerSL = responseSL;

							// The console after all this work has to check for actual errors. 
							if (Convert.ToInt32(responseSL["RetVal"].ToString()) != 0)
							{
								// Any nonzero RetVal makes the call return false, whichever status
								// it maps to.
								gResetOK = false;

								// Get return value.
								// Need explciit address so this code can be
								// used by native C# clients.
								switch (Convert.ToInt32(responseSL["RetVal"].ToString()))
								{
									case -100:
										retVal = enumReturn.AccountRequired;
										break;
									case -106:
										retVal = enumReturn.InsertFailed;
										break;
									case -107:
										retVal = enumReturn.UpdatePINFailed;
										break;
									case -108:
										retVal = enumReturn.UpdateFailed;
										break;
									default:
										// Any nonzero RetVal not listed above is reported as
										// NoItems.
										retVal   = enumReturn.NoItems;
										break;
								}
							}
							else
							{
								retVal   = enumReturn.NoError;
								gResetOK = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (this.mLog != null)
				{
					this.mLog.LogDebug(ex, out this.mLogRet);
				}
				retVal = enumReturn.Unknown;
				gResetOK = false;
			}
			finally
			{
				if (!base.Disconnect(out dmConnectRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					gResetOK = false;
				}
			}
			return gResetOK;
		}

		public bool DeleteCustomer(string	Account,
			out	enumReturn retVal) 
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmConnectRetVal = default(Norbevik.Core.DataManager.DataMain.dmEnumReturn);

			retVal = enumReturn.NoError;
			bool gResetOK			= true;
			bool			blnRet;
			// Return Values.
			int				intRetVal				= 0;
			string			strErrMsg				= string.Empty;

			try
			{
				// Ensure no trailing spaces
				Account = Account.Trim();

				// Check mandatory items
				if (Account == string.Empty)
				{
					retVal = enumReturn.AccountRequired;
					gResetOK = false;
				}
				else
				{
					// Connect to server.
					gResetOK = base.Connect(out dmConnectRetVal);
					if (!gResetOK)
					{
						retVal   = enumReturn.ConnectFailed; 
						gResetOK = false;
					}
					else
					{
						// Prepare parameter list send and expected return.
						SortedList 	responseSL = new SortedList(new CaseInsensitiveComparer());
						SortedList	sendSL     = new SortedList();

						sendSL.Add("Account",   Account);
						sendSL.Add("RetVal",    intRetVal);
						sendSL.Add("ErrMsg",    strErrMsg);

						// Set up before call.
						blnRet = base.ProcessRequest("CustomerDeleteItem",
							sendSL,
							DataReturn.AsNonQuery,
							null,
							ref responseSL,
							out dmConnectRetVal);

						// Now check return processing.
						if (blnRet == false)
						{
							// Process has failed.
							retVal = enumReturn.ProcessRequestFailed;
							gResetOK = false;
						}
						else
						{
							// Everything worked.

							// The console after all this work has to check for actual errors. 
							if (Convert.ToInt32(responseSL["RetVal"].ToString()) != 0)
							{
								// Get return value.
								// Need explciit address so this code can be
								// used by native C# clients.
								switch (Convert.ToInt32(responseSL["RetVal"].ToString()))
								{
									case -100:
										retVal   = enumReturn.AccountRequired;
										gResetOK = false;
										break;
									case -102:
										retVal   = enumReturn.AccountIncorrect;
										gResetOK = false;
										break;
									case -103:
										retVal   = enumReturn.DeleteFailed;
										gResetOK = false;
										break;
									default:
										// Any nonzero RetVal not listed above is reported as
										// Unknown.
										retVal   = enumReturn.Unknown;
										gResetOK = false;
										break;
								}
							}
							else
							{
								retVal   = enumReturn.NoError;
								gResetOK = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (this.mLog != null)
				{
					this.mLog.LogDebug(ex, out this.mLogRet);
				}
				retVal = enumReturn.Unknown;
				gResetOK = false;
			}
			finally
			{
				if (!base.Disconnect(out dmConnectRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					gResetOK = false;
				}
			}
			return gResetOK;
		}

		/// <summary>
		/// Callers compare these values numerically, so existing numbers must not change. Add new
		/// entries at the end.
		/// </summary>
		public enum enumReturn : int
		{
			NoError						= 0,
			ConnectFailed				= 1,
			ProcessRequestFailed		= 2,
			DisconnectFailed			= 3,
			ResetFailed					= 4,
			RequiredSessionIDNotSupplied	= 5,
			InvalidServiceType			= 6,
			AccountRequired				= 7,
			PINRequired					= 8,
			POCodeRequired				= 9,
			POBoxRequired				= 10,
			CustomerPhoneRequired		= 11,
			AccountIncorrect			= 12,
			PINIncorrect				= 13,
			UpdateFailed				= 14,
			UpdatePINFailed				= 15,
			InsertFailed				= 16,
			DeleteFailed				= 17,
			Timeout						= 18,
			NoItems						= 19,
			Unknown						= 20
		}
	}
}
