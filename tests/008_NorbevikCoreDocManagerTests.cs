/*
 * Tests DocMain, which maps a service type, a display name and a language to a file name and
 * extension under a configured document root. New writes the root setting before each construction
 * and checks BasePath, so every test starts from a known root. xUnit creates a new instance for
 * each test, so st is a fresh service type per test and keeps the registrations of different tests
 * apart. Return codes from all calls land in the shared ret field.
 */
using System;
using System.Data;
using Norbevik.Core.Config;
using Norbevik.Core.DocManager;
using Xunit;

namespace Norbevik.Tests
{
	public class Part008DocManagerTests
	{
		DocMain.enumReturn ret;
		readonly string st = "S" + Guid.NewGuid().ToString("N").Substring(0, 12);

		DocMain New(string language = null)
		{
			// Trailing backslashes and spaces are trimmed from the root.
			ConfigRows.Set("*Global", "Core", "DocManager", "Document Root Path", "/srv/docs\\ ");
			// A null language uses the constructor without one; an empty language given to the
			// other constructor reads back as English, as EachLanguageHasItsOwnRegistry shows.
			var docs = language == null ? new DocMain(1, out ret) : new DocMain(1, language, out ret);
			Assert.Equal(DocMain.enumReturn.NoError, ret);
			Assert.Equal("/srv/docs", docs.BasePath);
			return docs;
		}

		[Fact]
		public void RegistersResolvesAndReplacesADocument()
		{
			using (DocMain docs = New())
			{
				string path;
				// The display name is stored with spaces and found without them, so UpdateDocument
				// trims it.
				Assert.True(docs.UpdateDocument(st, " Form A ", "forma", "pdf", out ret));
				Assert.True(docs.GetDocument(st, "Form A", out path, out ret));
				// The path joins BasePath, the service type and the file name with its extension
				// by backslashes.
				Assert.Equal("/srv/docs\\" + st + "\\forma.pdf", path);
				// Registering the same name again replaces its file.
				Assert.True(docs.UpdateDocument(st, "Form A", "formb", "doc", out ret));
				DataRow row;
				Assert.True(docs.GetDocument(st, "Form A", out row, out ret));
				Assert.Equal("formb", row["FileName"]);
				// With no language given, the registration is stored as English.
				Assert.Equal("English", row["DocLanguage"]);
			}
		}

		[Fact]
		public void EachLanguageHasItsOwnRegistry()
		{
			using (DocMain english = New(""), french = New("French"))
			{
				Assert.Equal("English", english.Language);
				string path;
				Assert.True(french.UpdateDocument(st, "Form A", "formfr", "pdf", out ret));
				// A French registration is not visible to the English instance, which reports
				// NoItems.
				Assert.False(english.GetDocument(st, "Form A", out path, out ret));
				Assert.Equal(DocMain.enumReturn.NoItems, ret);
				Assert.True(french.GetDocument(st, "Form A", out path, out ret));
				Assert.EndsWith("formfr.pdf", path);
			}
		}

		[Fact]
		public void DeletesARegistration()
		{
			using (DocMain docs = New())
			{
				DataRow row;
				Assert.True(docs.UpdateDocument(st, "Form A", "forma", "pdf", out ret));
				Assert.True(docs.DeleteDocument(st, "Form A", out ret));
				Assert.False(docs.GetDocument(st, "Form A", out row, out ret));
				Assert.Equal(DocMain.enumReturn.NoItems, ret);
				Assert.Null(row);
				// Deleting what is not there is no error.
				Assert.True(docs.DeleteDocument(st, "Form A", out ret));
			}
		}

		[Fact]
		public void ListsAServiceTypesDocuments()
		{
			using (DocMain docs = New())
			{
				DataSet list;
				Assert.True(docs.UpdateDocument(st, "Form A", "forma", "pdf", out ret));
				Assert.True(docs.UpdateDocument(st, "Form B", "formb", "pdf", out ret));
				Assert.True(docs.ListDocuments(st, out list, out ret));
				Assert.Equal(2, list.Tables[0].Rows.Count);
				// An unknown service type is no error: the call succeeds with an empty table.
				Assert.True(docs.ListDocuments(st + "x", out list, out ret));
				Assert.Empty(list.Tables[0].Rows);
			}
		}

		[Fact]
		public void GivesAUniqueTemporaryFilePath()
		{
			using (DocMain docs = New())
			{
				string first, second;
				Assert.True(docs.GetTempFileName("pdf", out first, out ret));
				// Temporary files go into a Temp folder under the root and keep the given
				// extension.
				Assert.Matches(@"^/srv/docs\\Temp\\.+\.pdf$", first);
				Assert.True(docs.GetTempFileName("", out second, out ret));
				// An empty extension falls back to .TMP.
				Assert.EndsWith(".TMP", second);
				// Once the extensions are stripped, the two calls still give different names.
				Assert.NotEqual(first.Replace(".pdf", ""), second.Replace(".TMP", ""));
			}
		}

		[Fact]
		public void TemporaryFilePathLeavesNoConnectionOpen()
		{
			using (DocMain docs = New())
			{
				string path;
				Assert.True(docs.GetTempFileName("pdf", out path, out ret));
				Assert.Null(Part017ReportDeliveryTests.Connection(docs));
			}
		}

		[Fact]
		public void RefusesEmptyOrNullInputsWithTheLastCheckThatFails()
		{
			using (DocMain docs = New())
			{
				string path;
				DataSet list;
				// Both arguments are blank, yet the code names the display name, the later of the
				// two checks.
				Assert.False(docs.GetDocument(" ", "", out path, out ret));
				Assert.Equal(DocMain.enumReturn.InvalidDisplayName, ret);
				// The blank extension is reported here, not the empty service type.
				Assert.False(docs.UpdateDocument("", "x", "a", " ", out ret));
				Assert.Equal(DocMain.enumReturn.InvalidFileInfo, ret);
				Assert.False(docs.ListDocuments("", out list, out ret));
				Assert.Equal(DocMain.enumReturn.InvalidServiceType, ret);
				// A null display name yields Unknown rather than InvalidDisplayName.
				Assert.False(docs.DeleteDocument(st, null, out ret));
				Assert.Equal(DocMain.enumReturn.Unknown, ret);
			}
		}

		[Fact]
		public void ReportsAMissingDocumentRoot()
		{
			ConfigMain.enumReturn cret;
			// Makes sure the root setting exists before the whole DocManager group is deleted.
			New().Dispose();
			using (var config = new ConfigMain(1, out cret))
				Assert.True(config.DeleteConfig("*Global", "Core", "DocManager", out cret));
			try
			{
				using (var docs = new DocMain(1, out ret))
				{
					Assert.Equal(DocMain.enumReturn.ReqConfigItemRootDirectoryNotFound, ret);
					// Without the setting the constructor still returns an instance, but BasePath
					// is empty.
					Assert.Equal("", docs.BasePath);
				}
			}
			finally
			{
				// Writes the root back even when an assertion above fails.
				New().Dispose();
			}
		}
	}
}
