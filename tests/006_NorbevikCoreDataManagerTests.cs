/*
 * Runs the data layer through Probe, a DataMain subclass, together with Log, LogData and Crypto.
 * Probe exposes the protected connect, transaction and request methods and the result properties.
 * It turns a mode name into a DataReturn and always names the result table "T". The tests cover
 * stored procedures in each result mode with their output values, failure codes, config-file
 * loading, raw SQL inside committed and rolled-back transactions, debug and activity logs and
 * their read-back, host exceptions, event log entries, and crypto round trips and fixed hashes.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Norbevik.Core.DataManager;
using Xunit;

namespace Norbevik.Tests
{
	// A front end's own business class over DataMain, as every part's classes are.
	class Probe : DataMain
	{
		public SortedList Out;
		/// <summary>
		/// ret holds the code of the last call. Ret gives its enum name, so asserts can compare it
		/// as text.
		/// </summary>
		dmEnumReturn ret;
		public string Ret { get { return ret.ToString(); } }

		public bool Open(bool transaction) { return Connect(transaction, out ret); }
		public bool Open(string configFile) { return Connect(configFile, out ret); }
		public bool Commit() { return CommitTransaction(out ret); }
		public bool Rollback() { return RollbackTransaction(out ret); }
		public bool Close() { return Disconnect(out ret); }

		public bool Run(string proc, SortedList args, string mode)
		{
			Out = null;
			// Out is reset before each call, so no earlier output is left behind. The mode must be
			// a DataReturn member name such as "AsNonQuery", or Enum.Parse throws.
			return ProcessRequest(proc, args, (DataReturn)Enum.Parse(typeof(DataReturn), mode), "T", ref Out, out ret);
		}

		public bool Sql(string sql, string mode) { return ProcessSQLRequest(sql, (DataReturn)Enum.Parse(typeof(DataReturn), mode), "T", out ret); }
		/// <summary>
		/// Each property returns the result of one mode. The test expects Set to be null after an
		/// XML request, and Xml to be null after Disconnect.
		/// </summary>
		public DataSet Set { get { return DataSetOut; } }
		public DataRowCollection Rows { get { return DataRowsOut; } }
		public System.Xml.XmlDataDocument Xml { get { return XmlOut; } }
		public int Affected { get { return NonQueryOut; } }
	}

	public class Part006DataManagerTests
	{
		static Log NewLog()
		{
			Log.enumReturn ret;
			var log = new Log(out ret);
			Assert.Equal(Log.enumReturn.NoError, ret);
			log.SessionID = 42;
			log.ServiceType = "Core";
			log.Source = "Part006Tests";
			return log;
		}

		static string Unique() { return "t" + Guid.NewGuid().ToString("N"); }

		static SortedList Args(params object[] pairs)
		{
			// The comparer makes argument names case-insensitive, and a repeated name throws in
			// SortedList.Add.
			var list = new SortedList(new CaseInsensitiveComparer());
			for (int i = 0; i < pairs.Length; i += 2) list.Add(pairs[i], pairs[i + 1]);
			return list;
		}

		[Fact]
		public void ProcedureResultsComeBackInEachModeWithOutValues()
		{
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				// LogStat writes an activity record with confirmation "C-1". Its LogIdentifier
				// then serves as the logID that the detail procedure needs.
				Assert.True(log.LogStat(7, Log.LogStatEnum.Activity, "Core", "probe", "C-1", out ret));
				int logID = log.LogIdentifier;
				using (var p = new Probe())
				{
					Assert.True(p.Open(false));
					Assert.True(p.Run("LogMainDetailAddItem", Args("logID", logID, "dataName", "n", "dataValue", "v"), "AsNonQuery"));
					Assert.Equal(1, p.Affected);
					// Output values come back in Out. RETURN_VALUE arrives as the text "0", and
					// input parameters are echoed under their own names.
					Assert.Equal("0", p.Out["RETURN_VALUE"]);
					Assert.Equal("n", p.Out["dataName"]);
					Assert.True(p.Run("GetLogDataByConfNum", Args("confirmationNo", "C-1"), "AsDataRows"));
					Assert.Contains(p.Rows.Cast<DataRow>(), r => (int)r["LogID"] == logID && (string)r["DataValue"] == "v");
					Assert.True(p.Run("ServiceTypeGetItem", Args(), "AsXml"));
					Assert.Contains("<Description>Core</Description>", p.Xml.OuterXml);
					Assert.Null(p.Set);
					Assert.True(p.Close());
					Assert.Null(p.Xml);
				}
			}
		}

		[Fact]
		public void RequestsFailOnNegativeReturnUnknownProcedureAndMissingConfig()
		{
			using (var p = new Probe())
			{
				Assert.True(p.Open(false));
				// A negative logID makes the procedure return a negative code, which gives
				// ProcessRequestReturnedLogicError. An unknown procedure gives
				// UnableToProcessRequest, and an empty logID with a missing dataValue also fails.
				Assert.False(p.Run("LogDebugDetailAddItem", Args("logID", -5, "dataName", "a", "dataValue", "b"), "AsNonQuery"));
				Assert.Equal("ProcessRequestReturnedLogicError", p.Ret);
				Assert.False(p.Run("NoSuchProcedure", Args(), "AsDataSet"));
				Assert.Equal("UnableToProcessRequest", p.Ret);
				Assert.False(p.Run("LogDebugDetailAddItem", Args("logID", "", "dataName", "a"), "AsNonQuery"));
			}
			using (var p = new Probe())
			{
				// The file does not exist, so Connect fails with CouldNotLoadConfig.
				Assert.False(p.Open(Path.Combine(Path.GetTempPath(), Unique() + ".xml")));
				Assert.Equal("CouldNotLoadConfig", p.Ret);
			}
		}

		[Fact]
		public void ProcedureInXmlModeFailsWhenNoDataComesBack()
		{
			using (var p = new Probe())
			{
				Assert.True(p.Open(false));
				Assert.False(p.Run("NoSuchProcedure", Args(), "AsXml"));
				Assert.Equal("UnableToProcessRequest", p.Ret);
				Assert.Null(p.Xml);
			}
		}

		[Fact]
		public void SqlInXmlModeFailsWhenNoDataComesBack()
		{
			using (var p = new Probe())
			{
				Assert.True(p.Open(false));
				Assert.False(p.Sql("SELECT * FROM NoSuchTable", "AsXml"));
				Assert.Equal("UnableToProcessRequest", p.Ret);
				Assert.Null(p.Xml);
			}
		}

		[Fact]
		public void SecondConfigFileKeepsNoKeyOfTheFirst()
		{
			string first = Path.Combine(Path.GetTempPath(), Unique() + ".xml");
			string second = Path.Combine(Path.GetTempPath(), Unique() + ".xml");
			// The first file names a database and the second does not. After reconnecting with the
			// second, DATABASE() returns NULL, which shows no key of the first file is carried
			// over.
			File.WriteAllText(first, "<DataServerConfig><Server>127.0.0.1</Server><DataBase>norbevik_ihh</DataBase><UserName>norbevik</UserName></DataServerConfig>");
			File.WriteAllText(second, "<DataServerConfig><Server>127.0.0.1</Server><UserName>norbevik</UserName></DataServerConfig>");
			using (var p = new Probe())
			{
				Assert.True(p.Open(first));
				Assert.True(p.Sql("SELECT DATABASE()", "AsDataSet"));
				Assert.Equal("norbevik_ihh", p.Set.Tables[0].Rows[0][0]);
				Assert.True(p.Open(second));
				Assert.True(p.Sql("SELECT DATABASE()", "AsDataSet"));
				Assert.Equal(DBNull.Value, p.Set.Tables[0].Rows[0][0]);
			}
			File.Delete(first);
			File.Delete(second);
		}

		[Fact]
		public void RawSqlAndTransactionsCommitOrRollBack()
		{
			string name = Unique();
			using (var p = new Probe())
			{
				Assert.True(p.Open(true));
				// Both rows use LogID -1. The first is rolled back, then Open(true) starts a new
				// transaction whose row is committed, so only "kept" remains.
				Assert.True(p.Sql("INSERT INTO LogMainDetail (LogID, DataName, DataValue) VALUES (-1, '" + name + "', 'rolled')", "AsNonQuery"));
				Assert.True(p.Rollback());
				Assert.True(p.Open(true));
				Assert.True(p.Sql("INSERT INTO LogMainDetail (LogID, DataName, DataValue) VALUES (-1, '" + name + "', 'kept')", "AsNonQuery"));
				Assert.True(p.Commit());
				Assert.True(p.Sql("SELECT DataValue FROM LogMainDetail WHERE DataName = '" + name + "'", "AsDataSet"));
				Assert.Equal(new[] { "kept" }, p.Set.Tables["T"].Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());
			}
		}

		[Fact]
		public void DebugRecordsKeepTheirDetailsAndTheExceptionText()
		{
			string name = Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				// AddValue queues a detail for the next record written. The expected order follows
				// LogDebugDetailID, and Distinct makes a value read more than once count once.
				// LogDebugAppend to record -9 fails, and an empty service type makes LogDebug
				// fail.
				log.AddValue(name, "one", out ret);
				try { throw new InvalidOperationException("boom " + name); }
				catch (InvalidOperationException e) { Assert.True(log.LogDebug(e, out ret)); }
				log.AddValue(name, "two", out ret);
				Assert.True(log.LogDebug(Log.LogDebugEnum.Information, out ret));
				Assert.True(log.LogDebug(Log.LogDebugEnum.Information, out ret));
				Assert.True(log.LogDebugAppend(log.LogIdentifier, Log.LogDebugEnum.Information, name, "three", out ret));
				Assert.False(log.LogDebugAppend(-9, Log.LogDebugEnum.Information, name, "x", out ret));
				log.ServiceType = "";
				Assert.False(log.LogDebug(Log.LogDebugEnum.Debug, out ret));
			}
			using (var p = new Probe())
			{
				Assert.True(p.Open(false));
				// The self-join picks every nonblank detail of any record that has a detail named
				// by this test's unique name.
				Assert.True(p.Sql("SELECT d.DataValue FROM LogDebugDetail d JOIN LogDebugDetail m ON m.LogID = d.LogID AND m.DataName = '" + name + "' WHERE d.DataValue <> '' ORDER BY d.LogDebugDetailID", "AsDataSet"));
				var values = p.Set.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).Distinct().ToArray();
				Assert.Equal(new[] { "one", "boom " + name, "two", "three" }, values);
			}
		}

		[Fact]
		public void DetailAppendedAfterAnExceptionJoinsTheExceptionRecord()
		{
			string name = Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				Assert.True(log.LogDebug(Log.LogDebugEnum.Information, out ret));
				try { throw new InvalidOperationException("boom " + name); }
				catch (InvalidOperationException e) { Assert.True(log.LogDebug(e, out ret)); }
				// After LogDebug(e), LogIdentifier names the exception record. The appended detail
				// therefore joins the record whose Message is the exception text.
				Assert.True(log.LogDebugAppend(log.LogIdentifier, Log.LogDebugEnum.Information, name, "after", out ret));
			}
			Assert.Equal("boom " + name, Db.Sql("SELECT m.DataValue FROM LogDebugDetail d JOIN LogDebugDetail m ON m.LogID = d.LogID AND m.DataName = 'Message' WHERE d.DataName = @p0", name));
		}

		[Fact]
		public void ExceptionLogReportsWhenNothingWasWritten()
		{
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				InvalidOperationException e;
				try { throw new InvalidOperationException("boom"); }
				catch (InvalidOperationException ex) { e = ex; }
				log.ServiceType = "No" + Unique();
				// A service type that does not exist gives InvalidServiceType.
				Assert.False(log.LogDebug(e, out ret));
				Assert.Equal(Log.enumReturn.InvalidServiceType, ret);
				log.ServiceType = "";
				Assert.False(log.LogDebug(e, out ret));
			}
		}

		[Fact]
		public void ExceptionThatWasNeverThrownIsLogged()
		{
			string message = "unthrown " + Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				var e = new InvalidOperationException(message);
				// The exception is created but never thrown. Both LogEvent and LogDebug must still
				// write it, and the record keeps the log's Source.
				Assert.True(log.LogEvent(e, out ret));
				Assert.True(log.LogDebug(e, out ret));
			}
			Assert.Equal("Part006Tests", Db.Sql("SELECT l.Source FROM LogDebug l JOIN LogDebugDetail d ON d.LogID = l.LogID WHERE d.DataValue = @p0", message));
		}

		[Fact]
		public void DebugLogIsReadByTheMachineThatWroteIt()
		{
			string name = Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				log.AddValue(name, "here", out ret);
				Assert.True(log.LogDebug(Log.LogDebugEnum.Information, out ret));
			}
			LogData.enumReturn dret;
			using (var data = new LogData(out dret))
			{
				// LogDebugGetItem filters by machine name. The writing machine finds its one
				// record, and any other name finds none.
				Func<string, int> found = machine => data.LogDebugGetItem(machine, "Core", 0, out dret).Tables[0].Select("DataName = '" + name + "'").Length;
				Assert.Equal(1, found(Environment.MachineName));
				Assert.Equal(0, found("other" + name));
			}
		}

		[Fact]
		public void ActivityLogIsReadBackByConfirmationNumber()
		{
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				string conf;
				// Confirmation numbers are six digits, a dash and a two-digit sequence, and the
				// next transaction raises the sequence to "-02". ConfSetCurrent("4512-05") reads
				// back as "004512-05", with the number part padded to six digits.
				Assert.True(log.ConfGetNext(out conf, out ret));
				Assert.Matches(@"^\d{6}-01$", conf);
				Assert.True(log.ConfGetNextTransaction(out conf, out ret));
				Assert.EndsWith("-02", conf);
				log.AddValue("Amount", "12.50", out ret);
				string statConf = conf;
				Assert.True(log.LogStat(7, Log.LogStatEnum.Activity, "Core", "Payment", conf, out ret));
				Assert.True(log.LogStatAppend(log.LogIdentifier, "Status", "Done", out ret));
				// Session 0 is refused with InvalidSessionID.
				Assert.False(log.LogStat(0, Log.LogStatEnum.Activity, "Core", "Payment", conf, out ret));
				Assert.Equal(Log.enumReturn.InvalidSessionID, ret);
				Assert.True(log.ConfSetCurrent("4512-05", out ret));
				Assert.True(log.ConfGetCurrent(out conf, out ret));
				Assert.Equal("004512-05", conf);

				LogData.enumReturn dret;
				using (var data = new LogData(out dret))
				{
					Assert.Contains(data.ServiceTypes.Tables[0].Rows.Cast<DataRow>(), r => (string)r["Description"] == "Core");
					string value;
					Assert.True(data.GetLogDataByConfNum(statConf, "Status", out value, out dret));
					Assert.Equal("Done", value);
					DataSet all;
					Assert.True(data.GetLogDataByConfNum(statConf, out all, out dret));
					// The record has two details, Amount and Status.
					Assert.Equal(2, all.Tables[0].Rows.Count);
				}
			}
		}

		[Fact]
		public void FailedActivityLogDropsItsPendingDetails()
		{
			string name = Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				log.AddValue(name, "pending", out ret);
				// The failed LogStat drops the queued value, so the later successful one writes no
				// detail under this name and the count is 0.
				Assert.False(log.LogStat(0, Log.LogStatEnum.Activity, "Core", "Payment", name, out ret));
				Assert.Equal(Log.enumReturn.InvalidSessionID, ret);
				Assert.True(log.LogStat(7, Log.LogStatEnum.Activity, "Core", "Payment", name, out ret));
			}
			Assert.Equal(0L, Convert.ToInt64(Db.Sql("SELECT COUNT(*) FROM LogMainDetail WHERE DataName = @p0", name)));
		}

		[Fact]
		public void HostExceptionsAreListedAndMarkedViewed()
		{
			string permit = Unique();
			using (var log = NewLog())
			{
				Log.enumReturn ret;
				Assert.True(log.LogDataHostException("Schedule", "101", permit, "1234", "1/2/2026", "timeout", "in", "out", false, 99L, out ret));
				// With session 0, LogDataHostException returns false.
				log.SessionID = 0;
				Assert.False(log.LogDataHostException("Schedule", "101", permit, "1234", "1/2/2026", "timeout", "in", "out", false, 99L, out ret));
			}
			LogData.enumReturn dret;
			using (var data = new LogData(out dret))
			{
				DataRow row = data.HostDataExceptionList(out dret).Tables[0].Rows.Cast<DataRow>().Single(r => (string)r["Permit"] == permit);
				// The last argument is stored as a long and read back as 99.
				Assert.Equal(99L, (long)row["InspecTrackKey"]);
				Assert.True(data.HostExceptionMarkAsViewed((int)row["HostDataExceptionID"], out dret));
				// ID -1 cannot be marked, and an empty machine name still yields a data set.
				Assert.False(data.HostExceptionMarkAsViewed(-1, out dret));
				Assert.NotNull(data.LogDebugGetItem("", "Core", 0, out dret));
			}
		}

		[Fact]
		public void EventLogEntryIsWritten()
		{
			string dir = Path.Combine(Path.GetTempPath(), Unique());
			// Mono reads MONO_EVENTLOG_TYPE; the "local:" form writes event log entries as files
			// under the given directory. The variable is cleared in finally so later tests don't
			// inherit it.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
			try
			{
				using (var log = NewLog())
				{
					Log.enumReturn ret;
					Assert.True(log.LogEvent("probe entry", out ret));
				}
				Assert.Contains(Directory.GetFiles(dir, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("probe entry"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
			}
		}

		[Fact]
		public void CryptoRoundTripsAndHashes()
		{
			// The DES key is eight characters. Decrypting with an empty key returns null.
			string secret = Crypto.EncryptDES("k3y-8chr", "Grüße");
			Assert.Equal("Grüße", Crypto.DecryptDES("k3y-8chr", secret));
			Assert.Null(Crypto.DecryptDES("", secret));
			Crypto.enumReturn ret;
			using (var crypto = new Crypto(out ret))
			{
				string a, b, token;
				Assert.True(crypto.GenPasswordHash("ann", "pw", out a, out ret));
				Assert.True(crypto.GenPasswordHash("ann", "pw2", out b, out ret));
				// The same user with a different password must give a different hash.
				Assert.NotEqual(a, b);
				Assert.True(crypto.CreateToken("ann", out token, out ret));
				Assert.False(string.IsNullOrEmpty(token));
			}
		}

		[Fact]
		public void PasswordHashTakesNonAsciiLettersAndKeepsAsciiHashes()
		{
			Crypto.enumReturn ret;
			using (var crypto = new Crypto(out ret))
			{
				string hash;
				Assert.True(crypto.GenPasswordHash("ann", "pw", out hash, out ret));
				// The expected hashes are fixed text. Any change to how GenPasswordHash builds its
				// output changes them and fails this test. A user and password with non-ASCII
				// letters must hash with NoError.
				Assert.Equal("g8COYW2fbRRcnwPYQ243IA5NcGlbIQd9sozq93hWWshw/uOnuCU2+3Ow7EuKWH9xvg", hash);
				Assert.True(crypto.GenPasswordHash("ann", "Secret-1!", out hash, out ret));
				Assert.Equal("7gGYq/zQ1Ja5osuCmIbfag5NcGlbIQd9sozq93hWWshwlFGKlvpw7F7tEKowjVBozw", hash);
				Assert.True(crypto.GenPasswordHash("jørn", "Grüße", out hash, out ret));
				Assert.Equal(Crypto.enumReturn.NoError, ret);
				Assert.False(string.IsNullOrEmpty(hash));
			}
		}
	}
}
