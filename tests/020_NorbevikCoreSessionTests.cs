/*
 * Tests SessionState, which keeps one row per session ID and machine describing a running process.
 * Each test uses a fresh negative ID and a GUID machine name, so listings filtered by machine hold
 * only its row. Start creates the row, and Update, LastError, StartIVRApp and StopIVRApp change
 * it. End removes it; after End, or with session ID 0, calls fail with UnableToProcessRequest.
 */
using System;
using System.Data;
using System.Linq;
using Norbevik.Core.Session;
using Xunit;

namespace Norbevik.Tests
{
	public class Part020SessionStateTests
	{
		// A negative session ID per test: SessionState checks no session row, and real sessions are positive.
		static int NewID() { return -new Random(Guid.NewGuid().GetHashCode()).Next(1000, int.MaxValue); }

		static DataRow OnlyRow(SessionState state, string machine)
		{
			DataSet ds;
			SessionState.enumReturn ret;
			// A null machine picks the overload without one; both must return exactly one row for
			// this session.
			Assert.True(machine == null ? state.GetSessionState(out ds, out ret) : state.GetSessionState(machine, out ds, out ret));
			return Assert.Single(ds.Tables[0].Rows.Cast<DataRow>());
		}

		[Fact]
		public void RegisterUpdateAndRemove()
		{
			string machine = "m" + Guid.NewGuid().ToString("N");
			SessionState.enumReturn ret;
			using (var state = new SessionState(NewID(), out ret))
			{
				// Starting with an application name leaves Line at -1.
				Assert.True(state.Start("proc", "IVR", machine, "App1", out ret));
				DataRow row = OnlyRow(state, null);
				Assert.Equal("App1", row["Application"]);
				Assert.Equal(-1, Convert.ToInt32(row["Line"]));

				// The three Update overloads change application, state and action in turn.
				// LastError is set apart and survives later updates.
				Assert.True(state.Update("App2", SessionState.enumState.Running, "act1", out ret));
				Assert.True(state.Update(SessionState.enumState.Paused, "act2", out ret));
				Assert.True(state.Update("act3", out ret));
				Assert.True(state.LastError("boom", out ret));
				row = OnlyRow(state, machine);
				Assert.Equal(new object[] { "App2", "Paused", "act3", "boom" },
					new[] { row["Application"], row["State"], row["Action"], row["LastError"] });

				// StartIVRApp sets the child session and application and raises SessionTime to 1.
				// StopIVRApp clears the child and application, sets Ready and raises SessionTime
				// to 2, keeping LastError.
				Assert.True(state.StartIVRApp(99, "Sub", SessionState.enumState.Running, "sub", out ret));
				row = OnlyRow(state, machine);
				Assert.Equal(new object[] { 99, 1, "Sub", "Running" },
					new[] { Convert.ToInt32(row["ChildSessionID"]), Convert.ToInt32(row["SessionTime"]), row["Application"], row["State"] });
				Assert.True(state.StopIVRApp(out ret));
				row = OnlyRow(state, machine);
				Assert.Equal(new object[] { 0, 2, "", "Ready", "boom" },
					new[] { Convert.ToInt32(row["ChildSessionID"]), Convert.ToInt32(row["SessionTime"]), row["Application"], row["State"], row["LastError"] });

				Assert.True(state.End(out ret));
				DataSet ds;
				Assert.True(state.GetSessionState(machine, out ds, out ret));
				Assert.Empty(ds.Tables[0].Rows);
				// Nothing left to remove: End reports it.
				Assert.False(state.End(out ret));
				Assert.Equal(SessionState.enumReturn.UnableToProcessRequest, ret);
				Assert.False(state.Update("act", out ret));
				Assert.Equal(SessionState.enumReturn.UnableToProcessRequest, ret);
			}
		}

		[Fact]
		public void LineOverloadKeepsMachineAndDebugListing()
		{
			string machine = "m" + Guid.NewGuid().ToString("N");
			int id = NewID();
			SessionState.enumReturn ret;
			using (var state = new SessionState(id, out ret))
			{
				// The line overload stores the line and the machine and leaves Application an
				// empty string.
				Assert.True(state.Start("proc", "IVR", machine, 5, out ret));
				DataRow row = OnlyRow(state, null);
				Assert.Equal(machine, row["Machine"]);
				Assert.Equal(5, Convert.ToInt32(row["Line"]));
				Assert.Equal("", row["Application"]);

				DataSet ds;
				// The filter is SQL text naming the session column through alias s, so it matches
				// only this test's row.
				Assert.True(state.GetDebug("s.SessionID = " + id, 10, out ds, out ret));
				Assert.Equal(machine, Assert.Single(ds.Tables[0].Rows.Cast<DataRow>())["Machine"]);
				Assert.True(state.End(out ret));
			}
		}

		[Fact]
		public void NoSessionIdSendsNothing()
		{
			SessionState.enumReturn ret;
			DataSet ds;
			using (var state = new SessionState(0, out ret))
			{
				// With ID 0 each call fails with UnableToProcessRequest, and the out DataSet stays
				// null.
				Assert.False(state.Start("proc", "IVR", "m", "App", out ret));
				Assert.Equal(SessionState.enumReturn.UnableToProcessRequest, ret);
				Assert.False(state.End(out ret));
				Assert.False(state.GetSessionState("m", out ds, out ret));
				Assert.Null(ds);
			}
		}
	}
}
