/*
 * Covers the utility notification store: records are added, found by their fields, and rewritten
 * through the same add call once they carry a CallID. Each item gets a unique permit number from a
 * GUID, so every NewItem is a record that has not been stored before.
 */
using System;
using Norbevik.Core.UtilNotify;
using Xunit;

namespace Norbevik.Tests
{
	public class Part024UtilNotifyTests
	{
		static UtilNotifyMain NewMain()
		{
			UtilNotifyMain.enumReturn ret;
			var main = new UtilNotifyMain(24, out ret);
			Assert.Equal(UtilNotifyMain.enumReturn.NoError, ret);
			return main;
		}

		static UtilItem NewItem()
		{
			return new UtilItem { CallDate = "12/13/2026", Utility = "Gas", DeliveryLocation = "Depot 4",
				PermitNumber = "P-" + Guid.NewGuid().ToString("N"), InspectionType = "Rough-in",
				InspectionDate = "12/20/2026", SiteAddress = "1 Main St" };
		}

		[Fact]
		public void StoresANotificationFindsItAndRewritesTheCall()
		{
			using (UtilNotifyMain main = NewMain())
			{
				UtilNotifyMain.enumReturn ret;
				UtilItem item = NewItem();
				// Added without a CallID, so a new record is inserted.
				Assert.True(main.UtilFaxAddRecord(item, out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.NoError, ret);
				// The search ignores case, as the in-memory filter does.
				item.Utility = "GAS";
				UtilItem found = main.UtilFaxGetRecord(item, out ret);
				Assert.Equal(UtilNotifyMain.enumReturn.NoError, ret);
				Assert.True(found.CallID > 0);
				Assert.Equal("Gas", found.Utility);
				Assert.Equal("1 Main St", found.SiteAddress);
				found.SiteAddress = "2 Side Rd";
				// found carries the CallID from the read, so this add rewrites that call's site
				// address rather than inserting a second record.
				Assert.True(main.UtilFaxAddRecord(found, out ret));
				UtilItem again = main.UtilFaxGetRecord(found, out ret);
				Assert.Equal(found.CallID, again.CallID);
				Assert.Equal("2 Side Rd", again.SiteAddress);
			}
		}

		[Fact]
		public void ReportsDuplicatesUnknownCallsAndMisses()
		{
			UtilNotifyMain.enumReturn ret;
			// Session ID 0 is refused at construction with RequiredSessionIDNotSupplied.
			new UtilNotifyMain(0, out ret);
			Assert.Equal(UtilNotifyMain.enumReturn.RequiredSessionIDNotSupplied, ret);
			using (UtilNotifyMain main = NewMain())
			{
				// A failed read on a fresh object keeps its own status (no search of a missing list).
				UtilItem empty = NewItem();
				empty.Utility = "";
				Assert.Null(main.UtilFaxGetRecord(empty, out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.DBStoredProcFailed, ret);
				UtilItem item = NewItem();
				Assert.True(main.UtilFaxAddRecord(item, out ret));
				// Adding the identical item again gives DuplicateRecord; with a CallID that
				// matches no call, the add gives CallIDNotFound, yet the record is still found by
				// its fields.
				Assert.False(main.UtilFaxAddRecord(item, out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.DuplicateRecord, ret);
				item.CallID = int.MaxValue;
				Assert.False(main.UtilFaxAddRecord(item, out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.CallIDNotFound, ret);
				Assert.NotNull(main.UtilFaxGetRecord(item, out ret));
				// A failed read after a successful one searches nothing of the earlier result.
				empty.PermitNumber = item.PermitNumber;
				Assert.Null(main.UtilFaxGetRecord(empty, out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.DBStoredProcFailed, ret);
				// A fresh item whose permit number was never stored gives null and NoRecordFound.
				Assert.Null(main.UtilFaxGetRecord(NewItem(), out ret));
				Assert.Equal(UtilNotifyMain.enumReturn.NoRecordFound, ret);
			}
		}
	}
}
