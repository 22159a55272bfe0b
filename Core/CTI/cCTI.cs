//*******************************************************************
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Norbevik.Core.DataManager;

//*******************************************************************
namespace Norbevik.Core.CTI
{
    #region Structure Objects
    //*******************************************************************
    //*******************************************************************
    [Serializable()]
    public class CtLine
    {
        //*******************************************************************
        private int _CtLineID;
        /// <summary>
        /// CtLine carries one row built by GetLine and the values AddLine and UpdateLineRefID send.
        /// Its string and date fields start as String.Empty and DateTime.MinValue, so a column
        /// GetLine cannot convert leaves that default rather than null.
        /// </summary>
        private int _IVRLine;
        /// <summary>
        /// Filled from the CtLineID column; this is the key DeleteLine takes, whereas the add and
        /// update calls work by IVRLine, DN and Extension.
        /// </summary>
        public int CtLineID { get { return _CtLineID; } set { _CtLineID = value; } }
        public int IVRLine { get { return _IVRLine; } set { _IVRLine = value; } }
        /// <summary>
        /// GetLine trims these three strings as it reads them, so padded database values come back
        /// without surrounding spaces.
        /// </summary>
        public string DN { get { return _DN; } set { _DN = value; } }
        public string Extension { get { return _Extension; } set { _Extension = value; } }
        public string RefID { get { return _RefID; } set { _RefID = value; } }
        /// <summary>
        /// Read back from the database only; AddLine and UpdateLineRefID never send these dates, so
        /// on a new object they stay at DateTime.MinValue.
        /// </summary>
        public DateTime InsertDate { get { return _InsertDate; } set { _InsertDate = value; } }
        public DateTime UpdateDate { get { return _UpdateDate; } set { _UpdateDate = value; } }
        //*******************************************************************
        private string _DN = String.Empty;
        private string _Extension = String.Empty;
        private string _RefID = String.Empty;
        private DateTime _InsertDate = DateTime.MinValue;
        private DateTime _UpdateDate = DateTime.MinValue;
        //*******************************************************************
    }

