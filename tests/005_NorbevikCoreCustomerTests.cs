/*
 * Runs CustomerMain: it adds and changes customers by account, reads them back, deletes them, and
 * checks the account and required-field rules. Accounts are "A" plus 20 hex digits of a GUID, so
 * tests never share a customer.
 */
using System;
using System.Collections;
using System.Linq;
using Norbevik.Core.Customer;
using Xunit;

namespace Norbevik.Tests
{
	public class Part005CustomerTests
	{
		static CustomerMain NewCustomerMain()
		{
			CustomerMain.enumReturn ret;
			var cm = new CustomerMain(42, out ret);
			Assert.Equal(CustomerMain.enumReturn.NoError, ret);
			return cm;
		}

		static string NewAccount() { return "A" + Guid.NewGuid().ToString("N").Substring(0, 20); }

		// Adds a customer with a fresh account; returns the account.
		static string AddCustomer(CustomerMain cm)
		{
			CustomerMain.enumReturn ret;
			SortedList sl;
			string account = NewAccount();
			Assert.True(cm.UpdateCustomer(account, "1234", "PC1", "BOX 9", "5550100", out sl, out ret));
			Assert.Equal(CustomerMain.enumReturn.NoError, ret);
			return account;
		}

		[Fact]
		public void UpdateAddsThenChangesACustomerAndGetReadsIt()
		{
			using (CustomerMain cm = NewCustomerMain())
			{
				CustomerMain.enumReturn ret;
				SortedList sl;
				string account = AddCustomer(cm);
				// The account and phone are padded with spaces. The test expects them trimmed: the
				// padded account updates the same customer, and the phone is stored as "5550199".
				Assert.True(cm.UpdateCustomer(" " + account + " ", "9876", "PC1", "BOX 9", "5550199 ", out sl, out ret));
				Assert.True(cm.GetCustomer(account, out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.NoError, ret);
				// The values are read back from the SortedList by key, in the order account, PIN,
				// PO code, PO box and phone.
				Assert.Equal(new object[] { account, "9876", "PC1", "BOX 9", "5550199" },
					new[] { "Account", "CustomerPIN", "POCode", "POBox", "CustomerPhone" }.Select(k => sl[k].ToString()));
			}
		}

		[Fact]
		public void DeleteRemovesACustomer()
		{
			using (CustomerMain cm = NewCustomerMain())
			{
				CustomerMain.enumReturn ret;
				SortedList sl;
				string account = AddCustomer(cm);
				Assert.True(cm.DeleteCustomer(account, out ret));
				Assert.Equal(CustomerMain.enumReturn.NoError, ret);
				// A second delete finds no customer and gives AccountIncorrect. A read then fails
				// the same way and leaves the list null.
				Assert.False(cm.DeleteCustomer(account, out ret));
				Assert.Equal(CustomerMain.enumReturn.AccountIncorrect, ret);
				Assert.False(cm.GetCustomer(account, out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.AccountIncorrect, ret);
				Assert.Null(sl);
			}
		}

		[Fact]
		public void AccountAndFieldChecks()
		{
			CustomerMain.enumReturn ret;
			SortedList sl;
			using (CustomerMain cm = NewCustomerMain())
			{
				// An account of only a space counts as missing and gives AccountRequired.
				Assert.False(cm.GetCustomer(" ", out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.AccountRequired, ret);
				Assert.False(cm.DeleteCustomer("", out ret));
				Assert.Equal(CustomerMain.enumReturn.AccountRequired, ret);
				// A null PIN is refused with PINRequired, and a null phone with
				// CustomerPhoneRequired.
				Assert.False(cm.UpdateCustomer(NewAccount(), null, "2", "3", "4", out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.PINRequired, ret);
				Assert.False(cm.UpdateCustomer(NewAccount(), "1", "2", "3", null, out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.CustomerPhoneRequired, ret);
				// Blank required fields are refused as missing ones.
				Assert.False(cm.UpdateCustomer(NewAccount(), "1", " ", "3", "4", out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.POCodeRequired, ret);
				Assert.False(cm.UpdateCustomer(NewAccount(), "1", "2", "", "4", out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.POBoxRequired, ret);
			}
			// Without a session there is no log: an error still comes back as Unknown.
			using (var cm = new CustomerMain(0, out ret))
			{
				Assert.Equal(CustomerMain.enumReturn.RequiredSessionIDNotSupplied, ret);
				Assert.False(cm.GetCustomer(null, out sl, out ret));
				Assert.Equal(CustomerMain.enumReturn.Unknown, ret);
			}
		}
	}
}
