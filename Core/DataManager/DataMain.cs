/*
 * Abstract base class for SQL Server data access that subclasses drive through protected members.
 * A subclass calls a Connect overload, which opens one shared SqlConnection and can start a
 * transaction. It then calls ProcessRequest to run a stored procedure, or ProcessSQLRequest to run
 * a text query, and reads the result from DataSetOut, DataRowsOut, XmlOut or NonQueryOut. After
 * that it calls CommitTransaction or RollbackTransaction if needed, and finally Disconnect, which
 * clears every result. Failures are not thrown to the caller: each step returns a bool with an out
 * dmEnumReturn code and writes the exception to a custom Windows event log through LogEvent.
 * Stored procedure parameters move through ParameterArray: GetParams fills it, SetParamValue
 * assigns values, and CreateCommand consumes and clears it.
 */
using System;
using System.Data;

using System.Data.SqlClient;

using System.Text;

using System.Xml;

using System.IO;

using System.Collections;

using System.Diagnostics;




namespace Norbevik.Core.DataManager

{
	/// <summary>

	/// This is the main class for data access

	/// within any Norbevik Technologies software

	/// </summary>

	[Serializable()]
	public abstract class DataMain : IDisposable

	{

		/// <summary>
		/// Null means no settings are loaded yet; the constructor sets it to null so the first
		/// parameterless Connect loads the default configuration file.
		/// </summary>
		private	string	mConnectionString	= string.Empty;

		/// <summary>
		/// Path of the configuration file LoadConfig last tried to read.
		/// </summary>
		private	string	mConfigFile			= string.Empty;

		/// <summary>
		/// Starts at -1 and is read and written only through the virtual SessionID property here.
		/// </summary>
		private	int		mSessionID			= -1;

		private	string	mServiceType		= string.Empty;

		private	string	mSource				= string.Empty;

		/// <summary>
		/// Decides whether LogEvent appends stack traces. LoadConfig sets it to false on every
		/// call, and only a LogStackTrace element in the file turns it back on.
		/// </summary>
		private bool	LogStackTrace		= true;



		/// <summary>
		/// A struct, so the property setters below write straight into this field's members rather
		/// than into a copy.
		/// </summary>
		private TheConfiguration mConfig;



		/// <summary>
		/// Parameter objects for the next stored procedure call, built by GetParams. CreateCommand
		/// and Reset set it back to null, so it never outlives one request.
		/// </summary>
		private ArrayList ParameterArray;



		/// <summary>
		/// Only the file name is used: LoadConfig looks for it in the application base directory
		/// first, then in the system root folder.
		/// </summary>
		private const string cConfigName = "DataManagerConfig.xml";



		//Connection for Handling Data

		[NonSerialized()] private SqlConnection mConnection;

		/// <summary>
		/// While non-null, every command built by GetParams, CreateCommand and CreateSQLCommand
		/// runs inside this transaction.
		/// </summary>
		[NonSerialized()] private SqlTransaction mTransaction;



		//Return Values

		private DataSet				mDataSetOut;

		/// <summary>
		/// Filled only by the AsXml return type; marked NonSerialized, so it is null after
		/// deserialization.
		/// </summary>
		[NonSerialized()] private XmlDataDocument	mXmlOut;

		[NonSerialized()] private DataRowCollection	mDataRowsOut;

		/// <summary>
		/// Receives the rows-affected count; int.MinValue is the failure sentinel returned by the
		/// non-query Exec methods.
		/// </summary>
		private int					mNonQueryOut;

		/// <summary>
		/// Only reset to zero in this class; nothing here assigns another value.
		/// </summary>
		private int					mScalarOut;

         

		//Configuration Properties

		private bool mDebug;

		private int  mDebugLevel;

		private bool mWriteLog;



		//Return Types Available to DBAccess

		[Serializable()]protected  enum DataReturn

		{

			/// <summary>
			/// Selects which result field ProcessRequest and ProcessSQLRequest fill.
			/// </summary>
			AsXml = 0,

			AsDataSet	= 1, 

			AsDataRows	= 2, 

			AsNonQuery	= 3 

		}

		protected bool Debug

		{

			get {return this.mDebug;}

			set {this.mDebug = value;}

		}

		protected int DebugLevel

		{

			get {return this.mDebugLevel;}

			set {this.mDebugLevel = value;}

		}

		protected bool WriteLog

		{

			get {return this.mWriteLog;}

			set {this.mWriteLog = value;}

		}

		protected DataSet DataSetOut

		{

			get {return this.mDataSetOut;}

		}

		protected DataRowCollection  DataRowsOut

		{

			get {return this.mDataRowsOut;}

		}

		protected XmlDataDocument XmlOut

		{

			get {return this.mXmlOut;}

		}

		protected int NonQueryOut

		{

			get {return this.mNonQueryOut;}

		}

		protected int ScalarOut

		{

			get {return this.mScalarOut;}

		}



		//This structure is used To Hold Configuration Object.

		[Serializable()]protected struct TheConfiguration

		{

			/// <summary>
			/// All settings are held as strings and appended verbatim to connection strings,
			/// without validation.
			/// </summary>
			public string DataBaseName;

			public string Provider;

			public string UserName;

			public string Password;

			public string Server;

			public string ConnectionLifetime;

			public string ConnectionReset;

			public string Enlist;

			public string MaxPoolSize;

			public string MinPoolSize;

			public string Pooling;

		}

		//Private Property Access to Configuration Object.

		protected string Configuration

		{

			// Setting this only stores a path; LoadConfig overwrites it on its next call.
			get {return this.mConfigFile;}

			set {this.mConfigFile = value;}

		}

		protected string DataBaseName

		{

			get {return this.mConfig.DataBaseName;}

			set {this.mConfig.DataBaseName = value;}

		}

		protected string ServerName

		{

			get {return this.mConfig.Server;}

			set {this.mConfig.Server = value;}

		}

		protected string UserName

