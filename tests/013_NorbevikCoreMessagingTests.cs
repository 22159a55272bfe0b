/*
 * Checks MessagingMain's file paths under the configured root. It also covers storing a message
 * under a log entry's confirmation number, appending details, changing delete dates, and mapping
 * each refusal to its enumReturn code. Every MessagingMain comes from New, which first writes the
 * root config item. Messages come from Store, which logs a new entry and adds a message against
 * its LogIdentifier. One test replaces the config with a list lacking the root and puts it back in
 * a finally block.
 */
using System;
using System.Collections;
using System.Data;
using Norbevik.Core.Config;
using Norbevik.Core.DataManager;
using Norbevik.Core.Messaging;
using Xunit;

namespace Norbevik.Tests
{
	public class Part013MessagingTests
	{
		/// <summary>
		/// The root ends in a space, and the paths checked below lack it, so the root is expected
		/// to be trimmed.
		/// </summary>
		const string Root = @"C:\Msgs\ ";

		/// <summary>
		/// With null, writes Root as the "Message Root Path" item; otherwise stores the given
		/// object under the item name "1". cr's text becomes the assertion message on failure.
		/// </summary>
		static void SetRoot(object whole)
		{
			ConfigMain.enumReturn cr;
			using (var config = new ConfigMain(7, out cr))
				Assert.True(whole == null
					? config.UpdateConfig("*Global", "Core", "Messaging", "Message Root Path", Root, out cr)
					: config.UpdateConfig("*Global", "Core", "Messaging", "1", whole, out cr), cr.ToString());
		}

		static MessagingMain New(string serviceType = "Core")
		{
			SetRoot(null);
			MessagingMain.enumReturn ret;
			var m = new MessagingMain(7, serviceType, out ret);
			Assert.Equal(MessagingMain.enumReturn.NoError, ret);
			return m;
		}

		static string U() { return Guid.NewGuid().ToString("N"); }

		// A log entry holding a new confirmation number, and a message stored under it.
		static int Store(MessagingMain m, string conf, string file, string primary)
		{
			Log.enumReturn lr;
			using (var log = new Log(out lr))
			{
				Assert.True(log.LogStat(7, Log.LogStatEnum.Activity, "Core", "message", conf, out lr));
				MessagingMain.enumReturn ret;
				// Clears values left from an earlier message, so each stored message carries only
				// Room and Phone.
				m.ResetValues();
				m.AddValue("Room", "12");
				m.AddValue("Phone", "555");
				// The message's delete date is 30 days ahead. AddMessage gives no id back, so the
				// id is then looked up by confirmation number.
				Assert.True(m.AddMessage(log.LogIdentifier, "Voice", "Caller", file, primary, DateTime.Today.AddDays(30), out ret));
				Assert.Equal(MessagingMain.enumReturn.NoError, ret);
			}
			string name; int id; MessagingMain.enumReturn r;
			Assert.True(m.GetMessage(conf, out name, out id, out r));
			return id;
		}

