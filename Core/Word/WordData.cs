/*
 * Looks up and edits words for a service type. Each query or change opens a connection with the
 * inherited Connect and passes a SortedList of named parameters to ProcessRequest, along with a
 * procedure name and a return shape. It reads the result from DataSetOut, DataRowsOut or
 * NonQueryOut and disconnects in a finally block. Outcomes come back as a bool plus an enumReturn
 * code, and most methods end by turning otherwise unexplained failures into DataMainError. List
 * queries replace the shared mWords DataSet exposed as Prompts. Single-word lookups build a file
 * path by joining a word file root, read from configuration into a static field, with the stored
 * relative path.
 */
namespace Norbevik.Core.Word
{

	/// <summary>
	/// Every data call goes through the base class's Connect, ProcessRequest and Disconnect.
	/// Results must be read from its output members right after the matching ProcessRequest, before
	/// another request replaces them.
	/// </summary>
	public class WordData : DataManager.DataMain
	{

		#region "Local Properties"
		/// <summary>
		/// Session the instance was built for. The name and number lookups and GetNextWordNumber
		/// refuse to run when it is 0; a negative value passes that check but selects the
		/// no-SessionID log messages.
		/// </summary>
		private int mSessionID;

		/// <summary>
		/// Created in the constructor with this session, source and service type. Several failure
		/// paths switch its ServiceType to System, and it stays switched for every later log call
		/// on this instance.
		/// </summary>
		private DataManager.Log mLog;
		private DataManager.Log.enumReturn mLogRet;

		/*************************************************
		 * def enumReturn
		 ************************************************/
		public enum enumReturn
		{
			NoError,
			ReqPropertyNotSet,
			InsertOfNewRecordFailed,
			SessionInvalid,
			/// <summary>
			/// Returned by most methods when a call fails without setting a more specific code, or
			/// when Disconnect reports an error.
			/// </summary>
			DataMainError,
			/// <summary>
			/// Lookups return this together with true when the query succeeds but yields zero rows,
			/// so callers must check the code as well as the bool.
			/// </summary>
			NoRecords,
			DBConnectionFailed,
			Unknown
		}
		
		/// <summary>
		/// Configuration scope passed by GetFileRoot when it reads the Core/Words settings.
		/// </summary>
		private const string MACHINE_GLOBAL = "*Global";
		/// <summary>
		/// Static, so one root serves every instance and each constructor reloads it. The value -1
		/// marks a root that has not been read, and the path lookups call GetFileRoot again while
		/// it still holds that value.
		/// </summary>
		private static string mWordFileRoot = "-1";
		/// <summary>
		/// Holds the last DataSet loaded by GetWords, GetWordPanelList or GetUnknownWords; each
		/// success replaces it.
		/// </summary>
		private System.Data.DataSet mWords;

		public string WordFileRoot
		{
			get
			{
				return mWordFileRoot;
			}
		}
		
		/// <summary>
		/// Returns mWords, so its content depends on which list query succeeded last, and it is
		/// null after Dispose.
		/// </summary>
		public System.Data.DataSet Prompts
		{
			get
			{
				return mWords;
			}
		}
		
		#endregion
		
		#region "Constructor"
		/// <summary>
		/// functionReturn becomes Unknown only if setting up the log throws. A failed configuration
		/// read inside GetFileRoot is logged there and still leaves NoError.
		/// </summary>
		public WordData(int sessionID, out enumReturn functionReturn)
		{
			mWords = new System.Data.DataSet();
			functionReturn = enumReturn.NoError;
			
			try
			{
				mSessionID = sessionID;
				mLog = new DataManager.Log(out mLogRet);
				mLog.SessionID = sessionID;
				mLog.Source = "ralmefenCodes";
				mLog.ServiceType = "Core";
				functionReturn = enumReturn.NoError;
				// Called after mLog is set because GetFileRoot logs its own exceptions through it.
				GetFileRoot();
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				functionReturn = enumReturn.Unknown;
			}
		}
		#endregion
		
