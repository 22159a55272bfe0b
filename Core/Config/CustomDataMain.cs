/*
 * Reads, adds or updates, and deletes rows of a named custom table by sending named requests
 * through the DataMain base class. Each data method follows the same cycle: Connect, build a
 * SortedList of parameters, ProcessRequest, then Disconnect in a finally block. Success comes back
 * as a bool and the reason as an enumReturn out value. A Log created in the constructor records
 * any exception, which is caught and turned into Unknown rather than rethrown. Whether the
 * identity Column has a name decides between inserting and updating a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Timers;
using System.IO;

using Microsoft.Win32;

using Norbevik.Core.DataManager;

namespace Norbevik.Core.Config
{
    public class CustomDataMain : DataMain
    {
        #region Declarations

        /// <summary>
        /// Created in the constructor and released in Dispose; the catch blocks write exceptions to
        /// it.
        /// </summary>
        Log mLog;

        #region Enumerations

        /// <summary>
        /// Outcome codes reported through the retVal out parameters; a later failure, such as
        /// Disconnect, overwrites an earlier code.
        /// </summary>
        public enum enumReturn
        {
            NoError,
            NoItems,
            UpdateFailed,
            DeleteFailed,
            ConnectFailed,
            ProcessRequestFailed,
            DisconnectFailed,
            ResetFailed,
            Unknown
        }

        #endregion

        /// <summary>
        /// Receives the Log calls' own result code; the data methods' results do not depend on it.
        /// </summary>
        Log.enumReturn mLogRet;

        #endregion

        #region Initialisation

        /// <summary>
        /// retVal is assigned before the try so the out parameter has a value on every path;
        /// sessionID tags this instance's Log entries.
        /// </summary>
        public CustomDataMain(int sessionID, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;

            try
            {
                mLog = new Log(out mLogRet);
                mLog.SessionID = sessionID;
                mLog.Source = "ralmefenConfig";
                mLog.ServiceType = "Core";

                retVal = enumReturn.NoError;
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
            }
        }

        #endregion

        /// <summary>
        /// Releases the Log once: mLog is set to null, so a second call, including the finalizer's,
        /// skips it. Exceptions are swallowed and finalization is suppressed either way.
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
            catch
            {
            }
            finally
            {
                GC.SuppressFinalize(this);
            }

        }

        /// <summary>
        /// Runs only if Dispose was not called first, since Dispose suppresses finalization.
        /// </summary>
        ~CustomDataMain()
        {
            Dispose();
        }

        #region Data Methods

        /// <summary>
        /// Fetches a table through the CustomDataGetTable request; customTable stays null unless
        /// the request succeeds. Disconnect runs even when Connect failed, and a Disconnect failure
        /// overrides the result with DisconnectFailed and false.
        /// </summary>
        public bool GetCustomData(string tableName, out DataTable customTable, out enumReturn retVal)
        {
            DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool funcRet = true;


            retVal = enumReturn.NoError;
            customTable = null;


            try
            {
                if (base.Connect(out dmRet) == false)
                {
                    funcRet = false;
                    retVal = enumReturn.ConnectFailed;
                    return funcRet;
                }
                
                SortedList pList = new SortedList();
                pList.Add("tableName", tableName);

                // Return values are looked up without regard to case.
                SortedList rList = new SortedList(new CaseInsensitiveComparer());

                if (base.ProcessRequest("CustomDataGetTable", pList, DataMain.DataReturn.AsDataSet, null, ref rList /*Return Values*/, out dmRet) == false)
                {
                    retVal = enumReturn.ProcessRequestFailed;
                    funcRet = false; // Reset to false
                }
                else
                {
                    // Only the first table of the returned DataSet is used; a DataSet with no
                    // tables throws here and is reported as Unknown.
                    customTable = base.DataSetOut.Tables[0];
                    funcRet = true;
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                funcRet = false;
            }
            finally
            {
                if (base.Disconnect(out dmRet) == false)
                {
                    retVal = enumReturn.DisconnectFailed;
                    funcRet = false;
                }
            }

            return funcRet;
        }

        /// <summary>
        /// A default Column has a null Name, so UpdateCustomData sends no identity and the request
        /// inserts a row; a returned key lands in identity.Data.
        /// </summary>
        public bool AddCustomData(string tableName, List<Column> columnDataList, out Column identity, out enumReturn retVal)
        {            
            identity = new Column();

            return UpdateCustomData(tableName, ref identity, columnDataList, out retVal);            
        }

        /// <summary>
        /// Inserts when identity.Name is null, otherwise updates the row whose identityColumn
        /// equals identityData; both use CustomDataAddItem. identity is passed by ref so a
        /// newIdentity value can be written back.
        /// </summary>
        public bool UpdateCustomData(string tableName, ref Column identity, List<Column> columnDataList, out enumReturn retVal)
        {
            DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool funcRet = true;

            retVal = enumReturn.NoError;

            try
            {
                if (base.Connect(out dmRet) == false)
                {
                    retVal = enumReturn.ConnectFailed;
                    funcRet = false;
                }
                else
                {
                    SortedList pList = new SortedList();
                    pList.Add("tableName", tableName);

                    // If we have id, update
                    if (identity.Name != null)
                    {
                        pList.Add("identityColumn", identity.Name);
                        pList.Add("identityData", identity.Data);
                    }

                    // Parameters are numbered from 1: for columns A and B the list gets column1=A,
                    // data1, column2=B, data2.
                    for (int i = 0; i < columnDataList.Count; i++)
                    {
                        Column column = columnDataList[i];
                        
                        pList.Add(String.Format("column{0}", (i + 1)), column.Name);
                        // Single quotes are doubled, so it's is sent as it''s; a null Data throws
                        // and ends as Unknown.
                        pList.Add(String.Format("data{0}", (i + 1)), column.Data.Replace("'", "''"));
                    }

                    SortedList rList = new SortedList(new CaseInsensitiveComparer());

                    bool result = base.ProcessRequest("CustomDataAddItem", pList, DataMain.DataReturn.AsNonQuery, null, ref rList /*Return Values*/, out dmRet);

                    if (result == false)
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        funcRet = false; // Reset to false
                    }
                    else
                    {
                        // Without newIdentity in the results, identity is left as it came in.
                        if (rList.ContainsKey("newIdentity"))
                        {
                            identity.Data = rList["newIdentity"].ToString();
                        }

                        funcRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                funcRet = false;
            }
            finally
            {
                if (base.Disconnect(out dmRet) == false)
                {
                    retVal = enumReturn.DisconnectFailed;
                    funcRet = false;
                }
            }

            return funcRet;
        }

        /// <summary>
        /// Removes the row matched by identity's name and value via CustomDataDeleteItem, using the
        /// same cycle and the same DisconnectFailed override.
        /// </summary>
        public bool DeleteCustomData(string tableName, Column identity, out enumReturn retVal)
        {
            DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool funcRet = true;


            try
            {
                if (base.Connect(out dmRet) == false)
                {
                    retVal = enumReturn.ConnectFailed;
                    funcRet = false;
                }
                else
                {
                    SortedList pList = new SortedList();
                    pList.Add("tableName", tableName);
                    pList.Add("identityColumn", identity.Name);
                    pList.Add("identityData", identity.Data);

                    SortedList rList = new SortedList(new CaseInsensitiveComparer());

                    bool result = base.ProcessRequest("CustomDataDeleteItem", pList, DataMain.DataReturn.AsNonQuery, null, ref rList /*Return Values*/, out dmRet);

                    if (result == false)
                    {
                        retVal = enumReturn.ProcessRequestFailed;
                        funcRet = false; // Reset to false
                    }
                    else
                    {
                        retVal = enumReturn.NoError;
                        funcRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                mLog.LogDebug(e, out mLogRet);
                retVal = enumReturn.Unknown;
                funcRet = false;
            }
            finally
            {
                if (base.Disconnect(out dmRet) == false)
                {
                    retVal = enumReturn.DisconnectFailed;
                    funcRet = false;
                }
            }

            return funcRet;
        }

        #endregion
    }
}
