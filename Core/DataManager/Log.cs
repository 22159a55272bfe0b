/*
 * Writes session log records to a database through the DataMain base class, and hands out
 * confirmation numbers of the form base-NN. Callers queue name/value pairs with AddValue. LogDebug
 * or LogStat then sends one insert request per queued pair, feeding the log ID returned by each
 * insert into the next, so all pairs land under one log entry. LogDebugAppend and LogStatAppend
 * add a single detail to an existing log ID. The conf methods keep the current base number and
 * two-digit transaction counter in fields, so ConfGetNext or ConfSetCurrent must run before
 * ConfGetNextTransaction or ConfGetCurrent. Results come back as a bool plus an out enumReturn
 * code.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;

namespace Norbevik.Core.DataManager
{
	/// <summary>
	/// Relies on DataMain for Connect, ProcessRequest, NonQueryOut, Reset, Disconnect and LogEvent.
	/// The queued elements, the last log ID and the conf fields are per-instance state, so every
	/// call on one instance sees what earlier calls left behind.
	/// </summary>
	[Serializable()]
	public class Log : DataMain
	{
		/// <summary>
		/// Selects the logType string that LogDebug sends. None is handled before any database
		/// work: it only empties the queue and reports success.
		/// </summary>
		[Serializable()]
		public enum LogDebugEnum { Debug, Error, Information, None };
		/// <summary>
		/// Selects the logType string that LogStat sends, either "Activity" or "Information".
		/// </summary>
		[Serializable()]
		public enum LogStatEnum { Activity, Information };
		
		
		/// <summary>
		/// Result codes passed back through the out parameters. Several of them are chosen by
		/// mapping the RETURN_VALUE string that a database request puts into userData, and the conf
		/// and append methods use Unknown for caught exceptions.
		/// </summary>
		[Serializable()]
		public enum enumReturn
		{
			NoError,
			ReqPropertyNotSet,
			InsertOfNewRecordFailed,
			InitFailed,
			ConnectionFailed,
			DisconnectFailed,
			UnableToResetState,
			CouldNotLoadConfig,
			IncorrectConfigFormat,
			UnableToProcessRequest,
			LogEventFailed,
			LogDebugFailed,
			LogDebugAppendFailed,
			CouldNotInit,
			InvalidLogID,
			LogIDNotFoundForUpdate,
			InvalidServiceType,
			InvalidLogTypeID,
			InvalidSessionID,
			LogDebugDetailsFailed,
			LogDebugUpdateFailed,
			LogMainDetailsFailed,
			InvalidActivityDesc,
			ConfTransactionMaxExceeded,
			ConfCouldNotRetrieveConfFromDB,
			Unknown
		};


		/// <summary>
		/// One queued name/value pair. It is stored boxed in the ArrayList, and every reader casts
		/// each item back to this struct.
		/// </summary>
		[Serializable()]
		public struct LogElementStruct
		{
			public String DataName, DataValue;
		}


		/// <summary>
		/// mConfNumber holds the base number and mConfTransaction holds the two-digit suffix.
		/// ConfGetNext, ConfSetCurrent and the no-argument ConfGetNextTransaction set them, and
		/// ConfGetCurrent joins them with a dash.
		/// </summary>
		private String mConfNumber, mConfTransaction;
		/// <summary>
		/// The log ID from the most recent insert that returned one. LogStat resets it to 0 before
		/// its first insert.
		/// </summary>
		private int mLogID;
		/// <summary>
		/// Queue of LogElementStruct items filled by AddValue and drained by LogDebug and LogStat.
		/// The methods read Count on it directly, so it must not be null when they run.
		/// </summary>
		private ArrayList mLogElementArray;


		/// <summary>
		/// Creates the empty element queue that AddValue and the log methods depend on. If that
		/// throws, the exception goes to LogEvent and the caller gets CouldNotInit through
		/// retValLog.
		/// </summary>
		public Log(out Log.enumReturn retValLog)
		{
			retValLog = Log.enumReturn.NoError;

			try
			{
				mLogElementArray = new ArrayList();

				retValLog = Log.enumReturn.NoError;
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);

				retValLog = Log.enumReturn.CouldNotInit;
			}
		}



		/// <summary>
		/// Drops the element queue and then disposes the base class, swallowing any exception from
		/// either step. After this, AddValue catches the null-list failure and returns
		/// UnableToResetState.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				try
				{
					this.mLogElementArray = null;

					base.Dispose();

				}
				catch
				{};
			}
			finally
			{
				// Runs in finally, so finalization is suppressed even when the cleanup above
				// throws.
				GC.SuppressFinalize(this);
			}
		}



		/// <summary>
		/// Falls back to Dispose when the object is collected without an explicit call.
		/// </summary>
		~Log()
		{
			this.Dispose();
		}



		/// <summary>
		/// ID of the log entry written by the last LogDebug or LogStat call. Pass this to
		/// LogDebugAppend or LogStatAppend to add details to that entry.
		/// </summary>
		public int LogIdentifier
		{
			get { return this.mLogID; }
		}



		/// <summary>
		/// Exposes the live queue. Any list assigned here must hold only LogElementStruct items,
		/// because the log methods cast each item and an InvalidCastException would end up in their
		/// catch blocks.
		/// </summary>
		public ArrayList LogElementArray
		{
			get { return this.mLogElementArray; }
			set { this.mLogElementArray = value; }
		}



		/// <summary>
		/// SessionID, ServiceType and Source hide the base members with new and forward every read
		/// and write to base, so both views return the same value.
		/// </summary>
		public new int SessionID
		{
			get { return base.SessionID; }
			set { base.SessionID = value; }
		}



		public new string ServiceType
		{
			get { return base.ServiceType; }
			set { base.ServiceType = value; }
		}



		public new string Source
		{
			get { return base.Source; }
			set { base.Source = value; }
		}



		/// <summary>
		/// Replaces the queue with a new list instead of clearing it. A caller still holding the
		/// old list through LogElementArray keeps its contents.
		/// </summary>
		public void ResetValues()
		{
			try
			{
				mLogElementArray = new ArrayList();
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
			}
		}



		/// <summary>
		/// Appends one pair to the queue. Nothing is sent to the database until LogDebug or LogStat
		/// runs, and duplicate names are kept as separate items.
		/// </summary>
		public void AddValue(String dataName, String dataValue, out Log.enumReturn retValLog)
		{
			try
			{
				retValLog = Log.enumReturn.NoError;

				LogElementStruct logElement = new LogElementStruct();
				logElement.DataName = dataName;
				logElement.DataValue = dataValue;

				mLogElementArray.Add(logElement);
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.UnableToResetState;
			}
		}



		/// <summary>
		/// Gets a new base number from the database and starts its transaction counter at 01.
		/// Example: if the request returns ConfirmationOut 123456, conf becomes "123456-01".
		/// </summary>
		public virtual bool ConfGetNext(out String conf, out Log.enumReturn retValLog)
		{
			const String CONFLITERAL = "Confirmation";

			conf = String.Empty;
			retValLog = Log.enumReturn.NoError;
			DataMain.dmEnumReturn retVal = DataMain.dmEnumReturn.NoError;

			try
			{
				// Resets the counter and clears the base number before the request, so a failed
				// request does not leave the previous confirmation in the fields.
				mConfTransaction = "01";

				//Conf base number is set to empty string forcing a database call to insert a new conf #
				mConfNumber = String.Empty;


				//Connect to database if needed
				if (!Connect(out retVal))
				{
					retValLog = Log.enumReturn.ConnectionFailed;
					return false;
				}

				//Create database settings for insert
				SortedList repositoryData = new SortedList();

				//Create arrays to set userdata items
				SortedList userData = new SortedList(new CaseInsensitiveComparer());


				//Insert a new conf # and see if it worked
				if (this.ProcessRequest("ConfirmationGetItem", repositoryData, DataMain.DataReturn.AsDataSet, CONFLITERAL, ref userData, out retVal) == true)
				{
					// The new number is read only from the ConfirmationOut key of userData. If
					// that key is missing, the method reports ConfCouldNotRetrieveConfFromDB.
					if (userData.ContainsKey("ConfirmationOut") == true)
					{
						mConfNumber = userData["ConfirmationOut"].ToString();
						conf = mConfNumber + "-" + mConfTransaction;

						return true;
					}
					else
					{
						retValLog = Log.enumReturn.ConfCouldNotRetrieveConfFromDB;
						return false;
					}
				}
				else
				{
					//There was an error when trying to access the database to get a new conf #
					return false;
				}
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.Unknown;
				return false;
			};
		}



		/// <summary>
		/// Computes the next confirmation from the one passed in and leaves the fields untouched.
		/// It assumes the last two characters are digits and that exactly one separator comes
		/// before them.
		/// </summary>
		public virtual bool ConfGetNextTransaction(String currentConf, out String conf, out Log.enumReturn retValLog)
		{
			conf = String.Empty;
			retValLog = Log.enumReturn.NoError;

			try
			{
				// Example: "123456-07" gives "07", which becomes 8. Fewer than two characters or
				// non-digits throw, and the catch returns Unknown.
				int confTransaction = Convert.ToInt32(currentConf.Substring(currentConf.Length - 2, 2));

				confTransaction++;

				// A counter of 99 becomes 100 and is refused with ConfTransactionMaxExceeded,
				// which keeps the suffix at two digits.
				if (confTransaction > 99)
				{
					retValLog = Log.enumReturn.ConfTransactionMaxExceeded;
					return false;
				}

				// Example: "123456-07" gives Substring(0, 6) = "123456", and the result is
				// "123456-08". Whatever separator the input had is replaced with a dash.
				conf = currentConf.Substring(0, currentConf.Length - 3) + "-" + confTransaction.ToString().PadLeft(2, '0');

				return true;
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.Unknown;
				return false;
			}
		}

        

		/// <summary>
		/// Advances the stored counter and returns the new confirmation. Example: a stored "01"
		/// becomes "02", giving "123456-02". The method depends on ConfGetNext or ConfSetCurrent
		/// having set the fields first.
		/// </summary>
		public virtual bool ConfGetNextTransaction(out String conf, out Log.enumReturn retValLog)
		{
			conf = String.Empty;
			retValLog = Log.enumReturn.NoError;

			try
			{
				int confTransaction = Convert.ToInt32(mConfTransaction);

				confTransaction++;

				if (confTransaction > 99)
				{
					retValLog = Log.enumReturn.ConfTransactionMaxExceeded;
					return false;
				}

				// PadLeft keeps two digits, so 9 becomes "09" and 10 stays "10".
				mConfTransaction = confTransaction.ToString().PadLeft(2, '0');
				
				conf = mConfNumber + "-" + mConfTransaction;

				return true;
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.Unknown;
				return false;
			}
		}



		/// <summary>
		/// Only joins the stored fields and makes no database call.
		/// </summary>
		public virtual bool ConfGetCurrent(out String conf, out Log.enumReturn retValLog)
		{
			conf = String.Empty;
			retValLog = Log.enumReturn.NoError;

			try
			{
				conf = mConfNumber + "-" + mConfTransaction;

				return true;
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.Unknown;
				return false;
			}
		}



		/// <summary>
		/// Loads an existing confirmation into the fields so the no-argument ConfGetNextTransaction
		/// can continue from it.
		/// </summary>
		public virtual bool ConfSetCurrent(String existingConfirmation, out Log.enumReturn retValLog)
		{
			retValLog = Log.enumReturn.NoError;

			try
			{
				// Example: "42-3" stores "000042" and "03". Input without a dash fails on
				// confParts[1], and the catch returns Unknown. The base part has already been
				// stored by then.
				string[] confParts = existingConfirmation.Split('-');
				mConfNumber = confParts[0].PadLeft(6, '0');
				mConfTransaction = confParts[1].PadLeft(2, '0');

				return true;
			}
			catch (System.Exception ex)
			{
				LogEvent(ex);
				retValLog = Log.enumReturn.Unknown;
				return false;
			}
		}



		/// <summary>
		/// Reports an exception in two places. It writes an Error entry to a named Windows event
		/// log, then inserts the message and any queued pairs into the database under one log ID.
		/// The queue is emptied and Disconnect is attempted afterwards, whatever the outcome.
		/// </summary>
		public virtual bool LogDebug(Exception eIn,  out Log.enumReturn retValLog)
		{
			bool retBool = true;
			DataMain.dmEnumReturn dbRetVal = DataMain.dmEnumReturn.NoError;
			retValLog = Log.enumReturn.NoError;
			String retVal;
			// Uses the exception's own Source when it has one and this object's Source otherwise.
			// The same value names the event source and fills the database source field.
			String source = eIn.Source;
			if (source == null)
			{
				source = this.Source;
			}

			try
			{
				//Make sure default values are set
				if ((base.SessionID == 0)  || (base.ServiceType == ""))
				{
					dbRetVal = DataMain.dmEnumReturn.ReqPropertyNotSet;
					retBool = false;
				}

				if (retBool == true)
				{
					// Registers the event source under the custom log the first time it is seen,
					// so WriteEntry has a source to write under.
					if (!EventLog.SourceExists(source))
					{
						EventLog.CreateEventSource(source, "Norbevik Technologies");
					}

					EventLog logEventWindow = new EventLog();
					logEventWindow.Source = source;
					logEventWindow.Log = "Norbevik Technologies";

					// Builds text such as "17:  Reported In: App Message: ... Detail: ...", where
					// Detail is the full exception string. Each queued pair is then added on its
					// own line as name=value.
					StringBuilder logText = new StringBuilder(base.SessionID.ToString());
					logText.Append(": ");
					logText.Append(" Reported In: ");
					logText.Append(eIn.Source);
					logText.Append(" Message: ");
					logText.Append(eIn.Message);
					logText.Append(" Detail: ");
					logText.Append(eIn.ToString());

					if (mLogElementArray.Count > 0)
					{
						LogElementStruct logElement;
						foreach (object logElementItem in mLogElementArray)
						{
							logElement = (LogElementStruct)logElementItem;
							logText.AppendFormat("\n{0}={1}", logElement.DataName, logElement.DataValue);
						}
					}
	
					logEventWindow.WriteEntry(logText.ToString(), EventLogEntryType.Error);

					// The EventLog is disposed right after the single write, because it is created
					// again on each call.
					logEventWindow.Dispose();
				}


				//Connect to database if needed
				if (retBool == true && !Connect(out dbRetVal))
				{
					retBool = false;
					retValLog = Log.enumReturn.ConnectionFailed;
				}

				if (retBool == true)
				{
					// The case-insensitive comparer lets the base class look up these keys without
					// regard to case. The same dictionary is reused and overwritten for every
					// element.
					SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
					repositoryData.Add("sessionID", SessionID.ToString());
					repositoryData.Add("logType", "Error");
					repositoryData.Add("source", source);
					repositoryData.Add("dataName", "Message");
					repositoryData.Add("dataValue", eIn.Message);
					repositoryData.Add("serviceType", base.ServiceType);

					// The first insert is sent with log ID "0". The ID returned by each insert
					// replaces it for the next one.
					String currentLogID = "0";
					repositoryData.Add("logID", currentLogID);

					// The message is queued only after the event text was built, so it becomes the
					// last database element rather than an extra line in the event entry. This
					// also means the queue is never empty at the check below.
					AddValue("Message", eIn.Message, out retValLog);

					if (mLogElementArray.Count > 0)
					{
						LogElementStruct logElement;
						foreach (object logElementItem in mLogElementArray)
						{
							logElement = (LogElementStruct)logElementItem;
							// Example: with queue [A=1, Message=x], the first request sends A=1
							// with logID "0" and might get "57" back. The second sends Message=x
							// with logID "57".
							repositoryData["dataName"] = logElement.DataName;
							repositoryData["dataValue"] = logElement.DataValue;
							repositoryData["logID"] = currentLogID;

							SortedList userData = new SortedList(new CaseInsensitiveComparer());
							if(ProcessRequest("LogDebugAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out dbRetVal) == false)
							{
								//Error while adding to database
								retValLog = Log.enumReturn.UnableToProcessRequest;
								retBool = false;
							}

							// NonQueryOut is read as the outcome of the last request. Zero or less
							// marks this element as a failed insert, but the loop goes on with the
							// remaining elements.
							if (NonQueryOut <= 0)
							{
								dbRetVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
								retBool = false;
							}

							if (userData.Count > 0)
							{
								// The logID returned here is carried into the next element's
								// request through currentLogID. This is what chains all elements under
								// one log entry, whose ID is kept in LogIdentifier.
								currentLogID = (String)userData["logID"];
								this.mLogID = int.Parse(currentLogID);
							}

							// Each element's RETURN_VALUE overwrites retValLog, so a later "0"
							// replaces an earlier error code. The return value stays false once
							// any element has failed.
							if (userData.ContainsKey("RETURN_VALUE") == true)
							{
								retVal = (String)userData["RETURN_VALUE"];
								switch (retVal)
								{
									case "0":       //No Error
										retValLog = Log.enumReturn.NoError;
										break;

									case "-101":    //Invalid LogTypeID
										retValLog = Log.enumReturn.InvalidLogTypeID;
										retBool = false;
										break;

									case "-103":    //Invalid LogID
										retValLog = Log.enumReturn.InvalidLogID;
										retBool = false;
										break;

									case "-104":    //LogID Not Found for Update
										retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
										retBool = false;
										break;

									case "-106":    //Invalid ServiceType
										retValLog = Log.enumReturn.InvalidServiceType;
										retBool = false;
										break;

									case "-110":    //LogDebug failed
										retValLog = Log.enumReturn.LogDebugFailed;
										retBool = false;
										break;

									case "-111":    //LogDetails failed
										retValLog = Log.enumReturn.LogDebugDetailsFailed;
										retBool = false;
										break;

									case "-112":    //LogDebug Update failed
										retValLog = Log.enumReturn.LogDebugUpdateFailed;
										retBool = false;
										break;
								}
							}

							// The base Reset runs after every element, before the next request is
							// built.
							Reset(out dbRetVal);
						}

						// The queue is set to null after the loop. ResetValues further down gives
						// the object a fresh list for later calls.
						mLogElementArray = null; //Don't log twice
					}
					else 
					{
						// Single insert with an empty name and value. The log ID is read back only
						// when NonQueryOut is positive.
						repositoryData["dataName"] = "";
						repositoryData["dataValue"] = "";
						repositoryData["logID"] = currentLogID;

						SortedList userData = new SortedList(new CaseInsensitiveComparer());
						if(ProcessRequest("LogDebugAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out dbRetVal) == false)
						{
							//Error while adding to database
							retValLog = Log.enumReturn.UnableToProcessRequest;
							retBool = false;
						}

						int recordsAffected = this.NonQueryOut;
						if (recordsAffected > 0)
						{
							String logID = (String)userData["logID"];
							this.mLogID = int.Parse(logID);
						}
						else
						{
							dbRetVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
							retBool = false;
						}

						if (userData.ContainsKey("RETURN_VALUE") == true)
						{
							retVal = (String)userData["RETURN_VALUE"];
							switch (retVal)
							{
								case "0":       //No Error
									retValLog = Log.enumReturn.NoError;
									break;

								case "-101":    //Invalid LogTypeID
									retValLog = Log.enumReturn.InvalidLogTypeID;
									retBool = false;
									break;

								case "-103":    //Invalid LogID
									retValLog = Log.enumReturn.InvalidLogID;
									retBool = false;
									break;

								case "-104":    //LogID Not Found for Update
									retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
									retBool = false;
									break;

								case "-106":    //Invalid ServiceType
									retValLog = Log.enumReturn.InvalidServiceType;
									retBool = false;
									break;

								case "-110":    //LogDebug failed
									retValLog = Log.enumReturn.LogDebugFailed;
									retBool = false;
									break;

								case "-111":    //LogDetails failed
									retValLog = Log.enumReturn.LogDebugDetailsFailed;
									retBool = false;
									break;

								case "-112":    //LogDebug Update failed
									retValLog = Log.enumReturn.LogDebugUpdateFailed;
									retBool = false;
									break;
							}
						}
					}
				}

				// Runs whether or not the steps above succeeded, so the queue never carries over
				// into the next log call.
				ResetValues();

				if (Disconnect(out dbRetVal) == false)
				{
					retBool = false;
					retValLog = Log.enumReturn.DisconnectFailed;
				}

			}
			catch (System.Exception ex)
			{
				// On an exception, the failure is written through LogEvent as a fixed message and
				// then as the exception itself, the queue is replaced, and false is returned.
				// Disconnect is not attempted on this path.
				LogEvent("Exception in LogDebug(System.Exception eIn)");
				dbRetVal = DataMain.dmEnumReturn.LogDebugFailed;
				ResetValues();
				LogEvent(ex);
				retBool = false;
			};

			return retBool;
		}



		/// <summary>
		/// Same database flow as the exception overload but without an event log entry. The logType
		/// string comes from logType, and the queued pairs become the entry's data.
		/// </summary>
		public virtual bool LogDebug(Log.LogDebugEnum logType,  out Log.enumReturn retValLog)
		{
			bool retBool = true;
			DataMain.dmEnumReturn retVal = DataMain.dmEnumReturn.NoError;
			retValLog = Log.enumReturn.NoError;
			String logTypeString = "";			

			switch (logType)
			{
				case LogDebugEnum.Debug:
					logTypeString = "Debug";
					break;
				case LogDebugEnum.Information:
					logTypeString = "Information";
					break;
				case LogDebugEnum.Error:
					logTypeString = "Error";
					break;
				case LogDebugEnum.None:
					logTypeString = "None";
					break;
				default:
					logTypeString = "Debug";
					break;
			}
			// None discards the queued pairs and returns true without connecting to the database.
			if (logType == LogDebugEnum.None)
			{
				mLogElementArray.Clear();
				return true;
			}

			try
			{
				//Make sure default values are set
				if ((base.SessionID == 0)  || (base.ServiceType == ""))
				{
					retVal = DataMain.dmEnumReturn.ReqPropertyNotSet;
					retBool = false;
				}

	
				//Connect to database if needed
				if (retBool == true && !Connect(out retVal))
				{
					retBool = false;
					retValLog = Log.enumReturn.ConnectionFailed;
				}

				if (retBool == true)
				{
					//Create arrays to set database repository items
					SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
					repositoryData.Add("sessionID", SessionID.ToString());
					repositoryData.Add("logType", logTypeString);
					repositoryData.Add("source", this.Source);
					repositoryData.Add("dataName", "Message");
					// Placeholder value. Both the loop and the else branch overwrite dataName and
					// dataValue before any request is sent.
					repositoryData.Add("dataValue", "Message");
					repositoryData.Add("serviceType", base.ServiceType);

					String currentLogID = "0";
					repositoryData.Add("logID", currentLogID);

					if (mLogElementArray.Count > 0)
					{
						LogElementStruct logElement;
						foreach (object logElementItem in mLogElementArray)
						{
							logElement = (LogElementStruct)logElementItem;
							repositoryData["dataName"] = logElement.DataName;
							repositoryData["dataValue"] = logElement.DataValue;
							repositoryData["logID"] = currentLogID;

							SortedList userData = new SortedList(new CaseInsensitiveComparer());
							if(ProcessRequest("LogDebugAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
							{
								//Error while adding to database
								retValLog = Log.enumReturn.UnableToProcessRequest;
								retBool = false;
								// When a request fails, continue skips the logID read, the result
								// mapping and Reset for that element, and the next element is
								// still sent with the last good logID.
								continue;
							}

							if (NonQueryOut <= 0)
							{
								retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
								retBool = false;
							}

							if (userData.Count > 0)
							{
								currentLogID = (String)userData["logID"];
								this.mLogID = int.Parse(currentLogID);
							}

							if (userData.ContainsKey("RETURN_VALUE") == true)
							{
								String retVal2 = (String)userData["RETURN_VALUE"];
								switch (retVal2)
								{
									case "0":       //No Error
										retValLog = Log.enumReturn.NoError;
										break;

									case "-101":    //Invalid LogTypeID
										retValLog = Log.enumReturn.InvalidLogTypeID;
										retBool = false;
										break;

									case "-103":    //Invalid LogID
										retValLog = Log.enumReturn.InvalidLogID;
										retBool = false;
										break;

									case "-104":    //LogID Not Found for Update
										retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
										retBool = false;
										break;

									case "-106":    //Invalid ServiceType
										retValLog = Log.enumReturn.InvalidServiceType;
										retBool = false;
										break;

									case "-110":    //LogDebug failed
										retValLog = Log.enumReturn.LogDebugFailed;
										retBool = false;
										break;

									case "-111":    //LogDetails failed
										retValLog = Log.enumReturn.LogDebugDetailsFailed;
										retBool = false;
										break;

									case "-112":    //LogDebug Update failed
										retValLog = Log.enumReturn.LogDebugUpdateFailed;
										retBool = false;
										break;
								}
							}

							Reset(out retVal);
						}

						mLogElementArray = null; //Don't log twice
					}
					else 
					{
						// With nothing queued, one row is written with an empty name and value so
						// the entry still gets a log ID.
						repositoryData["dataName"] = "";
						repositoryData["dataValue"] = "";
						repositoryData["logID"] = currentLogID;

						SortedList userData = new SortedList(new CaseInsensitiveComparer());
						if(ProcessRequest("LogDebugAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
						{
							//Error while adding to database
							retValLog = Log.enumReturn.UnableToProcessRequest;
							retBool = false;
						}

						if (NonQueryOut <= 0)
						{
							retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
							retBool = false;
						}

						// The log ID is read back only after an insert reported rows, so userData
						// is not read after a request that inserted nothing.
						if (NonQueryOut > 0)
						{
							String logID = (String)userData["logID"];
							this.mLogID = int.Parse(logID);
						}

						if (userData.ContainsKey("RETURN_VALUE") == true)
						{
							String retVal2 = (String)userData["RETURN_VALUE"];
							switch (retVal2)
							{
								case "0":       //No Error
									retValLog = Log.enumReturn.NoError;
									break;

								case "-101":    //Invalid LogTypeID
									retValLog = Log.enumReturn.InvalidLogTypeID;
									retBool = false;
									break;

								case "-103":    //Invalid LogID
									retValLog = Log.enumReturn.InvalidLogID;
									retBool = false;
									break;

								case "-104":    //LogID Not Found for Update
									retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
									retBool = false;
									break;

								case "-106":    //Invalid ServiceType
									retValLog = Log.enumReturn.InvalidServiceType;
									retBool = false;
									break;

								case "-110":    //LogDebug failed
									retValLog = Log.enumReturn.LogDebugFailed;
									retBool = false;
									break;

								case "-111":    //LogDetails failed
									retValLog = Log.enumReturn.LogDebugDetailsFailed;
									retBool = false;
									break;

								case "-112":    //LogDebug Update failed
									retValLog = Log.enumReturn.LogDebugUpdateFailed;
									retBool = false;
									break;
							}
						}
					}
				}

				ResetValues();

				if (Disconnect(out retVal) == false)
				{
					retBool = false;
					retValLog = Log.enumReturn.DisconnectFailed;
				}

			}
			catch (System.Exception ex)
			{
				LogEvent("Exception in LogDebug(Log.LogDebugEnum logType)");
				retVal = DataMain.dmEnumReturn.LogDebugFailed;
				ResetValues();
				LogEvent(ex);
				retBool = false;
			};

			return retBool;
		}



		/// <summary>
		/// Adds one name/value detail to an existing log ID through a separate detail request. The
		/// queue is not sent. logType matters only for None, which clears the queue and returns
		/// true without any database call.
		/// </summary>
		public bool LogDebugAppend(int logID, LogDebugEnum logType, String dataName, String dataValue, out Log.enumReturn retValLog)
		{
			bool retBool = true;
			retValLog = Log.enumReturn.NoError;
			if (logType == LogDebugEnum.None)
			{
				mLogElementArray.Clear();
				return true;
			}

			DataMain.dmEnumReturn retVal;

			try
			{
				//Connect to database if needed
				if (retBool == true && !Connect(out retVal))
				{
					retBool = false;
					retValLog = Log.enumReturn.ConnectionFailed;
				}

				if (retBool == true)
				{
					SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
					repositoryData.Add("dataName", dataName);
					repositoryData.Add("dataValue", dataValue);
					// The log ID is sent as a string. Pass LogIdentifier from a previous LogDebug
					// call to attach this detail to that entry.
					repositoryData.Add("logID", logID.ToString());

					SortedList userData = new SortedList(new CaseInsensitiveComparer());
					if(ProcessRequest("LogDebugDetailAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
					{
						//Error while adding to database
						retValLog = Log.enumReturn.UnableToProcessRequest;
						retBool = false;
					}
					// Disconnect and ResetValues run only when the insert reported rows. A failed
					// insert leaves the connection as it was and the queue untouched.
					if (NonQueryOut > 0)
					{
						ResetValues();

						if (Disconnect(out retVal) == false)
						{
							retBool = false;
							retValLog = Log.enumReturn.DisconnectFailed;
						}
						else
						{
							retBool = true;
						}
					}
					else
					{
						retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
						retBool = false;
					}
					// In this request, -101 means an invalid log ID, while the LogDebug requests
					// use -101 for an invalid log type. Codes are mapped separately for each
					// request for this reason.
					if (userData.ContainsKey("RETURN_VALUE") == true)
					{
						String retValue = (String)userData["RETURN_VALUE"];
						switch (retValue)
						{
							case "0":       //No Error
								retValLog = Log.enumReturn.NoError;
								break;

							case "-101":    //Invalid LogID
								retValLog = Log.enumReturn.InvalidLogID;
								retBool = false;
								break;

							case "-110":    //LogDebugDetail failed
								retValLog = Log.enumReturn.LogDebugAppendFailed;
								retBool = false;
								break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				retVal = DataMain.dmEnumReturn.LogDebugAppendFailed;
				ResetValues();
				LogEvent(ex);
				retBool = false;
			};

			return retBool;
		}



		/// <summary>
		/// Writes a statistics entry through the "LogAddItem" request. Session and service type
		/// come from the arguments instead of the properties, so no required-property check is
		/// made. The queued pairs are sent the same way LogDebug sends them, and confirmationNo and
		/// activity go with every row.
		/// </summary>
		public virtual bool LogStat(Int32 sessionID, Log.LogStatEnum logType, String serviceType, String activity, String confirmationNo, out Log.enumReturn retValLog)
		{
			DataMain.dmEnumReturn retVal = DataMain.dmEnumReturn.NoError;
			retValLog = Log.enumReturn.NoError;
			bool retBool = true;

			try
			{
				String logTypeString = "";			

				switch (logType)
				{
					case LogStatEnum.Activity:
						logTypeString = "Activity";
						break;
					case LogStatEnum.Information:
						logTypeString = "Information";
						break;
					// Not reached for the two defined LogStatEnum values. It covers any other
					// integer cast to the enum.
					default:
						logTypeString = "Debug";
						break;
				}

	

				//Connect to database if needed
				if (retBool == true && !Connect(out retVal))
				{
					retBool = false;
					retValLog = Log.enumReturn.ConnectionFailed;
				}

				if (retBool == true)
				{
					//Create arrays to set database repository items
					SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
					repositoryData.Add("sessionID", sessionID.ToString());
					repositoryData.Add("logType", logTypeString);
					repositoryData.Add("activityDesc", activity);
					repositoryData.Add("dataName", "Message");
					repositoryData.Add("dataValue", "Message");
					repositoryData.Add("serviceType", serviceType);
					repositoryData.Add("confirmationNo", confirmationNo);

					// mLogID is reset to 0 here and sent as an int rather than a string. Each
					// returned ID is stored back in mLogID, which carries it into the next
					// element's request.
					mLogID = 0;
					repositoryData.Add("logID", mLogID);

					if (mLogElementArray.Count > 0)
					{
						LogElementStruct logElement;
						foreach (object logElementItem in mLogElementArray)
						{
							logElement = (LogElementStruct)logElementItem;
							repositoryData["dataName"] = logElement.DataName;
							repositoryData["dataValue"] = logElement.DataValue;
							repositoryData["logID"] = mLogID;

							SortedList userData = new SortedList(new CaseInsensitiveComparer());
							if(ProcessRequest("LogAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
							{
								//Error while adding to database
								retValLog = Log.enumReturn.UnableToProcessRequest;
								retBool = false;
							}

							if (this.NonQueryOut <= 0)
							{
								retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
								retBool = false;
							}

							if (userData.Count > 0)
							{
								String logID = (String)userData["logID"];
								this.mLogID = int.Parse(logID);
							}

							// This request's code table differs from LogDebug's. -101 means
							// invalid session, -105 means an invalid activity description, and
							// -110 and -112 map to InsertOfNewRecordFailed and
							// LogDebugAppendFailed.
							if (userData.ContainsKey("RETURN_VALUE") == true)
							{
								String retVal2 = (String)userData["RETURN_VALUE"];
								switch (retVal2)
								{
									case "0":       //No Error
										retValLog = Log.enumReturn.NoError;
										break;

									case "-101":    //Invalid SessionID
										retValLog = Log.enumReturn.InvalidSessionID;
										retBool = false;
										break;

									case "-103":    //Invalid LogID
										retValLog = Log.enumReturn.InvalidLogID;
										retBool = false;
										break;

									case "-104":    //LogID Not Found for Update
										retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
										retBool = false;
										break;

									case "-105":
										retValLog = Log.enumReturn.InvalidActivityDesc;
										retBool = false;
										break;

									case "-106":    //Invalid Service Type
										retValLog = Log.enumReturn.InvalidServiceType;
										retBool = false;
										break;

									case "-110":    //LogDebug failed
										retValLog = Log.enumReturn.InsertOfNewRecordFailed;
										retBool = false;
										break;

									case "-111":    //LogDetails failed
										retValLog = Log.enumReturn.LogDebugDetailsFailed;
										retBool = false;
										break;

									case "-112":    //LogDebug Update  failed
										retValLog = Log.enumReturn.LogDebugAppendFailed;
										retBool = false;
										break;
								}
							}

							Reset(out retVal);
						}

						mLogElementArray = null; //Don't log twice
					}
					else
					{
						repositoryData["dataName"] = "";
						repositoryData["dataValue"] = "";
						repositoryData["logID"] = mLogID;

						SortedList userData = new SortedList(new CaseInsensitiveComparer());
						if(ProcessRequest("LogAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
						{
							//Error while adding to database
							retValLog = Log.enumReturn.UnableToProcessRequest;
							retBool = false;
						}

						if (NonQueryOut <= 0)
						{
							retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
							retBool = false;
						}

						if (userData.Count > 0)
						{
							String logID = (String)userData["logID"];
							this.mLogID = int.Parse(logID);
						}

						if (userData.ContainsKey("RETURN_VALUE") == true)
						{
							String retVal2 = (String)userData["RETURN_VALUE"];
							switch (retVal2)
							{
								case "0":       //No Error
									retValLog = Log.enumReturn.NoError;
									break;

								case "-101":    //Invalid SessionID
									retValLog = Log.enumReturn.InvalidSessionID;
									retBool = false;
									break;

								case "-103":    //Invalid LogID
									retValLog = Log.enumReturn.InvalidLogID;
									retBool = false;
									break;

								case "-104":    //LogID Not Found for Update
									retValLog = Log.enumReturn.LogIDNotFoundForUpdate;
									retBool = false;
									break;

								case "-105":
									retValLog = Log.enumReturn.InvalidActivityDesc;
									retBool = false;
									break;

								case "-106":    //Invalid Service Type
									retValLog = Log.enumReturn.InvalidServiceType;
									retBool = false;
									break;

								case "-110":    //LogDebug failed
									retValLog = Log.enumReturn.InsertOfNewRecordFailed;
									retBool = false;
									break;

								case "-111":    //LogDetails failed
									retValLog = Log.enumReturn.LogDebugDetailsFailed;
									retBool = false;
									break;

								case "-112":    //LogDebug Update  failed
									retValLog = Log.enumReturn.LogDebugAppendFailed;
									retBool = false;
									break;
							}
						}

						// Reset also follows the single insert here, which LogDebug does not do.
						Reset(out retVal);
					}
				}
			}
			catch (System.Exception ex)
			{
				// On an exception, the queue is dropped and the failure is written through
				// LogEvent. ResetValues recreates the list so the code after the try still has one
				// to work with.
				mLogElementArray = null;
				LogEvent("Exception in LogStat(...)");
				retBool = false;
				ResetValues();
				LogEvent(ex);
			};

			// These lines sit outside the try, so the queue is cleared and Disconnect is attempted
			// on every path, including after a caught exception or a failed Connect.
			ResetValues();

			if (Disconnect(out retVal) == false)
			{
				retBool = false;
				retValLog = Log.enumReturn.DisconnectFailed;
			}

			return retBool;
		}



		/// <summary>
		/// Same shape as LogDebugAppend, but adds the detail through the "LogMainDetailAddItem"
		/// request to an entry created by LogStat. Disconnect runs only when rows were inserted.
		/// </summary>
		public bool LogStatAppend(int logID, String dataName, String dataValue, out Log.enumReturn retValLog)
		{
			bool retBool = true;
			retValLog = Log.enumReturn.NoError;
			DataMain.dmEnumReturn retVal;

			try
			{
				//Connect to database if needed
				if (retBool == true && !Connect(out retVal))
				{
					retBool = false;
					retValLog = Log.enumReturn.ConnectionFailed;
				}

				if (retBool == true)
				{
					SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
					repositoryData.Add("dataName", dataName);
					repositoryData.Add("dataValue", dataValue);
					repositoryData.Add("logID", logID.ToString());

					SortedList userData = new SortedList(new CaseInsensitiveComparer());
					if(ProcessRequest("LogMainDetailAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "Log", ref userData, out retVal) == false)
					{
						//Error while adding to database
						retValLog = Log.enumReturn.UnableToProcessRequest;
						retBool = false;
					}

					if (this.NonQueryOut > 0)
					{
						ResetValues();

						if (Disconnect(out retVal) == false)
						{
							retBool = false;
							retValLog = Log.enumReturn.DisconnectFailed;
						}
						else
						{
							retBool = true;
						}
					}
					else
					{
						retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
						retBool = false;
					}

					// Here -110 maps to LogMainDetailsFailed. A RETURN_VALUE that is not listed
					// leaves retValLog as it was.
					if (userData.ContainsKey("RETURN_VALUE") == true)
					{
						String retValue = (String)userData["RETURN_VALUE"];
						switch (retValue)
						{
							case "0":       //No Error
								retValLog = Log.enumReturn.NoError;
								break;

							case "-101":    //Invalid LogID
								retValLog = Log.enumReturn.InvalidLogID;
								retBool = false;
								break;

							case "-110":    //LogMainDetail failed
								retValLog = Log.enumReturn.LogMainDetailsFailed;
								retBool = false;
								break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				retVal = DataMain.dmEnumReturn.LogDebugAppendFailed;
				ResetValues();
				LogEvent(ex);
				retBool = false;
			};

			return retBool;
		}



		/// <summary>
		/// Wraps the base LogEvent's bool result in an enumReturn, giving LogEventFailed when it
		/// returns false.
		/// </summary>
		public bool LogEvent(String message, out Log.enumReturn logRet)
		{
			if (base.LogEvent(message) == false)
			{
				logRet = Log.enumReturn.LogEventFailed;
				return false;
			}
			else
			{
				logRet = Log.enumReturn.NoError;
				return true;
			}
		}


		/// <summary>
		/// Exception overload of the same wrapper.
		/// </summary>
		public bool LogEvent(Exception ex, out Log.enumReturn logRet)
		{
			if (base.LogEvent(ex) == false)
			{
				logRet = Log.enumReturn.LogEventFailed;
				return false;
			}
			else
			{
				logRet = Log.enumReturn.NoError;
				return true;
			}
		}

        /// <summary>
        /// Inserts one host data exception record built from the arguments and the current
        /// SessionID and ServiceType. The element queue is not used. The method returns true only
        /// when the request succeeded, NonQueryOut is positive and Disconnect succeeds.
        /// </summary>
        public virtual bool LogDataHostException(string processName,
                                                 string inspection,
                                                 string permit,
                                                 string inspectorPin, 
                                                 string inspectionDate,
                                                 string description,
                                                 string valuesIn,
                                                 string valuesOut,
                                                 bool markAsViewedYN,
                                                 Int64 inspectTrackKey,
                                                 out Log.enumReturn retValLog)

        {
            bool retBool = true;
            DataMain.dmEnumReturn retVal = DataMain.dmEnumReturn.NoError;
            retValLog = Log.enumReturn.NoError;

            try
            {
                //Make sure default values are set
                if ((base.SessionID == 0) || (base.ServiceType == ""))
                {
                    // Returns before connecting, so there is nothing to disconnect. retValLog
                    // stays NoError on this path.
                    retVal = DataMain.dmEnumReturn.ReqPropertyNotSet;
                    return false;
                }

                //Connect to database if needed
                if (!Connect(out retVal))
                {
                    retValLog = Log.enumReturn.ConnectionFailed;
                    return false;
                }

                SortedList userData = new SortedList(new CaseInsensitiveComparer());

                //Create arrays to set database repository items
                SortedList repositoryData = new SortedList(new CaseInsensitiveComparer());
                repositoryData.Add("sessionID", SessionID.ToString());
                repositoryData.Add("serviceType", ServiceType);
                repositoryData.Add("processName", processName);
                repositoryData.Add("inspection", inspection);
                repositoryData.Add("permit", permit);
                repositoryData.Add("inspectorPin", inspectorPin);
                repositoryData.Add("inspectionDate", inspectionDate);
                repositoryData.Add("exceptionDesc", description);
                repositoryData.Add("paramValuesIn", valuesIn);
                repositoryData.Add("paramValuesOut", valuesOut);
                // Stored as a boxed bool rather than a string, unlike most other values here.
                if (markAsViewedYN)
                    repositoryData.Add("markAsViewedYN", true);
                else
                    repositoryData.Add("markAsViewedYN", false);
                repositoryData.Add("inspecTrackKey", inspectTrackKey);
                // A zero ID goes in with the new record. The request's userData is not read
                // afterwards.
                repositoryData.Add("hostDataExceptionID", 0);

                if (ProcessRequest("HostDataExceptionAddItem", repositoryData, DataMain.DataReturn.AsNonQuery, "", ref userData, out retVal) == false)
                {
                    retValLog = Log.enumReturn.UnableToProcessRequest;
                    retBool = false;
                }
                else
                {
                    // NonQueryOut is checked only when the request itself succeeded.
                    if (NonQueryOut <= 0)
                    {
                        retVal = DataMain.dmEnumReturn.InsertOfNewRecordFailed;
                        retBool = false;
                    }
                    else
                    {
                        retBool = true;
                    }
                }

                // Disconnect runs after a successful or a failed insert. Its failure overrides
                // retValLog with DisconnectFailed.
                if (Disconnect(out retVal) == false)
                {
                    retBool = false;
                    retValLog = Log.enumReturn.DisconnectFailed;
                }
            }
            catch (System.Exception ex)
            {
                // A thrown exception clears the queue, is written through LogEvent, and makes the
                // method return false.
                retVal = DataMain.dmEnumReturn.LogHostDataExceptionFailed;
                ResetValues();
                LogEvent(ex);
                retBool = false;
            };

            return retBool;
        }

	}
}
