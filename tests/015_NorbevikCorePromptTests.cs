/*
 * Tests the prompt layer. P holds PromptStruct entries in memory, while PromptData stores prompts
 * per service type and finds them by name, number, category or language. New writes the
 * PromptFileRoot config before each PromptData is built. Each test uses a fresh service type, so
 * only its own prompts are listed. Paths follow service\language\category\name.wav; the
 * single-prompt lookups join them to the root, and category lists keep them relative.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Norbevik.Core.Config;
using Norbevik.Core.Prompt;
using Xunit;
using P = Norbevik.Core.Prompt.Prompt;

namespace Norbevik.Tests
{
	public class Part015PromptTests
	{
		const string Root = "/var/tmp/norbevik-prompts";

		/// <summary>
		/// The config is written with session 5 whatever session is asked for, so New(0) still has
		/// the root in place.
		/// </summary>
		static PromptData New(int session = 5)
		{
			ConfigMain.enumReturn cr;
			using (var config = new ConfigMain(5, out cr))
				Assert.True(config.UpdateConfig("*Global", "Core", "Prompt", "PromptFileRoot", Root, out cr), cr.ToString());
			PromptData.enumReturn ret;
			var data = new PromptData(session, out ret);
			Assert.Equal(PromptData.enumReturn.NoError, ret);
			return data;
		}

		/// <summary>
		/// "S" plus 20 hex characters of a GUID gives a 21-character service type unique to the
		/// test.
		/// </summary>
		static string Svc() { return "S" + Guid.NewGuid().ToString("N").Substring(0, 20); }

		/// <summary>
		/// FilePath follows the same service\language\category\name.wav layout that AddPrompt
		/// builds in PromptListInMemory.
		/// </summary>
		static P.PromptStruct Struct(string svc, string name, string number)
		{
			return new P.PromptStruct { ServiceType = svc, Category = "Menu", Language = "en", Name = name,
				Text = name + " text", Phonetic = "", Number = number, FilePath = svc + @"\en\Menu\" + name + ".wav" };
		}

		[Fact]
		public void PromptListInMemory()
		{
			var list = new P(5);
			P.enumReturn ret;
			// The path is built from service type, language, category and name: "IVR", "en",
			// "Menu" and "Hi" give IVR\en\Menu\Hi.wav.
			Assert.True(list.AddPrompt("Hi", "Hello", "7", "Menu", "en", "IVR", 3, out ret));
			Assert.Equal(P.enumReturn.NoError, ret);
			Assert.True(list.AddPrompt(Struct("IVR", "Bye", "8")));
			Assert.Equal(2, list.Prompts.Count);
			Assert.Equal(@"IVR\en\Menu\Hi.wav", ((P.PromptStruct)list.Prompts[0]).FilePath);
			list.PromptsReset();
			Assert.Empty(list.Prompts);
			list.Dispose();
		}

		[Fact]
		public void AddedPromptIsFoundByNameAndNumberUnderTheRoot()
		{
			string svc = Svc();
			using (var data = New())
			{
				PromptData.enumReturn ret;
				Assert.True(data.AddPrompt(0, svc, "Menu", "Hi", "Hello", "hi", "41", "en", true, out ret));
				Assert.Equal(Root, data.PromptFileRoot);
				// The expected path is the root joined by Path.Combine to the relative layout.
				string expected = Path.Combine(Root, svc + @"\en\Menu\Hi.wav"), path;

				P.PromptStruct p;
				Assert.True(data.GetPromptByName(svc, "en", "Hi", "Menu", out p, out ret));
				Assert.Equal(PromptData.enumReturn.NoError, ret);
				Assert.Equal(new[] { expected, "Hello", "hi", "41", "Menu", "en" },
					new[] { p.FilePath, p.Text, p.Phonetic, p.Number, p.Category, p.Language });
				Assert.True(data.GetPromptByName(svc, "en", "Hi", "Menu", out path, out ret));
				Assert.Equal(expected, path);
				Assert.True(data.GetPromptByNumber(svc, "41", out path, out ret));
				Assert.Equal(expected, path);
				P.PromptStruct byNumber;
				Assert.True(data.GetPromptByNumber(svc, "41", out byNumber, out ret));
				// Both number lookups agree with the name lookup on PromptID, so name and number
				// lead to one prompt.
				Assert.Equal(p.PromptID, byNumber.PromptID);

				// A missing name still returns true, with NoRecords.
				Assert.True(data.GetPromptByName(svc, "en", "None", "Menu", out path, out ret));
				Assert.Equal(PromptData.enumReturn.NoRecords, ret);
			}
		}

		[Fact]
		public void EveryPromptOfAListIsAddedAndListed()
		{
			string svc = Svc();
			using (var data = New())
			{
				PromptData.enumReturn ret;
				Assert.True(data.AddPrompt(new ArrayList { Struct(svc, "A", "10"), Struct(svc, "B", "11") }, out ret));
				Assert.Equal(PromptData.enumReturn.NoError, ret);

				ArrayList prompts;
				Assert.True(data.GetPromptsByCategory(svc, "en", "Menu", out prompts, out ret));
				Assert.Equal(2, prompts.Count);
				// Category lists keep the relative path, without the root, in the order the
				// prompts were added.
				Assert.Equal(svc + @"\en\Menu\B.wav", ((P.PromptStruct)prompts[1]).FilePath);
				Assert.Equal(2, data.Prompts.Tables[0].Rows.Count);

				DataSet ds;
				Assert.True(data.GetPromptsByLanguage(svc, "en", out ds, out ret));
				Assert.Equal(2, ds.Tables[0].Rows.Count);
				// A third argument that matches no category gives an empty table, not false.
				Assert.True(data.GetPromptsByLanguage(svc, "en", "Other", out ds, out ret));
				Assert.Equal(0, ds.Tables[0].Rows.Count);

				Assert.True(data.GetCategories(svc, out ret));
				Assert.Equal("Menu", data.Categories.Tables[0].Rows[0][0]);
				Assert.True(data.GetLanguages(svc, out ds, out ret));
				Assert.Equal("en", ds.Tables[0].Rows[0][0]);
				Assert.True(data.GetServiceTypes(out ret));
				Assert.Contains(data.ServiceTypes.Tables[0].Rows.Cast<DataRow>(), r => (string)r["Description"] == "Core");

				string next;
				// After numbers 10 and 11 are used, the next number is "12".
				Assert.True(data.GetNextPromptNumber(svc, out next, out ret));
				Assert.Equal("12", next);
			}
		}

		[Fact]
		public void AListWithAFailedPromptIsNotReportedAsAdded()
		{
			string svc = Svc();
			using (var data = New())
			{
				PromptData.enumReturn ret;
				P.PromptStruct gone = Struct(svc, "Gone", "20");
				// This prompt carries the largest int as its PromptID; the batch reports
				// InsertOfNewRecordFailed for it, yet B is still stored.
				gone.PromptID = int.MaxValue;
				Assert.False(data.AddPrompt(new ArrayList { gone, Struct(svc, "B", "21") }, out ret));
				Assert.Equal(PromptData.enumReturn.InsertOfNewRecordFailed, ret);
				// A null number makes the batch report false with Unknown, yet D is stored. A
				// batch is refused if any entry fails, but the other entries still go in.
				P.PromptStruct noNumber = Struct(svc, "C", null);
				Assert.False(data.AddPrompt(new ArrayList { noNumber, Struct(svc, "D", "22") }, out ret));
				Assert.Equal(PromptData.enumReturn.Unknown, ret);

				ArrayList prompts;
				Assert.True(data.GetPromptsByCategory(svc, "en", "Menu", out prompts, out ret));
				// Sorted before comparing, so the order of the stored prompts does not matter.
				Assert.Equal(new[] { "B", "D" }, prompts.Cast<P.PromptStruct>().Select(p => p.Name).OrderBy(n => n));
			}
		}

		[Fact]
		public void RenameDeleteAndMissingFile()
		{
			string svc = Svc();
			using (var data = New())
			{
				PromptData.enumReturn ret;
				P.PromptStruct p;
				Assert.True(data.AddPrompt(0, svc, "Menu", "Old", "t", "", "1", "en", out ret));
				// After the rename, a second rename of "Old" finds nothing and fails with
				// DataMainError.
				Assert.True(data.UpdatePromptName(svc, "Menu", "Old", "New", out ret));
				Assert.True(data.GetPromptByName(svc, "en", "New", "Menu", out p, out ret));
				Assert.Equal(PromptData.enumReturn.NoError, ret);
				Assert.False(data.UpdatePromptName(svc, "Menu", "Old", "New", out ret));
				Assert.Equal(PromptData.enumReturn.DataMainError, ret);

				Assert.True(data.DeletePrompt(p.PromptID, out ret));
				// Deleting the same prompt a second time fails, reporting InsertOfNewRecordFailed.
				Assert.False(data.DeletePrompt(p.PromptID, out ret));
				Assert.Equal(PromptData.enumReturn.InsertOfNewRecordFailed, ret);

				// AddMissingFile accepts a file path for a prompt that was never added.
				Assert.True(data.AddMissingFile(svc, svc + @"\en\Menu\Gone.wav", "Menu", "Gone", "en", out ret));
			}
		}

		[Fact]
		public void DisPromptResolvesToItsNumbers()
		{
			string dis = Guid.NewGuid().ToString("N").Substring(0, 16);
			// Two rows under one random key; GetDISPrompts returns their numbers in the order
			// checked below.
			Db.Sql("INSERT INTO PromptDIS VALUES (@p0, 1, '101'), (@p0, 2, '102')", dis);
			using (var data = New())
			{
				string[] numbers; PromptData.enumReturn ret;
				Assert.True(data.GetDISPrompts(dis, out numbers, out ret));
				Assert.Equal(new[] { "101", "102" }, numbers);
				// An unknown key still returns true, with an empty array.
				Assert.True(data.GetDISPrompts("none", out numbers, out ret));
				Assert.Empty(numbers);
			}
		}

		[Fact]
		public void BadInputIsRefused()
		{
			string svc = Svc();
			using (var data = New())
			{
				PromptData.enumReturn ret;
				// A name containing '/' is refused as InvalidFileName.
				Assert.False(data.AddPrompt(0, svc, "Menu", "a/b", "t", "", "1", "en", out ret));
				Assert.Equal(PromptData.enumReturn.InvalidFileName, ret);
				string path;
				// An empty name, or an empty number, gives ReqPropertyNotSet.
				Assert.False(data.GetPromptByName(svc, "en", "", "Menu", out path, out ret));
				Assert.Equal(PromptData.enumReturn.ReqPropertyNotSet, ret);
				Assert.False(data.GetPromptByNumber(svc, "", out path, out ret));
				Assert.Equal(PromptData.enumReturn.ReqPropertyNotSet, ret);
			}
			// With session 0 the constructor still reports NoError, and the refusal SessionInvalid
			// only comes at GetCategories.
			using (var data = New(0))
			{
				PromptData.enumReturn ret;
				Assert.False(data.GetCategories(svc, out ret));
				Assert.Equal(PromptData.enumReturn.SessionInvalid, ret);
			}
		}
	}
}
