/*
 * Tests InspectorMain, which stores inspectors per service type and returns them with their host
 * password and PIN readable again. Each test makes a fresh service type and last name with Unique,
 * so rows never collide, and opens InspectorMain with session 7. Results arrive through ref lists
 * and ref inspectors, with codes in an out enumReturn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norbevik.Core.Inspector;
using Xunit;

namespace Norbevik.Tests
{
	public class Part010InspectorTests
	{
		static InspectorMain NewMain()
		{
			InspectorMain.enumReturn ret;
			var main = new InspectorMain(7, out ret);
			Assert.Equal(InspectorMain.enumReturn.NoError, ret);
			return main;
		}

		static string Unique() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

		static Inspector Make(string last, string pin)
		{
			// The host password includes the last name, so each inspector's values differ.
			return new Inspector { LastName = last, FirstName = "Ann", Initials = "AB", HostUserID = "host", HostPassword = "pw-" + last, Pin = pin };
		}

		[Fact]
		public void AddThenListGivesDecryptedValues()
		{
			string st = "I" + Unique(), last = "L" + Unique();
			InspectorMain.enumReturn ret;
			using (var main = NewMain())
			{
				Assert.True(main.AddInspector(Make(last, "4711"), st, out ret));
				Assert.Equal(InspectorMain.enumReturn.NoError, ret);
				var list = new List<Inspector>();
				// GetInspectors fills the list passed by ref.
				Assert.True(main.GetInspectors(st, ref list, out ret));
				Inspector got = Assert.Single(list);
				Assert.True(got.InspectorID > 0);
				// Every field reads back as it was added, including the host password and PIN.
				Assert.Equal(new[] { last, "Ann", "AB", "host", "pw-" + last, "4711" },
					new[] { got.LastName, got.FirstName, got.Initials, got.HostUserID, got.HostPassword, got.Pin });
				Assert.True(main.GetInspectors("I" + Unique(), ref list, out ret));
				// For a service type with no inspectors the list is emptied rather than left
				// holding the earlier result.
				Assert.Empty(list);
			}
		}

		[Fact]
		public void ValidatePinMatchesExactlyOrLeavesInspector()
		{
			string st = "I" + Unique(), last = "L" + Unique();
			InspectorMain.enumReturn ret;
			using (var main = NewMain())
			{
				Assert.True(main.AddInspector(Make(last, "Ab12"), st, out ret));
				var found = new Inspector();
				Assert.True(main.ValidateInspectorPIN("Ab12", st, ref found, out ret));
				Assert.Equal(last, found.LastName);
				Assert.Equal("pw-" + last, found.HostPassword);

				var none = new Inspector { LastName = "keep" };
				// PINs match case-sensitively; a miss returns false with NoError and leaves the
				// passed inspector unchanged.
				Assert.False(main.ValidateInspectorPIN("ab12", st, ref none, out ret));
				Assert.Equal(InspectorMain.enumReturn.NoError, ret);
				Assert.Equal("keep", none.LastName);
			}
		}

		[Fact]
		public void DeleteRemovesOnceOnly()
		{
			string st = "I" + Unique();
			InspectorMain.enumReturn ret;
			using (var main = NewMain())
			{
				Assert.True(main.AddInspector(Make("L" + Unique(), "1"), st, out ret));
				var list = new List<Inspector>();
				main.GetInspectors(st, ref list, out ret);
				int id = list.Single().InspectorID;
				Assert.True(main.DeleteInspector(id, st, out ret));
				Assert.True(main.GetInspectors(st, ref list, out ret));
				Assert.Empty(list);
				// A second delete finds nothing and returns false, yet the code stays NoError.
				Assert.False(main.DeleteInspector(id, st, out ret));
				Assert.Equal(InspectorMain.enumReturn.NoError, ret);
			}
		}

		[Fact]
		public void AddMapsTakenNameAndPinAndFailedRequests()
		{
			string st = "I" + Unique(), last = "L" + Unique();
			InspectorMain.enumReturn ret;
			using (var main = NewMain())
			{
				Assert.True(main.AddInspector(Make(last, "2222"), st, out ret));
				// Last name and PIN are each unique within one service type; the same pair under
				// another service type is accepted below.
				Assert.False(main.AddInspector(Make(last, "3333"), st, out ret));
				Assert.Equal(InspectorMain.enumReturn.LastNameAlreadyExists, ret);
				Assert.False(main.AddInspector(Make("L" + Unique(), "2222"), st, out ret));
				Assert.Equal(InspectorMain.enumReturn.PINAlreadyExists, ret);
				Assert.True(main.AddInspector(Make(last, "2222"), "I" + Unique(), out ret));
				// A request that fails without a return code (a last name too long for the table) is Unknown.
				Assert.False(main.AddInspector(Make(new string('x', 60), "9"), st, out ret));
				Assert.Equal(InspectorMain.enumReturn.Unknown, ret);
			}
		}
	}
}
