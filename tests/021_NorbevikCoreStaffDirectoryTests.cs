/*
 * Exercises the staff and inspector directory objects against the shared database. Each test
 * builds a directory through a helper that asserts a NoError constructor status, then adds members
 * with random numeric extensions or pins so that runs do not collide. Each call is checked by its
 * boolean result and by the enumReturn status it reports through its out parameter. Member rows
 * are looked up in the StaffList data set by extension or pin, so the checks see the list as the
 * directory left it after each change. The last test also switches the systemroot environment
 * variable around subset lookups and puts it back in a finally block.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Norbevik.Core.StaffDirectory;
using Xunit;

namespace Norbevik.Tests
{
	public class Part021StaffDirectoryTests
	{
		/// <summary>
		/// Random is not safe for concurrent use, so Digits takes a lock on this shared instance.
		/// </summary>
		static readonly Random Rnd = new Random();

		/// <summary>
		/// Returns a 9- or 10-digit string from 100000000 up to 2147483646, used as an extension,
		/// keypad mapping or pin; Next excludes its upper bound, so int.MaxValue itself never comes
		/// back.
		/// </summary>
		static string Digits()
		{
			lock (Rnd) return Rnd.Next(100000000, int.MaxValue).ToString();
		}

		static StaffDirectoryMain NewDirectory()
		{
			StaffDirectoryMain.enumReturn ret;
			var sd = new StaffDirectoryMain(42, "Core", out ret);
			Assert.Equal(StaffDirectoryMain.enumReturn.NoError, ret);
			return sd;
		}

		static InspectorStaffMain NewInspectors()
		{
			InspectorStaffMain.enumReturn ret;
			var ism = new InspectorStaffMain(42, "Core", out ret);
			Assert.Equal(InspectorStaffMain.enumReturn.NoError, ret);
			return ism;
		}

		// A prompt of part 015 that a staff member names; returns its ID.
		static int Prompt(string number)
		{
			return Part007DepartmentTests.Sql("INSERT INTO Prompt (ServiceType, Category, PromptName, PromptNumber, FilePath, "
				+ "PromptLanguage) VALUES ('Core', 'Staff', 'p" + number + "', '" + number + "', 'x.wav', 'English')");
		}

		/// <summary>
		/// The cross-reference is the extension with an X in front, so a lookup by that identifier
		/// finds the same member; the pin is fixed at 1234, which the first test reads back as text
		/// from StaffList.
		/// </summary>
		static StaffMember NewMember(string ext, string keys)
		{
			return new StaffMember(false) { LastName = "Smith", Extension = ext, KeyPadMapping = keys, Pin = 1234,
				ProductXRefIdentifier = "X" + ext, OutOfOfficeYN = true };
		}

		// A member with a fresh extension (also its keypad mapping); returns the extension.
		static string AddMember(StaffDirectoryMain sd)
		{
			StaffDirectoryMain.enumReturn ret;
			string ext = Digits();
			Assert.True(sd.AddStaffMember(NewMember(ext, ext), out ret));
			return ext;
		}

		/// <summary>
		/// SingleOrDefault returns null once the row is gone, which the delete test relies on, and
		/// throws if two rows share the extension.
		/// </summary>
		static DataRow Row(DataSet staff, string ext)
		{
			return staff.Tables[0].Rows.Cast<DataRow>().SingleOrDefault(r => r["Extension"].ToString() == ext);
		}

		[Fact]
		public void AddStaffMemberAndFindByExtensionAndProductXRef()
		{
			using (StaffDirectoryMain sd = NewDirectory())
			{
				StaffDirectoryMain.enumReturn ret;
				string ext = Digits(), name = Digits(), greeting = Digits();
				StaffMember m = NewMember(ext, ext);
				// Two separate prompt rows let the test tell the name prompt from the greeting
				// prompt by both ID and number.
				m.NamePromptID = Prompt(name);
				m.OptionalGreetingPromptID = Prompt(greeting);
				Assert.True(sd.AddStaffMember(m, out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.NoError, ret);
				Assert.Equal("1234", Row(sd.StaffList, ext)["Pin"].ToString());
				// Both lookups must yield the same member, with each prompt ID resolved to its
				// prompt number, EmployeeType Staff and the X-prefixed identifier.
				foreach (StaffMember found in new[] { sd.GetMemberByExtension(ext, out ret), sd.GetMemberByProductXRefID("X" + ext, out ret) })
				{
					Assert.Equal(StaffDirectoryMain.enumReturn.NoError, ret);
					Assert.Equal(new object[] { m.NamePromptID, name, m.OptionalGreetingPromptID, greeting, "Staff", "X" + ext },
						new object[] { found.NamePromptID, found.NamePromptNumber, found.OptionalGreetingPromptID,
							found.OptionalGreetingPromptNumber, found.EmployeeType, found.ProductXRefIdentifier });
				}
				// The two lookups report a miss differently: an unknown extension gives
				// NoRecordFound, while this identifier gives Unknown.
				Assert.Null(sd.GetMemberByExtension("none", out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.NoRecordFound, ret);
				Assert.Null(sd.GetMemberByProductXRefID("it's", out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.Unknown, ret);
			}
		}

		[Fact]
		public void FindByKeyPadPrefix()
		{
			using (StaffDirectoryMain sd = NewDirectory())
			{
				StaffDirectoryMain.enumReturn ret;
				string prefix = Digits(), a = Digits(), b = Digits();
				// Both mappings start with the same random prefix, so a search on the prefix must
				// return both members, and the prefix followed by 9 must return none.
				Assert.True(sd.AddStaffMember(NewMember(a, prefix + "1"), out ret));
				Assert.True(sd.AddStaffMember(NewMember(b, prefix + "27"), out ret));
				SortedList found = sd.GetMemberByKeyPadMapping(prefix, out ret);
				Assert.Equal(StaffDirectoryMain.enumReturn.NoError, ret);
				// OrderBy on e == b sorts false before true, so a comes first and b second
				// whatever order the SortedList holds them in.
				Assert.Equal(new[] { a, b }, found.Values.Cast<StaffMember>().Select(s => s.Extension).OrderBy(e => e == b));
				// The SortedList is keyed by StaffID as text, which is checked here against a's
				// row in StaffList.
				Assert.Equal(Row(sd.StaffList, a)["StaffID"].ToString(), found.Keys.Cast<string>().First(k => ((StaffMember)found[k]).Extension == a));
				Assert.Empty(sd.GetMemberByKeyPadMapping(prefix + "9", out ret));
			}
		}

		[Fact]
		public void DeleteStaffMemberRefreshesTheCache()
		{
			using (StaffDirectoryMain sd = NewDirectory())
			{
				StaffDirectoryMain.enumReturn ret;
				string ext = AddMember(sd);
				// The StaffID is read from the cached row because AddStaffMember does not hand it
				// back.
				int id = Convert.ToInt32(Row(sd.StaffList, ext)["StaffID"]);
				Assert.True(sd.DeleteStaffMember(id, out ret));
				// The row is gone from StaffList right after the delete, with no separate reload
				// call.
				Assert.Null(Row(sd.StaffList, ext));
				Assert.False(sd.DeleteStaffMember(id, out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.NoRecordFound, ret);
			}
		}

		[Fact]
		public void AddStaffMemberCodes()
		{
			using (StaffDirectoryMain sd = NewDirectory())
			{
				StaffDirectoryMain.enumReturn ret;
				string ext = AddMember(sd);
				StaffMember twin = NewMember(ext, ext);
				// A second member with the same extension gives DuplicateRecord.
				Assert.False(sd.AddStaffMember(twin, out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.DuplicateRecord, ret);
				twin.Extension = Digits();
				twin.ProductXRefIdentifier = "";
				// With a fresh extension and an empty cross-reference, a StaffID of int.MaxValue
				// gives ProcessRequestFailed; resetting it to 0 and clearing LastName then gives
				// DBStoredProcFailed.
				twin.StaffID = int.MaxValue;
				Assert.False(sd.AddStaffMember(twin, out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.ProcessRequestFailed, ret);
				twin.StaffID = 0;
				twin.LastName = "";
				Assert.False(sd.AddStaffMember(twin, out ret));
				Assert.Equal(StaffDirectoryMain.enumReturn.DBStoredProcFailed, ret);
				// None of the failed adds removes the first member's row.
				Assert.NotNull(Row(sd.StaffList, ext));
			}
		}

		[Fact]
		public void AddAndDeleteInspector()
		{
			using (InspectorStaffMain ism = NewInspectors())
			{
				InspectorStaffMain.enumReturn ret;
				string pin = Digits();
				// Pin and UserID share the same random digits, so the row can be found by pin and
				// then checked against its UserID.
				var m = new InspectorStaffMember { FirstName = "Ann", LastName = "Lee", Initials = "AL", Pin = pin, UserID = "U" + pin, Subset = 3 };
				Assert.True(ism.AddInspectorStaffMember(m, out ret));
				DataRow row = ism.StaffList.Tables[0].Rows.Cast<DataRow>().Single(r => r["Pin"].ToString() == pin);
				// The Subset value must compare equal to a boxed int 3.
				Assert.Equal(new object[] { "Lee", "U" + pin, 3 }, new[] { row["LastName"], row["UserID"], row["Subset"] });
				Assert.False(ism.AddInspectorStaffMember(m, out ret));
				Assert.Equal(InspectorStaffMain.enumReturn.DuplicateRecord, ret);
				Assert.True(ism.DeleteInspectorStaffMember(Convert.ToInt32(row["StaffID"]), out ret));
				// A second delete of the same StaffID fails with NoRecordFound.
				Assert.False(ism.DeleteInspectorStaffMember(Convert.ToInt32(row["StaffID"]), out ret));
				Assert.Equal(InspectorStaffMain.enumReturn.NoRecordFound, ret);
			}
		}

		[Fact]
		public void SubsetsComeFromTheSecondDatabase()
		{
			string name = "S" + Digits();
			// A subset with a random name is inserted into the second database through the shared
			// SQL helper, so exactly one matching row is expected back.
			Part007DepartmentTests.Sql("INSERT INTO norbevik_ihh.hh_subset (Subset_name) VALUES ('" + name + "')");
			// The old value is kept and restored in finally because the variable is process-wide.
			string before = Environment.GetEnvironmentVariable("systemroot");
			try
			{
				using (InspectorStaffMain ism = NewInspectors())
				{
					InspectorStaffMain.enumReturn ret;
					DataSet ds;
					Environment.SetEnvironmentVariable("systemroot", Path.GetTempPath());
					// The test expects GetSubsetList to depend on systemroot: pointed at the temp
					// folder the call fails, and pointed at the test's base folder it succeeds.
					Assert.False(ism.GetSubsetList(out ds, out ret));
					Environment.SetEnvironmentVariable("systemroot", AppDomain.CurrentDomain.BaseDirectory);
					Assert.True(ism.GetSubsetList(out ds, out ret));
					DataRow row = ds.Tables["Subsetlist"].Rows.Cast<DataRow>().Single(r => r["Subset_name"].ToString() == name);
					// A newly inserted subset is listed with Selected 0.
					Assert.Equal("0", row["Selected"].ToString());
					// Later calls on the same object reach the default database again.
					string pin = Digits();
					Assert.True(ism.AddInspectorStaffMember(new InspectorStaffMember { LastName = "Ng", Pin = pin }, out ret));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("systemroot", before);
			}
		}
	}
}
