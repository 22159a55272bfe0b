/*
 * Reads and writes transit routes, stops, service levels and departures in a SQL Server database
 * through the DataMain base class. Most methods follow one pattern: connect, pass parameters
 * either in a SortedList to a stored procedure or formatted into a SQL string, read the result
 * from base.DataSetOut or base.NonQueryOut, then disconnect in a finally block. Each method
 * reports a bool together with an enumReturn code, and the two can disagree, so callers need to
 * check both. The Load methods read XML feeds, and most of them empty a table before inserting one
 * row per feed element. LoadRoutesWithStops runs LoadServiceDates first, and LoadAllStopsFromXML
 * calls AddStop once for each stop it reads.
 */
namespace Norbevik.Products.TransitData {
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using Norbevik.Core.DataManager;

	/// <summary>
	/// Each database method opens and closes its own connection through the base class. mRetValDM
	/// is the only state that calls share besides the log, and every base call overwrites it.
	/// </summary>
	public class TransitDataMain: DataMain
	{
		/// <summary>
		/// The status that comes back with each method's bool. A true result can still carry a code
		/// other than NoError. For example, AddStop returns true with IDNotFound, and
		/// GetDepartureTimesForStop can return true with ProcessRequestFailed.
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
			IDNotFound = 7,
			Unknown = 99
		}

		private string mServiceType;
		/// <summary>
		/// Holds the base class status from its most recent call. Connect, ProcessRequest,
		/// ProcessSQLRequest and Disconnect all overwrite it. Once a method's finally block has
		/// run, it holds the Disconnect status rather than the request status.
		/// </summary>
		private DataMain.dmEnumReturn mRetValDM;

		int mSessionID;
		/// <summary>
		/// Created in the constructor and used by the catch blocks. Dispose sets it to null, and
		/// the catch blocks call it without checking, so an instance should not be used after
		/// Dispose.
		/// </summary>
		Log mLog;
        /// <summary>
        /// Receives the status of each log call. No code here reads it.
        /// </summary>
        Log.enumReturn mLogRet;

        /// <summary>
        /// Stores the session and service type and creates a Log tagged with the session, a fixed
        /// source string and the service name "Transit". retVal is set to NoError before the try
        /// and is not changed afterwards, so it always comes back as NoError.
        /// </summary>
        public TransitDataMain (int sessionID, string serviceType, out TransitDataMain.enumReturn retVal)
		{
			// Set before the try so the field holds an empty string rather than null if the try
			// stops early.
			this.mServiceType = string.Empty;

			retVal = enumReturn.NoError;

			try 
			{
				// Default
				retVal = enumReturn.NoError;
				mSessionID = sessionID;
				mServiceType = serviceType;

				// The Log constructor reports its status through mLogRet, which is not checked.
				// The properties below label every entry this instance logs.
				mLog = new Log(out mLogRet);
				mLog.SessionID = sessionID;
				mLog.Source = "briraTor";
				mLog.ServiceType = "Transit";
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
			}
		}

		/// <summary>
		/// Disposes the log once, because the null check skips it on later calls, and then disposes
		/// the base. An exception from either step is swallowed by the empty catch.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if (mLog != null)
				{
					mLog.Dispose();
					mLog = null;
				}