		[Fact]
		public void FileNameUnderTheTrimmedRoot()
		{
			using (var m = New())
			{
				Assert.Equal(7, m.SessionID);
				// MessageRoot joins the trimmed root, the service type and the message type, each
				// followed by a backslash.
				Assert.Equal(@"C:\Msgs\Core\Voice\", m.MessageRoot("Core", "Voice"));
				Assert.Equal(".wav", m.MessageExt);
				string path; MessagingMain.enumReturn ret;
				Assert.True(m.GetFileName("Core", "Voice", out path, out ret));
				Assert.Equal(MessagingMain.enumReturn.NoError, ret);
				Assert.StartsWith(@"C:\Msgs\Core\Voice\", path);
				Assert.EndsWith(".wav", path);
				// The longer length proves a non-empty generated name sits between the folder and
				// the extension.
				Assert.True(path.Length > @"C:\Msgs\Core\Voice\.wav".Length);
			}
		}

		[Fact]
		public void StoredMessageIsFoundByConfirmationNumber()
		{
			using (var m = New())
			{
				string conf = "C" + U(), file = "f" + U();
				int id = Store(m, conf, file, "p" + U());
				Assert.True(id > 0);
				string name; MessagingMain.enumReturn ret;
				Assert.True(m.GetMessage(conf, out name, out ret));
				Assert.Equal(MessagingMain.enumReturn.NoError, ret);
				Assert.Equal(file, name);

				// An unknown confirmation number still returns true, with NoRecordsFound and an
				// empty name.
				Assert.True(m.GetMessage("none" + U(), out name, out ret));
				Assert.Equal(MessagingMain.enumReturn.NoRecordsFound, ret);
				Assert.Equal("", name);
			}
		}

		[Fact]
		public void AppendAndNewDeleteDateShowInTheListByPrimaryValue()
		{
			using (var m = New())
			{
				string primary = "p" + U();
				int id = Store(m, "C" + U(), "f" + U(), primary);
				MessagingMain.enumReturn ret;
				Assert.True(m.MessageAppend(id, "Floor", "3", out ret));
				Assert.Equal(MessagingMain.enumReturn.NoError, ret);
				var when = new DateTime(2031, 1, 2, 3, 4, 5);
				Assert.True(m.UpdateMessageTargetDeleteDate(id, when, out ret));

				DataSet ds;
				// The rows are looked up by primary value, and "Voice" is the column that carries
				// that value in the returned row.
				Assert.True(m.GetMessage(primary, "Voice", out ds, out ret));
				Assert.Equal("AllMessages", ds.DataSetName);
				DataRow row = ds.Tables[0].Rows[0];
				Assert.Equal(1, ds.Tables[0].Rows.Count);
				Assert.Equal(id, Convert.ToInt32(row["MessageID"]));
				Assert.Equal(when, (DateTime)row["TargetDeleteDate"]);
				// Room and Phone come from Store, Floor from MessageAppend, and the Voice column
				// holds the primary value.
				Assert.Equal(new object[] { "12", "555", "3", primary },
					new[] { row["Room"], row["Phone"], row["Floor"], row["Voice"] });

				// An unknown primary value yields a table with no rows rather than false.
				Assert.True(m.GetMessage("none" + U(), "Voice", out ds, out ret));
				Assert.Equal(0, ds.Tables[0].Rows.Count);
				Assert.False(m.UpdateMessageTargetDeleteDate(-1, when, out ret));
			}
		}

		[Fact]
		public void ProcedureCodesAreMapped()
		{
			using (var m = New())
			{
				string file = "f" + U();
				int id = Store(m, "C" + U(), file, "p" + U());
				MessagingMain.enumReturn ret;
				// Appending a detail name the message already has fails with
				// MessageDetailInsertFailed; an unknown message id fails with InvalidMessageID.
				Assert.False(m.MessageAppend(id, "Room", "13", out ret));
				Assert.Equal(MessagingMain.enumReturn.MessageDetailInsertFailed, ret);
				Assert.False(m.MessageAppend(-1, "Room", "13", out ret));
				Assert.Equal(MessagingMain.enumReturn.InvalidMessageID, ret);

				// Reusing a stored file name gives MessageDetailRecordAlreadyExist. An empty file
				// name gives InvalidAttachmentID, and an unknown message type gives
				// InvalidMessageType.
				Assert.False(m.AddMessage(0, "Voice", "d", file, "p", DateTime.Today, out ret));
				Assert.Equal(MessagingMain.enumReturn.MessageDetailRecordAlreadyExist, ret);
				Assert.False(m.AddMessage(0, "Voice", "d", "", "p", DateTime.Today, out ret));
				Assert.Equal(MessagingMain.enumReturn.InvalidAttachmentID, ret);
				Assert.False(m.AddMessage(0, "Fax" + U(), "d", "f" + U(), "p", DateTime.Today, out ret));
				Assert.Equal(MessagingMain.enumReturn.InvalidMessageType, ret);
			}
			// Building with an unknown service type succeeds; the refusal InvalidServiceType only
			// comes at AddMessage.
			using (var m = New("NoSuchService"))
			{
				MessagingMain.enumReturn ret;
				Assert.False(m.AddMessage(0, "Voice", "d", "f" + U(), "p", DateTime.Today, out ret));
				Assert.Equal(MessagingMain.enumReturn.InvalidServiceType, ret);
			}
		}

		[Fact]
		public void MissingRootPathIsReportedNotThrown()
		{
			// With a list lacking the root, the constructor reports
			// ReqConfigItemRootDirectoryNotFound instead of throwing; the finally block restores
			// Root for the other tests.
			SetRoot(new SortedList { { "Other", "x" } });
			try
			{
				MessagingMain.enumReturn ret;
				using (var m = new MessagingMain(7, "Core", out ret))
					Assert.Equal(MessagingMain.enumReturn.ReqConfigItemRootDirectoryNotFound, ret);
			}
			finally
			{
				SetRoot(null);
			}
		}
	}
}
