/*
 * Exercises QueueMain over named queues on the local machine. Created makes and purges a queue of
 * a kind, and Opened attaches to an existing one. Send wraps text in a Part016Body and returns the
 * message id; Read returns the text, or null with the code in ret. Tests cover replies matched by
 * message id, top-of-queue reads, callback actions, asynchronous reads until CloseQueue, purge and
 * delete, and how failures map to enumReturn codes.
 */
using System;
using System.IO;
using System.Threading;
using Norbevik.Core.QueueManager;
using Xunit;
using Kind = Norbevik.Core.QueueManager.QueueMain.enumQueueType;
using Act = Norbevik.Core.QueueManager.QueueMain.enumQueueAction;
using Ret = Norbevik.Core.QueueManager.QueueMain.enumReturn;

namespace Norbevik.Tests
{
	/// <summary>
	/// Marked Serializable so instances can be sent as message bodies.
	/// </summary>
	[Serializable]
	public class Part016Body { public string Text; }

	public class Part016QueueManagerTests
	{
		static Part016QueueManagerTests()
		{
			// Set in the static constructor, so the variable is in place before any test in the
			// class builds a QueueMain.
			Environment.SetEnvironmentVariable("MSMQ_STANDIN_ROOT", Path.Combine(Path.GetTempPath(), "p016-queues"));
		}

		/// <summary>
		/// "p016" plus 10 hex characters gives each test its own queue name.
		/// </summary>
		static string NewName() { return "p016" + Guid.NewGuid().ToString("N").Substring(0, 10); }

		// A QueueMain of the kind with its queue created (purged) on this machine.
		static QueueMain Created(Kind kind, string name)
		{
			Ret ret;
			var q = new QueueMain(kind, out ret);
			Assert.True(q.CreateQueue(".", name, null, true, out ret));
			Assert.Equal(Ret.NoError, ret);
			return q;
		}

		static QueueMain Opened(Kind kind, string name)
		{
			Ret ret;
			var q = new QueueMain(kind, out ret);
			Assert.True(q.OpenQueue(".", name, null, out ret));
			return q;
		}

		static string Send(QueueMain q, string text, QueueMain replyTo = null)
		{
			Ret ret;
			string id;
			Assert.True(q.SubmitToQueue(new Part016Body { Text = text }, replyTo, out id, out ret));
			return id;
		}

		static string Read(QueueMain q, out Ret ret, string expectedId = null)
		{
			object body;
			q.ReadFromQueue(expectedId, out body, out ret);
			return body == null ? null : ((Part016Body)body).Text;
		}

		static QueueMain.ProcessMessage Doing(Act act, Action<string> seen = null)
		{
			// The callback passes the body's text to seen when one is given, sets the chosen
			// action and returns true.
			return (object body, out Act action) => { action = act; if (seen != null) seen(((Part016Body)body).Text); return true; };
		}

		[Fact]
		public void RequestsGetRepliesOnTheirOwnResponseQueue()
		{
			string name = NewName();
			Ret ret;
			QueueMain server = Created(Kind.Request, name), replies = Created(Kind.Response, name), client = Opened(Kind.Request, name);
			string id1 = Send(client, "one", replies), id2 = Send(client, "two", replies);
			// The id is a braced GUID, then a backslash, then a number.
			Assert.Matches(@"^\{[0-9a-f-]{36}\}\\\d+$", id1);
			// Each read hands the body to the callback, which replies through SendResponse and
			// asks for the message to be removed.
			for (int i = 0; i < 2; i++)
				Assert.True(server.ReadFromQueue(Doing(Act.RemoveFromQueue, t => server.SendResponse(new Part016Body { Text = "re " + t }, out ret)), out ret));
			// After both requests are handled, a null read carrying NoMessage passes; any other
			// outcome maps to Unknown and fails.
			Assert.Equal(Ret.NoMessage, Read(server, out ret) == null ? ret : Ret.Unknown);
			// A reply for another waiter stays on the shared response queue (behind the next one).
			Assert.Null(Read(replies, out ret, id2));
			Assert.Equal(Ret.WrongId, ret);
			// The retry for id2 succeeds, and the reply for id1 is still there afterwards.
			Assert.Equal("re two", Read(replies, out ret, id2));
			Assert.Equal("re one", Read(replies, out ret, id1));
			server.Dispose(); replies.Dispose(); client.Dispose();
		}

		[Fact]
		public void TopMessageIsReadInOrderAndCanStillBeAnswered()
		{
			string name = NewName();
			Ret ret;
			QueueMain queue = Created(Kind.Command, name), replies = Created(Kind.Custom, name);
			Send(queue, "first", replies);
			Send(queue, "second");
			Assert.Equal("first", Read(queue, out ret));
			// Answers the message just read; the reply lands on the replies queue given when that
			// message was sent.
			Assert.True(queue.SendResponse(new Part016Body { Text = "answer" }, out ret));
			Assert.Equal("answer", Read(replies, out ret));
			Assert.Equal("second", Read(queue, out ret));
			// "second" was sent without a reply queue, so answering it fails with QueueNotFound.
			Assert.False(queue.SendResponse(new Part016Body(), out ret));
			Assert.Equal(Ret.QueueNotFound, ret);
			Assert.Null(Read(queue, out ret));
			Assert.Equal(Ret.NoMessage, ret);
		}