		{

			get {return this.mConfig.UserName;}

			set {this.mConfig.UserName = value;}

		}

		protected string Password

		{

			get {return this.mConfig.Password;}

			set {this.mConfig.Password = value;}

		}

		protected string Provider

		{

			get {return this.mConfig.Provider;}

			set {this.mConfig.Provider = value;}

		}

		protected string ConnectionLifetime

		{

			get {return this.mConfig.ConnectionLifetime;}

			set {this.mConfig.ConnectionLifetime = value;}

		}

		protected string ConnectionReset

		{

			get {return this.mConfig.ConnectionReset;}

			set {this.mConfig.ConnectionReset = value;}

		}

		protected string Enlist

		{

			get {return this.mConfig.Enlist;}

			set {this.mConfig.Enlist = value;}

		}

		protected string MaxPoolSize

		{

			get {return this.mConfig.MaxPoolSize;}

			set {this.mConfig.MaxPoolSize = value;}

		}

		protected string MinPoolSize

		{

			get {return this.mConfig.MinPoolSize;}

			set {this.mConfig.MinPoolSize = value;}

		}

		protected string Pooling

		{

			get {return this.mConfig.Pooling;}

			set {this.mConfig.Pooling = value;}

		}

		/// <summary>
		/// Virtual so subclasses can redirect session, service type and source storage.
		/// </summary>
		protected virtual int SessionID

		{

			get {return this.mSessionID;}

			set {this.mSessionID = value;}

		}

		protected virtual string ServiceType

		{

			get {return this.mServiceType;}

			set {this.mServiceType = value;}

		}

		protected virtual string Source

		{

			// Used as the event log source name by LogEvent(string), and as the fallback source
			// when an exception carries none.
			get {return this.mSource;}

			set {this.mSource = value;}

		}

		//This is the set of return values used As A handshake between layers

		[Serializable()]protected enum dmEnumReturn

		{

			/// <summary>
			/// Status codes passed back through the out parameters; NoError is 0 and Unknown is 99.
			/// </summary>
			NoError = 0,

			ReqPropertyNotSet = 1,

			InsertOfNewRecordFailed = 2,

			InitFailed = 3,

			ConnectionFailed = 4,

			DisconnectFailed = 5,

			UnableToResetState= 6,

			CouldNotLoadConfig = 7,

			IncorrectConfigFormat = 8,

			UnableToProcessRequest = 9, 

			LogEventFailed = 10,

			LogDebugFailed = 11,

			LogDebugAppendFailed = 12,

			ProcessRequestReturnedLogicError = 13,

			LogHostDataExceptionFailed = 14,

            Unknown = 99



		}



		/// <summary>
		/// Replaces the string.Empty initializer with null so that Connect(out) knows it must call
		/// LoadConfig.
		/// </summary>
		public DataMain()

		{

			try

			{

				this.mConnectionString = null;



			}

			catch (Exception Ex)

			{

				this.LogEvent(Ex);

			}

		}



		/// <summary>
		/// The finalizer runs only when Dispose was never called, because Dispose suppresses
		/// finalization.
		/// </summary>
		~DataMain()

		{

			//Perform Some Cleanup?

			Dispose();


		}



		/// <summary>
		/// The explicit interface member forwards to the virtual Dispose so that subclass overrides
		/// run through either path.
		/// </summary>
		void IDisposable.Dispose()

		{

			this.Dispose();

		}



		/// <summary>
		/// Disconnect closes and disposes the connection and clears results. Any exception is
		/// swallowed, and GC.SuppressFinalize in finally stops the finalizer from repeating this
		/// work.
		/// </summary>
		public virtual void Dispose()

		{

			try

			{

				//Destruct Managed Objects Here First

				dmEnumReturn retValDM;

				Disconnect(out retValDM);

				if (this.mDataSetOut != null)

				{

					this.mDataSetOut.Dispose();

					this.mDataSetOut = null;

				}

				if (this.mDataRowsOut != null)

				{

					this.mDataRowsOut = null;

				}

			}

			catch{}

			finally

			{

                GC.SuppressFinalize(this);



			}



		}



		/// <summary>
		/// Shortcut that connects without a transaction using the current or default settings.
		/// </summary>
		protected virtual bool Connect(out dmEnumReturn retValDM)

		{

			return Connect(false, out retValDM);

		}



		/// <summary>
		/// Loads the default configuration only when no connection string exists yet; otherwise an
		/// existing SqlConnection is reused or reopened. retValDM keeps whatever LoadConfig
		/// reported, while the bool reflects only whether Open succeeded.
		/// </summary>
		protected virtual bool Connect(bool isTransaction, out dmEnumReturn retValDM)

