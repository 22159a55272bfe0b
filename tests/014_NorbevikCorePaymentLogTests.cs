/*
 * Drives PaymentLog against the database. InsertPayment adds a payment and returns its
 * LogPaymentID, later calls update its processor, host and export state, and reads come back as a
 * PaymentList. Each test's rows carry a fresh payment type, account or confirmation number, so
 * lists and totals count only those rows. The From/To window, one hour either side of class load,
 * takes in payments inserted during the run. Most tests run inside DayFirst, under en-GB.
 */
using System;
using System.Globalization;
using System.Threading;
using Norbevik.Core.PaymentLog;
using Xunit;
using PL = Norbevik.Core.PaymentLog.PaymentLog;

namespace Norbevik.Tests
{
	public class Part014PaymentLogTests
	{
		/// <summary>
		/// Static, so the window is fixed when the class is first used and is shared by all its
		/// tests.
		/// </summary>
		static readonly DateTime From = DateTime.Now.AddHours(-1), To = DateTime.Now.AddHours(1);

		static PL NewLog()
		{
			PL.enumReturn ret;
			var log = new PL(14, out ret);
			Assert.Equal(PL.enumReturn.NoError, ret);
			return log;
		}

		// Adds one payment of the given type and account; returns its LogPaymentID.
		static int Add(PL log, string type, string acct, double amount, string conf = null)
		{
			int id;
			PL.enumReturn ret;
			// Surcharge is always 1.5 and total is amount plus 1.5 (10.25 gives 11.75). A missing
			// confirmation number becomes the first 20 hex characters of a GUID.
			Assert.True(log.InsertPayment(7, 14, conf ?? Guid.NewGuid().ToString("N").Substring(0, 20), "Core", "Web", "SentToProcessor",
				type, acct, "B1", "", "", "i1", "", amount, 1.5, amount + 1.5, out id, out ret));
			Assert.Equal(PL.enumReturn.NoError, ret);
			Assert.True(id > 0);
			return id;
		}

		// Two payments of one type (amounts 5 and 6); returns the first one's id.
		static int AddTwo(PL log, string type)
		{
			int first = Add(log, type, Unique("A"), 5);
			Add(log, type, Unique("A"), 6);
			return first;
		}

