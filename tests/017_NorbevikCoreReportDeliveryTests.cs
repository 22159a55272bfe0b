/*
 * Exercises ReportDeliveryMain against the live database. Each test makes its own rows with unique
 * names, then drives the class through adding schedules, listing them as ArrayLists and DataSets,
 * and updating, disabling and deleting them. It also covers report lookup by service type,
 * delivery logging and application details. The helpers run in a set order: NewReport makes the
 * Report row, Main builds a ReportDeliveryMain that must report NoError, and Add makes sure the
 * SecurityUser row exists before scheduling. Unique names let counts such as Assert.Single see
 * only a test's own rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using Norbevik.Core.DataManager;
using Norbevik.Core.ReportDelivery;
using Xunit;

namespace Norbevik.Tests
{
	public class Part017ReportDeliveryTests
	{
		/// <summary>
		/// Twelve hex characters from a fresh GUID; with a letter in front they give names that in
		/// practice do not repeat between tests or runs.
		/// </summary>
		static string Unique() { return Guid.NewGuid().ToString("N").Substring(0, 12); }

		// A report of service type Core with a unique name; returns its ID.
		static int NewReport(string name)
		{
			// The insert and LAST_INSERT_ID go in one batch, so the ID read back is this insert's.
			// Description becomes "Desc " plus the name and SelectedServiceTypes is "<x/>"; the
			// listing test expects both back as ReportDescription and XMLText.
			return Convert.ToInt32(Db.Sql("INSERT INTO Report (Name, ServiceType, Description, SelectedServiceTypes) VALUES (@p0, 'Core', @p1, '<x/>'); SELECT LAST_INSERT_ID();", name, "Desc " + name));
		}

		static ReportDeliveryItem Item(int id, string user, int reportID)
		{
			// Only the ID, user and report vary. The listing test expects the fixed values back as
			// misc parameters "m1" and "m3", MonthlyYN true, WeeklyYN false and ActiveYN true.
			return new ReportDeliveryItem(id, user, reportID, "a@b.c", true, false, "Mon", true, "", "", "", "", "m1", "m2", "m3");
		}

		static ReportDeliveryMain Main()
		{
			ReportDeliveryMain.enumReturn ret;
			var m = new ReportDeliveryMain(1, out ret);
			// A bad constructor status fails the calling test here rather than in a later, less
			// clear assertion.
			Assert.Equal(ReportDeliveryMain.enumReturn.NoError, ret);
			return m;
		}

		// DataMain's connection: null once Disconnect has run (also used by part 008's tests).
		internal static object Connection(DataMain m)
		{
			// Reflection reads the non-public instance field. If the field were renamed, GetField
			// would return null and this line would throw NullReferenceException.
			return typeof(DataMain).GetField("mConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
		}

		// Adds a schedule for user (made a user of part 018 first) and report; returns its ID.
		static int Add(ReportDeliveryMain m, string user, int reportID)
		{
			ReportDeliveryMain.enumReturn ret;
			// INSERT IGNORE lets Add run several times for one user without this insert raising an
			// error; UpdateDisableDeleteEveryItemOfTheList calls it three times.
			Db.Sql("INSERT IGNORE INTO SecurityUser (UserName, Password) VALUES (@p0, 'x')", user);
			Assert.True(m.AddReportScheduledItem(Item(0, user, reportID), out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.NoError, ret);
			// AddReportScheduledItem gives back only a bool and a status, so the new ID is taken
			// as the user's highest schedule ID. This holds while IDs grow with each insert.
			return Convert.ToInt32(Db.Sql("SELECT MAX(ReportDeliveryScheduleID) FROM ReportDeliverySchedule WHERE UserName = @p0", user));
		}

		[Fact]
		public void AddThenListEveryWayAndFindScheduled()
		{
			string user = "u" + Unique(), name = "r" + Unique();
			int reportID = NewReport(name);
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			int id = Add(m, user, reportID);

			ArrayList list;
			Assert.True(m.GetScheduledReportsForUser(user, out list, out ret));
			var item = Assert.IsType<ReportDeliveryItem>(Assert.Single(list));
			// Misc parameter 2 is the one Item value not compared here.
			Assert.Equal(new object[] { id, reportID, name, "Core", "Desc " + name, "<x/>", "m1", "m3", true, false, true },
				new object[] { item.ReportDeliveryScheduleID, item.ReportID, item.ReportName, item.ServiceType, item.ReportDescription,
					item.XMLText, item.MiscParameters1, item.MiscParameters3, item.MonthlyYN, item.WeeklyYN, item.ActiveYN });

			Assert.True(m.GetScheduledReports(out list, out ret));
			Assert.Contains(list.ToArray(), o => ((ReportDeliveryItem)o).ReportDeliveryScheduleID == id);
			// The match ignores case: the upper-cased name with "core" still counts. The
			// description passed in place of the name also gives true, while a different service
			// type gives false.
			Assert.True(m.ReportScheduleYN(name.ToUpper(), "core", list));
			Assert.True(m.ReportScheduleYN("Desc " + name, "Core", list));
			Assert.False(m.ReportScheduleYN(name, "Other", list));

			DataSet ds;
			Assert.True(m.GetScheduledReportsForUser(user, out ds, out ret));
			Assert.Equal(1, ds.Tables[0].Rows.Count);
			// Filtering by report leaves exactly the one schedule. A report ID with no schedule
			// for this user still succeeds, with zero rows.
			Assert.True(m.GetScheduledReportsForUserAndReport(user, reportID, out ds, out ret));
			Assert.Equal(id, Convert.ToInt32(Assert.Single(ds.Tables[0].Rows.Cast<DataRow>())["ReportDeliveryScheduleID"]));
			Assert.True(m.GetScheduledReportsForUserAndReport(user, reportID + 100000, out ds, out ret));
			Assert.Equal(0, ds.Tables[0].Rows.Count);
		}

		[Fact]
		public void ListingsTakeIDsAbove32767()
		{
			// Both counters move to 40000, so the next IDs pass 32767, the largest signed 16-bit
			// value. If a table already holds larger IDs, MySQL keeps its higher counter and the
			// check below still holds.
			Db.Sql("ALTER TABLE Report AUTO_INCREMENT = 40000");
			Db.Sql("ALTER TABLE ReportDeliverySchedule AUTO_INCREMENT = 40000");
			string user = "u" + Unique();
			int reportID = NewReport("r" + Unique());
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			int id = Add(m, user, reportID);
			Assert.True(id > 32767 && reportID > 32767);

			ArrayList list;
			Assert.True(m.GetScheduledReportsForUser(user, out list, out ret));
			var item = (ReportDeliveryItem)Assert.Single(list);
			Assert.Equal(new[] { id, reportID }, new[] { item.ReportDeliveryScheduleID, item.ReportID });
			Assert.True(m.GetScheduledReports(out list, out ret));
			Assert.Contains(list.ToArray(), o => ((ReportDeliveryItem)o).ReportDeliveryScheduleID == id);
		}

		[Fact]
		public void AddMapsTheProcedureCodes()
		{
			string user = "u" + Unique();
			int reportID = NewReport("r" + Unique());
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			Add(m, user, reportID);
			// A second add of the same user and report gives DuplicateScheduleFound. A user never
			// made through Add gives UserNotFound, and report -1 gives InsertFailed.
			Assert.False(m.AddReportScheduledItem(Item(0, user, reportID), out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.DuplicateScheduleFound, ret);
			Assert.False(m.AddReportScheduledItem(Item(0, "n" + Unique(), reportID), out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.UserNotFound, ret);
			Assert.False(m.AddReportScheduledItem(Item(0, user, -1), out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.InsertFailed, ret);
		}

		[Fact]
		public void UpdateDisableDeleteEveryItemOfTheList()
		{
			string user = "u" + Unique();
			int r1 = NewReport("r" + Unique()), r2 = NewReport("r" + Unique()), r3 = NewReport("r" + Unique());
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			int a = Add(m, user, r1), b = Add(m, user, r2), c = Add(m, user, r3);
			Func<int, ReportDeliveryItem> weekly = id =>
			{
				// Each item keeps the report Add stored, so only WeeklyYN differs. The nested
				// conditional maps a to r1, b to r2 and anything else to r3.
				ReportDeliveryItem i = Item(id, user, id == a ? r1 : id == b ? r2 : r3);
				i.WeeklyYN = true;
				return i;
			};
			// col is pasted into the SQL; only fixed column names are passed. The delete checks
			// expect null when the row is gone.
			Func<string, int, object> column = (col, id) => Db.Sql("SELECT " + col + " FROM ReportDeliverySchedule WHERE ReportDeliveryScheduleID = @p0", id);

			Assert.True(m.UpdateScheduledItemByUser(new ArrayList { weekly(a), weekly(b), weekly(c) }, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.NoError, ret);
			Assert.Equal(new[] { true, true, true }, new[] { a, b, c }.Select(id => Convert.ToBoolean(column("WeeklyYN", id))).ToArray());
			// The update keeps the misc parameters, checked here on the last item.
			Assert.Equal("m1", column("MiscParameters1", c));
			// A second real user owns none of the schedules, so an item naming it fails with
			// UpdateFailed; disabling checks the same below.
			Db.Sql("INSERT INTO SecurityUser (UserName, Password) VALUES (@p0, 'x')", "other" + user);
			Assert.False(m.UpdateScheduledItemByUser(new ArrayList { Item(a, "other" + user, r1) }, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.UpdateFailed, ret);

			Assert.True(m.DisableScheduledItemByUser(new ArrayList { Item(a, user, r1), Item(b, user, r2), Item(c, user, r3) }, out ret));
			Assert.Equal(new[] { false, false, false }, new[] { a, b, c }.Select(id => Convert.ToBoolean(column("ActiveYN", id))).ToArray());
			Assert.False(m.DisableScheduledItemByUser(new ArrayList { Item(a, "other" + user, r1) }, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.UpdateFailed, ret);

			// a and b go by user list and c by ID. Deleting c again finds nothing and returns
			// false with UpdateFailed.
			Assert.True(m.DeleteScheduledItemByUser(new ArrayList { Item(a, user, r1), Item(b, user, r2) }, out ret));
			Assert.Null(column("ReportDeliveryScheduleID", a));
			Assert.Null(column("ReportDeliveryScheduleID", b));
			Assert.True(m.DeleteScheduledItemByID(c, out ret));
			Assert.Null(column("ReportDeliveryScheduleID", c));
			Assert.False(m.DeleteScheduledItemByID(c, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.UpdateFailed, ret);
		}

		[Fact]
		public void ReportsForServiceTypeAndRecordDelivery()
		{
			string name = "r" + Unique(), user = "u" + Unique();
			int reportID = NewReport(name);
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			DataSet ds;
			// The name filter narrows the "Reports" table to this report. An empty filter lists
			// the Core reports, so at least this one.
			Assert.True(m.GetReportsForServiceType("Core", name, out ds, out ret));
			Assert.Equal(reportID, Convert.ToInt32(Assert.Single(ds.Tables["Reports"].Rows.Cast<DataRow>())["ReportID"]));
			Assert.True(m.GetReportsForServiceType("Core", "", out ds, out ret));
			Assert.True(ds.Tables[0].Rows.Count >= 1);

			int id = Add(m, user, reportID);
			// The address list is stored as given, separators included, in ReportDelivered under
			// the schedule ID.
			Assert.True(m.LogReportAsDelivered(id, "x@y.z;w@y.z", out ret));
			Assert.Equal("x@y.z;w@y.z", Db.Sql("SELECT EmailAddressList FROM ReportDelivered WHERE ReportDeliveryScheduleID = @p0", id));
		}

		[Fact]
		public void ApplicationDetailsAndSelectedServiceTypes()
		{
			string portal = "p" + Unique();
			int portalID = Convert.ToInt32(Db.Sql("INSERT INTO PortalType (Description) VALUES (@p0); SELECT LAST_INSERT_ID();", portal));
			string coreID = Db.Sql("SELECT ServiceTypeID FROM ServiceType WHERE Description = 'Core'").ToString();
			ReportDeliveryMain m = Main();
			ReportDeliveryMain.enumReturn ret;
			string portalDesc, serviceType;
			// Both IDs go in as strings and come back resolved to the portal and service type
			// descriptions.
			Assert.True(m.GetApplicationDetails(portalID.ToString(), coreID, out portalDesc, out serviceType, out ret));
			Assert.Equal(new[] { portal, "Core" }, new[] { portalDesc, serviceType });
			// The connection field is null after the call, so the method does not leave its
			// connection open.
			Assert.Null(Connection(m));
			// A non-numeric portal ID fails with status still NoError. A numeric ID with no row
			// fails with Unknown. Both leave the connection null.
			Assert.False(m.GetApplicationDetails("x", coreID, out portalDesc, out serviceType, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.NoError, ret);
			Assert.False(m.GetApplicationDetails("-5", coreID, out portalDesc, out serviceType, out ret));
			Assert.Equal(ReportDeliveryMain.enumReturn.Unknown, ret);
			Assert.Null(Connection(m));

			// Only this part reads SelectedServiceTypes.
			string selected;
			// With the table empty, the call succeeds with an empty string. After one row is
			// inserted, that row's text comes back unchanged.
			Db.Sql("DELETE FROM SelectedServiceTypes");
			Assert.True(m.GetSelectedServiceTypes(out selected, out ret));
			Assert.Equal("", selected);
			Db.Sql("INSERT INTO SelectedServiceTypes VALUES ('<types><t>Core</t></types>')");
			Assert.True(m.GetSelectedServiceTypes(out selected, out ret));
			Assert.Equal("<types><t>Core</t></types>", selected);
			Assert.Null(Connection(m));
		}
	}
}
