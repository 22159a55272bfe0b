/*
 * Runs CTIMain line and call records. Each test adds a line with a random IVR line number, then
 * adds, reads, moves and deletes rows and checks how failures map to return codes. A line is found
 * by its IVR line, DN and extension. A call is found by its line and RefID, and can also be
 * narrowed by extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norbevik.Core.CTI;
using Xunit;

namespace Norbevik.Tests
{
	public class Part003CTITests
	{
		static readonly Random Rnd = new Random();

		static CTIMain NewCti()
		{
			CTIMain.enumReturn ret;
			var cti = new CTIMain(42, out ret);
			Assert.Equal(CTIMain.enumReturn.NoError, ret);
			return cti;
		}

		// A line with a fresh IVR line number; returns that number.
		static int NewLine(CTIMain cti, string ext = "201")
		{
			int ivr;
			// Random is not thread-safe, so it is locked. The range starts at 1,000,000, well
			// clear of the 0 that AddLine refuses.
			lock (Rnd) ivr = Rnd.Next(1000000, int.MaxValue);
			CTIMain.enumReturn ret;
			Assert.True(cti.AddLine(ivr, "5550100", ext, "R" + ivr, out ret));
			Assert.Equal(CTIMain.enumReturn.NoError, ret);
			return ivr;
		}

		static string NewRef() { return Guid.NewGuid().ToString("N").Substring(0, 20); }

		[Fact]
		public void AddGetUpdateAndDeleteLine()
		{
			using (CTIMain cti = NewCti())
			{
				CTIMain.enumReturn ret;
				int ivr = NewLine(cti);
				// The line is found by IVR line, DN and extension before its RefID is changed. A
				// wrong extension gives InvalidParameters instead.
				Assert.True(cti.UpdateLineRefID(ivr, "5550100", "201", "NEWREF", out ret));
				List<CtLine> lines;
				Assert.True(cti.GetLine(ivr, out lines, out ret));
				CtLine line = Assert.Single(lines);
				Assert.Equal(new object[] { ivr, "5550100", "201", "NEWREF" },
					new object[] { line.IVRLine, line.DN, line.Extension, line.RefID });
				// The row ID and insert date are set when the line is stored, not by the caller.
				Assert.True(line.CtLineID > 0 && line.InsertDate.Year > 2000);
				// DeleteLine takes the row ID, not the IVR line. After it, GetLine still returns
				// true, with an empty list.
				Assert.True(cti.DeleteLine(line.CtLineID, out ret));
				Assert.True(cti.GetLine(ivr, out lines, out ret));
				Assert.Empty(lines);
			}
		}

		[Fact]
		public void AddCallThenReadItWithAndWithoutExtension()
		{
			using (CTIMain cti = NewCti())
			{
				CTIMain.enumReturn ret;
				int ivr = NewLine(cti);
				string refID = NewRef();
				var start = new DateTime(2024, 5, 6, 7, 8, 9);
				var call = new CtCall { ANI = "5551234", DNIS = "5550100", IVRStart = start, AgentID = "A7", Data8 = "d8" };
				Assert.True(cti.AddCall(ivr, "5550100", "201", refID, call, out ret));
				CtCall got;
				Assert.True(cti.GetCall(ivr, refID, out got, out ret));
				Assert.Equal(new object[] { ivr, refID, "5551234", start, "A7", "d8" },
					new object[] { got.IVRLine, got.RefID, got.ANI, got.IVRStart, got.AgentID, got.Data8 });
				// Unset timings are stored and read back as 1899-12-31 23:59:59.
				Assert.Equal(new DateTime(1899, 12, 31, 23, 59, 59), got.AgentEnd);
				Assert.True(cti.GetCall(ivr, refID, "201", out got, out ret));
				Assert.Equal("5551234", got.ANI);
				// With an extension that has no line, GetCall still returns true, but the call is
				// empty and its ANI is "".
				Assert.True(cti.GetCall(ivr, refID, "999", out got, out ret));
				Assert.Equal("", got.ANI);
			}
		}

		[Fact]
		public void UpdateRefIDMovesCalls()
		{
			using (CTIMain cti = NewCti())
			{
				CTIMain.enumReturn ret;
				int ivr = NewLine(cti);
				string oldRef = NewRef(), newRef = NewRef();
				Assert.True(cti.AddCall(ivr, "5550100", "201", oldRef, new CtCall { ANI = "1" }, out ret));
				Assert.True(cti.UpdateRefID(oldRef, newRef, out ret));
				CtCall got;
				Assert.True(cti.GetCall(ivr, newRef, out got, out ret));
				Assert.Equal("1", got.ANI);
				// No call left with the old RefID: no rows, false with NoError.
				Assert.False(cti.UpdateRefID(oldRef, newRef, out ret));
				Assert.Equal(CTIMain.enumReturn.NoError, ret);
			}
		}

		[Fact]
		public void ReturnCodesAreMapped()
		{
			using (CTIMain cti = NewCti())
			{
				CTIMain.enumReturn ret;
				int ivr = NewLine(cti);
				// Mapping checked here: line number 0 gives InvalidLineID, and the same IVR line
				// twice gives Unknown. A call on an extension with no line gives NoLineRecord. An
				// empty RefID, or a RefID with no call, gives NoRefIDForCall. Deleting row 0 gives
				// DeleteFailed.
				Assert.False(cti.AddLine(0, "1", "1", "x", out ret));
				Assert.Equal(CTIMain.enumReturn.InvalidLineID, ret);
				Assert.False(cti.AddLine(ivr, "5550100", "201", "x", out ret));
				Assert.Equal(CTIMain.enumReturn.Unknown, ret);
				Assert.False(cti.UpdateLineRefID(ivr, "5550100", "999", "x", out ret));
				Assert.Equal(CTIMain.enumReturn.InvalidParameters, ret);
				Assert.False(cti.AddCall(ivr, "5550100", "999", NewRef(), new CtCall(), out ret));
				Assert.Equal(CTIMain.enumReturn.NoLineRecord, ret);
				Assert.False(cti.AddCall(ivr, "5550100", "201", "", new CtCall(), out ret));
				Assert.Equal(CTIMain.enumReturn.NoRefIDForCall, ret);
				Assert.False(cti.UpdateRefID("", NewRef(), out ret));
				Assert.Equal(CTIMain.enumReturn.NoRefIDForCall, ret);
				CtCall got;
				Assert.False(cti.GetCall(ivr, NewRef(), out got, out ret));
				Assert.Equal(CTIMain.enumReturn.NoRefIDForCall, ret);
				Assert.False(cti.DeleteLine(0, out ret));
				Assert.Equal(CTIMain.enumReturn.DeleteFailed, ret);
			}
		}
	}
}