    //*******************************************************************
    //*******************************************************************
    [Serializable()]
    public class CtCall
    {
        //*******************************************************************
        private int _LineID;
        /// <summary>
        /// CtCall holds one call record. AddCall sends its fields from ANI through Data8, while
        /// LineID, IVRLine, RefID, InsertDate and UpdateDate are filled only by GetCall, since
        /// AddCall takes line and reference values as separate arguments.
        /// </summary>
        private int _IVRLine;
        private string _RefID = String.Empty;
        private string _ANI = String.Empty;
        private string _DNIS = String.Empty;
        /// <summary>
        /// The four call dates default to DateTime.MinValue, which AddCall treats as unset and
        /// replaces with its own placeholder before sending.
        /// </summary>
        private DateTime _IVRStart = DateTime.MinValue;
        private DateTime _IVREnd = DateTime.MinValue;
        private string _TransferNumber = String.Empty;
        private string _AppServiceType = String.Empty;
        private DateTime _AgentStart = DateTime.MinValue;
        private DateTime _AgentEnd = DateTime.MinValue;
        private string _AgentID = String.Empty;
        private string _AgentMachine = String.Empty;
        /// <summary>
        /// The eight Data fields are opaque strings passed through unchanged on insert and trimmed
        /// on read.
        /// </summary>
        private string _Data1 = String.Empty;
        private string _Data2 = String.Empty;
        private string _Data3 = String.Empty;
        private string _Data4 = String.Empty;
        private string _Data5 = String.Empty;
        private string _Data6 = String.Empty;
        private string _Data7 = String.Empty;
        private string _Data8 = String.Empty;
        private DateTime _InsertDate = DateTime.MinValue;
        private DateTime _UpdateDate = DateTime.MinValue;
        //*******************************************************************
        public int LineID { get { return _LineID; } set { _LineID = value; } }
        public int IVRLine { get { return _IVRLine; } set { _IVRLine = value; } }
        public string RefID { get { return _RefID; } set { _RefID = value; } }
        public string ANI { get { return _ANI; } set { _ANI = value; } }
        public string DNIS { get { return _DNIS; } set { _DNIS = value; } }
        public DateTime IVRStart { get { return _IVRStart; } set { _IVRStart = value; } }
        public DateTime IVREnd { get { return _IVREnd; } set { _IVREnd = value; } }
        public string TransferNumber { get { return _TransferNumber; } set { _TransferNumber = value; } }
        public string AppServiceType { get { return _AppServiceType; } set { _AppServiceType = value; } }
        public DateTime AgentStart { get { return _AgentStart; } set { _AgentStart = value; } }
        public DateTime AgentEnd { get { return _AgentEnd; } set { _AgentEnd = value; } }
        public string AgentID { get { return _AgentID; } set { _AgentID = value; } }
        public string AgentMachine { get { return _AgentMachine; } set { _AgentMachine = value; } }
        public string Data1 { get { return _Data1; } set { _Data1 = value; } }
        public string Data2 { get { return _Data2; } set { _Data2 = value; } }
        public string Data3 { get { return _Data3; } set { _Data3 = value; } }
        public string Data4 { get { return _Data4; } set { _Data4 = value; } }
        public string Data5 { get { return _Data5; } set { _Data5 = value; } }
        public string Data6 { get { return _Data6; } set { _Data6 = value; } }
        public string Data7 { get { return _Data7; } set { _Data7 = value; } }
        public string Data8 { get { return _Data8; } set { _Data8 = value; } }
        public DateTime InsertDate { get { return _InsertDate; } set { _InsertDate = value; } }
        public DateTime UpdateDate { get { return _UpdateDate; } set { _UpdateDate = value; } }
        //*******************************************************************
    }
    //*******************************************************************
    #endregion
    //*******************************************************************
    //*******************************************************************
    public class CTIMain : Norbevik.Core.DataManager.DataMain
    {
        #region Private Global Data Members
        //*******************************************************************
        private const string _key = "<key>";
        /// <summary>
        /// One Log instance is shared by every method of this object. Some connect-failure paths
        /// overwrite its Source, and nothing resets it, so later entries from this object keep that
        /// changed Source.
        /// </summary>
        private Norbevik.Core.DataManager.Log _log;
        /// <summary>
        /// Kept alongside the copy given to the log in the constructor.
        /// </summary>
        private int _sessionID;
        //*******************************************************************
        #endregion
        //*******************************************************************
        #region Public Enumerators
        //*******************************************************************
        public enum enumReturn
        {
            /// <summary>
            /// Methods return a bool and report the reason through this enum; a false result with
            /// NoError still left in place is possible, so callers must test the bool first.
            /// </summary>
            NoError,
            NoItems,
            UpdateFailed,
            DeleteFailed,
            DBConnectionFailed,
			/// <summary>
			/// Set only by AddLine, when the stored procedure returns -103.
			/// </summary>
			InvalidLineID,
			/// <summary>
			/// Set by UpdateLineRefID for both -101 and -103.
			/// </summary>
			InvalidParameters,
			/// <summary>
			/// Set only by AddCall for a -103 return value.
			/// </summary>
			NoLineRecord,
			/// <summary>
			/// Set by AddCall for -104, by UpdateRefID for -101 and -103, and by GetCall for -103;
			/// the same numeric code maps to different members depending on the method.
			/// </summary>
			NoRefIDForCall,
			/// <summary>
			/// Covers caught exceptions, unrecognised return values and any failing Disconnect in a
			/// finally block.
			/// </summary>
			Unknown
        }
        //*******************************************************************
        #endregion
        //*******************************************************************
        #region Constructor, Destructor, and Dispose
        /// <summary>
        /// Constructor
        /// </summary>
        public CTIMain(int sessionID, out CTIMain.enumReturn retVal)
        {
			//*******************************************************************
			retVal = enumReturn.NoError;
			// The constructor reports failure through retVal instead of throwing. When Log's
			// constructor throws, _log stays null, retVal becomes Unknown, and any later method
			// would then fail when it touches _log.
			Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
			try
			{
				//*******************************************************************
				_sessionID = sessionID;
				// The Log constructor's own status in logmethodRetVal is not examined; only an
				// exception counts as failure here.
				_log = new Norbevik.Core.DataManager.Log(out logmethodRetVal);
				_log.SessionID = sessionID;
				_log.Source = "syraTro";
				_log.ServiceType = "Core";
				//*******************************************************************
				retVal = enumReturn.NoError;
				//*******************************************************************
				return;
				//*******************************************************************
			}
			catch (Exception Ex)
			{
				//*******************************************************************
				if (_log != null)
				{
					// The null check matters because the exception may come from the Log
					// constructor itself, before _log is assigned.
					_log.LogDebug(Ex, out logmethodRetVal);
				}
				retVal = enumReturn.Unknown;
				return;
				//*******************************************************************
			}
			//*******************************************************************
		}
        //*******************************************************************
        public override void Dispose()
        {
            // Releases the log first, then the base data layer. Any exception is swallowed so
            // Dispose can run from the finalizer without throwing.
            try
            {
                //*******************************************************************
                if (_log != null)
                {
                    _log.Dispose(); _log = null;
                }
                // Runs after the log is released, and inside the same try, so if _log.Dispose
                // throws, base.Dispose is skipped.
                base.Dispose();
            }
            catch { }
            finally
            {
                // In finally, so the finalizer is suppressed even when disposal throws; the
                // finalizer's own call to Dispose therefore also suppresses itself.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CTIMain()
        {
            //*******************************************************************
            this.Dispose();
            // The finalizer routes through Dispose, so cleanup logic lives in one place.
            return;
            //*******************************************************************
        }
        //*******************************************************************
        #endregion
        //*******************************************************************
        #region Public Methods - LINE
        //*******************************************************************
        public bool AddLine(int iVRLine, string dN, string extension, string refID, out CTIMain.enumReturn ret)
        {
            //*******************************************************************
            ret = enumReturn.NoError;
            //*******************************************************************
            Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
            // The connect, ProcessRequest and Disconnect sequence below is repeated by every data
            // method. Connect must succeed before ProcessRequest, and Disconnect runs in finally
            // on every path, including the early return after a failed Connect.
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
            // The case-insensitive comparer lets the "RETURN_VALUE" lookup match however the data
            // layer cases that key.
            SortedList slRet = new SortedList(new CaseInsensitiveComparer());
            // SortedList.Add throws on a duplicate key, so each parameter name may be added only
            // once.
            SortedList parms = new SortedList();
            bool retboo = false;
            //*******************************************************************
            try
            {
                //*******************************************************************
                if (base.Connect(out dmmethodRetVal) == false)
                {
                    // Because the early return still runs the finally block, a failing Disconnect
                    // there replaces DBConnectionFailed with Unknown.
                    ret = enumReturn.DBConnectionFailed;
                    // Changes Source on the shared log; the value stays for all later entries from
                    // this object.
                    _log.Source = "CTI.AddLine";
                    _log.LogEvent("Unable to Open Database", out logmethodRetVal);
                    return false;
                }
                // Parameter names must match what the CtLineAdd procedure expects; the values are
                // passed as given, including null strings.
                parms.Add("IVRLine", iVRLine);
                parms.Add("DN", dN);
                parms.Add("Extension", extension);
                parms.Add("RefID", refID);
                // AsNonQuery makes the data layer report a row count in NonQueryOut instead of
                // filling DataSetOut, and no table name is needed.
                if (base.ProcessRequest("CtLineAdd", parms,
                    Norbevik.Core.DataManager.DataMain.DataReturn.AsNonQuery,
                    String.Empty, ref slRet, out dmmethodRetVal) == false)
                {
                    // check return value
                    if (slRet.Contains("RETURN_VALUE"))
                    {
                        // The return code is compared as text, so an integer -103 from the
                        // procedure matches "-103". When RETURN_VALUE is absent, ret stays NoError
                        // even though the method returns false.
                        switch (slRet["RETURN_VALUE"].ToString())
                        {
							// Any code other than -103, for example -101, falls through to
							// Unknown.
							case "-103":
								ret = enumReturn.InvalidLineID;
								break;
                            default:
                                ret = enumReturn.Unknown;
                                break;
                        }
                    }
                    // Disconnect also runs again in finally, so the final result depends on that
                    // second call succeeding as well.
                    base.Disconnect(out dmmethodRetVal);
                    retboo = false;
                }
                else
                {
                    // NonQueryOut is the affected-row count from the call just made; zero rows
                    // means nothing was inserted, and the method returns false while ret stays
                    // NoError.
                    int intRowsReturn = base.NonQueryOut;
                    if (intRowsReturn > 0)
                    {
                        base.Disconnect(out dmmethodRetVal);
                        retboo = true;
                    }
                    else
                    {
                        base.Disconnect(out dmmethodRetVal);
                        retboo = false;
                    }
                }
                //*******************************************************************
            }
            catch (Exception Ex)
            {
                // Exceptions from ProcessRequest or the conversions are logged, not rethrown; the
                // caller sees false and Unknown.
                _log.LogEvent(Ex, out logmethodRetVal);
                ret = enumReturn.Unknown;
                retboo = false;
            }
            finally
            {
                // Runs on every path; if it reports failure, even a successful insert ends as
                // false with Unknown.
                if (base.Disconnect(out dmmethodRetVal) == false)
                {
                    ret = enumReturn.Unknown;
                    retboo = false;
                }
            }
            // Returns true only when the request succeeded, at least one row was affected and the
            // final Disconnect succeeded.
            return retboo;
        }

        /// <summary>
        /// Reads all line rows for one IVRLine into a new list. The list is created before any
        /// database work, so callers always get a non-null list, which is empty on failure or when
        /// no rows match.
        /// </summary>
        public bool GetLine(int iVRLine, out List<CtLine> lines, out CTIMain.enumReturn ret)
        {
            //*******************************************************************
            ret = enumReturn.NoError;
            //*******************************************************************
            Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
            SortedList slRet = new SortedList(new CaseInsensitiveComparer());
            SortedList parms = new SortedList();
            bool retboo = false;
            //*******************************************************************
            //*******************************************************************
            lines = new List<CtLine>();
            //*******************************************************************
            try
            {
                //*******************************************************************
                if (base.Connect(out dmmethodRetVal) == false)
                {
                    ret = enumReturn.DBConnectionFailed;
                    // Unlike AddLine, this path leaves the log Source unchanged.
                    _log.LogEvent("Unable to Open Database", out logmethodRetVal);
                    return false;
                }
                parms.Add("IVRLine", iVRLine);
                // AsDataSet asks the data layer to fill DataSetOut; "CtLines" is the table name
                // passed with the request.
                if (base.ProcessRequest("CtLineGet", parms,
                    Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet,
                    "CtLines", ref slRet, out dmmethodRetVal) == false)
                {
                    // On failure the return code is not inspected, so ret stays NoError while the
                    // method returns false.
                    _log.LogEvent("GetLine Failed ", out logmethodRetVal);
                    base.Disconnect(out dmmethodRetVal);
                    retboo = false;
                }
                else
                {
                    // Only the first table of the result is read; if it has no tables, the index
                    // throws and the catch turns that into Unknown.
                    foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
                    {
                        CtLine line = new CtLine();
                        // Each numeric and date column is converted in its own try, so a DBNull or
                        // non-numeric value leaves that field at its default without skipping the
                        // row. DBNull.ToString() yields "", and Convert.ToInt32("") throws.
                        try { line.CtLineID = Convert.ToInt32(dr["CtLineID"].ToString().Trim()); }
                        catch { }
                        try { line.IVRLine = Convert.ToInt32(dr["IVRLine"].ToString().Trim()); }
                        catch { }
                        // String columns need no guard because DBNull.ToString() yields an empty
                        // string; a missing column name, however, throws and aborts the whole
                        // read.
                        line.DN = dr["DN"].ToString().Trim();
                        line.Extension = dr["Extension"].ToString().Trim();
                        line.RefID = dr["RefID"].ToString().Trim();
                        // The date is turned into text and parsed again, so the round trip depends
                        // on the current culture's date format.
                        try { line.InsertDate = Convert.ToDateTime(dr["InsertDate"].ToString().Trim()); }
                        catch { }
                        try { line.UpdateDate = Convert.ToDateTime(dr["UpdateDate"].ToString().Trim()); }
                        catch { }
                        lines.Add(line);
                    }
                    // Success does not require any rows; an unknown IVRLine returns true with an
                    // empty list.
                    retboo = true;
                }
                //*******************************************************************
            }
            catch (Exception Ex)
            {
                _log.LogEvent(Ex, out logmethodRetVal);
                ret = enumReturn.Unknown;
                retboo = false;
            }
            finally
            {
                // A failing final Disconnect turns even a successful read into false, but the rows
                // already added stay in the list.
                if (base.Disconnect(out dmmethodRetVal) == false)
                {
                    ret = enumReturn.Unknown;
                    retboo = false;
                }
            }
            return retboo;
        }
        
        /// <summary>
        /// Deletes one line by its CtLineID, the key that GetLine returns in CtLine.CtLineID.
        /// </summary>
        public bool DeleteLine(int ctLineID, out CTIMain.enumReturn ret)
        {
            //*******************************************************************
            ret = enumReturn.NoError;
            //*******************************************************************
            Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
            Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
            SortedList slRet = new SortedList(new CaseInsensitiveComparer());
            SortedList parms = new SortedList();
            bool retboo = false;
            //*******************************************************************
            try
            {
                //*******************************************************************
                if (base.Connect(out dmmethodRetVal) == false)
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.LogEvent("Unable to Open Database", out logmethodRetVal);
                    return false;
                }
                // The key is the record ID, not the IVRLine number used by the other line methods.
                parms.Add("CtLineID", ctLineID);
                // This request is made as AsDataSet with table name "CtLines", but the method
                // reads nothing from DataSetOut.
                if (base.ProcessRequest("CtLineDelete", parms,
                    Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet,
                    "CtLines", ref slRet, out dmmethodRetVal) == false)
                {
                    _log.LogEvent("DeleteLine Failed ", out logmethodRetVal);
                    base.Disconnect(out dmmethodRetVal);
                    // Every failed request maps to DeleteFailed; no RETURN_VALUE is consulted.
                    ret = enumReturn.DeleteFailed;
                    retboo = false;
                }
                else
                {
                    // True as soon as ProcessRequest succeeds; NonQueryOut is not checked, so a
                    // call that matched no row also counts as success.
                    retboo = true;
                }
                //*******************************************************************
            }
            catch (Exception Ex)
            {
                _log.LogEvent(Ex, out logmethodRetVal);
                ret = enumReturn.Unknown;
                retboo = false;
            }
            finally
            {
                // Final Disconnect can still override a successful delete with false and Unknown.
                if (base.Disconnect(out dmmethodRetVal) == false)
                {
                    ret = enumReturn.Unknown;
                    retboo = false;
                }
            }
            return retboo;
        }

        /// <summary>
        /// Sends the same four values as AddLine to CtLineUpdateRefID and follows the same flow,
        /// with its own return-code table. Success needs at least one affected row.
        /// </summary>
        public bool UpdateLineRefID(int iVRLine, string dN, string extension, string refID, out CTIMain.enumReturn ret)
        {
			//*******************************************************************
			Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
			ret = enumReturn.NoError;
			//*******************************************************************
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
			SortedList slRet = new SortedList(new CaseInsensitiveComparer());
			SortedList parms = new SortedList();
			bool retboo = false;
			//*******************************************************************
			try
			{
				//*******************************************************************
				if (base.Connect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.DBConnectionFailed;
					// Marks the shared log's Source for this method; it is not restored
					// afterwards.
					_log.Source = "CTI.UpdateLineRefID";
					_log.LogEvent("Unable to Open Database", out logmethodRetVal);
					return false;
				}
				parms.Add("IVRLine", iVRLine);
				parms.Add("DN", dN);
				parms.Add("Extension", extension);
				parms.Add("RefID", refID);
				// Identified by IVRLine, DN and Extension together with the new RefID; which
				// columns act as the key is decided by the procedure.
				if (base.ProcessRequest("CtLineUpdateRefID", parms,
								Norbevik.Core.DataManager.DataMain.DataReturn.AsNonQuery,
								String.Empty, ref slRet, out dmmethodRetVal) == false)
				{
					// check return value
					if (slRet.Contains("RETURN_VALUE"))
					{
						switch (slRet["RETURN_VALUE"].ToString())
						{
							// Both -101 and -103 map to InvalidParameters, so callers cannot tell
							// these two codes apart from ret.
							case "-101":
								ret = enumReturn.InvalidParameters;
								break;
							case "-103":
								ret = enumReturn.InvalidParameters;
								break;
							default:
								ret = enumReturn.Unknown;
								break;
						}
					}
					base.Disconnect(out dmmethodRetVal);
					retboo = false;
				}
				else
				{
					// Zero affected rows, for example when no line matched, returns false with ret
					// left at NoError.
					int intRowsReturn = base.NonQueryOut;
					if (intRowsReturn > 0)
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = true;
					}
					else
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = false;
					}
				}
				//*******************************************************************
			}
			catch (Exception Ex)
			{
				_log.LogEvent(Ex, out logmethodRetVal);
				ret = enumReturn.Unknown;
				retboo = false;
			}
			finally
			{
				if (base.Disconnect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.Unknown;
					retboo = false;
				}
			}
			return retboo;
        }
        //*******************************************************************
        #endregion
        //*******************************************************************
        #region Public Methods - CALL
        public bool AddCall(int iVRLine, string dN, string extension,
							string refID, CtCall callData, out CTIMain.enumReturn ret)
        {
			//*******************************************************************
			Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
			// Inserts one call row via CtCallsAdd. Line identity and RefID come from the
			// arguments, and the rest comes from callData, which must not be null because its
			// fields are read directly.
			ret = enumReturn.NoError;
			//*******************************************************************
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
			SortedList slRet = new SortedList(new CaseInsensitiveComparer());
			SortedList parms = new SortedList();
			bool retboo = false;
			//*******************************************************************
			try
			{
				//*******************************************************************
				if (base.Connect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.DBConnectionFailed;
					// Sets the shared log's Source; it remains set for later calls on this object.
					_log.Source = "CTI.AddCall";
					_log.LogEvent("Unable to Open Database", out logmethodRetVal);
					return false;
				}
				parms.Add("IVRLine", iVRLine);
				parms.Add("DN", dN);
				parms.Add("Extension", extension);
				parms.Add("RefID", refID);
				parms.Add("ANI", callData.ANI);
				// Each of the four dates below is sent only when it is later than
				// DateTime.MinValue.AddYears(1899), which is 1900-01-01 00:00:00. Anything else,
				// including the default MinValue, is sent as one second earlier, 1899-12-31
				// 23:59:59, so an unset date becomes that fixed placeholder.
				parms.Add("DNIS", callData.DNIS);
				//*********************
				if (callData.IVRStart > DateTime.MinValue.AddYears(1899))
					{ parms.Add("IVRStart", callData.IVRStart); }
				else
					{ parms.Add("IVRStart", DateTime.MinValue.AddYears(1899).AddSeconds(-1)); }
				//*********************
				if (callData.IVREnd > DateTime.MinValue.AddYears(1899))
					{ parms.Add("IVREnd", callData.IVREnd); }
				else
					{ parms.Add("IVREnd", DateTime.MinValue.AddYears(1899).AddSeconds(-1)); }
				//*********************
				parms.Add("TransferNumber", callData.TransferNumber);
				// TransferNumber and AppServiceType pass through as given, with no check or
				// trimming.
				parms.Add("AppServiceType", callData.AppServiceType);
				//*********************
				if (callData.AgentStart > DateTime.MinValue.AddYears(1899))
					{ parms.Add("AgentStart", callData.AgentStart); }
				else
					{ parms.Add("AgentStart", DateTime.MinValue.AddYears(1899).AddSeconds(-1)); }
				//*********************
				if (callData.AgentEnd > DateTime.MinValue.AddYears(1899))
					{ parms.Add("AgentEnd", callData.AgentEnd); }
				else
					{ parms.Add("AgentEnd", DateTime.MinValue.AddYears(1899).AddSeconds(-1)); }
				//*********************
				parms.Add("AgentID", callData.AgentID);
				// AgentID and AgentMachine pass through unchanged, including empty strings.
				parms.Add("AgentMachine", callData.AgentMachine);
				//*********************
				parms.Add("Data1", callData.Data1);
				parms.Add("Data2", callData.Data2);
				parms.Add("Data3", callData.Data3);
				parms.Add("Data4", callData.Data4);
				parms.Add("Data5", callData.Data5);
				parms.Add("Data6", callData.Data6);
				parms.Add("Data7", callData.Data7);
				parms.Add("Data8", callData.Data8);
				//*********************
				if (base.ProcessRequest("CtCallsAdd", parms,
									Norbevik.Core.DataManager.DataMain.DataReturn.AsNonQuery,
									String.Empty, ref slRet, out dmmethodRetVal) == false)
				{
					// check return value
					if (slRet.Contains("RETURN_VALUE"))
					{
						// RETURN_VALUE is present only if the data layer put it in slRet; without
						// it ret stays NoError and the method still returns false.
						switch (slRet["RETURN_VALUE"].ToString())
						{
							// Here -103 means NoLineRecord, though the same code means
							// InvalidLineID in AddLine and NoRefIDForCall in GetCall.
							case "-103":
								ret = enumReturn.NoLineRecord;
								break;
							// Only AddCall maps -104.
							case "-104":
								ret = enumReturn.NoRefIDForCall;
								break;
							default:
								ret = enumReturn.Unknown;
								break;
						}
					}
					base.Disconnect(out dmmethodRetVal);
					retboo = false;
				}
				else
				{
					// A successful request that affects no row is still reported as false with
					// NoError.
					int intRowsReturn = base.NonQueryOut;
					if (intRowsReturn > 0)
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = true;
					}
					else
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = false;
					}
				}
				//*******************************************************************
			}
			catch (Exception Ex)
			{
				// A null callData ends here as a NullReferenceException, reported to the caller as
				// Unknown.
				_log.LogEvent(Ex, out logmethodRetVal);
				ret = enumReturn.Unknown;
				retboo = false;
			}
			finally
			{
				// As in the other methods, a failing final Disconnect overrides the result.
				if (base.Disconnect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.Unknown;
					retboo = false;
				}
			}
			return retboo;
		}

        /// <summary>
        /// Renames a call reference from oldRefID to newRefID through CtCallsUpdateRefID. It
        /// returns true only when at least one row changed and the final Disconnect succeeds.
        /// </summary>
        public bool UpdateRefID(string oldRefID, string newRefID, out CTIMain.enumReturn ret)
        {
			//*******************************************************************
			Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
			ret = enumReturn.NoError;
			//*******************************************************************
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
			SortedList slRet = new SortedList(new CaseInsensitiveComparer());
			SortedList parms = new SortedList();
			bool retboo = false;
			//*******************************************************************
			try
			{
				//*******************************************************************
				if (base.Connect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.DBConnectionFailed;
					_log.Source = "CTI.UpdateRefID";
					_log.LogEvent("Unable to Open Database", out logmethodRetVal);
					return false;
				}
				// Parameter names must match the procedure: "RefID" carries the new value and
				// "OldRefID" the one to replace.
				parms.Add("RefID", newRefID);
				parms.Add("OldRefID", oldRefID);
				if (base.ProcessRequest("CtCallsUpdateRefID", parms,
								Norbevik.Core.DataManager.DataMain.DataReturn.AsNonQuery,
								String.Empty, ref slRet, out dmmethodRetVal) == false)
				{
					// check return value
					if (slRet.Contains("RETURN_VALUE"))
					{
						// Both -101 and -103 become NoRefIDForCall, so the two codes are
						// indistinguishable to callers.
						switch (slRet["RETURN_VALUE"].ToString())
						{
							case "-101":
								ret = enumReturn.NoRefIDForCall;
								break;
							case "-103":
								ret = enumReturn.NoRefIDForCall;
								break;
							default:
								ret = enumReturn.Unknown;
								break;
						}
					}
					base.Disconnect(out dmmethodRetVal);
					retboo = false;

				}
				else
				{
					// Zero affected rows, such as an oldRefID that matches nothing without a
					// return code, gives false with NoError.
					int intRowsReturn = base.NonQueryOut;
					if (intRowsReturn > 0)
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = true;
					}
					else
					{
						base.Disconnect(out dmmethodRetVal);
						retboo = false;
					}
				}
				//*******************************************************************
			}
			catch (Exception Ex)
			{
				_log.LogEvent(Ex, out logmethodRetVal);
				ret = enumReturn.Unknown;
				retboo = false;
			}
			finally
			{
				if (base.Disconnect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.Unknown;
					retboo = false;
				}
			}
			return retboo;
        }

		/// <summary>
		/// Convenience overload that passes a null extension to the full GetCall.
		/// </summary>
		public bool GetCall(int iVRLine, string refID, out CtCall callData,
							out CTIMain.enumReturn ret)
		{
			// Whatever the data layer does with a null Extension value decides how this overload
			// filters.
			return GetCall(iVRLine, refID, null, out callData, out ret);
		}

		/// <summary>
		/// Reads the call for an IVRLine and RefID, optionally narrowed by extNo, into a fresh
		/// CtCall. callData is created first, so callers never get null, but on failure or no rows
		/// it holds only defaults.
		/// </summary>
		public bool GetCall(int iVRLine, string refID, string extNo, out CtCall callData,
							out CTIMain.enumReturn ret)
		{
			//*******************************************************************
			callData = new CtCall();
			// ret is NoError until a failure overwrites it.
			ret = enumReturn.NoError;
			//*******************************************************************
			Norbevik.Core.DataManager.Log.enumReturn logmethodRetVal = new Norbevik.Core.DataManager.Log.enumReturn();
			Norbevik.Core.DataManager.DataMain.dmEnumReturn dmmethodRetVal = new Norbevik.Core.DataManager.DataMain.dmEnumReturn();
			SortedList slRet = new SortedList(new CaseInsensitiveComparer());
			SortedList parms = new SortedList();
			bool retboo = false;
			//*******************************************************************
			try
			{
				//*******************************************************************
				if (base.Connect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.DBConnectionFailed;
					_log.LogEvent("Unable to Open Database", out logmethodRetVal);
					return false;
				}
				parms.Add("IVRLine", iVRLine);
				parms.Add("RefID", refID);
				// extNo is added even when null, so "Extension" is always among the parameters.
				parms.Add("Extension", extNo);
				// "CtCall" is the table name passed to the data layer for the result set.
				if (base.ProcessRequest("CtCallsGet", parms,
									Norbevik.Core.DataManager.DataMain.DataReturn.AsDataSet,
									"CtCall", ref slRet, out dmmethodRetVal) == false)
				{
					// check return value
					if (slRet.Contains("RETURN_VALUE"))
					{
						// Only -103 is recognised, as NoRefIDForCall; other codes become Unknown.
						switch (slRet["RETURN_VALUE"].ToString())
						{
							case "-103":
								ret = enumReturn.NoRefIDForCall;
								break;
							default:
								ret = enumReturn.Unknown;
								break;
						}
					}
					base.Disconnect(out dmmethodRetVal);
					retboo = false;
				}
				else
				{
					// Every row is copied into the same object, so with several matching rows the
					// last one wins. With no rows callData stays at its defaults and the method
					// still returns true.
					foreach (DataRow dr in base.DataSetOut.Tables[0].Rows)
					{
						// Each numeric and date field has its own try, so an empty or DBNull
						// column leaves that field at 0 or DateTime.MinValue. The 1899-12-31
						// 23:59:59 placeholder that AddCall writes comes back as a real date, not
						// as MinValue.
						try { callData.LineID = Convert.ToInt32(dr["CtLineID"].ToString().Trim()); }
						catch { }
						try { callData.IVRLine = Convert.ToInt32(dr["IVRLine"].ToString().Trim()); }
						catch { }
						callData.RefID = dr["RefID"].ToString().Trim();
						callData.ANI = dr["ANI"].ToString().Trim();
						callData.DNIS = dr["DNIS"].ToString().Trim();
						// The date is parsed from text in the current culture, so a format
						// mismatch silently leaves the default.
						try { callData.IVRStart = Convert.ToDateTime(dr["IVRStart"].ToString().Trim()); }
						catch { }
						try { callData.IVREnd = Convert.ToDateTime(dr["IVREnd"].ToString().Trim()); }
						catch { }
						try { callData.AgentStart = Convert.ToDateTime(dr["AgentStart"].ToString().Trim()); }
						catch { }
						callData.TransferNumber = dr["TransferNumber"].ToString().Trim();
						callData.AppServiceType = dr["AppServiceType"].ToString().Trim();
						try { callData.AgentEnd = Convert.ToDateTime(dr["AgentEnd"].ToString().Trim()); }
						catch { }
						callData.AgentID = dr["AgentID"].ToString().Trim();
						callData.AgentMachine = dr["AgentMachine"].ToString().Trim();
						callData.Data1 = dr["Data1"].ToString().Trim();
						callData.Data2 = dr["Data2"].ToString().Trim();
						callData.Data3 = dr["Data3"].ToString().Trim();
						callData.Data4 = dr["Data4"].ToString().Trim();
						callData.Data5 = dr["Data5"].ToString().Trim();
						callData.Data6 = dr["Data6"].ToString().Trim();
						callData.Data7 = dr["Data7"].ToString().Trim();
						callData.Data8 = dr["Data8"].ToString().Trim();
						try { callData.InsertDate = Convert.ToDateTime(dr["InsertDate"].ToString().Trim()); }
						catch { }
						try { callData.UpdateDate = Convert.ToDateTime(dr["UpdateDate"].ToString().Trim()); }
						catch { }
					}
					// True means the request succeeded, not that a call was found; check RefID or
					// LineID to tell an empty result.
					retboo = true;
				}
				//*******************************************************************
			}
			catch (Exception Ex)
			{
				_log.LogEvent(Ex, out logmethodRetVal);
				ret = enumReturn.Unknown;
				retboo = false;
			}
			finally
			{
				// A failing final Disconnect reports false with Unknown, even though callData may
				// already hold a row.
				if (base.Disconnect(out dmmethodRetVal) == false)
				{
					ret = enumReturn.Unknown;
					retboo = false;
				}
			}
			// The bool and ret are the only signals; callData is always an object, never null.
			return retboo;
		}
        //*******************************************************************
        #endregion
        //*******************************************************************
    }
    //*******************************************************************
}
//*******************************************************************