		{



			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{



				if(this.mConnectionString == null)

				{

					this.LoadConfig(null, out retValDM);

				}



				if(this.Open())

				{

					if (isTransaction)

					{

						// The transaction starts only after Open succeeds; storing it makes later
						// commands enlist in it.
						this.mTransaction = this.mConnection.BeginTransaction();

					}

					retVal = true;

				}

				else

				{

					retVal = false;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				retValDM = dmEnumReturn.ConnectionFailed;

				retVal = false;

			}



			return retVal;

		}



		protected virtual bool Connect(string configFile, out dmEnumReturn retValDM)

		{

			return Connect(false, configFile, out retValDM);

		}



		/// <summary>
		/// Disconnect runs first because Open builds a new SqlConnection only when none exists, so
		/// new settings from the file would otherwise be ignored.
		/// </summary>
		protected virtual bool Connect(bool isTransaction, string configFile, out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				this.Disconnect(out retValDM);



				LoadConfig(configFile, out retValDM);



				if(this.Open())

				{

					if (isTransaction)

					{

						this.mTransaction = this.mConnection.BeginTransaction();

					}

					retVal = true;

				}

				else

				{

					retVal = false;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				if (retValDM == dmEnumReturn.NoError)

				{

					retValDM = dmEnumReturn.Unknown;

				}

				// In every exception case the code returned is ConnectionFailed, whatever was set
				// just above.
				retValDM = dmEnumReturn.ConnectionFailed;

				retVal = false;

			}



			return retVal;

		}



		protected virtual bool Connect(string server, string dbinstance, string user, string password, out dmEnumReturn retValDM)

		{

			return Connect(false, server, dbinstance, user, password, out retValDM);

		}



		/// <summary>
		/// Builds the connection string from the four core values only; the pooling keys are passed
		/// as null so BuildConnectionString leaves them out.
		/// </summary>
		protected virtual bool Connect(bool isTransaction, string server, string dbinstance, 

			string user, string password, out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{



				this.Disconnect(out retValDM);



				this.mConnectionString = this.BuildConnectionString

					(server,dbinstance,user,password,null,null,null,null,null,null);



				if(this.Open())

				{

					if (isTransaction)

					{

						this.mTransaction = this.mConnection.BeginTransaction();

					}

					retVal = true;

				}

				else

				{

					retVal = false;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				if (retValDM == dmEnumReturn.NoError)

				{

					retValDM = dmEnumReturn.Unknown;

				}

				retValDM = dmEnumReturn.ConnectionFailed;

				retVal = false;

			}



			return retVal;

		}



		protected virtual bool Connect(string server, string dbinstance, string user, string password, 

			string connectionLifetime, string connectionReset, string enlist, string maxPoolSize, string minPoolSize, 

			string pooling, out dmEnumReturn retValDM)

		{

			return Connect(false, server, dbinstance, user, password, connectionLifetime, connectionReset, enlist,

				maxPoolSize, minPoolSize, pooling, out retValDM);

		}



		/// <summary>
		/// Same sequence as the shorter overloads, but the caller supplies the pooling and
		/// enlistment options as strings.
		/// </summary>
		protected virtual bool Connect(bool isTransaction, string server, string dbinstance, 

			string user, string password, 

			string connectionLifetime, string connectionReset, string enlist, string maxPoolSize, string minPoolSize, 

			string pooling, out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{



				Disconnect(out retValDM);



				mConnectionString = BuildConnectionString(server,dbinstance,user,password,connectionLifetime,connectionReset,

					enlist,maxPoolSize,minPoolSize,pooling);



				if(Open())

				{

					if (isTransaction)

					{

						mTransaction = mConnection.BeginTransaction();

					}

					retVal = true;

				}

				else

				{

					retVal = false;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				if (retValDM == dmEnumReturn.NoError)

				{

					retValDM = dmEnumReturn.Unknown;

				}

				retValDM = dmEnumReturn.ConnectionFailed;

				retVal = false;

			}



			return retVal;

		}



		/// <summary>
		/// Without an active transaction it returns false with UnableToProcessRequest. If Commit
		/// throws, a rollback is tried and both errors are logged. finally clears mTransaction in
		/// all cases, while the connection stays open for later non-transactional commands.
		/// </summary>
		protected virtual bool CommitTransaction(out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				if (this.mTransaction != null)

				{

					this.mTransaction.Commit();

					retVal = true;

				}

				else

				{

					retValDM = dmEnumReturn.UnableToProcessRequest;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);



				try

				{

					this.mTransaction.Rollback();

				}

				catch(Exception eIn)

				{

					LogEvent(eIn);

				}



				retValDM = dmEnumReturn.Unknown;

				retVal = false;

			}

			finally

			{

				this.mTransaction = null;

			}

            

			return retVal;

		}



		/// <summary>
		/// Mirrors CommitTransaction: it needs an active transaction and always clears
		/// mTransaction, leaving the connection open.
		/// </summary>
		protected virtual bool RollbackTransaction(out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				if (this.mTransaction != null)

				{

					this.mTransaction.Rollback();

					retVal = true;

				}

				else

				{

					retValDM = dmEnumReturn.UnableToProcessRequest;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				retValDM = dmEnumReturn.Unknown;

				retVal = false;

			}

			finally

			{

				this.mTransaction = null;

			}



			return retVal;

		}



		/// <summary>
		/// Values are appended verbatim and each null optional value drops its key. For example,
		/// server "srv", dbinstance "db", user "u", password "p" and pooling "false" with the other
		/// options null give "Server=srv;Database=db;User ID=u;Password=p;Pooling=false".
		/// </summary>
		private string BuildConnectionString(string server, string dbinstance, string user, string password, 

			string connectionLifetime, string connectionReset,

			string enlist, string maxPoolSize, string minPoolSize, string pooling)

		{

			StringBuilder  sb = null;

            string retVal = null;



			try

			{



				sb = new StringBuilder();



				sb.Append("Server=");

				sb.Append(server);

				sb.Append(";Database=");

				sb.Append(dbinstance);

				sb.Append(";User ID=");

				sb.Append(user);

				sb.Append(";Password=");

				sb.Append(password);



				if (connectionLifetime != null)

				{

					sb.Append(";Connection Lifetime=");

					sb.Append(connectionLifetime);

				}



				if (connectionReset != null)

				{

					sb.Append(";Connection Reset=");

					sb.Append(connectionReset);

				}



				if (enlist != null)

				{

					sb.Append(";Enlist=");

					sb.Append(enlist);

				}



				if (maxPoolSize != null)

				{

					sb.Append(";Max Pool Size=");

					sb.Append(maxPoolSize);

				}



				if (minPoolSize != null)

				{

					sb.Append(";Min Pool Size=");

					sb.Append(minPoolSize);

				}



				if (pooling != null)

				{

					sb.Append(";Pooling=");

					sb.Append(pooling);

				}



				retVal = sb.ToString();

			}

			catch(SystemException e)

			{

				LogEvent(e);



				retVal = null;

			}



			return retVal;

		}



		/// <summary>
		/// Close runs before Reset; the out code comes from Reset unless Close or Reset throws.
		/// </summary>
		protected bool Disconnect(out dmEnumReturn retValDM)

		{

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				Close();

				Reset(out retValDM);

				retVal = true;

			}

			catch(Exception e)

			{

				LogEvent(e);

				retValDM = dmEnumReturn.DisconnectFailed;

				retVal = false;

			}



			return retVal;

		}



		/// <summary>
		/// After this runs, the previous request's results are gone: parameters, XML, rows, counts
		/// and the DataSet are cleared even when closing or disposing the connection throws.
		/// </summary>
		protected bool Reset(out dmEnumReturn retValDM)

		{

			//Cleanup And Reset state for next transact

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				if (this.mConnection != null)

				{

					if (this.mConnection.State != ConnectionState.Closed)

					{

						Close();

					}



					this.mConnection.Dispose();

					this.mConnection = null;

				}

				retVal = true;

			}

			catch(Exception e)

			{

				LogEvent(e);

				retValDM = dmEnumReturn.UnableToResetState;

				retVal = false;

			}

			finally

			{

				this.ParameterArray = null;

				this.mXmlOut = null;

				this.mDataRowsOut = null;

				this.mNonQueryOut = 0;

				this.mScalarOut = 0;



				if (mDataSetOut != null)

				{

					this.mDataSetOut.Dispose();

					this.mDataSetOut = null;

				}



				// Catches the case where the try block threw before it could dispose the
				// connection and set it to null.
				if (mConnection != null)

				{

					this.mConnection.Dispose();

					this.mConnection = null;

				}

			}



			return retVal;

		}



