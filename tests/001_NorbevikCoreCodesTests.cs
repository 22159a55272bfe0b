/*
 * Runs CodeTranslation against the live code tables. Each test first writes the CodeFileRoot
 * config value and then builds an instance. It seeds codes under a random record type so that its
 * rows never mix with those of other tests or earlier runs. It then checks lookups, lists, data
 * sets, updates, deletes and link removal. Seed links a main code M to one prerequisite Q and one
 * combination K, and AssertSets holds the shape that both the by-code and the by-IVR lookups must
 * return for M. Unknown keys come back as true with an empty item, while failing requests come
 * back as false.
 */
using System;
using System.Data;
using System.IO;
using Norbevik.Core.Codes;
using Norbevik.Core.Config;
using Xunit;

namespace Norbevik.Tests
{
	// Writes one config value through part 002, as the parts 001, 008 and 009 read them (the app scope is added
	// first; a scope that exists already is refused, and that is no matter).
	static class ConfigRows
	{
		public static void Set(string machine, string serviceType, string appScope, string name, string value)
		{
			ConfigMain.enumReturn ret;
			using (var config = new ConfigMain(1, out ret))
			{
				config.AddAppScope(appScope, out ret);
				// The assert message joins the setting name and the return code, so a failed write
				// says which value it was and why it failed.
				Assert.True(config.UpdateConfig(machine, serviceType, appScope, name, value, out ret), name + ": " + ret);
			}
		}
	}

	public class Part001CodesTests
	{
		const string Root = "/srv/codes";
		CodeTranslation.enumReturn ret;
		/// <summary>
		/// The record type is "R" plus 12 hex digits of a new GUID, 13 characters in all. Every
		/// count below is filtered by it, so rows left by other tests don't change the expected
		/// numbers.
		/// </summary>
		readonly string rt = "R" + Guid.NewGuid().ToString("N").Substring(0, 12);

		CodeTranslation New()
		{
			// The root must be stored before the constructor runs. The first test expects the
			// CodeFileRoot property to equal Root, and every expected FilePath is built from it.
			ConfigRows.Set("*Global", "Core", "Codes", "CodeFileRoot", Root);
			var codes = new CodeTranslation(1, out ret);
			Assert.Equal(CodeTranslation.enumReturn.NoError, ret);
			return codes;
		}

		string Add(CodeTranslation codes, string code, string ivr, int pass)
		{
			string id = "";
			// The last two flags are pass and 1 - pass, so pass 1 sends 1 then 0 and pass 0 sends
			// 0 then 1. The ID goes in as "" by ref and must come back as a positive number in
			// text.
			Assert.True(codes.UpdateCode("Core", rt, "P1", code, "T", ivr, "Desc " + code, "fon " + code,
				"\\audio\\" + code + ".wav", pass, 1 - pass, "body", true, ref id, out ret));
			Assert.True(int.Parse(id) > 0);
			return id;
		}

		// A main code with one prerequisite (result "PASS") and one combination.
		CodeTranslation Seed(out string main, out string pre, out string combo)
		{
			var codes = New();
			main = Add(codes, "M", "11", 1);
			pre = Add(codes, "Q", "12", 0);
			combo = Add(codes, "K", "13", 1);
			Assert.True(codes.AddPreReq(main, pre, "PASS", "1", "", out ret));
			Assert.True(codes.AddCombo(main, combo, "1", "", out ret));
			return codes;
		}

		static void AssertSets(InspItem item, InspList combos, InspList prereqs)
		{
			Assert.Equal("M", item.Code);
			Assert.Equal("Desc M", item.Description);
			// The stored path is "\\audio\\M.wav". The expected value drops its leading backslash
			// and joins the rest to Root with Path.Combine, keeping the inner backslash as it is.
			Assert.Equal(Path.Combine(Root, "audio\\M.wav"), item.FilePath);
			Assert.Equal(1, item.PassFlag);
			Assert.Single(prereqs);
			Assert.Equal("Q", prereqs[0].Code);
			Assert.Equal("PASS", prereqs[0].Result);
			Assert.Equal("fon Q", prereqs[0].Phonetic);
			Assert.Single(combos);
			Assert.Equal("K", combos[0].Code);
			Assert.Equal(0, combos[0].DefaultFlag);
		}

