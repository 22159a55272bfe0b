/*
 * Reads and writes inspection-limit groups and their per-date overrides through named requests
 * sent to the DataMain base class. Each public method connects, fills a SortedList of parameters,
 * calls ProcessRequest, reads rows from DataSetOut.Tables[0] when it is a query, and disconnects
 * in a finally block, reporting the outcome as a bool plus an enumReturn. InspectionGroup holds
 * one group row, and InspectionGroupList is a small typed collection of them. GetLimitsForDate
 * merges default groups with override rows, matching them by group name. The catch blocks log
 * through mLog, which the constructor creates only when it is given a nonzero session ID.
 */
using System;
using System.Data;
using System.Collections;

using Norbevik.Core.DataManager;

#region Inspection Group Class

namespace Norbevik.Core.LimitInspectionScheduling
{

	/// <summary>
	/// One limit-inspection group as read from a row, or as sent to the add request; the reading
	/// methods fill every field from the same four columns.
	/// </summary>
	[Serializable()]
	public class InspectionGroup
	{

		// Fields
		public int GroupID;
		/// <summary>
		/// The merge in GetLimitsForDate matches defaults to overrides on this value with ==, so
		/// the match is ordinal and case-sensitive.
		/// </summary>
		public string GroupName = string.Empty;
		/// <summary>
		/// Filled from the InspectionLimit column when read, and sent as the DefaultCount parameter
		/// when a group is added.
		/// </summary>
		public int Count;
		/// <summary>
		/// Copied as text to and from the GroupData column, with no parsing.
		/// </summary>
		public string GroupData = string.Empty;

	}

	/// <summary>
	/// Wraps an ArrayList so callers get a typed indexer while foreach and CopyTo still see plain
	/// objects; it keeps insertion order and accepts duplicates.
	/// </summary>
	[Serializable()]
	public class InspectionGroupList : ICollection
	{

		// Fields
		ArrayList InspectionGroupArray = new ArrayList();

		// Default indexer. Used to unbox Array items.
		public InspectionGroup this[int index]
		{

			get
			{

				// Index must be in 0..Count-1, or ArrayList throws ArgumentOutOfRangeException;
				// the cast succeeds only because Add accepts nothing but InspectionGroup.
				return ((InspectionGroup) (InspectionGroupArray[index]));
			}

		}

		public void CopyTo(Array a, int index)
		{

			// Copies references, not groups, into the target, which needs room for Count items
			// starting at index.
			this.InspectionGroupArray.CopyTo(a, index);
		}

		public int Count
		{

			get
			{

				return InspectionGroupArray.Count;
			}

		}

		/// <summary>
		/// Returns the wrapper itself as the lock object; the list does no locking of its own, so
		/// callers that share it across threads must lock on this.
		/// </summary>
		public object SyncRoot
		{

			get
			{

				return this;
			}

		}

		public bool IsSynchronized
		{

			get
			{

				return false;
			}

		}

		/// <summary>
		/// The ArrayList enumerator throws InvalidOperationException if Add is called while an
		/// enumeration is in progress.
		/// </summary>
		public IEnumerator GetEnumerator()
		{

			return this.InspectionGroupArray.GetEnumerator();
		}

		/// <summary>
		/// No duplicate or null check; the merge in GetLimitsForDate depends on this order to keep
		/// the default groups in their read order.
		/// </summary>
		public void Add(InspectionGroup newInspectionGroup)
		{

			this.InspectionGroupArray.Add(newInspectionGroup);
		}

	}

}
#endregion
namespace Norbevik.Core.LimitInspectionScheduling
{

	/// <summary>
	/// Interface library for the LimitInspectionSchedulingMain class
	/// Transaction server functions for stateCraft plus
	/// </summary>
	public class LimitInspectionSchedulingMain : DataMain
	{

		#region Members

		/// <summary>
		/// Stays 0 when the constructor rejects a zero session ID.
		/// </summary>
		int mSessionID;
		/// <summary>
		/// Left null when the constructor gets a zero session ID, yet every method's catch block
		/// logs through it.
		/// </summary>
		Log mLog;
		/// <summary>
		/// Receives the status of each Log call; nothing in this class inspects it.
		/// </summary>
		Log.enumReturn mLogRet;