		/// <summary>
		/// Builds mConnectionString by appending "Key=value;" for each recognized child of the
		/// first DataServerConfig element, in document order. Unknown element names are ignored.
		/// Because C# treats the null start value as empty when concatenating, Server "a" followed
		/// by DataBase "b" gives "Server=a;Database=b;".
		/// </summary>
		protected bool LoadConfig(string config, out dmEnumReturn retValDM)

		{    

			//We are loading configuration



			bool retVal = false;

			bool loadConfig = true;

			LogStackTrace = false;

			this.mConnectionString = null;



			retValDM = dmEnumReturn.NoError;



			XmlDocument xmlDoc = new XmlDocument();



			try

			{



				try

				{

					if (config == null)

					{

						// With no explicit path, the base directory is tried first; if the file is
						// missing there, the system root folder is used without checking that the
						// file exists.
						this.mConfigFile = 

							Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 

							Path.GetFileName(cConfigName));



						if (!File.Exists(this.mConfigFile))

						{

							this.mConfigFile = 

                            Path.Combine(Environment.GetEnvironmentVariable("systemroot")+"\\",

								Path.GetFileName(cConfigName));

						}

					}

					else

					{

						this.mConfigFile = config;

					}



						// A load failure is caught by the inner handler as CouldNotLoadConfig.
						// Problems found later, such as a missing DataServerConfig element, go to
						// the outer handler as IncorrectConfigFormat.
						xmlDoc.Load(this.mConfigFile);



				}

				catch (Exception eIn)

				{

					//We Couldn't Load the document return second phase fail

					LogEvent(eIn);



					if (retValDM == dmEnumReturn.NoError)

					{

						retValDM = dmEnumReturn.CouldNotLoadConfig;

					}

					loadConfig = false;

					retVal = false;

				}



				if (loadConfig == true)

				{



					//Get All Required Configuration Nodes

					XmlNodeList xmlNodeList = xmlDoc.SelectSingleNode("//DataServerConfig").ChildNodes;



					//We loaded successfully, go ahead AND process it.

						foreach (XmlNode node in xmlNodeList)

						{

							switch (node.Name)

							{

								case "Server":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Server=" + node.InnerText + ";";

									}

									this.ServerName = node.InnerText; 

									break;

								// Adds a Failover Partner key and also overwrites ServerName, so
								// ServerName ends up holding whichever of Server or Mirror appears
								// last.
								case "Mirror":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Failover Partner=" + node.InnerText + ";";

									}

									this.ServerName = node.InnerText; 

									break;

								case "DataBase":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Database=" + node.InnerText + ";";

									}

									this.DataBaseName = node.InnerText; 

									break;

								case "UserName":

									if (node.InnerText != null)

									{

										this.mConnectionString += "User ID=" + node.InnerText + ";";

									}

									this.UserName = node.InnerText;

									break;

								// The element text goes through Crypto.DecryptDES. The Password
								// key is added only when the result is non-empty, and the Password
								// property keeps the returned text.
								case "Password":

									string encryptedPassword = node.InnerText;

									string decryptedPassword = string.Empty;

									if (encryptedPassword == null) 

									{encryptedPassword = string.Empty;}



									decryptedPassword = Crypto.DecryptDES("",encryptedPassword);



									if ( decryptedPassword != string.Empty)

									{

										this.mConnectionString += "Password=" + decryptedPassword + ";";

									}

									this.Password = decryptedPassword; 

									break;

								// Provider is stored only and never becomes part of the connection
								// string.
								case "Provider":

									this.Provider = node.InnerText;

									break;

								case "Connection Lifetime":

									if (node.InnerText != null)

									{

										this.mConnectionString +="Connection Lifetime=" + node.InnerText + ";";

									}

									this.ConnectionLifetime = node.InnerText;

									break;

								case "Connection Reset":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Connection Reset=" + node.InnerText + ";";

									}

									this.ConnectionReset = node.InnerText;

									break;

								case "Enlist":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Enlist=" + node.InnerText + ";";

									}

									this.Enlist = node.InnerText;

									break;