		static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 12); }

		// Lists are read under a day-first culture: the 12/31/1899 placeholder must not drop the rows.
		static void DayFirst(Action body)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			// The finally block restores the saved culture even when the body throws.
			try { body(); } finally { Thread.CurrentThread.CurrentCulture = saved; }
		}

		static PaymentItem ReadOne(PL log, int id)
		{
			PaymentList list;
			PL.enumReturn ret;
			Assert.True(log.GetPaymentItem(id, out list, out ret));
			Assert.Equal(PL.enumReturn.NoError, ret);
			// Fails unless exactly one row came back for the id.
			Assert.Single(list);
			return list[0];
		}

		[Fact]
		public void InsertAndReadOnePaymentMapsTheCodes() => DayFirst(() =>
		{
			PL.enumReturn ret;
			// A session of 0 makes the constructor report RequiredSessionIDNotSupplied.
			new PL(0, out ret);
			Assert.Equal(PL.enumReturn.RequiredSessionIDNotSupplied, ret);
			using (PL log = NewLog())
			{
				string conf = Unique("C");
				int id = Add(log, "Check", Unique("A"), 10.25, conf);
				PaymentItem item = ReadOne(log, id);
				Assert.Equal(conf, item.ConfirmationNo);
				Assert.Equal("Core", item.ServiceDesc);
				Assert.Equal("Web", item.PortalDesc);
				Assert.Equal("", item.ExpDate);
				Assert.Equal(11.75, item.Total);
				Assert.False(item.Exported);
				Assert.Equal(new DateTime(1899, 12, 31), item.ExportDate);
				int none;
				// A reused confirmation number gives DuplicateRecord, an unknown service type
				// gives InvalidServiceType, and an unknown portal gives ParameterError. none stays
				// 0 on refusal.
				Assert.False(log.InsertPayment(7, 14, conf, "Core", "Web", "", "Check", "A", "B", "", "", "", "", 1, 0, 1, out none, out ret));
				Assert.Equal(PL.enumReturn.DuplicateRecord, ret);
				Assert.False(log.InsertPayment(7, 14, Unique("C"), "NoSuchType", "Web", "", "Check", "A", "B", "", "", "", "", 1, 0, 1, out none, out ret));
				Assert.Equal(PL.enumReturn.InvalidServiceType, ret);
				Assert.False(log.InsertPayment(7, 14, Unique("C"), "Core", "NoSuchPortal", "", "Check", "A", "B", "", "", "", "", 1, 0, 1, out none, out ret));
				Assert.Equal(PL.enumReturn.ParameterError, ret);
				Assert.Equal(0, none);
				PaymentList list;
				// An id with no row gives RecordsNotFound and an empty list, not null.
				log.GetPaymentItem(int.MaxValue, out list, out ret);
				Assert.Equal(PL.enumReturn.RecordsNotFound, ret);
				Assert.Empty(list);
			}
		});

		[Fact]
		public void ProcessorAndHostAnswersAreRecorded() => DayFirst(() =>
		{
			using (PL log = NewLog())
			{
				PL.enumReturn ret;
				int id = Add(log, "CreditCard", Unique("A"), 20);
				// The processor answer sets the approval code and flag and moves the step to
				// SentToHost; the host answer then sets Complete and its own response and flag.
				Assert.True(log.UpdatePaymentProcessor(id, "SentToHost", "0", "Approved", "AP1", "R9", true, "", false, out ret));
				Assert.True(log.UpdatePaymentHost(id, "Complete", "Posted", true, out ret));
				PaymentItem item = ReadOne(log, id);
				Assert.Equal("Complete", item.ProcessStep);
				Assert.Equal("AP1", item.ApprovalCode);
				Assert.True(item.ProcessorAppr);
				Assert.Equal("Posted", item.HostResponse);
				Assert.True(item.HostAppr);
				// Empty strings are not sent: the stored values stay.
				Assert.True(log.UpdatePaymentProcessor(id, "Complete", "", "", "", "", true, "", false, out ret));
				item = ReadOne(log, id);
				Assert.Equal("AP1", item.ApprovalCode);
				Assert.Equal("Posted", item.HostResponse);
				// The final false passed above clears HostAppr, even though the host response text
				// is kept.
				Assert.False(item.HostAppr);
				Assert.False(log.UpdatePaymentHost(int.MaxValue, "Complete", "x", true, out ret));
				Assert.Equal(PL.enumReturn.NoRecordToUpdate, ret);
				// An empty step with the last flag true is refused as ParameterError.
				Assert.False(log.UpdatePaymentProcessor(id, "", "", "", "", "", true, "", true, out ret));
				Assert.Equal(PL.enumReturn.ParameterError, ret);
			}
		});

		[Fact]
		public void ListsPaymentsByDatesAndType() => DayFirst(() =>
		{
			using (PL log = NewLog())
			{
				string type = Unique("T");
				int first = AddTwo(log, type);
				PaymentList list;
				PL.enumReturn ret;
				Assert.True(log.GetPaymentList(From, To, type, out list, out ret));
				Assert.Equal(PL.enumReturn.NoError, ret);
				Assert.Equal(2, list.Count);
				// Rows come back in insert order, and the log's PaymentList DataSet holds the same
				// two rows.
				Assert.Equal(first, list[0].LogPaymentID);
				Assert.Equal(2, log.PaymentList.Tables[0].Rows.Count);
				Assert.True(log.GetPaymentList(From, To, Unique("T"), out list, out ret));
				Assert.Equal(PL.enumReturn.RecordsNotFound, ret);
				// A From later than To gives ParameterError.
				log.GetPaymentList(To, From, type, out list, out ret);
				Assert.Equal(PL.enumReturn.ParameterError, ret);
			}
		});

		[Fact]
		public void ExportListFlagsRowsAndTheFlagCanBeCleared() => DayFirst(() =>
		{
			using (PL log = NewLog())
			{
				string type = Unique("T");
				int id = AddTwo(log, type);
				PaymentList list;
				PL.enumReturn ret;
				// With the last flag true, the call marks the rows as exported, yet the items it
				// returns still show Exported false. The following call with false then finds
				// none.
				Assert.True(log.GetPaymentsToBeExported(From, To, true, type, true, out list, out ret));
				Assert.Equal(PL.enumReturn.NoError, ret);
				Assert.Equal(2, list.Count);
				Assert.False(list[0].Exported);
				log.GetPaymentsToBeExported(From, To, true, type, false, out list, out ret);
				Assert.Equal(PL.enumReturn.RecordsNotFound, ret);
				Assert.True(ReadOne(log, id).Exported);
				// Clearing the flag makes that one payment listable again with the placeholder
				// export date. Setting it again stamps an export date within the last hour.
				Assert.True(log.UpdateExportedFlag(id, false, out ret));
				log.GetPaymentsToBeExported(From, To, true, type, false, out list, out ret);
				Assert.Single(list);
				Assert.Equal(new DateTime(1899, 12, 31), list[0].ExportDate);
				Assert.True(log.UpdateExportedFlag(id, true, out ret));
				Assert.True(ReadOne(log, id).ExportDate > DateTime.Now.AddHours(-1));
				// An id with no row gives NoRecordToUpdate.
				Assert.False(log.UpdateExportedFlag(int.MaxValue, true, out ret));
				Assert.Equal(PL.enumReturn.NoRecordToUpdate, ret);
			}
		});

		[Fact]
		public void TotalsAnAccountsPayments()
		{
			using (PL log = NewLog())
			{
				string acct = Unique("A");
				int approved = Add(log, "Check", acct, 10);
				Add(log, "Check", acct, 20);
				PL.enumReturn ret;
				// Only the first payment is host-approved. The full totals are 10+20=30 amount,
				// 1.5×2=3 surcharge and 33 total; with the approved-only flag they are 10, 1.5 and
				// 11.5.
				Assert.True(log.UpdatePaymentHost(approved, "Complete", "", true, out ret));
				double amount, surcharge, total;
				Assert.True(log.GetAccountPayments(acct, From, To, false, out amount, out surcharge, out total, out ret));
				Assert.Equal(PL.enumReturn.NoError, ret);
				Assert.Equal(new[] { 30.0, 3.0, 33.0 }, new[] { amount, surcharge, total });
				log.GetAccountPayments(acct, From, To, true, out amount, out surcharge, out total, out ret);
				Assert.Equal(new[] { 10.0, 1.5, 11.5 }, new[] { amount, surcharge, total });
				log.GetAccountPayments(Unique("A"), From, To, false, out amount, out surcharge, out total, out ret);
				Assert.Equal(PL.enumReturn.RecordsNotFound, ret);
				// An unknown account gives RecordsNotFound and zero totals.
				Assert.Equal(0, total);
			}
		}
	}
}
