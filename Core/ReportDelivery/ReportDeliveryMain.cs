/*
 * Reads and writes report delivery schedules and related lookup data through the data layer
 * inherited from DataMain. Each data method opens a connection with Connect and fills a SortedList
 * of named parameters. It then runs a stored procedure with ProcessRequest, or SQL text with
 * ProcessSQLRequest, and reads NonQueryOut or DataSetOut before calling Disconnect. Each data
 * method reports its outcome as a bool return plus an enumReturn out value, and logs connection
 * failures and caught exceptions through the Log created in the constructor. ReportScheduleYN is
 * the one method that touches no database and only searches a list already loaded by
 * GetScheduledReports or GetScheduledReportsForUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Norbevik.Core.DataManager;

namespace Norbevik.Core.ReportDelivery
{
	/// <summary>
	/// NorteBex Service General Access Class.
	/// </summary>
    public class ReportDeliveryMain : DataMain
    {
        /// <summary>
        /// Created in the constructor and shared by every data method for logging; Dispose disposes
        /// it and sets it to null. The methods overwrite its Source before logging a connection
        /// failure, so Source keeps whatever value the last such call set.
        /// </summary>
        private Log _log;
        /// <summary>
        /// Set from the constructor argument and copied onto the log; the shown methods do not read
        /// it again.
        /// </summary>
        private int _sessionID;

        #region Enumerations...

        /// <summary>
        /// The second outcome channel next to each method's bool result. Every method starts with
        /// NoError and changes it only on connection failure, on a stored procedure RETURN_VALUE it
        /// recognises, or on an exception, so a false result can still come with NoError.
        /// </summary>
        public enum enumReturn
        {
            NoError,
            NoItems,
            InsertFailed,
            UpdateFailed,
            DeleteFailed,
            DBConnectionFailed,
            UserNotFound,
            DuplicateScheduleFound,
            Unknown

        }

        #endregion Enumerations...


        #region Public Methods...
        /// <summary>
        /// Constructor for the NorteBex class
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="retVal"></param>
        public ReportDeliveryMain(int sessionID, out enumReturn retVal)
		{
            // The caller always gets a value, even if the try block throws before its last line.
            retVal = enumReturn.NoError;

            // Log's own constructor status lands here but is never examined, so a Log that reports
            // a failure without throwing still leaves retVal at NoError.
            Log.enumReturn enumRet = new Log.enumReturn();

            try
            {
                _sessionID = sessionID;
                _log = new Log(out enumRet);
                _log.SessionID = sessionID;
                _log.Source = "weltaTro";
                _log.ServiceType = "Core";
                retVal = enumReturn.NoError;
            }       
            catch (Exception ex)
            {
                _log.LogDebug(ex, out enumRet);
                // Any exception during setup reaches the caller only as Unknown; the object is
                // still returned and the caller has to check retVal.
                retVal = enumReturn.Unknown;
            }
		}

        /// <summary>
        /// Disposes the log once and nulls the field, so a second Dispose call skips the log
        /// entirely. Any exception from Log.Dispose is swallowed, and GC.SuppressFinalize runs from
        /// the finally block on every path.
        /// </summary>
        public override void Dispose()
        {
            ///	<summary>
            ///	Release this object's resources.
            ///	</summary>
            ///	<Remarks>
            ///	Cleans up any resources being used.
            ///	</Remarks>
            try
            {
                if (_log != null)
                {
                    _log.Dispose();
                    _log = null;
                }
            }
            catch
            {
            }
            finally
            {
                //Be sure to perform cleanup functions in any case
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Inserts one schedule by sending all eleven item fields to ReportDeliveryScheduleAddItem
        /// as a non-query. It returns true only when the call succeeds and reports at least one
        /// affected row. On failure, the procedure's RETURN_VALUE is mapped to an enumReturn; for
        /// example -112 gives DuplicateScheduleFound and a false result.
        /// </summary>
        public bool AddReportScheduledItem(ReportDeliveryItem scheduledItem, out enumReturn ret)
        {
            // Status from the log calls is collected here and not examined.
            Log.enumReturn pLog = new Log.enumReturn();
            ret = enumReturn.NoError;
            dmEnumReturn dmRet = new dmEnumReturn();
            // Passed by ref into ProcessRequest and read afterwards for a RETURN_VALUE entry. The
            // case-insensitive comparer lets that lookup match the key whatever its casing in the
            // list.
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            // Input parameters keyed by name. SortedList.Add throws ArgumentException on a
            // repeated key, so each key may be added only once per call.
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                // On connection failure the method returns before any parameter is built. Because
                // the return sits inside the try, the finally block still calls Disconnect, and if
                // that call also fails, ret is overwritten with Unknown.
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    // Source is set just before logging so the event carries a method label.
                    _log.Source = "ReportDelivery.AddReportScheduledItem";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                
                // These keys are the parameter names handed to ReportDeliveryScheduleAddItem with
                // the item's values. The values are added as they stand, with no null or range
                // checks here.
                lstSPParms.Add("userName", scheduledItem.UserName);
                lstSPParms.Add("monthlyYN", scheduledItem.MonthlyYN);
                lstSPParms.Add("weeklyYN", scheduledItem.WeeklyYN);
                lstSPParms.Add("daysOfWeek", scheduledItem.DaysOfWeek);
                lstSPParms.Add("scheduleID", scheduledItem.ReportDeliveryScheduleID);
                lstSPParms.Add("activeYN", scheduledItem.ActiveYN);
                lstSPParms.Add("emailAddress", scheduledItem.EmailAddress);
                lstSPParms.Add("reportID", scheduledItem.ReportID);
                lstSPParms.Add("miscParameters1", scheduledItem.MiscParameters1);
                lstSPParms.Add("miscParameters2", scheduledItem.MiscParameters2);
                lstSPParms.Add("miscParameters3", scheduledItem.MiscParameters3);
                                
                // AsNonQuery makes the outcome readable from NonQueryOut rather than DataSetOut.
                if (!ProcessRequest("ReportDeliveryScheduleAddItem",lstSPParms,DataReturn.AsNonQuery,
                    "Report",ref ralmefenStoreProcedureParameterList,out dmRet))
                {
                    // If no RETURN_VALUE came back, ret stays NoError while the result is false.
                    if (ralmefenStoreProcedureParameterList.Contains("RETURN_VALUE"))
                    {
                        // The code is compared as text, so a returned integer -112 matches the
                        // "-112" case through ToString.
                        switch (ralmefenStoreProcedureParameterList["RETURN_VALUE"].ToString())
                        {
                            case "-101":
                                ret = enumReturn.UserNotFound;
                                break;

                            case "-110":
                                ret = enumReturn.InsertFailed;
                                break;

                            case "-104":
                                ret = enumReturn.UpdateFailed;
                                break;
                            case "-112":
                                ret = enumReturn.DuplicateScheduleFound;
                                break;
                            default:
                                // Any code not listed, including 0, maps to Unknown.
                                ret = enumReturn.Unknown;
                                break;
                        }

                    }
                    // The finally block disconnects again, and only that second Disconnect's
                    // result can change ret and val.
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    int rowsAffected;

                    // Rows reported by the non-query; the count decides success even when
                    // ProcessRequest returned true.
                    rowsAffected = this.NonQueryOut;

                    // Zero affected rows gives false with ret still NoError, so callers cannot
                    // tell this case from a failure without a RETURN_VALUE.
                    if (rowsAffected > 0)
                    {
                        Disconnect(out dmRet);
                        val = true;
                    }
                    else
                    {
                        Disconnect(out dmRet);
                        val = false;
                    }
                }
	        }
			catch (Exception ex)
			{
                // Any exception, including a null scheduledItem dereference, is logged and
                // reported as Unknown.
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
			}
            finally
            {
                // Runs on every path, including the early return after a failed Connect.
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Sends each item in the list to ReportDeliveryScheduleAddItem, the same procedure
        /// AddReportScheduledItem uses, with eight fields and no misc parameters. val is
        /// overwritten per item, so the result reflects the last item processed. ret is set only on
        /// a failed item and is not reset by later successes: with items A failing on -110 and B
        /// succeeding, the result is true with ret InsertFailed. An empty list returns false with
        /// NoError.
        /// </summary>
        public bool UpdateScheduledItemByUser(ArrayList scheduledItems, out enumReturn ret)
        {
            Log.enumReturn pLog = new Log.enumReturn();
            ret = enumReturn.NoError;
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "ReportDelivery.AddReportScheduledItem";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                ReportDeliveryItem currentScheduledItem = null;

                // Each element must be a ReportDeliveryItem; any other type throws
                // InvalidCastException at the cast, which the catch turns into Unknown.
                for (int i = 0; i < scheduledItems.Count; i++)
                {
                    currentScheduledItem = (ReportDeliveryItem)scheduledItems[i];

                    lstSPParms.Add("userName", currentScheduledItem.UserName);
                    lstSPParms.Add("monthlyYN", currentScheduledItem.MonthlyYN);
                    lstSPParms.Add("weeklyYN", currentScheduledItem.WeeklyYN);
                    lstSPParms.Add("daysOfWeek", currentScheduledItem.DaysOfWeek);
                    lstSPParms.Add("scheduleID", currentScheduledItem.ReportDeliveryScheduleID);
                    lstSPParms.Add("activeYN", currentScheduledItem.ActiveYN);
                    lstSPParms.Add("emailAddress", currentScheduledItem.EmailAddress);
                    lstSPParms.Add("reportID", currentScheduledItem.ReportID);

                    // This switch has no -112 case, so a duplicate code from the procedure maps to
                    // Unknown here.
                    if (!ProcessRequest("ReportDeliveryScheduleAddItem", lstSPParms, DataReturn.AsNonQuery,
                        "Report", ref ralmefenStoreProcedureParameterList, out dmRet))
                    {
                        if (ralmefenStoreProcedureParameterList.Contains("RETURN_VALUE"))
                        {
                            switch (ralmefenStoreProcedureParameterList["RETURN_VALUE"].ToString())
                            {
                                case "-101":
                                    ret = enumReturn.UserNotFound;
                                    break;

                                case "-110":
                                    ret = enumReturn.InsertFailed;
                                    break;

                                case "-104":
                                    ret = enumReturn.UpdateFailed;
                                    break;

                                default:
                                    ret = enumReturn.Unknown;
                                    break;
                            }

                        }
                        Disconnect(out dmRet);
                        val = false;
                    }
                    else
                    {
                        int rowsAffected;

                        rowsAffected = this.NonQueryOut;

                        if (rowsAffected > 0)
                        {
                            Disconnect(out dmRet);
                            val = true;
                        }
                        else
                        {
                            Disconnect(out dmRet);
                            val = false;
                        }
                    }

                    // Required before the next item: without it the next Add of "userName" would
                    // throw for a duplicate key.
                    lstSPParms.Clear();

                    // Clears any RETURN_VALUE from this item so the next item's failure check does
                    // not see it.
                    ralmefenStoreProcedureParameterList.Clear();
                }
                

                
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Sends each item's schedule ID and user name to ReportDeliveryScheduleDisableItem. The
        /// result and ret follow the same per-item overwrite as UpdateScheduledItemByUser: val
        /// tracks the last item, and ret keeps the most recent mapped failure. An empty list
        /// returns false with NoError.
        /// </summary>
        public bool DisableScheduledItemByUser(ArrayList scheduledItems, out enumReturn ret)
        {
            Log.enumReturn pLog = new Log.enumReturn();
            ret = enumReturn.NoError;
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "ReportDelivery.AddReportScheduledItem";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                ReportDeliveryItem currentScheduledItem = null;

                for (int i = 0; i < scheduledItems.Count; i++)
                {
                    currentScheduledItem = (ReportDeliveryItem)scheduledItems[i];
                    lstSPParms.Add("scheduleID", currentScheduledItem.ReportDeliveryScheduleID);
                    // The user name travels under the key userID.
                    lstSPParms.Add("userID", currentScheduledItem.UserName);

                    if (!ProcessRequest("ReportDeliveryScheduleDisableItem", lstSPParms, DataReturn.AsNonQuery,
                        "Report", ref ralmefenStoreProcedureParameterList, out dmRet))
                    {
                        if (ralmefenStoreProcedureParameterList.Contains("RETURN_VALUE"))
                        {
                            switch (ralmefenStoreProcedureParameterList["RETURN_VALUE"].ToString())
                            {
                                // Both -110 and -111 map to UpdateFailed. Any other reported code
                                // maps to Unknown.
                                case "-110":
                                    ret = enumReturn.UpdateFailed;
                                    break;

                                case "-111":
                                    ret = enumReturn.UpdateFailed;
                                    break;
                                default:
                                    ret = enumReturn.Unknown;
                                    break;
                            }

                        }
                        Disconnect(out dmRet);
                        val = false;
                    }
                    else
                    {
                        int rowsAffected;

                        rowsAffected = this.NonQueryOut;

                        if (rowsAffected > 0)
                        {
                            Disconnect(out dmRet);
                            val = true;
                        }
                        else
                        {
                            Disconnect(out dmRet);
                            val = false;
                        }
                    }

                    // Empties the parameter list so the next iteration's two Add calls do not
                    // throw on duplicate keys.
                    lstSPParms.Clear();

                    ralmefenStoreProcedureParameterList.Clear();
                }
                
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Like DisableScheduledItemByUser, but it calls ReportDeliveryScheduleDeleteItem. Both
        /// recognised failure codes, -110 and -111, map to UpdateFailed, and any other code maps to
        /// Unknown. As in the other loops, the result reflects the last item and an empty list
        /// returns false.
        /// </summary>
        public bool DeleteScheduledItemByUser(ArrayList scheduledItems, out enumReturn ret)
        {
            Log.enumReturn pLog = new Log.enumReturn();
            ret = enumReturn.NoError;
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "ReportDelivery.AddReportScheduledItem";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                ReportDeliveryItem currentScheduledItem = null;

                for (int i = 0; i < scheduledItems.Count; i++)
                {
                    currentScheduledItem = (ReportDeliveryItem)scheduledItems[i];
                    lstSPParms.Add("scheduleID", currentScheduledItem.ReportDeliveryScheduleID);
                    lstSPParms.Add("userID", currentScheduledItem.UserName);

                    if (!ProcessRequest("ReportDeliveryScheduleDeleteItem", lstSPParms, DataReturn.AsNonQuery,
                        "Report", ref ralmefenStoreProcedureParameterList, out dmRet))
                    {
                        if (ralmefenStoreProcedureParameterList.Contains("RETURN_VALUE"))
                        {
                            switch (ralmefenStoreProcedureParameterList["RETURN_VALUE"].ToString())
                            {
                                case "-110":
                                    ret = enumReturn.UpdateFailed;
                                    break;

                                case "-111":
                                    ret = enumReturn.UpdateFailed;
                                    break;
                                default:
                                    ret = enumReturn.Unknown;
                                    break;
                            }

                        }
                        Disconnect(out dmRet);
                        val = false;
                    }
                    else
                    {
                        int rowsAffected;

                        rowsAffected = this.NonQueryOut;

                        if (rowsAffected > 0)
                        {
                            Disconnect(out dmRet);
                            val = true;
                        }
                        else
                        {
                            Disconnect(out dmRet);
                            val = false;
                        }
                    }

                    // Must run each iteration; the next Add with the same keys would otherwise
                    // throw.
                    lstSPParms.Clear();

                    ralmefenStoreProcedureParameterList.Clear();
                }

            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Calls the same ReportDeliveryScheduleDeleteItem procedure as DeleteScheduledItemByUser
        /// but sends only scheduleID, with no user key. The result is true when at least one row is
        /// reported affected.
        /// </summary>
        public bool DeleteScheduledItemByID(int scheduleID, out enumReturn ret)
        {
            Log.enumReturn pLog = new Log.enumReturn();
            ret = enumReturn.NoError;
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "ReportDelivery.AddReportScheduledItem";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }
                // Only the ID is sent; no check is made that it is positive or exists before the
                // call.
                lstSPParms.Add("scheduleID", scheduleID);
                if (!ProcessRequest("ReportDeliveryScheduleDeleteItem", lstSPParms, DataReturn.AsNonQuery,
                    "Report", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    if (ralmefenStoreProcedureParameterList.Contains("RETURN_VALUE"))
                    {
                        switch (ralmefenStoreProcedureParameterList["RETURN_VALUE"].ToString())
                        {
                            case "-110":
                                ret = enumReturn.UpdateFailed;
                                break;

                            case "-111":
                                ret = enumReturn.UpdateFailed;
                                break;
                            default:
                                ret = enumReturn.Unknown;
                                break;
                        }

                    }
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    int rowsAffected;

                    rowsAffected = this.NonQueryOut;

                    if (rowsAffected > 0)
                    {
                        Disconnect(out dmRet);
                        val = true;
                    }
                    else
                    {
                        Disconnect(out dmRet);
                        val = false;
                    }
                }
                
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// This method will return the reports available to be scheduled for a certain service type
        /// I.E. Return All Reports Available For the ETC Services
        /// </summary>
        /// param name="serviceType"
        /// param name="reportName"
        /// param name="dsReports"
        /// param name="ret"
        /// <returns></returns>
        public bool GetReportsForServiceType(string serviceType, string reportName,out DataSet dsReports, out enumReturn ret)
        {
            // Callers get a non-null, empty DataSet on every failure path before the query runs.
            dsReports = new DataSet();
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetReportsForServiceType";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }


                lstSPParms.Add("serviceType", serviceType);
                lstSPParms.Add("reportName", reportName);



                // No RETURN_VALUE mapping is done here, so a failed call gives false with ret
                // still NoError.
                if (!ProcessRequest("ReportGetItemByServiceType", lstSPParms, DataReturn.AsDataSet,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    // DataSetOut is read before Disconnect so the result is captured from this
                    // request.
                    dsReports = this.DataSetOut;
                    Disconnect(out dmRet);
                    val = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Calls ReportDeliveryScheduleGetItem with no parameters, unlike the user overloads that
        /// send userName to the same procedure. It builds one ReportDeliveryItem per row of the
        /// first table. A query returning zero rows still gives true with an empty list.
        /// </summary>
        public bool GetScheduledReports(out ArrayList listOfScheduledReports, out enumReturn ret)
        {
            // The list is created up front, so callers can iterate it even when the method fails.
            listOfScheduledReports = new ArrayList();
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetScheduledReports";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                if (!ProcessRequest("ReportDeliveryScheduleGetItem", lstSPParms, DataReturn.AsDataSet,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    DataSet dsScheduledReports = this.DataSetOut;
                    // Tables[0] is indexed directly; a DataSet with no tables throws here, and the
                    // catch reports Unknown.
                    if (dsScheduledReports.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in dsScheduledReports.Tables[0].Rows)
                        {
                            // DBNull in the boolean columns throws, and the catch below turns that
                            // into Unknown with a partly filled list.
                            listOfScheduledReports.Add(new ReportDeliveryItem(Convert.ToInt32(row["ReportDeliveryScheduleID"]),
                                row["UserName"].ToString(), Convert.ToInt32(row["ReportID"]),
                                row["EmailAddress"].ToString(),Convert.ToBoolean(row["MonthlyYN"]),
                                Convert.ToBoolean(row["WeeklyYN"]),row["DaysOfWeek"].ToString(),
                                Convert.ToBoolean(row["ActiveYN"]),row["Name"].ToString(),
                                row["ServiceType"].ToString(),row["Description"].ToString(),
                                row["SelectedServiceTypes"].ToString(), row["MiscParameters1"].ToString(),
                                row["MiscParameters2"].ToString(),row["MiscParameters3"].ToString()));
                        }
                    }
                    Disconnect(out dmRet);
                    val = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Same row-to-item conversion as GetScheduledReports, but it sends userName to
        /// ReportDeliveryScheduleGetItem. An empty result gives true with an empty list.
        /// </summary>
        public bool GetScheduledReportsForUser(string userName, out ArrayList listOfScheduledReports, out enumReturn ret)
        {
            listOfScheduledReports = new ArrayList();
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetScheduledReportsForUser";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                lstSPParms.Add("userName", userName);
                if (!ProcessRequest("ReportDeliveryScheduleGetItem", lstSPParms, DataReturn.AsDataSet,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    DataSet dsScheduledReports = this.DataSetOut;
                    if (dsScheduledReports.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in dsScheduledReports.Tables[0].Rows)
                        {
                            // Text columns go through ToString, so a DBNull there becomes an empty
                            // string rather than an error. The ID and boolean columns go through
                            // Convert, which throws on DBNull.
                            listOfScheduledReports.Add(new ReportDeliveryItem(Convert.ToInt32(row["ReportDeliveryScheduleID"]),
                                row["UserName"].ToString(), Convert.ToInt32(row["ReportID"]),
                                row["EmailAddress"].ToString(), Convert.ToBoolean(row["MonthlyYN"]),
                                Convert.ToBoolean(row["WeeklyYN"]), row["DaysOfWeek"].ToString(),
                                Convert.ToBoolean(row["ActiveYN"]), row["Name"].ToString(),
                                row["ServiceType"].ToString(), row["Description"].ToString(),
                                row["SelectedServiceTypes"].ToString(),row["MiscParameters1"].ToString(),
                                row["MiscParameters2"].ToString(),row["MiscParameters3"].ToString()));
                        }
                    }
                    Disconnect(out dmRet);
                    val = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// This overload returns the raw data set rather than building items, so it does no ID
        /// conversion and no column checks.
        /// </summary>
        public bool GetScheduledReportsForUser(string userName, out DataSet dsScheduledReports, out enumReturn ret)
        {
            // A non-null empty DataSet is returned on any failure before the query runs.
            dsScheduledReports = new DataSet();
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetScheduledReportsForUser";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }
                lstSPParms.Add("userName", userName);
                // Same procedure and parameter as the list overload, so both overloads see the
                // same rows.
                if (!ProcessRequest("ReportDeliveryScheduleGetItem", lstSPParms, DataReturn.AsDataSet,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    dsScheduledReports = this.DataSetOut;
                    Disconnect(out dmRet);
                    val = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Sends both userName and reportID to ReportDeliveryScheduleGetItem and returns the raw
        /// DataSet. A failed call gives false with ret NoError, since no RETURN_VALUE is mapped.
        /// </summary>
        public bool GetScheduledReportsForUserAndReport(string userName,int reportID, out DataSet dsScheduledReports, out enumReturn ret)
        {
            dsScheduledReports = new DataSet();
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetScheduledReportsForUser";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                lstSPParms.Add("userName", userName);
                // reportID is added as an int; no check is made that it is positive.
                lstSPParms.Add("reportID", reportID);
                if (!ProcessRequest("ReportDeliveryScheduleGetItem", lstSPParms, DataReturn.AsDataSet,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    dsScheduledReports = this.DataSetOut;
                    Disconnect(out dmRet);
                    val = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    ret = enumReturn.Unknown;
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// determine wether the given report is already scheduled by anyone
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="serviceType"></param>
        /// <param name="listOfScheduledReports"></param>
        /// <returns></returns>
        public bool ReportScheduleYN(string reportName, string serviceType, ArrayList listOfScheduledReports)
        {
            // Stays false unless a match is found; it is also false for an empty list.
            bool val = false;

            try
            {
                // First pass: an item matches when its ServiceType and ReportName both equal the
                // arguments, compared after ToUpper with the current culture. A null list, a null
                // property, or a non-ReportDeliveryItem element throws, and the catch turns that
                // into false.
                foreach (ReportDeliveryItem row in listOfScheduledReports)
                {
                    if (((row.ServiceType.ToUpper() == serviceType.ToUpper()) && 
                        (row.ReportName.ToUpper() == reportName.ToUpper())))
                    {
                        val = true;
                        break;
                    }
                }

                // Second pass, reached only if the first found nothing. It compares reportName
                // against ReportDescription instead. For example, an item with ServiceType "etc"
                // and description "Monthly Usage" matches the call ("MONTHLY USAGE", "ETC") here,
                // even though its ReportName differs.
                if (!val)
                {
                    foreach (ReportDeliveryItem row in listOfScheduledReports)
                    {
                        if (((row.ServiceType.ToUpper() == serviceType.ToUpper()) &&
                            (row.ReportDescription.ToUpper() == reportName.ToUpper())))
                        {
                            val = true;
                            break;
                        }
                    }
                }
                

            }
            catch (Exception)
            {
                val = false;
            }
            return val;
        }

        /// <summary>
        /// Looks up the description text of one portal and one service type by their numeric IDs,
        /// passed in as strings, with a single SQL query. The result is true only when the query
        /// succeeds and returns a table. The connection is closed at the end on every path that
        /// gets past Connect.
        /// </summary>
        public bool GetApplicationDetails(string portalID, string serviceTypeID, 
            out string portalDesc, out string serviceType, out enumReturn ret)
        {
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            portalDesc = string.Empty;
            serviceType = string.Empty;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetApplicationDetails";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                int portalNumber;
                int serviceTypeNumber;
                // Both IDs must parse as Int32; if either does not, for example "7a" or an empty
                // string, the method disconnects and returns false with ret still NoError.
                if (!int.TryParse(portalID, out portalNumber) || !int.TryParse(serviceTypeID, out serviceTypeNumber))
                {
                    // The method also disconnects again after the try block, so this path calls
                    // Disconnect twice.
                    Disconnect(out dmRet);
                    return val;
                }

                // Only the parsed integers are put into the text, in their decimal form. For
                // example, portalID "7" and serviceTypeID "3" give PortalID =7 and ServiceTypeID
                // =3. The two tables are listed with no join condition, so the row count is the
                // number of matching portals times the number of matching service types.
                string sqlText = "Select PortalType.Description as Portal,ServiceType.Description as ServiceType From ServiceType," +
                            "PortalType Where PortalType.PortalID =" + portalNumber.ToString() + " And " +
                            "ServiceType.ServiceTypeID =" + serviceTypeNumber.ToString();

                // "Data" is passed as the name argument to the base class request; the result is
                // read from DataSetOut.
                if (!ProcessSQLRequest(sqlText, DataReturn.AsDataSet,
                    "Data", out dmRet))
                {
                    val = false;
                }
                else
                {
                    // Only the table count is checked; a table with zero rows makes Rows[0] throw,
                    // and the catch reports Unknown.
                    if (DataSetOut.Tables.Count > 0)
                    {
                        portalDesc = DataSetOut.Tables[0].Rows[0]["Portal"].ToString();
                        serviceType = DataSetOut.Tables[0].Rows[0]["ServiceType"].ToString();
                        val = true;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Output strings keep their empty defaults when this path is taken, since they are
                // assigned only after a successful read.
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }

            // Disconnect here, so the success, failure and exception paths close the connection.
            Disconnect(out dmRet);
            return val;
        }

        /// <summary>
        /// Reads one value from the SelectedServiceTypes table by taking the SelectedServiceTypes
        /// column of the first row. A returned table with zero rows still gives true with an empty
        /// string. Additional rows are ignored.
        /// </summary>
        public bool GetSelectedServiceTypes(out string selectedServiceTypes, out enumReturn ret)
        {
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            // Callers always get a non-null string, empty unless a row is read.
            selectedServiceTypes = string.Empty;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetSelectedServiceTypes";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                string sqlText = "Select SelectedServiceTypes from SelectedServiceTypes";

                // Plain SQL text with no parameters, run through ProcessSQLRequest rather than a
                // stored procedure.
                if (!ProcessSQLRequest(sqlText, DataReturn.AsDataSet,
                    "Data", out dmRet))
                {
                    val = false;
                }
                else
                {
                    // val becomes true whenever a table came back, whether or not it held a row.
                    if (DataSetOut.Tables.Count > 0)
                    {
                        if (DataSetOut.Tables[0].Rows.Count > 0)
                        {
                            selectedServiceTypes = DataSetOut.Tables[0].Rows[0]["SelectedServiceTypes"].ToString();
                        }
                        
                        val = true;
                    }

                }
            }
            catch (Exception ex)
            {
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }

            // As in GetApplicationDetails, the success, failure and exception paths disconnect here.
            Disconnect(out dmRet);
            return val;
        }
        /// <summary>
        /// Records one delivery by sending the schedule ID and a string of addresses to
        /// ReportDeliveredAddItem as a non-query. It returns true when at least one row is reported
        /// affected. Unlike the other data methods, it has no finally block; it disconnects only
        /// inside the success and failure branches.
        /// </summary>
        public bool LogReportAsDelivered(int reportDeliveryScheduleID, string emailAddressList,out enumReturn ret)
        {
            ret = enumReturn.NoError;
            Log.enumReturn pLog = new Log.enumReturn();
            dmEnumReturn dmRet = new dmEnumReturn();
            SortedList ralmefenStoreProcedureParameterList = new SortedList(new System.Collections.CaseInsensitiveComparer());
            SortedList lstSPParms = new SortedList();
            bool val = false;
            try
            {
                if (!Connect(out dmRet))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.Source = "GetSelectedServiceTypes";
                    _log.LogEvent("Unable to Open Database", out pLog);
                    return val;
                }

                // The key is spelled reportDeliveryScheduledID; it is passed to ProcessRequest
                // exactly as written.
                lstSPParms.Add("reportDeliveryScheduledID", reportDeliveryScheduleID);
                // The whole address list goes as one string; no splitting or checking of its
                // contents is done here.
                lstSPParms.Add("emailAddressList", emailAddressList);

                // A failure gives false with ret NoError, since the returned parameter list is not
                // inspected here.
                if (!ProcessRequest("ReportDeliveredAddItem", lstSPParms, DataReturn.AsNonQuery,
                    "Reports", ref ralmefenStoreProcedureParameterList, out dmRet))
                {
                    Disconnect(out dmRet);
                    val = false;
                }
                else
                {
                    int rowsAffected;

                    rowsAffected = this.NonQueryOut;

                    if (rowsAffected > 0)
                    {
                        Disconnect(out dmRet);
                        val = true;
                    }
                    else
                    {
                        Disconnect(out dmRet);
                        val = false;
                    }
                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as Unknown; this path has no Disconnect call
                // of its own.
                _log.LogEvent(ex, out pLog);
                ret = enumReturn.Unknown;
                val = false;
            }

            return val;
        }


        #endregion Public Methods...
    }
}
