/*
 * Drives the transit data loader end to end. XML feeds are written to temp files or to the fixed
 * feed folder, loaded into the transit tables, and read back through the query methods or directly
 * with the Db helper. Route numbers and stop IDs are random, and any old rows with them are
 * deleted first, so a rerun starts from known data. The culture is set to en-US for every test
 * because several calls take month-first date strings, and one test checks that loading under a
 * day-first culture gives the same result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Norbevik.Products.TransitData;
using Xunit;

namespace Norbevik.Tests
{
	// The loaders empty the Transit tables (only this part uses them), so these tests share one class and run in turn.
	public class Part023TransitDataTests
	{
		/// <summary>
		/// LoadRoutesWithStops and LoadServiceDates take no path and read their feeds from this
		/// folder, so the tests overwrite servicedates.xml and routestopsdirections.xml here.
		/// </summary>
		const string Feeds = @"C:\Program Files\Norbevik Technologies\DataFeeds\";
		static readonly Random Rnd = new Random();

		public Part023TransitDataTests()
		{
			// xUnit creates a new instance for each test, so every test starts in en-US.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
		}


		static TransitDataMain Main()
		{
			TransitDataMain.enumReturn ret;
			var m = new TransitDataMain(1, "Transit", out ret);
			Assert.Equal(TransitDataMain.enumReturn.NoError, ret);
			return m;
		}

		// A route number that no route holds.
		static int NewRoute()
		{
			// Next(1000, 9999) gives four-digit numbers from 1000 to 9998; deleting any route with
			// that number makes it count as new when loaded.
			int r = Rnd.Next(1000, 9999);
			Db.Sql("DELETE FROM TransitRoutes WHERE RouteNumber = @p0", r);
			return r;
		}

		// Writes a feed where the code reads it: a given path, or (under MONO_IOMAP=all) the fixed Windows path below the current folder.
		static string Feed(string path, string xml)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, xml);
			return path;
		}

		static string Departure(int route, string dir, string edt, string sdt)
		{
			// The edt and sdt times are kept distinct, so the tests can see which of the two each
			// returned time slot is taken from.
			return "<departure><route><id>" + route + "</id></route><dir>" + dir + "</dir><edt>" + edt + "</edt><sdt>" + sdt + "</sdt></departure>";
		}

		[Fact]
		public void RoutesLoadListEditAndDelete()
		{
			int r = NewRoute();
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			// The second route element has number 0 and no names; the asserts only check the
			// random route.
			string file = Feed(Path.Combine(Path.GetTempPath(), "routes" + r + ".xml"), "<routes><route><route_number>" + r +
				"</route_number><short_name>" + r + "</short_name><long_name>Downtown - Airport</long_name></route><route><route_number>0</route_number></route></routes>");
			Assert.False(m.LoadRoutes(file, out ret));   // false: a new route was added
			Assert.Equal(TransitDataMain.enumReturn.NoError, ret);
			Assert.True(m.LoadRoutes(file, out ret));    // nothing new

			DataSet ds;
			Assert.True(m.GetAllRoutes(out ds, out ret));
			Assert.Contains(ds.Tables["Routes"].Rows.Cast<DataRow>(), row => Convert.ToInt32(row["RouteNumber"]) == r);
			Assert.True(m.GetRoute(r, out ds, out ret));
			DataRow route = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
			Assert.Equal("Downtown - Airport", route["LongName"]);

			// The SQL check then finds RouteType Bus with TrolleyYN and RouteMessageActiveYN both
			// 1 on the random route.
			var info = new TransitInfo { RouteID = Convert.ToInt32(route["RouteID"]), ActiveMessageYN = true, TrolleyYN = true, RouteType = "Bus" };
			Assert.True(m.UpdateRouteInformation(info, out ret));
			Assert.Equal("Bus", Db.Sql("SELECT RouteType FROM TransitRoutes WHERE RouteNumber = @p0 AND TrolleyYN = 1 AND RouteMessageActiveYN = 1", r));
			// RouteID -1 matches no route and gives ProcessRequestFailed.
			info.RouteID = -1;
			Assert.False(m.UpdateRouteInformation(info, out ret));
			Assert.Equal(TransitDataMain.enumReturn.ProcessRequestFailed, ret);

			Assert.True(m.DeleteRoute(r, out ret));
			// After DeleteRoute, GetRoute still succeeds but returns an empty table.
			Assert.True(m.GetRoute(r, out ds, out ret));
			Assert.Equal(0, ds.Tables[0].Rows.Count);
		}

		[Fact]
		public void StopsAddCheckLoadAndLinkToRoute()
		{
			int known = Rnd.Next(100000, 900000), unknown = known + 1;
			Db.Sql("DELETE FROM TransitStops WHERE StopID IN (@p0, @p1)", known, unknown);
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			// With the last flag true and the stop not yet stored, AddStop returns true but
			// reports IDNotFound; with the flag false, the same call reports NoError.
			Assert.True(m.AddStop("Main St", "Main St Outbd", known, 47.6, -122.3, true, out ret));
			Assert.Equal(TransitDataMain.enumReturn.IDNotFound, ret);
			Assert.True(m.AddStop("Main St", "Main St Outbd", known, 47.6, -122.3, false, out ret));
			Assert.Equal(TransitDataMain.enumReturn.NoError, ret);

			// The feed holds the known stop with a new name and latitude, an empty stop element,
			// and a stop ID not yet in the table; the &amp; entity is stored as a plain ampersand.
			string file = Feed(Path.Combine(Path.GetTempPath(), "stops" + known + ".xml"), "<stops><stop><id>" + known +
				"</id><name>Main St &amp; 1st</name><description>Main St Inbd</description><latitude>47.5</latitude><longitude>-122.5</longitude></stop><stop/>" +
				"<stop><id>" + unknown + "</id><name>Elm</name><latitude>1.25</latitude><longitude>2.5</longitude></stop></stops>");
			bool clean;
			// With the flag true, the load succeeds but clean is false and the unknown stop is not
			// inserted; with the flag false, clean is true, the known stop is updated and the
			// unknown stop is added.
			Assert.True(m.LoadAllStopsFromXML(file, true, out clean, out ret));
			Assert.False(clean);
			Assert.Null(Db.Sql("SELECT Name FROM TransitStops WHERE StopID = @p0", unknown));
			Assert.True(m.LoadAllStopsFromXML(file, false, out clean, out ret));
			Assert.True(clean);
			Assert.Equal("Main St & 1st", Db.Sql("SELECT Name FROM TransitStops WHERE StopID = @p0 AND Latitude = 47.5", known));
			Assert.Equal(2.5, Db.Sql("SELECT Longitude FROM TransitStops WHERE StopID = @p0", unknown));

			int r = NewRoute();
			// Links the stop to the route in TransitRouteStops with direction Northbound and
			// sequence 3.
			Assert.True(m.AddStopForRoute(r, known, "Northbound", 3, out ret));
			Assert.Equal(3, Db.Sql("SELECT StopSequence FROM TransitRouteStops WHERE RouteNumber = @p0 AND StopID = @p1 AND Directional = 'Northbound'", r, known));
		}

		[Fact]
		public void FeedsLoadThenLevelsStopListsPublishAndDepartures()
		{
			int r = NewRoute(), s1 = Rnd.Next(100000, 900000), s2 = s1 + 1, s3 = s1 + 2;
			Db.Sql("DELETE FROM TransitStops WHERE StopID IN (@p0, @p1, @p2)", s1, s2, s3);
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			Assert.True(m.AddStop("A", "First Outbd", s1, 1, 1, false, out ret));
			Assert.True(m.AddStop("B", "Second Northbd", s2, 1, 1, false, out ret));
			Assert.True(m.AddStop("C", "Third", s3, 1, 1, false, out ret));

			// Two service levels, each with one date; the lookups below find level 2 by its date
			// and fail for a day that has no entry.
			Feed(Feeds + "servicedates.xml", "<serviceDates><serviceDates><SL_Id>1</SL_Id><SL_Date>2024-05-01</SL_Date></serviceDates>" +
				"<serviceDates><SL_Id>2</SL_Id><SL_Date>2024-05-04</SL_Date></serviceDates></serviceDates>");
			// Builds one route-stop-direction record; level 1 is described as Weekday and any
			// other level as Saturday.
			Func<int, string, int, int, int, string> rsd = (stop, dir, sl, tp, order) =>
				"<routestopDirection><RouteNum>" + r + "</RouteNum><StopId>" + stop + "</StopId><Direction>" + dir + "</Direction><SL_Id>" + sl +
				"</SL_Id><Service_Level_Description>" + (sl == 1 ? "Weekday" : "Saturday") + "</Service_Level_Description><TimePoint>" + tp + "</TimePoint><Order>" + order + "</Order></routestopDirection>";
			// Four records: s2 and s1 northbound on level 1 (s1 not a time point and second in
			// order), s1 southbound on level 1, and s3 on level 2. The direction texts differ in
			// case and trailing words, yet only Northbound and Southbound come back as
			// directionals.
			Feed(Feeds + "routestopsdirections.xml", "<routestopsDirections>" + rsd(s2, "NORTHBOUND to Airport", 1, 1, 1) + rsd(s1, "northbound x", 1, 0, 2) +
				rsd(s1, "Southbound", 1, 1, 1) + rsd(s3, "Northbound", 2, 1, 1) + "</routestopsDirections>");
			Assert.True(m.LoadRoutesWithStops(out ret));
			Assert.Equal(TransitDataMain.enumReturn.NoError, ret);

			int level;
			Assert.True(m.GetServiceLevelID("5/4/2024", out level, out ret));
			Assert.Equal(2, level);
			Assert.False(m.GetServiceLevelID("5/9/2024", out level, out ret));
			Assert.Equal(TransitDataMain.enumReturn.ProcessRequestFailed, ret);
			List<ServiceLevelRecord> levels;
			Assert.True(m.GetDistinctServiceLevels(out levels, out ret));
			// Distinct levels come back in ID order, carrying the descriptions from the feed.
			Assert.Equal(new[] { "1 Weekday", "2 Saturday" }, levels.Select(l => l.ServiceLevelID + " " + l.ServiceLevelDescription));
			DataSet ds;
			Assert.True(m.GetUniqueDirectionalsForRoute(r, out ds, out ret));
			Assert.Equal(new[] { "Northbound", "Southbound" }, ds.Tables[0].Rows.Cast<DataRow>().Select(row => row[0].ToString()).OrderBy(x => x));

			List<RouteStopRecord> stops;
			// Maps stop IDs to short names, so a list of records compares as one string such as
			// s1,s2,s3.
			Func<List<RouteStopRecord>, string> ids = list => string.Join(",", list.Select(x => x.StopID == s1 ? "s1" : x.StopID == s2 ? "s2" : "s3"));
			Assert.True(m.GetRoutesWithStops(r, true, out stops, out ret));      // all, first row per stop
			Assert.Equal("s1,s2,s3", ids(stops));
			Assert.True(m.GetRoutesWithStops(r, false, out stops, out ret));     // time points only
			Assert.Equal("s1,s2,s3", ids(stops));
			Assert.True(m.GetRoutesWithStops(r, false, 1, out stops, out ret));  // every stop of level 1
			// Level 1 has three records (s2 northbound, s1 northbound, s1 southbound), and two of
			// them come back as published.
			Assert.Equal(3, stops.Count);
			Assert.True(m.GetRoutesWithStops(r, true, 1, out stops, out ret));   // published of level 1
			Assert.Equal(2, stops.Count);

			// Exactly one level-1 record is unpublished; publishing it by its ID makes it appear
			// in the published list.
			RouteStopRecord hidden = m.GetRoutesWithStops(r, false, 1, out stops, out ret) ? stops.Single(x => !x.PublishedYN) : null;
			Assert.True(m.UpdateStopPublishedYN(hidden.ID, true, out ret));
			Assert.True(m.GetRoutesWithStops(r, true, 1, out stops, out ret));
			Assert.Contains(stops, x => x.ID == hidden.ID && x.PublishedYN);

			// Departures: s2 and s1 northbound (six for s1: two rows), s1 southbound, and a leftover departure that is dropped.
			string feed = Feed(Path.Combine(Path.GetTempPath(), "departures" + r + ".xml"), "<departures>" +
				"<stop><id>" + s1 + "</id>" + Departure(r, "Northbound", "10:01", "10:00") + Departure(r, "Northbound", "10:31", "10:30") +
				Departure(r, "Northbound", "11:01", "11:00") + Departure(r, "Northbound", "11:31", "11:30") + Departure(r, "Northbound", "12:01", "12:00") +
				Departure(r, "Northbound", "12:31", "12:30") + Departure(r, "Southbound", "9:05", "9:05") + Departure(r, "Southbound", "9:35", "9:35") +
				Departure(r, "Southbound", "10:05", "10:05") + Departure(r, "Southbound", "10:35", "10:35") + "</stop>" +
				"<stop><id>" + s2 + "</id>" + Departure(r, "Northbound", "9:51", "9:50") + Departure(r, "Northbound", "10:21", "10:20") +
				Departure(r, "Northbound", "10:51", "10:50") + "</stop></departures>");
			Assert.True(m.LoadDepartureInformation(feed, out ret));
			// 2 + 1 + 1 rows: one row for each full group of three departures per stop and
			// direction.
			Assert.Equal(4, Convert.ToInt32(Db.Sql("SELECT COUNT(*) FROM TransitDepartures WHERE RouteNumber = @p0", r)));

			string t1, t2, t3;
			Assert.True(m.GetDepartureTimesForStop(r, s2, out t1, out t2, out t3, out ret));
			// The first slot holds the first departure's edt, and the next two hold the sdt of the
			// second and third: 9:51, then 10:20 and 10:50 for s2.
			Assert.Equal(new[] { "9:51", "10:20", "10:50" }, new[] { t1, t2, t3 });
			// The overload taking the feed path reads s1 from the file and fills the slots the
			// same way; a route the stop does not serve returns false.
			Assert.True(m.GetDepartureTimesForStop(feed, r, s1, out t1, out t2, out t3, out ret));
			Assert.Equal(new[] { "10:01", "10:30", "11:00" }, new[] { t1, t2, t3 });
			Assert.False(m.GetDepartureTimesForStop(feed, r + 1, s1, out t1, out t2, out t3, out ret));

			// Direction lists: each stop once, in StopOrder, "Northbd"/"Outbd" taken out of the description.
			Assert.True(m.GetRoutesWithStops(r, 1, "Northbound", out stops, out ret));
			Assert.Equal("s2,s1", ids(stops));
			// The direction word is removed from each stop description, so Second Northbd becomes
			// Second.
			Assert.Equal(new[] { "Second", "First" }, stops.Select(x => x.StopDescription));
			Assert.True(m.GetRoutesWithStops(r, false, 1, "Southbound", out stops, out ret));
			Assert.Equal("s1", ids(stops));
		}

		[Fact]
		public void ServiceDatesLoadTheSameUnderADayFirstCulture()
		{
			Feed(Feeds + "servicedates.xml", "<serviceDates><serviceDates><SL_Id>3</SL_Id><SL_Date>2024-05-01</SL_Date></serviceDates></serviceDates>");
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Loaded under en-GB, the feed's date must still map to level 3 when it is looked up
			// afterwards.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try { Assert.True(m.LoadServiceDates(out ret)); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
			int level;
			Assert.True(m.GetServiceLevelID("2024-05-01", out level, out ret));
			Assert.Equal(3, level);
		}

		[Fact]
		public void RouteStopIDsAbove32767AreRead()
		{
			int r = NewRoute(), s = Rnd.Next(100000, 900000);
			Db.Sql("DELETE FROM TransitStops WHERE StopID = @p0", s);
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			Assert.True(m.AddStop("A", "First", s, 1, 1, false, out ret));
			// An ID of 40000 is above 32767, the largest 16-bit signed value, so reading it back
			// checks that the value is not narrowed; the row is inserted directly to get that ID.
			Db.Sql("DELETE FROM TransitRouteStopDirections WHERE ID = 40000");
			Db.Sql("INSERT INTO TransitRouteStopDirections (ID, RouteNumber, StopID, Direction, ServiceLevelID, ServiceLevelDescription, TimePoint, StopOrder) " +
				"VALUES (40000, @p0, @p1, 'Northbound', 1, 'Weekday', 1, 1)", r, s);
			List<RouteStopRecord> stops;
			Assert.True(m.GetRoutesWithStops(r, true, out stops, out ret));
			Assert.Equal(40000, Assert.Single(stops).ID);
		}

		[Fact]
		public void DeparturesOfRoutesSharingAStopAreStoredPerRoute()
		{
			int a = NewRoute(), b = a + 1, s = Rnd.Next(100000, 900000);
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			// The stop's departures come in time order, the two routes taking turns.
			string feed = Feed(Path.Combine(Path.GetTempPath(), "departures" + s + ".xml"), "<departures><stop><id>" + s + "</id>" +
				Departure(a, "Northbound", "10:01", "10:00") + Departure(b, "Eastbound", "10:06", "10:05") + Departure(a, "Northbound", "10:31", "10:30") +
				Departure(b, "Eastbound", "10:36", "10:35") + Departure(a, "Northbound", "11:01", "11:00") + Departure(b, "Eastbound", "11:06", "11:05") +
				"</stop></departures>");
			Assert.True(m.LoadDepartureInformation(feed, out ret));
			string t1, t2, t3;
			Assert.True(m.GetDepartureTimesForStop(a, s, out t1, out t2, out t3, out ret));
			Assert.Equal(new[] { "10:01", "10:30", "11:00" }, new[] { t1, t2, t3 });
			Assert.True(m.GetDepartureTimesForStop(b, s, out t1, out t2, out t3, out ret));
			Assert.Equal(new[] { "10:06", "10:35", "11:05" }, new[] { t1, t2, t3 });
		}

		[Fact]
		public void DeparturesOfAStopWithNoneRetryOnceThenFail()
		{
			TransitDataMain m = Main();
			TransitDataMain.enumReturn ret;
			string t1, t2, t3;
			// Stop -7 has no departures; the call still returns true, but it reports
			// ProcessRequestFailed with all three times empty.
			Assert.True(m.GetDepartureTimesForStop(NewRoute(), -7, out t1, out t2, out t3, out ret));   // after a 7 s retry
			Assert.Equal(TransitDataMain.enumReturn.ProcessRequestFailed, ret);
			Assert.Equal("", t1 + t2 + t3);
		}
	}
}
