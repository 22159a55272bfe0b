/*
 * Drives SessionMain through login, session start, validation, update and end. It also covers
 * rebuilding from a stored session ID, system logins, state listings and web line allocation. Each
 * test makes its own user and portal, so portal lookups and group checks see only its rows. A
 * SessionMain must log in through UserLogin or SystemLogin before StartSession succeeds. Ending a
 * session sets SessionID to 0, and the old hash then fails validation.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Norbevik.Core.Session;
using Xunit;

namespace Norbevik.Tests
{
	// Users come from 018 (SecurityRows), the portal row is this test's own row in 002's PortalType.
	public class Part019SessionTests
	{
		// A user (password "pw") in `group`, and a portal of its own.
		static string NewUser(string prefix, string group, int weight, out string portal)
		{
			string name = SecurityRows.Name(prefix);
			SecurityRows.NewUser(name, "pw", group, weight);
			portal = SecurityRows.Name("P");
			Db.Sql("INSERT INTO PortalType (Description) VALUES (@p0)", portal);
			return name;
		}

		static SessionMain LoggedIn(string name, string password)
		{
			SessionMain.enumReturn ret;
			var s = new SessionMain(out ret);
			// The status name is the assert message, so a failed login shows why.
			Assert.True(s.UserLogin(name, password, "10.1.2.3", out ret), ret.ToString());
			return s;
		}

		[Fact]
		public void LoginStartValidateUpdateEnd()
		{
			string portal, name = NewUser("U", SecurityRows.Name("G"), 3, out portal);
			SessionMain.enumReturn ret;
			using (var s = new SessionMain(out ret))
			{
				// Before any login StartSession gives NotAuthenticated. A wrong password gives
				// InvalidUser, and a "sys_" name is refused by UserLogin with SecurityError even
				// with the right password.
				Assert.False(s.StartSession(portal, "Core", out ret));
				Assert.Equal(SessionMain.enumReturn.NotAuthenticated, ret);
				Assert.False(s.UserLogin(name, "bad", "10.1.2.3", out ret));
				Assert.Equal(SessionMain.enumReturn.InvalidUser, ret);
				Assert.False(s.UserLogin("sys_" + name, "pw", "10.1.2.3", out ret));
				Assert.Equal(SessionMain.enumReturn.SecurityError, ret);
			}
			using (var s = LoggedIn(name.ToLower(), "pw"))
			{
				Assert.True(s.IsAuthenticated);
				Assert.Equal(name, s.UserName);
				// An unknown portal gives InvalidPortal; an unknown service type gives
				// DBStoredProcFailed.
				Assert.False(s.StartSession(SecurityRows.Name("nope"), "Core", out ret));
				Assert.Equal(SessionMain.enumReturn.InvalidPortal, ret);
				Assert.False(s.StartSession(portal, "NoSuchService", out ret));
				Assert.Equal(SessionMain.enumReturn.DBStoredProcFailed, ret);

				// This overload takes a label and line number; the line reads back as the string
				// "4".
				Assert.True(s.StartSession(portal, "Core", "first", 4, out ret), ret.ToString());
				Assert.True(s.SessionID > 0);
				Assert.Equal(Convert.ToInt32(Db.Sql("SELECT PortalID FROM PortalType WHERE Description = @p0", portal)), s.PortalID);
				Assert.Equal(22, s.SecurityHash.Length);
				Assert.Equal("Core", s.ServiceType);
				Assert.Equal("4", s.IvrLine);

				Assert.True(s.ValidateSession(s.SecurityHash, out ret));
				Assert.False(s.ValidateSession("unknownhash", out ret));
				Assert.Equal(SessionMain.enumReturn.InvalidSession, ret);

				Assert.True(s.UpdateSession("Core", 6, out ret));
				// The overload with an explicit hash reaches the database, since an unknown
				// service type fails there with DBStoredProcFailed.
				Assert.False(s.UpdateSession(s.SecurityHash, "NoSuchService", 1, null, out ret));
				Assert.Equal(SessionMain.enumReturn.DBStoredProcFailed, ret);

				// The hash is kept so the ended session can still be tried afterwards.
				string hash = s.SecurityHash;
				Assert.True(s.EndSession(out ret), ret.ToString());
				Assert.Equal(0, s.SessionID);
				Assert.False(s.ValidateSession(hash, out ret));
				Assert.False(s.UpdateSession(hash, "Core", 1, null, out ret));
				// No session held any more: nothing is sent.
				Assert.False(s.EndSession(out ret));
				Assert.Equal(SessionMain.enumReturn.NoError, ret);
			}
		}

		[Fact]
		public void RebuildFromIdAndEndById()
		{
			string portal, group = SecurityRows.Name("G"), name = NewUser("U", group, 0, out portal);
			int id;
			SessionMain.enumReturn ret;
			using (var s = LoggedIn(name, "pw"))
			{
				Assert.True(s.StartSession(portal, "Core", "x", 2, out ret));
				Assert.True(s.UpdateSession("Core", 9, out ret));
				// The ID is kept past disposal so a new object can rebuild the session from it.
				id = s.SessionID;
			}
			// Rebuilding restores the user, the group and the line from the last update, 9 rather
			// than the 2 it started with.
			using (var s = new SessionMain(id, out ret))
			{
				Assert.Equal(SessionMain.enumReturn.NoError, ret);
				Assert.True(s.IsAuthenticated);
				Assert.Equal(name, s.UserName);
				Assert.Equal("9", s.IvrLine);
				Assert.Equal(Convert.ToInt32(Db.Sql("SELECT GroupID FROM SecurityGroup WHERE GroupName = @p0", group)), s.GroupID);
			}
			using (var s = new SessionMain(out ret))
			{
				// An object holding no session can end one by ID; a second end of the same ID
				// fails.
				Assert.True(s.EndSession(id, out ret), ret.ToString());
				Assert.False(s.EndSession(id, out ret));
			}
			using (var s = new SessionMain(int.MaxValue, out ret))
			{
				// An ID with no session gives InitFailed and an object that is not authenticated.
				Assert.Equal(SessionMain.enumReturn.InitFailed, ret);
				Assert.False(s.IsAuthenticated);
			}
		}

		[Fact]
		public void EndByIdFromAnObjectHoldingAnotherSession()
		{
			string portal, name = NewUser("U", SecurityRows.Name("G"), 0, out portal);
			SessionMain.enumReturn ret;
			using (var other = LoggedIn(name, "pw"))
			using (var s = LoggedIn(name, "pw"))
			{
				Assert.True(other.StartSession(portal, "Core", out ret));
				Assert.True(s.StartSession(portal, "Core", out ret));
				int own = s.SessionID;
				// Ending another object's session by ID leaves the caller's SessionID and hash
				// valid.
				Assert.True(s.EndSession(other.SessionID, out ret), ret.ToString());
				Assert.False(s.ValidateSession(other.SecurityHash, out ret));
				Assert.Equal(own, s.SessionID);
				Assert.True(s.ValidateSession(s.SecurityHash, out ret));
			}
		}

		[Fact]
		public void SystemLoginStateListingsAndHostNames()
		{
			// The "SYS_" prefix makes this a system component name, which SystemLogin accepts with
			// no password.
			string portal, component = NewUser("SYS_", SecurityRows.Name("G"), 0, out portal);
			SessionMain.enumReturn ret;
			using (var s = new SessionMain(out ret))
			{
				Assert.True(s.SystemLogin(component, out ret), ret.ToString());
				Assert.True(s.StartSession(portal, "Core", out ret));
				string id = s.SessionID.ToString();

				XmlDataDocument xml;
				Assert.True(s.SystemGetState(out xml, out ret));
				// The XML state, the DataSet state with an empty filter and the host-name list all
				// have to show this session or this machine.
				Assert.Contains("<SessionID>" + id + "</SessionID>", xml.OuterXml);
				DataSet ds;
				Assert.True(s.SystemGetStateDS("", out ds, out ret));
				Assert.Single(ds.Tables[0].Select("SessionID = " + id));
				Assert.Contains(System.Net.Dns.GetHostName(), s.GetUniqueHostNames(out ret));
				Assert.Equal(SessionMain.enumReturn.NoError, ret);
				Assert.True(s.EndSession(out ret));
			}
		}

		[Fact]
		public void UserGroupAndWebLines()
		{
			string portal, group = SecurityRows.Name("G"), name = NewUser("U", group, 8, out portal);
			SessionMain.enumReturn ret;
			using (var s = LoggedIn(name, "pw"))
			{
				DataSet ds;
				// The DataSet overload fills Group and Weight, and the plain overload fills
				// GroupID. An unknown service type gives NotAuthenticated.
				Assert.True(s.UserGroup(name, "Core", out ds, out ret));
				Assert.Equal(group, s.Group);
				Assert.Equal(8, s.Weight);
				Assert.True(s.UserGroup(name, "Core", out ret));
				Assert.Equal(Convert.ToInt32(Db.Sql("SELECT GroupID FROM SecurityGroup WHERE GroupName = @p0", group)), s.GroupID);
				Assert.False(s.UserGroup(name, "NoSuchService", out ret));
				Assert.Equal(SessionMain.enumReturn.NotAuthenticated, ret);

				// A line range of this test's own: its session holds the first line.
				int first = new Random(Guid.NewGuid().GetHashCode()).Next(1000, 10000) * 3;
				int line;
				Assert.True(s.StartSession(portal, "Core", "web", first, out ret));
				Assert.True(s.GetWebSessionLine("Core", first, first + 2, out line, out ret));
				Assert.Equal(first + 1, line);
				// An unknown service type here gives InvalidServiceType, unlike StartSession's
				// DBStoredProcFailed.
				Assert.False(s.GetWebSessionLine("NoSuchService", first, first + 2, out line, out ret));
				Assert.Equal(SessionMain.enumReturn.InvalidServiceType, ret);
				Assert.True(s.EndSession(out ret));
				Assert.True(s.GetWebSessionLine("Core", first, first + 2, out line, out ret));
				Assert.Equal(first, line);
			}
		}
	}
}
