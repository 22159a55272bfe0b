/*
 * Tests UserMain for creating, updating, deleting and re-passwording users, and AuthenticationMain
 * for login and group lookups. SecurityRows makes each user through CreateUser, so the stored hash
 * comes from the product code. It then attaches the group and Core service-type rows with direct
 * SQL. Names are upper-cased, and several tests log in or delete with the lower-case form to show
 * matching ignores case. UnreachableUsers makes every connect fail, so status reporting without a
 * database can be checked.
 */
using System;
using System.Data;
using Norbevik.Core.Security;
using Xunit;

namespace Norbevik.Tests
{
	// Rows the procedures only read (groups, a user's group, per-service-type groups, access-control entries)
	// are put in directly; users are made through UserMain so the stored hash is the code's own.
	internal static class SecurityRows
	{
		/// <summary>
		/// The upper-cased result is what stored UserName and GroupName are compared with; tests
		/// pass ToLower of it to check case-insensitive lookups.
		/// </summary>
		public static string Name(string prefix) { return (prefix + Guid.NewGuid().ToString("N").Substring(0, 12)).ToUpper(); }

		// A new user in group `group` (made with `weight` if missing), with that group for service type Core.
		public static int NewUser(string name, string password, string group, int weight)
		{
			UserMain.enumReturn ret;
			int id = 0;
			using (var users = new UserMain(out ret))
				Assert.True(users.CreateUser(ref id, name, password, "<user/>", out ret), ret.ToString());
			// INSERT IGNORE lets a group name that already exists, such as Administrator used by
			// several tests, pass without raising an error.
			Db.Sql("INSERT IGNORE INTO SecurityGroup (GroupName, Weight) VALUES (@p0, @p1)", group, weight);
			Db.Sql("UPDATE SecurityUser SET GroupID = (SELECT GroupID FROM SecurityGroup WHERE GroupName = @p0) WHERE UserID = @p1", group, id);
			// The SELECT pairs the Core service type and the named group with the user ID; if
			// either lookup finds no row, nothing is inserted.
			Db.Sql("INSERT INTO SecurityUserServiceType SELECT @p1, s.ServiceTypeID, g.GroupID FROM ServiceType s, SecurityGroup g WHERE s.Description = 'Core' AND g.GroupName = @p0", group, id);
			return id;
		}
	}

	// A UserMain whose database cannot be reached.
	class UnreachableUsers : UserMain
	{
		public UnreachableUsers(out UserMain.enumReturn ret) : base(out ret) { }
		/// <summary>
		/// Returning false with ConnectionFailed makes every database call fail;
		/// FailedConnectIsReportedAsSuch expects UserMain to report DBConnectionFailed.
		/// </summary>
		protected override bool Connect(out Norbevik.Core.DataManager.DataMain.dmEnumReturn ret)
		{
			ret = Norbevik.Core.DataManager.DataMain.dmEnumReturn.ConnectionFailed;
			return false;
		}
	}

	public class Part018SecurityTests
	{
		static AuthenticationMain Auth()
		{
			AuthenticationMain.enumReturn ret;
			var a = new AuthenticationMain(out ret);
			Assert.Equal(AuthenticationMain.enumReturn.NoError, ret);
			return a;
		}

		static UserMain Users()
		{
			UserMain.enumReturn ret;
			var u = new UserMain(out ret);
			Assert.Equal(UserMain.enumReturn.NoError, ret);
			return u;
		}

		[Fact]
		public void CreateUserThenAuthenticate()
		{
			string name = SecurityRows.Name("u"), group = SecurityRows.Name("G");
			int id = SecurityRows.NewUser(name, "pw1", group, 5);
			Assert.True(id > 0);
			AuthenticationMain.enumReturn ret;
			using (var auth = Auth())
			{
				Assert.True(auth.AuthenticateUser(name.ToLower(), "pw1", "10.0.0.1", out ret));
				Assert.True(auth.IsAuthenticated);
				Assert.Equal(name, auth.UserName);
				Assert.Equal(id, auth.UserID);
				Assert.Equal(Convert.ToInt32(Db.Sql("SELECT GroupID FROM SecurityGroup WHERE GroupName = @p0", group)), auth.GroupID);
				// A wrong password on the same object fails with InvalidUser and turns
				// IsAuthenticated back to false.
				Assert.Equal(22, auth.SecurityHash.Length);

				Assert.False(auth.AuthenticateUser(name, "wrong", "10.0.0.1", out ret));
				Assert.Equal(AuthenticationMain.enumReturn.InvalidUser, ret);
				Assert.False(auth.IsAuthenticated);
			}
		}

