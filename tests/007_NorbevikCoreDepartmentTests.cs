/*
 * Exercises DepartmentMain against a live database: adding and updating departments, listing them
 * by type, service type and user, replacing a user's department links, deleting, reading office
 * hours and holidays, and the return codes of rejected calls. Each test opens its own
 * DepartmentMain through NewDepartmentMain and disposes it with using. Departments get random
 * names from NewName. AddDept links each one to the Core service type and reads its ID back by
 * name, so no test depends on fixed IDs or on another test's rows. Hours builds the weekly
 * schedule whose per-day values several assertions check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Norbevik.Core.Department;
using Xunit;

namespace Norbevik.Tests
{
	public class Part007DepartmentTests
	{
		/// <summary>
		/// Shared by every test of the class; Random isn't thread-safe, so callers take a lock on
		/// it before drawing.
		/// </summary>
		static readonly Random Rnd = new Random();
		/// <summary>
		/// Order matters: Hours uses each day's index as the last digit of its times, so Monday
		/// gets 08:00 and 17:00 and Sunday gets 08:06 and 17:06.
		/// </summary>
		static readonly string[] Days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

		/// <summary>
		/// The session ID only has to be nonzero; ChecksAndFailuresAreReported shows that 0 is
		/// rejected with RequiredSessionIDNotSupplied.
		/// </summary>
		static DepartmentMain NewDepartmentMain()
		{
			DepartmentMain.enumReturn ret;
			var dm = new DepartmentMain(42, out ret);
			Assert.Equal(DepartmentMain.enumReturn.NoError, ret);
			return dm;
		}

		// Monday 08:00-17:00, Tuesday 08:01-17:01, ...
		static SortedList Hours()
		{
			var hours = new SortedList();
			for (int i = 0; i < Days.Length; i++)
			{
				// Worked example: Wednesday has i = 2, so WednesdayStart is 08:02 and WednesdayEnd
				// is 17:02; the one-digit suffix gives a valid time only while there are at most
				// ten days.
				hours[Days[i] + "Start"] = "08:0" + i;
				hours[Days[i] + "End"] = "17:0" + i;
			}
			return hours;
		}

		static bool Add(DepartmentMain dm, string name, int id, DepartmentMain.enumDeptType type, List<string> types,
			SortedList hours, out DepartmentMain.enumReturn ret)
		{
			// The false flag makes this an add; AddThenUpdateDepartmentAndGetIt passes true with
			// an existing ID to update instead. The last of the four trailing strings is what
			// GetDepartment later returns as TransferCancelNight.
			return dm.AddDepartment(types, "Desc " + name, name, type, hours, false, id, "100", "101", "102", "103", out ret);
		}

		// A new department linked to Core; returns its ID.
		static int AddDept(DepartmentMain dm, string name, DepartmentMain.enumDeptType type = DepartmentMain.enumDeptType.User)
		{
			DepartmentMain.enumReturn ret;
			// The ID passed is 0 because the new department's ID comes from the database; the
			// lookup by name below is how the test learns it.
			Assert.True(Add(dm, name, 0, type, new List<string> { "Core" }, Hours(), out ret));
			DataSet ds;
			Assert.True(dm.GetDepartment("Core", name, out ds, out ret));
			// Taking the first row is sound only because names are unique, so that row is the
			// department just added.
			return Convert.ToInt32(ds.Tables[0].Rows[0]["DepartmentID"]);
		}

		/// <summary>
		/// A D followed by 20 hex digits of a fresh GUID keeps names distinct across tests and runs
		/// that share one database.
		/// </summary>
		static string NewName() { return "D" + Guid.NewGuid().ToString("N").Substring(0, 20); }

		// Rows no call of this part makes: holidays, and a user of part 018's SecurityUser.
		internal static int Sql(string sql)
		{
			// LAST_INSERT_ID runs in the same command, so the result is the generated key of the
			// row just inserted; callers that only need the insert, such as the holiday insert,
			// ignore it.
			return Convert.ToInt32(Db.Sql(sql + "; SELECT LAST_INSERT_ID()"));
		}

		[Fact]
		public void AddThenUpdateDepartmentAndGetIt()
		{
			using (DepartmentMain dm = NewDepartmentMain())
			{
				DepartmentMain.enumReturn ret;
				string name = NewName();
				int id = AddDept(dm, name, DepartmentMain.enumDeptType.Root);
				// An update with a null service type list keeps the Core link, which is why the
				// lookup under Core below still finds the department.
				Assert.True(dm.AddDepartment(null, "Changed", name, DepartmentMain.enumDeptType.All, Hours(), true, id,
					"200", "201", "202", "203", out ret));
				DataSet ds;
				// The padded service type still matches, so GetDepartment trims it.
				Assert.True(dm.GetDepartment(" Core ", name, out ds, out ret));
				DataRow row = Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
				// Wednesday's start and Sunday's end are the Hours values for indices 2 and 6, and
				// 203 is the last trailing string given to the update.
				Assert.Equal(new object[] { id, "User", "Changed", "08:02", "17:06", "203" },
					new[] { "DepartmentID", "DepartmentType", "Description", "WednesdayStartTime", "SundayEndTime",
						"TransferCancelNight" }.Select(c => row[c]));
			}
		}

		[Fact]
		public void ListDepartmentsByTypeAndUserAndServiceTypes()
		{
			using (DepartmentMain dm = NewDepartmentMain())
			{
				DepartmentMain.enumReturn ret;
				string root = NewName(), user = NewName();
				AddDept(dm, root, DepartmentMain.enumDeptType.Root);
				int userDept = AddDept(dm, user);
				string userName = NewName();
				// The user row is inserted directly, and Sql hands back its generated ID for
				// linking.
				Assert.True(dm.AddUserDepartments(Sql("INSERT INTO SecurityUser (UserName, Password) VALUES ('" + userName + "', 'x')"),
					new List<Department> { new Department { DepartmentID = userDept, Enabled = true } }));
				// An empty user name lists the departments for all users; a user name narrows the
				// list to that user's linked departments.
				Func<DepartmentMain.enumDeptType, string, List<string>> names = (type, forUser) =>
				{
					DataSet ds;
					Assert.True(dm.GetDepartmentList(forUser, "Core", type, out ds, out ret));
					return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["DisplayName"].ToString()).ToList();
				};
				Assert.Contains(root, names(DepartmentMain.enumDeptType.Root, ""));
				// Filtering by Root leaves out the User-type department.
				Assert.DoesNotContain(user, names(DepartmentMain.enumDeptType.Root, ""));
				Assert.Contains(user, names(DepartmentMain.enumDeptType.User, ""));
				Assert.True(new[] { root, user }.All(names(DepartmentMain.enumDeptType.All, "").Contains));
				// The new user is linked to exactly one department, so the list holds just that
				// one.
				Assert.Equal(new[] { user }, names(DepartmentMain.enumDeptType.All, userName));
				DataSet all;
				// The overload without a user only has to succeed here.
				Assert.True(dm.GetDepartmentList("Core", DepartmentMain.enumDeptType.All, out all, out ret));
				List<string> types;
				Assert.True(dm.GetDepartmentServiceTypes(user, out types, out ret));
				Assert.Equal(new[] { "Core" }, types);
			}
		}

		[Fact]
		public void ReplaceUserLinksThenReadThem()
		{
			int userID;
			// A random high user ID keeps this test away from links of existing users; the lock
			// guards the shared Random.
			lock (Rnd) userID = Rnd.Next(1000000, int.MaxValue);
			int a, b, c;
			using (DepartmentMain dm = NewDepartmentMain())
			{
				a = AddDept(dm, NewName());
				b = AddDept(dm, NewName());
				c = AddDept(dm, NewName());
				// Clearing a user who has no links reports false.
				Assert.False(dm.ClearUserDepartments(userID));
			}
			// AddUserDepartments connects by itself; the result covers every enabled department.
			using (DepartmentMain dm = NewDepartmentMain())
			{
				var links = new List<Department> { new Department { DepartmentID = a, Enabled = true },
					new Department { DepartmentID = b, Enabled = true } };
				Assert.True(dm.AddUserDepartments(userID, links));
				// -5 is not a department ID, so the add below fails; the clear before it returns
				// true because a and b were linked.
				links.Add(new Department { DepartmentID = -5, Enabled = true });
				Assert.True(dm.ClearUserDepartments(userID));
				Assert.False(dm.AddUserDepartments(userID, links));
				// An empty list is accepted and succeeds.
				Assert.True(dm.AddUserDepartments(userID, new List<Department>()));
				List<Department> depts;
				DepartmentMain.enumReturn ret;
				Assert.True(dm.GetDepartmentUsers(userID, out depts, out ret));
				// Departments a and b read as enabled for this user, while c, never linked, is
				// listed as disabled.
				Assert.True(depts.Single(d => d.DepartmentID == a).Enabled && depts.Single(d => d.DepartmentID == b).Enabled);
				Assert.False(depts.Single(d => d.DepartmentID == c).Enabled);
			}
		}

		[Fact]
		public void DeleteDepartment()
		{
			using (DepartmentMain dm = NewDepartmentMain())
			{
				DepartmentMain.enumReturn ret;
				int id = AddDept(dm, NewName());
				Assert.True(dm.DeleteDepartment(id, out ret));
				// A second delete of the same ID is a failed request, while ID 0 is refused
				// earlier with InvalidDepartmentID.
				Assert.False(dm.DeleteDepartment(id, out ret));
				Assert.Equal(DepartmentMain.enumReturn.ProcessRequestFailed, ret);
				Assert.False(dm.DeleteDepartment(0, out ret));
				Assert.Equal(DepartmentMain.enumReturn.InvalidDepartmentID, ret);
			}
		}

		[Fact]
		public void OfficeHoursAndHolidayForADate()
		{
			using (DepartmentMain dm = NewDepartmentMain())
			{
				DepartmentMain.enumReturn ret;
				string name = NewName();
				int id = AddDept(dm, name);
				string open, close;
				bool holiday;
				// The first date is a Tuesday, so open and close are the index-1 values from
				// Hours.
				Assert.True(dm.GetOfficeHours("Core", name, "2024-05-07", out open, out close, out holiday, out ret));
				Assert.Equal(new object[] { "08:01", "17:01", false }, new object[] { open, close, holiday });
				// The columns are the department ID, then the date.
				Sql("INSERT INTO DepartmentHoliday VALUES (" + id + ", '2024-05-12')");
				Assert.True(dm.GetOfficeHours("Core", name, "2024-05-12", out open, out close, out holiday, out ret));
				// The holiday date is a Sunday: holiday comes back true and the hours are still
				// Sunday's, 08:06 to 17:06.
				Assert.Equal(new object[] { "08:06", "17:06", true }, new object[] { open, close, holiday });
				// An unknown department name is reported as a failed request.
				Assert.False(dm.GetOfficeHours("Core", NewName(), "2024-05-12", out open, out close, out holiday, out ret));
				Assert.Equal(DepartmentMain.enumReturn.ProcessRequestFailed, ret);
			}
		}

		[Fact]
		public void ChecksAndFailuresAreReported()
		{
			DepartmentMain.enumReturn ret;
			using (DepartmentMain dm = NewDepartmentMain())
			{
				DataSet ds;
				// A blank service type counts as missing.
				Assert.False(dm.GetDepartment(" ", "x", out ds, out ret));
				Assert.Equal(DepartmentMain.enumReturn.InvalidServiceType, ret);
				string name = NewName();
				var hours = Hours();
				// With one end time removed the add fails, and the code is Unknown rather than a
				// specific one.
				hours.Remove("SundayEnd");
				Assert.False(Add(dm, name, 0, DepartmentMain.enumDeptType.User, null, hours, out ret));
				Assert.Equal(DepartmentMain.enumReturn.Unknown, ret);
				// A failed add leaves the links of the existing department alone.
				AddDept(dm, name);
				Assert.False(Add(dm, name, 0, DepartmentMain.enumDeptType.User, new List<string>(), Hours(), out ret));
				Assert.Equal(DepartmentMain.enumReturn.ProcessRequestFailed, ret);
				List<string> types;
				Assert.True(dm.GetDepartmentServiceTypes(name, out types, out ret));
				Assert.Equal(new[] { "Core" }, types);
				// A link to an unknown service type fails the add.
				Assert.False(Add(dm, NewName(), 0, DepartmentMain.enumDeptType.User, new List<string> { "NoSuchType" }, Hours(), out ret));
				Assert.Equal(DepartmentMain.enumReturn.ProcessRequestFailed, ret);
			}
			// With session 0 the constructor still returns an object, which is disposed here; the
			// error arrives only through ret.
			new DepartmentMain(0, out ret).Dispose();
			Assert.Equal(DepartmentMain.enumReturn.RequiredSessionIDNotSupplied, ret);
		}
	}
}