		/// <summary>
		/// Enumeration of the return values of this class.
		/// </summary>
		public enum enumReturn
		{
			/// <summary>
			/// Members after NoError take consecutive values, so ConnectFailed is 1 and Unknown is
			/// 5.
			/// </summary>
			NoError = 0,
			ConnectFailed,
			ProcessRequestFailed,
			DisconnectFailed,
			NoItems,
			Unknown
		}

		#endregion

		#region Public

		/// <summary>
		/// Initializes class and sets communication tunnel
		/// </summary>
		/// <param name="sessionID">Session identifier</param>
		/// <param name="retVal">Return value</param>
		public LimitInspectionSchedulingMain(int sessionID, out LimitInspectionSchedulingMain.enumReturn retVal)
		{

			// Starts as NoError and changes only for a zero session ID or an exception.
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			try
			{

				// Init Logging 
				if (sessionID == 0)
				{

					// A zero session ID creates no log and sets no fields, but the object is still
					// built; callers must check retVal before they use it.
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{

					this.mSessionID = sessionID;
					// The Log constructor reports through mLogRet, and the result is not checked
					// before its properties are set.
					this.mLog = new Log(out mLogRet);
					this.mLog.SessionID = this.mSessionID;
					this.mLog.Source = "ralmefenLimitInspectionSchedulingMain";
					this.mLog.ServiceType = "Core";
				}
			}
			catch (Exception ex)
			{
				// Uses the inherited LogEvent instead of mLog, because mLog may not exist yet when
				// the constructor fails.
				LogEvent(ex);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
			}

		}

		/// <summary>
		/// Read all limit inspection groups in database
		/// </summary>
		/// <param name="groups">The limit inspection groups read</param>
		/// <param name="retVal">Return value</param>
		/// <returns>Returns true if successful</returns>
		public bool GetLimitInspectionGroups(out InspectionGroupList groups, out LimitInspectionSchedulingMain.enumReturn retVal)
		{
			// Holds the data layer's status from Connect, ProcessRequest and Disconnect; only the
			// bool results are used to choose retVal.
			dmEnumReturn _eReturn = new dmEnumReturn();

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			// Created before anything can fail, so the out list is never null; on failure it is
			// empty or partly filled.
			groups = new InspectionGroupList();
			bool _success = true;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{

						// build parameter strings
						SortedList _slParamData = new SortedList();
						// Filled by ProcessRequest; its keys compare case-insensitively, though
						// this method never reads it.
						SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

						// exec request
						if (!this.ProcessRequest("LimitInspectionGetGroups", _slParamData, Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet, null, ref _slParamStatus, out _eReturn))
						{

							// The data layer's detailed status in _eReturn is not passed on;
							// callers see only ProcessRequestFailed.
							retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
							_success = false;
						}
						else
						{
							// DataSetOut is set by ProcessRequest on the base class, and only the
							// first table is read.
							foreach (DataRow Row in DataSetOut.Tables[0].Rows)
							{

								InspectionGroup group = new InspectionGroup();
								// A DBNull ID makes Convert.ToInt32 throw InvalidCastException,
								// which the catch turns into Unknown; groups added before that row
								// stay in the list.
								group.GroupID = Convert.ToInt32(Row["LimitInspectionGroupID"]);
								group.GroupName = Row["GroupName"].ToString();
								// Goes through text before parsing, so "12" gives 12, while a
								// DBNull limit becomes "" and throws FormatException, which is
								// caught as Unknown.
								group.Count = Convert.ToInt32(Row["InspectionLimit"].ToString());
								group.GroupData = Row["GroupData"].ToString();

								groups.Add(group);

							}
							_success = true;
						}
				}
			}
			catch (Exception ex)
			{

				// Exceptions are logged and never rethrown; the caller learns of them only through
				// Unknown and false.
				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{
				// The finally block runs on every path, including a failed Connect, so Disconnect
				// is always tried; when it fails it replaces any earlier retVal, for example
				// ProcessRequestFailed becomes DisconnectFailed.
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}

			return _success;
		}


		/// <summary>
		/// Read the given limit inspection group in database
		/// </summary>
		/// <param name="group">The name of the inspection group to read</param>
		/// <param name="groups">The limit inspection groups read</param>
		/// <param name="retVal">Return value</param>
		/// <returns>Returns true if successful</returns>
		public bool GetLimitInspectionGroups(string group, out InspectionGroupList groups, out LimitInspectionSchedulingMain.enumReturn retVal)
		{
			// Same flow as the parameterless overload, but it sends the group name so the request
			// can narrow the rows.
			dmEnumReturn _eReturn = new dmEnumReturn();

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			groups = new InspectionGroupList();
			bool _success = true;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{

					// build parameter strings
					SortedList _slParamData = new SortedList();
					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

					// Leading and trailing spaces are trimmed, so " North " is sent as "North"; a
					// null name throws here and is reported as Unknown.
					_slParamData.Add("InspectionGroup", group.Trim());

					// exec request
					if (!this.ProcessRequest("LimitInspectionGetSingleGroup", _slParamData, Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet, null, ref _slParamStatus, out _eReturn))
					{

						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						// Every returned row is added, so more than one group can come back for a
						// single name.
						foreach (DataRow Row in DataSetOut.Tables[0].Rows)
						{

							InspectionGroup inspGroup = new InspectionGroup();
							inspGroup.GroupID = Convert.ToInt32(Row["LimitInspectionGroupID"]);
							inspGroup.GroupName = Row["GroupName"].ToString();
							inspGroup.Count = Convert.ToInt32(Row["InspectionLimit"].ToString());
							inspGroup.GroupData = Row["GroupData"].ToString();

							groups.Add(inspGroup);

						}
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{

				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}

			return _success;
		}

		/// <summary>
		/// Read all permit types in database
		/// </summary>
		/// <param name="permitTypes">The distinct permit types read</param>
		/// <param name="retVal">Return value</param>
		/// <returns>Returns true if successful</returns>
		public bool GetDistinctPermitTypes(out ArrayList permitTypes, out LimitInspectionSchedulingMain.enumReturn retVal)
		{
			dmEnumReturn _eReturn = new dmEnumReturn();

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			// Returned empty rather than null when the connection or the request fails.
			permitTypes = new ArrayList();
			bool _success = true;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{

					// build parameter strings
					SortedList _slParamData = new SortedList();
					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

					// exec request
					if (!this.ProcessRequest("CodeGetDistinctPermitTypes", _slParamData, Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet, null, ref _slParamStatus, out _eReturn))
					{

						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						foreach (DataRow Row in DataSetOut.Tables[0].Rows)
						{
							// A DBNull permit type becomes an empty string, not a skipped row.
							permitTypes.Add(Row["PermitType"].ToString());
						}
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{

				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}

			return _success;
		}

		/// <summary>
		/// Inserts one group from the caller's InspectionGroup; starts with _success false and sets
		/// it true only after ProcessRequest succeeds.
		/// </summary>
		public bool AddInspectionGroups(InspectionGroup group, out LimitInspectionSchedulingMain.enumReturn retVal)
		{

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;

			dmEnumReturn _eReturn = new dmEnumReturn();
			SortedList _slParamData = null;
			bool _success = false;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{
					// Parameter names must match what the LimitInspectionAddGroup request expects;
					// the comparer makes the keys case-insensitive.
					_slParamData = new SortedList(new CaseInsensitiveComparer());
					_slParamData.Add("GroupID", group.GroupID);
					_slParamData.Add("GroupName", group.GroupName);
					_slParamData.Add("GroupData", group.GroupData);
					// The group's Count travels under the name DefaultCount, matching the
					// InspectionLimit value the read methods load into Count.
					_slParamData.Add("DefaultCount", group.Count);

					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

					// exec request
					if (!this.ProcessRequest("LimitInspectionAddGroup", _slParamData, DataReturn.AsNonQuery, "LimitInspectionAddGroup", ref _slParamStatus, out _eReturn))
					{
						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{

				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}
			return _success;

		}

		/// <summary>
		/// Removes a group by its ID through a non-query request; the outcome shows only in the
		/// bool and retVal, not in a row count.
		/// </summary>
		public bool DeleteGroup(int groupID, out LimitInspectionSchedulingMain.enumReturn retVal)
		{

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;

			dmEnumReturn _eReturn = new dmEnumReturn();
			SortedList _slParamData = null;
			bool _success = false;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{
					_slParamData = new SortedList(new CaseInsensitiveComparer());
					_slParamData.Add("GroupID", groupID);

					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

					// exec request
					if (!this.ProcessRequest("LimitInspectionDeleteGroup", _slParamData, DataReturn.AsNonQuery, "Group", ref _slParamStatus, out _eReturn))
					{
						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{

				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}
			return _success;

		}

		/// <summary>
		/// Returns the default limits for the given date, overridden where applicable.
		/// </summary>
		/// <param name="groups">Default limits, overridden if neccessary</param>
		/// <param name="retVal">enumReturn</param>
		/// <returns>Success boolean</returns>
		public bool GetLimitsForDate(DateTime date, out InspectionGroupList groups, out bool overriden, out LimitInspectionSchedulingMain.enumReturn retVal)
		{
			// Reads every default group, then that date's override rows, and returns one entry per
			// default, using the override whenever the names match.
			dmEnumReturn _eReturn = new dmEnumReturn();

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			groups = new InspectionGroupList();
			bool _success = true;
			overriden = false;
			// Override rows are collected here first so that each default can then be looked up
			// against the full set.
			InspectionGroupList overrideGroups = new InspectionGroupList();
			InspectionGroupList defaultGroups = new InspectionGroupList();

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{
						// First set the defaults integer
						_success = GetLimitInspectionGroups(out defaultGroups, out retVal);

						// build parameter strings
						SortedList _slParamData = new SortedList();
						SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

						// ToShortDateString formats with the current thread culture, so the text
						// the request receives depends on the server's culture settings.
						_slParamData.Add("OverrideDate", date.ToShortDateString());

						// exec request
						if (!ProcessRequest("LimitInspectionGetOverride", _slParamData, DataReturn.AsDataSet, null, ref _slParamStatus, out _eReturn))
						{

							retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
							_success = false;
						}
						else
						{

							// A successful override read does not set _success back to true, so a
							// failed default read above still makes the method return false.
							foreach (DataRow Row in DataSetOut.Tables[0].Rows)
							{

								InspectionGroup inspGroup = new InspectionGroup();
								inspGroup.GroupID = Convert.ToInt32(Row["LimitInspectionGroupID"]);
								inspGroup.GroupName = Row["GroupName"].ToString();
								inspGroup.GroupData = Row["GroupData"].ToString();
								inspGroup.Count = Convert.ToInt32(Row["InspectionLimit"].ToString());

								overrideGroups.Add(inspGroup);

							}

							// Example: defaults A(10) and B(5) with an override row B(2) give
							// A(10), B(2) and overriden true; override rows whose name matches no
							// default are dropped.
							bool groupOverridden = false;

							foreach (InspectionGroup _default in defaultGroups)
							{

								groupOverridden = false;
								foreach (InspectionGroup _override in overrideGroups)
								{
									// The first override with the same name wins because of the
									// break; later duplicates are ignored.
									if (_override.GroupName == _default.GroupName)
									{

										groups.Add(_override);
										groupOverridden = true;
										overriden = true;

										break;
									}
								}

								// Groups with no override keep their default limit, so the result
								// always has exactly as many entries as defaultGroups.
								if (!groupOverridden)
								{

									groups.Add(_default);
								}

							}

						}
				}
			}
			catch (Exception ex)
			{

				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}

			return _success;
		}

		/// <summary>
		/// Returns the default limits of the given group for the given date, overridden where applicable.
		/// </summary>
		/// <param name="groups">Default limits, overridden if neccessary</param>
		/// <param name="retVal">enumReturn</param>
		/// <returns>Success boolean</returns>
		public bool GetLimitsForDate(DateTime date, string group, out InspectionGroupList groups, out bool overriden, out LimitInspectionSchedulingMain.enumReturn retVal)
		{
			// Same merge as the all-groups overload, limited to one group name for both the
			// defaults and the override request.
			dmEnumReturn _eReturn = new dmEnumReturn();

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;
			groups = new InspectionGroupList();
			bool _success = true;
			overriden = false;
			InspectionGroupList overrideGroups = new InspectionGroupList();
			InspectionGroupList defaultGroups = new InspectionGroupList();

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{

						// First set the defaults integer
						_success = GetLimitInspectionGroups(group, out defaultGroups, out retVal);

						// build parameter strings
						SortedList _slParamData = new SortedList();
						SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

						_slParamData.Add("OverrideDate", date.ToShortDateString());
						// Trimmed like the default read, so both requests get the same name; a
						// null group throws and is reported as Unknown.
						_slParamData.Add("InspectionGroup", group.Trim());

						// exec request
						if (!ProcessRequest("LimitInspectionGetSingleOverride", _slParamData, DataReturn.AsDataSet, null, ref _slParamStatus, out _eReturn))
						{

							retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
							_success = false;
						}
						else
						{

							// Override rows are built exactly as in the default read, so GroupName
							// compares like for like in the merge.
							foreach (DataRow Row in DataSetOut.Tables[0].Rows)
							{

								InspectionGroup inspGroup = new InspectionGroup();
								inspGroup.GroupID = Convert.ToInt32(Row["LimitInspectionGroupID"]);
								inspGroup.GroupName = Row["GroupName"].ToString();
								inspGroup.GroupData = Row["GroupData"].ToString();
								inspGroup.Count = Convert.ToInt32(Row["InspectionLimit"].ToString());

								overrideGroups.Add(inspGroup);

							}

							bool groupOverridden = false;

							foreach (InspectionGroup _default in defaultGroups)
							{

								groupOverridden = false;
								foreach (InspectionGroup _override in overrideGroups)
								{
									// Match is an exact, case-sensitive name comparison; a stored
									// name that differs only in case from the default is not
									// treated as an override.
									if (_override.GroupName == _default.GroupName)
									{

										groups.Add(_override);
										groupOverridden = true;
										overriden = true;

										break;
									}
								}

								if (!groupOverridden)
								{

									groups.Add(_default);
								}

							}

						}
				}
			}
			catch (Exception ex)
			{

				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}

			return _success;
		}

		/// <summary>
		/// Add a override for the given day
		/// </summary>
		/// <param name="groupID">GroupID of Group to override</param>
		/// <param name="overrideDate">Date to add override on</param>
		/// <param name="limit">Limit to set</param>
		/// <param name="retVal">enumReturn</param>
		/// <returns>Success boolean</returns>
		public bool AddOverrideLimitForDate(int groupID, DateTime overrideDate, int limit, out LimitInspectionSchedulingMain.enumReturn retVal)
		{

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;

			// Holds the data layer's status; only the bool results of Connect, ProcessRequest and
			// Disconnect decide retVal.
			dmEnumReturn _eReturn = new dmEnumReturn();
			SortedList _slParamData = null;
			bool _success = false;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{
					_slParamData = new SortedList(new CaseInsensitiveComparer());
					_slParamData.Add("GroupID", groupID);
					// The DateTime is passed as a value, unlike the override reads, which send
					// ToShortDateString text under the same key name.
					_slParamData.Add("OverrideDate", overrideDate);
					// No range check is made on limit; any int is sent to the request as given.
					_slParamData.Add("Limit", limit);

					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());
					// exec request
					if (!this.ProcessRequest("LimitInspectionAddOverride", _slParamData, DataReturn.AsNonQuery, "LimitInspectionAddOverride", ref _slParamStatus, out _eReturn))
					{
						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{

				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}
			return _success;

		}

		/// <summary>
		/// Delete all overrides for the given day
		/// </summary>
		/// <param name="date">Date to delete overrides on</param>
		/// <param name="retVal">enumReturn</param>
		/// <returns>Success boolean</returns>
		public bool DeleteLimitsForDate(DateTime date, out LimitInspectionSchedulingMain.enumReturn retVal)
		{

			// initialize locals
			retVal = LimitInspectionSchedulingMain.enumReturn.NoError;

			// Holds the data layer's status; as in the other methods, only the bool results decide
			// retVal.
			dmEnumReturn _eReturn = new dmEnumReturn();
			SortedList _slParamData = null;
			bool _success = false;

			try
			{
				// connect to database
				if (!Connect(out _eReturn))
				{

					_success = false;
					retVal = LimitInspectionSchedulingMain.enumReturn.ConnectFailed;
				}
				else
				{
					_slParamData = new SortedList(new CaseInsensitiveComparer());
					// The key here is Date, not OverrideDate as in the read and add requests, and
					// the DateTime is passed as a value.
					_slParamData.Add("Date", date);

					SortedList _slParamStatus = new SortedList(new CaseInsensitiveComparer());

					// exec request
					if (!this.ProcessRequest("LimitInspectionDeleteOverride", _slParamData, DataReturn.AsNonQuery, "Override", ref _slParamStatus, out _eReturn))
					{
						retVal = LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed;
						_success = false;
					}
					else
					{
						_success = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.mLog.LogDebug(ex, out mLogRet);
				retVal = LimitInspectionSchedulingMain.enumReturn.Unknown;
				_success = false;
			}
			finally
			{

				// Runs even after a failed Connect, and a failed Disconnect replaces any earlier
				// retVal with DisconnectFailed.
				if (!Disconnect(out _eReturn))
				{
					retVal = LimitInspectionSchedulingMain.enumReturn.DisconnectFailed;
					_success = false;
				}
			}
			return _success;

		}

		#endregion
	}
}
