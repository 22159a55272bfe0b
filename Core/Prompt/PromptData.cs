/*
 * Wraps the prompt stored procedures behind methods that mostly follow one shape: connect through
 * the inherited DataMain layer, send one named procedure with a SortedList of parameters, read the
 * reply as a DataSet, a row collection or an affected-row count, and disconnect in a finally
 * block. Results come back as a bool plus an enumReturn out value. GetCategories, GetServiceTypes
 * and GetPromptsByCategory also keep their DataSet on the instance, where the matching property
 * exposes it until the next call or Dispose. Prompt lookups join the relative FilePath from the
 * database onto a root folder read from configuration. That root is held in a static field shared
 * by every instance. The full AddPrompt builds the relative path that those lookups later resolve.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Text;
using Norbevik.Core.DataManager;
using Norbevik.Core.Config;

namespace Norbevik.Core.Prompt
{
	/// <summary>
	/// Handles all calls to the database corresponding to 
	/// Prompts.
	/// </summary>
	public class PromptData:Norbevik.Core.DataManager.DataMain
	{
		/// <summary>
		/// Machine name handed to ConfigMain.GetConfig, together with "Core" and "Prompt", when
		/// GetFileRoot looks up the PromptFileRoot key.
		/// </summary>
		private const string MACHINE_GLOBAL = "*Global";

		/// <summary>
		/// This constructor initializes the class and sets
		/// the Session ID property.
		/// </summary>
		public PromptData(int sessionID, out enumReturn functionReturn)
		{
			// The session ID must be stored before GetFileRoot runs, because GetFileRoot passes it
			// to ConfigMain. GetFileRoot catches and logs its own exceptions, so a missing root
			// still ends with NoError here. The prompt lookups retry it while the static root is
			// still "-1".
			try
			{
				mSessionID = sessionID;
				mLog = new Log(out mLogRet);
				mLog.SessionID = sessionID;
				mLog.Source = "norlaVan";
				mLog.ServiceType = "Core";
				GetFileRoot();

				functionReturn = enumReturn.NoError;
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				functionReturn = enumReturn.Unknown;
			}
		}

		#region enumReturn

		/// <summary>
		/// Defines the valid values to a for the function return
		/// enumerator. If a function has no output, it returns 
		/// type this enum .
		/// </summary>
		public enum enumReturn
		{
			/// <summary>
			/// Each public method starts from NoError, and later steps overwrite it in order, so
			/// the last assignment wins. The request outcome comes first, then DataMainError for a
			/// non-zero DataMain status, then Unknown when Disconnect in finally fails.
			/// </summary>
			NoError = 0,
			ReqPropertyNotSet = 1,
			InsertOfNewRecordFailed = 2,
			SessionInvalid = 3,
			DataMainError = 4,
			NoRecords = 5,
			InvalidFileName = 6,
			Unknown = 7
		} // enum -- enumReturn


		#endregion

		#region DISPrompt

		public class DISPrompt
		{
			public string Number;
			public string Text;
			public string Language;
			public int ID;
		}
		#endregion

		#region mVars

		/// <summary>
		/// Each DataSet field holds the last result of GetCategories, GetServiceTypes or
		/// GetPromptsByCategory. The older set is disposed before a new request, and Dispose
		/// releases whatever remains.
		/// </summary>
		private System.Data.DataSet mCategories;
		private System.Data.DataSet mServiceTypes;
		private System.Data.DataSet mPrompts;
		/// <summary>
		/// Zero means no session. The session-checked methods then skip the database and report
		/// SessionInvalid.
		/// </summary>
		private int mSessionID;
		private Log mLog;
		private Log.enumReturn mLogRet;

		#endregion
		
		#region mProps

		/// <summary>
		/// Null before the first GetCategories call and after Dispose. Otherwise it is the set that
		/// call produced.
		/// </summary>
		public System.Data.DataSet Categories
		{
			get
			{
				return mCategories;
			}
		}

        /// <summary>
        /// Returns the static root shared by every instance. It reads "-1" until some instance's
        /// GetFileRoot finds a PromptFileRoot entry.
        /// </summary>
        public string PromptFileRoot
        {
            get 
            {
                return mPromptFileRoot;
            }
        }


		public System.Data.DataSet ServiceTypes
		{
			get
			{
				return mServiceTypes;
			}
		}

		/// <summary>
		/// Filled only when GetPromptsByCategory finds at least one row with a non-negative status
		/// code.
		/// </summary>
		public System.Data.DataSet Prompts
		{
			get
			{
				return mPrompts;
			}
		}

		#endregion

		#region MethodsAchieved

		/// <summary>
		/// Explicit way to call the destructor. makes use of the
		/// object easier
		/// </summary>
		public override void Dispose()
		{
			// Each DataSet is set to null after disposal, so a later call to Dispose skips it.
			// Exceptions are swallowed so that SuppressFinalize in the finally block still runs.
			try
			{
				if (mCategories != null)
				{
					mCategories.Dispose();
					mCategories = null;
				}
				if (mServiceTypes != null)
				{
					mServiceTypes.Dispose();
					mServiceTypes = null;
				}
				if (mPrompts != null)
				{
					mPrompts.Dispose();
					mPrompts = null;
				}
				if (mLog != null)
					mLog.Dispose();
			}
			catch
			{
			}
			finally
			{
				// remove me from the finalization queue since
				// I've already been disposed of
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// 'Destructor function
		/// </summary>
		~PromptData()
		{
			// make sure resources have been released
			this.Dispose();
		}

		// used for optimization, so that the session ID does
		// not need to be constantly used to go find the prompt
		// file root.
		static string mPromptFileRoot = "-1";

		/// <summary>
		/// Reads the Prompt settings under MACHINE_GLOBAL and copies the PromptFileRoot entry into
		/// the static field, so one successful read serves every instance afterwards. When the key
		/// is absent the field keeps its earlier value, which is "-1" if nothing has loaded yet.
		/// GetConfig hands back an object that is cast to SortedList. If it is null, the cast gives
		/// null and ContainsKey throws; the catch logs this and the root stays unchanged.
		/// </summary>
		private void GetFileRoot()
		{
			string groupName;
			string enterpriseName;
			object oConfig = null;
			ConfigMain.enumReturn retConfig;
			System.Collections.SortedList configList;

			try
			{
				groupName = string.Empty;
				enterpriseName = string.Empty;

				ConfigMain Config = new ConfigMain(mSessionID, out retConfig);

				Config.GetConfig(MACHINE_GLOBAL, "Core",
					"Prompt", out groupName,
					out enterpriseName, out oConfig, out retConfig);

				configList = (SortedList)oConfig;
			
				if (configList.ContainsKey("PromptFileRoot"))
				{
					mPromptFileRoot = configList["PromptFileRoot"].ToString();
				}

				Config.Dispose();
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
			}
		}
		/// <summary>
		/// Call the server side database function to delete
		/// the selected prompt record.
		/// </summary>
		public bool DeletePrompt(int promptID, out enumReturn functionReturn)
		{
			// Sends promptID to PromptDeleteItem as a non-query and counts success only when at
			// least one row was affected. Zero affected rows report InsertOfNewRecordFailed, the
			// same code the insert methods use for zero rows.
			bool retValue = false;
			functionReturn = enumReturn.NoError;

			try
			{
				dmEnumReturn ret = 0;
				if (mSessionID != 0)
				{
					try
					{
						// Connect's status lands in ret, but ProcessRequest's out parameter then
						// replaces it. The check after the session block therefore sees the
						// request's status.
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						proc_ParamList.Add("promptID",promptID.ToString()) ;
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						if (ProcessRequest("PromptDeleteItem",proc_ParamList,(DataMain.DataReturn.AsNonQuery),"Prompt",ref result, out ret))
						{
							int affectedRows = NonQueryOut;
							if (affectedRows > 0)
							{
								retValue = true;
							}
							else
							{
								functionReturn = enumReturn.InsertOfNewRecordFailed;
								retValue = false;
							} //	Insert Success

						}
						else
						{
							retValue = false;
							// Inside the non-zero session branch this test fails only for a
							// negative session ID. That is the one case that writes the "no
							// SessionID" event instead of the error debug entry.
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Delete Prompt -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} //	Session Valid.
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	Session Valid.

				// ret is still zero when the session check failed, so SessionInvalid survives. Any
				// non-zero DataMain status from the request overrides whatever code was set above.
				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			} 
			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				// A fresh local receives the Disconnect status, so ret is untouched and only the
				// bool matters. A false result overrides the outcome to Unknown, even after a
				// successful delete.
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			

			return retValue;
		} // DeletePrompt

		/// <summary>
		/// Call the server side database function which returns
		/// a data set containing prompt categories.
		/// </summary>
		public bool GetCategories(string serviceType, out enumReturn functionReturn)
		{
			// Runs PromptCategoryGetItem filtered by serviceType and keeps the resulting DataSet
			// in mCategories. Callers read the data through the Categories property; the return
			// value only signals success.
			bool retValue = false;
			functionReturn = enumReturn.NoError;

			try
			{
				dmEnumReturn ret = 0;
					
				// The previous DataSet is disposed before the request and is replaced only when
				// the request succeeds.
				if (mCategories != null)
				{
					mCategories.Dispose();
				}

				if (mSessionID != 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						proc_ParamList.Add("serviceType", serviceType);
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						if (ProcessRequest("PromptCategoryGetItem",proc_ParamList,(DataMain.DataReturn.AsDataSet),"Categories",ref result, out ret))
						{
							mCategories = DataSetOut;

							retValue = true;							
						}
						else
						{
							retValue = false;
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Get Prompt Categories -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} // Session Valid
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	end Session Valid.

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			} 
			finally
			{
				// Make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;
		} // GetCategories


		/// <summary>
		/// Call the server side database function which returns
		/// a data set containing distinct service types.
		/// </summary>
		public bool GetServiceTypes(out enumReturn functionReturn)
		{
			// Same shape as GetCategories, but ServiceTypeGetItem is sent with an empty parameter
			// list. The result is kept in mServiceTypes for the ServiceTypes property.
			bool retValue = false;
			functionReturn = enumReturn.NoError;

			try
			{
				dmEnumReturn ret = 0;
					
				if (mServiceTypes != null)
				{
					mServiceTypes.Dispose();
				}

				if (mSessionID != 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						if (ProcessRequest("ServiceTypeGetItem",proc_ParamList,(DataMain.DataReturn.AsDataSet),"ServiceTypes",ref result, out ret))
						{
							mServiceTypes = DataSetOut;
							retValue = true;							
						}
						else
						{
							retValue = false;
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Get Service Types -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} // Session Valid
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	end Session Valid.

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}	
			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;
		} // GetServiceTypes


		/// <summary>
		/// Call the server side database function which returns
		/// prompt records by category.
		/// </summary>
		public bool GetPromptsByCategory(string serviceType, string promptLanguage, string promptCategory, out System.Collections.ArrayList promptListOut, out enumReturn functionReturn)
		{
			// Fills two outputs from one procedure. A list built through a Prompt instance goes to
			// promptListOut, and the raw DataSet is kept in mPrompts. promptListOut starts as an
			// empty list, so callers get an empty list rather than null when nothing matches or
			// the call fails.
			bool retValue = false;
			functionReturn = enumReturn.NoError;
			promptListOut = new System.Collections.ArrayList();

			try
			{
				dmEnumReturn ret = 0;
				// Becomes true once any row with a non-negative status has been added. It alone
				// decides whether the second query runs and the outputs are filled.
				bool hadData = false;
					
				if (mPrompts != null)
				{
					mPrompts.Dispose();
				}

				if (mSessionID != 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						SortedList result = new SortedList(new CaseInsensitiveComparer());

						// PromptGetItem receives the same five parameters as in GetPromptByName,
						// but with promptID "0" and an empty promptName. That leaves serviceType,
						// promptCategory and promptLanguage as the values this call varies.
						proc_ParamList.Add("promptID", "0");
						proc_ParamList.Add("promptName", "");
						proc_ParamList.Add("serviceType", serviceType);
						proc_ParamList.Add("promptCategory", promptCategory);
						proc_ParamList.Add("promptLanguage", promptLanguage);

						if (ProcessRequest("PromptGetItem",proc_ParamList,(DataMain.DataReturn.AsDataRows),"Prompt",ref result, out ret))
						{
							retValue = true;
							DataRowCollection rows = DataRowsOut;						
							// PromptsReset runs on the new Prompt instance before any AddPrompt.
							// Its Prompts list is later handed out as promptListOut.
							Prompt prompt = new Prompt(mSessionID);
							prompt.PromptsReset();

							foreach (DataRow row in rows)
							{
								// Column 0 of each row carries a status code. A negative code sets
								// false and Unknown without stopping the loop. int.Parse throws on
								// a non-numeric value, and the inner catch logs that as a false
								// result.
								int retCode = int.Parse(row[0].ToString());

								if (retCode < 0)
								{
									retValue = false;
									functionReturn = enumReturn.Unknown;
								}
								else
								{												
									Prompt.enumReturn retVal = Prompt.enumReturn.NoError;
									// Category, language and service type come from this call's
									// arguments, not from the row. Every collected prompt
									// therefore carries the filters it was queried with.
									prompt.AddPrompt(
										
										row["PromptName"].ToString(),  
										row["PromptText"].ToString(),
										row["PromptNumber"].ToString(),
										promptCategory,
										promptLanguage,
										serviceType,
										Convert.ToInt32(row["PromptID"].ToString()),
										out retVal
										);

									hadData = true;
								}
							}


							if (hadData)
							{
								// Reset runs before the same procedure and parameters are sent
								// again, this time as a DataSet for mPrompts. The bool from this
								// second request is not checked; its status reaches the check
								// below through ret. retValue is set true here even if an earlier
								// row had a negative code, while functionReturn keeps Unknown from
								// that row.
								Reset(out ret);
								result = new SortedList(new CaseInsensitiveComparer());
								ProcessRequest("PromptGetItem",proc_ParamList,(DataMain.DataReturn.AsDataSet),"Prompt",ref result, out ret);
								mPrompts = DataSetOut;
								promptListOut = prompt.Prompts;
								retValue = true;
							}

						}
						else
						{
							retValue = false;
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Get Prompts By Category -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} // Session Valid
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	end Session Valid.

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}	
			
			finally
			{
				// Make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;
		} // GetPromptsByCategory


		/// <summary>
		/// Call the server side database function which returns
		/// prompt records by language.
		/// </summary>
		public bool GetPromptsByLanguage(string serviceType, string promptLanguage,
            out System.Data.DataSet promptList, out enumReturn functionReturn)
		{
			// Passes String.Empty as promptCategory to the five-argument overload, which sends it
			// unchanged as the category parameter.
			return GetPromptsByLanguage( serviceType,  promptLanguage,
            String.Empty, out   promptList, out   functionReturn);
		}

		/// <summary>
		/// Call the server side database function which returns
		/// prompt records by language and category.
		/// </summary>
		public bool GetPromptsByLanguage(string serviceType, string promptLanguage,
            string promptCategory, out System.Data.DataSet promptList, out enumReturn functionReturn)
		{
			// Unlike GetPromptsByCategory, this keeps nothing on the instance: the DataSet goes
			// only to promptList. promptList stays null unless the request succeeds. A failed
			// request is logged, but functionReturn stays NoError unless ret is non-zero or
			// Disconnect fails.
			bool retValue = false;
			functionReturn = enumReturn.NoError;

			promptList = null;

			try
			{
				dmEnumReturn ret = 0;

				if (mSessionID != 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						proc_ParamList.Add("serviceType", serviceType);
						proc_ParamList.Add("promptLanguage", promptLanguage);
                        proc_ParamList.Add("promptCategory", promptCategory);

						if (!ProcessRequest("PromptGetPromptsByLanguage",proc_ParamList,(DataMain.DataReturn.AsDataSet),"Prompts",ref result, out ret))
						{
							mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
						}
						else
						{
							promptList=	DataSetOut;
							retValue = true;
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} // Session Valid
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	end Session Valid.

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}	
			
			finally
			{
				// Make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;
		} // GetPromptsByLanguage

		/// <summary>
		/// Call the server side database function which returns
		/// the next available prompt number.
		/// </summary>
		public bool GetNextPromptNumber(string serviceType, out string nextNumber,
			out enumReturn functionReturn)
		{
			// Asks PromptGetNextNum for the next number within serviceType and returns it as a
			// string in nextNumber. nextNumber stays empty when no usable row comes back.
			bool retValue = false;
			functionReturn = enumReturn.NoError;
			nextNumber = "";

			try
			{
				dmEnumReturn ret = 0;

				if (mSessionID != 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						proc_ParamList.Add("serviceType", serviceType);
					
						if (ProcessRequest("PromptGetNextNum",proc_ParamList,(DataMain.DataReturn.AsDataRows),"Prompt",ref result, out ret))
						{
							retValue = true;
							DataRowCollection rows = DataRowsOut;						

							// An empty result still returns true, with NoRecords in
							// functionReturn. Only the code tells "no rows" apart from a found
							// number.
							if (rows.Count == 0)
							{
								retValue = true;
								functionReturn = enumReturn.NoRecords;
							}
							else
							{
								// Each non-negative row overwrites nextNumber, so with several
								// rows the last one wins. A negative status sets false and
								// Unknown, but a later good row sets retValue true again while
								// functionReturn stays Unknown.
								foreach (DataRow row in rows)
								{
									int retCode = int.Parse(row[0].ToString());

									if (retCode < 0)
									{
										retValue = false;
										functionReturn = enumReturn.Unknown;
									}
									else
									{
										nextNumber = row["nextNum"].ToString();
										retValue = true;
									}

								}
							}

							// This disconnect runs before the one in finally. Its out value
							// replaces ret, so the ret check below reflects the disconnect rather
							// than the request.
							Disconnect(out ret);

						}
						else
						{
							retValue = false;
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Get Next Prompt Number -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				} // Session Valid
				else
				{
					retValue = false;
					functionReturn = enumReturn.SessionInvalid;
				} //	end Session Valid.

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}
			
			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;
		} // Get Next Prompt Number

		/// <summary>
		/// Call the server side database function which gets a 
		/// prompt based on a combination of Name Category and
		/// Service Type. 
		/// </summary>
		public bool GetPromptByName(string serviceType, string promptLanguage,
			string promptName, string promptCategory, out Prompt.PromptStruct prompt,
			out enumReturn functionReturn)
		{
			// Looks up one prompt by name, category, language and service type and fills a
			// PromptStruct. The stored relative FilePath becomes a full path under the configured
			// root. An empty name is rejected with ReqPropertyNotSet before any connection is
			// made. A null name is not equal to "" and goes on to the database.
			bool retValue = false;
            functionReturn = enumReturn.NoError;
			string outPath = string.Empty;
			prompt = new Prompt.PromptStruct();

			try
			{
				dmEnumReturn ret = 0;

				if (promptName == "")
				{
					retValue = false;
					functionReturn = enumReturn.ReqPropertyNotSet;
				}
				else
				{
					if (mSessionID != 0)
					{
						try
						{
							Connect(out ret);
							SortedList proc_ParamList = new SortedList();
							SortedList result = new SortedList(new CaseInsensitiveComparer());

							proc_ParamList.Add("promptID","0");
							proc_ParamList.Add("promptName", promptName);
							proc_ParamList.Add("serviceType", serviceType);
							proc_ParamList.Add("promptCategory", promptCategory);
							proc_ParamList.Add("promptLanguage", promptLanguage);
						
							if (ProcessRequest("PromptGetItem",proc_ParamList,(DataMain.DataReturn.AsDataRows),"Prompt",ref result, out ret))
							{
								retValue = true;
								DataRowCollection rows = DataRowsOut;						

								// No matching row returns true with NoRecords and leaves prompt as
								// the fresh PromptStruct created above.
								if (rows.Count == 0)
								{
									retValue = true;
									functionReturn = enumReturn.NoRecords;
								}
								else
								{
									// Each non-negative row overwrites every field of prompt, so
									// when several rows match, the last one is returned.
									foreach (DataRow row in rows)
									{
										int retCode = int.Parse(row[0].ToString());

										if (retCode < 0)
										{
											retValue = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{
											string newPath = string.Empty;                                             

                                            // The root may not have loaded when this instance was
                                            // built; it is retried here while it is still the "-1"
                                            // sentinel. Without it no full path can be made, so the
                                            // lookup fails instead of joining the path to "-1".
                                            if (mPromptFileRoot == "-1")
                                            {  
                                                GetFileRoot();
                                            }
                                            if (mPromptFileRoot == "-1")
                                            {
                                                retValue = false;
                                                functionReturn = enumReturn.ReqPropertyNotSet;
                                                // continue skips this row but keeps looping. Each
                                                // remaining row calls GetFileRoot again and, while
                                                // the root stays "-1", ends the same way.
                                                continue;
                                            }

                                            newPath = row["FilePath"].ToString();
											// Path.Combine returns the second argument alone when
											// it starts with a backslash, dropping the root, so
											// one leading backslash is removed first. Example:
											// root D:\Prompts and FilePath \Core\en\Main\hello.wav
											// trim to Core\en\Main\hello.wav, which combines to
											// D:\Prompts\Core\en\Main\hello.wav.
											if (newPath.StartsWith("\\"))
											{
												newPath = newPath.Substring(1);
											}

											outPath= Path.Combine(mPromptFileRoot, newPath);
											prompt.FilePath = outPath;
											prompt.Category = row["Category"].ToString();
											prompt.Language = row["PromptLanguage"].ToString();
											prompt.Name = row["PromptName"].ToString();
											prompt.Number = row["PromptNumber"].ToString();
											prompt.Phonetic = row["Phonetic"].ToString();
											// Convert.ToInt32 throws on a non-numeric PromptID.
											// The inner catch logs it and the result is false.
											prompt.PromptID = Convert.ToInt32(row["PromptID"].ToString());
											prompt.Text = row["PromptText"].ToString();
											retValue = true;
										}

									}
								}

								// As in GetNextPromptNumber, this early Disconnect replaces ret
								// before the DataMainError check. The finally block disconnects
								// again.
								Disconnect(out ret);

							}
							else
							{
								retValue = false;
								if (mSessionID > 0)
								{
									mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Get Prompt By Name -- no SessionID",out mLogRet);
								} // ProcessRequest Success
							}
						}
						catch(Exception exc)
						{
							mLog.LogDebug(exc, out mLogRet);
							retValue = false;
						} // try/catch
					} // Session Valid
					else
					{
						retValue = false;
						functionReturn = enumReturn.SessionInvalid;
					} //	end Session Valid.
				} // check required Compound Primary Key

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}	
			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;
		} // GetPromptByName


		/// <summary>
		/// Runs the PromptStruct overload and copies out only FilePath, so filePath stays empty
		/// when the lookup returns false. A true result with NoRecords yields whatever FilePath a
		/// new PromptStruct holds, so functionReturn is what tells a match from no match.
		/// </summary>
		public bool GetPromptByName(string serviceType, string promptLanguage,
			string promptName, string promptCategory, out string filePath,
			out enumReturn functionReturn)
		{
			bool retValue = false;			
			filePath = string.Empty;
			Prompt.PromptStruct prompt = new Prompt.PromptStruct();

			retValue = GetPromptByName(serviceType, promptLanguage,
				 promptName, promptCategory, out prompt, out functionReturn);

			if (retValue == true)
			{
				filePath = prompt.FilePath;
			}
		
			return retValue;
		}

		/// <summary>
		/// Call the server side database function which gets a 
		/// language scopes list. 
		/// </summary>
		public bool GetLanguages(string serviceType, out System.Data.DataSet langs,
			out enumReturn functionReturn)
		{
			// Fetches the language list for serviceType from PromptGetLanguages, without the
			// session check the other readers make. Connect's bool is tested here, but ret is
			// never tested afterwards. A connect or request failure therefore shows only as false
			// with NoError, unless Disconnect fails and sets Unknown.
			bool retValue = false;			
			functionReturn = enumReturn.NoError;
			langs = null;

			try
			{
				dmEnumReturn ret = 0;
				SortedList result = new SortedList(new CaseInsensitiveComparer());
				SortedList proc_ParamList = new SortedList();

			
				if (!Connect(out ret))
				{
					mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
				}
				else
				{

						proc_ParamList.Add("serviceType", serviceType);

						if (!ProcessRequest("PromptGetLanguages",proc_ParamList,(DataMain.DataReturn.AsDataSet),"Scopes",ref result, out ret))
						{
							mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
						}
						else
						{
							langs = DataSetOut;
							retValue = true;
						}

				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}
			finally
			{
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;
		}


		/// <summary>
		/// Call the server side database function which gets a 
		/// specific prompt based on its Number.
		/// </summary>
		public bool GetPromptByNumber(string serviceType, string promptNumber,
			out string filePath, out enumReturn functionReturn)
		{
			// Resolves a prompt number within serviceType to a full file path through
			// PromptGetByNum. It uses the same root retry and backslash trimming as
			// GetPromptByName. An empty number is rejected with ReqPropertyNotSet. No match
			// returns true with NoRecords and an empty filePath.
			bool retValue = false;			
			functionReturn = enumReturn.NoError;
			filePath = string.Empty;

			try
			{
				dmEnumReturn ret = 0;

				if (promptNumber == "")
				{
					retValue = false;
					functionReturn = enumReturn.ReqPropertyNotSet;
				}
				else
				{
					if (mSessionID != 0)
					{
						try
						{
							Connect(out ret);
							SortedList proc_ParamList = new SortedList();
							SortedList result = new SortedList(new CaseInsensitiveComparer());

							proc_ParamList.Add("serviceType", serviceType);
							proc_ParamList.Add("promptNumber", promptNumber);
		
							if (ProcessRequest("PromptGetByNum",proc_ParamList,(DataMain.DataReturn.AsDataRows),"Prompt",ref result, out ret))
							{
								retValue = true;
								DataRowCollection rows = DataRowsOut;						

								if (rows.Count == 0)
								{
									retValue = true;
									functionReturn = enumReturn.NoRecords;
								}
								else
								{
									foreach (DataRow row in rows)
									{
										int retCode = int.Parse(row[0].ToString());

										if (retCode < 0)
										{
											retValue = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{
											string newPath = string.Empty;

                                            if (mPromptFileRoot == "-1")
                                            {
                                                GetFileRoot();
                                            }
                                            if (mPromptFileRoot == "-1")
                                            {
                                                retValue = false;
                                                functionReturn = enumReturn.ReqPropertyNotSet;
                                                continue;
                                            }
											
                                            newPath = row["FilePath"].ToString();
											if (newPath.StartsWith("\\"))
											{
												newPath = newPath.Substring(1);
											}

											// With several matching rows, the last non-negative
											// one decides filePath.
											filePath = Path.Combine(mPromptFileRoot, newPath);
											retValue = true;
										}

									}
								}

								Disconnect(out ret);

							}
							else
							{
								retValue = false;
								if (mSessionID > 0)
								{
									mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Get Prompt By Number -- no SessionID",out mLogRet);
								} // ProcessRequest Success
							}
						}
						catch(Exception exc)
						{
							mLog.LogDebug(exc, out mLogRet);
							retValue = false;
						} // try/catch
					} // Session Valid
					else
					{
						retValue = false;
						functionReturn = enumReturn.SessionInvalid;
					} //	end Session Valid.
				} // check required Compound Primary Key

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}

			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}

			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;
		} // GetPrompt by promptNumber

		/// <summary>
		/// Call the server side database function which gets a 
		/// specific prompt based on its Number.
		/// </summary>
		public bool GetPromptByNumber(string serviceType, string promptNumber,
			out Prompt.PromptStruct prompt, out enumReturn functionReturn)
		{
			// Sends the same request as the string overload but fills the whole PromptStruct from
			// the row. There is no early Disconnect in the success branch, so ret still holds the
			// request's status at the DataMainError check.
			bool retValue = false;			
			functionReturn = enumReturn.NoError;
			prompt = new Prompt.PromptStruct();

			try
			{
				dmEnumReturn ret = 0;

				if (promptNumber == "")
				{
					retValue = false;
					functionReturn = enumReturn.ReqPropertyNotSet;
				}
				else
				{
					if (mSessionID != 0)
					{
						try
						{
							Connect(out ret);
							SortedList proc_ParamList = new SortedList();
							SortedList result = new SortedList(new CaseInsensitiveComparer());

							proc_ParamList.Add("serviceType", serviceType);
							proc_ParamList.Add("promptNumber", promptNumber);
		
							if (ProcessRequest("PromptGetByNum",proc_ParamList,(DataMain.DataReturn.AsDataRows),"Prompt",ref result, out ret))
							{
								retValue = true;
								DataRowCollection rows = DataRowsOut;						

								if (rows.Count == 0)
								{
									retValue = true;
									functionReturn = enumReturn.NoRecords;
								}
								else
								{
									foreach (DataRow row in rows)
									{
										int retCode = int.Parse(row[0].ToString());

										if (retCode < 0)
										{
											retValue = false;
											functionReturn = enumReturn.Unknown;
										}
										else
										{
											string newPath = string.Empty;

                                            if (mPromptFileRoot == "-1")
                                            {
                                                GetFileRoot();
                                            }
                                            if (mPromptFileRoot == "-1")
                                            {
                                                retValue = false;
                                                functionReturn = enumReturn.ReqPropertyNotSet;
                                                continue;
                                            }
											
                                            newPath = row["FilePath"].ToString();
											if (newPath.StartsWith("\\"))
											{
												newPath = newPath.Substring(1);
											}

											prompt.FilePath = Path.Combine(mPromptFileRoot, newPath);
											prompt.Category = row["Category"].ToString();
											prompt.Language = row["PromptLanguage"].ToString();
											prompt.Name = row["PromptName"].ToString();
											prompt.Number = row["PromptNumber"].ToString();
											prompt.Phonetic = row["Phonetic"].ToString();
											prompt.PromptID = Convert.ToInt32(row["PromptID"].ToString());
											prompt.Text = row["PromptText"].ToString();
											retValue = true;
										}

									}
								}
							}
							else
							{
								retValue = false;
								if (mSessionID > 0)
								{
									mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
								}
								else
								{
									mLog.LogEvent("ProcessRequest failed for Get Prompt By Number -- no SessionID",out mLogRet);
								} // ProcessRequest Success
							}
						}
						catch(Exception exc)
						{
							mLog.LogDebug(exc, out mLogRet);
							retValue = false;
						} // try/catch
					} // Session Valid
					else
					{
						retValue = false;
						functionReturn = enumReturn.SessionInvalid;
					} //	end Session Valid.
				} // check required Compound Primary Key

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}

			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}

			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}

			return retValue;

		} // GetPrompt by promptNumber

		/// <summary>
		/// Call the server side database function which gets a 
		/// prompt based on an abstract prompt number which defines various entries 
		/// </summary>
		public bool GetDISPrompts(string promptDISNumber, out string[] promptNumber,
			out enumReturn functionReturn)
		{
			// Sends promptDISNumber to PromptGetDISPrompts and returns column 0 of each row in the
			// first table as strings, in row order. Like GetLanguages, it tests Connect's bool,
			// has no session check and never tests ret afterwards. promptNumber stays null when
			// the connect or request fails. It is a zero-length array when the request succeeds
			// with no rows; three rows give an array of three.
			bool retValue = false;			
			functionReturn = enumReturn.NoError;
			promptNumber = null;

			try
			{
				dmEnumReturn ret = 0;
				SortedList result = new SortedList(new CaseInsensitiveComparer());
				SortedList proc_ParamList = new SortedList();

			
				if (!Connect(out ret))
				{
					mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
				}
				else
				{
					proc_ParamList.Add("promptDISNumber", promptDISNumber);

					if (!ProcessRequest("PromptGetDISPrompts",proc_ParamList,(DataMain.DataReturn.AsDataSet),"DISPrompts",ref result, out ret))
					{
						mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
					}
					else
					{
						// A DataSet with no tables makes Tables[0] throw. The outer catch logs it,
						// and the result is false.
						int totalRows = DataSetOut.Tables[0].Rows.Count;
						int idx = 0;
						promptNumber=new string[totalRows];
							
						if (totalRows > 0)
						{
							foreach (DataRow row in DataSetOut.Tables[0].Rows)
							{
								promptNumber[idx] = row[0].ToString();
								idx++;
							}
						}
						retValue = true;
					}

				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}
			finally
			{
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;
		} // GetPrompt based on a DISPrompt Number
		

		/// <summary>
		/// Call the server side database function which adds
		/// a new prompt based on an array of prompts
		/// </summary>
		public virtual bool AddPrompt(System.Collections.ArrayList promptArray, out enumReturn functionReturn)
		{
			// Inserts each PromptStruct in the list through PromptAddItem and sends its FilePath
			// as given, unlike the single-prompt AddPrompt, which builds one. An element that
			// fails, such as one that is not a PromptStruct, is logged with Unknown and the loop
			// moves on. An empty list runs no insert and returns false with NoError.
			functionReturn = enumReturn.NoError;
			dmEnumReturn ret = 0;
			bool retValue = false;

			try
			{
				if (ret == 0)
				{
					try
					{
						Prompt.PromptStruct prompt;

						// Connect runs once before the loop, while the success and zero-row
						// branches below call Disconnect after each insert.
						Connect(out ret);
						System.Collections.IEnumerator myEnumerator = promptArray.GetEnumerator();
						
						while (myEnumerator.MoveNext())
						{
							try
							{ 
								prompt = (Prompt.PromptStruct)myEnumerator.Current;
								SortedList proc_ParamList = new SortedList();
								SortedList result = new SortedList(new CaseInsensitiveComparer());

								proc_ParamList.Add("serviceType", prompt.ServiceType);
								proc_ParamList.Add("promptCategory", prompt.Category);
								proc_ParamList.Add("promptName", prompt.Name);
								proc_ParamList.Add("promptText", prompt.Text);
								proc_ParamList.Add("phonetic", prompt.Phonetic);
								// Number and PromptID are converted to strings; the other fields
								// go straight from the struct.
								proc_ParamList.Add("promptNumber", prompt.Number.ToString());
								proc_ParamList.Add("filePath", prompt.FilePath);
								proc_ParamList.Add("promptLanguage", prompt.Language);
								proc_ParamList.Add("promptID", prompt.PromptID.ToString());
							
								if (ProcessRequest("PromptAddItem",proc_ParamList,(DataMain.DataReturn.AsNonQuery),"Prompt",ref result, out ret))
								{
									int affectedRows = NonQueryOut;
									if (affectedRows > 0)
									{
										// Disconnects after each add, and the finally block
										// disconnects once more. A prompt that failed earlier in
										// the list keeps the result false.
										Disconnect(out ret);
										retValue = (functionReturn == enumReturn.NoError);
									}
									else
									{
										Disconnect(out ret);
										functionReturn = enumReturn.InsertOfNewRecordFailed;
										retValue = false;
									} //	Insert Success

								}
								else
								{
									// A failed request sets DataMainError directly, whereas the
									// single-prompt methods leave that code to the ret check.
									retValue = false;
									functionReturn = enumReturn.DataMainError;
									if (mSessionID > 0)
									{
										mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
									}
									else
									{
										mLog.LogEvent("ProcessRequest failed for Add Prompt -- no SessionID",out mLogRet);
									} // ProcessRequest Success
								} 
							}
							catch(Exception exc)
							{
								mLog.LogDebug(exc, out mLogRet);
								retValue = false;
								functionReturn = enumReturn.Unknown;
							} 
						}
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				}
				else
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

				// ret holds the status of the last ProcessRequest or Disconnect in the loop. A
				// non-zero value from the final item overrides the whole result.
				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}
			finally
			{
				// make sure that we always disconnect
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;

		} // AddPrompt

		/// <summary>
		/// Call the server side database function which adds
		/// a new prompt.
		/// </summary>
		public virtual bool AddMissingFile(string serviceType, string promptFile, string promptCategory, string promptName, string language,
										   out enumReturn functionReturn)
		{
			// Records a prompt file through PromptAddMissingFile with the raw promptFile value and
			// the name, category, language and service type it belongs to. Success needs at least
			// one affected row; zero rows give InsertOfNewRecordFailed. There is no session check
			// here.
			functionReturn = enumReturn.NoError;
			dmEnumReturn ret = 0;
			bool retValue = false;

			try
			{
				if (ret == 0)
				{
					try
					{
						Connect(out ret);
						SortedList proc_ParamList = new SortedList();
						SortedList result = new SortedList(new CaseInsensitiveComparer());
						proc_ParamList.Add("serviceType", serviceType);
						proc_ParamList.Add("promptCategory", promptCategory);
						proc_ParamList.Add("promptName", promptName);
						proc_ParamList.Add("promptFile", promptFile);	
						proc_ParamList.Add("promptLanguage", language);


						if (ProcessRequest("PromptAddMissingFile",proc_ParamList,(DataMain.DataReturn.AsNonQuery),"MissingFiles",ref result, out ret))
						{
							int affectedRows = NonQueryOut;
							if (affectedRows > 0)
							{
								retValue = true;
							}
							else
							{
								functionReturn = enumReturn.InsertOfNewRecordFailed;
								retValue = false;
							} //	Insert Success

						}
						else
						{
							retValue = false;
							if (mSessionID > 0)
							{
								mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
							}
							else
							{
								mLog.LogEvent("ProcessRequest failed for Add Missing File -- no SessionID",out mLogRet);
							} // ProcessRequest Success
						}

					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				}
				else
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

				if(ret!=0)
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}
			finally
			{
				// make sure that we always disconnect
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;

		} // AddMissingFile

		/// <summary>
		/// Call the server side database function which changes
		/// the name of a prompt
		/// </summary>
		public virtual bool UpdatePromptName(string serviceType, string promptCategory, string promptNameOld,
								  string promptNameNew, out enumReturn functionReturn)
		{
			// Renames a prompt within a service type and category through PromptUpdateName. A
			// failed Connect throws a bare Exception, so the catch records Unknown. Zero affected
			// rows report DataMainError. ret from the request is not tested, so a failed request
			// alone gives false with NoError.
			bool retValue = false;

            functionReturn = enumReturn.NoError;
		    dmEnumReturn ret = 0;
			try
			{
				if (!Connect(out ret))
					throw new Exception();

				SortedList proc_ParamList = new SortedList();
				SortedList result = new SortedList(new CaseInsensitiveComparer());
				proc_ParamList.Add("serviceType", serviceType);
				proc_ParamList.Add("promptCategory", promptCategory);
				proc_ParamList.Add("promptNameOld", promptNameOld);
				proc_ParamList.Add("promptNameNew", promptNameNew);

				if (ProcessRequest("PromptUpdateName",proc_ParamList,(DataMain.DataReturn.AsNonQuery),"Prompt",ref result, out ret))
				{
					int affectedRows = NonQueryOut;
					if (affectedRows > 0)
					{
						retValue = true;
					}
					else
					{
						functionReturn = enumReturn.DataMainError;
						retValue = false;
					} //	name change successful

				}
				else
				{
					retValue = false;
					if (mSessionID > 0)
					{
						mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
					}
					else
					{
						mLog.LogEvent("ProcessRequest failed for Update Prompt Name -- no SessionID",out mLogRet);
					} // ProcessRequest Success
				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				functionReturn = enumReturn.Unknown;
				retValue = false;
			} 
			finally
			{
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
			return retValue;
		} // UpdatePromptName

			

		/// <summary>
		/// A simplified method of calling the call the server side 
		/// database function which adds a new prompt.
		/// </summary>
		public virtual bool AddPrompt(int ID, string serviceType, string promptCategory, string promptName,
			string promptText, string phonetic, string promptNumber, string language, out enumReturn functionReturn)
		{
			// Sends final as false, so every insert through this overload carries the final flag
			// 0.
			return AddPrompt( ID,  serviceType,  promptCategory,  promptName,
			 promptText,  phonetic,  promptNumber,  language, false, out functionReturn);
		}

		/// <summary>
		/// Call the server side database function which adds
		/// a new prompt.
		/// </summary>
		public virtual bool AddPrompt(int ID, string serviceType, string promptCategory, string promptName,
			string promptText, string phonetic, string promptNumber, string language, bool final, out enumReturn functionReturn)
		{
			// Inserts one prompt through PromptAddItem after checking promptName with
			// FilenameIsValid, and builds the stored FilePath from the other arguments. A rejected
			// name returns false with InvalidFileName before any connection is made.
			bool retValue = false;

			functionReturn = enumReturn.NoError;

			try
			{
				dmEnumReturn ret = 0;

				if (ret == 0)
				{
					try
					{
                        if (FilenameIsValid(promptName))
                        {

                            Connect(out ret);
                            SortedList proc_ParamList = new SortedList();
                            SortedList result = new SortedList(new CaseInsensitiveComparer());
                            proc_ParamList.Add("serviceType", serviceType);
                            proc_ParamList.Add("promptCategory", promptCategory);
                            proc_ParamList.Add("promptName", promptName);
                            proc_ParamList.Add("promptText", promptText);
                            proc_ParamList.Add("phonetic", phonetic);
                            proc_ParamList.Add("promptNumber", promptNumber.ToString());

                            // add the relative file path for the prompt file
                            StringBuilder strbuilder = new StringBuilder();
                            // The path is serviceType\language\promptCategory\promptName.wav, with
                            // no leading backslash. For example, Core, en, Main and hello give
                            // Core\en\Main\hello.wav, which GetPromptByName later joins onto the
                            // root. Only promptName passes through FilenameIsValid; the other
                            // parts enter the path as given.
                            strbuilder.Append(serviceType);
                            strbuilder.Append(@"\");
                            strbuilder.Append(language);
                            strbuilder.Append(@"\");
                            strbuilder.Append(promptCategory);
                            strbuilder.Append(@"\");
                            strbuilder.Append(promptName);
                            strbuilder.Append(@".wav");
                            proc_ParamList.Add("filePath", strbuilder.ToString());
                            proc_ParamList.Add("promptLanguage", language);
                            int pFinal;
                            // final becomes 1 or 0 because the parameter is sent as an int.
                            // promptID is likewise added as an int here, unlike the string ID in
                            // the list-based AddPrompt.
                            if (final == true)
                            {
                                pFinal = 1;
                            }
                            else
                            {
                                pFinal = 0;
                            }
                            proc_ParamList.Add("final", pFinal);
                            proc_ParamList.Add("promptID", ID);

                            if (ProcessRequest("PromptAddItem", proc_ParamList, (DataMain.DataReturn.AsNonQuery), "Prompt", ref result, out ret))
                            {
                                int affectedRows = NonQueryOut;
                                // Zero affected rows report InsertOfNewRecordFailed. The bool and
                                // the code then both show that no prompt was stored.
                                if (affectedRows > 0)
                                {
                                    retValue = true;
                                }
                                else
                                {
                                    functionReturn = enumReturn.InsertOfNewRecordFailed;
                                    retValue = false;
                                } //	Insert Success

                            }
                            else
                            {
                                retValue = false;
                                if (mSessionID > 0)
                                {
                                    mLog.LogDebug(Log.LogDebugEnum.Error, out mLogRet);
                                }
                                else
                                {
                                    mLog.LogEvent("ProcessRequest failed for Add Prompt -- no SessionID", out mLogRet);
                                } // ProcessRequest Success
                            }
                        }
                        else
                        {
                            retValue = false;
                            functionReturn = enumReturn.InvalidFileName;
                        } // filename is not valid
					}
					catch(Exception exc)
					{
						mLog.LogDebug(exc, out mLogRet);
						retValue = false;
					} // try/catch
				}
				else
				{
					retValue = false;
					functionReturn = enumReturn.DataMainError;
				}

				if(ret!=0)
				{
                    retValue = false;
					functionReturn = enumReturn.DataMainError;
				}
			}
			catch(Exception exc)
			{
				mLog.LogDebug(exc, out mLogRet);
				retValue = false;
			}	
			
			finally
			{
				// make sure that we always disconnect
				dmEnumReturn ret = 0;
				if (!Disconnect(out ret))
				{
					functionReturn = enumReturn.Unknown;
					retValue = false;
				}
			}
	
			return retValue;
		}

        /// <summary>
        /// Accepts a name only if it contains none of the nine listed characters. They include both
        /// path separators and the colon, so a name cannot add folders to the path AddPrompt
        /// builds. An empty string has no such character and passes. A null name makes IndexOfAny
        /// throw, which is logged and gives false. Example: "hello" passes, while "en/hello" fails
        /// on '/'.
        /// </summary>
        private bool FilenameIsValid(string TheName)
        {
            bool retVal = false;
            char[] invalidChars = {'\\', '/', ':', '"', '<', '>', '*', '?', '|'};
            try
            {
                if (TheName.IndexOfAny(invalidChars).Equals(-1))
                {
                    retVal = true;
                }
            }
            catch(Exception exc)
            {
                mLog.LogDebug(exc, out mLogRet);
            }
            return retVal;
        }

		#endregion

	}
}
