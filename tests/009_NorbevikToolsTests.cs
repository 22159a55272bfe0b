/*
 * Tests InlineEmailer, which reads mail settings from configuration for a service type, scope and
 * machine, fills the body template from tag values, sends through SMTP and bills the send. It also
 * tests ralmefenInlineEmailLog, which writes billing rows itself. Configure stores the settings,
 * Items builds the tag list, SendThroughSmtp runs a local SMTP server around one send and returns
 * what it printed, and Billed reads back the billing rows. Scope and customer are fresh for each
 * test instance, so Billed never sees rows from other tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Norbevik.Tools;
using Xunit;

namespace Norbevik.Tests
{
	public class Part009InlineEmailerTests
	{
		const string St = "InlineEmailer";
		readonly string scope = "S" + Guid.NewGuid().ToString("N").Substring(0, 12);
		readonly string customer = "C" + Guid.NewGuid().ToString("N").Substring(0, 12);
		ralmefenInlineEmailLog.enumReturn ret;

		void Configure(string machine)
		{
			// Data1 names the tag whose value is billed; the other settings feed the headers, the
			// body template and the server connection.
			foreach (var kv in new Dictionary<string, string> {
				{ "ToAddress1", "to@example.org" }, { "CcAddress", "cc@example.org" }, { "FromAddress", "from@example.org" },
				{ "Subject", "Your order" }, { "Body", "Dear {name}, order {order} is ready." },
				{ "SmtpServer", "127.0.0.1" }, { "SmtpAuthenticate", "False" }, { "Data1", "order" } })
				ConfigRows.Set(machine, St, scope, kv.Key, kv.Value);
		}

		static List<InlineEmailData> Items(params string[] tagValues)
		{
			var items = new List<InlineEmailData>();
			// Arguments come in tag-value pairs: Items("name", "Ann", "order", "42") makes two
			// items, and an odd count throws at the missing value.
			for (int i = 0; i < tagValues.Length; i += 2)
				items.Add(new InlineEmailData(tagValues[i], tagValues[i + 1]));
			return items;
		}

		// The billing rows of this test's customer: Data1, Data2 of each.
		List<string> Billed()
		{
			// Each row becomes type|Data1|Data2; CONCAT_WS skips NULLs, so a missing Data2 gives
			// scope|42, while an empty one keeps the trailing bar.
			object rows = Db.Sql("SELECT GROUP_CONCAT(CONCAT_WS('|', InlineEmailType, Data1, Data2) SEPARATOR '\n') FROM InlineEmailLog WHERE CustomerID = @p0", customer);
			// With no rows GROUP_CONCAT yields NULL, which is not a string, so the list is empty.
			return rows is string ? new List<string>(((string)rows).Split('\n')) : new List<string>();
		}

		// Debian's aiosmtpd on 127.0.0.1:25; its default handler prints each message it receives.
		static string SendThroughSmtp(Func<bool> send)
		{
			// -u keeps the output unbuffered, so each printed message reaches the pipe before the
			// process is killed.
			var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:25")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			try
			{
				// Polls the port up to 51 times, 100 ms apart, and rethrows the last
				// SocketException if the server never starts listening.
				for (int i = 0; ; i++)
				{
					try { new TcpClient("127.0.0.1", 25).Close(); break; }
					catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); }
				}
				Assert.True(send());
			}
			finally
			{
				// Killed in finally so the server never outlives the test; its output is read to
				// the end only after that.
				smtp.Kill();
			}
			return smtp.StandardOutput.ReadToEnd();
		}

		[Fact]
		public void SendsTheTemplatedMailAndBillsIt()
		{
			Configure(Environment.MachineName);
			using (var mailer = new InlineEmailer(1, St, scope))
			{
				Assert.Equal("127.0.0.1", mailer.SmtpServer);
				Assert.False(mailer.SmtpAuthenticate);
				string received = SendThroughSmtp(() => mailer.SendMail(customer, Items("name", "Ann", "order", "42")));
				// Both placeholders in the body were replaced from the items.
				Assert.Contains("Dear Ann, order 42 is ready.", received);
				Assert.Contains("Subject: Your order", received);
				Assert.Contains("cc@example.org", received);
			}
			// Only the config's Data tags are billed.
			Assert.Equal(new[] { scope + "|42" }, Billed());
		}

		[Fact]
		public void LoadsANamedMachinesSettingsAndFailsLaterWhenSomeAreMissing()
		{
			string machine = "M" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Configure(machine);
			using (var mailer = new InlineEmailer(1, St, scope, machine))
			{
				Assert.Equal("to@example.org", mailer.ToAddress1);
				// An address missing from the config reads as an empty string.
				Assert.Equal("", mailer.ToAddress2);
			}
			// SmtpAuthenticate is required: none at all throws.
			Assert.Throws<FormatException>(() => new InlineEmailer(1, St, scope, machine + "x"));
			// With it but without the addresses, the mailer is built and the send fails.
			ConfigRows.Set(machine + "y", St, scope, "SmtpAuthenticate", "false");
			using (var mailer = new InlineEmailer(1, St, scope, machine + "y"))
				Assert.False(mailer.SendMail(customer, Items("order", "1")));
			Assert.Empty(Billed());
		}

		[Fact]
		public void WritesABillingRowAndMapsTheProceduresCodes()
		{
			using (var log = new ralmefenInlineEmailLog())
			{
				// The null value of tag b is stored as an empty Data2, which gives the trailing
				// bar in scope|1|.
				Assert.True(log.LogInlineEmail(St, scope, customer, Items("a", "1", "b", null), out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.NoError, ret);
				Assert.Equal(new[] { scope + "|1|" }, Billed());
				Assert.False(log.LogInlineEmail(St, scope, "", Items(), out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.InvalidInputParams, ret);
				Assert.False(log.LogInlineEmail("NoSuchService", scope, customer, Items(), out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.InvalidServiceType, ret);
				// A 150-character scope is too long to insert and comes back as InsertError.
				Assert.False(log.LogInlineEmail(St, new string('x', 150), customer, Items(), out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.InsertError, ret);
				// Eleven tag pairs, one more than the log accepts.
				var eleven = Enumerable.Range(0, 11).SelectMany(i => new[] { "t" + i, "v" }).ToArray();
				Assert.False(log.LogInlineEmail(St, scope, customer, Items(eleven), out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.TooManyDataItems, ret);
			}
		}

		[Fact]
		public void NoItemListIsNotReportedAsBilled()
		{
			using (var log = new ralmefenInlineEmailLog())
			{
				// A null item list fails with Unknown and writes no row.
				Assert.False(log.LogInlineEmail(St, scope, customer, null, out ret));
				Assert.Equal(ralmefenInlineEmailLog.enumReturn.Unknown, ret);
			}
			Assert.Empty(Billed());
		}
	}
}
