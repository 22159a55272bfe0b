/*
 * Department data access built on DataMain. Each public method connects, packs named values into a
 * SortedList, runs a named request through base.ProcessRequest, then reads base.DataSetOut or
 * base.NonQueryOut. Results come back as a bool plus an enumReturn code, and most methods
 * disconnect in a finally block. The constructor must succeed with a nonzero session ID before
 * mLog exists, because the catch blocks of the query methods write through mLog. AddDepartment and
 * GetDepartmentUsers run several requests on one connection, and the private service-type helpers
 * rely on that connection already being open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Norbevik.Core.Department
{
	public class DepartmentMain : Norbevik.Core.DataManager.DataMain
    {
	    /// <summary>
	    /// Copied into mLog.SessionID in the constructor; zero is rejected before it is stored.
	    /// </summary>
	    private int mSessionID;
		/// <summary>
		/// Created in the constructor and released in Dispose. The catch blocks in the query
		/// methods call mLog.LogDebug, so it must be set before any of them runs.
		/// </summary>
		private Norbevik.Core.DataManager.Log mLog;
		/// <summary>
		/// Receives the status of each Log call. It is shared across calls, overwritten each time,
		/// and not inspected in this class.
		/// </summary>
		private Norbevik.Core.DataManager.Log.enumReturn mLogRet;

        #region subs and functions

		/// <summary>
		/// Creates the department data access object and its log for the given session.
		/// </summary>
		/// <param name="sessionID">required</param>
		public DepartmentMain(int sessionID, out enumReturn retVal)
		{
            // Starts as NoError, so the caller sees success unless a check or an exception below
            // changes it.
            retVal = enumReturn.NoError;

            try
            {
                // Zero counts as not supplied; returning here leaves mLog unset.
                if (sessionID == 0)
                {
                    retVal = enumReturn.RequiredSessionIDNotSupplied;
                    return;
                }

                mSessionID = sessionID;

                // The Log constructor's own status goes into mLogRet and is not checked here.
                mLog = new Norbevik.Core.DataManager.Log(out mLogRet);
                mLog.SessionID = this.mSessionID;
                mLog.Source = "obveVio";
                mLog.ServiceType = "Core";
            }
            catch (Exception ex)
            {
                // Logged through the base class, since mLog may not exist yet at this point.
                base.LogEvent(ex);
                retVal = enumReturn.Unknown;
            }
        }


        /// <summary>
        /// Releases mLog before the base resources. Exceptions from either step are swallowed, and
        /// GC.SuppressFinalize runs in finally whether or not one occurs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (mLog != null)
                {
                    mLog.Dispose();
                    // Nulling the field makes a second Dispose call skip the log.
                    mLog = null;
                }

                base.Dispose();
            }
            catch
            {
                // ignore any exception raised in Dispose
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// Finalizer that falls back to Dispose when the object was never disposed explicitly.
        /// </summary>
        ~DepartmentMain()
        {
            Dispose();
        }


		/// <summary>
		/// Fetches one department by service type and display name through DepartmentGetItem into a
		/// DataSet. The service type is trimmed and must not be empty, while displayName is passed
		/// unchanged. A result with no tables gives false with NoItems, but departmentDS is still
		/// handed back.
		/// </summary>
		public bool GetDepartment(string serviceType, string displayName, out DataSet departmentDS, out enumReturn retVal)
		{
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
			retVal = enumReturn.NoError;
            departmentDS = null;

            bool ret = true;

            try
            {
                // Trim throws on a null service type; the catch reports that as Unknown.
                serviceType = serviceType.Trim();
				if (serviceType.Equals(string.Empty))
				{
					retVal = enumReturn.InvalidServiceType;
					return false;
                }

                if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

                SortedList parms = new SortedList();
				parms.Add("serviceType", serviceType);
				parms.Add("displayName", displayName);

                // Passed by ref so ProcessRequest can fill it; its keys compare
                // case-insensitively.
                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                if (!base.ProcessRequest("DepartmentGetItem", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
                }

                departmentDS = base.DataSetOut;
				// Only the table count is checked, so a table with zero rows still counts as
				// success.
				if (departmentDS.Tables.Count == 0)
				{
					retVal = enumReturn.NoItems;
					ret = false;
                    return ret;
				}

			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				// Runs after every return above. A failed Disconnect always overwrites retVal with
				// DisconnectFailed. On paths that already returned, the bool stays as it was
				// returned, because the return value was captured before finally ran. On the
				// normal path, the false set here reaches the return below.
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

            return ret;
        }


		/// <summary>
		/// Same as the full overload, with an empty user name.
		/// </summary>
		public bool GetDepartmentList(string serviceType, enumDeptType departmentType, out DataSet departmentDS, out enumReturn retVal)
		{
			return GetDepartmentList("", serviceType, departmentType, out departmentDS, out retVal);
		}
		/// <summary>
		/// Lists departments for a service type via DepartmentGetList. userName is passed as given,
		/// and the result checks match GetDepartment.
		/// </summary>
		public bool GetDepartmentList(string userName, string serviceType, enumDeptType departmentType, out DataSet departmentDS, out enumReturn retVal)
		{
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
			retVal = enumReturn.NoError;
            departmentDS = null;

            bool ret = true;

            try
			{
                serviceType = serviceType.Trim();
				if (serviceType.Equals(string.Empty))
				{
					retVal = enumReturn.InvalidServiceType;
					return false;
                }

                if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

                string strDepartmentType;
                // Root and User are sent as those words; All, or any other value, falls to default
                // and is sent as an empty string.
                switch (departmentType)
                {
                    case enumDeptType.Root:
                        strDepartmentType = "Root";
                        break;

                    case enumDeptType.User:
                        strDepartmentType = "User";
                        break;

                    default:
                        strDepartmentType = "";
                        break;
                }

                SortedList parms = new SortedList();
                parms.Add("serviceType", serviceType);
                parms.Add("departmentType", strDepartmentType);
                parms.Add("userName", userName);

                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                if (!base.ProcessRequest("DepartmentGetList", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
                }

                departmentDS = base.DataSetOut;
                if (departmentDS.Tables.Count == 0)
				{
					retVal = enumReturn.NoItems;
					ret = false;
                    return ret;
				}

			}
			catch (Exception ex)
			{
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

            return ret;
        }


		/// <summary>
		/// Collects the first column of every row in the first table returned by
		/// DepartmentGetServiceTypes for the named department. serviceTypes starts as a new empty
		/// list, so callers get an empty list rather than null on failure.
		/// </summary>
		public bool GetDepartmentServiceTypes(string deptName, out List<string> serviceTypes, out enumReturn retVal)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
			serviceTypes = new List<string>();
			retVal = enumReturn.NoError;

			bool ret = true;

			try
			{
				if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

				SortedList parms = new SortedList();
				parms.Add("department", deptName);

				SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

				if (!base.ProcessRequest("DepartmentGetServiceTypes", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
				}

				DataSet departmentDS = base.DataSetOut;
				// Tables[0] is read directly, so a result with no tables throws into the catch and
				// gives Unknown.
				foreach (DataRow row in departmentDS.Tables[0].Rows)
                {
					// ToString on a DBNull value gives an empty string.
					serviceTypes.Add(row[0].ToString());
                }
            }
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

			return ret;
		}


        /// <summary>
        /// Builds the full Core department list, then marks the departments linked to userID as
        /// Enabled. Both requests share one connection.
        /// </summary>
        public bool GetDepartmentUsers(int userID, out List<Department> departments, out enumReturn retVal)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
            departments = new List<Department>();
            retVal = enumReturn.NoError;

			bool ret = true;

			try
			{
				if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

                SortedList parms = new SortedList();
                // The service type is fixed to Core here. Unlike GetDepartmentList, no
                // departmentType or userName is sent.
                parms.Add("serviceType", "Core");

                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                // A failure here does not return. retVal and ret are set, the user lookup below
                // still runs, and departments stays empty, so the method ends false with nothing
                // enabled.
                if (!base.ProcessRequest("DepartmentGetList", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
                    retVal = enumReturn.ProcessRequestFailed;
					ret = false;
                }
                else
                {
				    foreach (DataRow row in base.DataSetOut.Tables[0].Rows)
                    {
                        Department dept = new Department();

                        dept.DepartmentID = Convert.ToInt32(row["DepartmentID"]);
                        dept.Description = row["Description"].ToString();
                        dept.DisplayName = row["DisplayName"].ToString();
                        // Every department starts disabled; only IDs returned by
                        // UserGetDepartments are switched on below.
                        dept.Enabled = false; // default

                        departments.Add(dept);
                    }
                }

				// Fresh parameter and result lists, so nothing from the first request carries
				// over.
				parms = new SortedList();
                parms.Add("userID", userID);

				dBResults = new SortedList(new CaseInsensitiveComparer());

				if (!base.ProcessRequest("UserGetDepartments", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
				}

				// Example: the list holds IDs 3, 5 and 8, and the user rows carry 5 and 8, so 5
				// and 8 end up Enabled and 3 stays false. An ID the user has that the list lacks
				// is ignored.
				foreach (DataRow row in base.DataSetOut.Tables[0].Rows)
				{
					SetDepartmentEnabled(Convert.ToInt32(row["DepartmentID"]), ref departments);
				}
			}
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

            return ret;
        }

        /// <summary>
        /// Is this dept enabled for this user?
        /// </summary>
        /// <param name="deptID"></param>
        /// <param name="departments"></param>
		private void SetDepartmentEnabled(int deptID, ref List<Department> departments)
		{
            // Linear scan that stops at the first matching ID. A later entry with the same ID
            // stays false, and an ID with no match changes nothing.
            for (int i = 0; i < departments.Count; i++)
            {
                if (departments[i].DepartmentID == deptID)
                {
					departments[i].Enabled = true;
					return;
                }
            }
		}

		/// <summary>
		/// Sends the department and its weekly hours through DepartmentAddItem as a non-query. If
		/// that affected at least one row and serviceTypes is not null, it then replaces the
		/// department's service types, keyed by displayName. All steps run on the one connection
		/// opened here.
		/// </summary>
		public bool AddDepartment(List<string> serviceTypes, string description, string displayName, enumDeptType deptType, SortedList officeHours, bool calendarOnlyYN, int deptID, string transferOperatorDay, string transferOperatorNight, string transferCancelDay, string transferCancelNight, out enumReturn retVal)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
            retVal = enumReturn.NoError;

            bool ret = true;

            try
			{
                if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

                string strDeptType;

				// Only Root maps to Root; both User and All are stored as User.
				if (deptType == enumDeptType.Root)
				{
					strDeptType = "Root";
                }
				else
				{
					strDeptType = "User";
                }

				SortedList parms = new SortedList();
				parms.Add("departmentType", strDeptType);
				parms.Add("description", description);
				parms.Add("displayName", displayName);

                if (calendarOnlyYN)
                {
					parms.Add("calendarOnlyYN", true);
                }
				else
                {
					parms.Add("calendarOnlyYN", false);
				}

				// officeHours must hold all fourteen keys, MondayStart through SundayEnd. A
				// missing key makes the SortedList indexer return null, and ToString on that
				// throws, which is reported as Unknown.
				parms.Add("mondayStartTime", officeHours["MondayStart"].ToString());
				parms.Add("mondayEndTime", officeHours["MondayEnd"].ToString());
				parms.Add("tuesdayStartTime", officeHours["TuesdayStart"].ToString());
				parms.Add("tuesdayEndTime", officeHours["TuesdayEnd"].ToString());
				parms.Add("wednesdayStartTime", officeHours["WednesdayStart"].ToString());
				parms.Add("wednesdayEndTime", officeHours["WednesdayEnd"].ToString());
				parms.Add("thursdayStartTime", officeHours["ThursdayStart"].ToString());
				parms.Add("thursdayEndTime", officeHours["ThursdayEnd"].ToString());
				parms.Add("fridayStartTime", officeHours["FridayStart"].ToString());
				parms.Add("fridayEndTime", officeHours["FridayEnd"].ToString());
				parms.Add("saturdayStartTime", officeHours["SaturdayStart"].ToString());
				parms.Add("saturdayEndTime", officeHours["SaturdayEnd"].ToString());
				parms.Add("sundayStartTime", officeHours["SundayStart"].ToString());
				parms.Add("sundayEndTime", officeHours["SundayEnd"].ToString());

                parms.Add("transferOperatorDay", transferOperatorDay);
                parms.Add("transferOperatorNight", transferOperatorNight);
                parms.Add("transferCancelDay", transferCancelDay);
                parms.Add("transferCancelNight", transferCancelNight);

                parms.Add("departmentID", deptID);

                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                if (!base.ProcessRequest("DepartmentAddItem", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
                }
                else
                {
                    // Zero affected rows is treated as failure, with ProcessRequestFailed.
                    int NQR = base.NonQueryOut;
				    if (NQR > 0)
				    {
					    ret = true;
				    }
				    else
				    {
					    retVal = enumReturn.ProcessRequestFailed;
					    ret = false;
                    }
                }

                // add any selected service types
                if (ret && serviceTypes != null)
				{
                    // ret is reset from the result of the clear, and the adds below run even if
                    // the clear failed. An empty list leaves the department with no service types.
                    ret = ClearDepartmentServiceTypes(displayName);

					foreach (string serviceType in serviceTypes)
					{
						// The add is called before && ret, so every service type is still tried
						// after one fails. Example: with A, B and C where B fails, C is still sent
						// and ret ends false.
						ret = AddDepartmentServiceTypes(displayName, serviceType) && ret;
					}

                    if (!ret) retVal = enumReturn.ProcessRequestFailed;
                }
            }
			catch (Exception ex)
			{
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

            return ret;
        }


		/// <summary>
		/// Runs on the connection opened by the caller; false when the request fails.
		/// </summary>
		private bool AddDepartmentServiceTypes(string displayName, string serviceType)
		{
			SortedList parms = new SortedList();
			parms.Add("displayName", displayName);
			parms.Add("serviceType", serviceType);

			SortedList dBResults = new SortedList(new CaseInsensitiveComparer());
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;

			// The affected-row count is not examined, so a request that changes no rows still
			// returns true.
			if (!base.ProcessRequest("DepartmentUpdateServiceType", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Runs on the caller's open connection; false when the request fails.
		/// </summary>
		private bool ClearDepartmentServiceTypes(string displayName)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;

			SortedList parms = new SortedList();
			parms.Add("displayName", displayName);

			SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

			// Success depends only on the request, not on rows deleted, so clearing a department
			// that has no service types returns true.
			if (!base.ProcessRequest("DepartmentDeleteServiceTypes", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
			{
				return false;
			}

			return true;

		}


        /// <summary>
        /// Deletes by ID through DepartmentDeleteItem. Zero affected rows counts as failure with
        /// ProcessRequestFailed.
        /// </summary>
        public bool DeleteDepartment(int deptID, out enumReturn retVal)
        {
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
			retVal = enumReturn.NoError;

            bool ret = true;

            try
            {
				// Example: deptID 0 or -1 returns InvalidDepartmentID before any connection is
				// made.
				if (deptID <= 0)
				{
					retVal = enumReturn.InvalidDepartmentID;
					return false;
				}

				if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

				SortedList parms = new SortedList();

				parms.Add("departmentID", deptID);

                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                if (!base.ProcessRequest("DepartmentDeleteItem", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
                }

                int NQR = base.NonQueryOut;
				if (NQR > 0)
				{
					ret = true;
				}
				else
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
                }

            }
			catch (Exception ex)
			{
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
			}

            return ret;
        }
        /// <summary>
        /// Looks up a department's hours for dateIn via GetHoursByDate. It returns the first row's
        /// StartTime and EndTime as strings and HolidayYN as a bool. dateIn is passed through
        /// without parsing. The out values keep their empty or false starting values on every
        /// failure path.
        /// </summary>
        public bool GetOfficeHours(string serviceType, string displayName, string dateIn, out string officeOpen, out string officeClose, out bool officeHoliday, out enumReturn retVal)
        {
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
            retVal = enumReturn.NoError;

            officeOpen = string.Empty;
			officeClose = string.Empty;
			officeHoliday = false;

            bool ret = true;

            try
            {
                serviceType = serviceType.Trim();
				if (serviceType.Equals(string.Empty))
				{
					retVal = enumReturn.InvalidServiceType;
					return false;
                }

                if (!base.Connect(out dmRet))
				{
					ret = false;
					retVal = enumReturn.ConnectFailed;
					return ret;
				}

                SortedList parms = new SortedList();
				parms.Add("date", dateIn);
				parms.Add("displayName", displayName);
				parms.Add("serviceType", serviceType);

                SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

                if (!base.ProcessRequest("GetHoursByDate", parms, DataReturn.AsDataSet, null, ref dBResults, out dmRet))
				{
					retVal = enumReturn.ProcessRequestFailed;
					ret = false;
					return ret;
                }

                DataSet departmentDS = base.DataSetOut;
				// No tables gives NoItems, while a table with no rows gives ProcessRequestFailed,
				// so callers can tell the two cases apart.
				if (departmentDS.Tables.Count == 0)
				{
					retVal = enumReturn.NoItems;
					ret = false;
					departmentDS.Dispose();
                    return ret;
				}

				DataRowCollection rows = departmentDS.Tables[0].Rows;
                if (rows.Count == 0)
				{
					ret = false;
                    retVal = enumReturn.ProcessRequestFailed;
					departmentDS.Dispose();
					return ret;
                }

				// Only the first row is used; any further rows are ignored.
				DataRow rowHours = rows[0];

                officeOpen = rowHours["StartTime"].ToString();
				officeClose = rowHours["EndTime"].ToString();
				// Direct cast, so a DBNull or non-bool HolidayYN throws InvalidCastException,
				// which is reported as Unknown.
				officeHoliday = (bool)rowHours["HolidayYN"];
                ret = true;

				// The DataSet is disposed on each non-exception exit, unlike GetDepartment and
				// GetDepartmentList, which hand theirs to the caller.
				departmentDS.Dispose();
            }
			catch (Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = enumReturn.Unknown;
				ret = false;
				return ret;
			}
			finally
			{
				if (!base.Disconnect(out dmRet))
				{
					retVal = enumReturn.DisconnectFailed;
					ret = false;
				}
            }

            return ret;
        }

		/// <summary>
		/// Deletes every department link for userID through DepartmentDeleteUsers. It returns true
		/// only when at least one row was removed, so a user with no links gives false.
		/// </summary>
		public bool ClearUserDepartments(int userID)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
         
			SortedList parms = new SortedList();
			parms.Add("userID", userID);

			SortedList dBResults = new SortedList(new CaseInsensitiveComparer());
            // There is no try block in this method, so an exception from Connect or the request
            // reaches the caller instead of mLog.
            base.Connect(out dmRet);

			if (!base.ProcessRequest("DepartmentDeleteUsers", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
			{
				return false;
			}

			int NQR = base.NonQueryOut;

			return (NQR > 0);


		}

		/// <summary>
		/// Connects first, like ClearUserDepartments. Only enabled departments are written; the
		/// result is false if any of them fails, and true when none is enabled.
		/// </summary>
		public bool AddUserDepartments(int userID, List<Department> departments)
		{
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmRet = 0;
			bool ret = true;

            base.Connect(out dmRet);

            foreach (Department dept in departments)
            {
				// Example: with three departments where only the second is enabled, exactly one
				// DepartmentUpdateUsers request is sent.
				if (dept.Enabled)
				{
					SortedList parms = new SortedList();
					parms.Add("departmentID", dept.DepartmentID);
					parms.Add("userID", userID);

					SortedList dBResults = new SortedList(new CaseInsensitiveComparer());

					if (!base.ProcessRequest("DepartmentUpdateUsers", parms, DataReturn.AsNonQuery, null, ref dBResults, out dmRet))
					{
						ret = false;
					}
					else
					{
						int NQR = base.NonQueryOut;
						// The loop continues after a failure, and ret stays false once any request
						// fails or affects zero rows.
						ret = ret && (NQR > 0);
					}
				}
            }

			return ret;

        }

        #endregion

        #region enumerations

        /// <summary>
        /// Department type: root, user or all.
        /// </summary>
		public enum enumDeptType
		{
			/// <summary>
			/// Department type root.
			/// </summary>
			Root,

			/// <summary>
			/// Department type user.
			/// </summary>
			User,

			/// <summary>
			/// All departments.
			/// </summary>
			All
		}


		/// <summary>
		/// return status
		/// </summary>
		public enum enumReturn
		{
			/// <summary>
			/// No error occurred.
			/// </summary>
			NoError,

			/// <summary>
			/// The connection attempt failed.
			/// </summary>
			ConnectFailed,

			/// <summary>
			/// The ProcessRequest failed.
			/// </summary>
			ProcessRequestFailed,

			/// <summary>
			/// The Disconnect failed.
			/// </summary>
			DisconnectFailed,

			/// <summary>
			/// The reset failed.
			/// </summary>
			ResetFailed,

			/// <summary>
			/// The required session id parameter was not supplied during creation
			/// </summary>
			RequiredSessionIDNotSupplied,

			/// <summary>
			/// Department with invalid serviceType.
			/// </summary>
			InvalidServiceType,

			/// <summary>
			/// Department with invalid departmentID.
			/// </summary>
			InvalidDepartmentID,

			/// <summary>
			/// There are no items in return
			/// </summary>
			NoItems,

			/// <summary>
			/// Department with Unknown status.
			/// </summary>
			Unknown
		}

        #endregion

    }
}
