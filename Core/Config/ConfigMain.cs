/*
 * Reads and writes configuration items kept in a database through the inherited DataMain request
 * methods, and also carries static helpers that normalise street-address text. The methods that
 * issue requests themselves share one pattern: Connect, one or more ProcessRequest calls by
 * request name, reading DataRowsOut, DataSetOut or returnInfo, then Disconnect in a finally block,
 * reporting through a bool result plus an enumReturn out value. An item is stored per machine,
 * service type and application scope, either as a SOAP-serialized object in its Content column or
 * as name/value detail rows. When MergeStarGlobal is set, lookups read the '*Global' machine first
 * and lay the named machine's values over it. GetStartup and UpdateStartup sit on top of the
 * single-value GetConfig and UpdateConfig overloads and keep the startup list as one XML string.
 */
using System;

using Norbevik.Core.DataManager;

namespace Norbevik.Core.Config
{
	/// <summary>
	/// Primary 'class' for Configuration Manager.  Mostly just
	/// entry points to functions, though does implement
	/// the IDisposable interface.
	/// </summary>
	public class ConfigMain:DataMain
	{
		// local variables
		//
		private Log mLog;

		/// <summary>
		/// Receives the status out value of every Log call in this class, both at construction and
		/// from each LogDebug in the catch blocks; each call overwrites it.
		/// </summary>
		private Log.enumReturn mLogRet;

		/// <summary>
		/// Backing field for the Debug property; it is set and read only through that property in
		/// this class.
		/// </summary>
		private bool mDebug;

        /// <summary>
        /// Backing field for MergeStarGlobal. It defaults to false, so a new instance reads only
        /// the named machine's rows until a caller sets the property. Both GetConfig overloads test
        /// it, and the object UpdateConfig is affected through its call to GetConfig.
        /// </summary>
        private bool _MergeStarGlobal;

		/// <summary>
		/// Constructor and destructors
		/// for primary calling class.
		/// </summary>
		/// <param name="sessionID">Valid SelectIDN in Sessions Table</param>
		/// <param name="retVal">An instance of the <see cref="enumReturn"/>.</param>
		public ConfigMain(System.Int32 sessionID, out enumReturn retVal)
		{
			//
			// initialize vars
			//
			retVal = ConfigMain.enumReturn.NoError;
			// The log object is built first and then stamped with the session ID and fixed Source
			// and ServiceType strings, so the LogDebug calls made later by any method of this
			// instance carry them.
			try
			{
				//
				// initialize object
				//
				mLog = new Log(out mLogRet);
				mLog.SessionID = sessionID;
				mLog.Source = "belraTix";
				mLog.ServiceType = "Core";
				retVal = ConfigMain.enumReturn.NoError;
			}
			catch (Exception e)
			{
				// Any exception during setup is logged and reported as Unknown, but the object is
				// still constructed, so callers must check retVal before relying on the instance.
				mLog.LogDebug(e, out mLogRet);
				retVal = ConfigMain.enumReturn.Unknown;
			}
		}