								case "Max Pool Size":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Max Pool Size=" + node.InnerText + ";";

									}

									this.MaxPoolSize = node.InnerText;

									break;

								case "Min Pool Size":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Min Pool Size=" + node.InnerText + ";";

									}

									this.MinPoolSize = node.InnerText;

									break;

								case "Pooling":

									if (node.InnerText != null)

									{

										this.mConnectionString += "Pooling=" + node.InnerText + ";";

									}

									this.Pooling = node.InnerText;

									break;

								case "LogStackTrace":

									if (node.InnerText != null)

									{

										// Convert.ToBoolean accepts only "true" or "false" in any
										// case; other text throws and the load reports
										// IncorrectConfigFormat.
										this.LogStackTrace = Convert.ToBoolean(node.InnerText);

									}

									break;

							}

						}



						retVal = true;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				retValDM = dmEnumReturn.IncorrectConfigFormat;

				retVal = false;

			}

			finally

			{

				xmlDoc = null;

			}

            

			return retVal;

		}



		/// <summary>
		/// Sequence: GetParams asks the server for the procedure's parameters, SetParamValue
		/// assigns the caller's values, then an Exec method builds the command, runs it and copies
		/// every parameter value into spOutParams. A null procParams throws and is reported as
		/// UnableToProcessRequest. Keys with no matching parameter are ignored.
		/// </summary>
		protected bool ProcessRequest(string procName, SortedList procParams, 

			DataReturn retType, string tableName, ref SortedList spOutParams, out dmEnumReturn retValDM)

		{

			//This creates a connection to the server, builds the query, and returns the results.

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				//Don't descend into process unless we don't have criticals.

				retVal = true;

				//This is neccessary in case there are no return values.

				if (spOutParams == null)

				{

					// The case-insensitive comparer lets callers look up "RETURN_VALUE" or an
					// output name in any casing.
					spOutParams = new SortedList(new CaseInsensitiveComparer());

				}



				//First Look Up All Parameters For the Procedure The request is for.

				this.GetParams(procName);



				//Build Our Parameter Collection

				string pname; string pvalue;

				for(int cnt=0; cnt < procParams.Count; cnt++)

				{

					pname = procParams.GetKey(cnt).ToString();

					// Every value is passed as a string, including null, which Convert.ToString
					// turns into an empty string.
					pvalue = System.Convert.ToString(procParams.GetByIndex(cnt));

					this.SetParamValue(pname, pvalue);

				}



				//Now Execute the Process & build out the return parameteres

				switch (retType)

				{

					case DataReturn.AsDataRows:

						this.mDataRowsOut = ExecSPDataRows(procName, tableName, ref spOutParams);



						if (this.mDataRowsOut == null)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}



						break;



					case DataReturn.AsDataSet:

						this.mDataSetOut = ExecSPRetDS(procName, tableName, ref spOutParams);

						if (this.mDataSetOut == null)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						break;



					case DataReturn.AsNonQuery:

						this.mNonQueryOut = ExecSPRetNQ(procName, ref spOutParams);

						// int.MinValue is the sentinel that ExecSPRetNQ returns on failure; zero
						// affected rows still counts as success.
						if (this.mNonQueryOut == int.MinValue)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						break;



					case DataReturn.AsXml:

						this.mDataSetOut = ExecSPRetDS(procName, tableName, ref spOutParams);

						if (this.mDataSetOut !=null)

						{

							// The XML view is built on the DataSet, which is then disposed and set
							// to null, so only XmlOut holds the result.
							this.mXmlOut = new XmlDataDocument(this.mDataSetOut);



							//Dispose of dataset, we keep the XML.

							this.mDataSetOut.Dispose();

						}

						else

						{

							this.mXmlOut = null;

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						this.mDataSetOut = null;

						break;

				}



				//Now Check for the return value of the Process AND throw an error if something didn't

				//happen correctly.

				if (spOutParams.ContainsKey("RETURN_VALUE"))

				{

					// DeriveParameters names the return parameter "@RETURN_VALUE", and the Exec
					// methods strip the first character, which gives this key. If the list passed
					// in already held a key, SortedList.Add throws inside the Exec method and the
					// list is set to null; ContainsKey then throws and the request reports
					// UnableToProcessRequest.
					string retVar = spOutParams["RETURN_VALUE"].ToString();



					if (retVar != "0")

					{

						// Convert.ToInt16 throws for values outside the short range, which ends as
						// UnableToProcessRequest. Only negative codes fail: "-1" gives
						// ProcessRequestReturnedLogicError, while "5" still succeeds.
						int retCode = Convert.ToInt16(retVar);

						if (retCode < 0)

						{

							retValDM = dmEnumReturn.ProcessRequestReturnedLogicError;

							retVal = false;

						}

					}

				}



			}

			catch(Exception e)

			{

				LogEvent(e);



				retValDM = dmEnumReturn.UnableToProcessRequest;

				retVal = false;

			}



			return retVal;

		}



		/// <summary>
		/// Runs the text as given, with no parameters and no output values, inside the current
		/// transaction if there is one.
		/// </summary>
		protected bool ProcessSQLRequest (string sqlString, DataReturn retType, string tableName, out dmEnumReturn retValDM)

		{

			//This creates a connection to the server, builds the command object, and submits the

			//query to the server.

			bool retVal = false;

			retValDM = dmEnumReturn.NoError;



			try

			{

				//Don't descend into process unless we don't have criticals.

				retVal = true;



				switch (retType)

				{

					case DataReturn.AsDataRows:

						this.mDataRowsOut = ExecSQLDataRows(sqlString, tableName);

						if (this.mDataRowsOut == null)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						break;



					case DataReturn.AsDataSet:

						this.mDataSetOut = ExecSQLRetDS(sqlString, tableName);

						if (this.mDataSetOut == null)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						break;



					case DataReturn.AsNonQuery:

						this.mNonQueryOut = ExecSQLRetNQ(sqlString);

						if (this.mNonQueryOut == int.MinValue)

						{

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}

						break;



					case DataReturn.AsXml:

						this.mDataSetOut = ExecSQLRetDS(sqlString, tableName);



						if (this.mDataSetOut !=null)

						{

							this.mXmlOut = new XmlDataDocument(this.mDataSetOut);



							//Dispose of the dataset, we keep the XML only.

							this.mDataSetOut.Dispose();

						}

						else

						{

							this.mXmlOut = null;

							retValDM =  dmEnumReturn.UnableToProcessRequest;

							retVal = false;

						}



						this.mDataSetOut = null;



						break;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);



				retValDM = dmEnumReturn.UnableToProcessRequest;

				retVal = false;

			}



			return retVal;



		}



		/// <summary>
		/// If SourceExists or CreateEventSource throws, for example for lack of rights or a null
		/// Source, the entry is written under the "Core Service" source instead. The stack trace is
		/// captured here, so it shows the logging call site. A failed write returns false and is
		/// not rethrown.
		/// </summary>
		protected bool LogEvent(string message)

		{

			//Default location for logging events will be in the norbevik.technologies event log.

			bool retVal = false;

			EventLog EventLog = null;

			string applicationName = this.Source;



			try

			{

				if (!System.Diagnostics.EventLog.SourceExists(this.Source))

				{

                    System.Diagnostics.EventLog.CreateEventSource(applicationName, "Norbevik Technologies");

				}

			}

			catch (Exception)

			{

				applicationName = "Core Service";

			}



			if (LogStackTrace)

			{

				try

				{

					StackTrace stackTrace = new StackTrace(true);

					message = message + " StackTrace: " + stackTrace.ToString();

				}

				catch{}



			}



			try

			{

				EventLog = new EventLog();

				EventLog.Source = applicationName;

				EventLog.Log = "Norbevik Technologies";



				EventLog.WriteEntry(message, EventLogEntryType.Error);

				retVal = true;



			}

			catch

			{

				retVal = false;

			}

			finally

			{

				if (EventLog != null)

				{

					EventLog.Dispose();

					EventLog = null;

				}



			}



			return retVal;

		}



		/// <summary>
		/// Prefers the exception's own Source as the event source and falls back to this.Source.
		/// The entry reads "Error Reported In: X Message: Y", followed by the exception's stack
		/// trace when LogStackTrace is on.
		/// </summary>
		protected bool LogEvent(Exception eIn)

		{

			//Default location for logging events will be in the norbevik.technologies event log.

			bool retVal = false;

			EventLog EventLog = null;

			StringBuilder sb = null;

			string applicationName = eIn.Source;

			if (applicationName == null)

			{

				applicationName = this.Source;

			}



			try

			{

				if (!System.Diagnostics.EventLog.SourceExists(applicationName))

				{

					System.Diagnostics.EventLog.CreateEventSource(applicationName, "Norbevik Technologies");

				}

			}

			catch (Exception)

			{

				applicationName = "Core Service";

			}



			try

			{

				EventLog = new EventLog();

				EventLog.Source = applicationName;

				EventLog.Log = "Norbevik Technologies";



				sb = new StringBuilder();



				sb.Append("Error Reported In: ");

				sb.Append(applicationName);

				sb.Append(" Message: ");

				sb.Append(eIn.Message);



				if (LogStackTrace)

				{

					try

					{

						sb.Append(" StackTrace: ");

						sb.Append(eIn.StackTrace);

					}

					catch{}

				}



				EventLog.WriteEntry(sb.ToString(), EventLogEntryType.Error);

				retVal = true;

			}

			catch

			{ 

				retVal = false; 

			}

			finally

			{

				sb = null;

				if (EventLog != null)

				{

					EventLog.Dispose();

					EventLog = null;

				}



			}



			return retVal;

		}



		/// <summary>
		/// A new SqlConnection is created only when none exists, so changing mConnectionString
		/// takes effect only after Disconnect. Failures are logged and returned as false.
		/// </summary>
		private bool Open()

		{

			//This method will open the database connection to the server.

			bool retVal = false;



			try

			{

				if(this.mConnection == null)

				{

					this.mConnection = new SqlConnection(this.mConnectionString);

				}



				if(this.mConnection != null && 

					this.mConnection.State != ConnectionState.Open)

				{

					this.mConnection.Open();

				}



				retVal = true;

			}

			catch(Exception e)

			{

				LogEvent(e);



				retVal = false;

			}



			return retVal;

		}



		private bool Close()

		{

			//Called To Close Connection To Server

			bool retVal = false;



			try

			{

				// Only an Open connection is closed; connections in other states are left for
				// Reset to dispose.
				if(this.mConnection != null && this.mConnection.State == ConnectionState.Open)

				{

					this.mConnection.Close();

				}



				retVal = true;

			}

			catch(SystemException e)

			{

				LogEvent(e);

				retVal = false;

			}



			return retVal;



		}



		/// <summary>
		/// SqlCommandBuilder.DeriveParameters makes a server round trip to read the procedure's
		/// parameter list, including the return value. Each parameter is appended to
		/// ParameterArray, defaulting to "0" for Int and DBNull otherwise. Entries are only
		/// appended, so the list must be cleared by CreateCommand or Reset between calls.
		/// </summary>
		private bool GetParams(string spName)

		{

			//Called To Get The Paramaters Of A Stored Procedure

			bool retVal = false;

			SqlCommand params_cmd = null;



			try

			{

				if (Open())

				{

					params_cmd = new SqlCommand(spName, mConnection);

					params_cmd.CommandType = System.Data.CommandType.StoredProcedure;



					//Check if we are in a transaction, and set the command transaction reference

					//accordingly

					if (this.mTransaction != null)

					{

						params_cmd.Transaction = mTransaction;

					}



					SqlCommandBuilder.DeriveParameters(params_cmd);



					//Load Collection Of Parameters

					object defaultValue = string.Empty;

					foreach (SqlParameter pm in params_cmd.Parameters)

					{

						//Add the parameters into the collection

						if (string.Compare(pm.SqlDbType.ToString(), "Int", true) == 0)

						{

							defaultValue = "0";

						}

						else

						{

							defaultValue = System.DBNull.Value;

						}



						AddParameter(pm.ParameterName,pm.SqlDbType,pm.Size,pm.Direction,defaultValue);

					}

					retVal = true;

				}

				else

				{

					retVal = false;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);



				retVal = false;

			}

			finally

			{

				if (params_cmd != null)

				{

					params_cmd.Dispose();

					params_cmd = null;

				}

			}



			return retVal;



		}



		private bool SetParamValue(string paramName, string paramValue)

		{

			//This Function Sets the value of Some Parameter

			bool retVal = false;



			try

			{

				foreach (Parameter p  in ParameterArray)

				{

					// Callers pass names without "@"; matching ignores case and assigns every
					// entry with that name.
					if (string.Compare(p.ParameterName,"@"+paramName, true) == 0)

					{

						p.Value = paramValue;

					}

				}



				retVal = true;

			}

			catch(Exception e)

			{

				LogEvent(e);



				retVal = false;

			}



			return retVal;

		}



		/// <summary>
		/// Creates ParameterArray on first use so GetParams can start from a cleared state.
		/// </summary>
		private bool AddParameter(string pname, SqlDbType pdatatype, int psize, 

			ParameterDirection pdirection, object pvalue)

		{

			//This method adds a parameter to the array list.

			bool retVal = false;

			Parameter p = null;



			try

			{

				if(this.ParameterArray == null)

				{

					this.ParameterArray = new ArrayList();

				}



				p = new Parameter(pname, pdatatype, psize, pdirection, pvalue);

				ParameterArray.Add(p);

				p.Dispose();



				retVal = true;

			}

			catch(Exception e)

			{

				LogEvent(e);



				retVal = false;

			}

			finally

			{

				if (p != null)

				{

					p.Dispose();

					p = null;

				}

			}



			return retVal;

		}



		private SqlParameter ConvertToSqlParam(Parameter p)

		{

			//Converts an inbuilt parameter to an SQL type parameter

			SqlParameter returnSql = null;

			try

			{

				// Copies name, type, size, direction and value; a null value also marks the
				// SqlParameter as nullable.
				returnSql = new SqlParameter(p.ParameterName, p.DataType, p.Size);

				returnSql.Direction = p.Direction;

				returnSql.Value = p.Value;

				if(p.Value == null)

				{

					returnSql.IsNullable = true;

				}

			}

			catch(Exception e)

			{

				returnSql = null;

				LogEvent(e);

			}



			return returnSql;

		}



		/// <summary>
		/// Builds a stored procedure command on the shared connection from ParameterArray. Whether
		/// it succeeds or not, finally clears and drops ParameterArray, so every call needs a fresh
		/// GetParams. Returns null when Open fails, and the Exec methods then throw and report
		/// failure.
		/// </summary>
		private SqlCommand CreateCommand(string sp_name)

		{

			//This Function copies an existing set of parameters to a command

			SqlCommand returnCmd = null;

			Parameter p  = null;

			SqlParameter sp = null;



			try

			{

				if (Open())

				{

					returnCmd = new SqlCommand(sp_name, this.mConnection);

					returnCmd.CommandType = System.Data.CommandType.StoredProcedure;



					if (this.mTransaction != null)

					{

						returnCmd.Transaction = this.mTransaction;

					}



					if (this.ParameterArray != null)

					{

						foreach (Parameter iParm in this.ParameterArray)

						{

							//Do conversion from internal type to SQLParameter.

							p = iParm;

							sp = this.ConvertToSqlParam(p);

							//Add converted parameter to collection for processing

							returnCmd.Parameters.Add(sp);

						}

					}

				}

				else

				{

					returnCmd = null;

				}

			}

			catch(Exception e)

			{

				returnCmd = null;

				LogEvent(e);

			}

			finally

			{

				sp = null;



				if (this.ParameterArray != null)

				{

					this.ParameterArray.Clear();

					this.ParameterArray = null;

				}



				if (p != null)

				{

					p.Dispose();

					p = null;

				}

			}



			return returnCmd;

		}



		/// <summary>
		/// Returns null when Open fails; callers then fail on the null command and report their
		/// failure value.
		/// </summary>
		private SqlCommand CreateSQLCommand(string sqlString)

		{

			//Called to Execute SQL Query

			SqlCommand returnCmd = null;



			try

			{

				if (Open())

				{

					returnCmd = new SqlCommand(sqlString,this.mConnection);

					returnCmd.CommandType = System.Data.CommandType.Text;



					if (this.mTransaction != null)

					{

						returnCmd.Transaction = this.mTransaction;

					}

				}

				else

				{

					returnCmd = null;

				}

			}

			catch(Exception e)

			{

				returnCmd = null;

				LogEvent(e);

			}



			return returnCmd;

		}



		/// <summary>
		/// Fills a temporary DataSet, copies every parameter value into outParams, and returns the
		/// Rows of the first table. A failure while copying parameters sets outParams to null but
		/// still returns the rows.
		/// </summary>
		private DataRowCollection ExecSPDataRows(string sp_name, string name_table, ref SortedList outParams)

		{

			//This function Returns Data Before Reset Against Configured Database.

			SqlCommand reCmd = null;

			SqlDataAdapter reAd = null;

			DataSet reDS = null;

			DataRowCollection returnDataRows = null;



			try

			{

				//Build the return parameters

				if(outParams == null)

				{

					outParams = new SortedList(new CaseInsensitiveComparer());

				}



				reCmd = CreateCommand(sp_name);



				reAd = new SqlDataAdapter();

				reDS = new DataSet();



				reAd.SelectCommand = reCmd;



				// "Table" is used when the caller gives no table name.
				if (name_table == null)

				{

					name_table = "Table";

				}



				reAd.Fill(reDS, name_table);



				//Get the return set out params.

				try

				{

					foreach (SqlParameter outPm  in reCmd.Parameters)

					{

						// Every parameter is copied, inputs included; Remove(0,1) strips the
						// leading "@", turning "@RETURN_VALUE" into "RETURN_VALUE".
						outParams.Add(outPm.ParameterName.Remove(0,1), outPm.Value);

					}



				}

				catch (Exception e)

				{

					LogEvent(e);

					outParams = null;

				}



				returnDataRows = reDS.Tables[0].Rows;

			}

			catch(Exception e)

			{

				LogEvent(e);



				returnDataRows = null;

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}



				if (reAd != null)

				{

					reAd.Dispose();

					reAd = null;

				}



				if (reDS != null)

				{

					reDS.Dispose();

					reDS = null;

				}

			}



			return returnDataRows;

		}



		/// <summary>
		/// The caller owns the returned DataSet. On any failure outside the parameter copy, the
		/// DataSet is disposed and null is returned.
		/// </summary>
		private DataSet ExecSPRetDS (string sp_name, string name_table, ref SortedList outParams)

		{

			//This function Returns Data Before Continuing.

			SqlCommand reCmd = null;

			SqlDataAdapter reAd = null;

			DataSet dsReturned = null;



			try

			{

				//Build the return parameters

				if(outParams == null)

				{

					outParams = new SortedList(new CaseInsensitiveComparer());

				}



				reCmd = CreateCommand(sp_name);



				reAd = new SqlDataAdapter();

				dsReturned = new DataSet();



				reAd.SelectCommand = reCmd;



				if (name_table == null)

				{

					name_table = "Table";

				}



				reAd.Fill(dsReturned, name_table);



				//Get the return out params.

				try

				{

					foreach (SqlParameter outPm  in reCmd.Parameters)

					{

						outParams.Add(outPm.ParameterName.Remove(0,1), outPm.Value);

					}

				}

				catch (Exception e)

				{

					LogEvent(e);

					outParams = null;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);



				if (dsReturned != null)

				{

					dsReturned.Dispose();

					dsReturned = null;

				}

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}



				if (reAd != null)

				{

					reAd.Dispose();

					reAd = null;

				}

			}



			return dsReturned;

		}



		/// <summary>
		/// Returns the rows-affected count from ExecuteNonQuery, or int.MinValue on failure. Unlike
		/// the other Exec methods, parameter values are stored as strings.
		/// </summary>
		private int ExecSPRetNQ(string sp_name, ref SortedList outParams)

		{

			//This function Returns the number of effected rows on the server

			SqlCommand reCmd = null;

			int retVal = int.MinValue;



			try

			{

				//Build the return parameters

				if(outParams == null)

				{

					outParams = new SortedList(new CaseInsensitiveComparer());

				}



				reCmd = CreateCommand(sp_name);



				retVal = reCmd.ExecuteNonQuery();



				//Get the return out params.

				try

				{

					foreach (SqlParameter outPm  in reCmd.Parameters)

					{

						outParams.Add(outPm.ParameterName.Remove(0,1), outPm.Value.ToString());

					}

				}

				catch (SystemException e)

				{

					LogEvent(e);

					outParams = null;

				}

			}

			catch(Exception e)

			{

				LogEvent(e);

				retVal = int.MinValue;

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}

			}

			return retVal;

		}



		/// <summary>
		/// Text-query counterpart of ExecSPDataRows, with no parameter copying.
		/// </summary>
		private DataRowCollection ExecSQLDataRows(string sqlString, string name_table)

		{

			//Called To Get Results Directly From an SQL query.

			SqlCommand reCmd = null;

			SqlDataAdapter reAd = null;

			DataSet reDS = null;

			DataRowCollection returnDataRows = null;



			try

			{

				reCmd = CreateSQLCommand(sqlString);



				reAd = new SqlDataAdapter();

				reDS = new DataSet();



				reAd.SelectCommand = reCmd;



				if (name_table == null)

				{

					name_table = "Table";

				}



				reAd.Fill(reDS, name_table);

				returnDataRows = reDS.Tables[0].Rows;



			}

			catch(Exception e)

			{

				LogEvent(e);

				returnDataRows = null;

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}



				if (reAd != null)

				{

					reAd.Dispose();

					reAd = null;

				}



				if (reDS != null)

				{

					reDS.Dispose();

					reDS = null;

				}

			}

			return returnDataRows;



		}



		/// <summary>
		/// Text-query counterpart of ExecSPRetDS; the caller owns the returned DataSet and gets
		/// null on failure.
		/// </summary>
		private DataSet ExecSQLRetDS(string sqlString, string name_table)

		{

			//Called To Get Results Directly From an SQL query.

			SqlCommand reCmd = null;

			SqlDataAdapter reAd = null;

			DataSet dsReturned = null;



			try

			{

				reCmd = CreateSQLCommand(sqlString);



				reAd = new SqlDataAdapter();

				dsReturned = new DataSet();



				reAd.SelectCommand = reCmd;



				if (name_table == null)

				{

					name_table = "Table";

				}



				reAd.Fill(dsReturned, name_table);



			}

			catch(Exception e)

			{

				LogEvent(e);



				if (dsReturned != null)

				{

					dsReturned.Dispose();

					dsReturned = null;

				}

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}



				if (reAd != null)

				{

					reAd.Dispose();

					reAd = null;

				}

			}



			return dsReturned;

		}



		/// <summary>
		/// Text-query counterpart of ExecSPRetNQ, using the same int.MinValue failure sentinel.
		/// </summary>
		private int ExecSQLRetNQ(string sqlString)

		{

			//This function returns the number of effected records on the server from a straight SQL execution.

			SqlCommand reCmd = null;

			int retVal = int.MinValue;



			try

			{

				reCmd = CreateSQLCommand(sqlString);

				retVal = reCmd.ExecuteNonQuery();

			}

			catch(Exception e)

			{

				LogEvent(e);

				retVal = int.MinValue;

			}

			finally

			{

				if (reCmd != null)

				{

					reCmd.Dispose();

					reCmd = null;

				}

			}



			return retVal;

		}



	}

}
