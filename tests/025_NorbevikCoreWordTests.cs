/*
 * Tests the word store, which maps words and numbers to audio file paths under a configured root.
 * Each test first writes the WordFileRoot config value and then opens a WordData object, and words
 * get GUID-based names and random numbers so runs do not collide. Lists such as Prompts are filled
 * by the Get calls and then searched with DataTable.Select.
 */
using System;
using System.Data;
using System.IO;
using Norbevik.Core.Word;
using Xunit;

namespace Norbevik.Tests
{
	public class Part025WordTests
	{
		const string Root = "/var/lib/norbevik/words"; // database/025: *Global / Core / Words, WordFileRoot
		static readonly Random Rnd = new Random();

		/// <summary>
		/// Session 25 by default; the last test passes 0, which the constructor accepts with
		/// NoError but later calls reject as SessionInvalid.
		/// </summary>
		static WordData NewWords(int sessionID = 25)
		{
			// The row database/025 loads; written again here in case the config tables were reloaded since.
			Norbevik.Core.Config.ConfigMain.enumReturn cret;
			using (var config = new Norbevik.Core.Config.ConfigMain(25, out cret))
				Assert.True(config.UpdateConfig("*Global", "Core", "Words", "WordFileRoot", Root, out cret));
			WordData.enumReturn ret;
			var words = new WordData(sessionID, out ret);
			Assert.Equal(WordData.enumReturn.NoError, ret);
			return words;
		}

		/// <summary>
		/// A w followed by 16 hex digits, so the value can sit inside the quoted Select filter used
		/// by Rows.
		/// </summary>
		static string Unique() { return "w" + Guid.NewGuid().ToString("N").Substring(0, 16); }

		/// <summary>
		/// Numbers from 100000 to 999999998; Next excludes its upper bound.
		/// </summary>
		static string Number() { lock (Rnd) return Rnd.Next(100000, 999999999).ToString(); }

		// The rows of Prompts (or a list) holding this word.
		static DataRow[] Rows(DataSet set, string word) { return set.Tables[0].Select("Word = '" + word + "'"); }

		// Adds a new word through the first overload; returns the word.
		static string Add(WordData words, string number, string phonetic, string language)
		{
			WordData.enumReturn ret;
			string word = Unique();
			Assert.True(words.WordAddItem("Core", word, phonetic, number, language, out ret));
			Assert.Equal(WordData.enumReturn.NoError, ret);
			return word;
		}

		[Fact]
		public void AddsWordsAndResolvesThemToAudioFiles()
		{
			using (WordData words = NewWords())
			{
				WordData.enumReturn ret;
				string number = Number(), word = Add(words, number, "fon", "en"), path;
				Assert.Equal(Root, words.WordFileRoot);
				// The expected path is the root joined with the service type, the language, a
				// Words folder and the word plus .wav.
				string expected = Path.Combine(Root, "Core\\en\\Words\\" + word + ".wav");
				Assert.True(words.GetWordByNumber("Core", number, out path, out ret));
				Assert.Equal(expected, path);
				Assert.True(words.GetWordByName("Core", word, out path, out ret));
				Assert.Equal(WordData.enumReturn.NoError, ret);
				Assert.Equal(expected, path);
				Assert.True(words.GetWords("Core", out ret));
				string id = Rows(words.Prompts, word)[0]["WordID"].ToString();
				// The overload with a word ID rewrites that word, here changing its phonetic to
				// fon2 and its language to fr.
				Assert.True(words.WordAddItem("Core", id, word, "fon2", number, "fr", out ret));
				string phonetic;
				Assert.True(words.GetWordByNamePhonetic("Core", word, out phonetic, out ret));
				Assert.Equal("fon2", phonetic);
				string finalWord = Unique();
				// The trailing true marks the word as final, which shows as 1 in the Final column.
				Assert.True(words.WordAddItem("Core", "0", finalWord, "f", Number(), "en", true, out ret));
				Assert.True(words.GetWords("Core", out ret));
				Assert.Equal("1", Rows(words.Prompts, finalWord)[0]["Final"].ToString());
				// A rewrite of a word id that does not exist affects no row.
				Assert.False(words.WordAddItem("Core", int.MaxValue.ToString(), word, "", number, "en", out ret));
				Assert.Equal(WordData.enumReturn.InsertOfNewRecordFailed, ret);
				// A failed procedure call (a word id that is no number) ends as DataMainError.
				Assert.False(words.WordAddItem("Core", "x1", word, "", number, "en", out ret));
				Assert.Equal(WordData.enumReturn.DataMainError, ret);
			}
		}

