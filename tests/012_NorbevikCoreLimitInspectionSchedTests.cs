/*
 * Runs LimitInspectionSchedulingMain against the database. Groups are added, read by name, updated
 * by re-adding them with their own GroupID, and deleted. A per-date override replaces a group's
 * limit only on its own day, whatever time of day or culture is used. Permit types of Codes rows
 * are listed once each, and a deleted code's type is left out. Each test makes unique group or
 * permit names, so rows left by other runs do not affect its counts.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Norbevik.Core.Codes;
using Norbevik.Core.LimitInspectionScheduling;
using Xunit;

namespace Norbevik.Tests
{
	public class Part012LimitInspectionTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so en-US is set before every test; one test
		/// later switches to de-DE on purpose.
		/// </summary>
		public Part012LimitInspectionTests()
		{
			// the dates go to the procedures as text in the process culture
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
		}

		static LimitInspectionSchedulingMain NewMain()
		{
			LimitInspectionSchedulingMain.enumReturn ret;
			var main = new LimitInspectionSchedulingMain(12, out ret);
			Assert.Equal(LimitInspectionSchedulingMain.enumReturn.NoError, ret);
			return main;
		}

		/// <summary>
		/// "g" plus the first 12 hex characters of a new GUID gives a 13-character name unlikely to
		/// match any stored group.
		/// </summary>
		static string Unique() { return "g" + Guid.NewGuid().ToString("N").Substring(0, 12); }

		/// <summary>
		/// Adds a group whose GroupData is "d" plus the limit (limit 5 gives "d5"), then reads it
		/// back by name to get the stored object with its GroupID.
		/// </summary>
		static InspectionGroup Add(LimitInspectionSchedulingMain main, string name, int limit)
		{
			LimitInspectionSchedulingMain.enumReturn ret;
			Assert.True(main.AddInspectionGroups(new InspectionGroup { GroupName = name, Count = limit, GroupData = "d" + limit }, out ret));
			InspectionGroupList list;
			Assert.True(main.GetLimitInspectionGroups(name, out list, out ret));
			// The name is unique, so the first row is the group just added.
			return list[0];
		}

		static int LimitOf(InspectionGroupList list, string name)
		{
			// Single throws when the name is missing or repeated, so this also asserts the group
			// appears exactly once.
			return list.Cast<InspectionGroup>().Single(g => g.GroupName == name).Count;
		}

		[Fact]
		public void GroupsAreAddedReadUpdatedAndDeleted()
		{
			using (var main = NewMain())
			{
				LimitInspectionSchedulingMain.enumReturn ret;
				InspectionGroupList list;
				string name = Unique();
				InspectionGroup group = Add(main, name, 5);
				Assert.Equal("d5", group.GroupData);
				Assert.True(main.GetLimitInspectionGroups(out list, out ret));
				Assert.Equal(5, LimitOf(list, name));

				// Re-adding the read-back group, which carries its GroupID, updates it in place:
				// the limit goes from 5 to 6.
				group.Count = 6;
				Assert.True(main.AddInspectionGroups(group, out ret));
				// The name padded with spaces still finds the group, so the lookup is expected to
				// ignore surrounding blanks.
				Assert.True(main.GetLimitInspectionGroups("  " + name + " ", out list, out ret));
				Assert.Equal(6, LimitOf(list, name));
				// a second group of the same name is refused
				Assert.False(main.AddInspectionGroups(new InspectionGroup { GroupName = name, Count = 1 }, out ret));
				Assert.Equal(LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed, ret);

				Assert.True(main.DeleteGroup(group.GroupID, out ret));
				Assert.True(main.GetLimitInspectionGroups(name, out list, out ret));
				Assert.Empty(list);
			}
			// Outside the block, a session of 0 is expected to make the constructor report
			// ConnectFailed.
			LimitInspectionSchedulingMain.enumReturn zero;
			new LimitInspectionSchedulingMain(0, out zero);
			Assert.Equal(LimitInspectionSchedulingMain.enumReturn.ConnectFailed, zero);
		}

		[Fact]
		public void OverridesReplaceDefaultsOnTheirDayOnly()
		{
			using (var main = NewMain())
			{
				LimitInspectionSchedulingMain.enumReturn ret;
				InspectionGroupList list;
				bool overriden;
				// A day picked at random from a far-future range keeps this run's overrides apart
				// from those of other runs.
				DateTime day = new DateTime(2100, 1, 1).AddDays(new Random().Next(30000));
				InspectionGroup a = Add(main, Unique(), 5), b = Add(main, Unique(), 7);

				// AddHours(14.1) sets the override at 14:06 on that day. The lookups by the bare
				// date still find it, so only the day part counts.
				Assert.True(main.AddOverrideLimitForDate(a.GroupID, day.AddHours(14.1), 9, out ret));
				// overriden is true because a group in the returned list has an override that day:
				// a's 9 replaces its 5, while b keeps 7.
				Assert.True(main.GetLimitsForDate(day, out list, out overriden, out ret));
				Assert.True(overriden);
				Assert.Equal(9, LimitOf(list, a.GroupName));
				Assert.Equal(7, LimitOf(list, b.GroupName));
				// Asked for b alone, the flag is false, so it covers only the groups returned.
				Assert.True(main.GetLimitsForDate(day, b.GroupName, out list, out overriden, out ret));
				Assert.False(overriden);
				Assert.Equal(7, LimitOf(list, b.GroupName));
				// On the next day, a is back at its default of 5.
				Assert.True(main.GetLimitsForDate(day.AddDays(1), a.GroupName, out list, out overriden, out ret));
				Assert.False(overriden);
				Assert.Equal(5, LimitOf(list, a.GroupName));

				// Under de-DE the date text format changes, yet the same override is still found.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.True(main.GetLimitsForDate(day, a.GroupName, out list, out overriden, out ret));
				Assert.True(overriden);
				Assert.Equal(9, LimitOf(list, a.GroupName));

				// Deleting with an 08:00 time on the same day removes the override, and a reverts
				// to 5.
				Assert.True(main.DeleteLimitsForDate(day.AddHours(8), out ret));
				Assert.True(main.GetLimitsForDate(day, a.GroupName, out list, out overriden, out ret));
				Assert.False(overriden);
				Assert.Equal(5, LimitOf(list, a.GroupName));
				// an unknown group cannot be overridden
				Assert.False(main.AddOverrideLimitForDate(-1, day, 3, out ret));
				Assert.Equal(LimitInspectionSchedulingMain.enumReturn.ProcessRequestFailed, ret);
				main.DeleteGroup(a.GroupID, out ret);
				main.DeleteGroup(b.GroupID, out ret);
			}
		}

		[Fact]
		public void PermitTypesOfTheCodesAreListed()
		{
			string permit = Unique();
			// Two identical rows share one permit type, so the listing has to report that type
			// exactly once.
			Db.Sql("INSERT INTO Codes (ServiceTypeID, PermitType) VALUES (1, @p0), (1, @p0)", permit);
			try
			{
				using (var main = NewMain())
				{
					ArrayList types;
					LimitInspectionSchedulingMain.enumReturn ret;
					Assert.True(main.GetDistinctPermitTypes(out types, out ret));
					Assert.Single(types.Cast<string>(), t => t == permit);
				}
			}
			finally
			{
				// Runs even when an assertion fails, so the inserted rows are always removed.
				Db.Sql("DELETE FROM Codes WHERE PermitType = @p0", permit);
			}
		}

		[Fact]
		public void PermitTypeOfDeletedCodesIsNotListed()
		{
			string permit = Unique(), id = null;
			ConfigRows.Set("*Global", "Core", "Codes", "CodeFileRoot", "/srv/codes");
			CodeTranslation.enumReturn codeRet;
			using (var codes = new CodeTranslation(1, out codeRet))
			using (var main = NewMain())
			{
				ArrayList types;
				LimitInspectionSchedulingMain.enumReturn ret;
				// id starts null; UpdateCode fills it with the new code's key as text, which is
				// parsed to delete that code next.
				Assert.True(codes.UpdateCode("Core", permit, permit, "C", "T", "1", "d", "f", "c.wav", ref id, out codeRet));
				Assert.True(codes.DeleteCode(int.Parse(id), out codeRet));
				Assert.True(main.GetDistinctPermitTypes(out types, out ret));
				// Once its code is deleted, the permit type no longer appears in the list.
				Assert.DoesNotContain(permit, types.Cast<string>());
			}
		}
	}
}