		#region "Destructor"
		/// <summary>
		/// Releases the DataSet and the log. Setting the fields to null makes repeat calls do
		/// nothing, and any error while disposing is swallowed so SuppressFinalize still runs.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				try
				{
					if (mWords != null)
					{
						mWords.Dispose();
						mWords = null;
					}
					
					if (mLog != null)
					{
						mLog.Dispose();
						mLog = null;
					}
				}
				catch
				{
				}
			}
			finally
			{
				 System.GC.SuppressFinalize(this);
			}
		}
		
		/// <summary>
		/// Runs only if Dispose was never called, since Dispose suppresses finalization.
		/// </summary>
		~WordData()
		{
			Dispose();
		}
		#endregion
		
		/// <summary>
		/// Copies the WordFileRoot entry of the *Global Core/Words settings into the static root.
		/// The ret codes are not examined. If the entry is missing, the root keeps its earlier
		/// value; if the value is null or not a SortedList, the resulting exception is logged and
		/// the root is likewise unchanged.
		/// </summary>
		private void GetFileRoot()
		{
			Config.ConfigMain cm = null;
			string version, objectType;
			object configValue = null;
			Config.ConfigMain.enumReturn ret = Config.ConfigMain.enumReturn.NoError;

			try
			{
				cm = new Config.ConfigMain(mSessionID, out ret);

				// version and objectType are ignored
				cm.GetConfig(MACHINE_GLOBAL, "Core", "Words", out version, out objectType, out configValue, out ret);
				System.Collections.SortedList configParams = (System.Collections.SortedList)configValue;
				
				if (configParams.ContainsKey("WordFileRoot"))
				{
					// Later lookups use this text as the leading directory in Path.Combine.
					mWordFileRoot = configParams["WordFileRoot"].ToString();
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
			}
			finally
			{
				// Disposed in finally so the config object is released whether or not the read
				// succeeded.
				if (cm != null)
				{
					cm.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Delegates with wordID "0" and final set to false.
		/// </summary>
		public virtual bool WordAddItem(string serviceType, string word, string phonetic, string number, string language, out enumReturn functionReturn)
		{
			return WordAddItem(serviceType, "0", word, phonetic, number, language, false, out functionReturn);
		}
		
		/// <summary>
		/// Same as the full overload with final set to false.
		/// </summary>
		public virtual bool WordAddItem(string serviceType, string wordID, string word, string phonetic, string number, string language, out enumReturn functionReturn)
		{
			return WordAddItem(serviceType, wordID, word, phonetic, number, language, false, out functionReturn);
		}
		
		/// <summary>
		/// Runs WordAddItem as a non-query and succeeds only when at least one row is affected;
		/// zero rows give InsertOfNewRecordFailed.
		/// </summary>
		public virtual bool WordAddItem(string serviceType, string wordID, string word, string phonetic, string number, string language, bool final, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			int final_Integer;
			bool retVal = false;

			if (dmRet == dmEnumReturn.NoError)
			{
				try
				{
					if (!Connect(out dmRet))
					{
						functionReturn = enumReturn.DBConnectionFailed;
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						retVal = false;
					}
					else
					{
						System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
						// Case-insensitive keys let output names such as RETURN_VALUE be looked up
						// without matching their case.
						System.Collections.SortedList list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
						
						SqlPassParams.Add("serviceType", serviceType);
						SqlPassParams.Add("word", word);
						SqlPassParams.Add("phonetic", phonetic);
						SqlPassParams.Add("number", number);
						// Builds the stored relative path from service type, language and word.
						// For example, IVR, en and hello give IVR\en\Words\hello.wav, with the
						// word used unchanged as the file name.
						var filePath = new System.Text.StringBuilder();
						filePath.Append(serviceType);
						filePath.Append("\\");
						filePath.Append(language);
						filePath.Append("\\");
						filePath.Append("Words");
						filePath.Append("\\");
						filePath.Append(word);
						filePath.Append(".wav");
						SqlPassParams.Add("filePath", filePath.ToString());
						SqlPassParams.Add("language", language);
						
						// The flag is sent as 1 or 0 rather than as a bool.
						if (final)
						{
							final_Integer = 1;
						}
						else
						{
							final_Integer = 0;
						}
						
						SqlPassParams.Add("final", final_Integer);
						SqlPassParams.Add("wordID", wordID);
						
						if (ProcessRequest("WordAddItem", SqlPassParams, DataReturn.AsNonQuery, "Words", ref list, out dmRet))
						{
							int rows = NonQueryOut;
							if (rows > 0)
							{
								retVal = true;
							}
							else
							{
								functionReturn = enumReturn.InsertOfNewRecordFailed;
								retVal = false;
							}
						}
						else
						{
							retVal = false;
							mLog.ServiceType = "System";
							mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
						}
					}
				}
				catch (System.Exception ex)
				{
					mLog.LogDebug(ex, out mLogRet);
					retVal = false;
				}
				finally
				{
					// Runs even when Connect failed. Its out value replaces dmRet, so the check
					// below sees the Disconnect result, not that of the earlier request.
					if (!Disconnect(out dmRet))
					{
						functionReturn = enumReturn.Unknown;
						retVal = false;
					}
				}
			}
			else
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}

			// A failed Disconnect, or a failure that set no code of its own (a failed procedure call,
			// an exception), ends as DataMainError.
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}

			return retVal;
		}
		/// <summary>
		/// Loads the WordGetItem result for a service type into mWords, where Prompts reads it. On
		/// failure mWords keeps its previous DataSet.
		/// </summary>
		public bool GetWords(string serviceType, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;

			dmEnumReturn dmRet = dmEnumReturn.NoError;
			bool retVal = false;

			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
					System.Collections.SortedList list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
					
					SqlPassParams.Add("serviceType", serviceType);
					
					if (ProcessRequest("WordGetItem", SqlPassParams, DataReturn.AsDataSet, "Words", ref list, out dmRet))
					{
						retVal = true;
						mWords = DataSetOut;
					}
					else
					{
						retVal = false;
						// Only the log text differs between these branches; a session ID of 0 or
						// below gets the no-SessionID message.
						if (mSessionID > 0)
						{
							mLog.LogEvent("ProcessRequest failed for WordGetItem", out mLogRet);
						}
						else
						{
							mLog.LogEvent("ProcessRequest failed for WordGetItem--no SessionID", out mLogRet);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}

			// Example: ProcessRequest returns false and Disconnect succeeds, leaving retVal false
			// and functionReturn NoError, which this turns into DataMainError. A
			// DBConnectionFailed code set earlier is kept.
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}

			return retVal;
		}

		/// <summary>
		/// Same flow as GetWords with the WordGetPanelList procedure. Its result also replaces
		/// mWords, so a later GetWords call overwrites it.
		/// </summary>
		public bool GetWordPanelList(string serviceType, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			bool retVal = false;

			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					var SqlPassParams = new System.Collections.SortedList();
					var list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
					
					SqlPassParams.Add("serviceType", serviceType);
					
					if (ProcessRequest("WordGetPanelList", SqlPassParams, DataReturn.AsDataSet, "Words", ref list, out dmRet))
					{
						retVal = true;
						mWords = DataSetOut;
					}
					else
					{
						retVal = false;
						if (mSessionID > 0)
						{
							mLog.LogEvent("ProcessRequest failed for WordGetPanelList", out mLogRet);
						}
						else
						{
							mLog.LogEvent("ProcessRequest failed for WordGetPanelList--no SessionID", out mLogRet);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}

			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}

			return retVal;
		}

		/// <summary>
		/// Returns its DataSet through langs instead of mWords, so Prompts is untouched. langs
		/// stays null on every failure.
		/// </summary>
		public bool GetLanguages(string serviceType, out System.Data.DataSet langs, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			dmEnumReturn dmRet = dmEnumReturn.NoError;

			var list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
			var SqlPassParams = new System.Collections.SortedList();

			langs = null;
			
			var retVal = false;

			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					SqlPassParams.Add("serviceType", serviceType);
					
					// A failure here is logged at error level with ServiceType switched to System.
					if (!ProcessRequest("WordGetLanguages", SqlPassParams, DataReturn.AsDataSet, "Scopes", ref list, out dmRet))
					{
						mLog.ServiceType = "System";
						mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
					} 
					else 
					{
						langs = DataSetOut;
						retVal = true;
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}
			
			// Returned without the DataMainError mapping the other methods use. A failed procedure
			// call gives false with functionReturn still NoError, so the bool is the only sign of
			// it.
			return retVal;
		}

		/// <summary>
		/// Loads the unknown-word list for a service type into mWords.
		/// </summary>
		public bool GetUnknownWords(string serviceType, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			bool retVal = false;

			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					var SqlPassParams = new System.Collections.SortedList();
					var list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

					// wordID is sent as the number 0 here, while the name lookups send the string
					// "0".
					SqlPassParams.Add("wordID", 0);
					SqlPassParams.Add("serviceType", serviceType);
					
					if (ProcessRequest("UnknownWordGetItem", SqlPassParams, DataReturn.AsDataSet, "UnknownWords", ref list, out dmRet))
					{
						retVal = true;
						mWords = DataSetOut;
					}
					else
					{
						retVal = false;
						if (mSessionID > 0)
						{
							mLog.LogEvent("ProcessRequest failed for UnknownWordGetItem", out mLogRet);
						}
						else
						{
							mLog.LogEvent("ProcessRequest failed for UnknownWordGetItem--no SessionID", out mLogRet);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}

			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}

			return retVal;
		}

		/// <summary>
		/// Resolves a word number to a full file path. An empty number returns false with
		/// ReqPropertyNotSet before any connection, and a session of 0 gives SessionInvalid. Zero
		/// rows give true with NoRecords and an empty filePath.
		/// </summary>
		public bool GetWordByNumber(string serviceType, string wordNumber, out string filePath, out enumReturn functionReturn)
		{
			filePath = string.Empty;
			functionReturn = enumReturn.NoError;
			
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			
			bool retVal = false;
			
			if (wordNumber != "")
			{
				if (mSessionID != 0)
				{
					try
					{
						if (!Connect(out dmRet))
						{
							functionReturn = enumReturn.DBConnectionFailed;
							mLog.LogEvent("Unable to Open Database", out mLogRet);
							retVal = false;
						}
						else
						{
							System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
							System.Collections.SortedList list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

							SqlPassParams.Add("serviceType", serviceType);
							SqlPassParams.Add("wordNumber", wordNumber);
							
							if (ProcessRequest("WordGetByNum", SqlPassParams, DataReturn.AsDataRows, "Word", ref list, out dmRet))
							{
								retVal = true;
								System.Data.DataRowCollection rows = DataRowsOut;

								if (rows.Count == 0)
								{
									retVal = true;
									functionReturn = enumReturn.NoRecords;
								}
								else
									foreach (System.Data.DataRow row in rows)
									{
										// The status comes from the first column of each row.
										// int.Parse throws on a non-numeric value, which the catch
										// turns into false and the final check into DataMainError.
										int retID = int.Parse(row[0].ToString());

										if (retID < 0)
										{
											retVal = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{
											// Retries the configuration read only while the root
											// still holds the -1 marker, for example when the
											// constructor's read found no WordFileRoot entry.
											if (mWordFileRoot == "-1")
											{
												GetFileRoot();
											}

											var tmpPath = row["FilePath"].ToString();

											// Drops one leading backslash because Path.Combine
											// returns the second argument alone when it is rooted.
											// For example, root C:\Words and
											// \IVR\en\Words\hello.wav become
											// C:\Words\IVR\en\Words\hello.wav.
											if (tmpPath.StartsWith("\\"))
											{
												tmpPath = tmpPath.Substring(1);
											}

											// With several rows, each one overwrites filePath and
											// retVal, so the last row decides both. An Unknown
											// code set by an earlier negative row is not cleared.
											filePath = System.IO.Path.Combine(mWordFileRoot, tmpPath);
											retVal = true;
										}
									}
								
							}
							else
							{
								retVal = false;
								if (mSessionID > 0)
								{
									mLog.ServiceType = "System";
									mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Delete Word--no SessionID", out mLogRet);
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						mLog.ServiceType = "System";
						mLog.LogDebug(ex, out mLogRet);
						retVal = false;
					}
					finally
					{
						if (!Disconnect(out dmRet))
						{
							functionReturn = enumReturn.Unknown;
							retVal = false;
						}
					}
				}
				else
				{
					retVal = false;
					functionReturn = enumReturn.SessionInvalid;
				}
			}
			else
			{
				functionReturn = enumReturn.ReqPropertyNotSet;
				return false;
			}
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Returns the nextNum column produced by WordGetNextNum for a service type. Zero rows give
		/// true with NoRecords and an empty nextNumber.
		/// </summary>
		public bool GetNextWordNumber(string serviceType, out string nextNumber, out enumReturn functionReturn)
		{
			nextNumber = "";
			functionReturn = enumReturn.NoError;
			
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			
			bool retVal = false;
			
			// Unlike the number and name lookups there is no input check here; only the session is
			// validated.
			if (mSessionID != 0)
			{
				try
				{
					if (!Connect(out dmRet))
					{
						functionReturn = enumReturn.DBConnectionFailed;
						mLog.LogEvent("Unable to Open Database", out mLogRet);
						retVal = false;
					}
					else
					{
						System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
						System.Collections.SortedList list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

						SqlPassParams.Add("serviceType", serviceType);
						
						if (ProcessRequest("WordGetNextNum", SqlPassParams, DataReturn.AsDataRows, "Words", ref list, out dmRet))
						{
							retVal = true;
							System.Data.DataRowCollection rows = DataRowsOut;

							if (rows.Count == 0)
							{
								retVal = true;
								functionReturn = enumReturn.NoRecords;
							}
							else
								foreach (System.Data.DataRow row in rows)
								{
									// Status comes from the first column, as in GetWordByNumber,
									// and with several rows the last one sets nextNumber.
									int retID = int.Parse(row[0].ToString());
									
									if (retID < 0)
									{
										retVal = false;
										functionReturn = enumReturn.Unknown;
									}
									else
									{
										nextNumber = row["nextNum"].ToString();
										retVal = true;
									}
								}
						}
						else
						{
							retVal = false;
							if (mSessionID > 0)
							{
								mLog.ServiceType = "System";
								mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Delete Prompt--no SessionID", out mLogRet);
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					mLog.LogDebug(ex, out mLogRet);
					retVal = false;
				}
				finally
				{
					if (!Disconnect(out dmRet))
					{
						functionReturn = enumReturn.Unknown;
						retVal = false;
					}
				}
			}
			else
			{
				retVal = false;
				functionReturn = enumReturn.SessionInvalid;
			}
			
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Runs WordDeleteItem for one ID and succeeds only when at least one row is affected.
		/// </summary>
		public bool DeleteWord(string wordID, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			bool retVal = false;
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			
			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					var SqlPassParams = new System.Collections.SortedList();
					var list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

					SqlPassParams.Add("wordID", wordID.ToString());
					
					if (ProcessRequest("WordDeleteItem", SqlPassParams, DataReturn.AsNonQuery, "Prompt", ref list, out dmRet))
					{
						System.Int32 rows = NonQueryOut;
						if (rows > 0)
						{
							retVal = true;
						}
						else
						{
							functionReturn = enumReturn.InsertOfNewRecordFailed;
							retVal = false;
						}
					}
					else
					{
						retVal = false;
						mLog.ServiceType = "System";
						mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}
			
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}

		/// <summary>
		/// Removes an unknown-word entry matched by service type and word text rather than by ID.
		/// Success again needs a positive affected-row count.
		/// </summary>
		public bool DeleteUnknownWord(string serviceType, string word, out enumReturn functionReturn)
		{
			functionReturn = enumReturn.NoError;
			bool retVal = false;
			dmEnumReturn dmRet = dmEnumReturn.NoError;
			
			try
			{
				if (!Connect(out dmRet))
				{
					functionReturn = enumReturn.DBConnectionFailed;
					mLog.LogEvent("Unable to Open Database", out mLogRet);
					retVal = false;
				}
				else
				{
					var SqlPassParams = new System.Collections.SortedList();
					var list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

					SqlPassParams.Add("serviceType", serviceType);
					SqlPassParams.Add("word", word);
					
					if (ProcessRequest("UnknownWordDeleteItem", SqlPassParams, DataReturn.AsNonQuery, "UnknownWord", ref list, out dmRet))
					{
						System.Int32 rows = NonQueryOut;
						if (rows > 0)
						{
							retVal = true;
						}
						else
						{
							functionReturn = enumReturn.InsertOfNewRecordFailed;
							retVal = false;
						}
					}
					else
					{
						retVal = false;
						mLog.ServiceType = "System";
						mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
					}
				}
			}
			catch (System.Exception ex)
			{
				mLog.LogDebug(ex, out mLogRet);
				retVal = false;
			}
			finally
			{
				if (!Disconnect(out dmRet))
				{
					functionReturn = enumReturn.Unknown;
					retVal = false;
				}
			}
			
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}

		// add unknown words to the list if not found... 01/05/2017
		public bool GetWordByName(string serviceType, string word, out string filePath, out enumReturn functionReturn)
		{
			// Delegates with logMissing set, so missing words are recorded as unknown.
			return GetWordByName(serviceType, word, true, out filePath, out functionReturn);
		}

		/// <summary>
		/// Same path resolution as GetWordByNumber, but matched by word text through WordGetItem
		/// with wordID "0". When the lookup yields zero rows and logMissing is set, a second
		/// request adds the word through UnknownWordAddItem. The result stays true with NoRecords
		/// unless that reconnect fails or the add throws.
		/// </summary>
		public bool GetWordByName(string serviceType, string word, bool logMissing, out string filePath, out enumReturn functionReturn)
		{
			filePath = string.Empty;
			functionReturn = enumReturn.NoError;
			
			dmEnumReturn dmRet = dmEnumReturn.NoError;

			System.Collections.SortedList list;
			var retVal = false;
			
			if (word != "")
			{
				if (mSessionID != 0)
				{
					try
					{
						if (!Connect(out dmRet))
						{
							functionReturn = enumReturn.DBConnectionFailed;
							mLog.LogEvent("Unable to Open Database", out mLogRet);
							retVal = false;
						}
						else
						{
							System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
							list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

							SqlPassParams.Add("wordID", "0");
							SqlPassParams.Add("word", word);
							SqlPassParams.Add("serviceType", serviceType);
							
							if (ProcessRequest("WordGetItem", SqlPassParams, DataReturn.AsDataRows, "Words", ref list, out dmRet))
							{
								retVal = true;
								System.Data.DataRowCollection rows = DataRowsOut;

								if (rows.Count == 0)
								{
									retVal = true;
									functionReturn = enumReturn.NoRecords;
								} else
								{
									foreach (System.Data.DataRow row in rows)
									{
										// Unlike GetWordByNumber, the status is read from the
										// RETURN_VALUE entry of list, which ProcessRequest
										// received by ref. If that key is absent, the indexer
										// returns null and ToString throws into the catch.
										int retID = int.Parse(list["RETURN_VALUE"].ToString());

										if (retID < 0)
										{
											retVal = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{
											if (mWordFileRoot == "-1")
											{
												GetFileRoot();
											}

											var tmpPath = row["FilePath"].ToString();

											if (tmpPath.StartsWith("\\")) 
											{
												tmpPath = tmpPath.Substring(1);
											}

											// Every row reads the same status, so either every row
											// fails or the last row's path is returned.
											filePath = System.IO.Path.Combine(mWordFileRoot, tmpPath);

											retVal = true;
										}
									}
								}
							} else
							{
								retVal = false;
								if (mSessionID > 0)
								{
									mLog.ServiceType = "System";
									mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Add Word --no SessionID", out mLogRet);
								}
							}
						}

						// add unknown words to the list if not found... 01/05/2017
						if (functionReturn == enumReturn.NoRecords && logMissing)
						{
							// Connect is called again here with no Disconnect in between; only the
							// finally block below disconnects.
							if (!Connect(out dmRet))
							{
								functionReturn = enumReturn.DBConnectionFailed;
								mLog.LogEvent("Unable to Open Database", out mLogRet);
								retVal = false;
							}
							else
							{
								var SqlPassParams = new System.Collections.SortedList();
								list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

								SqlPassParams.Add("serviceType", serviceType);
								SqlPassParams.Add("word", word);
								SqlPassParams.Add("wordID", 0);

								// The return value is not checked, and Disconnect in finally
								// overwrites its dmRet. A failed add therefore leaves retVal and
								// functionReturn as the lookup set them.
								ProcessRequest("UnknownWordAddItem", SqlPassParams, DataReturn.AsNonQuery, "UnknownWords", ref list, out dmRet);
							}
						}
					}
					catch (System.Exception ex)
					{
						mLog.ServiceType = "System";
						mLog.LogDebug(ex, out mLogRet);
						retVal = false;
					}
					finally
					{
						if (!Disconnect(out dmRet))
						{
							functionReturn = enumReturn.Unknown;
							retVal = false;
						}
					}
				}
				else
				{
					retVal = false;
					functionReturn = enumReturn.SessionInvalid;
				}
			}
			else
			{
				functionReturn = enumReturn.ReqPropertyNotSet;
				return false;
			}
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}
		
		
		/// <summary>
		/// Same lookup as GetWordByName, but returns the Phonetic column and never records missing
		/// words. Zero rows give true with NoRecords and an empty phonetic.
		/// </summary>
		public bool GetWordByNamePhonetic(string serviceType, string word, out string phonetic, out enumReturn functionReturn)
		{
			phonetic = string.Empty;
			functionReturn = enumReturn.NoError;
			
			dmEnumReturn dmRet = dmEnumReturn.NoError;

			var retVal = false;
			
			if (word != "")
			{
				if (mSessionID != 0)
				{
					try
					{
						if (!Connect(out dmRet))
						{
							functionReturn = enumReturn.DBConnectionFailed;
							mLog.LogEvent("Unable to Open Database", out mLogRet);
							retVal = false;
						}
						else
						{
							System.Collections.SortedList SqlPassParams = new System.Collections.SortedList();
							System.Collections.SortedList list = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

							SqlPassParams.Add("wordID", "0");
							SqlPassParams.Add("word", word);
							SqlPassParams.Add("serviceType", serviceType);
							
							if (ProcessRequest("WordGetItem", SqlPassParams, DataReturn.AsDataRows, "Words", ref list, out dmRet))
							{
								retVal = true;
								System.Data.DataRowCollection rows = DataRowsOut;

								if (rows.Count == 0)
								{
									retVal = true;
									functionReturn = enumReturn.NoRecords;
								} 
								else
								{
									foreach (System.Data.DataRow row in rows)
									{
										int retID = int.Parse(list["RETURN_VALUE"].ToString());

										if (retID < 0)
										{
											retVal = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{

											// Every row writes phonetic, so the last row's value
											// is returned.
											phonetic = row["Phonetic"].ToString();

											retVal = true;
										}
									}
								}
							}
							else
							{
								retVal = false;
								if (mSessionID > 0)
								{
									mLog.ServiceType = "System";
									mLog.LogDebug(DataManager.Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Add Word --no SessionID", out mLogRet);
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						mLog.ServiceType = "System";
						mLog.LogDebug(ex, out mLogRet);
						retVal = false;
					}
					finally
					{
						if (!Disconnect(out dmRet))
						{
							functionReturn = enumReturn.Unknown;
							retVal = false;
						}
					}
				}
				else
				{
					retVal = false;
					functionReturn = enumReturn.SessionInvalid;
				}
			}
			else
			{
				functionReturn = enumReturn.ReqPropertyNotSet;
				return false;
			}
			if (dmRet != dmEnumReturn.NoError || (!retVal && functionReturn == enumReturn.NoError))
			{
				retVal = false;
				functionReturn = enumReturn.DataMainError;
			}
			
			return retVal;
		}
		
	}
}