				base.Dispose ();
			}
			catch
			{
			}
			finally
			{
				// Runs even if disposal throws, so the finalizer will not call Dispose a second
				// time for an instance that was already disposed.
				GC.SuppressFinalize(this);			
			}

		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose suppresses finalization.
		/// </summary>
		~TransitDataMain()
		{
			this.Dispose ();
		}

		// Doubles single quotes so a value can be placed inside a SQL string literal
		private static string EscapeSql(string value)
		{
			// A null value becomes empty, so the caller's quotes produce the empty literal ''
			// instead of the text null.
			if (value == null)
				return string.Empty;
			// Example: Bob's becomes Bob''s, which SQL Server reads back as Bob's inside '...'.
			// Only quotes are changed, so the result is safe to use inside a quoted literal and
			// nowhere else.
			return value.Replace("'", "''");
		}

		/// <summary>
		/// Calls the TransitGetRoutes procedure with no parameters and returns a DataSet whose
		/// table is named "Routes". On any failure routesDS stays null.
		/// </summary>
		public bool GetAllRoutes(out DataSet routesDS, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			// Output parameters come back in this list. The case-insensitive comparer lets a key
			// such as RETURN_VALUE be found whatever case the base class uses. The list is passed
			// by ref even where nothing reads it afterwards.
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routesDS = null;

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					// The finally block still calls Disconnect after a failed Connect. If that
					// call also fails, retVal becomes DisconnectFailed and replaces ConnectFailed.
					retVal = enumReturn.ConnectFailed;
				}
				
                    // Process the request (does SQL Server)
				else if (!base.ProcessRequest("TransitGetRoutes", inbSL, DataMain.DataReturn.AsDataSet, "Routes", ref outbSL, out mRetValDM) )
				{
					retVal = enumReturn.ProcessRequestFailed;
					blnRet = false;
				}				
				else
				{
					// On success the caller receives base.DataSetOut as the base left it after
					// this request.
					routesDS = base.DataSetOut;
				}				
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					// Disconnect runs on every path, including failed connects and exceptions. A
					// failure here replaces any earlier retVal and forces false, even when the
					// request itself succeeded.
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}


		/// <summary>
		/// Passes routeNumber as the "routeNumber" parameter to the same TransitGetRoutes procedure
		/// that GetAllRoutes uses. The result is returned the same way, as a DataSet with a
		/// "Routes" table.
		/// </summary>
		public bool GetRoute(int RouteNumber, out DataSet routesDS, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routesDS = null;

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Build input parameter
					inbSL.Add ("routeNumber", RouteNumber);
                        
		                    
					// Process the request (does SQL Server)
					if (!base.ProcessRequest("TransitGetRoutes", inbSL, DataMain.DataReturn.AsDataSet, "Routes", ref outbSL, out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						routesDS = base.DataSetOut;
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}
                
		/// <summary>
		/// Returns each distinct Direction stored for a route, in a table named
		/// "RouteDirectionals". A route with no rows gives an empty table and still returns true.
		/// </summary>
		public bool GetUniqueDirectionalsForRoute(int RouteNumber, out DataSet directionDS, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			directionDS = null;

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
		            // The route number is an int, so it goes into the SQL text without quotes.
		            // Example: route 12 gives "... Where RouteNumber = 12".
		            string sqlStatement = "Select distinct(Direction) from transitroutestopdirections Where RouteNumber = " + RouteNumber.ToString();       
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsDataSet, "RouteDirectionals", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// Rows are not checked here, so zero directions still counts as success.
						blnRet = true;
						directionDS = base.DataSetOut;
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Adds a stop through the TransitStopAddItem procedure. dataCheckOnly is passed to the
		/// procedure and also decides how success is judged. When the procedure reports the code
		/// -112, the method returns true with IDNotFound, and LoadAllStopsFromXML uses that code to
		/// mark its check as not clean.
		/// </summary>
		public bool AddStop(string name, string desc, int id, double latitude, double longitude, bool dataCheckOnly, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			//0+1 PARAMETER PASSING -- DEFAULT SORTED LIST
			SortedList inbSL = new SortedList();
			// AddStop is the method that reads this list: it looks up RETURN_VALUE after a failed
			// request.
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Build input parameter
					inbSL.Add ("name", name);
					inbSL.Add ("Description", desc);
					// SortedList keeps its entries ordered by key, not by the order they were
					// added. Adding the same key twice throws ArgumentException, which the catch
					// would report as Unknown.
					inbSL.Add ("stopID", id);
					inbSL.Add ("Latitude", latitude);
					inbSL.Add ("Longitude", longitude);
					inbSL.Add ("DataCheckOnly", dataCheckOnly);
                    
		                    
					// Process the request (does SQL Server)
					if (!base.ProcessRequest("TransitStopAddItem", inbSL, DataMain.DataReturn.AsNonQuery, "", ref outbSL, out mRetValDM) )
                                        {
                                            // If the list has no RETURN_VALUE entry, the indexer
                                            // gives null and ToString throws. The catch then
                                            // reports Unknown instead of ProcessRequestFailed.
                                            if (outbSL["RETURN_VALUE"].ToString() == "-112")
                                            {
                                                retVal = enumReturn.IDNotFound;
                                                // The request failed, yet the method returns true,
                                                // so callers must look at retVal to see IDNotFound.
                                                blnRet = true;
                                            }
                                            else
                                            {
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
                                            }
					}				
                                        else
                                        {
                                            // SP Called OK

                                            // If 'real' check the rows affected for -1 = no rows
                                            if (!dataCheckOnly)
                                            {
                                                // In a real add, the rows affected count decides
                                                // success. Zero and -1 both fail, with
                                                // ProcessRequestFailed.
                                                int rowsAffected = base.NonQueryOut;
                                                if (rowsAffected > 0)
                                                {
                                                    blnRet = true;

                                                }
                                                else
                                                {
                                                    retVal = enumReturn.ProcessRequestFailed;
                                                    blnRet = false;
                                                }
                                            }
                                            else
                                            {
                                                // Check DM ret value
                                                if (mRetValDM == DataMain.dmEnumReturn.NoError)
                                                {
                                                    // In check-only mode rows affected is not examined.
                                                    // The base status from ProcessRequest decides
                                                    // instead: any value other than NoError returns
                                                    // false, while retVal stays NoError.
                                                    blnRet = true;
                                                }
                                                else
                                                {
                                                    // Looks like a duplicate stop
                                                    blnRet = false;
                                                }
                                            }

                                        }
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}
	
		/// <summary>
		/// Links a stop to a route, direction and sequence through the TransitRouteStopAddItem
		/// procedure. Success needs at least one affected row, and zero rows is reported as
		/// ProcessRequestFailed.
		/// </summary>
		public bool AddStopForRoute(int routeNumber, int stopID, string directional, int stopSequence, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			//0+1 PARAMETER PASSING -- DEFAULT SORTED LIST
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					// Build input parameter
					inbSL.Add ("routeNumber", routeNumber);
					// The keys must match the procedure's parameter names. Their order in the list
					// does not matter, because SortedList orders entries by key.
					inbSL.Add ("stopID", stopID);
					inbSL.Add ("stopSequence", stopSequence);
					inbSL.Add ("directional", directional);
                    
		                    
					// Process the request (does SQL Server)
					if (!base.ProcessRequest("TransitRouteStopAddItem", inbSL, DataMain.DataReturn.AsNonQuery, "", ref outbSL, out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// SP Called OK
						int rowsAffected = base.NonQueryOut;
						if (rowsAffected > 0)
						{
							blnRet = true;
						}
						else
						{
							retVal = enumReturn.ProcessRequestFailed;
							blnRet = false;
						}
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Sends four fields of transitObj to the TransitRouteEditItem procedure. A null transitObj
		/// throws when the first parameter is read, and the catch reports Unknown after Disconnect.
		/// </summary>
		public bool UpdateRouteInformation( TransitInfo transitObj, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			//0+1 PARAMETER PASSING -- DEFAULT SORTED LIST
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			bool blnRet = true;
			
			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Build input parameter
					inbSL.Add ("routeID", transitObj.RouteID);
					inbSL.Add ("routeMessageActiveYN", transitObj.ActiveMessageYN);
					inbSL.Add ("trolleyYN", transitObj.TrolleyYN);
					inbSL.Add("routeType", transitObj.RouteType);
					// Process the request (does SQL Server)
					if (!base.ProcessRequest("TransitRouteEditItem", inbSL, DataMain.DataReturn.AsNonQuery, "", ref outbSL, out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// SP Called OK
						int rowsAffected = base.NonQueryOut;
						// A route ID that matches no row affects zero rows and is reported as
						// ProcessRequestFailed.
						if (rowsAffected > 0)
						{
							blnRet = true;

						}
						else
						{
							retVal = enumReturn.ProcessRequestFailed;
							blnRet = false;
						}
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Sets the TimePoint flag, which RouteStopRecord exposes as PublishedYN, on one
		/// TransitRouteStopDirections row found by its ID.
		/// </summary>
		public bool UpdateStopPublishedYN(int ID, bool publishedYN, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			//0+1 PARAMETER PASSING -- DEFAULT SORTED LIST
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Boolean doesn't work in sql-server
					int publishedYesNo = 0;
					// Example: publishedYN true with ID 42 produces "Update
					// TransitRouteStopDirections Set TimePoint = 1 Where ID = 42".
					if (publishedYN)
						publishedYesNo = 1;
					else
						publishedYesNo = 0;
					
		            string sqlStatement = "Update TransitRouteStopDirections Set TimePoint = " + publishedYesNo.ToString() + " Where ID = " + ID.ToString();

					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// Rows affected is not checked, so an ID that matches no row still returns
						// true.
						blnRet = true;
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}
    
		/// <summary>
		/// Asks the TransitGetServiceLevel procedure for the service level of a date and reads it
		/// from the "serviceLevelID" output parameter. The date string is passed through as given,
		/// so the procedure decides how it is parsed.
		/// </summary>
		public bool GetServiceLevelID(string dateOfService, out int serviceLevelID, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			//0+2 PARAMETER PASSING -- DEFAULT SORTED LIST
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			serviceLevelID = 0;

			bool blnRet = true;
			
			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Build input parameter
					inbSL.Add ("serviceDate", dateOfService);

					// Process the request (does SQL Server)
					if (!base.ProcessRequest("TransitGetServiceLevel", inbSL, DataMain.DataReturn.AsNonQuery, "", ref outbSL, out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// SP Called OK
						serviceLevelID = System.Convert.ToInt16(outbSL["serviceLevelID"]);
						if (serviceLevelID == 0)
						{
							retVal = enumReturn.ProcessRequestFailed;
							blnRet = false;
						}
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}
		

		/// <summary>
		/// Lists the service levels stored in TransitRouteStopDirections, ordered by ID. DISTINCT
		/// applies to the ID and description pair, so one ID that appears with two descriptions
		/// yields two records.
		/// </summary>
		public bool GetDistinctServiceLevels(out List<ServiceLevelRecord> serviceLevels, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			// Created before the try so the caller always gets a list. It stays empty on failure
			// and when no rows are found.
			serviceLevels = new List<ServiceLevelRecord>();

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string queryStatement = string.Empty;

					
					queryStatement = "select distinct(servicelevelid), serviceleveldescription from transitroutestopdirections order by serviceLevelID";

					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "ServiceLevels", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// An empty result table returns true with NoError and an empty list. A
						// result with no table at all sets ProcessRequestFailed but leaves the
						// method returning true.
						if (base.DataSetOut.Tables.Count > 0)
						{
							if (base.DataSetOut.Tables[0].Rows.Count > 0)
							{
								foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
								{
									ServiceLevelRecord svRec = new ServiceLevelRecord();
									// ToInt16 throws OverflowException for an ID above 32767,
									// which ends the loop and reports Unknown.
									svRec.ServiceLevelID = System.Convert.ToInt16(dr["servicelevelid"]);
									svRec.ServiceLevelDescription = dr["serviceleveldescription"].ToString();
									serviceLevels.Add(svRec);
								}

							}
						}
						else
						{
							retVal = enumReturn.ProcessRequestFailed;
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}
		
		/// <summary>
		/// Returns one record per stop on a route, skipping stops that have a DeleteDate. When
		/// showAllTimePoints is false, only rows with TimePoint = 1 are kept.
		/// </summary>
		public bool GetRoutesWithStops(int routeNumber, bool showAllTimePoints, out List<RouteStopRecord> routeStops, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routeStops = new List<RouteStopRecord>();

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string queryStatement = string.Empty;

					if (showAllTimePoints)
						queryStatement = "Select ID, RouteNumber, TransitRouteStopDirections.StopID,Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description " +
								 " from TransitRouteStopDirections " +
					 " Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
					 " where RouteNumber = "+routeNumber.ToString() +" And TransitStops.DeleteDate is null" +
					 " Order by TransitRouteStopDirections.StopID";
					 else
						queryStatement = "Select ID, RouteNumber, TransitRouteStopDirections.StopID,Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description " +
							" from TransitRouteStopDirections " +
							" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
							" where RouteNumber = "+routeNumber.ToString() +" And TransitStops.DeleteDate is null And TimePoint = 1" +
							" Order by TransitRouteStopDirections.StopID";

					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// Rows come back ordered by StopID, so repeated rows for one stop, such as
						// other directions or service levels, are adjacent. Only the first of each
						// run is kept. Example: StopIDs 5, 5, 7 give records for 5 and 7. Because
						// the tracker starts at 0, a first row with StopID 0 would be skipped.
						int prevStopID = 0;

						// Assumes the result has a table. Without one the indexer throws, and the
						// catch reports Unknown.
						foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
						{
							RouteStopRecord rsRecord = new RouteStopRecord();
							rsRecord.StopID = System.Convert.ToInt32(dr["StopID"]);
							rsRecord.StopDescription = dr["Description"].ToString();
							// A bit or non-zero number becomes true. A DBNull value throws
							// InvalidCastException, and the catch reports Unknown.
							rsRecord.PublishedYN = System.Convert.ToBoolean(dr["TimePoint"]);
							rsRecord.Directional = dr["Direction"].ToString();
							rsRecord.ID = System.Convert.ToInt32(dr["ID"].ToString());
							rsRecord.ServiceLevelDescription = dr["ServiceLevelDescription"].ToString();
							// ToInt16 limits service level IDs to 32767, and a larger value throws
							// OverflowException.
							rsRecord.ServiceLevelID = System.Convert.ToInt16(dr["ServiceLevelID"]);
							if (prevStopID!=rsRecord.StopID)
							{
								routeStops.Add(rsRecord);
								prevStopID = rsRecord.StopID;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Returns every non-deleted stop row for a route at one service level, with publishedOnly
		/// adding the TimePoint = 1 filter. Rows are neither de-duplicated nor sorted, so a stop
		/// that appears in several directions gives several records, in the order the server
		/// returns them.
		/// </summary>
		public bool GetRoutesWithStops (int routeNumber, bool publishedOnly, int serviceLevel, out List<RouteStopRecord> routeStops, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routeStops = new List<RouteStopRecord>();

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string queryStatement = string.Empty;

					if (publishedOnly)
						queryStatement ="Select ID, RouteNumber, TransitRouteStopDirections.StopID,Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description "+
										" from TransitRouteStopDirections "+
										" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID "+
										" where RouteNumber = " + routeNumber.ToString() + 
										" And TransitStops.DeleteDate is null" + 
										" And TimePoint = 1 And ServiceLevelID = " + serviceLevel.ToString();
					else
						queryStatement = "Select ID, RouteNumber, TransitRouteStopDirections.StopID,Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description " +
							" from TransitRouteStopDirections " +
							" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
							" where RouteNumber = " + routeNumber.ToString() + 
							"And TransitStops.DeleteDate is null " +
							"And ServiceLevelID = " + serviceLevel.ToString();
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						string description = string.Empty;
                        foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
						{
							RouteStopRecord rsRecord = new RouteStopRecord();
							rsRecord.StopID = System.Convert.ToInt32(dr["StopID"]);
							// Removes the listed direction abbreviations wherever they appear in
							// the description, matching case exactly, and Trim then drops the
							// leftover spaces. Example: "Main St Outbd" becomes "Main St " and
							// then "Main St".
							description = dr["Description"].ToString().Replace("Outbd","");
							description = description.Replace("Inbd","");
                            description = description.Replace("Southbd", "");
                            description = description.Replace("Southbound", "");
                            description = description.Replace("Northbd", "");
							description = description.Trim();
							rsRecord.StopDescription = description;
							rsRecord.PublishedYN = System.Convert.ToBoolean(dr["TimePoint"]);
							rsRecord.Directional = dr["Direction"].ToString();
							rsRecord.ID = System.Convert.ToInt32(dr["ID"].ToString());
							rsRecord.ServiceLevelDescription = dr["ServiceLevelDescription"].ToString();
							rsRecord.ServiceLevelID = System.Convert.ToInt16(dr["ServiceLevelID"]);
							routeStops.Add(rsRecord);
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Returns the timed stops, those with TimePoint = 1, for one route, service level and
		/// direction. The direction text is compared as a quoted literal. The route number is
		/// applied to both the stop table and the departures table, so departures of other routes
		/// at the same stop do not join.
		/// </summary>
		public bool GetRoutesWithStops (int routeNumber, int serviceLevel, 
			string direction, out List<RouteStopRecord> routeStops, 
			out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routeStops = new List<RouteStopRecord>();

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string queryStatement = string.Empty;

                    // Joining the first TransitDepartures row of the stop on this route and
                    // direction gives one row per stop. Rows are ordered by the feed's StopOrder, so the result follows
                    // the route's stop sequence.
                    queryStatement = "Select TransitRouteStopDirections.ID, TransitRouteStopDirections.RouteNumber, TransitRouteStopDirections.StopID,TransitRouteStopDirections.Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description,convert(datetime, ScheduledTime1,108)  as scheduleTimeOrdered " +
							" from TransitRouteStopDirections " +
							" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
                            "Inner Join TransitDepartures on TransitDepartures.StopID = transitRouteStopDirections.STopID And TransitDepartures.Direction = TransitRouteStopDirections.Direction And TransitDepartures.ScheduledTime1 = (Select Min(d.ScheduledTime1) From TransitDepartures d Where d.StopID = TransitDepartures.StopID And d.RouteNumber = TransitDepartures.RouteNumber And d.Direction = TransitDepartures.Direction) " +
							" where TransitRouteStopDirections.RouteNumber = " + routeNumber.ToString() + 
							" And TransitStops.DeleteDate is null" +
							" And TimePoint = 1 And ServiceLevelID = " + serviceLevel.ToString() +
					        " And  TransitRouteStopDirections.Direction = '" + EscapeSql(direction) + "' and TransitDepartures.RouteNumber = " 
                            + routeNumber.ToString()+" Order by StopOrder";
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// Descriptions are cleaned the same way as in the other overloads, so a
						// stop's text matches across these lists.
						string description = string.Empty;
                        foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
						{
							RouteStopRecord rsRecord = new RouteStopRecord();
							rsRecord.StopID = System.Convert.ToInt32(dr["StopID"]);
							description = dr["Description"].ToString().Replace("Outbd","");
							description = description.Replace("Inbd","");
                            description = description.Replace("Southbd", "");
                            description = description.Replace("Southbound", "");
                            description = description.Replace("Northbd", "");
							description = description.Trim();
							rsRecord.StopDescription = description;
							rsRecord.PublishedYN = System.Convert.ToBoolean(dr["TimePoint"]);
							rsRecord.Directional = dr["Direction"].ToString();
							rsRecord.ID = System.Convert.ToInt32(dr["ID"].ToString());
							rsRecord.ServiceLevelDescription = dr["ServiceLevelDescription"].ToString();
							rsRecord.ServiceLevelID = System.Convert.ToInt16(dr["ServiceLevelID"]);
							routeStops.Add(rsRecord);
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// With publishedOnly true it builds the same query as the overload that takes a direction
		/// but no flag. With publishedOnly false it drops the TimePoint = 1 filter and keeps the
		/// join, direction filter and StopOrder sort.
		/// </summary>
		public bool GetRoutesWithStops (int routeNumber, bool publishedOnly, int serviceLevel, 
			string direction, out List<RouteStopRecord> routeStops, 
			out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			routeStops = new List<RouteStopRecord>();

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string queryStatement = string.Empty;

					if (publishedOnly)
						queryStatement = "Select TransitRouteStopDirections.ID, TransitRouteStopDirections.RouteNumber, TransitRouteStopDirections.StopID,TransitRouteStopDirections.Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description,convert(datetime, ScheduledTime1,108)  as scheduleTimeOrdered " +
							" from TransitRouteStopDirections " +
							" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
                            "Inner Join TransitDepartures on TransitDepartures.StopID = transitRouteStopDirections.STopID And TransitDepartures.Direction = TransitRouteStopDirections.Direction And TransitDepartures.ScheduledTime1 = (Select Min(d.ScheduledTime1) From TransitDepartures d Where d.StopID = TransitDepartures.StopID And d.RouteNumber = TransitDepartures.RouteNumber And d.Direction = TransitDepartures.Direction) " +
							" where TransitRouteStopDirections.RouteNumber = " + routeNumber.ToString() + 
							" And TransitStops.DeleteDate is null" +
							" And TimePoint = 1 And ServiceLevelID = " + serviceLevel.ToString() +
						" And  TransitRouteStopDirections.Direction = '" + EscapeSql(direction) + "' and TransitDepartures.RouteNumber = " 
                            + routeNumber.ToString()+" Order by StopOrder";
					else
						queryStatement = "Select TransitRouteStopDirections.ID, TransitRouteStopDirections.RouteNumber, TransitRouteStopDirections.StopID,TransitRouteStopDirections.Direction,ServiceLevelID,serviceLevelDescription,TimePoint,TransitStops.Description,convert(datetime, ScheduledTime1,108)  as scheduleTimeOrdered " +
							" from TransitRouteStopDirections " +
							" Inner Join TransitStops on TransitStops.StopID = TransitRouteStopDirections.StopID " +
                            "Inner Join TransitDepartures on TransitDepartures.StopID = transitRouteStopDirections.STopID And TransitDepartures.Direction = TransitRouteStopDirections.Direction And TransitDepartures.ScheduledTime1 = (Select Min(d.ScheduledTime1) From TransitDepartures d Where d.StopID = TransitDepartures.StopID And d.RouteNumber = TransitDepartures.RouteNumber And d.Direction = TransitDepartures.Direction) " +
							" where TransitRouteStopDirections.RouteNumber = " + routeNumber.ToString() + 
							" And TransitStops.DeleteDate is null " +
							" And ServiceLevelID = " + serviceLevel.ToString() +
					        " And  TransitRouteStopDirections.Direction = '" + EscapeSql(direction) + "' and TransitDepartures.RouteNumber = " 
                            + routeNumber.ToString() + " Order by StopOrder";
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						string description = string.Empty;
                        foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
						{
							RouteStopRecord rsRecord = new RouteStopRecord();
							rsRecord.StopID = System.Convert.ToInt32(dr["StopID"]);
							description = dr["Description"].ToString().Replace("Outbd","");
							description = description.Replace("Inbd","");
                            description = description.Replace("Southbd", "");
                            description = description.Replace("Southbound", "");
                            description = description.Replace("Northbd", "");
							description = description.Trim();
							rsRecord.StopDescription = description;
							rsRecord.PublishedYN = System.Convert.ToBoolean(dr["TimePoint"]);
							rsRecord.Directional = dr["Direction"].ToString();
							rsRecord.ID = System.Convert.ToInt32(dr["ID"].ToString());
							rsRecord.ServiceLevelDescription = dr["ServiceLevelDescription"].ToString();
							rsRecord.ServiceLevelID = System.Convert.ToInt16(dr["ServiceLevelID"]);
							routeStops.Add(rsRecord);
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}


		/// <summary>
		/// Reads the first non-deleted TransitDepartures row for a stop and route. time1 comes from
		/// the estimated column, and time2 and time3 come from the second and third scheduled
		/// columns. The query has no ORDER BY, so with several matching rows the server's order
		/// decides which row is first.
		/// </summary>
		public bool GetDepartureTimesForStop(int routeNumber, int stopID, out string time1, out string time2, out string time3, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			time1 = string.Empty;
			time2 = string.Empty;
			time3 = string.Empty;

			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// SQL STATEMENT
					string queryStatement = string.Empty;

					queryStatement = "Select * from TransitDepartures Where StopID = " + stopID.ToString() +
						" And RouteNumber = "+ routeNumber.ToString() + " And DeleteDate is null";
					
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// A result with no table sets ProcessRequestFailed, yet the method still
						// returns true, so callers should check retVal or the empty time strings.
						if (base.DataSetOut.Tables.Count > 0)
						{
							if (base.DataSetOut.Tables[0].Rows.Count > 0)
							{
								DataRow dr = base.DataSetOut.Tables[0].Rows[0];
								time1 = dr["EstimatedTime1"].ToString();
								time2 = dr["ScheduledTime2"].ToString();
								time3 = dr["ScheduledTime3"].ToString();
							}
							else
							{
								// When no rows are found, the thread blocks for 7 seconds with the
								// connection still open and then queries once more. If the second
								// try also finds nothing, the result is true with
								// ProcessRequestFailed and three empty strings.
								System.Threading.Thread.Sleep(7000);

								// Try again
								base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsDataSet, "RouteStops", out mRetValDM);
								// The retry's return value is not used. The base status set by
								// that call decides whether its result is read.
								if (mRetValDM == DataMain.dmEnumReturn.NoError)
								{
									if (base.DataSetOut.Tables.Count > 0)
									{
										if (base.DataSetOut.Tables[0].Rows.Count > 0)
										{
											DataRow dr = base.DataSetOut.Tables[0].Rows[0];
											time1 = dr["EstimatedTime1"].ToString();
											time2 = dr["ScheduledTime2"].ToString();
											time3 = dr["ScheduledTime3"].ToString();
										}
										else
										{
											retVal = enumReturn.ProcessRequestFailed;
										}
											
									}
									else
										retVal = enumReturn.ProcessRequestFailed;
								}
								else
									retVal = enumReturn.ProcessRequestFailed;
							}
					
						}
						else
						{
							retVal = enumReturn.ProcessRequestFailed;
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}
			// Return
			return blnRet;
		}

		/// <summary>
		/// Performs a soft delete: it stamps the route's DeleteDate with the server's current time
		/// and leaves the row in place. A route number that matches no row still returns true.
		/// </summary>
		public bool DeleteRoute(int routeNumber, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());
			
			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					// Build input parameter
					string queryStatement = string.Empty;

					queryStatement = "Update TransitRoutes set DeleteDate = GetDate()" +
						" Where RouteNumber = " + routeNumber.ToString();
                        
					// Process the request (does SQL Server)
					if (!base.ProcessSQLRequest(queryStatement, DataMain.DataReturn.AsNonQuery, "ServiceLevels", out mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						blnRet = false;
					}				
					else
					{
						// Rows affected is not checked, so success here only means the statement
						// ran.
						retVal = enumReturn.NoError;
					}				
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Reads departure times from the feed file instead of the database, so no connection is
		/// made and mRetValDM is not touched. It returns the edt of the first departure whose route
		/// id matches, and the sdt of the second and third matching departures.
		/// </summary>
		public bool GetDepartureTimesForStop(string xmlFile, int routeNumber, int stopID, out string edt1, 
			out string sdt2, out string sdt3, out enumReturn retVal)
		{
			retVal = enumReturn.NoError;
			string sdt1 = string.Empty;
			edt1 = string.Empty;
			sdt2 = string.Empty;
			sdt3 = string.Empty;
			bool blnRet = false;

			try
			{
				// A missing file, bad XML, or a stop or route without an id element throws here or
				// during the queries below. The catch reports Unknown and the method returns
				// false.
				XElement xels = XElement.Load(xmlFile);                              
				IEnumerable<XElement> stopElements =
					from el in xels.Elements("stop")
					where el.Element("id").Value == stopID.ToString()
					select el; 

				foreach (XElement stopNode in stopElements) 
				{
					IEnumerable<XElement> departureElements = stopNode.Elements("departure");
					IEnumerable<XElement> timeElements =
						from departureNode in departureElements
						where departureNode.Element("route").Element("id").Value == routeNumber.ToString()
						select departureNode;
					// This counts the child elements of the matching departures, so zero means no
					// matching departure with content. When several stop elements share the id,
					// blnRet and the outputs reflect the last one processed. With no matching stop
					// the result is false with NoError.
					if (timeElements.Elements().Count() == 0)
                    {
						blnRet = false;
                    }
					else
					{
						blnRet = true;
						int i = 0;
						// Only the first matching departure supplies the edt, and the break stops
						// this loop after it.
						foreach (XElement ielement in timeElements)
						{
							edt1 = ielement.Element("edt").Value;
							break;
						}

						foreach (XElement dtNode in timeElements)
						{
							// i is the 0-based position among this route's departures at the stop.
							// Example: with four matching departures, the second and third supply
							// sdt2 and sdt3, and the fourth is ignored.
							switch (i)
							{
								case 0:
									sdt1 = dtNode.Element("sdt").Value;
									break;
								case 1:
									sdt2 = dtNode.Element("sdt").Value;
									break;
								case 2:
									sdt3 = dtNode.Element("sdt").Value;
									break;
								default:
									break;
							}
							i++;
						}
					}
				}
			}
			catch(Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}

			return blnRet;
		}
    
		/// <summary>
		/// Replaces TransitServiceDates with the contents of a feed file at a fixed path, inserting
		/// one row per serviceDates/serviceDates element. The XPathDocument is built before the
		/// try, so a missing or malformed file throws to the caller instead of being reported as
		/// Unknown.
		/// </summary>
		public bool LoadServiceDates(out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			XPathDocument docNav = new XPathDocument(@"C:\Program Files\Norbevik Technologies\DataFeeds\servicedates.xml");
            XPathNavigator nav = docNav.CreateNavigator();
            XPathExpression servicedatesxpath = nav.Compile("/serviceDates/serviceDates");
            XPathNodeIterator qIterator = nav.Select(servicedatesxpath);
			// iSLID and dtSL are declared outside the loop, so an element that lacks SL_Id or
			// SL_Date reuses the value from the previous element. Before the first value is read
			// they hold 0 and DateTime.MinValue.
			int iSLID = 0;
                
			DateTime dtSL = DateTime.MinValue;
	
			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string sqlStatement = "Truncate Table TransitServiceDates";
					// The table is emptied before any inserts, and this call's result is not
					// checked. If a later insert fails, the rows inserted before it remain.
					base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "ServiceDates", out mRetValDM);
                    
                        
					while (qIterator.MoveNext())
					{
						if (qIterator.Current.HasChildren) 
                        {
							XPathNavigator navigator = qIterator.Current;
							XPathNodeIterator elementIterator = navigator.SelectChildren(XPathNodeType.Element);
							XPathNavigator currentNode = null;
							while (elementIterator.MoveNext())
							{
								currentNode = elementIterator.Current;
								switch (currentNode.Name)
								{

									case "SL_Id":
										// ToInt16 throws for an ID above 32767, and ToDateTime
										// parses with the current culture. Either failure ends the
										// load with Unknown, keeping the rows already inserted.
										iSLID = System.Convert.ToInt16(currentNode.Value);
										break;
									case "SL_Date":
										dtSL = System.Convert.ToDateTime(currentNode.Value);
										break;
									default:
										break;
								}

								
							}


							// The date is written as yyyyMMdd, which SQL Server reads the same
							// under any language or culture, so day and month cannot swap.
							sqlStatement = "Insert into TransitServiceDates(ServiceLevelID, ServiceDate) Values (" +
								iSLID.ToString() + ",'" + dtSL.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + "') ";

							// Process the request (does SQL Server)
							if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Test", out mRetValDM) )
							{
								// A failed insert marks the result but does not stop the loop, so
								// later dates are still inserted.
								retVal = enumReturn.ProcessRequestFailed;
								blnRet = false;
							}				
						}
					}
                        
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}


		/// <summary>
		/// Rebuilds TransitRouteStopDirections from a feed file at a fixed path, inserting one row
		/// per routestopDirection element. It first runs LoadServiceDates, which opens and closes
		/// its own connection before this method connects.
		/// </summary>
		public bool LoadRoutesWithStops(out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			XPathDocument docNav = new XPathDocument(@"C:\Program Files\Norbevik Technologies\DataFeeds\routestopsdirections.xml");
            XPathNavigator nav = docNav.CreateNavigator();
            XPathExpression routestopsxpath = nav.Compile("/routestopsDirections/routestopDirection");
            XPathNodeIterator qIterator = nav.Select(routestopsxpath);
			// These values persist across feed elements, so an element that lacks a child inherits
			// that value from the previous element.
			int iRouteNum = 0;
			int iStopID = 0;
			int iStopOrder = 0;
			string sDirection = string.Empty;
			int iServiceLevel = 0;
			string sServiceLevelDescription = string.Empty;
			int iTimePoint = 0;
                
			// The bool result is discarded, but retVal keeps the code LoadServiceDates set. If
			// nothing below fails, a failed service date load reaches the caller as that code
			// while this method returns true.
			LoadServiceDates(out retVal);
	
			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string sqlStatement = "Truncate Table TransitRouteStopDirections";
					// The table is emptied before inserting, and this call's result is not
					// checked.
					base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Stops", out mRetValDM);
                    
                        
					while (qIterator.MoveNext())
					{
						if (qIterator.Current.HasChildren) 
                        {
							XPathNavigator navigator = qIterator.Current;
							XPathNodeIterator elementIterator = navigator.SelectChildren(XPathNodeType.Element);
							XPathNavigator currentNode = null;
							while (elementIterator.MoveNext())
							{
								currentNode = elementIterator.Current;
								switch (currentNode.Name)
								{

									case "RouteNum":
										iRouteNum = System.Convert.ToInt16(currentNode.Value);
										break;
									case "StopId":
										iStopID = System.Convert.ToInt32(currentNode.Value);
										if (iStopID == 107)
											Console.WriteLine("got here");
										break;
									case "Direction":
										sDirection = currentNode.Value;
										// The direction is reduced to its first word, lower-cased,
										// with the first letter upper-cased. Example: "NORTHBOUND
										// TO DEPOT" becomes "Northbound". Split always returns at
										// least one element, so an empty value or a leading space
										// leaves words[0] empty. inChars[0] then throws, and the
										// catch reports Unknown, which ends the load.
										string[] words = sDirection.Split(' '); // s is a string
										if (words.Length > 0)
										{
											sDirection = words[0];
											sDirection = sDirection.ToLower();
											char[] inChars = sDirection.ToCharArray();
											inChars[0] = char.ToUpper(inChars[0]);
											sDirection = new string(inChars);
										}
										else
											sDirection = "Unknown";
										break;
									case "SL_Id":
										iServiceLevel = System.Convert.ToInt32(currentNode.Value);
										break;
									case "Service_Level_Description":
									// Both spellings of this element name are accepted and handled
									// alike.
									case "Serive_Level_Description":
										sServiceLevelDescription = currentNode.Value;
										sServiceLevelDescription = sServiceLevelDescription.Replace(Environment.NewLine, "");
										break;
									case "TimePoint":
										// TimePoint and Order are parsed as Int16, so a value
										// above 32767 throws OverflowException and stops the load.
										iTimePoint = System.Convert.ToInt16(currentNode.Value);
										break;
									case "Order":
										iStopOrder = System.Convert.ToInt16(currentNode.Value);
										break;
									default:
										break;
								}

								
							}
							// Text values are escaped and numbers are inserted without quotes. The
							// StopOrder stored here is the column the direction-filtered
							// GetRoutesWithStops overloads sort by.
							sqlStatement = "Insert into TransitRouteStopDirections (RouteNumber, StopID, Direction,ServiceLevelID,ServiceLevelDescription,TimePoint,StopOrder) Values (" +
								iRouteNum.ToString() + "," + iStopID.ToString() + ",'" + EscapeSql(sDirection) + "'," + iServiceLevel.ToString() + 
								",'" + EscapeSql(sServiceLevelDescription) + "'," + iTimePoint.ToString() + "," + iStopOrder.ToString() + ")" ;

							// Process the request (does SQL Server)
							if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Test", out mRetValDM) )
							{
								retVal = enumReturn.ProcessRequestFailed;
								blnRet = false;
							}				
						}
					}
                        
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}


		/// <summary>
		/// Streams the stop feed and calls AddStop for each closing stop element, passing
		/// dataIntegrityCheckOnly through. dataCheckClean turns false once any stop reports
		/// IDNotFound. The method returns true whenever it completes, with retVal NoError, and
		/// exceptions are rethrown to the caller. AddStop's own bool result is not used.
		/// </summary>
		public bool LoadAllStopsFromXML(string xmlFile, bool dataIntegrityCheckOnly, out bool dataCheckClean, out enumReturn retVal)
		{
		
			bool blnRet = true;
			retVal = enumReturn.NoError;

			dataCheckClean = true;

			try
			{
				XmlDocument xmlOverallDoc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				xmlOverallDoc.XmlResolver = null;
				XmlTextReader reader = null;

				string name = string.Empty;
				string desc = string.Empty;
				double lat = 0.0;
				double lon = 0.0;
                
				enumReturn stopRetVal;
                
				int id = 0;
				try 
				{

					xmlOverallDoc.Load(xmlFile);

					// The document is re-read from its InnerXml string with a forward-only reader,
					// and the finally block below closes that reader.
					reader = new XmlTextReader(new StringReader(xmlOverallDoc.InnerXml));
					reader.XmlResolver = null;
					reader.MoveToContent();

					// Holds the name of the last start element seen. Text is assigned to whichever
					// field that element names, and the name is not cleared at end elements.
					string elementName = string.Empty;
					while(reader.Read())
					{
						XmlNodeType xType = reader.NodeType;
						switch (xType)
						{
							case XmlNodeType.Element:
								if (reader.Name == "stop")
								{
									// Each new stop clears the fields, so values from the previous
									// stop do not carry into one that lacks an element.
									elementName = "stop";
									name = string.Empty;
									desc = string.Empty;
									lat = 0.0;
									lon = 0.0;
									id = 0;
								}
								if (reader.Name == "name")
								{
									elementName = "name";
								}
								if (reader.Name == "id")
								{
									elementName = "id";
								}
								if (reader.Name == "latitude")
								{
									elementName = "latitude";
								}
								if (reader.Name == "longitude")
								{
									elementName = "longitude";
								}
								if (reader.Name == "description")
								{
									elementName = "description";
								}
								break;
							case XmlNodeType.Text:
								switch(elementName)
								{
									case "name":
										name = reader.Value;
										break;
									case "id":
										// A non-numeric id throws FormatException here, and the
										// rethrow passes it on to the caller.
										id = System.Convert.ToInt32(reader.Value); 
										break;
									case "latitude":
										// Coordinates are parsed with the current culture's number
										// format.
										lat = System.Convert.ToDouble(reader.Value);
										break;
									case "longitude":
										lon = System.Convert.ToDouble(reader.Value);
										break;
									case "description":
										desc = reader.Value;
										break;
									default:
										break;
								}

								break;
							case XmlNodeType.EndElement:
								if (reader.Name == "stop")
								{
									// AddStop connects and disconnects on its own for every stop,
									// so each stop is a separate round trip.
									AddStop(name, desc, id, lat, lon, dataIntegrityCheckOnly, out stopRetVal);
                                         
									// If we are only checking the data, we can set the flag now
									if (dataCheckClean && stopRetVal == enumReturn.IDNotFound)
										dataCheckClean = false; 
								}
								break;
							default:
								break;
						}
					}
				} 
				catch(Exception ex)
				{
					throw ex;
				}
				finally	
				{
					if (reader != null)
						reader.Close();
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return blnRet;
		}

		/// <summary>
		/// Reads the departures feed into TransitDepartures, writing one row for each three timed
		/// departures of a route at a stop.
		/// </summary>
		public bool LoadDepartureInformation (string xmlFile, out enumReturn retVal)
		{
			// The feed is loaded and the xpath selected before the try, so a missing or malformed
			// file throws to the caller. TransitDepartures is emptied below before any rows are
			// written.
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			XPathDocument docNav = new XPathDocument(xmlFile);
            XPathNavigator nav = docNav.CreateNavigator();
            XPathExpression departuresxpath = nav.Compile("/departures/stop");
            XPathNodeIterator qIterator = nav.Select(departuresxpath);
			int depRouteNum = 0;
			int depStopID = 0;
			string depDirection = string.Empty;
			string depEDT1 = string.Empty;
			string depEDT2 = string.Empty;
			string depEDT3 = string.Empty;
			string depSDT1 = string.Empty;
			string depSDT2 = string.Empty;
			string depSDT3 = string.Empty;
			// Set when an edt or sdt has been read in the current departure. innerNodeKey advances
			// only once both are set, so a departure missing either value does not take a slot.
			bool checkForEDT = false;
			bool checkForSDT = false;
			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					string sqlStatement = "Truncate Table TransitDepartures";
					// The table is emptied first, and this call's result is not checked.
					base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Departures", out mRetValDM);
                    
					// Set when the third sdt of a route at a stop is read. It stays set until an
					// insert succeeds.
					bool insertStatement = false;                        
					while (qIterator.MoveNext())
					{
						if (qIterator.Current.HasChildren) 
                        {
							XPathNavigator navigator = qIterator.Current;
							// The stop's children are read ordered by route number (the stop id,
							// having none, comes first; ties keep the feed's order), so the
							// departures of each route come together.
							XPathExpression childrenByRoute = navigator.Compile("*");
							childrenByRoute.AddSort("route/id", XmlSortOrder.Ascending, XmlCaseOrder.None, "", XmlDataType.Number);
							XPathNodeIterator elementIterator = navigator.Select(childrenByRoute);
							XPathNavigator currentNode = null;
							// Counts the departures in this stop for which both an edt and an sdt
							// have been read. It starts at 0 for each stop and for each route, so
							// the first three complete departures of a route fill slots 1, 2 and 3.
							int innerNodeKey = 0;
							while (elementIterator.MoveNext())
							{
								currentNode = elementIterator.Current;
								switch (currentNode.Name)
								{
									case "id":
										depStopID = System.Convert.ToInt32(currentNode.Value);
										break;
									case "departure":
										// Cleared for each departure, so an edt from one departure
										// cannot pair with an sdt from another.
										checkForEDT = false;
										checkForSDT = false;
										XPathNavigator navigatorInner = elementIterator.Current;
										XPathNodeIterator innerIterator = navigatorInner.SelectChildren(XPathNodeType.Element);
										while (innerIterator.MoveNext())
										{
											XPathNavigator currentInnerNode = innerIterator.Current;
											switch (currentInnerNode.Name)
											{
												case "edt":
													checkForEDT = true;
													switch (innerNodeKey)
													{
														case 0:
															depEDT1 = currentInnerNode.Value;
															break;
														case 1:
															depEDT2 = currentInnerNode.Value;
															break;
														case 2:
															depEDT3 = currentInnerNode.Value;
															break;
														default:
															break;
													}
													break;
												case "sdt":
													checkForSDT = true;
													switch (innerNodeKey)
													{
														case 0:
															depSDT1 = currentInnerNode.Value;
															break;
														case 1:
															depSDT2 = currentInnerNode.Value;
															break;
														case 2:
															depSDT3 = currentInnerNode.Value;
															// The row is written right after this element is
															// handled. If the third departure lists its edt
															// after its sdt, depEDT3 still holds its earlier
															// value when the row is written. dir also uses the
															// latest value read.
															insertStatement = true;
															break;
														default:
															break;
													}
													break;
												case "dir":
													depDirection = currentInnerNode.Value;
													break;
												case "route":
													// MoveToChild moves the navigator itself onto the
													// route's id element. MoveToParent brings it back to
													// the route element before the inner iterator
													// carries on. If route has no id child, the route
													// number from the previous departure is kept. A new
													// route starts its own row, so slots already filled
													// for the previous route are not mixed into it.
													bool temp = currentInnerNode.MoveToChild("id", "");
													if (temp)
													{
														if (depRouteNum != System.Convert.ToInt16(currentInnerNode.Value))
														{
															// Example: route 7 followed by route 9 resets the
															// count, so route 9's first departure fills slot 1
															// again. Slots that route 7 partly filled are
															// overwritten before route 9's row is written.
															innerNodeKey = 0;
														}
														depRouteNum = System.Convert.ToInt16(currentInnerNode.Value);
														temp = currentInnerNode.MoveToParent();
													}
													break;
												default:
													break;
											}
											// Reset count after time1,time2,time3 all end up in string
											if (checkForEDT)
											{
												if (checkForSDT)
												{
													// Example: departure one fills slot 1 and moves the
													// count to 1, departure two moves it to 2, and
													// departure three's sdt triggers the insert.
													innerNodeKey = innerNodeKey + 1;
													checkForEDT = false;
													checkForSDT = false;
												}
											}
											// A row is written only once the third sdt of a route
											// at a stop has been read. A route with fewer than three
											// timed departures there never writes a row in this loop.
											if (insertStatement)
											{
												// TabLock takes a table-level lock for each insert.
												// Every text value is escaped, and the stop and
												// route numbers go in unquoted.
												sqlStatement = "Insert into TransitDepartures With (TabLock) (StopID,RouteNumber,Direction,EstimatedTime1,EstimatedTime2,EstimatedTime3,ScheduledTime1,ScheduledTime2,ScheduledTime3) Values (" +
													depStopID.ToString() + "," + depRouteNum.ToString() + ",'" + EscapeSql(depDirection) + "','" + EscapeSql(depEDT1) + "','" + EscapeSql(depEDT2) + "','" + EscapeSql(depEDT3) +
													"','" + EscapeSql(depSDT1) + "','" + EscapeSql(depSDT2) + "','" + EscapeSql(depSDT3) + "')";

																						
												if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Departures", out mRetValDM) )
												{
													retVal = enumReturn.ProcessRequestFailed;
													blnRet = false;
												}
												else
												{
													insertStatement = false;
													// Resetting the count after a successful insert lets
													// departures four to six of the same route form a
													// second row.
													innerNodeKey = 0;
												}
											}
										}
										break;
									default:
										break;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}

			// Return
			return blnRet;
		}

		/// <summary>
		/// Adds routes from the feed that are not yet in TransitRoutes, and also records each new
		/// route number in TransitDataDiff. Existing routes are left unchanged. A false result with
		/// retVal NoError means at least one new route was inserted.
		/// </summary>
		public bool LoadRoutes(string xmlFile, out enumReturn retVal)
		{
	
			retVal = enumReturn.NoError;
			mRetValDM = DataMain.dmEnumReturn.NoError;

	
			// .Net sorted list
			SortedList inbSL = new SortedList();
			SortedList outbSL = new SortedList(new CaseInsensitiveComparer());

			XPathDocument docNav = new XPathDocument(xmlFile);
            XPathNavigator nav = docNav.CreateNavigator();
            XPathExpression routesxpath = nav.Compile("/routes/route");
            XPathNodeIterator qIterator = nav.Select(routesxpath);
			int rRouteNum = 0;
			string rShortName = string.Empty;
			// Names persist across route elements, so a route element lacking a name uses the
			// previous route's name.
			string rLongName = string.Empty;
	
			bool blnRet = true;

			try
			{
				// Connect to the database
				if (!base.Connect (out mRetValDM))
				{
					blnRet = false;
					retVal = enumReturn.ConnectFailed;

				}
				else
				{
					
					while (qIterator.MoveNext())
					{
						if (qIterator.Current.HasChildren) 
                        {
							XPathNavigator navigator = qIterator.Current;
							XPathNodeIterator elementIterator = navigator.SelectChildren(XPathNodeType.Element);
							XPathNavigator currentNode = null;
							while (elementIterator.MoveNext())
							{
								currentNode = elementIterator.Current;
								switch (currentNode.Name)
								{
										
									case "route_number":
										// ToInt16 throws for numbers above 32767, and the catch
										// reports Unknown.
										rRouteNum = System.Convert.ToInt16(currentNode.Value);
										break;
									case "short_name":
										rShortName = currentNode.Value;
										break;
									case "long_name":
										rLongName = currentNode.Value;
										break;
									default:
										break;
								}

								
							}

							// Only numbers from 1 to 9998 are processed. Example: a route element
							// without route_number keeps 0 from the reset below, so it is skipped.
							if (rRouteNum > 0 && rRouteNum < 9999)
							{
								string sqlStatement = "Select 1 from TransitRoutes Where RouteNumber = " + rRouteNum.ToString();

								// Process the request (does SQL Server)
								if (!base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsDataSet, "Routes", out mRetValDM) )
								{
									retVal = enumReturn.ProcessRequestFailed;
									blnRet = false;
								}
								else
								if (base.DataSetOut.Tables.Count > 0  &&
									base.DataSetOut.Tables[0].Rows.Count == 0)
								{
									sqlStatement = "Insert into TransitDataDiff(RouteNumber) Values (" +
										rRouteNum.ToString() + ")";
									// The results of these two inserts are not checked, so a
									// failure here leaves retVal NoError.
									base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Routes", out mRetValDM);
									// No route exists, must insert it
									sqlStatement = "Insert into TransitRoutes(RouteNumber, ShortName, LongName) Values(" + rRouteNum.ToString() +
										",'" + EscapeSql(rShortName) + "','" + EscapeSql(rLongName) + "')";
									base.ProcessSQLRequest(sqlStatement, DataMain.DataReturn.AsNonQuery, "Routes", out mRetValDM);

									// Reports that a new route was found, which callers see as
									// false with NoError unless a later step changes retVal.
									blnRet = false;
								}
								// Resetting after each in-range route means the next element must
								// supply its own route_number to be processed.
								rRouteNum = 0;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{
				// Disconnect from database
				if (!base.Disconnect(out mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					blnRet = false;
				}
			}
			return blnRet;
		}
	}	// End Class
}