		[Fact]
		public void LookUpByCodeGivesTheCodeItsPrereqsAndCombos()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				Assert.Equal(Root, codes.CodeFileRoot);
				InspItem item; InspList combos, prereqs;
				Assert.True(codes.GetCodeByCode("Core", rt, "P1", "M", "T", out item, out combos, out prereqs, out ret));
				AssertSets(item, combos, prereqs);
				Assert.Equal("fon M", item.Phonetic);
				// An unknown code: true with an empty item.
				Assert.True(codes.GetCodeByCode("Core", rt, "P1", "nope", "T", out item, out combos, out prereqs, out ret));
				Assert.Null(item.Code);
				Assert.Empty(prereqs);
			}
		}

		[Fact]
		public void LookUpByIvrCodeWithAndWithoutPermitType()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				InspItem item; InspList combos, prereqs;
				// The overload without a permit type finds M by IVR code "11" alone. With "P1" it
				// matches, and with the unknown "P9" it returns true with an empty item.
				Assert.True(codes.GetCodeByIVRCode("Core", rt, "11", out item, out combos, out prereqs, out ret));
				AssertSets(item, combos, prereqs);
				Assert.True(codes.GetCodeByIVRCode("Core", rt, "P1", "11", out item, out combos, out prereqs, out ret));
				AssertSets(item, combos, prereqs);
				Assert.True(codes.GetCodeByIVRCode("Core", rt, "P9", "11", out item, out combos, out prereqs, out ret));
				Assert.Null(item.Code);
			}
		}

		[Fact]
		public void ListsCodesOfARecordAndPermitType()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				InspList list;
				Assert.True(codes.GetCodeList(rt, "P1", out list, out ret));
				// All three seeded codes are listed for P1. The test expects K first, with its
				// audio path joined to the root in the same way.
				Assert.Equal(3, list.Count);
				Assert.Equal(Path.Combine(Root, "audio\\K.wav"), list[0].FilePath);
				Assert.True(codes.GetCodeList(rt, "P9", out list, out ret));
				Assert.Empty(list);
			}
		}

		[Fact]
		public void GetsAllCodesOfAServiceTypeAndOneByID()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				DataSet ds;
				Assert.True(codes.GetCodes("Core", out ds, out ret));
				// GetCodes returns every record type of the service, so the count only holds after
				// filtering to this test's record type.
				Assert.Equal(3, ds.Tables["Codes"].Select("RecordType = '" + rt + "'").Length);
				Assert.True(codes.GetCodesByID("Core", pre, out ds, out ret));
				Assert.Equal("Q", ds.Tables["Codes"].Rows[0]["Code"]);
				Assert.Single(ds.Tables["Codes"].Rows);
				// A failing request (ID not a number) is false with no data set.
				Assert.False(codes.GetCodesByID("Core", "x", out ds, out ret));
				Assert.Null(ds);
			}
		}

		[Fact]
		public void PanelListAndDistinctRecordTypes()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				DataSet ds;
				Assert.True(codes.GetCodePanelList("Core", out ds, out ret));
				Assert.Equal(3, ds.Tables["Codes"].Select("RecordType = '" + rt + "'").Length);
				Assert.True(codes.GetDistinctRecordTypes("Core", out ds, out ret));
				Assert.Single(ds.Tables["RecordTypes"].Select("RecordType = '" + rt + "'"));
				// The service type is pasted into the SQL with its quote doubled.
				Assert.True(codes.GetDistinctRecordTypes("No'Such", out ds, out ret));
				Assert.Empty(ds.Tables["RecordTypes"].Rows);
			}
		}

		[Fact]
		public void UpdateCodeInsertsThenUpdatesAndRefusesAnUnknownServiceType()
		{
			using (var codes = New())
			{
				string id = null;
				// With id null, the first call inserts and sets id. The second call passes that
				// same id, so it updates the row rather than adding one, and the list then holds a
				// single row described "second".
				Assert.True(codes.UpdateCode("Core", rt, "P1", "U", "T", "21", "first", "f", "u.wav", ref id, out ret));
				string first = id;
				Assert.True(codes.UpdateCode("Core", rt, "P1", "U", "T", "21", "second", "f", "u.wav", true, ref id, out ret));
				Assert.Equal(first, id);
				InspList list;
				Assert.True(codes.GetCodeList(rt, "P1", out list, out ret));
				Assert.Equal("second", list[0].Description);
				Assert.Single(list);
				// The id is set to "0" before a write under an unknown service type. The call must
				// fail and leave the id untouched.
				id = "0";
				Assert.False(codes.UpdateCode("NoSuchService", rt, "P1", "U", "T", "21", "x", "f", "u.wav", 0, 0, ref id, out ret));
				Assert.Equal("0", id);
			}
		}

		[Fact]
		public void DeletesCodesAndLinksAndReportsWhatIsNotThere()
		{
			string main, pre, combo;
			using (var codes = Seed(out main, out pre, out combo))
			{
				// The deletes take int IDs parsed from the text IDs. Each link is removed by its
				// linked code's ID before the main code is removed.
				Assert.True(codes.DeletePreReqCode(int.Parse(pre), out ret));
				Assert.True(codes.DeleteComboCode(int.Parse(combo), out ret));
				Assert.True(codes.DeleteCode(int.Parse(main), out ret));
				InspItem item; InspList combos, prereqs;
				Assert.True(codes.GetCodeByCode("Core", rt, "P1", "M", "T", out item, out combos, out prereqs, out ret));
				Assert.Null(item.Code);
				// A second delete finds nothing: the procedure's negative code makes it false.
				Assert.False(codes.DeleteCode(int.Parse(main), out ret));
				Assert.False(codes.DeletePreReqCode(int.Parse(pre), out ret));
				Assert.False(codes.DeleteComboCode(int.Parse(combo), out ret));
				// A link ID that is not a number is refused before the call.
				Assert.False(codes.AddPreReq(main, "", "PASS", "1", "", out ret));
				Assert.Equal(CodeTranslation.enumReturn.Unknown, ret);
			}
		}
	}
}