		[Fact]
		public void UpdateKeepsPasswordAndNamesAreUnique()
		{
			string name = SecurityRows.Name("u");
			UserMain.enumReturn ret;
			using (var users = Users())
			{
				int id = 0;
				Assert.True(users.CreateUser(ref id, name, "pw", "<a/>", out ret));
				// After a create the object exposes a 66-character account hash, which
				// ChangeOwnPassword later passes back.
				Assert.Equal(66, users.AccountHash.Length);
				int again = 0;
				Assert.False(users.CreateUser(ref again, name, "pw", "<a/>", out ret));
				Assert.Equal(UserMain.enumReturn.UserAlreadyExists, ret);
				int same = id;
				// A nonzero ID makes CreateUser update that user. The ID stays, XmlText is
				// replaced, and the password "ignored" is not applied, since the login below still
				// uses "pw".
				Assert.True(users.CreateUser(ref same, name, "ignored", "<b/>", out ret));
				Assert.Equal(id, same);
				Assert.Equal("<b/>", Db.Sql("SELECT XmlText FROM SecurityUser WHERE UserID = @p0", id));
			}
			AuthenticationMain.enumReturn aret;
			using (var auth = Auth())
				Assert.True(auth.AuthenticateUser(name, "pw", "", out aret));
		}

		[Fact]
		public void GroupsAndUserLookups()
		{
			string name = SecurityRows.Name("u"), group = SecurityRows.Name("G");
			int id = SecurityRows.NewUser(name, "pw", group, 7);
			AuthenticationMain.enumReturn ret;
			DataSet ds;
			using (var auth = Auth())
			{
				Assert.True(auth.GetUserByServiceType(name, "Core", out ds, out ret));
				DataRow row = ds.Tables[0].Rows[0];
				Assert.Equal(group, row["GroupName"]);
				Assert.Equal(7, Convert.ToInt32(row["Weight"]));
				// An unknown service type is not a failure: true with an empty table.
				Assert.True(auth.GetUserByServiceType(name, "NoSuchService", out ds, out ret));
				Assert.Empty(ds.Tables[0].Rows);
				Assert.True(auth.GetUserGroups(out ds, out ret));
				Assert.Single(ds.Tables[0].Select("GroupName = '" + group + "'"));
			}
			UserMain.enumReturn uret;
			User user;
			using (var users = Users())
			{
				Assert.True(users.GetUserByID(id, out user, out uret));
				Assert.Equal(name, user.UserName);
				Assert.Equal(group, user.GroupName);
				// An unknown ID returns true, sets UserNotFound and leaves user null.
				Assert.True(users.GetUserByID(int.MaxValue, out user, out uret));
				Assert.Equal(UserMain.enumReturn.UserNotFound, uret);
				Assert.Null(user);
			}
		}

		[Fact]
		public void FailedConnectIsReportedAsSuch()
		{
			UserMain.enumReturn ret;
			User user;
			using (var users = new UnreachableUsers(out ret))
			{
				// Both a lookup and a delete fail with DBConnectionFailed, and the out user is
				// null.
				Assert.False(users.GetUserByID(1, out user, out ret));
				Assert.Equal(UserMain.enumReturn.DBConnectionFailed, ret);
				Assert.Null(user);
				Assert.False(users.DeleteAccessControl(1, out ret));
				Assert.Equal(UserMain.enumReturn.DBConnectionFailed, ret);
			}
		}

