/*
 * Runs ConfigMain against the config tables. Settings are keyed by machine, service type "Core"
 * and an app scope, and are stored as name/value SortedLists, as serialized objects, or as single
 * named values. Each test adds a fresh app scope and random machine names, so no two runs share
 * rows. One test checks MergeStarGlobal, which lays a machine's values over those of the "*Global"
 * machine. Others cover the list queries, the startup list, the static street-text helpers and
 * PhoneNumberConfig, which loads dialing rules from a scope and formats numbers by them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Norbevik.Core.Config;
using Norbevik.Core.DataManager;
using Xunit;

namespace Norbevik.Tests
{
	/// <summary>
	/// This type is stored whole as a config object, so it is marked Serializable. Its string field
	/// carries non-ASCII text through the round trip.
	/// </summary>
	[Serializable]
	public class Part002Settings
	{
		public string Title;
		public int Count;
	}

	public class Part002ConfigTests
	{
		static ConfigMain NewConfig(bool merge = false)
		{
			ConfigMain.enumReturn ret;
			// Session 0 is accepted here: the constructor still has to report NoError.
			var cfg = new ConfigMain(0, out ret);
			Assert.Equal(ConfigMain.enumReturn.NoError, ret);
			cfg.MergeStarGlobal = merge;
			return cfg;
		}

		static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 12); }

		// A fresh app scope through AddAppScope (the job itself).
		static string NewScope(ConfigMain cfg)
		{
			ConfigMain.enumReturn ret;
			string scope = Unique("s");
			Assert.True(cfg.AddAppScope(scope, out ret));
			return scope;
		}

		static void Put(ConfigMain cfg, string machine, string scope, params string[] nameValues)
		{
			var list = new SortedList();
			// The arguments are read as name, value pairs, so their count must be even. An odd
			// count throws IndexOutOfRangeException on the last name.
			for (int i = 0; i < nameValues.Length; i += 2) list.Add(nameValues[i], nameValues[i + 1]);
			ConfigMain.enumReturn ret;
			Assert.True(cfg.UpdateConfig(machine, "Core", scope, "1.0", list, out ret));
			Assert.Equal(ConfigMain.enumReturn.NoError, ret);
		}

		static bool Get(ConfigMain cfg, string machine, string scope, out object value, out ConfigMain.enumReturn ret)
		{
			string version, type;
			return cfg.GetConfig(machine, "Core", scope, out version, out type, out value, out ret);
		}

		[Fact]
		public void NameValueConfigIsWrittenReadReplacedAndDeleted()
		{
			using (var cfg = NewConfig())
			{
				string machine = Unique("m"), scope = NewScope(cfg);
				ConfigMain.enumReturn ret;
				object value;
				Put(cfg, machine, scope, "a", "1", "b", "2");
				// The second write holds only "a". It replaces the stored list as a whole, so "b"
				// is gone and the single entry reads "3".
				Put(cfg, machine, scope, "a", "3");
				Assert.True(Get(cfg, machine, scope, out value, out ret));
				var list = (SortedList)value;
				Assert.Single(list);
				Assert.Equal("3", list["a"]);

				Assert.True(cfg.DeleteConfig(machine, "Core", scope, out ret));
				// After the delete, a read finds nothing: it returns false with NoItems.
				Assert.False(Get(cfg, machine, scope, out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.NoItems, ret);

				// unknown app scope or service type: the write is refused
				Assert.False(cfg.UpdateConfig(machine, "Core", Unique("none"), "1.0", new SortedList(), out ret));
				Assert.Equal(ConfigMain.enumReturn.ProcessRequestFailed, ret);
				// Adding a scope that already exists is refused with ProcessRequestFailed.
				Assert.False(cfg.AddAppScope(scope, out ret));
				Assert.Equal(ConfigMain.enumReturn.ProcessRequestFailed, ret);
			}
		}

		[Fact]
		public void StoredObjectComesBackWithItsTextIntact()
		{
			using (var cfg = NewConfig())
			{
				string scope = NewScope(cfg);
				ConfigMain.enumReturn ret;
				// The en dash and the Norwegian and Danish letters check that the serialized text
				// survives storage without losing characters.
				var settings = new Part002Settings { Title = "Tromsø – Ærø", Count = 7 };
				// no machine name: the local machine is used
				Assert.True(cfg.UpdateConfig(null, "Core", scope, "2.1", settings, out ret));
				string version, type;
				object value;
				Assert.True(cfg.GetConfig(Environment.MachineName, "Core", scope, out version, out type, out value, out ret));
				Assert.Equal("2.1", version);
				// The type comes back as the full name of the stored object's type, and the
				// version comes back exactly as written.
				Assert.Equal(typeof(Part002Settings).FullName, type);
				var back = (Part002Settings)value;
				Assert.Equal("Tromsø – Ærø", back.Title);
				Assert.Equal(7, back.Count);
				cfg.DeleteConfig(Environment.MachineName, "Core", scope, out ret);
			}
		}

		[Fact]
		public void MergeStarGlobalLaysMachineValuesOverGlobal()
		{
			using (var plain = NewConfig())
			using (var cfg = NewConfig(true))
			{
				string machine = Unique("m"), scope = NewScope(plain), machineOnly = NewScope(plain);
				ConfigMain.enumReturn ret;
				object value;
				Put(plain, "*Global", scope, "a", "g", "b", "g");
				Put(plain, machine, scope, "b", "m");
				Put(plain, machine, machineOnly, "c", "m");

				// Worked case: *Global holds a=g and b=g, and the machine holds b=m. The merged
				// list reads a=g and b=m, so the machine wins where both have a name.
				Assert.True(Get(cfg, machine, scope, out value, out ret));
				Assert.Equal("g", ((SortedList)value)["a"]);
				Assert.Equal("m", ((SortedList)value)["b"]);
				// no machine row: the *Global values
				Assert.True(Get(cfg, Unique("m"), scope, out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.NoError, ret);
				Assert.Equal("g", ((SortedList)value)["b"]);
				// no *Global row: the machine's own values
				Assert.True(Get(cfg, machine, machineOnly, out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.NoError, ret);
				Assert.Equal("m", ((SortedList)value)["c"]);
				// neither
				Assert.False(Get(cfg, Unique("m"), machineOnly, out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.NoItems, ret);

				string single;
				// The single-value read merges as well. A machine with no row of its own still
				// gets "a" = "g" from *Global.
				Assert.True(cfg.GetConfig(Unique("m"), "Core", scope, "a", out single, out ret));
				Assert.Equal("g", single);
				// Only the *Global row is removed. The machine rows carry random names and are
				// left in place.
				plain.DeleteConfig("*Global", "Core", scope, out ret);
			}
		}

		[Fact]
		public void SingleValueIsWrittenAndRead()
		{
			using (var cfg = NewConfig())
			{
				string machine = Unique("m"), scope = NewScope(cfg), value;
				ConfigMain.enumReturn ret;
				Assert.True(cfg.UpdateConfig(machine, "Core", scope, "Smtp", "one", out ret));
				Assert.True(cfg.UpdateConfig(machine, "Core", scope, "Smtp", "two", out ret));
				// The value was written as "Smtp" and is read as "SMTP", so name lookup ignores
				// case. The second write replaced "one" with "two".
				Assert.True(cfg.GetConfig(machine, "Core", scope, "SMTP", out value, out ret));
				Assert.Equal("two", value);
				// unknown name: true, NoItems, empty value
				Assert.True(cfg.GetConfig(machine, "Core", scope, "nothing", out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.NoItems, ret);
				Assert.Equal("", value);
				// a service type that does not exist fails the call
				Assert.False(cfg.GetConfig(machine, "NoSuchService", scope, "SMTP", out value, out ret));
				Assert.Equal(ConfigMain.enumReturn.ProcessRequestFailed, ret);
			}
		}

		[Fact]
		public void ListsHoldMachinesScopesServiceTypesAndPortals()
		{
			string portal = Unique("p"), system = Unique("p");
			// Db.Sql binds @p0 and @p1 to the two names. It adds one portal with SystemYN 0 and
			// one with SystemYN 1.
			Db.Sql("INSERT INTO PortalType (Description, SystemYN) VALUES (@p0, 0), (@p1, 1)", portal, system);
			using (var cfg = NewConfig())
			{
				string machine = Unique("m"), scope = NewScope(cfg);
				ConfigMain.enumReturn ret;
				DataSet ds;
				Put(cfg, machine, scope, "a", "1");
				Assert.True(cfg.GetMachineNames(out ds, out ret));
				Assert.Single(ds.Tables["Machine"].Select("MachineName = '" + machine + "'"));
				Assert.True(cfg.GetAppScopes(out ds, out ret));
				Assert.Single(ds.Tables["AppScope"].Select("Description = '" + scope + "'"));
				// With false, "Core" is in the service type list; with true it is left out. In the
				// same way, GetPortals(true) leaves out the portal marked as system.
				Assert.True(cfg.GetServiceTypes(false, out ds, out ret));
				Assert.Single(ds.Tables["ServiceType"].Select("Description = 'Core'"));
				Assert.True(cfg.GetServiceTypes(true, out ds, out ret));
				Assert.Empty(ds.Tables["ServiceType"].Select("Description = 'Core'"));
				Assert.True(cfg.GetPortals(false, out ds, out ret));
				Assert.Equal(2, ds.Tables["Portal"].Select("Description IN ('" + portal + "', '" + system + "')").Length);
				Assert.True(cfg.GetPortals(true, out ds, out ret));
				Assert.Empty(ds.Tables["Portal"].Select("Description = '" + system + "'"));
			}
		}

		[Fact]
		public void StartupListIsWrittenAndReadSorted()
		{
			using (var cfg = NewConfig())
			{
				string machine = Unique("m");
				ConfigMain.enumReturn ret;
				var items = new List<StartupConfig>
				{
					new StartupConfig { Sequence = 2, Name = "Queue", Class = "Q.Main", Path = "q.dll", Enabled = false },
					new StartupConfig { Sequence = 1, Name = "Log", Class = "L.Main", Path = "l.dll", Enabled = true },
				};
				// The items are given as sequence 2 then 1, with debug on. GetStartup must return
				// them sorted by Sequence, so "Log" comes before "Queue", and each field is kept.
				Assert.True(cfg.UpdateStartup(machine, true, items, out ret));
				bool debug;
				List<StartupConfig> back;
				Assert.True(cfg.GetStartup(machine, out debug, out back, out ret));
				Assert.True(debug);
				Assert.Equal(new[] { "Log", "Queue" }, back.ConvertAll(s => s.Name));
				Assert.Equal("L.Main", back[0].Class);
				Assert.Equal("q.dll", back[1].Path);
				Assert.False(back[1].Enabled);
				// a machine with no startup list
				Assert.False(cfg.GetStartup(Unique("m"), out debug, out back, out ret));
				// Deleting a second time finds no row, so all three deletes return false.
				Assert.Equal(ConfigMain.enumReturn.Unknown, ret);
			}
		}

		[Fact]
		public void StreetTextIsNormalised()
		{
			string type;
			// Examples: "ne." becomes "NORTHEAST" and the unknown "up" becomes "". FixStreet
			// splits off a trailing type, so "12 MAIN Ave." gives "12 MAIN" with type "AVENUE",
			// and a street without one gives type "". RemoveBadChars turns "#" into "NUMBER", "&"
			// into " AND " and "-" into a space, and drops ".". So "#5&A-B." becomes "NUMBER5 AND
			// A B".
			Assert.Equal("NORTHEAST", ConfigMain.FixDirection("ne."));
			Assert.Equal("", ConfigMain.FixDirection("up"));
			Assert.Equal("12 MAIN", ConfigMain.FixStreet("12 MAIN Ave.", out type));
			Assert.Equal("AVENUE", type);
			Assert.Equal("BROADWAY", ConfigMain.FixStreet("BROADWAY", out type));
			Assert.Equal("", type);
			Assert.Equal("WAY", ConfigMain.MapType("wy"));
			Assert.Equal("NUMBER5 AND A B", ConfigMain.RemoveBadChars("#5&A-B."));
		}

		[Fact]
		public void PhoneRulesLoadAndFormatNumbers()
		{
			using (var cfg0 = NewConfig())
			{
				string scope = NewScope(cfg0);
				// The rules are written under the local machine name, which is where the test
				// expects PhoneNumberConfig to read them.
				Put(cfg0, Environment.MachineName, scope,
					"AllowedAreaCodes", "", "DeniedAreaCodes", "900", "LocalAreaCode", "312",
					"Local7DigitExchanges", "312:555", "Local7PreDial", "9", "Local7PostDial", "",
					"Local10DigitExchanges", "773", "Local10PreDial", "91", "Local10PostDial", "",
					"LongPreDial", "81", "LongPostDial", "#", "Dial7DigitLocal", "True", "AskLocalVsLong", "maybe");
				Log.enumReturn logRet;
				var log = new Log(out logRet) { SessionID = 2, ServiceType = "Core", Source = "Part002Tests" };
				ConfigMain cfg = cfg0;
				// ConfigMain and Log are passed by ref, so they go through locals. The phone
				// config is disposed before log and cfg0 are cleaned up.
				using (var phone = new PhoneNumberConfig(2, ref cfg, ref log, "Core", scope))
				{
					Assert.Equal("312", phone.LocalAreaCode);
					Assert.True(phone.Dial7DigitLocal);
					Assert.False(phone.AskLocalVsLong);   // invalid value logged, default kept
					Assert.False(phone.ReuseNumber);      // missing value logged, default kept
					// Traces: "5551234" has seven digits and its exchange 555 is listed under 312,
					// so pre-dial "9" gives "95551234". In "17735550000" the leading 1 is dropped
					// and 773 is a local ten-digit area, so it gives "91" + "7735550000".
					// "2125550000" is long distance, so it gives "81" + number + "#". "12345" fits
					// no rule and comes back unchanged. For the database, spaces, parentheses and
					// dashes are stripped.
					Assert.Equal("95551234", phone.FormatPhoneNumber("5551234"));
					Assert.Equal("917735550000", phone.FormatPhoneNumber("17735550000"));
					Assert.Equal("812125550000#", phone.FormatPhoneNumber("2125550000"));
					Assert.Equal("12345", phone.FormatPhoneNumber("12345"));
					Assert.Equal("3125551234", phone.FormatPhoneNumberForDB(" (312) 555-1234 "));
				}
				// The log is not in a using block, so it is disposed here. The scope's rows are
				// then deleted.
				log.Dispose();
				ConfigMain.enumReturn ret;
				cfg0.DeleteConfig(Environment.MachineName, "Core", scope, out ret);
			}
		}
	}
}
