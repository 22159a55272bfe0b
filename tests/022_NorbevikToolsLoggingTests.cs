/*
 * Checks the logging portal and the trace listener by writing entries and then reading back the
 * day's text files from the Logs folder. Each test makes a unique source name and, where it needs
 * one, writes a tracing XML file beside the library that sets threshold, auditing and categories.
 * The portal is disposed before the files are read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Norbevik.Tools.Logging;
using Xunit;

namespace Norbevik.Tests
{
	// Under MONO_IOMAP=all the files land in "<parent of the library's folder>/Logs", which must exist.
	public class Part022LoggingTests
	{
		/// <summary>
		/// The library's folder comes from its assembly CodeBase URI; tracing files go here, and
		/// the log folder sits beside it.
		/// </summary>
		static readonly string LibDir = Path.GetDirectoryName(new Uri(typeof(LogPortal).Assembly.CodeBase).LocalPath);
		static readonly string LogDir = Path.Combine(Directory.GetParent(LibDir).FullName, "Logs");

		static string NewSource(string tracing)
		{
			Directory.CreateDirectory(LogDir);
			string source = "P022" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// A null argument leaves no tracing file, which is the case the third and fourth tests
			// cover.
			if (tracing != null) File.WriteAllText(Path.Combine(LibDir, source + "Tracing.xml"), tracing);
			return source;
		}

		// The day's file for a base name, each line without its time stamp.
		static string[] Lines(string baseName)
		{
			string file = Path.Combine(LogDir, baseName + " " + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
			// On a line with no tab, IndexOf returns -1 and the whole line is kept; a missing file
			// reads as no lines.
			return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Substring(l.IndexOf('\t') + 1)).ToArray() : new string[0];
		}

		static Exception Thrown(string message, Exception inner)
		{
			try { throw new InvalidOperationException(message, inner); }
			catch (Exception e) { return e; }
		}

		[Fact]
		public void LevelledEntriesPassThresholdAndCategories()
		{
			string source = NewSource("<tracing threshold=\"warning\" auditing=\"OFF\" categories=\"Application, HostLogic\" />");
			var portal = new LogPortal(source);
			// A pipe in a message becomes a tab between fields, so e1|x is written as e1 and x,
			// while colons stay inside their field.
			portal.AddError(LogCategory.Application, "e1|x");
			portal.AddWarning(LogCategory.HostLogic, "w1 at 12:30");
			// Info and debug fall below the warning threshold and CoreModule is not a listed
			// category, so only the first two entries appear; the exception chain is still written
			// one line per exception, innermost first.
			portal.AddInfo(LogCategory.Application, "i1");
			portal.AddDebug(LogCategory.Application, "d1");
			portal.AddError(LogCategory.CoreModule, "e2");
			portal.AddException(LogCategory.CoreModule, Thrown("A", Thrown("B", Thrown("C", null))));
			portal.Dispose();
			string[] lines = Lines(source + " Log");
			Assert.Equal(new[] { "Application\tERROR\te1\tx", "HostLogic\tWARNING\tw1 at 12:30" }, lines.Take(2));
			Assert.Equal(new[] { "Message: C", "Message: B", "Message: A" }, lines.Skip(2).Select(l => l.Split('\t')[3]));
			Assert.All(lines.Skip(2), l => Assert.StartsWith("CoreModule\tEXCEPTION\tType: System.InvalidOperationException\tMessage: ", l));
		}

		[Fact]
		public void AuditLinesKeepTheirWholeText()
		{
			string source = NewSource("<tracing threshold=\"INFO\" auditing=\"on\" categories=\"Application\" />");
			var portal = new LogPortal(source);
			// Padding around the first field is trimmed, and the three parts are joined by tabs.
			portal.AddAudit(" user1 ", "Login", "at 12:30");
			portal.AddAudit("plain text");
			portal.Dispose();
			Assert.Equal(new[] { "user1\tLogin\tat 12:30", "plain text" }, Lines(source + " Audit"));
			Assert.Empty(Lines(source + " Log"));
		}

		[Fact]
		public void WithoutTracingFileOnlyExceptionsUntilDisposed()
		{
			string source = NewSource(null);
			var portal = new LogPortal(source);
			portal.AddError(LogCategory.Application, "not written");
			portal.AddAudit("not written");
			portal.AddException(LogCategory.Application, Thrown("written", null));
			portal.Dispose();
			// Nothing is written after Dispose, so the log holds a single exception line.
			portal.AddException(LogCategory.Application, Thrown("after dispose", null));
			Assert.Equal("Message: written", Lines(source + " Log").Single().Split('\t')[3]);
			Assert.Empty(Lines(source + " Audit"));
		}

		[Fact]
		public void PlainListenerWritesEachLineAndCutsOnlyTheCategory()
		{
			string baseName = NewSource(null);
			var listener = new LogListener(baseName);
			Trace.Listeners.Add(listener);
			try
			{
				Trace.WriteLine("at 12:30");
				Trace.WriteLine("a|b: c", "Cat");
				// Write without a line end adds nothing to the file, and the category passed to
				// WriteLine is left out of the written line.
				Trace.Write("ignored");
			}
			finally { Trace.Listeners.Remove(listener); }
			Assert.Equal(new[] { "at 12:30", "a\tb: c" }, Lines(baseName));
		}
	}
}
