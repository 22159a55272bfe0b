using System;
using System.Collections;
using System.Data;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.DocManager
{
	#region DocMain
	/// <summary>
	/// Keeps a registry of documents keyed by service type, display name and the instance language,
	/// and builds file paths under the configured document root. Each public call opens its own
	/// connection and returns success as a bool, with the detailed reason in the out enumReturn.
	/// </summary>
	public class DocMain : DataManager.DataMain
	{
		#region EasyPointers
		public enum enumReturn
		{
			NoError = 0,
			NoItems = 1,
			MultipleMatches = 2,
			UpdateFailed = 3,
			DeleteFailed = 4,
			InvalidServiceType = 5,
			InvalidDisplayName = 6,
			InvalidFileInfo = 7,
			ConnectFailed = 8,
			ProcessRequestFailed = 9,
			DisconnectFailed = 10,
			ResetFailed = 11,
			ReqConfigItemRootDirectoryNotFound = 12,
			Unknown = 13
		}
		#endregion EasyPointers

		#region Attributes
		private const string MACHINE_GLOBAL = "*Global";
		private int mSessionID;
		private DataManager.Log mLog;
		private DataManager.Log.enumReturn mLogRet;
		private string mBasePath = String.Empty;
		private string mLanguage = "English";
		#endregion Attributes

		#region Methods
		#region Constructor, Destructor & Dispose
		public DocMain (int sessionID, out enumReturn retVal)
		{
			BasicInitialization (sessionID, out retVal);
			return;
		}

		public DocMain (int sessionID, string language, out enumReturn retVal)
		{
			// The language is set before initialization so the setter can replace null or empty
			// input with "English" before any request uses it.
			Language = language;
			BasicInitialization (sessionID, out retVal);
			return;
		}

		/// <summary>
		/// Disposes the log once and clears the reference, so calling this again, or from the
		/// finalizer, does nothing more. Exceptions from the log are swallowed.
		/// </summary>
		public override void Dispose ()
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
				GC.SuppressFinalize (this);
			}
			return;
		}

		/// <summary>
		/// The finalizer runs Dispose only when it was not already called, because Dispose
		/// suppresses finalization.
		/// </summary>
		~DocMain () { Dispose (); }
		#endregion Constructor, Destructor & Dispose

		#region DocManager Functions
		public bool GetDocument (string serviceType, string displayName, out string fullFilePath,
			out enumReturn retVal)
		{
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn ();
			retVal = enumReturn.NoError;
			fullFilePath = String.Empty;
			bool retBool = true;
			
			try
			{
				// Trim whitespace off the passed parameters.
				serviceType = serviceType.Trim ();
				// A null argument makes Trim throw. The catch below turns that into Unknown and a
				// false result.
				displayName = displayName.Trim ();
				string language = mLanguage.Trim ();

				// Check the sanity of the parameters.
				if (serviceType == String.Empty)
				{ retVal = enumReturn.InvalidServiceType; retBool = false; }
				// The checks do not stop at the first failure, so a later one overwrites the code.
				// When both values are empty, the caller sees InvalidDisplayName.
				if (displayName == String.Empty)
				{ retVal = enumReturn.InvalidDisplayName; retBool = false; }

				// Parameters are reasonable.  Continue.
				if (retBool)
				{
					// Connect.
					if (!Connect (out dbRetVal))
					{ retBool = false; retVal = enumReturn.ConnectFailed; }
					else
					{
						// Get the information from the database on the passed item and language combination.
						SortedList parametersIn = new SortedList ();
						parametersIn.Add ("serviceType", serviceType);
						parametersIn.Add ("displayName", displayName);
						parametersIn.Add ("docLanguage", language);
						// The output list compares keys case-insensitively, so parameter names
						// returned from the database match regardless of case.
						SortedList parametersOut = new SortedList (new CaseInsensitiveComparer ());
						if (!ProcessRequest ("DocumentsGetItem", parametersIn,
							DataManager.DataMain.DataReturn.AsDataRows, null, ref parametersOut, out dbRetVal))
						{
							retVal = enumReturn.ProcessRequestFailed;
							retBool = false;
						}
						else
						{
							// Get the rows from the output parameter.
							DataRowCollection drc = DataRowsOut;

							// Move the file information to the output parameters.
							if (drc.Count != 1)
							{
								// Didn't get 1 row in return!
								if (drc.Count == 0)
								{ retVal = enumReturn.NoItems; retBool = false; }
								else
								{ retVal = enumReturn.MultipleMatches; retBool = false; }
							}
							else
							{
								// Retrieve a fullyqualified filename based on the config param, serviceType, fileName, and file ext:
								// Config param\\Category\\FileName;
								DataRow drNav = drc[0];
								// Builds root\serviceType\FileName.FileExt. With root "D:\Docs",
								// service type "Forms", FileName "a" and FileExt "pdf", this gives
								// "D:\Docs\Forms\a.pdf". The root has trailing backslashes and
								// spaces trimmed at load, so this join yields a single separator.
								fullFilePath = this.mBasePath +"\\"+ serviceType +"\\"+ drNav["FileName"] +"."+ drNav["FileExt"];
							}
						}
					}
				}
			}
			catch (Exception eLog)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogDebug (eLog, out mLogRet);
				retVal = enumReturn.Unknown;
				retBool = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					// This runs even when validation failed before any Connect call. A failed
					// disconnect replaces whatever code the body set, including a success.
					retVal = enumReturn.DisconnectFailed;
					retBool = false;
				}
			}

			// Return result.
			return retBool;
		}

		public bool GetDocument (string serviceType, string displayName, out DataRow dr,
			out enumReturn retVal)
		{
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn ();
			dr = null;
			retVal = enumReturn.NoError;
			bool retBool = true;
			
			try
			{
				// Trim whitespace off the passed parameters.
				serviceType = serviceType.Trim ();
				displayName = displayName.Trim ();
				string language = mLanguage.Trim ();

				// Check the sanity of the parameters.
				if (serviceType == String.Empty)
				{ retVal = enumReturn.InvalidServiceType; retBool = false; }
				if (displayName == String.Empty)
				{ retVal = enumReturn.InvalidDisplayName; retBool = false; }

				// Parameters are reasonable.  Continue.
				if (retBool)
				{
					// Connect.
					if (!Connect (out dbRetVal))
					{ retBool = false; retVal = enumReturn.ConnectFailed; }
					else
					{
						// Get the information from the database on the passed item and language combination.
						SortedList parametersIn = new SortedList ();
						parametersIn.Add ("serviceType", serviceType);
						parametersIn.Add ("displayName", displayName);
						parametersIn.Add ("docLanguage", language);
						SortedList parametersOut = new SortedList (new CaseInsensitiveComparer ());
						if (!ProcessRequest ("DocumentsGetItem", parametersIn,
							DataManager.DataMain.DataReturn.AsDataRows, null, ref parametersOut, out dbRetVal))
						{
							retVal = enumReturn.ProcessRequestFailed;
							retBool = false;
						}
						else
						{
							// Get the rows from the output parameter.
							DataRowCollection drc = DataRowsOut;

							// Move the file information to the output parameters.
							if (drc.Count != 1)
							{
								// Didn't get 1 row in return!
								if (drc.Count == 0)
								{ retVal = enumReturn.NoItems; retBool = false; }
								else
								{ retVal = enumReturn.MultipleMatches; retBool = false; }
							}
							else
							{
								// Hands back the single matching row rather than a path. The
								// caller reads FileName and FileExt itself.
								dr = drc[0];
							}
						}
					}
				}
			}
			catch (Exception eLog)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogDebug (eLog, out mLogRet);
				retVal = enumReturn.Unknown;
				retBool = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					retBool = false;
				}
			}

			// Return result.
			return retBool;
		}

		public bool UpdateDocument (string serviceType, string displayName,
			string fileName, string fileExt, out enumReturn retVal)
		{
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn ();
			bool retBool = true;
			retVal = enumReturn.NoError;
			
			try
			{
				// Trim whitespace off of required parameters.
				serviceType = serviceType.Trim ();
				displayName = displayName.Trim ();
				string language = mLanguage.Trim ();
				fileName = fileName.Trim ();
				fileExt = fileExt.Trim ();

				// Check the sanity of the parameters.
				if (serviceType == String.Empty)
				{ retVal = enumReturn.InvalidServiceType; retBool = false; }
				if (displayName == String.Empty)
				{ retVal = enumReturn.InvalidDisplayName; retBool = false; }
				// This check is the last one, so InvalidFileInfo wins over the service type and
				// display name codes when several inputs are empty.
				if (fileName == String.Empty || fileExt == String.Empty)
				{ retVal = enumReturn.InvalidFileInfo; retBool = false; }

				// Parameters are reasonable.  Continue.
				if (retBool)
				{
					// Connect.
					if (!Connect (out dbRetVal))
					{ retVal = enumReturn.ConnectFailed; retBool = false; }
					else
					{
						// Update the input specified.
						SortedList parametersIn = new SortedList ();
						parametersIn.Add ("serviceType", serviceType);
						parametersIn.Add ("displayName", displayName);
						parametersIn.Add ("docLanguage", language);
						parametersIn.Add ("fileName", fileName);
						parametersIn.Add ("fileExt", fileExt);
						SortedList parametersOut = new SortedList (new CaseInsensitiveComparer ());
						// Sends the five trimmed values under the request name DocumentsAddItem.
						// Success depends only on the request returning true; the affected row
						// count is not inspected.
						bool rc = ProcessRequest ("DocumentsAddItem", parametersIn,
							DataManager.DataMain.DataReturn.AsNonQuery, null,
							ref parametersOut, out dbRetVal);
						if (!rc)
						{
							retVal = enumReturn.ProcessRequestFailed;
							retBool = false;
						}
						else
						{
							// Database said everything worked OK.
							retVal = enumReturn.NoError;
							retBool = true;
						}
					}
				}
			}
			catch (Exception eLog)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogDebug (eLog, out mLogRet);
				retVal = enumReturn.Unknown;
				retBool = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					retBool = false;
				}
			}

			// Return result.
			return retBool;
		}

		public bool DeleteDocument (string serviceType, string displayName, out enumReturn retVal)
		{
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn ();
			bool retBool = true;
			retVal = enumReturn.NoError;

			try
			{
				// Trim whitespace off of required parameters.
				serviceType = serviceType.Trim ();
				displayName = displayName.Trim ();
				string language = mLanguage.Trim ();

				// Check the sanity of the parameters.
				if (serviceType == String.Empty)
				{ retVal = enumReturn.InvalidServiceType; retBool = false; }
				if (displayName == String.Empty)
				{ retVal = enumReturn.InvalidDisplayName; retBool = false; }

				// Parameters are reasonable.  Continue.
				if (retBool)
				{
					// Connect.
					if (!Connect (out dbRetVal))
					{ retVal = enumReturn.ConnectFailed; retBool = false; }
					else
					{
						// Delete the items specified.
						SortedList parametersIn = new SortedList ();
						parametersIn.Add ("serviceType", serviceType);
						parametersIn.Add ("displayName", displayName);
						parametersIn.Add ("docLanguage", language);
						SortedList parametersOut = new SortedList (new CaseInsensitiveComparer ());
						// As with the update, the affected row count is ignored. Deleting a
						// combination that does not exist still reports NoError when the request
						// succeeds.
						bool rc = ProcessRequest ("DocumentsDeleteItem", parametersIn,
							DataManager.DataMain.DataReturn.AsNonQuery, null,
							ref parametersOut, out dbRetVal);
						if (!rc)
						{
							retVal = enumReturn.ProcessRequestFailed;
							retBool = false;
						}
						else
						{
							// Database said everything worked OK.
							retVal = enumReturn.NoError;
							retBool = true;
						}
					}
				}
			}
			catch (Exception eLog)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogDebug (eLog, out mLogRet);
				retVal = enumReturn.Unknown;
				retBool = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					retBool = false;
				}
			}

			// Return result.
			return retBool;
		}

		public bool ListDocuments (string serviceType,
			out DataSet documents, out enumReturn retVal)
		{
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn ();
			retVal = enumReturn.NoError;
			documents = null;
			bool retBool = true;

			try
			{
				// Trim whitespace off of passed parameters.
				serviceType = serviceType.Trim ();
				// The language is trimmed on each call rather than in the setter, so stored
				// padding never reaches the database.
				string language = mLanguage.Trim ();

				// Check the sanity of the parameters.
				if (serviceType == String.Empty)
				{ retVal = enumReturn.InvalidServiceType; retBool = false; }

				// Parameters are reasonable.  Continue.
				if (retBool)
				{
					// Connect.
					if (!Connect (out dbRetVal))
					{ retBool = false; retVal = enumReturn.ConnectFailed; }
					else
					{
						// Retrieve the items specified.
						SortedList parametersIn = new SortedList ();
						parametersIn.Add ("serviceType", serviceType);
						parametersIn.Add ("docLanguage", language);
						SortedList parametersOut = new SortedList (new CaseInsensitiveComparer ());
						// No row count check is made here, so an empty list is returned as success
						// with an empty DataSet.
						if (!ProcessRequest ("DocumentsGetList", parametersIn,
							DataManager.DataMain.DataReturn.AsDataSet, null,
							ref parametersOut, out dbRetVal))
						{
							retBool = false;
							retVal = enumReturn.ProcessRequestFailed;
						}
						else
						{
							documents = DataSetOut;
						}
					}
				}
			}
			catch (Exception eLog)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogDebug (eLog, out mLogRet);
				retVal = enumReturn.Unknown;
				retBool = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					retVal = enumReturn.DisconnectFailed;
					retBool = false;
				}
			}

			// Return result.
			return retBool;
		}
		#endregion DocManager Functions

		#region Temp File Functions
		public bool GetTempFileName (string extension, out string filePathOut,
			out enumReturn retValMsg)
		{
			filePathOut = string.Empty;
			bool result;
			DataMain.dmEnumReturn dbRetVal = new DataMain.dmEnumReturn();
			SortedList spIn = new SortedList();
			SortedList spOutResult = new SortedList(new CaseInsensitiveComparer());

			try
			{
				// Default extension.
				if (extension == String.Empty)
					extension = ".TMP";

				// Prepend a '.' if missing.
				if (!extension.StartsWith("."))
					extension = "." + extension;

				// Initialize output parameter.
				retValMsg = enumReturn.NoError;

				// Retrieve a unique temporary file name from the database.
				spIn.Clear();
				spOutResult.Clear();
				// The connection opened here is closed in the finally block below.
				if (!Connect (out dbRetVal))
				{ retValMsg = enumReturn.ConnectFailed; return false; }
				bool bRes = ProcessRequest("GetUniqueFileName", spIn,
					DataMain.DataReturn.AsDataRows, "none", ref spOutResult, out dbRetVal);
				if (bRes)
				{
					DataRowCollection drcTemp = DataRowsOut;
					if (drcTemp.Count > 0)
					{
						DataRow nameRow = drcTemp[0];

						// First field of the first row.
						filePathOut = mBasePath +"\\Temp\\" + nameRow[0] + extension;
						result = true;
					}
					else
					{
						result = false;
						retValMsg = enumReturn.NoItems;
					}
				}
				else
				{
					result = false;
					retValMsg = enumReturn.ProcessRequestFailed;
				}
			}
			catch (Exception ex)
			{
				// Failure to do anything in this class is a critical error.  Log and pass it back up.
				mLog.LogEvent(ex, out mLogRet);
				retValMsg = enumReturn.Unknown;
				result = false;
			}
			finally
			{
				// Disconnect object.
				if (!Disconnect (out dbRetVal))
				{
					retValMsg = enumReturn.DisconnectFailed;
					result = false;
				}
			}

			// Return the result of the function call.
			return result;
		}
		#endregion Temp File Functions

		#region Other Functions
		/// <summary>
		/// Sets up the session log and reads the document root once from the global Core/DocManager
		/// configuration. If the root item is absent, mBasePath stays empty and every built path
		/// starts with a backslash.
		/// </summary>
		private void BasicInitialization (int sessionID, out enumReturn retVal)
		{
			Config.ConfigMain CM = null;
			retVal = enumReturn.NoError;
			string dontCare1, dontCare2;
			object configItems;

			try
			{
				// Populate attributes.
				mSessionID = sessionID;
				mLog = new DataManager.Log (out mLogRet);
				mLog.SessionID = mSessionID;
				mLog.Source = "quadeRen";
				mLog.ServiceType = "Core";

				// Get the base path from the config file once.
				try
				{
					Config.ConfigMain.enumReturn CMReturn = 0;
					CM = new Config.ConfigMain (mSessionID, out CMReturn);
					if (CM.GetConfig (MACHINE_GLOBAL, "Core", "DocManager",
						out dontCare1, out dontCare2, out configItems, out CMReturn))
					{
						// Success.
						// Get the Config items into variables.
						SortedList configList = (SortedList) configItems;
						if (configList.ContainsKey ("Document Root Path"))
							this.mBasePath =
								Convert.ToString (configList["Document Root Path"]).TrimEnd(new char[] {'\\', ' '});
						else
						{
							// Missing required ConfigItem!
							retVal = enumReturn.ReqConfigItemRootDirectoryNotFound;
							mLog.LogEvent ("quadeRen looking for ConfigItem--" +
								"Document Root Path", out mLogRet);
						}
					}
					else
						retVal = enumReturn.ReqConfigItemRootDirectoryNotFound;
				}
				catch (Exception eConfig)
				{
					mLog.AddValue ("Config Error", "Global/Core/DocManager could not be read",
						out mLogRet);
					mLog.LogDebug (eConfig, out mLogRet);
					retVal = enumReturn.Unknown;
				}
				finally
				{
					// The config reader is disposed whether or not the read succeeded.
					if (CM != null)
						CM.Dispose ();
				}
			}
			catch (Exception e)
			{
				mLog.LogDebug (e, out mLogRet);
				retVal = enumReturn.Unknown;
			}
		}
		#endregion Other Functions
		#endregion Methods

		#region Properties
		public string BasePath
		{
			get { return mBasePath; }
		}

		public string Language
		{
			get
			{ return mLanguage; }
			set
			{
				// Set the new value.
				mLanguage = value;

				// Make sure the Properties were set.
				if (mLanguage == null || mLanguage == String.Empty ||
					mLanguage.Length == 0)
				{
					mLanguage = "English";
				}

				return;
			}
		}
		#endregion Properties
	}
	#endregion DocMain
}
