/*
 * Manages inspector records through the inherited DataMain data layer, encrypting host passwords
 * and PINs on the way in and decrypting them on the way out. Each data method opens a connection,
 * sends one named request with a SortedList of parameters, maps the result onto enumReturn and
 * disconnects in a finally block. PIN validation reuses GetInspectors instead of querying
 * directly. All methods share one Log created by the constructor, which Dispose releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.Inspector
{
    public class InspectorMain : DataMain
    {
        #region Constants and Enums

        /// <summary>
        /// Reported through out parameters next to the bool result; a false return with NoError is
        /// possible, for example when a request succeeds but affects no rows.
        /// </summary>
        public enum enumReturn
        {
            NoError = 0,
            NoItems = 1,
            UpdateFailed = 2,
            DeleteFailed = 3,
            DBConnectionFailed = 4,
            PINAlreadyExists = 5,
            LastNameAlreadyExists = 6,
            Unknown = 7
        }
        /// <summary>
        /// Used as the key for both Crypto.EncryptDES in AddInspector and Crypto.DecryptDES in
        /// GetInspectors, so values written by one are decoded with the same key by the other.
        /// </summary>
        private const string _key = "CHANGEME";

        #endregion Constants and Enums

        #region Variables

        private Log _log;
        private int _sessionID;
        #endregion Variables

        #region Constructors And Destructors

        /// <summary>
        /// Exceptions during log setup are caught, logged if the Log already exists, and reported
        /// as Unknown in retVal; the Log constructor's own retLog result is not checked.
        /// </summary>
        public InspectorMain(int sessionID, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            Log.enumReturn retLog;

            try
            {
                _sessionID = sessionID;
                _log = new Log(out retLog);
                _log.SessionID = sessionID;
                _log.Source = "solreLin";
                _log.ServiceType = "Core";

                retVal = enumReturn.NoError;
            }
            catch (Exception e)
            {
                if (_log != null)
                    _log.LogDebug(e, out retLog);
                retVal = enumReturn.Unknown;
            }
        }

        /// <summary>
        /// Exceptions from disposing the log are swallowed, and GC.SuppressFinalize runs in finally
        /// so the finalizer does not call Dispose again after an explicit call.
        /// </summary>
        public override void Dispose()
        {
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
                GC.SuppressFinalize(this);
            }
        }

        ~InspectorMain()
        {
            this.Dispose();
        }

        #endregion Constructors And Destructors

        #region Methods

        /// <summary>
        /// Writes one inspector through the InspectorAddItem request; success needs the request to
        /// succeed and report at least one affected row.
        /// </summary>
        public bool AddInspector(Inspector inspector, string serviceType, out enumReturn ret)
        {
            Log.enumReturn retLog;
            ret = enumReturn.NoError;

            DataMain.dmEnumReturn retDM = DataMain.dmEnumReturn.NoError;

            // Case-insensitive so the RETURN_VALUE lookup below matches whatever casing the data
            // layer uses for output names.
            SortedList outParams = new SortedList(new CaseInsensitiveComparer());

            // Keys are kept sorted by the default comparer rather than in insertion order, and
            // adding the same key twice throws.
            SortedList xParams = new SortedList();
            bool bRet = false;


            try
            {
                if (!base.Connect(out retDM))
                {
                    ret = enumReturn.DBConnectionFailed;
                    // Source is changed on the shared log and not restored, so later entries from
                    // this instance also carry this value.
                    _log.Source = "Inspector.AddInspector";
                    _log.LogEvent("Unable to Open Database", out retLog);
                    return false;

                }
                xParams.Add("inspectorID", inspector.InspectorID);
                xParams.Add("serviceType", serviceType);
                xParams.Add("lastName", inspector.LastName);
                xParams.Add("firstName", inspector.FirstName);
                xParams.Add("initials", inspector.Initials);
                xParams.Add("hostUserID", inspector.HostUserID);
                // Only HostPassword and Pin are encrypted; the other fields are sent as they are.
                xParams.Add("hostPassword", Crypto.EncryptDES(_key, inspector.HostPassword));
                xParams.Add("pin", Crypto.EncryptDES(_key, inspector.Pin));

                if (!base.ProcessRequest("InspectorAddItem", xParams, DataReturn.AsNonQuery, "Holiday", ref outParams, out retDM))
                {
                    ret = enumReturn.Unknown;
                    // The request's return code picks the reason: "-104" gives
                    // LastNameAlreadyExists, "-105" gives PINAlreadyExists, and any other code or
                    // a missing RETURN_VALUE leaves Unknown.
                    if (outParams.Contains("RETURN_VALUE"))
                        switch (outParams["RETURN_VALUE"].ToString())
                        {
                            case "-104":
                                ret = enumReturn.LastNameAlreadyExists;
                                break;
                            case "-105":
                                ret = enumReturn.PINAlreadyExists;
                                break;
                            default:
                                ret = enumReturn.Unknown;
                                break;
                        }

                    base.Disconnect(out retDM);
                    bRet = false;

                }
                else
                {
                    int recordsAffected = base.NonQueryOut;

                    // Zero or fewer affected rows yields false while ret stays NoError, so callers
                    // must check the bool and not only ret.
                    if (recordsAffected > 0)
                    {
                        base.Disconnect(out retDM);
                        bRet = true;

                    }
                    else
                    {
                        base.Disconnect(out retDM);
                        bRet = false;

                    }
                }
            }
            catch (Exception e)
            {
                _log.LogEvent(e, out retLog);
                ret = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                // The finally block runs on every exit, including the early return after a failed
                // Connect, so a false result from Disconnect here turns any outcome into false
                // with Unknown, even DBConnectionFailed.
                if (!base.Disconnect(out retDM))
                {
                    ret = enumReturn.Unknown;
                    bRet = false;

                }
            }


            return bRet;

        }
        /// <summary>
        /// Replaces the caller's list with a new one first, so after a failure the caller holds an
        /// empty or partly filled list rather than its original.
        /// </summary>
        public bool GetInspectors(string serviceType, ref List<Inspector> inspectors, out enumReturn ret)
        {
            ret = enumReturn.NoError;

            Log.enumReturn retLog;
            DataMain.dmEnumReturn retDM = DataMain.dmEnumReturn.NoError;
            SortedList outParams = new SortedList(new CaseInsensitiveComparer());

            SortedList xParams = new SortedList();

            inspectors = new List<Inspector>();

            bool bRet = false;


            try
            {
                if (!base.Connect(out retDM))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.LogEvent("Unable to Open Database", out retLog);
                    return false;
                }
                xParams.Add("serviceType", serviceType);


                if (!base.ProcessRequest("InspectorGetItems", xParams, DataReturn.AsDataSet, "Holiday", ref outParams, out retDM))
                {
                    ret = enumReturn.Unknown;
                    _log.LogEvent("GetInspectors Failed ", out retLog);
                    base.Disconnect(out retDM);
                    bRet = false;
                }
                else
                {
                    // Only the first table of the returned DataSet is read, and each row becomes
                    // one Inspector with trimmed text fields.
                    foreach (DataRow dtr in base.DataSetOut.Tables[0].Rows)
                    {
                        Inspector inspector = new Inspector();
                        // A value that does not parse as an integer throws FormatException, which
                        // the catch turns into false and Unknown, leaving the rows read so far in
                        // the list.
                        inspector.InspectorID = Convert.ToInt32(dtr["InspectorID"].ToString().Trim());
                        inspector.LastName = dtr["LastName"].ToString().Trim();
                        inspector.FirstName = dtr["FirstName"].ToString().Trim();
                        inspector.Initials = dtr["Initials"].ToString().Trim();
                        inspector.HostUserID = dtr["HostUserID"].ToString().Trim();
                        // Trimming happens before decryption, which reverses the encryption
                        // applied in AddInspector with the same key.
                        inspector.HostPassword = Crypto.DecryptDES(_key, dtr["HostPassword"].ToString().Trim());
                        inspector.Pin = Crypto.DecryptDES(_key, dtr["Pin"].ToString().Trim());
                        inspectors.Add(inspector);

                    }

                    bRet = true;
                }
            }
            catch (Exception e)
            {
                _log.LogEvent(e, out retLog);
                ret = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                if (!base.Disconnect(out retDM))
                {
                    ret = enumReturn.Unknown;
                    bRet = false;
                }
            }


            return bRet;
        }
        /// <summary>
        /// Finds an inspector by PIN by loading every inspector for the service type and comparing
        /// decrypted PINs in memory with case-sensitive ordinal string equality.
        /// </summary>
        public bool ValidateInspectorPIN(string pin, string serviceType, ref Inspector inspector, out enumReturn ret)
        {

            Log.enumReturn retLog;
            ret = enumReturn.NoError;

            bool bRet = false;
            try
            {
                List<Inspector> inspectors = new List<Inspector>();
                // ret comes straight from GetInspectors, so a load failure keeps its reason, while
                // a successful load with no matching PIN returns false with ret still NoError and
                // inspector left unchanged.
                if (GetInspectors(serviceType, ref inspectors, out ret))
                {
                    foreach (Inspector i in inspectors)
                    {
                        // The first inspector with an equal PIN wins; later ones with the same PIN
                        // are never checked.
                        if (pin == i.Pin)
                        {
                            bRet = true;
                            inspector = i;
                            break;
                        }
                    }
                }
                else
                {
                    bRet = false;

                }
            }
            catch (Exception e)
            {
                _log.LogEvent(e, out retLog);
                ret = enumReturn.Unknown;
                bRet = false;
            }







            return bRet;
        }
        /// <summary>
        /// Deletes by inspectorID through the InspectorDeleteItem request; as in AddInspector,
        /// success needs at least one affected row, so an ID that matches nothing returns false
        /// with ret NoError.
        /// </summary>
        public bool DeleteInspector(int inspectorID, string serviceType, out enumReturn ret)
        {
            ret = enumReturn.NoError;
            Log.enumReturn retLog;

            DataMain.dmEnumReturn retDM = DataMain.dmEnumReturn.NoError;
            SortedList outParams = new SortedList(new CaseInsensitiveComparer());

            SortedList xParams = new SortedList();
            bool bRet = false;


            try
            {
                if (!base.Connect(out retDM))
                {
                    ret = enumReturn.DBConnectionFailed;
                    _log.LogEvent("Unable to Open Database", out retLog);
                    return false;
                }
                xParams.Add("inspectorID", inspectorID);

                if (!base.ProcessRequest("InspectorDeleteItem", xParams, DataReturn.AsNonQuery, "Holiday", ref outParams, out retDM))
                {
                    ret = enumReturn.Unknown;
                    _log.LogEvent("DeleteInspector Failed ", out retLog);
                    base.Disconnect(out retDM);
                    bRet = false;
                }
                else
                {
                    int recordsAffected = base.NonQueryOut;
                     
                    if (recordsAffected > 0)
                    {
                        base.Disconnect(out retDM);
                        bRet = true;

                    }
                    else
                    {
                        base.Disconnect(out retDM);
                        bRet = false;

                    }
                }
            }
            catch (Exception e)
            {
                _log.LogEvent(e, out retLog);
                ret = enumReturn.Unknown;
                bRet = false;
            }
            finally
            {
                // As in AddInspector, a failing Disconnect here overrides the result with false
                // and Unknown.
                if (!base.Disconnect(out retDM))
                {
                    ret = enumReturn.Unknown;
                    bRet = false;

                }
            }


            return bRet;

        }
        #endregion Methods
    }
}
