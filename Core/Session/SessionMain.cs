/*
 * Manages one user's login and the database session built on it. UserLogin and SystemLogin both go
 * through Login, which fills the user fields. StartSession needs that login: it makes a new
 * security token, looks up the portal, inserts a session row and keeps the returned session ID.
 * UpdateSession, ValidateSession and EndSession then work from the token, and BuildUpSession
 * reloads a stored session by ID. Each database method connects, runs named procedures through the
 * inherited ProcessRequest, reads DataRowsOut, DataSetOut or XmlOut, and disconnects in a finally
 * block. Results come back as a bool plus an enumReturn code.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using System.Data;
using System.Xml;

using Norbevik.Core.DataManager;
using Norbevik.Core.Security;

namespace Norbevik.Core.Session
{
    /// <summary>
    /// Holds one user's login and at most one open session in its fields. Connect, ProcessRequest,
    /// Reset, Disconnect and the result properties are inherited from DataMain.
    /// </summary>
    [Serializable]
    public class SessionMain : DataMain
    {
        /// <summary>
        /// Result codes run in sequence from NoError = 0, so InitFailed is 1 and InvalidServiceType
        /// is 11. Unknown is set apart at 99. The methods here return Unknown for any caught
        /// exception and whenever the final Disconnect fails.
        /// </summary>
        public enum enumReturn
        {
            NoError = 0,
            InitFailed = enumReturn.NoError + 1,
            ConnectionFailed = enumReturn.InitFailed + 1,
            DBResetFailed = enumReturn.ConnectionFailed + 1,
            DBStoredProcFailed = enumReturn.DBResetFailed + 1,
            NotAuthenticated = enumReturn.DBStoredProcFailed + 1,
            CryptoError = enumReturn.NotAuthenticated + 1,
            InvalidPortal = enumReturn.CryptoError + 1,
            InvalidSession = enumReturn.InvalidPortal + 1,
            InvalidUser = enumReturn.InvalidSession + 1,
            SecurityError = enumReturn.InvalidUser + 1,
            InvalidServiceType = enumReturn.SecurityError + 1,

            Unknown = 99
        }

        #region Properties

        /// <summary>
        /// Zero means no session is held, and EndSession branches on that. StartSession and
        /// BuildUpSession set it, and a successful EndSession resets it to 0.
        /// </summary>
        private int mSessionID;
        /// <summary>
        /// Comes from the first PortalGetItem row in StartSession or from the stored session row.
        /// EndSession clears it.
        /// </summary>
        private int mPortalID;
        // Optional as some webusers will not have a group
        private int mGroupID;
        /// <summary>
        /// Set by Login or BuildUpSession. StartSession sends it to SessionAddItem as text.
        /// </summary>
        private int mUserID;
        private string mUserName;
        /// <summary>
        /// Per-session token. StartSession replaces it on every call, and KillSession and the short
        /// UpdateSession use it as the key. It is null after a successful EndSession.
        /// </summary>
        private string mSecurityHash;
        /// <summary>
        /// Comes from the authentication object at login or from the stored session. StartSession
        /// uses it as the seed for each new session token.
        /// </summary>
        private string mUserHash;
        /// <summary>
        /// Filled only while empty, by StartSession or SystemLogin. BuildUpSession overwrites it
        /// with the stored host name.
        /// </summary>
        private string mHostName;
        /// <summary>
        /// Set only when StartSession succeeds or BuildUpSession loads a session. EndSession sends
        /// it with the token to KillSession.
        /// </summary>
        private string mServiceType; // IVR, CC, WEB, CTI etc...
        /// <summary>
        /// Kept as text: the int from StartSession and the Int16 from a stored session are both
        /// converted.
        /// </summary>
        private string mIvrLine;
        private string mIPAddress;
        /// <summary>
        /// StartSession and the short UpdateSession refuse to run while this is false. Login copies
        /// it from the authentication result, and BuildUpSession sets it once the user lookup
        /// succeeds.
        /// </summary>
        private bool mIsAuthenticated;
        /// <summary>
        /// Together with mGroup, filled by UserGroup. When several group rows come back, the last
        /// row's values are the ones kept.
        /// </summary>
        private int mWeight;

        private string mGroup;

        /// <summary>
        /// Created in both constructors and used by every catch block to record failures. Dispose
        /// releases it and sets it to null.
        /// </summary>
        private Log mLog;
        /// <summary>
        /// One shared slot for the result of every log call; each call overwrites it.
        /// </summary>
        private Log.enumReturn mLogRet;

        /// <summary>
        /// Read-only views of the fields. State changes only through the login and session methods
        /// below.
        /// </summary>
        public int SessionID { get { return mSessionID; } }
        public int PortalID { get { return mPortalID; } }
        public int GroupID { get { return mGroupID; } }
        public int Weight { get { return mWeight; } }
        public string Group { get { return mGroup; } }
        public int UserID { get { return mUserID; } }
        public string UserName { get { return mUserName; } }
        public string SecurityHash { get { return mSecurityHash; } }
        public string UserHash { get { return mUserHash; } }
        public string ServiceType { get { return mServiceType; } }
        public string IvrLine { get { return mIvrLine; } }
        public string IPAddress { get { return mIPAddress; } }
        public bool IsAuthenticated { get { return mIsAuthenticated; } }

        #endregion

        /// <summary>
        /// Builds an empty object with no session. The usual order is UserLogin or SystemLogin,
        /// then StartSession. The code is NoError unless setting up the log throws, which gives
        /// InitFailed.
        /// </summary>
        public SessionMain(out enumReturn retValSession)
        {
            mSessionID = 0;
            try
            {
                mLog = new Log(out mLogRet);
                mLog.Source = "mileTix Main";
                mLog.ServiceType = "Core";

                retValSession = enumReturn.NoError;
            }
            catch (Exception Exp)
            {
                mLog.LogEvent(Exp, out mLogRet);
                retValSession = enumReturn.InitFailed;
            }
        }

        /// <summary>
        /// Loads an existing session and its user into this object. mSessionID is assigned before
        /// loading, so it keeps the requested ID even when loading fails.
        /// </summary>
        public SessionMain(int sesssionID, out enumReturn retValSession)
        {
            mSessionID = sesssionID;

            try
            {
                mLog = new Log(out mLogRet);
                mLog.Source = "mileTix Main";
                mLog.ServiceType = "Core";

                // Any failure inside BuildUpSession, such as no row, several rows or an unknown
                // user, becomes InitFailed. BuildUpSession opens and closes its own connection.
                if (BuildUpSession(sesssionID))
                    retValSession = enumReturn.NoError;
                else
                    retValSession = enumReturn.InitFailed;

            }
            catch (Exception Exp)
            {
                mLog.LogEvent(Exp, out mLogRet);
                retValSession = enumReturn.InitFailed;
            }

        }

        /// <summary>
        /// Releases only the log here. Exceptions from disposing it are swallowed, and
        /// SuppressFinalize stops the finalizer from running Dispose again after an explicit call.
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
            }
            catch { }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Runs Dispose for objects that were never disposed explicitly.
        /// </summary>
        ~SessionMain()
        {
            Dispose();
        }

        #region Tunnel in Functions

        // These functions are purely to save me having to open a connection
        // to both DataMain and Login/Logout.  Initially you only Connect/Disconnect once

        public virtual bool StartSession(string portalType, string serviceType, out enumReturn retValSession)
        {
            return (StartSession(portalType, serviceType, null, 0, out retValSession));
        }

        /// <summary>
        /// Opens a new database session for the logged-in user and returns true only when
        /// SessionAddItem hands back a sessionID. Without a prior successful login it returns false
        /// with NotAuthenticated. The steps run in order: new token, connect, portal lookup, Reset,
        /// session insert. The first failure skips the rest and leaves its own code.
        /// </summary>
        public virtual bool StartSession(string portalType, string serviceType, string description, int ivrLine, out enumReturn retValSession)
        {
            dmEnumReturn dmRet = 0;
            DataRow dataRow;
            bool passed = false;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                if (mIsAuthenticated)
                {
                    dmRet = 0;
                    passed = true;

                    Crypto securityObj;
                    Crypto.enumReturn cryptoRet;

                    SortedList input = new SortedList();
                    // The case-insensitive comparer lets lookups such as output["RETURN_VALUE"]
                    // and output["sessionID"] match regardless of key casing.
                    SortedList output = new SortedList(new CaseInsensitiveComparer());

                    // Create security hash for each session
                    securityObj = new Crypto(out cryptoRet);
                    // A fresh GUID is appended to the user hash, so every call yields a different
                    // token even for the same user. The new token overwrites mSecurityHash before
                    // any database step, even if the session later fails to start.
                    if (!securityObj.CreateToken(mUserHash + Guid.NewGuid().ToString(), out mSecurityHash, out cryptoRet))
                    {
                        retValSession = enumReturn.CryptoError;
                        passed = false;
                    }

                    // After a crypto failure, passed is false, so both this branch and the else
                    // branch are skipped. The method then returns false with CryptoError.
                    if (passed && !Connect(out dmRet))
                    {
                        retValSession = enumReturn.ConnectionFailed;
                        returnValue = false;
                    }
                    else if (passed)
                    {
                        #region Source Portal ID Identification

                        input.Clear();
                        // The portal is found by its description text, so portalType must match a
                        // stored description.
                        input.Add("description", portalType);
                        output.Clear();
                        //Get Portal ID
                        if (!ProcessRequest("PortalGetItem", input, DataReturn.AsDataRows,
                            null, ref output, out dmRet))
                        {
                            mLog.LogEvent("PortalGetItem Failed Error: " + dmRet + "SPReturn: " + output["RETURN_VALUE"], out mLogRet);
                            retValSession = enumReturn.DBStoredProcFailed;
                            passed = false;
                        }

                        if (passed)
                        {
                            // Only the first row is used when several match; no rows gives
                            // InvalidPortal. The direct cast needs the PortalID column to hold an
                            // int, or the InvalidCastException ends up as Unknown.
                            DataRowCollection retVal = DataRowsOut;
                            if (retVal.Count > 0)
                            {
                                dataRow = retVal[0];
                                mPortalID = (int)dataRow["PortalID"];
                            }
                            else
                            {
                                retValSession = enumReturn.InvalidPortal;
                                passed = false;
                            }
                        }

                        // Reset runs between the portal query and the insert. If it fails, the
                        // method stops before SessionAddItem with DBResetFailed.
                        if (passed && !Reset(out dmRet))
                        {
                            retValSession = enumReturn.DBResetFailed;
                            passed = false;
                        }
                        #endregion

                        // Code Upgrades for local machine designation.
                        if (passed && mHostName == null)
                        {
                            // The machine name is looked up only once per object; a name already
                            // set by SystemLogin or BuildUpSession is kept.
                            mHostName = System.Net.Dns.GetHostName();
                        }

                        #region Insert Session into DataBase

                        if (passed)
                        {
                            input.Clear();
                            input.Add("userHash", mUserHash);
                            input.Add("userID", Convert.ToString(mUserID));
                            input.Add("IPAddress", mIPAddress);
                            input.Add("securityHash", mSecurityHash);
                            input.Add("portalID", Convert.ToString(mPortalID));
                            input.Add("description", Convert.ToString(description));
                            input.Add("serviceType", Convert.ToString(serviceType));
                            input.Add("ivrLine", Convert.ToString(ivrLine));
                            input.Add("hostName", mHostName);
                            output.Clear();
                            if (!ProcessRequest("SessionAddItem", input, DataReturn.AsNonQuery, null, ref output, out dmRet))
                            {
                                // A failed insert is classified by its procedure return code:
                                // InvalidSession keeps its own meaning, and any other code becomes
                                // DBStoredProcFailed with messageOut logged. If RETURN_VALUE is
                                // absent, calling ToString on null throws, and the catch below
                                // reports Unknown.
                                switch (Convert.ToInt32(output["RETURN_VALUE"].ToString()))
                                {
                                    case (int)SPReturn.InvalidSession:
                                        retValSession = enumReturn.InvalidSession;
                                        break;
                                    default:
                                        retValSession = enumReturn.DBStoredProcFailed;
                                        mLog.LogEvent(output["messageOut"].ToString(), out mLogRet);
                                        break;
                                }
                                passed = false;
                            }
                        }

                        if (passed) // Session Input
                        {
                            // A missing key makes the SortedList indexer return null, giving
                            // InvalidSession. By then mSecurityHash and mPortalID already hold the
                            // new values.
                            if (output["sessionID"] == null)
                            {
                                retValSession = enumReturn.InvalidSession;
                                returnValue = false;
                            }
                            else
                            {
                                // Session fields change only on this path. For example, a returned
                                // sessionID of "1057" with ivrLine 3 gives mSessionID 1057 and
                                // mIvrLine "3".
                                mSessionID = Convert.ToInt32(output["sessionID"].ToString());
                                mServiceType = serviceType;
                                mIvrLine = Convert.ToString(ivrLine);
                                returnValue = true;
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    retValSession = enumReturn.NotAuthenticated;
                    returnValue = false;
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                // Disconnect runs on every path, including the not-authenticated and
                // crypto-failure paths. If it fails, the result becomes false with Unknown, even
                // after a successful insert that has already set mSessionID.
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Ends whatever session this object holds; with mSessionID 0 that is the "nothing held"
        /// case below.
        /// </summary>
        public bool EndSession(out enumReturn retValSession)
        {
            return EndSession(mSessionID, out retValSession);
        }

        /// <summary>
        /// Decides what to end by comparing the held ID with the argument. If both are zero, or
        /// only the held ID is set, it returns false with NoError. If only the argument is set,
        /// that session is loaded into this object and then ended. If the two differ, another
        /// object ends the requested session. If they are equal, the held session is ended.
        /// </summary>
        public bool EndSession(int sessionID, out enumReturn retValSession)
        {
            dmEnumReturn dmRet = 0;
            SortedList input = new SortedList();
            SortedList output = new SortedList(new CaseInsensitiveComparer());
            bool passed = true;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                dmRet = 0;
                if (mSessionID == 0 && sessionID == 0)
                {
                    passed = false;
                }
                else if (mSessionID != 0 && sessionID == 0)
                {
                    passed = false;
                }
                else if (mSessionID == 0 && sessionID != 0)
                {
                    // Loads the requested session into this object so its token and service type
                    // can key KillSession. If loading fails, the method returns false and
                    // retValSession stays NoError.
                    passed = BuildUpSession(sessionID);
                }
                else if (mSessionID != sessionID)
                {
                    // Another session is ended through its own object; the one held here stays.
                    SessionMain other = new SessionMain(sessionID, out retValSession);
                    passed = false;
                    // The short circuit skips the second EndSession when loading failed, so
                    // retValSession keeps InitFailed. Otherwise retValSession carries the other
                    // object's result.
                    returnValue = retValSession == enumReturn.NoError && other.EndSession(out retValSession);
                    other.Dispose();
                }

                if (passed && !Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    returnValue = false;
                }

                #region Kill Session
                if (passed)
                {
                    input.Clear();
                    // The kill is keyed by the held token and service type, not by the session ID.
                    input.Add("securityHash", mSecurityHash);
                    input.Add("serviceType", mServiceType);
                    output.Clear();
                    if (!ProcessRequest("KillSession", input, DataReturn.AsNonQuery,
                                         null, ref output, out dmRet))
                    {
                        // The listed return codes have empty cases, so every failure becomes
                        // DBStoredProcFailed and messageOut is logged.
                        switch (Convert.ToInt32(output["RETURN_VALUE"].ToString()))
                        {
                            case (int)SPReturn.InvalidSession:
                                break;
                            case (int)SPReturn.InvalidSecurityHash:
                                break;
                        }
                        retValSession = enumReturn.DBStoredProcFailed;
                        mLog.LogEvent(output["messageOut"].ToString(), out mLogRet);
                        returnValue = false;
                    }
                    else
                    {
                        // Only the session fields are cleared. mUserHash, mUserID and
                        // mIsAuthenticated stay set, so StartSession can open a new session
                        // without a new login.
                        mSessionID = 0;
                        mPortalID = 0;
                        mSecurityHash = null;
                        mServiceType = null;
                        mIvrLine = null;
                        returnValue = true;
                    }
                }
                #endregion
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Adds a detail record to the held session using mSecurityHash and a null description. It
        /// refuses with NotAuthenticated before any connection is opened, and the longer overload
        /// does the connecting.
        /// </summary>
        public bool UpdateSession(string serviceType, int ivrLine, out enumReturn retValSession)
        {
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                if (mIsAuthenticated)
                {
                    returnValue = UpdateSession(mSecurityHash, serviceType, ivrLine, null, out retValSession);
                }
                else
                {
                    retValSession = enumReturn.NotAuthenticated;
                    returnValue = false;
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Adds a session detail record for any token given. This overload does not check
        /// mIsAuthenticated, and success leaves mServiceType and mIvrLine as they were.
        /// </summary>
        public bool UpdateSession(string securityHash, string serviceType, int ivrLine, string description, out enumReturn retValSession)
        {
            dmEnumReturn dmRet = 0;
            SortedList input;
            SortedList output;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                dmRet = 0;
                input = new SortedList();
                output = new SortedList(new CaseInsensitiveComparer());

                if (!Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    returnValue = false;
                }
                else
                {
                    input.Clear();
                    input.Add("securityHash", securityHash);
                    input.Add("serviceType", serviceType);
                    // The IVR line goes in as an int here, whereas StartSession sends it as text.
                    input.Add("ivrLine", ivrLine);
                    input.Add("description", Convert.ToString(description));
                    output.Clear();
                    if (!ProcessRequest("SessionDetailAddItem", input, DataReturn.AsNonQuery,
                                        null, ref output, out dmRet))
                    {
                        // None of the listed codes changes the outcome: each failure ends as
                        // DBStoredProcFailed, with messageOut logged.
                        switch (Convert.ToInt32(output["RETURN_VALUE"].ToString()))
                        {
                            case (int)SPReturn.Session_ServiceNotFound:
                                break;
                            case (int)SPReturn.Session_Dt_SessionNotFound:
                                break;
                            case (int)SPReturn.Session_DT_NotInsertUpdateType:
                                break;
                            case (int)SPReturn.InvalidSecurityHash:
                                break;
                            case (int)SPReturn.InvalidSession:
                                break;
                        }
                        retValSession = enumReturn.DBStoredProcFailed;
                        mLog.LogEvent("UpdateSession Failed with error: " + output["messageOut"].ToString(), out mLogRet);
                        returnValue = false;
                    }
                    else
                    {
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Checks any token against the database without needing a login and without changing this
        /// object's fields. It returns true only when a row comes back whose SecurityHash equals
        /// the argument exactly, using an ordinal, case-sensitive comparison.
        /// </summary>
        public bool ValidateSession(string securityHash, out enumReturn retValSession)
        {
            dmEnumReturn dmRet;
            DataRowCollection retVal;
            SortedList input;
            SortedList output;
            bool passed = true;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                dmRet = 0;
                input = new SortedList();
                output = new SortedList(new CaseInsensitiveComparer());
                //Connect to DB
                if (!Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    passed = false;
                    returnValue = false;
                }
                //Process a PROC
                if (passed)
                {
                    input.Clear();
                    input.Add("securityHash", securityHash);
                    if (!ProcessRequest("ValidateSession", input, DataReturn.AsDataRows,
                                        null, ref output, out dmRet))
                    {
                        retValSession = enumReturn.DBStoredProcFailed;
                        passed = false;
                        returnValue = false;
                    }
                }
                if (passed)
                {
                    retVal = DataRowsOut;
                    // No rows gives InvalidSession. A DBNull in SecurityHash makes the string cast
                    // throw, which ends as Unknown.
                    if (retVal.Count > 0)
                    {
                        DataRow dataRow = retVal[0];
                        if ((string)dataRow["SecurityHash"] != securityHash)
                        {
                            retValSession = enumReturn.SecurityError;
                            passed = false;
                            returnValue = false;
                        }
                    }
                    else
                    {
                        retValSession = enumReturn.InvalidSession;
                        passed = false;
                    }
                }
                if (passed)
                {
                    returnValue = true;
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the active sessions as XML, with historyYN fixed at "0". On any failure xmlOut
        /// is null.
        /// </summary>
        public bool SystemGetState(out XmlDataDocument xmlOut, out enumReturn retValSession)
        {
            dmEnumReturn dmRet;
            SortedList input;
            SortedList output;
            bool returnValue = false;
            retValSession = enumReturn.NoError;
            xmlOut = null;

            try
            {
                dmRet = 0;
                input = new SortedList();
                output = new SortedList(new CaseInsensitiveComparer());

                if (!Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    returnValue = false;
                }
                else
                {
                    input.Clear();
                    input.Add("historyYN", "0");

                    if (!ProcessRequest("ActiveSession", input, DataReturn.AsXml,
                                        null, ref output, out dmRet))
                    {
                        retValSession = enumReturn.DBStoredProcFailed;
                        returnValue = false;
                    }
                    else
                    {
                        // XmlOut is read from the base object right after the request that filled
                        // it.
                        xmlOut = XmlOut;
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                xmlOut = null;
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        // Gets the active session state as a DataSet
        public bool SystemGetStateDS(string displayLevel, out System.Data.DataSet dsOut, out enumReturn retValSession)
        {
            dmEnumReturn dmRet;
            SortedList input;
            SortedList output;
            bool returnValue = false;
            retValSession = enumReturn.NoError;
            dsOut = null;

            try
            {
                dmRet = 0;
                input = new SortedList();
                output = new SortedList(new CaseInsensitiveComparer());

                if (!Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    returnValue = false;
                }
                else
                {
                    input.Clear();
                    input.Add("historyYN", "0");
                    // displayLevel is passed to ActiveSessionDS unchanged; historyYN is again
                    // fixed at "0".
                    input.Add("displayLevel", displayLevel);

                    if (!ProcessRequest("ActiveSessionDS", input, DataReturn.AsDataSet,
                                        null, ref output, out dmRet))
                    {
                        retValSession = enumReturn.DBStoredProcFailed;
                        returnValue = false;
                    }
                    else
                    {
                        // DataSetOut holds the result of the request just run; dsOut stays null on
                        // every failure path.
                        dsOut = DataSetOut;
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                dsOut = null;
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Logs in a component as this machine. The IP recorded is the first address that DNS
        /// returns for the local host name, so address order decides which address family is used.
        /// An empty address list throws IndexOutOfRangeException, which is caught and reported as
        /// Unknown.
        /// </summary>
        public bool SystemLogin(string componentName, out enumReturn retValSession)
        {
            string hostName;
            string ip;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                hostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry heserver = System.Net.Dns.GetHostEntry(hostName);
                System.Net.IPAddress[] addresslist = heserver.AddressList;
                ip = addresslist[0].ToString();

                // A host name already held, such as one loaded by BuildUpSession, is kept.
                if (string.IsNullOrEmpty(mHostName))
                {
                    mHostName = hostName;
                }

                // systemLogin = true lets names starting with "SYS_" through, and no password is
                // sent.
                returnValue = Login(true, componentName, null, ip, out retValSession);
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Passes systemLogin = false, so Login rejects any name starting with "SYS_".
        /// </summary>
        public bool UserLogin(string userName, string password, string ip, out enumReturn retValSession)
        {
            return Login(false, userName, password, ip, out retValSession);
        }

        /// <summary>
        /// Reads the user's groups for a service type and hands the rows out through userGroups. An
        /// empty first table gives NotAuthenticated. This overload sets mGroup and mWeight but not
        /// mGroupID.
        /// </summary>
        public bool UserGroup(string userName, string serviceType, out DataSet userGroups, out enumReturn retValSession)
        {
            AuthenticationMain.enumReturn authRet = 0;
            AuthenticationMain securityObj = null;
            DataSet dsGroup = null;
            bool returnValue = false;
            userGroups = null; //do this first to ensure we don't save junk data to this param

            try
            {

                securityObj = new AuthenticationMain(out authRet);

                if (!securityObj.GetUserByServiceType(userName, serviceType, out dsGroup, out authRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
                else
                {
                    if (dsGroup.Tables[0].Rows.Count == 0)
                    {
                        retValSession = enumReturn.NotAuthenticated;
                        returnValue = false;
                    }
                    else
                    {
                        userGroups = dsGroup; //set these values

                        // Each row overwrites the previous one. For example, rows (Admin, 5) then
                        // (Ops, 10) leave mGroup "Ops" and mWeight 10.
                        foreach (DataRow dr in dsGroup.Tables[0].Rows)
                        {
                            mGroup = dr["GroupName"].ToString();
                            mWeight = Convert.ToInt32(dr["Weight"]);
                        }

                        retValSession = enumReturn.NoError;
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (securityObj != null) { securityObj.Dispose(); }
                if (dsGroup != null) { dsGroup.Dispose(); }
            }

            return returnValue;
        }

        /// <summary>
        /// Same lookup without returning the rows. This overload also stores mGroupID, and the
        /// direct cast needs the GroupID column to hold an int.
        /// </summary>
        public bool UserGroup(string userName, string serviceType, out enumReturn retValSession)
        {
            AuthenticationMain.enumReturn authRet = 0;
            AuthenticationMain securityObj = null;
            DataSet dsGroup = null;
            bool returnValue = true;

            try
            {
                securityObj = new AuthenticationMain(out authRet);

                if (!securityObj.GetUserByServiceType(userName, serviceType, out dsGroup, out authRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
                else
                {
                    if (dsGroup.Tables[0].Rows.Count == 0)
                    {
                        retValSession = enumReturn.NotAuthenticated;
                        returnValue = false;
                    }
                    else
                    {
                        foreach (DataRow dr in dsGroup.Tables[0].Rows)
                        {
                            mGroup = dr["GroupName"].ToString();
                            mGroupID = (int)dr["GroupID"];
                            mWeight = Convert.ToInt32(dr["Weight"]);
                        }

                        retValSession = enumReturn.NoError;
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (securityObj != null) { securityObj.Dispose(); }
                if (dsGroup != null) { dsGroup.Dispose(); }
            }
            return returnValue;
        }

        //Both methods (UserLogin and SystemLogin) can use low level Login to authenticate
        private bool Login(bool systemLogin, string userName, string password, string ip, out enumReturn retValSession)
        {
            AuthenticationMain.enumReturn authRet = 0;
            AuthenticationMain securityObj = null;
            bool returnValue = false;
            retValSession = enumReturn.NoError;

            try
            {
                // ToUpper makes the prefix test case-insensitive, so "sys_backup" is rejected as
                // well. A null userName throws here, which the catch reports as Unknown.
                if (!systemLogin && userName.ToUpper().StartsWith("SYS_"))
                {
                    // If its not a call from SystemLogin method then check
                    // entered user name doesn't claim to be a system account
                    retValSession = enumReturn.SecurityError;
                    returnValue = false;
                }
                else
                {
                    securityObj = new AuthenticationMain(out authRet);

                    // Only a database connection failure maps to ConnectionFailed; every other
                    // authentication failure becomes InvalidUser.
                    if (!securityObj.AuthenticateUser(userName, password, ip, out authRet))
                    {
                        if (authRet == AuthenticationMain.enumReturn.DBConnectionFailed)
                        {
                            retValSession = enumReturn.ConnectionFailed;
                        }
                        else
                        {
                            retValSession = enumReturn.InvalidUser;
                        }
                        returnValue = false;
                    }
                    else
                    {
                        // The values are copied before the finally block disposes the
                        // authentication object. mIsAuthenticated takes that object's flag instead
                        // of being set to true here.
                        mIsAuthenticated = securityObj.IsAuthenticated;
                        mGroupID = securityObj.GroupID;
                        mUserHash = securityObj.SecurityHash;
                        mUserID = securityObj.UserID;
                        mUserName = securityObj.UserName;
                        mIPAddress = ip;

                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                // The authentication object is disposed on every path, including the SYS_
                // rejection, where it is still null.
                if (securityObj != null) { securityObj.Dispose(); }
            }

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Asks GetNextWebSessionLine for a line number between minLineNumber and maxLineNumber for
        /// the service type. lineNumber stays 0 whenever the method returns false.
        /// </summary>
        public bool GetWebSessionLine(string serviceType, int minLineNumber, int maxLineNumber, out int lineNumber, out enumReturn retValSession)
        {
            dmEnumReturn dmRet;
            SortedList input;
            SortedList output;
            bool returnValue = false;
            retValSession = enumReturn.NoError;
            lineNumber = 0;

            try
            {
                dmRet = 0;
                input = new SortedList();
                output = new SortedList(new CaseInsensitiveComparer());

                if (!Connect(out dmRet))
                {
                    retValSession = enumReturn.ConnectionFailed;
                    returnValue = false;
                }
                else
                {
                    input.Clear();
                    input.Add("serviceType", serviceType);
                    input.Add("minLineNumber", minLineNumber);
                    input.Add("maxLineNumber", maxLineNumber);

                    if (!ProcessRequest("GetNextWebSessionLine", input, DataReturn.AsDataSet,
                                        null, ref output, out dmRet))
                    {
                        // An Invalid_ServiceTypeID code maps to InvalidServiceType; any other code
                        // becomes DBStoredProcFailed with messageOut logged.
                        int returnCode = Convert.ToInt32(output["RETURN_VALUE"].ToString());
                        if (returnCode == (int)SPReturn.Invalid_ServiceTypeID)
                        {
                            retValSession = enumReturn.InvalidServiceType;
                            mLog.LogEvent("SessionMain: GetWebSessionLine : InvalidServiceType", out mLogRet);
                        }
                        else
                        {
                            retValSession = enumReturn.DBStoredProcFailed;
                            mLog.LogEvent(output["messageOut"].ToString(), out mLogRet);
                        }
                        returnValue = false;
                    }
                    else
                    {
                        DataSet ds = DataSetOut;

                        // A result with no tables returns false while leaving NoError. A table
                        // with no rows makes Rows[0] throw IndexOutOfRangeException, which becomes
                        // Unknown.
                        if (ds.Tables.Count > 0)
                        {
                            DataRow dataRow = ds.Tables[0].Rows[0];
                            lineNumber = Convert.ToInt32(dataRow["WebLineNumber"]);
                            returnValue = true;
                        }
                        else { returnValue = false; }
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                retValSession = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retValSession = enumReturn.Unknown;
                    returnValue = false;
                }
            }
            return returnValue;
        }

        #region Precedure to Build up Session

        /// <summary>
        /// Reloads a stored session by ID into this object. The session fields are copied before
        /// the user lookup, so a failed lookup returns false with those fields already overwritten.
        /// It reports no result code: failures are only logged. The finally block closes the
        /// connection that GetSession opened.
        /// </summary>
        public bool BuildUpSession(int sessionID)
        {
            SessionDetails sessionDetails;
            dmEnumReturn dmRet;
            UserMain.enumReturn userRet;
            User user;

            bool returnValue = false;

            try
            {
                // GetSessions Details 
                if (GetSession(sessionID, out sessionDetails))
                {
                    // Set Session Variables
                    mSessionID = sessionDetails.SessionID;
                    mPortalID = sessionDetails.PortalID;
                    mUserID = sessionDetails.UserID;
                    mUserName = sessionDetails.UserName;
                    mSecurityHash = sessionDetails.SecurityHash;
                    mUserHash = sessionDetails.UserHash;
                    mHostName = sessionDetails.HostName;
                    mServiceType = sessionDetails.ServiceType;
                    mIvrLine = sessionDetails.IVRLine.ToString();
                    mIPAddress = sessionDetails.IPAddress;

                    // The user is looked up again by the stored UserID to get the group and to
                    // mark this object as authenticated.
                    UserMain securityObj = new UserMain(out userRet);

                    // The stored Password is already the hash: read the user's group by ID
                    if (securityObj.GetUserByID(sessionDetails.UserID, out user, out userRet) && user != null)
                    {
                        mIsAuthenticated = true;
                        mGroupID = user.GroupID;
                        returnValue = true;
                    }
                }
            }
            catch (SystemException exp)
            {
                mLog.LogEvent(exp, out mLogRet);
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    returnValue = false;
                    mLog.LogEvent("Disconnect() failed.", out mLogRet);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads one session row into a SessionDetails object. It has no try block, so exceptions
        /// reach the caller's catch. It leaves the connection open for the caller to close.
        /// </summary>
        private bool GetSession(int sessionID, out SessionDetails sessionDetails)
        {
            dmEnumReturn dmRet = 0;
            SortedList input = new SortedList();
            SortedList output = new SortedList(new CaseInsensitiveComparer());
            DataRowCollection retVal;

            bool returnValue = false;
            // Creating the object first means the out value is never null, even when the method
            // returns false.
            sessionDetails = new SessionMain.SessionDetails();

            if (!Connect(out dmRet))
            {
                returnValue = false;
                mLog.LogEvent("Failed to connect to STCore", out mLogRet);
            }
            else
            {
                input.Clear();
                input.Add("sessionID", sessionID); 
                output.Clear();

                if (!ProcessRequest("SessionGetDetails", input, DataReturn.AsDataRows, null, ref output, out dmRet))
                {
                    mLog.LogEvent("SessionGetDetails Failed Error: " + dmRet + "SPReturn: " + output["RETURN_VALUE"], out mLogRet);
                    returnValue = false;
                }
                else
                {
                    retVal = DataRowsOut;
                    // Exactly one row is required: zero or several rows return false.
                    if (retVal.Count == 1)
                    {
                        DataRow dataRow = retVal[0];

                        // These direct casts need exact column types, such as Int16 for IVRLine. A
                        // DBNull or any other type throws InvalidCastException, which
                        // BuildUpSession catches.
                        sessionDetails.ActiveYN = (bool)dataRow["ActiveYN"];
                        sessionDetails.Description = (string)dataRow["Description"];
                        sessionDetails.HostName = (string)dataRow["HostName"];
                        sessionDetails.InsertDate = (DateTime)dataRow["InsertDate"];
                        sessionDetails.IPAddress = (string)dataRow["IPAddress"];
                        sessionDetails.IVRLine = (Int16) dataRow["IVRLine"];
                        sessionDetails.Password = (string) dataRow["Password"];
                        sessionDetails.PortalID = (int)dataRow["PortalID"];
                        sessionDetails.SecurityHash = (string)dataRow["SecurityHash"];
                        sessionDetails.ServiceType = (string)dataRow["ServiceType"];
                        sessionDetails.ServiceTypeID = (int)dataRow["ServiceTypeID"];
                        sessionDetails.SessionDetailID = (int)dataRow["SessionDetailID"];
                        sessionDetails.SessionID = (int)dataRow["SessionID"];
                        sessionDetails.UserHash = (string) dataRow["UserHash"];
                        sessionDetails.UserID = (int)dataRow["UserID"];
                        sessionDetails.UserName = (string)dataRow["UserName"];
                        // An empty DeleteDate comes back as DBNull, whose text is empty, so
                        // TryParse fails and sets DeleteDate to DateTime.MinValue.
                        if (dataRow["DeleteDate"] != null)
                        {
                            DateTime.TryParse(dataRow["DeleteDate"].ToString(), out sessionDetails.DeleteDate);
                        }
                        returnValue = true;
                    }

                    // Reset runs whatever the row count was, and a failure here is only logged
                    // without changing the result.
                    if (!Reset(out dmRet))
                    {
                        mLog.LogEvent("Failed to reset STCore", out mLogRet);
                    }
                }
            }

            return returnValue;
        }

        #endregion

        #region Session Extended

        /// <summary>
        /// Collects the HostName column of the first returned table in row order, with no
        /// de-duplication done here. "Machine" is passed to ProcessRequest as it stands. Every
        /// exception type is caught and logged at debug level, and on any failure the list returned
        /// is empty or holds the names read so far.
        /// </summary>
        public List<string> GetUniqueHostNames(out enumReturn retVal)
        {
            retVal = enumReturn.NoError;

            dmEnumReturn dmRet = 0;
            DataSet dsReturn;
            List<string> hostNames = new List<string>();

            SortedList input = new SortedList(new CaseInsensitiveComparer());
            SortedList output = new SortedList();

            try
            {
                if (!Connect(out dmRet))
                {
                    retVal = enumReturn.ConnectionFailed;
                }
                else
                {
                    if (!ProcessRequest("SessionGetUniqueHostNames", input, DataReturn.AsDataSet, "Machine", ref output, out dmRet))
                    {
                        retVal = enumReturn.DBStoredProcFailed;
                    }
                    else
                    {
                        dsReturn = DataSetOut;
                        foreach (DataRow dr in dsReturn.Tables[0].Rows)
                        {
                            hostNames.Add(dr["HostName"].ToString());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                mLog.LogDebug(exp, out mLogRet);
                retVal = enumReturn.Unknown;
            }
            finally
            {
                if (!Disconnect(out dmRet))
                {
                    retVal = enumReturn.Unknown;
                }
            }

            return hostNames;
        }

        #endregion


        #region Security Container Class

        /// <summary>
        /// Holds one SessionGetDetails row. GetSession fills it, and BuildUpSession copies the
        /// identity fields into SessionMain's own fields.
        /// </summary>
        private class SessionDetails
        {
            public int SessionID;
            public int PortalID;
            public int UserID;
            public int SessionDetailID;
            public int ServiceTypeID;

            public Int16 IVRLine;
            public bool ActiveYN;
            // Initialised to MinValue as to distinguish between the min date
            // and null values from the database (Problems with .NET)
            public DateTime InsertDate = DateTime.MinValue;
            public DateTime DeleteDate = DateTime.MinValue;

            /// <summary>
            /// When GetSession fails, the out object keeps these empty strings and MinValue dates.
            /// </summary>
            public string IPAddress = string.Empty;
            public string SecurityHash = string.Empty;
            public string HostName = string.Empty;
            public string UserHash = string.Empty;
            public string Description = string.Empty;
            public string UserName = string.Empty;
            public string Password = string.Empty;
            public string ServiceType = string.Empty;
        }

        #endregion
    }
}