		/// <summary>
		/// Close all objects in accord w/ IDisposable Interface
		/// </summary>
		public override void Dispose()
		{
			// Disposing the log and then nulling the field makes repeated Dispose calls harmless,
			// because the null check skips a log that is already gone.
			try
			{
				if (mLog != null)
				{
					// Errors thrown while disposing the log are swallowed by the empty catch
					// below, so Dispose never throws to its caller.
					mLog.Dispose();
					mLog = null;
				}
			}
			catch
			{
				// any error, don't do anything
			}
			finally
			{
				// Runs even if disposing the log throws, so once Dispose has been called
				// explicitly the finalizer will not call it a second time.
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Destructor method 
		/// </summary>
		~ConfigMain()
		{
			// make sure this object gets disposed
			Dispose();
		}

		// PROPERTIES
		// 

		/// <summary>
		/// If true, output debugging.
		/// </summary>
		public bool Debug
		{
			set{mDebug = value;}
			get{return mDebug;}
		}

        /// <summary>
        /// If true, fall back to '-Global' application settings if 
        /// current machine's settings are not found.
        /// </summary>
        public bool MergeStarGlobal
        {
            set { _MergeStarGlobal = value; }
            get { return _MergeStarGlobal; }
        }

        /// <summary>
        /// Single-source lookup used by GetConfig when MergeStarGlobal is false. It reads the item
        /// rows for one machine name and returns either a deserialized object or a SortedList of
        /// detail name/value pairs in outObject, with version and type taken from the item row. All
        /// three out values start as null, so they stay null on any failure before a row is read.
        /// No matching row is a failure here (false with NoItems), unlike the merging path, which
        /// can succeed when only the global rows are missing.
        /// </summary>
        private bool GetConfigOrig(string machineName, string serviceType,
			                    string appScope, out string version, out string type,
                                out object outObject, out enumReturn retVal)
		{
			DataMain.dmEnumReturn rc;
			System.Data.DataRowCollection rows;
			System.Data.DataRow row;
			System.Collections.SortedList inParam;
			System.Collections.SortedList returnInfo;
			System.Collections.SortedList cfgData;

			// bRetVal starts true and is only ever switched to false, so any failure along the way
			// sticks, including a disconnect failure found in the finally block.
			bool bRetVal = true;
			outObject = null;
			type = null;
			version = null;
			retVal = enumReturn.NoError;
			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					// When Connect fails no request is sent, but the finally block below still
					// calls Disconnect.
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// get details
					inParam = new System.Collections.SortedList();
					// The three keys identify one item: service type, application scope and
					// machine name. The SortedList keeps them in key order, not in the order they
					// are added, and adding the same key twice would throw.
					inParam.Add("serviceType", serviceType);
					inParam.Add("appScope", appScope);
					inParam.Add("machineName", machineName);
					// returnInfo uses a case-insensitive comparer, so any keys ProcessRequest
					// writes into it can be looked up without matching their case.
					returnInfo = new System.Collections.SortedList(new
						System.Collections.CaseInsensitiveComparer());
					// Rows are requested as DataRows and read afterward from the inherited
					// DataRowsOut property rather than from a return value; rows keeps a reference
					// to this result while the detail request further down reads DataRowsOut again
					// for its own rows.
					if (ProcessRequest("ConfigGetItem", inParam,
						DataMain.DataReturn.AsDataRows,
						null, ref returnInfo, out rc) == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						// if there is a row, get the version to use for details
						rows = DataRowsOut;
						// An empty result ends the lookup with NoItems and false; outObject,
						// version and type stay null.
						if (rows.Count == 0)
						{
							retVal = enumReturn.NoItems;
							bRetVal = false;
						}
						else
						{
							// Each row overwrites version, type and outObject, so with several
							// matching rows the last one wins. Example: two rows with versions '1'
							// and '2' in that order return version '2' and the second row's object
							// or pairs.
							for (int i=0;i< rows.Count;i++)
							{
								row = rows[i];
								// The casts expect Content, Version and ObjectType to hold
								// strings; a DBNull value throws InvalidCastException, which the
								// catch turns into Unknown.
								string content = (string)row["Content"];
								version = (String)row["Version"];
								type = (String)row["ObjectType"];
								// An empty Content column marks an item stored as name/value
								// detail rows, which is what UpdateConfig writes for a SortedList;
								// any other Content is treated as SOAP text to deserialize.
								if (content == String.Empty)
								{
									// get details if need to
									cfgData = new System.Collections.SortedList();
									inParam = new System.Collections.SortedList();
									// ConfigID from the item row keys the detail lookup; the
									// unboxing cast needs the column to hold an int.
									inParam.Add("configID", (int)row["ConfigID"]);
									returnInfo = new System.Collections.SortedList(new
										System.Collections.CaseInsensitiveComparer());
									// A failed detail request marks the call failed, yet outObject
									// is still set to the empty cfgData below, so callers must
									// check the return value rather than outObject.
									if (ProcessRequest("ConfigGetItemDetails", inParam,
										DataMain.DataReturn.AsDataRows,
										null, ref returnInfo, out rc) == false)
									{
										retVal = enumReturn.ProcessRequestFailed;
										bRetVal = false;
									}
									else
									{
										System.Data.DataRowCollection detailRows = DataRowsOut;
										if (detailRows.Count !=0)
										{
											// Detail rows are copied into a SortedList with the
											// default comparer, which orders and matches string
											// keys case-sensitively; a repeated DataName makes Add
											// throw ArgumentException and the method reports
											// Unknown.
											for (int j=0; j<detailRows.Count;j++)
											{
												row = detailRows[j];
												cfgData.Add((string)row["DataName"],(string)row["DataValue"]);
											}
										}
									}
									// send it back to caller
									outObject = cfgData;
								}
								else
								{
									// deserialize into object
									byte[] b = System.Text.Encoding.UTF8.GetBytes(content);
									// Content is turned back into bytes as UTF-8, the same
									// encoding UpdateConfig used to turn the serialized stream
									// into text, and SoapFormatter rebuilds the stored object
									// graph from those bytes.
									System.IO.MemoryStream stream = new System.IO.MemoryStream(b);
									System.Runtime.Serialization.Formatters.Soap.SoapFormatter SFormat = new
										System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
									outObject = SFormat.Deserialize(stream);
								}
							}
						}
					}
				}
			}
			catch(System.Exception e)
			{
				// Any exception, including cast, formatter or duplicate-key errors, is logged
				// through mLog and reported as Unknown with false.
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					// Disconnect runs on every path, even after a failed Connect. If it fails,
					// DisconnectFailed replaces whatever retVal held, so an earlier error code is
					// no longer visible to the caller; the same rule holds in every method below.
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
        }//func GetConfigOrig


		
		/// <summary>
		/// Get the configuration information for the machine, service type, and
		/// application scope. 
		/// </summary>
		/// <param name="machineName">The name of the machine to get the configuration information for.</param>
		/// <param name="serviceType">The service type to get the configuration information for.</param>
		/// <param name="appScope">The application scope to get the configuration information for.</param>
		/// <param name="version">The version of the configuration item to get.</param>
		/// <param name="type">The namespace type of the item that is returned.</param>
		/// <param name="outObject">The configuration object.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the configuration information is successfully retrieved.  Returns false for failure.<returns>
        public bool GetConfig(string machineName, string serviceType,
                              string appScope, out string version, out string type,
                              out object outObject, out enumReturn retVal)
        {
            // Without MergeStarGlobal the lookup uses only the named machine through
            // GetConfigOrig. With it, the '*Global' rows are read first and the named machine's
            // rows are laid over them in the code that follows.
            if (_MergeStarGlobal == false)
            {
                return GetConfigOrig(machineName, serviceType,
                              appScope, out version, out type,
                    out outObject, out retVal);
            }//if

			DataMain.dmEnumReturn rc;
			System.Data.DataRowCollection rows;
			System.Data.DataRow row;
			System.Collections.SortedList inParam;
			System.Collections.SortedList returnInfo;
			System.Collections.SortedList cfgData;
            // Holds the named machine's detail pairs apart from the global ones, so that they can
            // be merged over cfgData at the end instead of colliding with it on Add.
            System.Collections.SortedList cfgDataOverlay;

			bool bRetVal = true;
			outObject = null;
			type = null;
			version = null;
			retVal = enumReturn.NoError;
			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
                    // cfgData collects the '*Global' detail pairs and later becomes the merged
                    // result handed back in outObject.
                    cfgData = new System.Collections.SortedList();

                    //============================================================
                    // Do Global
                    //============================================================
                    // get details
                    inParam = new System.Collections.SortedList();
                    inParam.Add("serviceType", serviceType);
                    inParam.Add("appScope", appScope);
                    // The fixed machine name '*Global' selects the shared rows that the named
                    // machine's rows are laid over.
                    inParam.Add("machineName", "*Global");
                    returnInfo = new System.Collections.SortedList(new
                        System.Collections.CaseInsensitiveComparer());
                    if (ProcessRequest("ConfigGetItem", inParam,
                        DataMain.DataReturn.AsDataRows,
                        null, ref returnInfo, out rc) == false)
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRetVal = false;
                    }
                    else
                    {
                        // if there is a row, get the version to use for details
                        rows = DataRowsOut;
                        // Missing global rows are not a failure on their own: retVal becomes
                        // NoItems but bRetVal stays true, and the machine step below decides the
                        // outcome.
                        if (rows.Count == 0)
                        {
                            retVal = enumReturn.NoItems;
                        }
                        else
                        {
                            // Global rows are handled as in GetConfigOrig. A serialized global
                            // object lands in outObject, and if nothing replaces it the merge step
                            // at the end is skipped.
                            for (int i = 0; i < rows.Count; i++)
                            {
                                row = rows[i];
                                string content = (string)row["Content"];
                                version = (String)row["Version"];
                                type = (String)row["ObjectType"];
                                if (content == String.Empty)
                                {
                                    // get details if need to
                                    inParam = new System.Collections.SortedList();
                                    inParam.Add("configID", (int)row["ConfigID"]);
                                    returnInfo = new System.Collections.SortedList(new
                                        System.Collections.CaseInsensitiveComparer());
                                    if (ProcessRequest("ConfigGetItemDetails", inParam,
                                        DataMain.DataReturn.AsDataRows,
                                        null, ref returnInfo, out rc) == false)
                                    {
                                        retVal = enumReturn.ProcessRequestFailed;
                                        bRetVal = false;
                                    }
                                    else
                                    {
                                        System.Data.DataRowCollection detailRows = DataRowsOut;
                                        if (detailRows.Count != 0)
                                        {
                                            for (int j = 0; j < detailRows.Count; j++)
                                            {
                                                row = detailRows[j];
                                                // Global detail pairs go straight into cfgData; a
                                                // repeated DataName throws here as well and the call
                                                // reports Unknown.
                                                cfgData.Add((string)row["DataName"], (string)row["DataValue"]);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // deserialize into object
                                    byte[] b = System.Text.Encoding.UTF8.GetBytes(content);
                                    System.IO.MemoryStream stream = new System.IO.MemoryStream(b);
                                    System.Runtime.Serialization.Formatters.Soap.SoapFormatter SFormat = new
                                        System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                                    // A deserialized global object stays in outObject only until a
                                    // machine-level object, if any, replaces it in the overlay
                                    // step.
                                    outObject = SFormat.Deserialize(stream);
                                }//if
                            }//for
                        }//if
                    }//if

                    //============================================================
                    // Do Overlay machine settings
                    //============================================================
                    cfgDataOverlay = new System.Collections.SortedList();

                    // get details
                    inParam = new System.Collections.SortedList();
                    // Second request with the same service type and scope but the caller's machine
                    // name. It runs even if the global request failed, so retVal can end as the
                    // failure code of either request.
                    inParam.Add("serviceType", serviceType);
                    inParam.Add("appScope", appScope);
                    inParam.Add("machineName", machineName);
                    returnInfo = new System.Collections.SortedList(new
                        System.Collections.CaseInsensitiveComparer());
                    if (ProcessRequest("ConfigGetItem", inParam,
                        DataMain.DataReturn.AsDataRows,
                        null, ref returnInfo, out rc) == false)
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRetVal = false;
                    }
                    else
                    {
                        // if there is a row, get the version to use for details
                        rows = DataRowsOut;
                        // Only when neither source had rows does bRetVal become false. Example:
                        // global NoItems and no machine rows give false with NoItems; global rows
                        // and no machine rows leave true with NoError.
                        if (rows.Count == 0)
                        {
                            bRetVal = bRetVal && retVal != enumReturn.NoItems;
                        }
                        else
                        {
                            // Machine rows exist, so a NoItems left by the global step is cleared;
                            // other earlier codes such as ProcessRequestFailed are kept.
                            if (retVal == enumReturn.NoItems) retVal = enumReturn.NoError;
                            // As with the global rows, the last machine row's version and type
                            // win, and they replace those taken from the global rows.
                            for (int i = 0; i < rows.Count; i++)
                            {
                                row = rows[i];
                                string content = (string)row["Content"];
                                version = (String)row["Version"];
                                type = (String)row["ObjectType"];
                                if (content == String.Empty)
                                {
                                    // get details if need to
                                    inParam = new System.Collections.SortedList();
                                    inParam.Add("configID", (int)row["ConfigID"]);
                                    returnInfo = new System.Collections.SortedList(new
                                        System.Collections.CaseInsensitiveComparer());
                                    if (ProcessRequest("ConfigGetItemDetails", inParam,
                                        DataMain.DataReturn.AsDataRows,
                                        null, ref returnInfo, out rc) == false)
                                    {
                                        retVal = enumReturn.ProcessRequestFailed;
                                        bRetVal = false;
                                    }
                                    else
                                    {
                                        System.Data.DataRowCollection detailRows = DataRowsOut;
                                        if (detailRows.Count != 0)
                                        {
                                            for (int j = 0; j < detailRows.Count; j++)
                                            {
                                                row = detailRows[j];
                                                // Machine pairs go to the separate overlay list so
                                                // that the global values stay untouched in cfgData
                                                // until the merge.
                                                cfgDataOverlay.Add((string)row["DataName"], (string)row["DataValue"]);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // deserialize into object
                                    byte[] b = System.Text.Encoding.UTF8.GetBytes(content);
                                    System.IO.MemoryStream stream = new System.IO.MemoryStream(b);
                                    System.Runtime.Serialization.Formatters.Soap.SoapFormatter SFormat = new
                                        System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                                    // A machine-level serialized object replaces any global object
                                    // in outObject.
                                    outObject = SFormat.Deserialize(stream);
                                }//if
                            }//for
                        }//if
                    }//if

                    //============================================================
                    // Merge Overlay on top of star global
                    //============================================================
                    if (outObject == null)
                    {
                        // The merge runs only when neither step produced a deserialized object;
                        // otherwise outObject is returned as it is and both pair lists are
                        // dropped. Each overlay pair replaces the global value with the same key
                        // or is added. Example: global {Host=a, Port=1} with overlay {Port=2,
                        // Timeout=5} gives {Host=a, Port=2, Timeout=5}.
                        for (int i = 0; i < cfgDataOverlay.Count; i++)
                        {
                            // Keys are matched with cfgData's default comparer, which is
                            // case-sensitive for strings, so 'Port' and 'port' would stay as two
                            // separate entries.
                            string key = cfgDataOverlay.GetKey(i).ToString();
                            string value = cfgDataOverlay[key].ToString();
                            int pos = cfgData.IndexOfKey(key);
                            if (pos >= 0)
                            {
                                // SetByIndex replaces the value at pos without re-sorting, which
                                // is enough because the key itself does not change.
                                cfgData.SetByIndex(pos, value);
                            }
                            else 
                            {
                                cfgData.Add(key, value);
                            }//if
                        }//for

                        // send it back to caller
                        outObject = cfgData;
                    }//if

				}//if
			}
			catch(System.Exception e)
			{
				// As in GetConfigOrig, exceptions become Unknown with false, and the finally block
				// still disconnects.
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}

		/// <summary>
		/// Gets a DataSet of all the machines in the system.
		/// </summary>
		/// <param name="machineNamesDS">The Dataset containing all the machines.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the machine names are successfully retrieved, false otheriwse.</returns>
		public bool GetMachineNames(out System.Data.DataSet machineNamesDS, out enumReturn retVal)
		{
			// Lists machines through MachineGetItem with machineID '0' and an empty machineName,
			// asking for a DataSet table named 'Machine'. machineNamesDS stays null unless the
			// request succeeds, so callers must check the return value before reading it.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;

			// Here inParam, not returnInfo, gets the case-insensitive comparer; the ID goes in as
			// the string '0' like the other request values.
			System.Collections.SortedList inParam = new System.Collections.SortedList(new
				System.Collections.CaseInsensitiveComparer());
			inParam.Add("machineID", "0");
			inParam.Add("machineName", "");

			System.Collections.SortedList returnInfo = new System.Collections.SortedList();

			machineNamesDS = null;

			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// get details
					if (ProcessRequest("MachineGetItem", inParam,
						DataMain.DataReturn.AsDataSet, "Machine", 
						ref returnInfo, out rc) == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						// DataSetOut is read right after the request that filled it.
						machineNamesDS = DataSetOut;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}

			return bRetVal;
		}

		/// <summary>
		/// Gets a DataSet of all the application scopes in the system.
		/// </summary>
		/// <param name="appScopesDS">The DataSet containing all the application scopes.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the application scopes are successfully retrieved, false otherwise.</returns>
		public bool GetAppScopes(out System.Data.DataSet appScopesDS, out enumReturn retVal)
		{
			// Same shape as GetMachineNames, using AppScopeGetItem and a DataSet table named
			// 'AppScope'; appScopesDS stays null unless the request succeeds.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;

			System.Collections.SortedList inParam = new System.Collections.SortedList(new
				System.Collections.CaseInsensitiveComparer());
			// Only appScopeID '0' is sent; there is no name key here as there is in
			// GetMachineNames.
			inParam.Add("appScopeID", "0");

			System.Collections.SortedList returnInfo = new System.Collections.SortedList();

			appScopesDS = null;

			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// get details
					if (ProcessRequest("AppScopeGetItem", inParam,
						DataMain.DataReturn.AsDataSet, "AppScope", 
						ref returnInfo, out rc) == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						// The DataSet is taken from the inherited DataSetOut only on success.
						appScopesDS = DataSetOut;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}

			return bRetVal;
		}


		/// <summary>
		/// Gets the service type information. 
		/// </summary>
		/// <param name="excludeSystemServices">If true do not return the system services 
		/// (RALMEFENUsers, RALMEFENRoles, RALMEFENControlPanel, etc) being returned.</param>
		/// <param name="serviceTypeDS">The DataSet containing the service type information.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if a service type DataSet is successfully returned, returns false
		/// otherwise.</returns>
		public bool GetServiceTypes(bool excludeSystemServices, out System.Data.DataSet serviceTypeDS, 
			                          out enumReturn retVal)
		{

			// Lists service types through ServiceTypeGetItem with serviceTypeID '0', an empty
			// description and the exclusion flag, returning a DataSet table named 'ServiceType';
			// serviceTypeDS stays null on any failure.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;

			// hack to get around bug (?) in SortedList implementation
			string sExSys;
			// The bool is sent as the string '1' or '0' in excludeSystemServiceTypeYN, so all
			// values in inParam are strings.
			if(excludeSystemServices == true)
			{
				sExSys = "1";
			}
			else
			{
				sExSys = "0";
			}
			System.Collections.SortedList inParam = new System.Collections.SortedList(new
				System.Collections.CaseInsensitiveComparer());
			inParam.Add("serviceTypeID", "0");
			inParam.Add("description", "");
			inParam.Add("excludeSystemServiceTypeYN", sExSys);

			System.Collections.SortedList returnInfo = new System.Collections.SortedList();

			serviceTypeDS = null;

			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// get details
					if (ProcessRequest("ServiceTypeGetItem", inParam,
						DataMain.DataReturn.AsDataSet, "ServiceType", 
						ref returnInfo, out rc) == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						serviceTypeDS = DataSetOut;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Gets the portals information. 
		/// </summary>
		/// <param name="excludeSystemPortals">If true do not return the system portals 
		/// (Configurator, Memo, etc) being returned.</param>
		/// <param name="portalsDS">The DataSet containing the portal information.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the portals DataSet is successfully returned, returns false
		/// otherwise.</returns>
		public bool GetPortals(bool excludeSystemPortals, out System.Data.DataSet portalsDS, 
			out enumReturn retVal)
		{
			// Same shape as GetServiceTypes, using PortalGetItem with portalID '0', an empty
			// description and excludeSystemPortalsYN, returning a DataSet table named 'Portal'.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;

			// hack to get around bug (?) in SortedList implementation
			string sExSys;
			// true becomes '1' and false becomes '0', as in GetServiceTypes.
			if(excludeSystemPortals == true)
			{
				sExSys = "1";
			}
			else
			{
				sExSys = "0";
			}
			System.Collections.SortedList inParam = new System.Collections.SortedList(new
				System.Collections.CaseInsensitiveComparer());
			inParam.Add("portalID", "0");
			inParam.Add("description", "");
			inParam.Add("excludeSystemPortalsYN", sExSys);

			System.Collections.SortedList returnInfo = new System.Collections.SortedList();

			portalsDS = null;

			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// get details
					if (ProcessRequest("PortalGetItem", inParam,
						DataMain.DataReturn.AsDataSet, "Portal", 
						ref returnInfo, out rc) == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						portalsDS = DataSetOut;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Add an application scope to the system. 
		/// </summary>
		/// <param name="description">The application scope's description.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the application scope is successfully added, false otherwise.</returns>
		public bool AddAppScope(string description, out enumReturn retVal)
		{
			// Adds a scope by description through a non-query request with the table name 'None'.
			// Success needs both a true result from ProcessRequest and rc equal to NoError.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;

			System.Collections.SortedList inParam = new
				System.Collections.SortedList();
			// The description is passed exactly as given, with no trimming or checks here.
			inParam.Add("description", description);

			System.Collections.SortedList returnInfo = new System.Collections.SortedList(new
				System.Collections.CaseInsensitiveComparer());

			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// add the application scope
					if(ProcessRequest("AppScopeAddItem", inParam,
						DataMain.DataReturn.AsNonQuery, "None", ref returnInfo, out rc)
						== false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						// A true request result with any rc other than NoError is still reported
						// as ProcessRequestFailed with false.
						if(rc == DataMain.dmEnumReturn.NoError)
						{
							bRetVal = true;
						}
						else
						{
							retVal = enumReturn.ProcessRequestFailed;
							bRetVal = false;
						}
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return bRetVal;
		}

        /// <summary>
        /// Update the configuration for the machine, service type, and
        /// application scope with the object passed in.
        /// </summary>
        /// <param name="machineName">The name of the machine to get the configuration
        /// for. If null or enpty the logged in machine is used.</param>
        /// <param name="serviceType">The service type to get the configuration information for.</param>
        /// <param name="appScope">The application scope to get the configuration information for.</param>
        /// <param name="version">The version of the configuration item to get.</param>
        /// <param name="configObject">The configuration to store.</param>
        /// <param name="retVal">An instance of the return value enumerator.</param>
        /// <returns>Returns true if the configuration information is successfully retrieved.  Returns false for failure.<returns>
        public bool UpdateConfig(string machineName, string serviceType,
            string appScope, string version, object configObject,
            out enumReturn retVal)
        {
            // Writes one item: a SortedList is stored as name/value detail rows with empty
            // Content, anything else is SOAP-serialized into Content. The item row is written
            // first through ConfigAddItem, whose returned ConfigID keys the detail rows. For the
            // SortedList case the existing pairs are read back through GetConfig, new pairs are
            // written, and old names missing from the new list are deleted.
            DataMain.dmEnumReturn rc;
            // Created before the try so the finally block can close it on every path.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Collections.SortedList inParams;
            System.Collections.SortedList returnInfo;
            System.Collections.SortedList cfgData;
            System.Collections.SortedList exCfgData;
            string content;
            string exVersion = string.Empty;
            string exObjType = string.Empty;

            object exObject;

            bool bRetVal = true;
            retVal = enumReturn.NoError;

            try
            {
                // A null or empty machineName falls back to the machine this process runs on.
                if (string.IsNullOrEmpty(machineName)) machineName = Environment.MachineName;
                // see of config object is sortedlist w/ name/value pairs, or
                // an object
                string typeStr = configObject.GetType().ToString();
                // The exact runtime type name decides the storage form, so a class derived from
                // SortedList is serialized as an object instead of stored as pairs. A null
                // configObject throws on GetType and the call returns Unknown.
                if (typeStr == "System.Collections.SortedList")
                {
                    // will be saving as config details
                    content = string.Empty;
                }
                else
                {
                    // will be saving as content in belraTix table
                    System.Runtime.Serialization.Formatters.Soap.SoapFormatter SFormat = new
                        System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                    // The serialized bytes become text as UTF-8, and both GetConfig paths reverse
                    // this with UTF8.GetBytes before deserializing, so both sides must keep the
                    // same encoding.
                    SFormat.Serialize(stream, configObject);
                    content = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }

                // connect to database
                if (Connect(out rc) == false)
                {
                    retVal = enumReturn.ConnectFailed;
                    bRetVal = false;
                }
                else
                {
                    // update config in database
                    inParams = new System.Collections.SortedList();
                    inParams.Add("serviceType", serviceType);
                    inParams.Add("appScope", appScope);
                    inParams.Add("version", version);
                    inParams.Add("machineName", machineName);
                    if (typeStr == "System.Collections.SortedList")
                    {
                        // For pairs, objectType gets this fixed marker text instead of a type
                        // name, and GetConfig later returns it in its type out value.
                        inParams.Add("objectType", "[name/value in ConfigDetails]");
                    }
                    else
                    {
                        inParams.Add("objectType", typeStr);
                    }
                    // Empty Content is what the readers test to decide that detail rows must be
                    // loaded.
                    inParams.Add("content", content);
                    returnInfo = new System.Collections.SortedList(new
                        System.Collections.CaseInsensitiveComparer());
                    // ConfigAddItem is sent as a non-query; the ConfigID used for the detail rows
                    // is read back from returnInfo, case-insensitively.
                    bool test = ProcessRequest("ConfigAddItem", inParams,
                        DataMain.DataReturn.AsNonQuery, null, ref returnInfo, out rc);

                    if (test == false)
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        bRetVal = false;
                    }
                    else
                    {
                        // if cfgObject was a sortedlist, add the name/value pairs
                        if (typeStr == "System.Collections.SortedList")
                        {
                            // Without a ConfigID in returnInfo no detail rows can be keyed, so the
                            // call fails with ProcessRequestFailed.
                            if (returnInfo.ContainsKey("ConfigID") == true)
                            {
                                // The value goes through its string form, so any numeric type or
                                // numeric string in returnInfo converts; anything else throws and
                                // ends as Unknown.
                                int configID = Convert.ToInt32(returnInfo["ConfigID"].ToString());

                                // go processing the details
                                cfgData = (System.Collections.SortedList)configObject;
                                // get ex details so dont add dups/blow away other machine config
                                // data
                                bRetVal = this.GetConfig(machineName, serviceType,
                                    appScope, out exVersion, out exObjType,
                                    out exObject, out retVal);
                                // The item's current contents tell which names to remove later.
                                // The cast needs the stored item to be a SortedList; if it
                                // deserializes to another type the cast throws and the call ends
                                // as Unknown. A null result, as when no pairs exist yet, becomes
                                // an empty list. With an empty new list, GetConfig's bool and
                                // retVal become this method's result, since the loop below never
                                // overwrites them.
                                exCfgData = (System.Collections.SortedList)exObject;
                                if (exCfgData == null)
                                {
                                    // This fallback list compares keys case-insensitively, unlike
                                    // the lists GetConfig builds.
                                    exCfgData = new System.Collections.SortedList(new
                                        System.Collections.CaseInsensitiveComparer());
                                }//if

                                //===============================================
                                // add new data
                                // loop through sortedlist
                                for (int idx = 0; idx < cfgData.Count; idx++)
                                {
                                    // add this one to belraTixDetails
                                    inParams = new System.Collections.SortedList();
                                    // Each pair is sent as its own ConfigAddItemDetails request
                                    // with key and value converted by ToString; the first failing
                                    // request stops the loop, and later pairs are not written.
                                    inParams.Add("configID", configID);
                                    inParams.Add("dataName", cfgData.GetKey(idx).ToString());
                                    inParams.Add("dataValue", cfgData.GetByIndex(idx).ToString());
                                    returnInfo = new System.Collections.SortedList(new
                                        System.Collections.CaseInsensitiveComparer());
                                    test = ProcessRequest("ConfigAddItemDetails", inParams,
                                        DataMain.DataReturn.AsNonQuery, null, ref returnInfo, out rc);
                                    // On failure the break also skips the removal step for this
                                    // name, and the delete loop below still runs for whatever is
                                    // left in exCfgData.
                                    if (test == false)
                                    {
                                        retVal = enumReturn.ProcessRequestFailed;
                                        bRetVal = false;
                                        break;
                                    }
                                    else
                                    {
                                        // Each successful write resets the result to success,
                                        // which clears any failure code left by the GetConfig
                                        // read.
                                        retVal = enumReturn.NoError;
                                        bRetVal = true;

                                        // delete from ex record keep list
                                        if (exCfgData.ContainsKey(cfgData.GetKey(idx).ToString()) == true)
                                        {
                                            // Names written in this call drop out of the keep
                                            // list, so what remains are old names absent from the
                                            // new list. Example: existing {A, B, C} and new {A,
                                            // D}: A and D are written, while B and C remain and
                                            // are deleted in the next loop.
                                            exCfgData.Remove(
                                                cfgData.GetKey(idx).ToString());
                                        }//if
                                    }
                                }//for

                                //===============================================
                                // after adding machine, blow away ex records
                                // loop through sortedlist
                                for (int idx = 0; idx < exCfgData.Count; idx++)
                                {
                                    // delete this one from belraTixDetails
                                    inParams = new System.Collections.SortedList();
                                    // Each leftover name is deleted by ConfigID and name; a
                                    // failing request stops the loop and the remaining names stay
                                    // in the database.
                                    inParams.Add("configID", configID);
                                    inParams.Add("dataName", exCfgData.GetKey(idx).ToString());
                                    returnInfo = new System.Collections.SortedList(new
                                        System.Collections.CaseInsensitiveComparer());
                                    test = ProcessRequest("ConfigDeleteItemDetails", inParams,
                                        DataMain.DataReturn.AsNonQuery, null, ref returnInfo, out rc);
                                    if (test == false)
                                    {
                                        retVal = enumReturn.ProcessRequestFailed;
                                        bRetVal = false;
                                        break;
                                    }
                                }//for
                            }
                            else
                            {
                                retVal = enumReturn.ProcessRequestFailed;
                                bRetVal = false;
                            }//if
                        }
                        else
                        {
                            // A serialized object needs no detail rows, so a successful item write
                            // completes the update.
                            retVal = enumReturn.NoError;
                            bRetVal = true;
                        }//if
                    }//if
                }//if
            }
            catch (System.Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                bRetVal = false;
            }
            finally
            {
                // close connection to database
                if (Disconnect(out rc) == false)
                {
                    retVal = enumReturn.DisconnectFailed;
                    bRetVal = false;
                }
                // The serialization stream is closed after the disconnect attempt, whichever path
                // was taken.
                stream.Close();
            }
            return (bRetVal);
        }//UpdateConfig


		/// <summary>
		/// Delete the configuration for the given machine, service type and application scope.
		/// </summary>
		/// <param name="machineName">The name of the machine for which to delete the configuration.</param>
		/// <param name="serviceType">The service type for which to delete the configuration.</param>
		/// <param name="appScope">The application scope for which to delete the configuration.</param>
		/// <param name="retVal">An instance of the return value enumerator.</param>
		/// <returns>Returns true if the configuration is successfully deleted, false otherwise.</returns>
		public bool DeleteConfig(string machineName, string serviceType,
			                       string appScope, out enumReturn retVal)
		{
			// retVal is not preset here, so every branch, including the catch, assigns it before
			// the finally block runs.
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;
			try
			{
				// connect to database
				if(Connect(out rc) == false)
				{
					retVal = enumReturn.ConnectFailed;
					bRetVal = false;
				}
				else
				{
					// delete the configuration
					System.Collections.SortedList inParam = new
						System.Collections.SortedList();
					inParam.Add("serviceType", serviceType);
					inParam.Add("appScope", appScope);
					// machineName is passed unchanged; unlike the object UpdateConfig, a null or
					// empty name is not replaced by the local machine name.
					inParam.Add("machineName", machineName);
					System.Collections.SortedList returnInfo = new System.Collections.SortedList(new
						System.Collections.CaseInsensitiveComparer());
					bool test = ProcessRequest("ConfigDeleteItem", inParam,
						DataMain.DataReturn.AsNonQuery, null, ref returnInfo, out rc);

					if (test == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						retVal = enumReturn.NoError;
						bRetVal = true;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}
        /// <summary>
        /// Gets the configuration for the given machine, service type, application scope and
        /// data name (NOT case sensitive).  NOTE: If the return value is NoItems, dataValue
        /// will contain an empty string.
        /// </summary>
        /// <param name="machineName">The name of the machine for which to get the configuration
        /// for.  Note, if this is not a valid machine this call will fail.</param>
        /// <param name="serviceType">The service type for which to get the configuration for.
        /// Note, if this is not a valid service type this call will fail.</param>
        /// <param name="appScope">The application scope for which to get the configuration for.
        /// Note, if this is not a valid application scope this call will fail.</param>
        /// <param name="dataName">The data name to get the value for.</param>
        /// <param name="dataValue">The value for the given name.</param>
        /// <param name="retVal">An instance of the return value enumerator.</param>
        /// <returns>Returns true if the configuration is successfully retrieved, false
        /// otherwise.</returns>
		public bool GetConfig(string machineName, string serviceType,
                               string appScope, string dataName, out string dataValue, out enumReturn retVal)
		{
			// Reads one named value with ConfigGetSingleItem, optionally first from '*Global' and
			// then from the named machine, where a found machine value overrides the global one.
			// The value is read from returnInfo['dataValue'], and a failed request whose
			// RETURN_VALUE is '-104' is treated as NoItems rather than as an error.
			DataMain.dmEnumReturn rc;
            System.Collections.SortedList inParam;
            System.Collections.SortedList returnInfo;
            bool bRetVal = true;
            string cfgVal = string.Empty;
            // Records only the machine request's outcome, starting at NoItems, so it can be
            // weighed against the global result afterwards.
            enumReturn machineRetVal = enumReturn.NoItems;
			// Starts empty so that a NoItems result hands back an empty string.
			dataValue = string.Empty;
			retVal = enumReturn.NoError;            

			try
			{
				// connect to database
				if (Connect(out rc) == false)
				{
					bRetVal = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
                    //=======================================================
                    // first, always get the configuration the ServerConfig.exe
                    // has set up for the star configuration.  Note, this setting
                    // can be overriden by specifying a global setting and then
                    // a specific machine setting below.
                    //=======================================================
                    if (MergeStarGlobal == true && machineName.ToUpper() != "*GLOBAL")
                    {
                        // The global step is skipped when the caller already asks for '*Global' in
                        // any case, which would otherwise query the same value twice. With the
                        // merge flag on, a null machineName makes ToUpper throw, and the call ends
                        // as Unknown.
                        inParam = new System.Collections.SortedList();
                        inParam.Add("serviceType", serviceType);
                        inParam.Add("appScope", appScope);
                        inParam.Add("machineName", "*Global");
                        inParam.Add("dataName", dataName);
                        returnInfo = new System.Collections.SortedList(new
                            System.Collections.CaseInsensitiveComparer());
                        // The single-item request runs as a non-query; its output comes back in
                        // returnInfo, not in DataRowsOut.
                        if (ProcessRequest("ConfigGetSingleItem", inParam,
                            DataMain.DataReturn.AsNonQuery,
                            null, ref returnInfo, out rc) == false)
                        {
                            // On failure, the RETURN_VALUE entry tells a missing item ('-104')
                            // apart from other failures; without that entry the failure is
                            // generic.
                            if (returnInfo.ContainsKey("RETURN_VALUE") == true)
                            {
                                string rVal = returnInfo["RETURN_VALUE"].ToString();
                                if (rVal == "-104")
                                {
                                    retVal = enumReturn.NoItems;
                                }
                                else
                                {
                                    retVal = enumReturn.ProcessRequestFailed;
                                }//if
                            }
                            else
                            {
                                retVal = enumReturn.ProcessRequestFailed;
                            }//if
                        }
                        else
                        {
                            if (returnInfo.ContainsKey("dataValue") == true)
                            {
                                // A found global value goes straight into dataValue and retVal;
                                // the machine step may still replace both.
                                dataValue = returnInfo["dataValue"].ToString();
                                retVal = enumReturn.NoError;
                            }
                            else
                            {
                                retVal = enumReturn.ProcessRequestFailed;
                            }
                        }//if
                    }//if

                    //=======================================================
                    // now get the configuration for this client, overlaying
                    // global setting above if given
                    //=======================================================
					// get details
					inParam = new System.Collections.SortedList();
					// The machine request runs whether or not merging is on.
					inParam.Add("serviceType", serviceType);
					inParam.Add("appScope", appScope);
					inParam.Add("machineName", machineName); 
					inParam.Add("dataName", dataName);
					returnInfo = new System.Collections.SortedList(new
						System.Collections.CaseInsensitiveComparer());
					if (ProcessRequest("ConfigGetSingleItem", inParam,
						DataMain.DataReturn.AsNonQuery,
						null, ref returnInfo, out rc) == false)
					{
						// Failures are recorded in machineRetVal only, so a missing machine value
						// does not wipe out a global value already in retVal.
						if(returnInfo.ContainsKey("RETURN_VALUE") == true)
						{
							string rVal = returnInfo["RETURN_VALUE"].ToString();
							if(rVal == "-104")
							{
								machineRetVal = enumReturn.NoItems;
							}
							else
							{
								machineRetVal = enumReturn.ProcessRequestFailed;
							}//if
						}
						else
						{
							machineRetVal = enumReturn.ProcessRequestFailed;
						}//if
					}
					else
					{
						if (returnInfo.ContainsKey("dataValue") == true)
						{
							// cfgVal holds the machine value until the overlay rules below decide
							// whether it is returned.
							cfgVal = returnInfo["dataValue"].ToString();
                            machineRetVal = enumReturn.NoError;
						}
                        else
                        {
                            machineRetVal = enumReturn.ProcessRequestFailed;
                        }
					}//if

                    //=======================================================
                    // overlay the return value over the '-Global' return value
                    if (MergeStarGlobal == true && machineName.ToUpper() != "*GLOBAL")
                    {
                        // only if the machine has its own record, because the
                        // given instance should overide the '-Global' value
                        if (machineRetVal == enumReturn.NoError)
                        {
                            // With merging, only a found machine value replaces the global
                            // outcome; a missing or failed machine lookup leaves the global
                            // dataValue and retVal. Example: global '10' and machine NoItems give
                            // '10' with NoError, while a machine value '20' gives '20'.
                            dataValue = cfgVal;
                            retVal = machineRetVal;
                        }//if
                    }
                    else
                    {
                        // Without merging, or when asking for '*Global' directly, the machine
                        // result is returned as it is, including its failure code.
                        dataValue = cfgVal;
                        retVal = machineRetVal;
                    }//if
                }//if

                // NoItems is not a failure: the method returns true with an empty dataValue.
                // Example: both lookups return '-104', so retVal is NoItems and the result is
                // true. Any other code except NoError, including ConnectFailed set above, makes it
                // false.
                if(retVal !=  enumReturn.NoError && retVal != enumReturn.NoItems)
                {
                    bRetVal = false;
                }
			}
			catch (System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if (Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}

        /// <summary>
        /// Update the configuration data with the given value or add the configuration
        /// data for the given machine, service type, application scope, and data name.
        /// </summary>
        /// <param name="machineName">The name of the machine. Note, this must be a valid machine
        /// in the system.</param>
        /// <param name="serviceType">The service type to get the configuration information for. 
        /// Note, this must be a valid service type in the system.</param>
        /// <param name="appScope">The application scope to get the configuration information for.
        /// Note, this must be a valid application scope in the system.</param>
        /// <param name="dataName">The name to update the value for.</param>
        /// <param name="dataValue">The value for the name.</param>
        /// <param name="retVal">An instance of the return value enumerator.</param>
        /// <returns>Returns true if the configuration data is successfully updated, false otherwise.</returns>
		public bool UpdateConfig(string machineName, string serviceType,
			string appScope, string dataName, string dataValue,
			out enumReturn retVal)
		{
			// Sends all five values as one ConfigUpdateSingleItem non-query. machineName is not
			// defaulted here, unlike the object overload, and only the bool result of the request
			// is checked.
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;
			retVal = enumReturn.NoError;

			try
			{
				// connect to database
				if (Connect(out rc) == false)
				{
					retVal = enumReturn.ConnectFailed;
					bRetVal = false;
				}
				else
				{
					// update config in database
					System.Collections.SortedList inParams = new System.Collections.SortedList();
					inParams.Add("serviceType", serviceType);
					inParams.Add("appScope", appScope);
					inParams.Add("machineName", machineName);
					inParams.Add("dataName", dataName);
					// dataValue is stored as given; UpdateStartup uses this to save the whole
					// startup XML as one value.
					inParams.Add("dataValue", dataValue);
					System.Collections.SortedList returnInfo = new System.Collections.SortedList(new
					System.Collections.CaseInsensitiveComparer());
					bool test = ProcessRequest("ConfigUpdateSingleItem", inParams,
						DataMain.DataReturn.AsNonQuery, null, ref returnInfo, out rc);

					if (test == false)
					{
						retVal = enumReturn.ProcessRequestFailed;
						bRetVal = false;
					}
					else
					{
						retVal = enumReturn.NoError;
						bRetVal = true;
					}
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if (Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}

		/// <summary>
		/// Gets the startup configuration for the given machine.
		/// </summary>
		/// <param name="machineName">The name of the machine to get the configuration for.</param>
		/// <param name="debug">If a valid Bool representation, indicates that a special debug
		/// mode should be used during startup.</param>
		/// <param name="configList">A List of <see cref="StartupConfig"/> objects.</param>
		/// <param name="retVal">An instance of the return value enumerator</param>
		/// <returns>Returns true if the startup configuration is successfully retrieved, false otherwise.</returns>
		public bool GetStartup(string machineName, out bool debug,
			out System.Collections.Generic.List<StartupConfig> configList, out enumReturn retVal)
		{
			// Reads the startup XML saved by UpdateStartup as the value StartXML under service
			// type Core and scope StartConfig, then parses it. Attributes are read by position, so
			// the order UpdateStartup writes must be kept: debug on the root, then sequence, name,
			// class, path and enabled on each item.
			DataMain.dmEnumReturn rc;
			// configList and debug are set before the try, so callers get a list and false on any
			// failure; a failure part way through leaves the items already added in the list.
			configList = new System.Collections.Generic.List<StartupConfig>();
			debug = false;

			bool bRetVal = true;
			retVal = enumReturn.NoError;
			try
			{
				StartupConfig item;
				System.Xml.XmlDocument startEle = new System.Xml.XmlDocument();
				string cfg = String.Empty;
				// If no value exists, cfg stays empty and LoadXml throws XmlException, so the call
				// returns false with Unknown and an empty list.
				GetConfig(machineName, "Core", "StartConfig", "StartXML", out cfg, out retVal);
				startEle.LoadXml(cfg);
				// The root's first attribute is parsed with Convert.ToBoolean, which accepts the
				// 'True' or 'False' that bool.ToString writes.
				System.Xml.XmlNode startItem = startEle.SelectSingleNode("//startupitems");
				debug = System.Convert.ToBoolean(startItem.Attributes[0].Value);
				// Items come back in document order, which is the sorted order UpdateStartup wrote
				// them in.
				System.Xml.XmlNodeList startItems = startEle.SelectNodes("//startupitem");
				foreach(System.Xml.XmlNode sItem in startItems)
				{
					item = new StartupConfig();
					System.Xml.XmlAttributeCollection cfgVal = sItem.Attributes;
					// Positions 0 to 4 are sequence, name, class, path and enabled; a missing
					// attribute or a non-numeric sequence throws and ends as Unknown. Example:
					// sequence="1" ... enabled="True" becomes Sequence 1 and Enabled true.
					item.Sequence = System.Convert.ToInt32(cfgVal[0].Value);
					item.Name = cfgVal[1].Value;
					item.Class = cfgVal[2].Value;
					item.Path = cfgVal[3].Value;
					item.Enabled = System.Convert.ToBoolean(cfgVal[4].Value);
					configList.Add(item);
				}
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}

		/// <summary>
		/// Updates or adds the startup configuration the given machine.
		/// </summary>
		/// <param name="machineName">The name of the machine to get the configuration for.</param>
		/// <param name="debug">If a valid Bool representation, indicates that a special debug
		/// mode should be used during startup.</param>
		/// <param name="configList">A List of <see cref="StartupConfig"/> objects.</param>
		/// <param name="retVal">An instance of the return value enumerator</param>
		/// <returns>Returns true if the startup configuration is successfully updated, false otherwise.</returns>
		public bool UpdateStartup(string machineName, bool debug, System.Collections.Generic.List<StartupConfig> configList, out enumReturn retVal)
			{
			// Builds the startup XML by string concatenation and saves it through the single-value
			// UpdateConfig as StartXML for Core and StartConfig, where GetStartup reads it back.
			DataMain.dmEnumReturn rc;
			bool bRetVal = true;
			retVal = enumReturn.NoError;
			try
			{
				// The root carries debug through bool.ToString, so it is written as 'True' or
				// 'False'.
				string startConfig = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
					"<startupitems debug =\"" + debug + "\">";
				// List.Sort sorts the caller's own list in place and needs StartupConfig to be
				// comparable, or it throws InvalidOperationException; the sort fixes the order
				// that GetStartup reads back.
				configList.Sort();
				foreach(StartupConfig configItem in configList)
				{
					// The attribute order here must match the positional reads in GetStartup:
					// sequence, name, class, path, enabled. A null Name, Class or Path throws on
					// ToString and the call ends as Unknown.
					startConfig += "<startupitem";
					startConfig += " sequence =\"" + configItem.Sequence.ToString() + "\"";
					startConfig += " name =\"" + configItem.Name.ToString() + "\"";
					startConfig += " class =\"" + configItem.Class.ToString() + "\"";
					startConfig += " path =\"" + configItem.Path.ToString() + "\"";
					startConfig += " enabled =\"" + configItem.Enabled.ToString() + "\"";
					startConfig += " />";
				}
				startConfig += "</startupitems>";
				// The save's outcome replaces retVal and bRetVal; the finally block can still
				// override them with DisconnectFailed.
				bRetVal = UpdateConfig(machineName, "Core", "StartConfig", "StartXML", startConfig, out retVal);
			}
			catch(System.Exception e)
			{
				mLog.LogDebug(e, out mLogRet);
				retVal = enumReturn.Unknown;
				bRetVal = false;
			}
			finally
			{
				// close connection to database
				if(Disconnect(out rc) == false)
				{
					retVal = enumReturn.DisconnectFailed;
					bRetVal = false;
				}
			}
			return (bRetVal);
		}
		
		/// <summary>
		/// Explicit int values keep each code fixed when it is cast to or from an integer. Each
		/// public method reports through it alongside its bool result; in this class NoItems comes
		/// with true only from the single-value GetConfig.
		/// </summary>
		public enum enumReturn:int
		{
			NoError = 0,
			NoItems = 1,
			UpdateFailed = 2,
			DeleteFailed = 3,
			InvalidServiceType = 4,
			InvalidAppScope = 5,
			ConfigIDNotFound = 6,
			ConnectFailed = 7,
			ProcessRequestFailed = 8,
			DisconnectFailed = 9,
			ResetFailed = 10,
			Unknown = 11
		}

        /// <summary>
        /// Expands a compass abbreviation, with or without a trailing period, to its full
        /// upper-case word; matching ignores case through ToUpper. Anything else, including full
        /// words such as 'North', returns an empty string. Example: 'nw.' becomes 'NORTHWEST'. A
        /// null argument throws.
        /// </summary>
        public static string FixDirection(string direction)
        {
            switch (direction.ToUpper())
            {
                case "N":
                case "N.":
                    return "NORTH";

                case "S":
                case "S.":
                    return "SOUTH";

                case "E":
                case "E.":
                    return "EAST";

                case "W":
                case "W.":
                    return "WEST";

                case "NE":
                case "NE.":
                    return "NORTHEAST";

                case "SE":
                case "SE.":
                    return "SOUTHEAST";

                case "NW":
                case "NW.":
                    return "NORTHWEST";

                case "SW":
                case "SW.":
                    return "SOUTHWEST";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Splits a street into its name and a normalized street-type suffix. Only the last
        /// space-separated word is tested: it is cleaned by RemoveBadChars and mapped by MapType,
        /// and when it maps, it is dropped from the returned name while its full form goes to type.
        /// Example: '12 Oak St.' gives '12 Oak' with type 'STREET'; 'Oak Foo' returns the input
        /// unchanged with an empty type.
        /// </summary>
        public static string FixStreet(string street, out string type)
        {
            string[] parts = street.Split(' ');
            string modStreetType;
            string modStreet;

            modStreetType = "";
            modStreet = "";

            // A single word is never treated as a suffix, so 'Street' alone comes back unchanged
            // as the name.
            if (parts.Length > 1)
            {
                // Only the last part is cleaned, and that part is left out of the returned name;
                // the other words keep their original characters and case.
                parts[parts.Length - 1] = RemoveBadChars(parts[parts.Length - 1]);
                // MapType does not trim, so a cleaned word that gained a space matches nothing.
                // Example: 'St-' becomes 'St ', and the street is returned unchanged.
                modStreetType = MapType(parts[parts.Length - 1]);
            }//if

            if (modStreetType != "")
            {
                /// its not the last part so rebuild everything but the last part
                for (int ii = 0; ii < (parts.Length - 1); ii++)
                {
                    // Words are rejoined with single spaces and Trim drops the trailing one. Empty
                    // parts from doubled spaces stay inside the name. Example: '12  Oak St' gives
                    // '12  Oak'.
                    modStreet += parts[ii] + " ";
                }//for
                modStreet = modStreet.Trim();
            }
            else
            {
                modStreetType = "";
                modStreet = street;
            }//if

            // type is always assigned, as an empty string when no suffix was recognized.
            type = modStreetType;
            return modStreet;
        }

        /// <summary>
        /// Looks up a street-type word in a fixed table and returns its full upper-case form, or an
        /// empty string when the word is not listed. Matching ignores case through ToUpper but is
        /// otherwise exact, with no trimming or period removal, so callers clean the word first as
        /// FixStreet does. Example: 'Blvd' gives 'BOULEVARD', while 'Ave.' gives ''.
        /// </summary>
        public static string MapType(string StreetPart)
        {
            string Retval = "";

            // This first group lists the short forms in alphabetical order; a few full words, such
            // as FALL and LOOP, map to themselves.
            switch (StreetPart.ToUpper())
            {
                case "ALY": Retval = "ALLEY"; break;
                case "ANX": Retval = "ANNEX"; break;
                case "ARC": Retval = "ARCADE"; break;
                case "AVE": Retval = "AVENUE"; break;
                case "BCH": Retval = "BEACH"; break;
                case "BG": Retval = "BURG"; break;
                case "BGS": Retval = "BURGS"; break;
                case "BLF": Retval = "BLUFF"; break;
                case "BLFS": Retval = "BLUFFS"; break;
                case "BLVD": Retval = "BOULEVARD"; break;
                case "BND": Retval = "BEND"; break;
                case "BR": Retval = "BRANCH"; break;
                case "BRG": Retval = "BRIDGE"; break;
                case "BRK": Retval = "BROOK"; break;
                case "BRKS": Retval = "BROOKS"; break;
                case "BTM": Retval = "BOTTOM"; break;
                case "BYP": Retval = "BYPASS"; break;
                case "BYU": Retval = "BAYOO"; break;
                case "CIR": Retval = "CIRCLE"; break;
                case "CIRS": Retval = "CIRCLES"; break;
                case "CLB": Retval = "CLUB"; break;
                case "CLF": Retval = "CLIFF"; break;
                case "CLFS": Retval = "CLIFFS"; break;
                case "CMN": Retval = "COMMON"; break;
                case "COR": Retval = "CORNER"; break;
                case "CORS": Retval = "CORNERS"; break;
                case "CP": Retval = "CAMP"; break;
                case "CPE": Retval = "CAPE"; break;
                case "CRES": Retval = "CRESCENT"; break;
                case "CRK": Retval = "CREEK"; break;
                case "CRSE": Retval = "COURSE"; break;
                case "CRST": Retval = "CREST"; break;
                case "CSWY": Retval = "CAUSEWAY"; break;
                case "CT": Retval = "COURT"; break;
                case "CTR": Retval = "CENTER"; break;
                case "CTRS": Retval = "CENTERS"; break;
                case "CTS": Retval = "COURTS"; break;
                case "CURV": Retval = "CURVE"; break;
                case "CV": Retval = "COVE"; break;
                case "CVS": Retval = "COVES"; break;
                case "CYN": Retval = "CANYON"; break;
                case "DL": Retval = "DALE"; break;
                case "DM": Retval = "DAM"; break;
                case "DR": Retval = "DRIVE"; break;
                case "DRS": Retval = "DRIVES"; break;
                case "DV": Retval = "DIVIDE"; break;
                case "EST": Retval = "ESTATE"; break;
                case "ESTS": Retval = "ESTATES"; break;
                case "EXPY": Retval = "EXPRESSWAY"; break;
                case "EXT": Retval = "EXTENSION"; break;
                case "EXTS": Retval = "EXTENSIONS"; break;
                case "FALL": Retval = "FALL"; break;
                case "FLD": Retval = "FIELD"; break;
                case "FLDS": Retval = "FIELDS"; break;
                case "FLS": Retval = "FALLS"; break;
                case "FLT": Retval = "FLAT"; break;
                case "FLTS": Retval = "FLATS"; break;
                case "FRD": Retval = "FORD"; break;
                case "FRDS": Retval = "FORDS"; break;
                case "FRG": Retval = "FORGE"; break;
                case "FRGS": Retval = "FORGES"; break;
                case "FRK": Retval = "FORK"; break;
                case "FRKS": Retval = "FORKS"; break;
                case "FRST": Retval = "FOREST"; break;
                case "FRY": Retval = "FERRY"; break;
                case "FT": Retval = "FORT"; break;
                case "FWY": Retval = "FREEWAY"; break;
                case "GDN": Retval = "GARDEN"; break;
                case "GDNS": Retval = "GARDENS"; break;
                case "GLN": Retval = "GLEN"; break;
                case "GLNS": Retval = "GLENS"; break;
                case "GRN": Retval = "GREEN"; break;
                case "GRNS": Retval = "GREENS"; break;
                case "GRV": Retval = "GROVE"; break;
                case "GRVS": Retval = "GROVES"; break;
                case "GTWY": Retval = "GATEWAY"; break;
                case "HBR": Retval = "HARBOR"; break;
                case "HBRS": Retval = "HARBORS"; break;
                case "HL": Retval = "HILL"; break;
                case "HLS": Retval = "HILLS"; break;
                case "HOLW": Retval = "HOLLOW"; break;
                case "HTS": Retval = "HEIGHTS"; break;
                case "HVN": Retval = "HAVEN"; break;
                case "HWY": Retval = "HIGHWAY"; break;
                case "INLT": Retval = "INLET"; break;
                case "IS": Retval = "ISLAND"; break;
                case "ISLE": Retval = "ISLE"; break;
                case "ISS": Retval = "ISLANDS"; break;
                case "JCT": Retval = "JUNCTION"; break;
                case "JCTS": Retval = "JUNCTIONS"; break;
                case "KNL": Retval = "KNOLL"; break;
                case "KNLS": Retval = "KNOLLS"; break;
                case "KY": Retval = "KEY"; break;
                case "KYS": Retval = "KEYS"; break;
                case "LAND": Retval = "LAND"; break;
                case "LCK": Retval = "LOCK"; break;
                case "LCKS": Retval = "LOCKS"; break;
                case "LDG": Retval = "LODGE"; break;
                case "LF": Retval = "LOAF"; break;
                case "LGT": Retval = "LIGHT"; break;
                case "LGTS": Retval = "LIGHTS"; break;
                case "LK": Retval = "LAKE"; break;
                case "LKS": Retval = "LAKES"; break;
                case "LN": Retval = "LANE"; break;
                case "LNDG": Retval = "LANDING"; break;
                case "LOOP": Retval = "LOOP"; break;
                case "MALL": Retval = "MALL"; break;
                case "MDW": Retval = "MEADOW"; break;
                case "MDWS": Retval = "MEADOWS"; break;
                case "MEWS": Retval = "MEWS"; break;
                case "ML": Retval = "MILL"; break;
                case "MLS": Retval = "MILLS"; break;
                case "MNR": Retval = "MANOR"; break;
                case "MNRS": Retval = "MANORS"; break;
                case "MSN": Retval = "MISSION"; break;
                case "MT": Retval = "MOUNT"; break;
                case "MTN": Retval = "MOUNTAIN"; break;
                case "MTNS": Retval = "MOUNTAINS"; break;
                case "MTWY": Retval = "MOTORWAY"; break;
                case "NCK": Retval = "NECK"; break;
                case "OPAS": Retval = "OVERPASS"; break;
                case "ORCH": Retval = "ORCHARD"; break;
                case "OVAL": Retval = "OVAL"; break;
                case "PARK": Retval = "PARK"; break;
                case "PASS": Retval = "PASS"; break;
                case "PATH": Retval = "PATH"; break;
                case "PIKE": Retval = "PIKE"; break;
                case "PKWY": Retval = "PARKWAY"; break;
                case "PL": Retval = "PLACE"; break;
                case "PLN": Retval = "PLAIN"; break;
                case "PLNS": Retval = "PLAINS"; break;
                case "PLZ": Retval = "PLAZA"; break;
                case "PNE": Retval = "PINE"; break;
                case "PNES": Retval = "PINES"; break;
                case "PR": Retval = "PRAIRIE"; break;
                case "PRT": Retval = "PORT"; break;
                case "PRTS": Retval = "PORTS"; break;
                case "PSGE": Retval = "PASSAGE"; break;
                case "PT": Retval = "POINT"; break;
                case "PTS": Retval = "POINTS"; break;
                case "RADL": Retval = "RADIAL"; break;
                case "RAMP": Retval = "RAMP"; break;
                case "RD": Retval = "ROAD"; break;
                case "RDG": Retval = "RIDGE"; break;
                case "RDGS": Retval = "RIDGES"; break;
                case "RDS": Retval = "ROADS"; break;
                case "RIV": Retval = "RIVER"; break;
                case "RNCH": Retval = "RANCH"; break;
                case "ROW": Retval = "ROW"; break;
                case "RPD": Retval = "RAPID"; break;
                case "RPDS": Retval = "RAPIDS"; break;
                case "RST": Retval = "REST"; break;
                case "RTE": Retval = "ROUTE"; break;
                case "RUE": Retval = "RUE"; break;
                case "RUN": Retval = "RUN"; break;
                case "SHL": Retval = "SHOAL"; break;
                case "SHLS": Retval = "SHOALS"; break;
                case "SHR": Retval = "SHORE"; break;
                case "SHRS": Retval = "SHORES"; break;
                case "SKWY": Retval = "SKYWAY"; break;
                case "SMT": Retval = "SUMMIT"; break;
                case "SPG": Retval = "SPRING"; break;
                case "SPGS": Retval = "SPRINGS"; break;
                case "SPUR": Retval = "SPUR"; break;
                case "SQ": Retval = "SQUARE"; break;
                case "SQS": Retval = "SQUARES"; break;
                case "ST": Retval = "STREET"; break;
                case "STA": Retval = "STATION"; break;
                case "STRA": Retval = "STRAVENUE"; break;
                case "STRM": Retval = "STREAM"; break;
                case "STS": Retval = "STREETS"; break;
                case "TER": Retval = "TERRACE"; break;
                case "TPKE": Retval = "TURNPIKE"; break;
                case "TRAK": Retval = "TRACK"; break;
                case "TRCE": Retval = "TRACE"; break;
                case "TRFY": Retval = "TRAFFICWAY"; break;
                case "TRL": Retval = "TRAIL"; break;
                case "TRWY": Retval = "THROUGHWAY"; break;
                case "TUNL": Retval = "TUNNEL"; break;
                case "UN": Retval = "UNION"; break;
                case "UNS": Retval = "UNIONS"; break;
                case "UPAS": Retval = "UNDERPASS"; break;
                case "VIA": Retval = "VIADUCT"; break;
                case "VIS": Retval = "VISTA"; break;
                case "VL": Retval = "VILLE"; break;
                case "VLG": Retval = "VILLAGE"; break;
                case "VLGS": Retval = "VILLAGES"; break;
                case "VLY": Retval = "VALLEY"; break;
                case "VLYS": Retval = "VALLEYS"; break;
                case "VW": Retval = "VIEW"; break;
                case "VWS": Retval = "VIEWS"; break;
                case "WALK": Retval = "WALK"; break;
                case "WALL": Retval = "WALL"; break;
                case "WAY": Retval = "WAY"; break;
                case "WAYS": Retval = "WAYS"; break;
                case "WL": Retval = "WELL"; break;
                case "WLS": Retval = "WELLS"; break;
                case "XING": Retval = "CROSSING"; break;
                case "XRD": Retval = "CROSSROAD"; break;
                // This second group lists full words and common variants or misspellings, each
                // mapped to the same full form the short group uses. Example: 'AV', 'AVEN' and
                // 'AVNUE' all give 'AVENUE'. Some plurals map to the singular, such as 'LANES' to
                // 'LANE'.
                case "ALLEE": Retval = "ALLEY"; break;
                case "ALLEY": Retval = "ALLEY"; break;
                case "ALLY": Retval = "ALLEY"; break;
                case "ANEX": Retval = "ANNEX"; break;
                case "ANNEX": Retval = "ANNEX"; break;
                case "ANNX": Retval = "ANNEX"; break;
                case "ARCADE": Retval = "ARCADE"; break;
                case "AV": Retval = "AVENUE"; break;
                case "AVEN": Retval = "AVENUE"; break;
                case "AVENU": Retval = "AVENUE"; break;
                case "AVENUE": Retval = "AVENUE"; break;
                case "AVN": Retval = "AVENUE"; break;
                case "AVNUE": Retval = "AVENUE"; break;
                case "BAYOO": Retval = "BAYOO"; break;
                case "BAYOU": Retval = "BAYOO"; break;
                case "BEACH": Retval = "BEACH"; break;
                case "BEND": Retval = "BEND"; break;
                case "BLUF": Retval = "BLUFF"; break;
                case "BLUFF": Retval = "BLUFF"; break;
                case "BLUFFS": Retval = "BLUFFS"; break;
                case "BOT": Retval = "BOTTOM"; break;
                case "BOTTM": Retval = "BOTTOM"; break;
                case "BOTTOM": Retval = "BOTTOM"; break;
                case "BOUL": Retval = "BOULEVARD"; break;
                case "BOULEVARD": Retval = "BOULEVARD"; break;
                case "BOULV": Retval = "BOULEVARD"; break;
                case "BRANCH": Retval = "BRANCH"; break;
                case "BRDGE": Retval = "BRIDGE"; break;
                case "BRIDGE": Retval = "BRIDGE"; break;
                case "BRNCH": Retval = "BRANCH"; break;
                case "BROOK": Retval = "BROOK"; break;
                case "BROOKS": Retval = "BROOKS"; break;
                case "BURG": Retval = "BURG"; break;
                case "BURGS": Retval = "BURGS"; break;
                case "BYPA": Retval = "BYPASS"; break;
                case "BYPAS": Retval = "BYPASS"; break;
                case "BYPASS": Retval = "BYPASS"; break;
                case "BYPS": Retval = "BYPASS"; break;
                case "CAMP": Retval = "CAMP"; break;
                case "CANYN": Retval = "CANYON"; break;
                case "CANYON": Retval = "CANYON"; break;
                case "CAPE": Retval = "CAPE"; break;
                case "CAUSEWAY": Retval = "CAUSEWAY"; break;
                case "CAUSWAY": Retval = "CAUSEWAY"; break;
                case "CEN": Retval = "CENTER"; break;
                case "CENT": Retval = "CENTER"; break;
                case "CENTER": Retval = "CENTER"; break;
                case "CENTERS": Retval = "CENTERS"; break;
                case "CENTR": Retval = "CENTER"; break;
                case "CENTRE": Retval = "CENTER"; break;
                case "CIRC": Retval = "CIRCLE"; break;
                case "CIRCL": Retval = "CIRCLE"; break;
                case "CIRCLE": Retval = "CIRCLE"; break;
                case "CIRCLES": Retval = "CIRCLES"; break;
                case "CK": Retval = "CREEK"; break;
                case "CLIFF": Retval = "CLIFF"; break;
                case "CLIFFS": Retval = "CLIFFS"; break;
                case "CLUB": Retval = "CLUB"; break;
                case "CMP": Retval = "CAMP"; break;
                case "CNTER": Retval = "CENTER"; break;
                case "CNTR": Retval = "CENTER"; break;
                case "CNYN": Retval = "CANYON"; break;
                case "COMMON": Retval = "COMMON"; break;
                case "CORNER": Retval = "CORNER"; break;
                case "CORNERS": Retval = "CORNERS"; break;
                case "COURSE": Retval = "COURSE"; break;
                case "COURT": Retval = "COURT"; break;
                case "COURTS": Retval = "COURTS"; break;
                case "COVE": Retval = "COVE"; break;
                case "COVES": Retval = "COVES"; break;
                case "CR": Retval = "CREEK"; break;
                case "CRCL": Retval = "CIRCLE"; break;
                case "CRCLE": Retval = "CIRCLE"; break;
                case "CRECENT": Retval = "CRESCENT"; break;
                case "CREEK": Retval = "CREEK"; break;
                case "CRESCENT": Retval = "CRESCENT"; break;
                case "CRESENT": Retval = "CRESCENT"; break;
                case "CREST": Retval = "CREST"; break;
                case "CROSSING": Retval = "CROSSING"; break;
                case "CROSSROAD": Retval = "CROSSROAD"; break;
                case "CRSCNT": Retval = "CRESCENT"; break;
                case "CRSENT": Retval = "CRESCENT"; break;
                case "CRSNT": Retval = "CRESCENT"; break;
                case "CRSSING": Retval = "CROSSING"; break;
                case "CRSSNG": Retval = "CROSSING"; break;
                case "CRT": Retval = "COURT"; break;
                case "CURVE": Retval = "CURVE"; break;
                case "DALE": Retval = "DALE"; break;
                case "DAM": Retval = "DAM"; break;
                case "DIV": Retval = "DIVIDE"; break;
                case "DIVIDE": Retval = "DIVIDE"; break;
                case "DRIV": Retval = "DRIVE"; break;
                case "DRIVE": Retval = "DRIVE"; break;
                case "DRIVES": Retval = "DRIVES"; break;
                case "DRV": Retval = "DRIVE"; break;
                case "DVD": Retval = "DIVIDE"; break;
                case "ESTATE": Retval = "ESTATE"; break;
                case "ESTATES": Retval = "ESTATES"; break;
                case "EXP": Retval = "EXPRESSWAY"; break;
                case "EXPR": Retval = "EXPRESSWAY"; break;
                case "EXPRESS": Retval = "EXPRESSWAY"; break;
                case "EXPRESSWAY": Retval = "EXPRESSWAY"; break;
                case "EXPW": Retval = "EXPRESSWAY"; break;
                case "EXTENSION": Retval = "EXTENSION"; break;
                case "EXTENSIONS": Retval = "EXTENSIONS"; break;
                case "EXTN": Retval = "EXTENSION"; break;
                case "EXTNSN": Retval = "EXTENSION"; break;
                case "FALLS": Retval = "FALLS"; break;
                case "FERRY": Retval = "FERRY"; break;
                case "FIELD": Retval = "FIELD"; break;
                case "FIELDS": Retval = "FIELDS"; break;
                case "FLAT": Retval = "FLAT"; break;
                case "FLATS": Retval = "FLATS"; break;
                case "FORD": Retval = "FORD"; break;
                case "FORDS": Retval = "FORDS"; break;
                case "FOREST": Retval = "FOREST"; break;
                case "FORESTS": Retval = "FOREST"; break;
                case "FORG": Retval = "FORGE"; break;
                case "FORGE": Retval = "FORGE"; break;
                case "FORGES": Retval = "FORGES"; break;
                case "FORK": Retval = "FORK"; break;
                case "FORKS": Retval = "FORKS"; break;
                case "FORT": Retval = "FORT"; break;
                case "FREEWAY": Retval = "FREEWAY"; break;
                case "FREEWY": Retval = "FREEWAY"; break;
                case "FRRY": Retval = "FERRY"; break;
                case "FRT": Retval = "FORT"; break;
                case "FRWAY": Retval = "FREEWAY"; break;
                case "FRWY": Retval = "FREEWAY"; break;
                case "GARDEN": Retval = "GARDEN"; break;
                case "GARDENS": Retval = "GARDENS"; break;
                case "GARDN": Retval = "GARDEN"; break;
                case "GATEWAY": Retval = "GATEWAY"; break;
                case "GATEWY": Retval = "GATEWAY"; break;
                case "GATWAY": Retval = "GATEWAY"; break;
                case "GLEN": Retval = "GLEN"; break;
                case "GLENS": Retval = "GLENS"; break;
                case "GRDEN": Retval = "GARDEN"; break;
                case "GRDN": Retval = "GARDEN"; break;
                case "GRDNS": Retval = "GARDENS"; break;
                case "GREEN": Retval = "GREEN"; break;
                case "GREENS": Retval = "GREENS"; break;
                case "GROV": Retval = "GROVE"; break;
                case "GROVE": Retval = "GROVE"; break;
                case "GROVES": Retval = "GROVES"; break;
                case "GTWAY": Retval = "GATEWAY"; break;
                case "HARB": Retval = "HARBOR"; break;
                case "HARBOR": Retval = "HARBOR"; break;
                case "HARBORS": Retval = "HARBORS"; break;
                case "HARBR": Retval = "HARBOR"; break;
                case "HAVEN": Retval = "HAVEN"; break;
                case "HAVN": Retval = "HAVEN"; break;
                case "HEIGHT": Retval = "HEIGHTS"; break;
                case "HEIGHTS": Retval = "HEIGHTS"; break;
                case "HGTS": Retval = "HEIGHTS"; break;
                case "HIGHWAY": Retval = "HIGHWAY"; break;
                case "HIGHWY": Retval = "HIGHWAY"; break;
                case "HILL": Retval = "HILL"; break;
                case "HILLS": Retval = "HILLS"; break;
                case "HIWAY": Retval = "HIGHWAY"; break;
                case "HIWY": Retval = "HIGHWAY"; break;
                case "HLLW": Retval = "HOLLOW"; break;
                case "HOLLOW": Retval = "HOLLOW"; break;
                case "HOLLOWS": Retval = "HOLLOW"; break;
                case "HOLWS": Retval = "HOLLOW"; break;
                case "HRBOR": Retval = "HARBOR"; break;
                case "HT": Retval = "HEIGHTS"; break;
                case "HWAY": Retval = "HIGHWAY"; break;
                case "INLET": Retval = "INLET"; break;
                case "ISLAND": Retval = "ISLAND"; break;
                case "ISLANDS": Retval = "ISLANDS"; break;
                case "ISLES": Retval = "ISLE"; break;
                case "ISLND": Retval = "ISLAND"; break;
                case "ISLNDS": Retval = "ISLANDS"; break;
                case "JCTION": Retval = "JUNCTION"; break;
                case "JCTN": Retval = "JUNCTION"; break;
                case "JCTNS": Retval = "JUNCTIONS"; break;
                case "JUNCTION": Retval = "JUNCTION"; break;
                case "JUNCTIONS": Retval = "JUNCTIONS"; break;
                case "JUNCTN": Retval = "JUNCTION"; break;
                case "JUNCTON": Retval = "JUNCTION"; break;
                case "KEY": Retval = "KEY"; break;
                case "KEYS": Retval = "KEYS"; break;
                case "KNOL": Retval = "KNOLL"; break;
                case "KNOLL": Retval = "KNOLL"; break;
                case "KNOLLS": Retval = "KNOLLS"; break;
                case "LA": Retval = "LANE"; break;
                case "LAKE": Retval = "LAKE"; break;
                case "LAKES": Retval = "LAKES"; break;
                case "LANDING": Retval = "LANDING"; break;
                case "LANE": Retval = "LANE"; break;
                case "LANES": Retval = "LANE"; break;
                case "LDGE": Retval = "LODGE"; break;
                case "LIGHT": Retval = "LIGHT"; break;
                case "LIGHTS": Retval = "LIGHTS"; break;
                case "LNDNG": Retval = "LANDING"; break;
                case "LOAF": Retval = "LOAF"; break;
                case "LOCK": Retval = "LOCK"; break;
                case "LOCKS": Retval = "LOCKS"; break;
                case "LODG": Retval = "LODGE"; break;
                case "LODGE": Retval = "LODGE"; break;
                case "LOOPS": Retval = "LOOP"; break;
                case "MANOR": Retval = "MANOR"; break;
                case "MANORS": Retval = "MANORS"; break;
                case "MEADOW": Retval = "MEADOW"; break;
                case "MEADOWS": Retval = "MEADOWS"; break;
                case "MEDOWS": Retval = "MEADOWS"; break;
                case "MILL": Retval = "MILL"; break;
                case "MILLS": Retval = "MILLS"; break;
                case "MISSION": Retval = "MISSION"; break;
                case "MISSN": Retval = "MISSION"; break;
                case "MNT": Retval = "MOUNT"; break;
                case "MNTAIN": Retval = "MOUNTAIN"; break;
                case "MNTN": Retval = "MOUNTAIN"; break;
                case "MNTNS": Retval = "MOUNTAINS"; break;
                case "MOTORWAY": Retval = "MOTORWAY"; break;
                case "MOUNT": Retval = "MOUNT"; break;
                case "MOUNTAIN": Retval = "MOUNTAIN"; break;
                case "MOUNTAINS": Retval = "MOUNTAINS"; break;
                case "MOUNTIN": Retval = "MOUNTAIN"; break;
                case "MSSN": Retval = "MISSION"; break;
                case "MTIN": Retval = "MOUNTAIN"; break;
                case "NECK": Retval = "NECK"; break;
                case "ORCHARD": Retval = "ORCHARD"; break;
                case "ORCHRD": Retval = "ORCHARD"; break;
                case "OVERPASS": Retval = "OVERPASS"; break;
                case "OVL": Retval = "OVAL"; break;
                case "PARKS": Retval = "PARKS"; break;
                case "PARKWAY": Retval = "PARKWAY"; break;
                case "PARKWAYS": Retval = "PARKWAYS"; break;
                case "PARKWY": Retval = "PARKWAY"; break;
                case "PASSAGE": Retval = "PASSAGE"; break;
                case "PATHS": Retval = "PATH"; break;
                case "PIKES": Retval = "PIKE"; break;
                case "PINE": Retval = "PINE"; break;
                case "PINES": Retval = "PINES"; break;
                case "PK": Retval = "PARK"; break;
                case "PKWAY": Retval = "PARKWAY"; break;
                case "PKWYS": Retval = "PARKWAYS"; break;
                case "PKY": Retval = "PARKWAY"; break;
                case "PLACE": Retval = "PLACE"; break;
                case "PLAIN": Retval = "PLAIN"; break;
                case "PLAINES": Retval = "PLAINS"; break;
                case "PLAINS": Retval = "PLAINS"; break;
                case "PLAZA": Retval = "PLAZA"; break;
                case "PLZA": Retval = "PLAZA"; break;
                case "POINT": Retval = "POINT"; break;
                case "POINTS": Retval = "POINTS"; break;
                case "PORT": Retval = "PORT"; break;
                case "PORTS": Retval = "PORTS"; break;
                case "PRAIRIE": Retval = "PRAIRIE"; break;
                case "PRARIE": Retval = "PRAIRIE"; break;
                case "PRK": Retval = "PARK"; break;
                case "PRR": Retval = "PRAIRIE"; break;
                case "RAD": Retval = "RADIAL"; break;
                case "RADIAL": Retval = "RADIAL"; break;
                case "RADIEL": Retval = "RADIAL"; break;
                case "RANCH": Retval = "RANCH"; break;
                case "RANCHES": Retval = "RANCH"; break;
                case "RAPID": Retval = "RAPID"; break;
                case "RAPIDS": Retval = "RAPIDS"; break;
                case "RDGE": Retval = "RIDGE"; break;
                case "REST": Retval = "REST"; break;
                case "RIDGE": Retval = "RIDGE"; break;
                case "RIDGES": Retval = "RIDGES"; break;
                case "RIVER": Retval = "RIVER"; break;
                case "RIVR": Retval = "RIVER"; break;
                case "RNCHS": Retval = "RANCH"; break;
                case "ROAD": Retval = "ROAD"; break;
                case "ROADS": Retval = "ROADS"; break;
                case "ROUTE": Retval = "ROUTE"; break;
                case "RVR": Retval = "RIVER"; break;
                case "SHOAL": Retval = "SHOAL"; break;
                case "SHOALS": Retval = "SHOALS"; break;
                case "SHOAR": Retval = "SHORE"; break;
                case "SHOARS": Retval = "SHORES"; break;
                case "SHORE": Retval = "SHORE"; break;
                case "SHORES": Retval = "SHORES"; break;
                case "SKYWAY": Retval = "SKYWAY"; break;
                case "SPNG": Retval = "SPRING"; break;
                case "SPNGS": Retval = "SPRINGS"; break;
                case "SPRING": Retval = "SPRING"; break;
                case "SPRINGS": Retval = "SPRINGS"; break;
                case "SPRNG": Retval = "SPRING"; break;
                case "SPRNGS": Retval = "SPRINGS"; break;
                case "SPURS": Retval = "SPURS"; break;
                case "SQR": Retval = "SQUARE"; break;
                case "SQRE": Retval = "SQUARE"; break;
                case "SQRS": Retval = "SQUARES"; break;
                case "SQU": Retval = "SQUARE"; break;
                case "SQUARE": Retval = "SQUARE"; break;
                case "SQUARES": Retval = "SQUARES"; break;
                case "STATION": Retval = "STATION"; break;
                case "STATN": Retval = "STATION"; break;
                case "STN": Retval = "STATION"; break;
                case "STR": Retval = "STREET"; break;
                case "STRAV": Retval = "STRAVENUE"; break;
                case "STRAVE": Retval = "STRAVENUE"; break;
                case "STRAVEN": Retval = "STRAVENUE"; break;
                case "STRAVENUE": Retval = "STRAVENUE"; break;
                case "STRAVN": Retval = "STRAVENUE"; break;
                case "STREAM": Retval = "STREAM"; break;
                case "STREET": Retval = "STREET"; break;
                case "STREETS": Retval = "STREETS"; break;
                case "STREME": Retval = "STREAM"; break;
                case "STRT": Retval = "STREET"; break;
                case "STRVN": Retval = "STRAVENUE"; break;
                case "STRVNUE": Retval = "STRAVENUE"; break;
                case "SUMIT": Retval = "SUMMIT"; break;
                case "SUMITT": Retval = "SUMMIT"; break;
                case "SUMMIT": Retval = "SUMMIT"; break;
                case "TERR": Retval = "TERRACE"; break;
                case "TERRACE": Retval = "TERRACE"; break;
                case "THROUGHWAY": Retval = "THROUGHWAY"; break;
                case "TPK": Retval = "TURNPIKE"; break;
                case "TR": Retval = "TRAIL"; break;
                case "TRACE": Retval = "TRACE"; break;
                case "TRACES": Retval = "TRACE"; break;
                case "TRACK": Retval = "TRACK"; break;
                case "TRACKS": Retval = "TRACK"; break;
                case "TRAFFICWAY": Retval = "TRAFFICWAY"; break;
                case "TRAIL": Retval = "TRAIL"; break;
                case "TRAILS": Retval = "TRAIL"; break;
                case "TRK": Retval = "TRACK"; break;
                case "TRKS": Retval = "TRACK"; break;
                case "TRLS": Retval = "TRAIL"; break;
                case "TRNPK": Retval = "TURNPIKE"; break;
                case "TRPK": Retval = "TURNPIKE"; break;
                case "TUNEL": Retval = "TUNNEL"; break;
                case "TUNLS": Retval = "TUNNEL"; break;
                case "TUNNEL": Retval = "TUNNEL"; break;
                case "TUNNELS": Retval = "TUNNEL"; break;
                case "TUNNL": Retval = "TUNNEL"; break;
                case "TURNPIKE": Retval = "TURNPIKE"; break;
                case "TURNPK": Retval = "TURNPIKE"; break;
                case "UNDERPASS": Retval = "UNDERPASS"; break;
                case "UNION": Retval = "UNION"; break;
                case "UNIONS": Retval = "UNIONS"; break;
                case "VALLEY": Retval = "VALLEY"; break;
                case "VALLEYS": Retval = "VALLEYS"; break;
                case "VALLY": Retval = "VALLEY"; break;
                case "VDCT": Retval = "VIADUCT"; break;
                case "VIADCT": Retval = "VIADUCT"; break;
                case "VIADUCT": Retval = "VIADUCT"; break;
                case "VIEW": Retval = "VIEW"; break;
                case "VIEWS": Retval = "VIEWS"; break;
                case "VILL": Retval = "VILLAGE"; break;
                case "VILLAG": Retval = "VILLAGE"; break;
                case "VILLAGE": Retval = "VILLAGE"; break;
                case "VILLAGES": Retval = "VILLAGES"; break;
                case "VILLE": Retval = "VILLE"; break;
                case "VILLG": Retval = "VILLAGE"; break;
                case "VILLIAGE": Retval = "VILLAGE"; break;
                case "VIST": Retval = "VISTA"; break;
                case "VISTA": Retval = "VISTA"; break;
                case "VLLY": Retval = "VALLEY"; break;
                case "VST": Retval = "VISTA"; break;
                case "VSTA": Retval = "VISTA"; break;
                case "WALKS": Retval = "WALKS"; break;
                case "WELL": Retval = "WELL"; break;
                case "WELLS": Retval = "WELLS"; break;
                case "WY": Retval = "WAY"; break;
                // Any word not listed yields an empty string, which FixStreet treats as no suffix.
                default: Retval = ""; break;
            }//switch
            return Retval;
        }//func: MapType

        /// <summary>
        /// Replaces punctuation in a fixed order: periods are removed, '#' becomes 'NUMBER',
        /// '&amp;' becomes ' AND ', and the other listed characters become single spaces. Spaces
        /// are neither trimmed nor collapsed, so results can have leading, trailing or doubled
        /// spaces. Example: 'A&amp;B' gives 'A AND B'. A null argument throws.
        /// </summary>
        public static string RemoveBadChars(string rawString)
        {
            //remove any chars we dont need that occur pretty
            //often in data, make nice clean version
            rawString = rawString.Replace(".", "");
            // Unlike '&', no spaces are added around the replacement. Example: 'Apt#4' gives
            // 'AptNUMBER4'.
            rawString = rawString.Replace("#", "NUMBER");
            rawString = rawString.Replace("&", " AND ");
            rawString = rawString.Replace("*", " ");
            rawString = rawString.Replace("%", " ");
            rawString = rawString.Replace("-", " ");
            rawString = rawString.Replace("(", " ");
            rawString = rawString.Replace(")", " ");
            rawString = rawString.Replace("+", " ");
            rawString = rawString.Replace("/", " ");
            rawString = rawString.Replace("\\", " ");
            rawString = rawString.Replace(":", " ");
            rawString = rawString.Replace(";", " ");
            rawString = rawString.Replace("?", " ");
            rawString = rawString.Replace("'", " ");
            rawString = rawString.Replace("@", " ");
            rawString = rawString.Replace("~", " ");
            rawString = rawString.Replace("`", " ");
            rawString = rawString.Replace("=", " ");

            return rawString;
        }//func: RemoveBadChars
	} //class ConfigMain
}//namespace