		[Fact]
		public void DisableUserStopsLogin()
		{
			string name = SecurityRows.Name("u");
			SecurityRows.NewUser(name, "pw", SecurityRows.Name("G"), 0);
			UserMain.enumReturn ret;
			using (var users = Users())
			{
				// Deletion finds the user by its lower-case name. An unknown name gives
				// DBStoredProcFailed, and afterwards login fails with InvalidUser.
				Assert.True(users.DeleteUser(name.ToLower(), out ret));
				Assert.False(users.DeleteUser(SecurityRows.Name("nobody"), out ret));
				Assert.Equal(UserMain.enumReturn.DBStoredProcFailed, ret);
			}
			AuthenticationMain.enumReturn aret;
			using (var auth = Auth())
			{
				Assert.False(auth.AuthenticateUser(name, "pw", "", out aret));
				Assert.Equal(AuthenticationMain.enumReturn.InvalidUser, aret);
			}
		}

		[Fact]
		public void ChangeOwnPassword()
		{
			string name = SecurityRows.Name("u");
			UserMain.enumReturn ret;
			AuthenticationMain.enumReturn aret;
			using (var users = Users())
			{
				int id = 0;
				Assert.True(users.CreateUser(ref id, name, "old", "", out ret));
				// The overload that takes the stored hash instead of the old password.
				Assert.True(users.ChangePassword(name, users.AccountHash, false, "new1", out ret));
				// After two changes "old" no longer matches, which is reported as UserNotFound. An
				// empty old password is refused with NullPassword.
				Assert.True(users.ChangePassword(name, "new1", "new2", out ret));
				Assert.False(users.ChangePassword(name, "old", "x", out ret));
				Assert.Equal(UserMain.enumReturn.UserNotFound, ret);
				Assert.False(users.ChangePassword(name, "", "x", out ret));
				Assert.Equal(UserMain.enumReturn.NullPassword, ret);
			}
			using (var auth = Auth())
			{
				Assert.True(auth.AuthenticateUser(name, "new2", "", out aret));
				Assert.False(auth.AuthenticateUser(name, "new1", "", out aret));
			}
		}

		[Fact]
		public void AdministratorResetsPassword()
		{
			string admin = SecurityRows.Name("a"), plain = SecurityRows.Name("p"), name = SecurityRows.Name("u");
			SecurityRows.NewUser(admin, "pw", "Administrator", 0);
			SecurityRows.NewUser(plain, "pw", SecurityRows.Name("G"), 0);
			SecurityRows.NewUser(name, "pw", SecurityRows.Name("G"), 0);
			UserMain.enumReturn ret;
			using (var users = Users())
			{
				// The third argument is the acting user. A member of Administrator may reset; a
				// member of another group gets InvalidAccessControl. An unknown acting or target
				// user gets UserNotFound.
				Assert.True(users.ResetPassword(name, "reset", admin, out ret));
				Assert.False(users.ResetPassword(name, "x", plain, out ret));
				Assert.Equal(UserMain.enumReturn.InvalidAccessControl, ret);
				Assert.False(users.ResetPassword(name, "x", SecurityRows.Name("nobody"), out ret));
				Assert.Equal(UserMain.enumReturn.UserNotFound, ret);
				Assert.False(users.ResetPassword(SecurityRows.Name("nobody"), "x", admin, out ret));
				Assert.Equal(UserMain.enumReturn.UserNotFound, ret);
			}
			AuthenticationMain.enumReturn aret;
			using (var auth = Auth())
				Assert.True(auth.AuthenticateUser(name, "reset", "", out aret));
		}

		[Fact]
		public void DeleteAccessControlEntry()
		{
			// An all-default row is inserted and the highest ID is taken as its own. The second
			// delete finds nothing and gives InvalidAccessControl.
			Db.Sql("INSERT INTO AccessControl () VALUES ()");
			int id = Convert.ToInt32(Db.Sql("SELECT MAX(AccessControlID) FROM AccessControl"));
			UserMain.enumReturn ret;
			using (var users = Users())
			{
				Assert.True(users.DeleteAccessControl(id, out ret));
				Assert.False(users.DeleteAccessControl(id, out ret));
				Assert.Equal(UserMain.enumReturn.InvalidAccessControl, ret);
			}
		}
	}
}