		[Fact]
		public void LeaveAndResubmitKeepTheMessageInBothModes()
		{
			foreach (Kind kind in new[] { Kind.Request, Kind.Command })
			{
				Ret ret;
				QueueMain queue = Created(kind, NewName());
				Send(queue, "kept");
				// A read by an unknown id returns null with WrongId and leaves the message in
				// place.
				Assert.Null(Read(queue, out ret, "no such id"));
				Assert.Equal(Ret.WrongId, ret);
				// LeaveOnQueue and ResubmitToQueue both keep the message, so a plain read still
				// gets it once and the next read finds the queue empty.
				Assert.True(queue.ReadFromQueue(Doing(Act.LeaveOnQueue), out ret));
				Assert.True(queue.ReadFromQueue(Doing(Act.ResubmitToQueue), out ret));
				Assert.Equal("kept", Read(queue, out ret));
				Assert.Null(Read(queue, out ret));
			}
		}

		[Fact]
		public void AsyncReadCallsBackForEachArrivalUntilClosed()
		{
			string name = NewName();
			QueueMain queue = Created(Kind.Command, name), sender = Opened(Kind.Command, name);
			int count = 0;
			// Interlocked keeps the count correct when the callback runs on another thread.
			Assert.True(queue.ReadFromQueueAsync(Doing(Act.RemoveFromQueue, t => Interlocked.Increment(ref count)), TimeSpan.FromMilliseconds(100)));
			Send(sender, "a");
			Send(sender, "b");
			// Polls up to 100 times at 20 ms, about 2 s at most, until both arrivals are counted.
			for (int i = 0; i < 100 && count < 2; i++) Thread.Sleep(20);
			Assert.Equal(2, count);
			Ret ret;
			// After CloseQueue and a pause, "c" is not handled by the callback and is left for a
			// freshly opened queue to read.
			Assert.True(queue.CloseQueue(out ret));
			Thread.Sleep(200);
			Send(sender, "c");
			Thread.Sleep(300);
			Assert.Equal(2, count);
			Assert.Equal("c", Read(Opened(Kind.Command, name), out ret));
		}

		[Fact]
		public void PurgeDeleteAndDeleteByPath()
		{
			string name = NewName();
			Ret ret;
			QueueMain queue = Created(Kind.Command, name);
			Send(queue, "gone");
			Assert.True(queue.PurgeQueue(out ret));
			Assert.Null(Read(queue, out ret));
			Assert.True(queue.DeleteQueue(out ret));
			// After DeleteQueue the state is Deleted, and a second delete reports DeleteFailed.
			Assert.Equal(QueueMain.enumQueueState.Deleted, queue.QueueState);
			Assert.False(queue.DeleteQueue(out ret));
			Assert.Equal(Ret.DeleteFailed, ret);
			Created(Kind.Custom, name);
			// A QueueMain that never opened a queue deletes by path; with a session, a failure is a code, not a throw.
			var other = new QueueMain(Kind.Custom, 16, out ret);
			// The path deleted here ends in a hyphen after the name, the form expected for the
			// Custom queue just created.
			Assert.True(other.DeleteQueue(@".\Private$\" + name + "-", out ret));
			Assert.False(other.DeleteQueue(@".\Private$\" + name + "-", out ret));
			Assert.Equal(Ret.DeleteFailed, ret);
		}

		[Fact]
		public void ErrorsMapToCodes()
		{
			string name = NewName();
			Ret ret;
			QueueMain request = Created(Kind.Request, name), response = Created(Kind.Response, name);
			// Request and Response queues of one name are two queues of their own modes.
			Send(request, "req");
			// A request sent under the name cannot be read from the Response queue of the same
			// name.
			Assert.Null(Read(response, out ret));
			Assert.Equal(Ret.NoMessage, ret);
			// Setting Transactional against the queue's mode makes the send, and later the read,
			// fail with TransactionFailed.
			request.Transactional = false;
			Assert.False(request.SubmitToQueue(new Part016Body(), out ret));
			Assert.Equal(Ret.TransactionFailed, ret);
			response.Transactional = true;
			Assert.Null(Read(response, out ret));
			Assert.Equal(Ret.TransactionFailed, ret);
			// Sending through a queue opened on a name never created gives QueueNotFound.
			Assert.False(Opened(Kind.Command, NewName()).SubmitToQueue(new Part016Body(), out ret));
			Assert.Equal(Ret.QueueNotFound, ret);
			// With a session, a queue that cannot be created is a code, not a throw.
			Assert.False(new QueueMain(Kind.Custom, 16, out ret).CreateQueue("elsewhere", NewName(), null, false, out ret));
			Assert.Equal(Ret.CreateFailed, ret);
			// Once QueueState is Paused, reads are refused with QueueNotOpen.
			request.QueueState = QueueMain.enumQueueState.Paused;
			Assert.Null(Read(request, out ret));
			Assert.Equal(Ret.QueueNotOpen, ret);
		}
	}
}
