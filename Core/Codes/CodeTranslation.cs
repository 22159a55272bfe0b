/*
 * Reads, adds and deletes codes together with their prerequisite and combo links, and turns the
 * returned tables into InspItem objects and InspList collections or hands back raw DataSets. The
 * constructor creates the shared log and reads the folder root for code files from the global
 * configuration. Each data method then opens a connection, packs named inputs into a SortedList,
 * sends one named request (or, in one case, SQL text) and reads DataSetOut. It calls Disconnect in
 * a finally block on every path. Results come back as a bool plus an enumReturn out value, and
 * every FilePath read from a row is joined onto that root.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;

using Norbevik.Core.DataManager;
using Norbevik.Core.Config;

namespace Norbevik.Core.Codes
{
    /// <summary>
    /// Connect, Disconnect, ProcessRequest, ProcessSQLRequest and DataSetOut come from DataMain.
    /// Each public data method here brackets exactly one request between its own Connect and a
    /// Disconnect in finally, so a call does not depend on a connection opened by an earlier call.
    /// </summary>
    public class CodeTranslation : DataMain
	{
        /// <summary>
        /// Passed as the machine name argument to ConfigMain.GetConfig when the code root is looked
        /// up.
        /// </summary>
        private const string MACHINE_GLOBAL="*Global";
        /// <summary>
        /// Used by every method: LogDebug records caught exceptions, and LogEvent records failed
        /// requests in GetCodes, GetCodePanelList and GetDistinctRecordTypes.
        /// </summary>
        private Log mLog;
        /// <summary>
        /// Receives the status of each Log call; the methods below overwrite it on every call and
        /// do not branch on it.
        /// </summary>
        private Log.enumReturn mLogRet;
        /// <summary>
        /// Handed to the Log and to ConfigMain, and tested for a positive value when choosing which
        /// failure message to log.
        /// </summary>
        private int mSessionID;
        private string mServiceType = String.Empty;

        /// <summary>
        /// Folder placed in front of every FilePath built from a result row. It stays "-1" unless
        /// the configuration has a CodeFileRoot entry, in which case Path.Combine produces paths
        /// such as "-1\forms\a.wav".
        /// </summary>
        private string mCodeRoot = "-1";

        /// <summary>
        /// retVal only reports failures while the log is set up. GetCodeRoot catches its own
        /// exceptions, so a missing or unreadable configuration still leaves retVal at NoError and
        /// the root at "-1".
        /// </summary>
        public CodeTranslation(int sessionID, out enumReturn retVal)
		{
			retVal = enumReturn.NoError;
            
            try
            {
                // Stored before the log and ConfigMain are created, since both are given this
                // session ID.
                mSessionID=sessionID;
                // The log is created first because the catch blocks here and in GetCodeRoot both
                // write through it.
                mLog=new Log(	out	mLogRet);
                mLog.SessionID=sessionID;
                mLog.Source="ralmefenCodes";
                mLog.ServiceType="Core";

                retVal = enumReturn.NoError;

                // Runs last, once mSessionID is set, because ConfigMain is constructed with that
                // session ID.
                GetCodeRoot();
            }		
            catch (Exception excep)
            {					
                mLog.LogDebug(excep, out	mLogRet);
                retVal = enumReturn.Unknown;
            }
        }

        /// <summary>
        /// Releases the log once. Because mLog is then set to null, a repeated call skips
        /// Log.Dispose; any exception from Log.Dispose is swallowed.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if(mLog != null)
                {
                    mLog.Dispose();
                    mLog = null;
                }
            }
            catch {}
            finally
            {
                // Sits in finally so it runs even if Log.Dispose throws; after an explicit Dispose
                // the finalizer below no longer runs.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Handles instances that were never disposed explicitly, going through the same Dispose
        /// path.
        /// </summary>
        ~CodeTranslation()
        {
            Dispose();
        }

        /// <summary>
        /// Returns the folder read in the constructor, or "-1" when no CodeFileRoot setting was
        /// found.
        /// </summary>
        public string CodeFileRoot
        {
            get
            {
                return mCodeRoot;
            }
        }

        /// <summary>
        /// Loads the code root from the "Core"/"Codes" settings of MACHINE_GLOBAL. Any exception is
        /// logged and leaves mCodeRoot at its current value.
        /// </summary>
        private void GetCodeRoot()
        {
            ConfigMain  mConfigMain;
            string      aComputerName;
            string      aMachineType;
            object      aGenReturn = null;
            ConfigMain.enumReturn	aRet = default(ConfigMain.enumReturn);

            try
            {
                aComputerName = string.Empty;
                aMachineType = string.Empty;
                mConfigMain = new ConfigMain(this.mSessionID, out aRet);

                // The computer name and machine type outputs and aRet are not examined; only the
                // generic return is used.
                mConfigMain.GetConfig(MACHINE_GLOBAL, "Core", "Codes", out aComputerName, out aMachineType, out aGenReturn, out aRet);
                // The direct cast throws if the generic return is some other type. A null return
                // casts to null, and ContainsKey then throws; both cases end in the catch below.
                SortedList settings = (SortedList)aGenReturn;
                    
                // Only this key is read; without it the "-1" default remains.
                if (settings.ContainsKey("CodeFileRoot"))
                {
                    this.mCodeRoot = settings["CodeFileRoot"].ToString();
                }
                
                mConfigMain.Dispose();
                
            }
            catch (Exception excep)
            {
                mLog.LogDebug(excep, out mLogRet);
            }
        }		
		//---------------------------------------------------------------------------------------------
		public bool GetCodeByCode(string serviceType, string recordType, string permitType, string code, string type, out InspItem item, out InspList combos, out InspList prereqs, out enumReturn retVal)
		{	
			// Looks up one code by service type, record type, permit type, code and type through
			// the CodeGetItemByCode request. The result is read as three tables: the code itself,
			// its prerequisites and its combos, in that order. All three outputs start as empty
			// objects, so callers receive an empty item and empty lists rather than null when the
			// call fails early.
			DataMain.dmEnumReturn	dmRet=new DataMain.dmEnumReturn();
			retVal=enumReturn.NoError;
			combos = new InspList();
			prereqs = new InspList();
			item = new InspItem();
			bool blnRet = true;
			try
			{				
				// When Connect fails no request is sent, but the finally block below still calls
				// Disconnect.
				if(Connect(out dmRet)==false)
				{
					blnRet = false;
					retVal=enumReturn.Unknown;
				}
				else
				{
					// Keys are sent exactly as written; the lookups use lower-case names, while
					// GetCodeList sends "RecordType" and "PermitType".
					SortedList  inputs = new SortedList();
					inputs.Add("serviceType", serviceType);
					inputs.Add("recordType", recordType);
					inputs.Add("permitType", permitType);
					inputs.Add("code", code);
                    inputs.Add("type", type);
					//outputs sortedList
					SortedList  outputs = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					// outputs is built with a case-insensitive comparer, but this method reads its
					// data only from DataSetOut.
					if(ProcessRequest("CodeGetItemByCode", inputs, DataMain.DataReturn.AsDataSet, null, ref outputs, out dmRet) != true)
					{
						retVal=enumReturn.Unknown;
						blnRet = false;
					}
					else
					{	
						// DataSetOut holds the tables produced by the request just made.
						DataSet ds = DataSetOut;
						String filePath="";
						// Each row replaces item, so if table 0 has several rows the last one is
						// returned; with no rows the empty InspItem created at the start is kept.
						foreach(System.Data.DataRow row in ds.Tables[0].Rows)
						{	
							item = new InspItem();
							item.Code=row["Code"].ToString().Trim();
							item.PermitType = row["PermitType"].ToString().Trim();
							item.Description=row["Description"].ToString().Trim();
							item.Phonetic=row["Phonetic"].ToString().Trim();
							item.IVRCode = row["IVRCode"].ToString().Trim();
							item.Type=row["Type"].ToString();
							filePath = row["FilePath"].ToString();
                            // Path.Combine returns its second argument unchanged when that
                            // argument is rooted, and a leading backslash counts as rooted on
                            // Windows. Dropping one backslash keeps the root: "\forms\a.wav" with
                            // root "C:\Codes" becomes "C:\Codes\forms\a.wav" rather than
                            // "\forms\a.wav".
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            item.FilePath = Path.Combine(this.mCodeRoot, filePath);
							// Table 0 names its flag columns passFlag and defaultFlag, unlike
							// Pass_Flag and Default_Flag in tables 1 and 2. Convert.ToInt16 throws
							// on DBNull or on a value above 32767; the catch below turns that into
							// a failed call.
							item.PassFlag = Convert.ToInt16(row["passFlag"]);
							item.DefaultFlag = Convert.ToInt16(row["defaultFlag"]);	
						}
						// Prerequisite rows are added in the order the table returns them, and the
						// RequiredResults column fills Result.
						foreach(System.Data.DataRow row in ds.Tables[1].Rows)
						{	
							InspItem p = new InspItem();
							p.PermitType = row["PermitType"].ToString().Trim();
							p.Code=row["Code"].ToString().Trim();
							p.Type=row["Type"].ToString().Trim();
							p.IVRCode = row["IVRCode"].ToString().Trim();
							p.Description=row["Description"].ToString().Trim();
							p.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            p.FilePath = Path.Combine(this.mCodeRoot, filePath);
							// Prerequisite and combo tables use the underscored flag column names.
							p.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							p.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							p.Result = row["RequiredResults"].ToString().Trim();
							prereqs.Add(p);
						}
						// Combo rows have no required result, so Result is set to an empty string
						// rather than left unset.
						foreach(System.Data.DataRow row in ds.Tables[2].Rows)
						{	
							InspItem c = new InspItem();
							c.PermitType = row["PermitType"].ToString().Trim();
							c.Code=row["Code"].ToString().Trim();
							c.Type=row["Type"].ToString().Trim();
							c.IVRCode = row["IVRCode"].ToString().Trim();
							c.Description=row["Description"].ToString().Trim();
							c.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            c.FilePath = Path.Combine(this.mCodeRoot, filePath);
							c.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							c.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							c.Result = string.Empty;
							combos.Add(c);
						}
					}
				}
			}
			catch (Exception excep)
			{					
				// Any exception, such as a missing table or column, is logged. The out values keep
				// whatever was filled before the throw, so lists can be partly populated when
				// false is returned.
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;	
				blnRet = false;
			}
			finally
			{														
				// Runs on every path, including a failed Connect. A failed Disconnect turns an
				// otherwise successful lookup into false with Unknown, even though the out values
				// are already filled.
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}	
		
			return blnRet;
		}
		//---------------------------------------------------------------------------------------------------------
		public bool GetCodeByIVRCode(string serviceType, string recordType, string ivrCode, out 
			InspItem item, out InspList combos, out InspList prereqs, out enumReturn retVal)
		{
		
			// Performs the same three-table read as GetCodeByCode, keyed by IVR code without a
			// permit type, through the CodeGetItemByIVRCode request. Phonetic is filled for
			// prerequisites and combos but not for the main item.
			DataMain.dmEnumReturn	dmRet=new DataMain.dmEnumReturn();
			retVal=enumReturn.NoError;
			combos = new InspList();
			prereqs = new InspList();
			item = new InspItem();
			bool blnRet = true;
			try
			{				
				if(Connect(out dmRet)==false)
				{
					blnRet = false;
					retVal=enumReturn.Unknown;
				}
				else
				{
					SortedList  inputs = new SortedList();
					inputs.Add("serviceType", serviceType);
					inputs.Add("recordType", recordType);
					// The key is "IVRCode" in this spelling, where GetCodeByCode sends "code".
					inputs.Add("IVRCode", ivrCode);
					//outputs sortedList
					SortedList  outputs = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					if(ProcessRequest("CodeGetItemByIVRCode", inputs, DataMain.DataReturn.AsDataSet, null, ref outputs, out dmRet) != true)
					{
						retVal=enumReturn.Unknown;
						blnRet = false;
					}
					else
					{
						DataSet ds = DataSetOut;
						String filePath="";
						// As in GetCodeByCode, the last row of table 0 wins, and zero rows leave
						// the empty item.
						foreach(System.Data.DataRow row in ds.Tables[0].Rows)
						{	
							item = new InspItem();
							item.Code=row["Code"].ToString().Trim();
							item.PermitType = row["PermitType"].ToString().Trim();
							item.Description=row["Description"].ToString().Trim();
							item.IVRCode = row["IVRCode"].ToString().Trim();
							item.Type=row["Type"].ToString();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
							// One leading backslash was removed above so that Path.Combine keeps
							// mCodeRoot in front.
							item.FilePath = Path.Combine(this.mCodeRoot, filePath);
							item.PassFlag = Convert.ToInt16(row["passFlag"]);
							item.DefaultFlag = Convert.ToInt16(row["defaultFlag"]);	
						}
						foreach(System.Data.DataRow row in ds.Tables[1].Rows)
						{	
							InspItem p = new InspItem();
							p.PermitType = row["PermitType"].ToString().Trim();
							p.Code=row["Code"].ToString().Trim();
							p.Type=row["Type"].ToString().Trim();
							p.IVRCode = row["IVRCode"].ToString().Trim();
							p.Description=row["Description"].ToString().Trim();
							p.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            p.FilePath = Path.Combine(this.mCodeRoot, filePath);
							// Tables 1 and 2 use Pass_Flag and Default_Flag, while table 0 uses
							// passFlag and defaultFlag.
							p.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							p.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							p.Result = row["RequiredResults"].ToString().Trim();
							prereqs.Add(p);
						}
						foreach(System.Data.DataRow row in ds.Tables[2].Rows)
						{	
							InspItem c = new InspItem();
							c.PermitType = row["PermitType"].ToString().Trim();
							c.Code=row["Code"].ToString().Trim();
							c.Type=row["Type"].ToString().Trim();
							c.IVRCode = row["IVRCode"].ToString().Trim();
							c.Description=row["Description"].ToString().Trim();
							c.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            c.FilePath = Path.Combine(this.mCodeRoot, filePath);
							c.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							c.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							c.Result = string.Empty;
							combos.Add(c);
						}
					}
				}
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{														
				// A failed Disconnect overrides a successful read: the method returns false with
				// Unknown.
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}	
		
			return blnRet;
		}

		//---------------------------------------------------------------------------------------------------------
		public bool GetCodeByIVRCode(string serviceType, string recordType, string permitType, string ivrCode, out 
			InspItem item, out InspList combos, out InspList prereqs, out enumReturn retVal)
		{
		
			// Adds permitType to the IVR code lookup and sends the CodeGetItemByIVRCodePType
			// request instead; the three tables are mapped exactly as in the overload above.
			DataMain.dmEnumReturn	dmRet=new DataMain.dmEnumReturn();
			retVal=enumReturn.NoError;
			combos = new InspList();
			prereqs = new InspList();
			item = new InspItem();
			bool blnRet = true;
			try
			{				
				if(Connect(out dmRet)==false)
				{
					blnRet = false;
					retVal=enumReturn.Unknown;
				}
				else
				{
					SortedList  inputs = new SortedList();
					inputs.Add("serviceType", serviceType);
					inputs.Add("recordType", recordType);
					inputs.Add("permitType", permitType);
					inputs.Add("IVRCode", ivrCode);
					//outputs sortedList
					SortedList  outputs = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					// Only the request name and the extra permitType input differ from the
					// overload above.
					if(ProcessRequest("CodeGetItemByIVRCodePType", inputs, DataMain.DataReturn.AsDataSet, null, ref outputs, out dmRet) != true)
					{
						retVal=enumReturn.Unknown;
						blnRet = false;
					}
					else
					{
						DataSet ds = DataSetOut;
						String filePath="";
						// The last row of table 0 becomes item; an empty table leaves the blank
						// item created at the start.
						foreach(System.Data.DataRow row in ds.Tables[0].Rows)
						{	
							item = new InspItem();
							item.Code=row["Code"].ToString().Trim();
							item.PermitType = row["PermitType"].ToString().Trim();
							item.Description=row["Description"].ToString().Trim();
							item.IVRCode = row["IVRCode"].ToString().Trim();
							item.Type=row["Type"].ToString();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
							// Combining with mCodeRoot after stripping one backslash gives
							// "C:\Codes\x.wav" for "\x.wav" when the root is "C:\Codes".
							item.FilePath = Path.Combine(this.mCodeRoot, filePath);
							item.PassFlag = Convert.ToInt16(row["passFlag"]);
							item.DefaultFlag = Convert.ToInt16(row["defaultFlag"]);	
						}
						foreach(System.Data.DataRow row in ds.Tables[1].Rows)
						{	
							InspItem p = new InspItem();
							p.PermitType = row["PermitType"].ToString().Trim();
							p.Code=row["Code"].ToString().Trim();
							p.Type=row["Type"].ToString().Trim();
							p.IVRCode = row["IVRCode"].ToString().Trim();
							p.Description=row["Description"].ToString().Trim();
							p.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            p.FilePath = Path.Combine(this.mCodeRoot, filePath);
							p.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							p.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							p.Result = row["RequiredResults"].ToString().Trim();
							prereqs.Add(p);
						}
						foreach(System.Data.DataRow row in ds.Tables[2].Rows)
						{	
							InspItem c = new InspItem();
							c.PermitType = row["PermitType"].ToString().Trim();
							c.Code=row["Code"].ToString().Trim();
							c.Type=row["Type"].ToString().Trim();
							c.IVRCode = row["IVRCode"].ToString().Trim();
							c.Description=row["Description"].ToString().Trim();
							c.Phonetic=row["Phonetic"].ToString().Trim();
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            c.FilePath = Path.Combine(this.mCodeRoot, filePath);
							c.PassFlag = Convert.ToInt16(row["Pass_Flag"]);
							c.DefaultFlag = Convert.ToInt16(row["Default_Flag"]);
							c.Result = string.Empty;
							// Combos are appended in table order with an empty Result.
							combos.Add(c);
						}
					}
				}
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{														
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}	
		
			return blnRet;
		}
		//---------------------------------------------------------------------------------------

		public bool GetCodeList(string recordType, string permitType, out InspList codeList, out enumReturn retVal)
		{
		
			// Returns every code for a record type and permit type through CodeGetList, one
			// InspItem per row of table 0, in table order. Zero rows give an empty list and a
			// result of true.
			DataMain.dmEnumReturn	dmRet=new DataMain.dmEnumReturn();
			retVal=enumReturn.NoError;
			codeList = new InspList();
			bool blnRet = true;
			try
			{				
				if(Connect(out dmRet)==false)
				{
					blnRet = false;
					retVal=enumReturn.Unknown;
				}
				else
				{
					SortedList  inputs = new SortedList();
					// Capitalised key names here, unlike the lower-case keys sent by the lookups
					// above.
					inputs.Add("RecordType", recordType);
					inputs.Add("PermitType", permitType);
					//outputs sortedList
					SortedList  outputs = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					if(ProcessRequest("CodeGetList", inputs, DataMain.DataReturn.AsDataSet, null, ref outputs, out dmRet) != true)
					{
						retVal=enumReturn.Unknown;
						blnRet = false;
					}
					else
					{	
						DataSet ds = DataSetOut;
						String filePath="";
						// Unlike the lookups, every row is kept, so duplicates in the table become
						// duplicate list entries.
						foreach(System.Data.DataRow row in ds.Tables[0].Rows)
						{	
							InspItem item = new InspItem();
							item.Code=row["Code"].ToString().Trim();
							item.Type=row["Type"].ToString().Trim();
							item.Description=row["Description"].ToString().Trim();
							item.IVRCode = row["IVRCode"].ToString().Trim();
							item.PermitType = row["PermitType"].ToString().Trim();
							// Leading-backslash handling matches the lookups, so every FilePath in
							// the list starts with mCodeRoot.
							filePath = row["FilePath"].ToString();
                            if (filePath.StartsWith("\\"))
                            {
                                filePath = filePath.Substring(1);
                            }
                            item.FilePath = Path.Combine(this.mCodeRoot, filePath);
							// Uses the same passFlag and defaultFlag column names as table 0 of
							// the lookups; a DBNull flag throws and fails the whole list.
							item.PassFlag = Convert.ToInt16(row["passFlag"]);
							item.DefaultFlag = Convert.ToInt16(row["defaultFlag"]);						
							codeList.Add(item);
						}
					}
				}
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
				blnRet = false;
			}
			finally
			{														
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}	
		
			return blnRet;
		}

        /// <summary>
        /// Returns the raw DataSet from CodeGetItem for one service type, with the result table
        /// named "Codes". If Connect fails, the method returns false while retVal stays NoError and
        /// dsRet stays null. A failed request is logged as an event rather than an exception.
        /// </summary>
        public bool GetCodes(String ServiceType, out DataSet dsRet, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            bool blnRet;
            DataMain.dmEnumReturn mComRet = new DataMain.dmEnumReturn();

            dsRet = null;

            try
            {
                // The Connect result doubles as the return value when the connection cannot be
                // opened.
                blnRet = Connect(out mComRet);

                if (blnRet)
                {
                    //Define input parms
                    SortedList inList = new SortedList();
                    inList.Add("serviceType", ServiceType);

                    //Define output SortedList
                    SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());

                    //Call process request to obtain the codes
                    if (ProcessRequest("CodeGetItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out mComRet))
                    {
                        //Set function return value to True
                        blnRet = true;

                        //get back the dataset
                        dsRet = DataSetOut;
                    }
                    else
                    {
                        blnRet = false;
                        // The two messages differ only by whether the constructor received a
                        // positive session ID.
                        if (mSessionID > 0)
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetItem", out mLogRet);
                        }
                        else
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetItem--no SessionID", out mLogRet);
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                this.mLog.LogDebug(excep, out mLogRet);
                retVal = enumReturn.Unknown;
                blnRet = false;
            }
            finally
            {
                //DisConnect 
                if (Disconnect(out mComRet) == false)
                {
                    // A failed Disconnect makes the call return false with Unknown, even if dsRet
                    // was already set.
                    retVal = enumReturn.Unknown;
                    blnRet = false;
                }
            }

            return blnRet;
        }

        /// <summary>
        /// Sends the same CodeGetItem request as GetCodes with a codeID input added, and returns
        /// ProcessRequest's own result.
        /// </summary>
        public bool GetCodesByID(string serviceType, string codeID,  out DataSet dsRet, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            bool blnRet;
            DataMain.dmEnumReturn mComRet = new DataMain.dmEnumReturn();

            dsRet = null;

            try
            {
                blnRet = Connect(out mComRet);

                if (blnRet)
                {
                    //Define input parms
                    SortedList inList = new SortedList();
                    inList.Add("serviceType", serviceType);
                    // codeID is sent as a string here, while the delete methods send their IDs as
                    // ints. dsRet is then assigned from DataSetOut whether or not the request
                    // succeeded, so only the returned bool tells the two apart.
                    inList.Add("codeID", codeID);

                    //Define output SortedList
                    SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());

                    //Call process request to obtain the code
                    blnRet = ProcessRequest("CodeGetItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out mComRet);

                    //get back the dataset
                    dsRet = DataSetOut;
                }
            }
            catch (Exception excep)
            {
                mLog.LogDebug(excep, out mLogRet);
                retVal = enumReturn.Unknown;
                blnRet = false;
            }
            finally
            {
                //DisConnect 
                if (Disconnect(out mComRet) == false)
                {
                    retVal = enumReturn.Unknown;
                    blnRet = false;
                }
            }

            return blnRet;
        }

        /// <summary>
        /// Follows the same flow as GetCodes but sends CodeGetPanelList; the result table is still
        /// named "Codes", and a Connect failure again leaves retVal at NoError.
        /// </summary>
        public bool GetCodePanelList(String ServiceType, out DataSet dsRet, out enumReturn retVal)
        {
            retVal = enumReturn.NoError;
            bool blnRet;
            DataMain.dmEnumReturn mComRet = new DataMain.dmEnumReturn();

            dsRet = null;
            
            try
            {
                // As in GetCodes, a failed Connect returns false without logging an event.
                blnRet = Connect(out mComRet);

                if (blnRet)
                {
                    //Define input parms
                    SortedList inList = new SortedList();
                    inList.Add("serviceType", ServiceType);

                    //Define output SortedList
                    SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());

                    //Call process request to obtain the panel list
                    if (ProcessRequest("CodeGetPanelList", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out mComRet))
                    {
                        //Set function return value to True
                        blnRet = true;

                        //get back the dataset
                        dsRet = DataSetOut;
                    }
                    else
                    {
                        blnRet = false;
                        if (mSessionID > 0)
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetPanelList", out mLogRet);
                        }
                        else
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetPanelList--no SessionID", out mLogRet);
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                mLog.LogDebug(excep, out mLogRet);
                retVal = enumReturn.Unknown;
                blnRet = false;
            }
            finally
            {
                //DisConnect 
                if (Disconnect(out mComRet) == false)
                {
                    retVal = enumReturn.Unknown;
                    blnRet = false;
                }
            }

            return blnRet;
        }
		//---------------------------------------------------------------------------------------

		public bool UpdateCode(String serviceType, String recordType, String permitType, String code, String type, String IVRCode, String description, String phonetic, String filePath, ref string codeID, out enumReturn retVal)
		{			
			// Forwards with final set to false. This overload family does not send passFlag,
			// defaultFlag or code_body.
			return UpdateCode(serviceType, recordType, permitType, code, type, IVRCode, description, phonetic, filePath, false,ref codeID, out retVal);
		}

		//---------------------------------------------------------------------------------------
		//Overload that includes the final flag
		public bool UpdateCode(String serviceType, String recordType, String permitType, String code, String type, String IVRCode, String description, String phonetic, String filePath, bool final, ref string codeID, out enumReturn retVal)
		{
			// Adds or updates a code through CodeAddItem. A null or empty codeID is sent as "0",
			// and in that case the new ID is read back from the output list; any other ID is sent
			// and returned unchanged.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
			bool blnRet = false;
			try
			{
				// This Disconnect runs before Connect and its result is discarded; only the
				// Connect result decides whether the request is sent.
				Disconnect(out dmRet);
				blnRet = Connect(out dmRet);
				// The ID is normalised before the Connect check, so even a call that cannot
				// connect hands back "0" for an empty input.
				if (codeID == null || codeID == "") codeID = "0";
				
				if (blnRet)
				{
					SortedList inList = new SortedList();	
					inList.Add("serviceType", serviceType);
					inList.Add("recordType", recordType);
					inList.Add("permitType", permitType);
					inList.Add("code", code);
					inList.Add("type", type);
					inList.Add("ivrCode",IVRCode);
					inList.Add("description", description);
					inList.Add("phonetic", phonetic);
					inList.Add("filePath",filePath);

					// The flag is sent as the integer 1 or 0.
					if(final)
						inList.Add("final",1);
					else
						inList.Add("final",0);

					// After a successful add, an input of "0" is replaced by outList["codeID"].
					// For example, "" becomes "0", the request reports 57, and the caller's codeID
					// becomes "57". The case-insensitive comparer also matches a returned key
					// spelled "CodeID".
					inList.Add("codeID", codeID);
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					if(!ProcessRequest("CodeAddItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet))
					{				
						// A failed request returns false but leaves retVal at NoError; only a
						// failed Connect, an exception or a failed Disconnect changes retVal.
						blnRet = false;
					}
					else
					{
						// if no codeID was specified
						if(codeID == "0")
							// retrieve the new codesID
							codeID = Convert.ToString(outList["codeID"]);
						blnRet = true;
					}
				}
				else
				{
					retVal = enumReturn.UpdateError;
					blnRet = false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;		
				blnRet = false;
			}
			finally
			{														
				// A failed Disconnect sets Unknown but leaves the returned bool as it was.
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
				}
			}				
			return blnRet;	
		}
		public bool UpdateCode(String serviceType, String recordType, String permitType, String code, String type, String IVRCode, String description, String phonetic, String filePath, int passFlag, int defaultFlag,  ref  string codeID, out enumReturn retVal)
		{			
			// Forwards with an empty code_body and final set to false.
			return UpdateCode(serviceType, recordType, permitType, code, type, IVRCode, description, phonetic, filePath, passFlag, defaultFlag,string.Empty, false, ref codeID, out retVal);
		}
		public bool UpdateCode(String serviceType, String recordType, String permitType, String code, String type, String IVRCode, String description, String phonetic, String filePath, int passFlag, int defaultFlag, string code_body, ref  string codeID, out enumReturn retVal)
		{			
			// Forwards with final set to false.
			return UpdateCode(serviceType, recordType, permitType, code, type, IVRCode, description, phonetic, filePath, passFlag, defaultFlag,code_body, false, ref codeID, out retVal);
		}

		public bool UpdateCode(String serviceType, String recordType, String permitType, String code, String type, String IVRCode, String description, String phonetic, String filePath, int passFlag, int defaultFlag, string code_body, bool final, ref  string codeID, out enumReturn retVal)
		{			
			// The complete update: the same inputs as the overload without flags, plus passFlag,
			// defaultFlag and code_body, all sent to the same CodeAddItem request with the same
			// codeID handling.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
			bool blnRet = false;
			try
			{
				// The result of this first Disconnect is ignored; Connect alone decides whether
				// the request goes out.
				Disconnect(out dmRet);
				blnRet = Connect(out dmRet);
				if (codeID == null || codeID == "") codeID = "0";
				
				if (blnRet)
				{
					SortedList inList = new SortedList();	
					inList.Add("serviceType", serviceType);
					inList.Add("recordType", recordType);
					inList.Add("permitType", permitType);
					inList.Add("code", code);
					inList.Add("type", type);
					inList.Add("ivrCode",IVRCode);
					inList.Add("description", description);
					inList.Add("phonetic", phonetic);
					inList.Add("filePath",filePath);
					inList.Add("passFlag",passFlag);
					inList.Add("defaultFlag",defaultFlag);
					if(final)
						inList.Add("final",1);
					else
						inList.Add("final",0);

					inList.Add("codeID", codeID);
					// code_body is an empty string when one of the shorter overloads was used.
					inList.Add("code_body", code_body);
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					if(!ProcessRequest("CodeAddItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet))
					{				
						blnRet = false;
					}
					else
					{
						// if no codeID was specified
						if(codeID == "0")
							// retrieve the new codesID
							codeID = Convert.ToString(outList["codeID"]);
						blnRet = true;
					}
				}
				else
				{
					retVal = enumReturn.UpdateError;
					blnRet = false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;		
				blnRet = false;
			}
			finally
			{														
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
				}
			}				
			return blnRet;	
		}
		
		//---------------------------------------------------------------------------------------
		public bool DeleteCode(int CodeID, out enumReturn retVal)
		{
			// Sends the int ID to CodeDeleteItem and returns that request's result. A failed
			// Connect gives false with UpdateError. Because the value returned is retCode, a
			// failed Disconnect changes retVal but not the result.
			retVal = enumReturn.NoError;
			bool blnRet;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool retCode=false;

			try
			{					
				// Unlike UpdateCode, no Disconnect is called before this Connect.
				blnRet = Connect(out dmRet);
				
				if (blnRet)
				{
					SortedList inList = new SortedList();
					inList.Add("codeID", CodeID);
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					retCode = ProcessRequest("CodeDeleteItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet);

				}
				else
				{
					retVal = enumReturn.UpdateError;
					retCode= false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
                retCode=false;
			}
			finally
			{														
				// DisConnect 
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}				
		
			return retCode;	
		}
		
		//---------------------------------------------------------------------------------------	
		public bool DeletePreReqCode(int preReqID, out enumReturn retVal)
		{
			// Follows the same pattern as DeleteCode, using CodePreReqDeleteItem and the key
			// preReqID; the returned value is the request's own result.
			retVal = enumReturn.NoError;
			bool blnRet;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool retCode=false;

			try
			{					
				blnRet = Connect(out dmRet);
				
				if (blnRet)
				{
					SortedList inList = new SortedList();
					inList.Add("preReqID", preReqID);
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					retCode = ProcessRequest("CodePreReqDeleteItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet);
				
				}
				else
				{
					retVal = enumReturn.UpdateError;
					retCode= false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
                retCode=false;
			}
			finally
			{														
				// DisConnect 
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}				
		
			return retCode;	
		}
		//---------------------------------------------------------------------------------------
		public bool DeleteComboCode(int comboID, out enumReturn retVal)
		{
			// Follows the same pattern as DeleteCode, using CodeComboDeleteItem and the key
			// comboID.
			retVal = enumReturn.NoError;
			bool blnRet;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
            bool retCode=false;

			try
			{					
				blnRet = Connect(out dmRet);
				
				if (blnRet)
				{
					SortedList inList = new SortedList();
					inList.Add("comboID", comboID);
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					retCode = ProcessRequest("CodeComboDeleteItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet);
				
				}
				else
				{
					retVal = enumReturn.UpdateError;
					retCode= false;
				}		
				
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;
                retCode=false;
			}
			finally
			{														
				// DisConnect 
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
					blnRet = false;
				}
			}				
		
			return retCode;	
		}
		//---------------------------------------------------------------------------------------		
		public bool AddPreReq(string codeID, string prereqID, string requiredResult, string orderID, string insertCodeID, out enumReturn retVal)
		{			
			// Links a prerequisite to a code through CodePreReqAddItem. The ID strings are parsed
			// with Convert.ToInt32: a null string becomes 0, while an empty or non-numeric string
			// throws, is logged, and returns false with Unknown.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
			bool blnRet = false;
			try
			{
				// As in UpdateCode, a Disconnect whose result is discarded comes before Connect.
				Disconnect(out dmRet);
				blnRet = Connect(out dmRet);
				
				if (blnRet)
				{
					SortedList inList = new SortedList();	
					// The key is spelled "codesID", not "codeID" as in UpdateCode.
					inList.Add("codesID", Convert.ToInt32(codeID));
					inList.Add("orderID", Convert.ToInt32(orderID));
	
					// Only insertCodeID gets a default for an empty string. For example, codeID
					// "15", orderID "2" and insertCodeID "" send 15, 2 and 0.
					if (insertCodeID == "") insertCodeID = "0";
					inList.Add("insertCodeID", Convert.ToInt32(insertCodeID));
					
					// Sent as the unparsed string, unlike the ID inputs around it.
					inList.Add("requiredResults", requiredResult);
					inList.Add("preReqID", Convert.ToInt32(prereqID));
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					if(!ProcessRequest("CodePreReqAddItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet))
					{				
						blnRet = false;
					}
					else
					{	
						// A failed request returns false with retVal still NoError.
						blnRet = true;
					}
				}
				else
				{
					retVal = enumReturn.UpdateError;
					blnRet = false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;		
				blnRet = false;
			}
			finally
			{														
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
				}
			}				
		
			return blnRet;	
		}
		//---------------------------------------------------------------------------------------											
		public  bool AddCombo(string codeID, string comboID, string orderID, string insertCodeID, out enumReturn retVal)
		{			
			// Follows the same flow as AddPreReq without a required result, sending
			// CodeComboAddItem; the same string-to-int parsing rules apply to every ID.
			retVal = enumReturn.NoError;
			DataMain.dmEnumReturn dmRet = new DataMain.dmEnumReturn();
			bool blnRet = false;
			try
			{
				Disconnect(out dmRet);
				blnRet = Connect(out dmRet);
				
				if (blnRet)
				{
					SortedList inList = new SortedList();	
					inList.Add("codesID", Convert.ToInt32(codeID));
					inList.Add("orderID", Convert.ToInt32(orderID));
	
					// Only insertCodeID defaults to 0 when empty; the other three IDs must parse.
					if (insertCodeID == "") insertCodeID = "0";
					inList.Add("insertCodeID", Convert.ToInt32(insertCodeID));
					
					inList.Add("comboID", Convert.ToInt32(comboID));
					
					//Outputs
					SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());
					
					//Call Process Request
					if(!ProcessRequest("CodeComboAddItem", inList, DataMain.DataReturn.AsDataSet, "Codes", ref outList, out dmRet))
					{				
						blnRet = false;
					}
					else
					{	
						blnRet = true;
					}
				}
				else
				{
					retVal = enumReturn.UpdateError;
					blnRet = false;
				}		
			}
			catch (Exception excep)
			{					
				mLog.LogDebug(excep, out	mLogRet);
				retVal = enumReturn.Unknown;		
				blnRet = false;
			}
			finally
			{														
				if(Disconnect(out dmRet)==false)
				{
					retVal=enumReturn.Unknown;
				}
			}				
		
			return blnRet;	
		}

        public bool GetDistinctRecordTypes(String ServiceType, out DataSet dsRet, out enumReturn retVal)
        {
            // Runs SQL text through ProcessSQLRequest instead of a named request. It returns the
            // distinct RecordType values of codes whose deletedate is null, for the service type
            // whose ServiceType.Description matches. The result table is named "RecordTypes".
            retVal = enumReturn.NoError;
            bool blnRet;
            DataMain.dmEnumReturn mComRet = new DataMain.dmEnumReturn();

            dsRet = null;

            try
            {
                blnRet = Connect(out mComRet);

                if (blnRet)
                {
                     SortedList outList = new SortedList(new System.Collections.CaseInsensitiveComparer());

                    // A null service type becomes an empty string, and each single quote is
                    // doubled so the value stays inside the SQL string literal: can't becomes
                    // can''t.
                    string safeServiceType = (ServiceType ?? string.Empty).Replace("'", "''");
                    string strSQL = 
                        "Select Distinct(RecordType) From Codes where deletedate is null And ServiceTypeID in " + 
                        "(Select ServiceType.ServiceTypeID from ServiceType where Description = '" + safeServiceType + "')";

                    // The record types come back in DataSetOut like the named requests; no input
                    // list is used.
                    if (ProcessSQLRequest(strSQL, DataMain.DataReturn.AsDataSet, "RecordTypes", out mComRet))
                    {
                        //Set function return value to True
                        blnRet = true;

                        //get back the dataset
                        dsRet = DataSetOut;
                    }
                    else
                    {
                        blnRet = false;
                        if (mSessionID > 0)
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetItem", out mLogRet);
                        }
                        else
                        {
                            this.mLog.LogEvent("ProcessRequest failed for CodeGetItem--no SessionID", out mLogRet);
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                this.mLog.LogDebug(excep, out mLogRet);
                retVal = enumReturn.Unknown;
                blnRet = false;
            }
            finally
            {
                //DisConnect 
                if (Disconnect(out mComRet) == false)
                {
                    // As elsewhere, a failed Disconnect returns false with Unknown even after a
                    // successful query.
                    retVal = enumReturn.Unknown;
                    blnRet = false;
                }
            }
            return blnRet;
        }
		//---------------------------------------------------------------------------------------

		public enum enumReturn
		{
			NoError,			//No errors
			/// <summary>
			/// UpdateCode, DeleteCode, DeletePreReqCode, DeleteComboCode, AddPreReq and AddCombo
			/// set this when Connect fails.
			/// </summary>
			UpdateError,		//Update Not Complete
			/// <summary>
			/// Set for caught exceptions, failed Disconnects, a failed constructor setup, and
			/// failed Connects or requests in the InspItem lookups and GetCodeList.
			/// </summary>
			Unknown				//Unknown trapped error
		}
	}
}
