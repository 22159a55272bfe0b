/*
 * Records payments in a database and reads them back, using the connection and stored-procedure
 * calls from the DataMain base. Each public method follows the same path: Connect, fill a
 * SortedList of named inputs, call ProcessRequest with a procedure name, turn the RETURN_VALUE
 * output into an enumReturn on failure, and Disconnect in a finally block. Read methods keep the
 * returned DataSet in the shared mPaymentList field, which the PaymentList property exposes, and
 * copy each row into a PaymentItem or into running sums. Every method reports its outcome through
 * the out retVal; the read methods return true on every path, so only retVal tells their result.
 * The instance needs a non-zero session ID at construction.
 */
using System;
using System.Data;
using System.Collections;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.PaymentLog
{
	/// <summary>
	/// Connect, Disconnect, ProcessRequest, DataSetOut and LogEvent come from the DataMain base;
	/// each public data method pairs its own Connect with a Disconnect in a finally block.
	/// </summary>
	public class PaymentLog : DataMain
    {
        #region Enumerations
        /// <summary>
        /// Payment kinds. The methods in this class take the payment type as a plain string, not as
        /// this enum.
        /// </summary>
        public enum enumPaymentType
        {
            Check,
            CreditCard,
            DebitCard,
            Other
        }

        /// <summary>
        /// Steps in a payment's processing. As with enumPaymentType, the insert and update methods
        /// receive the step as a string.
        /// </summary>
        public enum enumProcessStep
        {
            SentToProcessor,
            SentToHost,
            Complete,
            VoidedInProcessor
        }

        /// <summary>
        /// Status placed in each method's out retVal; NoError is the first member, so its value is
        /// 0. RecordsNotFound comes from a procedure's -111 code, while NoRecordsFound is set when
        /// the query succeeds but yields no table or no rows. DisconnectFailed replaces whatever
        /// status came before it.
        /// </summary>
        public enum enumReturn
        {
            NoError,
            DataError,
            CannotInsert,
            CannotUpdate,
            CannotRead,
            ParameterError,
            InvalidServiceType,
            InvalidPortalType,
            RecordsNotFound,
            NoRecordsFound,
            DuplicateRecord,
            NoRecordToUpdate,
            DisconnectFailed,
            RequiredSessionIDNotSupplied,
            Unknown,
            ConnectFailed
        }
        #endregion

        #region Class Variables
        /// <summary>
        /// DataSet from the most recent successful read by any Get method; each successful read
        /// replaces it, and a failed read leaves the earlier set in place.
        /// </summary>
        private System.Data.DataSet mPaymentList;
        /// <summary>
        /// Status from the latest Connect, ProcessRequest or Disconnect call; each call overwrites
        /// it, and the methods branch on those calls' bool results instead.
        /// </summary>
        private DataMain.dmEnumReturn mRetValDM;
        /// <summary>
        /// Set only by the constructor and copied into the log; InsertPayment stores the SessionID
        /// it is passed, not this field.
        /// </summary>
        private int mSessionID;
        /// <summary>
        /// Log written by the catch blocks of the data methods; created in the constructor and
        /// released in Dispose.
        /// </summary>
        private Log mLog;
        /// <summary>
        /// Receives the status of each call made on mLog, overwritten every time.
        /// </summary>
        private Log.enumReturn mLogRet;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the field itself, not a copy, so a caller's changes to the set show in later
        /// reads of the property until the next successful Get call replaces it.
        /// </summary>
        public System.Data.DataSet PaymentList
        {
            get
            {
                return mPaymentList;
            }
        }
        #endregion

        #region Initialize Class
        /// <summary>
        /// Checks the session ID and sets up the log. The outcome comes back in retVal rather than
        /// as an exception: with sessionID 0 it is RequiredSessionIDNotSupplied and the constructor
        /// returns before the session ID or log is set up, so callers should check retVal before
        /// using the instance.
        /// </summary>
        public PaymentLog(int sessionID, out enumReturn retVal)
		{
			try
			{
				retVal = enumReturn.NoError;

				// Only zero is rejected; negative IDs pass through.
				if (sessionID == 0)
				{
					retVal = enumReturn.RequiredSessionIDNotSupplied;
					return;
                }

                mSessionID = sessionID;
                // The log's own status lands in mLogRet and is not checked, so retVal stays
                // NoError whatever that status is.
                mLog = new Log(out mLogRet);
                mLog.SessionID = mSessionID;
                mLog.Source = "ralmefenUtilNotify";
                mLog.ServiceType = "Core";
			}
			catch (Exception ex)
			{
				// unexpected error, log and return
				LogEvent(ex);
				// mLog may not exist yet at this point, so the error is reported through LogEvent
				// from the base rather than through mLog.
				retVal = enumReturn.Unknown;
				return;
			}
		}
		#endregion

        #region Dispose, Destructor, GC
        /// <summary>
        /// Releases the log and sets the field to null, so a second call skips it. Any exception
        /// from the log's Dispose is swallowed here.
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
                // ignore errors in dispose
            }
            finally
            {
                // Sits in finally so it runs even when disposing the log throws; after an explicit
                // Dispose the finalizer below is not run.
                System.GC.SuppressFinalize(this);
            }
        }

        //Destructor / Finalizer
        ~PaymentLog()
        {
            // Runs only when Dispose was never called, since Dispose suppresses finalization, and
            // releases the log the same way.
            Dispose();
        }
        #endregion

        #region Insert Method
        /// <summary>
        /// Adds one payment record through LogPaymentAddItem and returns its new ID in RecordID.
        /// Returns true only when both the insert and Disconnect succeed. If the insert succeeds
        /// but Disconnect fails, RecordID still holds the new ID while the result is false and
        /// retVal is DisconnectFailed.
        /// </summary>
        public bool InsertPayment(int TransactionID, int SessionID,
            string ConfirmationNo, string ServiceType, string PortalType, string ProcessStep,
            string PaymentType, string HostAcctNo, string BankAcctNo, string ExpDate, string CheckNo, string Info1, string Info2,
            double Amount, double Surcharge, double Total, out int RecordID, out enumReturn retVal)
        {
            bool returnValue = true;

            retVal = enumReturn.NoError;
            // Set before any work so every early return and exception path leaves RecordID at 0.
            RecordID = 0;

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    // Returning from inside the try still runs the finally block, so Disconnect is
                    // called even though Connect failed; if Disconnect also fails, retVal ends as
                    // DisconnectFailed and ConnectFailed is lost.
                    returnValue = false;
                    retVal = enumReturn.ConnectFailed;
                    return returnValue;
                }

                // input parameters
                paramList.Add("transactionID", TransactionID);
                paramList.Add("sessionID", SessionID);
                paramList.Add("confirmationNo", ConfirmationNo);
                paramList.Add("serviceType", ServiceType);
                paramList.Add("portalType", PortalType);
                // For ProcessStep, ExpDate, CheckNo, Info1 and Info2 an empty string leaves the
                // parameter out of the list instead of sending an empty value; null is not equal
                // to string.Empty, so a null is still added. The other strings are always added,
                // even when empty.
                if (ProcessStep != string.Empty) { paramList.Add("processStep", ProcessStep); }
                paramList.Add("paymentType", PaymentType);
                paramList.Add("hostAcctNo", HostAcctNo);
                paramList.Add("bankAcctNo", BankAcctNo);
                if (ExpDate != string.Empty) { paramList.Add("expDate", ExpDate); }
                if (CheckNo != string.Empty) { paramList.Add("checkNo", CheckNo); }
                if (Info1 != string.Empty) { paramList.Add("info1", Info1); }
                if (Info2 != string.Empty) { paramList.Add("info2", Info2); }
                // Amount, surcharge and total are passed as given; nothing here relates total to
                // amount plus surcharge.
                paramList.Add("amount", Amount);
                paramList.Add("surcharge", Surcharge);
                paramList.Add("total", Total);

                // AsNonQuery means no result set is read. Only the output values in
                // returnVars are used, on both the failure and the success path.
                if (!ProcessRequest("LogPaymentAddItem", paramList, DataMain.DataReturn.AsNonQuery, null, ref returnVars, out mRetValDM))
                {
                    // Reads the procedure's RETURN_VALUE from the output list, whose lookups
                    // ignore case. If that entry is missing, the SortedList indexer gives null and
                    // ToString throws, which the catch turns into Unknown.
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    // Maps -120 to DuplicateRecord, -101 to CannotInsert, -104 to ParameterError
                    // and -105 to InvalidServiceType; any other code, including 0, becomes
                    // DataError.
                    if (errorCode == -120)
                    { retVal = enumReturn.DuplicateRecord; }
                    else if (errorCode == -101)
                    { retVal = enumReturn.CannotInsert; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else if (errorCode == -105)
                    { retVal = enumReturn.InvalidServiceType; }
                    else
                    { retVal = enumReturn.DataError; }

                    // Every mapped failure returns false, with the specific code left in retVal.
                    returnValue = false;
                }
                else
                {
                    retVal = enumReturn.NoError;
                    // IndexOfKey gives -1 when the output has no LogPaymentID, and GetByIndex(-1)
                    // then throws, so that case ends as Unknown with RecordID still 0.
                    int findIndex = returnVars.IndexOfKey("LogPaymentID");
                    RecordID = Convert.ToInt32(returnVars.GetByIndex(findIndex));
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                // The exception detail goes only to the debug log; the caller sees Unknown.
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                // Runs on every path, including the early Connect return and after an exception. A
                // failed Disconnect overrides retVal: a successful insert followed by a failed
                // Disconnect returns false with DisconnectFailed.
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    returnValue = false;
                }

                paramList = null;
                returnVars = null;
            }

            return returnValue;
        }
        #endregion

        #region Update Method (Processor)
        /// <summary>
        /// Writes the processor results onto an existing record through LogPaymentUpdateProcItem,
        /// keyed by the ID InsertPayment returned. ProcessStep and both approval flags are always
        /// sent; the other strings are left out when empty. Returns true only when the update and
        /// Disconnect both succeed.
        /// </summary>
        public bool UpdatePaymentProcessor(int RecordID, string ProcessStep,
            string VeriSignResult, string ProcessorResult, string ApprovalCode, string ProcessorRecNo, bool ProcessorApproved,
            string HostResponse, bool HostApproved, out enumReturn retVal)
        {
            bool returnValue = true;

            retVal = enumReturn.NoError;

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    returnValue = false;
                    retVal = enumReturn.ConnectFailed;
                    return returnValue;
                }

                // input parameters
                paramList.Add("logPaymentID", RecordID);
                // Sent even when empty, unlike in InsertPayment, where an empty step is left out.
                paramList.Add("processStep", ProcessStep);
                if (VeriSignResult != string.Empty) { paramList.Add("veriSignResult", VeriSignResult); }
                if (ProcessorResult != string.Empty) { paramList.Add("processorResult", ProcessorResult); }
                if (ApprovalCode != string.Empty) { paramList.Add("approvalCode", ApprovalCode); }
                if (ProcessorRecNo != string.Empty) { paramList.Add("processorRecNo", ProcessorRecNo); }
                paramList.Add("processorApproved", ProcessorApproved);
                if (HostResponse != string.Empty) { paramList.Add("hostResponse", HostResponse); }
                paramList.Add("hostApproved", HostApproved);

                if (!ProcessRequest("LogPaymentUpdateProcItem", paramList, DataMain.DataReturn.AsNonQuery, null, ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    // Maps -121 to NoRecordToUpdate, -102 to CannotUpdate and -104 to
                    // ParameterError; other codes become DataError. UpdatePaymentHost and
                    // UpdateExportedFlag use the same mapping.
                    if (errorCode == -121)
                    { retVal = enumReturn.NoRecordToUpdate; }
                    else if (errorCode == -102)
                    { retVal = enumReturn.CannotUpdate; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.DataError; }

                    returnValue = false;
                }
                else
                {
                    retVal = enumReturn.NoError;
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    returnValue = false;
                }

                paramList = null;
                returnVars = null;
            }

            return returnValue;
        }
        #endregion

        #region Update Method (Host)
        /// <summary>
        /// Writes only the step, host response and host approval of an existing record through
        /// LogPaymentUpdateHostItem, with the same connect, call, code mapping and disconnect
        /// sequence as UpdatePaymentProcessor.
        /// </summary>
        public bool UpdatePaymentHost(int RecordID, string ProcessStep, string HostResponse, 
            bool HostApproved, out enumReturn retVal)
        {
            bool returnValue = true;

            retVal = enumReturn.NoError;

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    returnValue = false;
                    retVal = enumReturn.ConnectFailed;
                    return returnValue;
                }

                // input parameters
                paramList.Add("logPaymentID", RecordID);
                // Always sent, even when empty; only an empty HostResponse is left out.
                paramList.Add("processStep", ProcessStep);
                if (HostResponse != string.Empty) { paramList.Add("hostResponse", HostResponse); }
                paramList.Add("hostApproved", HostApproved);

                if (!ProcessRequest("LogPaymentUpdateHostItem", paramList, DataMain.DataReturn.AsNonQuery, null, ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    if (errorCode == -121)
                    { retVal = enumReturn.NoRecordToUpdate; }
                    else if (errorCode == -102)
                    { retVal = enumReturn.CannotUpdate; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.DataError; }

                    returnValue = false;
                }
                else
                {
                    retVal = enumReturn.NoError;
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                // As in the other methods, a Disconnect failure replaces the status and makes the
                // result false.
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    returnValue = false;
                }

                paramList = null;
                returnVars = null;
            }

            return returnValue;
        }
        #endregion

        #region Get Payments To Be Exported
        /// <summary>
        /// Reads payments in a date range through LogPaymentExportList and converts each row into a
        /// PaymentItem in Payments. NotExportedOnly, PaymentType and SetUpdateFlag are passed
        /// straight to the procedure, which decides what they select or change. The result is true
        /// on every path, including connection and read failures, so callers must look at retVal;
        /// NoError means the query returned rows and every row converted.
        /// </summary>
        public bool GetPaymentsToBeExported(DateTime StartDate, DateTime EndDate,
            bool NotExportedOnly, string PaymentType, bool SetUpdateFlag, out PaymentList Payments, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            // Created before the try, so every failure path hands back an empty list rather than
            // null.
            Payments = new PaymentList();

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    retVal = enumReturn.ConnectFailed;
                    // Returns true despite ConnectFailed; the finally block still runs Disconnect.
                    return true;
                }

                // input parameters
                paramList.Add("startDateTime", StartDate);
                paramList.Add("endDateTime", EndDate);
                paramList.Add("notExportedOnly", NotExportedOnly);
                paramList.Add("paymentType", PaymentType);
                paramList.Add("updateFlag", SetUpdateFlag);

                // Unlike the writes, this call asks for a DataSet, which the success branch reads
                // through DataSetOut.
                if (!ProcessRequest("LogPaymentExportList", paramList, DataMain.DataReturn.AsDataSet, "LogPayment", ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    // Maps -111 to RecordsNotFound, -104 to ParameterError and any other code to
                    // CannotRead; Payments stays empty.
                    if (errorCode == -111)
                    { retVal = enumReturn.RecordsNotFound; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.CannotRead; }
                }
                else
                {
                    // The returned set becomes the shared mPaymentList, so the PaymentList
                    // property now shows this query's raw rows.
                    mPaymentList = DataSetOut;
                    // Only the first table is converted; any further tables stay in mPaymentList.
                    // No table, no rows and no selected rows all give NoRecordsFound.
                    if (mPaymentList.Tables.Count > 0)
                    {
                        DataTable dTable = mPaymentList.Tables[0];
                        string filterString = string.Empty;
                        if (dTable.Rows.Count > 0)
                        {
                            // An empty filter string makes Select return every row of the table as
                            // an array.
                            DataRow[] foundRows = dTable.Select(filterString);
                            if (foundRows.Length > 0)
                            {
                                foreach (DataRow row in foundRows)
                                {
                                    // Each row is converted inside its own try. A row with a bad
                                    // or missing column is left out and the loop goes on, and
                                    // retVal becomes DataError, so a list shorter than the table
                                    // (whose rows the read may have flagged) is never NoError.
                                    try
                                    {
                                        PaymentItem Item = new PaymentItem();
                                        // Integer columns go through ToString and Convert.ToInt32,
                                        // so a DBNull becomes "" and throws FormatException; for
                                        // example a row with a null TransactionID is left out
                                        // while the rows after it are still added.
                                        Item.LogPaymentID = Convert.ToInt32(row["LogPaymentID"].ToString());
                                        Item.TransactionID = Convert.ToInt32(row["TransactionID"].ToString());
                                        Item.SessionID = Convert.ToInt32(row["SessionID"].ToString());
                                        Item.ServiceType = Convert.ToInt32(row["ServiceTypeID"].ToString());
                                        // Text columns are trimmed; a DBNull turns into an empty
                                        // string here rather than an error.
                                        Item.ServiceDesc = row["ServiceDesc"].ToString().Trim();
                                        Item.PortalType = Convert.ToInt32(row["PortalID"].ToString());
                                        Item.PortalDesc = row["PortalDesc"].ToString().Trim();
                                        Item.ConfirmationNo = row["ConfirmationNo"].ToString().Trim();
                                        Item.ProcessStep = row["ProcessStep"].ToString().Trim();
                                        Item.PaymentType = row["PaymentType"].ToString().Trim();
                                        Item.HostAcctNo = row["HostAcctNo"].ToString().Trim();
                                        Item.BankAcctNo = row["BankAcctNo"].ToString().Trim();
                                        Item.ExpDate = row["ExpDate"].ToString().Trim();
                                        Item.CheckNo = row["CheckNo"].ToString().Trim();
                                        Item.Info1 = row["Info1"].ToString().Trim();
                                        Item.Info2 = row["Info2"].ToString().Trim();
                                        Item.Amount = Convert.ToDouble(row["Amount"].ToString());
                                        Item.Surcharge = Convert.ToDouble(row["Surcharge"].ToString());
                                        Item.Total = Convert.ToDouble(row["Total"].ToString());
                                        Item.VeriSignResult = row["VeriSignResult"].ToString().Trim();
                                        Item.ProcessorResult = row["ProcessorResult"].ToString().Trim();
                                        Item.ApprovalCode = row["ApprovalCode"].ToString().Trim();
                                        Item.ProcessorRecNo = row["ProcessorRecNo"].ToString().Trim();
                                        Item.ProcessorAppr = false;
                                        // Nullable flags default to false. Convert.ToBoolean on
                                        // the text accepts only True or False, ignoring case and
                                        // surrounding spaces, so a boxed bool converts but a value
                                        // whose text is 1 throws and drops the row.
                                        if (row["ProcessorAppr"] != System.DBNull.Value)
                                        {
                                            Item.ProcessorAppr = Convert.ToBoolean(row["ProcessorAppr"].ToString().Trim());
                                        }
                                        Item.HostResponse = row["HostResponse"].ToString().Trim();
                                        Item.HostAppr = false;
                                        if (row["HostAppr"] != System.DBNull.Value)
                                        {
                                            Item.HostAppr = Convert.ToBoolean(row["HostAppr"].ToString().Trim());
                                        }
                                        Item.Exported = false;
                                        if (row["Exported"] != System.DBNull.Value)
                                        {
                                            Item.Exported = Convert.ToBoolean(row["Exported"].ToString().Trim());
                                        }
                                        // A fixed sentinel date stands in for a null ExportDate or
                                        // InsertDate (31 Dec 1899, built without parsing so it is
                                        // the same in any culture); callers compare against it rather
                                        // than against DateTime.MinValue.
                                        Item.ExportDate = new DateTime(1899, 12, 31);
                                        if (row["ExportDate"] != System.DBNull.Value)
                                        {
                                            // Unboxing cast: the column must hold a DateTime,
                                            // otherwise InvalidCastException drops the row with
                                            // DataError.
                                            Item.ExportDate = (DateTime)row["ExportDate"];
                                        }
                                        Item.InsertDate = new DateTime(1899, 12, 31);
                                        if (row["InsertDate"] != System.DBNull.Value)
                                        {
                                            Item.InsertDate = (DateTime)row["InsertDate"];
                                        }

                                        // Reached only when every column of the row converted, so
                                        // Payments never holds a partly filled item.
                                        Payments.Add(Item);
                                    }
                                    catch { retVal = enumReturn.DataError; }
                                }
                            }
                            else
                            {
                                retVal = enumReturn.NoRecordsFound;
                            }
                        }
                        else
                        {
                            retVal = enumReturn.NoRecordsFound;
                        }
                    }
                    else
                    {
                        retVal = enumReturn.NoRecordsFound;
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                // An exception outside the row loop, such as a missing RETURN_VALUE or a null
                // DataSetOut, ends as Unknown.
                retVal = enumReturn.Unknown;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    // Replaces any earlier status, even when every row converted, while the
                    // converted items remain in Payments.
                    retVal = enumReturn.DisconnectFailed;
                }

                paramList = null;
                returnVars = null;
            }

            // Always true; the outcome is only in retVal.
            return true;
        }
        #endregion

        #region Update Exported Flag
        /// <summary>
        /// Sets or clears one record's exported flag through LogPaymentUpdateExport, with the same
        /// code mapping and disconnect handling as UpdatePaymentHost. Returns true only when both
        /// the update and Disconnect succeed.
        /// </summary>
        public bool UpdateExportedFlag(int RecordID, bool ExportedFlag, out enumReturn retVal)
        {
            bool returnValue = true;

            retVal = enumReturn.NoError;

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    returnValue = false;
                    retVal = enumReturn.ConnectFailed;
                    return returnValue;
                }

                // input parameters
                paramList.Add("logPaymentID", RecordID);
                paramList.Add("exportedFlag", ExportedFlag);

                if (!ProcessRequest("LogPaymentUpdateExport", paramList, DataMain.DataReturn.AsNonQuery, null, ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    if (errorCode == -121)
                    { retVal = enumReturn.NoRecordToUpdate; }
                    else if (errorCode == -102)
                    { retVal = enumReturn.CannotUpdate; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.DataError; }

                    returnValue = false;
                }
                else
                {
                    retVal = enumReturn.NoError;
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
                returnValue = false;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                    returnValue = false;
                }

                paramList = null;
                returnVars = null;
            }

            return returnValue;
        }
        #endregion

        #region Get Payment List
        /// <summary>
        /// Reads payments of one type in a date range through LogPaymentGetList. Rows are converted
        /// exactly as in GetPaymentsToBeExported, with the same status rules: true on every path,
        /// an empty Payments on failure, DataError when any row fails to convert.
        /// </summary>
        public bool GetPaymentList(DateTime StartDate, DateTime EndDate, string PaymentType,
            out PaymentList Payments, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            Payments = new PaymentList();

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    retVal = enumReturn.ConnectFailed;
                    // Like the other reads, returns true despite ConnectFailed, and the finally
                    // block still disconnects.
                    return true;
                }

                // input parameters
                paramList.Add("startDateTime", StartDate);
                paramList.Add("endDateTime", EndDate);
                paramList.Add("paymentType", PaymentType);

                if (!ProcessRequest("LogPaymentGetList", paramList, DataMain.DataReturn.AsDataSet, "LogPayment", ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    if (errorCode == -111)
                    { retVal = enumReturn.RecordsNotFound; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.CannotRead; }
                }
                else
                {
                    // Replaces the shared set, so the PaymentList property now shows this query's
                    // rows instead of any earlier read's.
                    mPaymentList = DataSetOut;
                    if (mPaymentList.Tables.Count > 0)
                    {
                        DataTable dTable = mPaymentList.Tables[0];
                        string filterString = string.Empty;
                        if (dTable.Rows.Count > 0)
                        {
                            DataRow[] foundRows = dTable.Select(filterString);
                            if (foundRows.Length > 0)
                            {
                                foreach (DataRow row in foundRows)
                                {
                                    try
                                    {
                                        PaymentItem Item = new PaymentItem();
                                        // The ServiceTypeID and PortalID columns fill the
                                        // ServiceType and PortalType fields, here as in the other
                                        // readers.
                                        Item.LogPaymentID = Convert.ToInt32(row["LogPaymentID"].ToString());
                                        Item.TransactionID = Convert.ToInt32(row["TransactionID"].ToString());
                                        Item.SessionID = Convert.ToInt32(row["SessionID"].ToString());
                                        Item.ServiceType = Convert.ToInt32(row["ServiceTypeID"].ToString());
                                        Item.ServiceDesc = row["ServiceDesc"].ToString().Trim();
                                        Item.PortalType = Convert.ToInt32(row["PortalID"].ToString());
                                        Item.PortalDesc = row["PortalDesc"].ToString().Trim();
                                        Item.ConfirmationNo = row["ConfirmationNo"].ToString().Trim();
                                        Item.ProcessStep = row["ProcessStep"].ToString().Trim();
                                        Item.PaymentType = row["PaymentType"].ToString().Trim();
                                        Item.HostAcctNo = row["HostAcctNo"].ToString().Trim();
                                        Item.BankAcctNo = row["BankAcctNo"].ToString().Trim();
                                        Item.ExpDate = row["ExpDate"].ToString().Trim();
                                        Item.CheckNo = row["CheckNo"].ToString().Trim();
                                        Item.Info1 = row["Info1"].ToString().Trim();
                                        Item.Info2 = row["Info2"].ToString().Trim();
                                        Item.Amount = Convert.ToDouble(row["Amount"].ToString());
                                        Item.Surcharge = Convert.ToDouble(row["Surcharge"].ToString());
                                        Item.Total = Convert.ToDouble(row["Total"].ToString());
                                        Item.VeriSignResult = row["VeriSignResult"].ToString().Trim();
                                        Item.ProcessorResult = row["ProcessorResult"].ToString().Trim();
                                        Item.ApprovalCode = row["ApprovalCode"].ToString().Trim();
                                        Item.ProcessorRecNo = row["ProcessorRecNo"].ToString().Trim();
                                        Item.ProcessorAppr = false;
                                        if (row["ProcessorAppr"] != System.DBNull.Value)
                                        {
                                            Item.ProcessorAppr = Convert.ToBoolean(row["ProcessorAppr"].ToString().Trim());
                                        }
                                        Item.HostResponse = row["HostResponse"].ToString().Trim();
                                        Item.HostAppr = false;
                                        if (row["HostAppr"] != System.DBNull.Value)
                                        {
                                            Item.HostAppr = Convert.ToBoolean(row["HostAppr"].ToString().Trim());
                                        }
                                        Item.Exported = false;
                                        if (row["Exported"] != System.DBNull.Value)
                                        {
                                            Item.Exported = Convert.ToBoolean(row["Exported"].ToString().Trim());
                                        }
                                        Item.ExportDate = new DateTime(1899, 12, 31);
                                        if (row["ExportDate"] != System.DBNull.Value)
                                        {
                                            Item.ExportDate = (DateTime)row["ExportDate"];
                                        }
                                        Item.InsertDate = new DateTime(1899, 12, 31);
                                        if (row["InsertDate"] != System.DBNull.Value)
                                        {
                                            Item.InsertDate = (DateTime)row["InsertDate"];
                                        }

                                        Payments.Add(Item);
                                    }
                                    catch { retVal = enumReturn.DataError; }
                                }
                            }
                            else
                            {
                                retVal = enumReturn.NoRecordsFound;
                            }
                        }
                        else
                        {
                            retVal = enumReturn.NoRecordsFound;
                        }
                    }
                    else
                    {
                        retVal = enumReturn.NoRecordsFound;
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                }

                paramList = null;
                returnVars = null;
            }

            // Always true; the outcome is only in retVal.
            return true;
        }
        #endregion

        #region Get Payment Item
        /// <summary>
        /// Reads one payment by RecordID but returns it in a PaymentList. Callers read the first
        /// item. An empty list with DataError means the row existed but failed to convert.
        /// </summary>
        public bool GetPaymentItem(int RecordID, out PaymentList Payments, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            Payments = new PaymentList();

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    retVal = enumReturn.ConnectFailed;
                    return true;
                }

                // input parameters
                paramList.Add("logPaymentID", RecordID);

                // A missing record can come back two ways: RecordsNotFound through code -111, or
                // NoRecordsFound when the call succeeds with an empty table; callers looking for a
                // missing record must handle both.
                if (!ProcessRequest("LogPaymentGetItem", paramList, DataMain.DataReturn.AsDataSet, "LogPayment", ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    if (errorCode == -111)
                    { retVal = enumReturn.RecordsNotFound; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.CannotRead; }
                }
                else
                {
                    mPaymentList = DataSetOut;
                    if (mPaymentList.Tables.Count > 0)
                    {
                        DataTable dTable = mPaymentList.Tables[0];
                        string filterString = string.Empty;
                        if (dTable.Rows.Count > 0)
                        {
                            DataRow[] foundRows = dTable.Select(filterString);
                            if (foundRows.Length > 0)
                            {
                                // Every returned row is converted and added, so if the procedure
                                // returned more than one row for the ID, Payments would hold them
                                // all.
                                foreach (DataRow row in foundRows)
                                {
                                    try
                                    {
                                        PaymentItem Item = new PaymentItem();
                                        Item.LogPaymentID = Convert.ToInt32(row["LogPaymentID"].ToString());
                                        Item.TransactionID = Convert.ToInt32(row["TransactionID"].ToString());
                                        Item.SessionID = Convert.ToInt32(row["SessionID"].ToString());
                                        Item.ServiceType = Convert.ToInt32(row["ServiceTypeID"].ToString());
                                        Item.ServiceDesc = row["ServiceDesc"].ToString().Trim();
                                        Item.PortalType = Convert.ToInt32(row["PortalID"].ToString());
                                        Item.PortalDesc = row["PortalDesc"].ToString().Trim();
                                        Item.ConfirmationNo = row["ConfirmationNo"].ToString().Trim();
                                        Item.ProcessStep = row["ProcessStep"].ToString().Trim();
                                        Item.PaymentType = row["PaymentType"].ToString().Trim();
                                        Item.HostAcctNo = row["HostAcctNo"].ToString().Trim();
                                        Item.BankAcctNo = row["BankAcctNo"].ToString().Trim();
                                        Item.ExpDate = row["ExpDate"].ToString().Trim();
                                        Item.CheckNo = row["CheckNo"].ToString().Trim();
                                        Item.Info1 = row["Info1"].ToString().Trim();
                                        Item.Info2 = row["Info2"].ToString().Trim();
                                        Item.Amount = Convert.ToDouble(row["Amount"].ToString());
                                        Item.Surcharge = Convert.ToDouble(row["Surcharge"].ToString());
                                        Item.Total = Convert.ToDouble(row["Total"].ToString());
                                        Item.VeriSignResult = row["VeriSignResult"].ToString().Trim();
                                        Item.ProcessorResult = row["ProcessorResult"].ToString().Trim();
                                        Item.ApprovalCode = row["ApprovalCode"].ToString().Trim();
                                        Item.ProcessorRecNo = row["ProcessorRecNo"].ToString().Trim();
                                        Item.ProcessorAppr = false;
                                        if (row["ProcessorAppr"] != System.DBNull.Value)
                                        {
                                            Item.ProcessorAppr = Convert.ToBoolean(row["ProcessorAppr"].ToString().Trim());
                                        }
                                        Item.HostResponse = row["HostResponse"].ToString().Trim();
                                        Item.HostAppr = false;
                                        if (row["HostAppr"] != System.DBNull.Value)
                                        {
                                            Item.HostAppr = Convert.ToBoolean(row["HostAppr"].ToString().Trim());
                                        }
                                        Item.Exported = false;
                                        if (row["Exported"] != System.DBNull.Value)
                                        {
                                            Item.Exported = Convert.ToBoolean(row["Exported"].ToString().Trim());
                                        }
                                        Item.ExportDate = new DateTime(1899, 12, 31);
                                        if (row["ExportDate"] != System.DBNull.Value)
                                        {
                                            Item.ExportDate = (DateTime)row["ExportDate"];
                                        }
                                        Item.InsertDate = new DateTime(1899, 12, 31);
                                        if (row["InsertDate"] != System.DBNull.Value)
                                        {
                                            Item.InsertDate = (DateTime)row["InsertDate"];
                                        }

                                        Payments.Add(Item);
                                    }
                                    catch { retVal = enumReturn.DataError; }
                                }
                            }
                            else
                            {
                                retVal = enumReturn.NoRecordsFound;
                            }
                        }
                        else
                        {
                            retVal = enumReturn.NoRecordsFound;
                        }
                    }
                    else
                    {
                        retVal = enumReturn.NoRecordsFound;
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    retVal = enumReturn.DisconnectFailed;
                }

                paramList = null;
                returnVars = null;
            }

            // Always true; the outcome is only in retVal.
            return true;
        }
        #endregion

        #region Get Account Payments
        /// <summary>
        /// Sums the Amount, Surcharge and Total columns of one account's payments in a date range,
        /// read through LogPaymentGetAcctPayments; HostApprovedOnly is passed to the procedure. The
        /// sums come back in the out parameters, and as in the other reads the result is true on
        /// every path.
        /// </summary>
        public bool GetAccountPayments(string hostAcctNo, DateTime StartDate, DateTime EndDate, 
            bool HostApprovedOnly, out double Amount, out double Surcharge, out double Total, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            
            // Zeroed first, so every failure path and an empty result give 0 for all three sums.
            Amount = 0;
            Surcharge = 0;
            Total = 0;

            // add input parameters
            SortedList paramList = new SortedList();

            // add output parameters
            SortedList returnVars = new SortedList(new CaseInsensitiveComparer());

            try
            {
                // open database
                if (!Connect(out mRetValDM))
                {
                    retVal = enumReturn.ConnectFailed;
                    return true;
                }

                // input parameters
                paramList.Add("hostAcctNo", hostAcctNo);
                paramList.Add("startDateTime", StartDate);
                paramList.Add("endDateTime", EndDate);
                paramList.Add("hostApprovedOnly", HostApprovedOnly);

                if (!ProcessRequest("LogPaymentGetAcctPayments", paramList, DataMain.DataReturn.AsDataSet, "LogPayment", ref returnVars, out mRetValDM))
                {
                    int errorCode = Convert.ToInt32(returnVars["RETURN_VALUE"].ToString());
                    if (errorCode == -111)
                    { retVal = enumReturn.RecordsNotFound; }
                    else if (errorCode == -104)
                    { retVal = enumReturn.ParameterError; }
                    else
                    { retVal = enumReturn.CannotRead; }
                }
                else
                {
                    // The account rows also replace mPaymentList, so the PaymentList property
                    // afterwards holds these rows rather than an earlier read's.
                    mPaymentList = DataSetOut;
                    if (mPaymentList.Tables.Count > 0)
                    {
                        DataTable dTable = mPaymentList.Tables[0];
                        string filterString = string.Empty;
                        if (dTable.Rows.Count > 0)
                        {
                            DataRow[] foundRows = dTable.Select(filterString);
                            if (foundRows.Length > 0)
                            {
                                // Only the three money columns are read. For example, rows of
                                // (10.00, 0.50, 10.50) and (20.00, 1.00, 21.00) give Amount 30,
                                // Surcharge 1.5 and Total 31.5.
                                foreach (DataRow row in foundRows)
                                {
                                    try
                                    {
                                        // The three sums are added one after another in the same
                                        // try. If Surcharge or Total fails to convert, the row's
                                        // Amount has already been added, so the three totals can
                                        // disagree by that row; retVal then shows DataError.
                                        Amount = Amount + Convert.ToDouble(row["Amount"].ToString());
                                        Surcharge = Surcharge + Convert.ToDouble(row["Surcharge"].ToString());
                                        Total = Total + Convert.ToDouble(row["Total"].ToString());
                                    }
                                    catch { retVal = enumReturn.DataError; }
                                }
                            }
                            else
                            {
                                retVal = enumReturn.NoRecordsFound;
                            }
                        }
                        else
                        {
                            retVal = enumReturn.NoRecordsFound;
                        }
                    }
                    else
                    {
                        retVal = enumReturn.NoRecordsFound;
                    }
                }
            }
            catch (Exception ex)
            {
                mLog.LogDebug(ex, out mLogRet);
                retVal = enumReturn.Unknown;
            }
            finally
            {
                if (!Disconnect(out mRetValDM))
                {
                    // The sums already computed stay in the out parameters even though retVal now
                    // reads DisconnectFailed.
                    retVal = enumReturn.DisconnectFailed;
                }

                paramList = null;
                returnVars = null;
            }

            // Always true; the outcome is only in retVal.
            return true;
        }
        #endregion
    }
}