		[Fact]
		public void ListsPanelLanguagesNextNumberAndDeletes()
		{
			using (WordData words = NewWords())
			{
				WordData.enumReturn ret;
				// Language xx is used, so GetLanguages must list it exactly once.
				string number = Number(), word = Add(words, number, "", "xx"), next;
				Assert.True(words.GetWordPanelList("Core", out ret));
				Assert.Single(Rows(words.Prompts, word));
				DataSet langs;
				Assert.True(words.GetLanguages("Core", out langs, out ret));
				Assert.Single(langs.Tables[0].Select("Language = 'xx'"));
				Assert.True(words.GetNextWordNumber("Core", out next, out ret));
				// The next free number must be above the one just stored.
				Assert.True(long.Parse(next) > long.Parse(number));
				Assert.True(words.GetWords("Core", out ret));
				string id = Rows(words.Prompts, word)[0]["WordID"].ToString();
				Assert.True(words.DeleteWord(id, out ret));
				// A second delete of the same ID finds nothing and reports
				// InsertOfNewRecordFailed.
				Assert.False(words.DeleteWord(id, out ret));
				Assert.Equal(WordData.enumReturn.InsertOfNewRecordFailed, ret);
			}
		}

		[Fact]
		public void AnUnknownWordIsLoggedAndCanBeDeleted()
		{
			using (WordData words = NewWords())
			{
				WordData.enumReturn ret;
				string word = Unique(), path;
				// With false, the miss is reported as NoRecords but not recorded, so the
				// unknown-word list lacks the word; the default overload records it and returns an
				// empty path.
				Assert.True(words.GetWordByName("Core", word, false, out path, out ret));
				Assert.Equal(WordData.enumReturn.NoRecords, ret);
				Assert.True(words.GetUnknownWords("Core", out ret));
				Assert.Empty(Rows(words.Prompts, word));
				Assert.True(words.GetWordByName("Core", word, out path, out ret));
				Assert.Equal(WordData.enumReturn.NoRecords, ret);
				Assert.Equal("", path);
				Assert.True(words.GetUnknownWords("Core", out ret));
				Assert.Single(Rows(words.Prompts, word));
				// Deleting the logged unknown word succeeds once; the second attempt reports
				// InsertOfNewRecordFailed.
				Assert.True(words.DeleteUnknownWord("Core", word, out ret));
				Assert.False(words.DeleteUnknownWord("Core", word, out ret));
				Assert.Equal(WordData.enumReturn.InsertOfNewRecordFailed, ret);
			}
		}

		[Fact]
		public void RefusesEmptyValuesNoSessionAndAnUnknownServiceType()
		{
			WordData.enumReturn ret;
			string path, next;
			using (WordData words = NewWords())
			{
				Assert.False(words.GetWordByName("Core", "", out path, out ret));
				Assert.Equal(WordData.enumReturn.ReqPropertyNotSet, ret);
				Assert.False(words.GetWordByNumber("Core", "", out path, out ret));
				Assert.Equal(WordData.enumReturn.ReqPropertyNotSet, ret);
				// An unknown service type gives Unknown, while an empty word or number gives
				// ReqPropertyNotSet.
				Assert.False(words.GetWordByNumber("NoSuchType", "1", out path, out ret));
				Assert.Equal(WordData.enumReturn.Unknown, ret);
			}
			using (WordData words = NewWords(0))
			{
				Assert.False(words.GetWordByNumber("Core", "1", out path, out ret));
				Assert.Equal(WordData.enumReturn.SessionInvalid, ret);
				Assert.False(words.GetNextWordNumber("Core", out next, out ret));
				Assert.Equal(WordData.enumReturn.SessionInvalid, ret);
			}
		}
	}
}
