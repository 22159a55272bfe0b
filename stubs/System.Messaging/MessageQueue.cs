// Stands in for MSMQ (System.Messaging.MessageQueue): a private queue kept by QueueStore, with only the members
// QueueMain (part 016) calls. The constructor checks nothing; errors show on use as MessageQueueException.
using System;
using System.Threading;

namespace System.Messaging
{
    public class MessageQueue : IDisposable
    {
        private readonly string _path;
        private readonly MessagePropertyFilter _filter = new MessagePropertyFilter();

        public MessageQueue(string path)
        {
            _path = path;
        }

        public string Path { get { return _path; } }

        public MessagePropertyFilter MessageReadPropertyFilter { get { return _filter; } }

        public IMessageFormatter Formatter { get; set; }

        public event PeekCompletedEventHandler PeekCompleted;

        // A path ("machine\Private$\name") only; a format name cannot be checked, as with MSMQ.
        public static bool Exists(string path)
        {
            if (QueueStore.IsFormatName(path)) throw new InvalidOperationException("Exists takes a queue path, not a format name.");
            return QueueStore.Exists(QueueStore.Folder(path));
        }

        public static MessageQueue Create(string path, bool transactional)
        {
            if (QueueStore.IsFormatName(path)) throw new MessageQueueException(MessageQueueErrorCode.IllegalQueuePathName);
            QueueStore.Create(QueueStore.Folder(path), transactional);
            return new MessageQueue(path);
        }

        public static void Delete(string path)
        {
            QueueStore.Delete(QueueStore.Open(path, null));
        }

        // Access rights mean nothing to the file store: every process may use every queue.
        public void SetPermissions(string user, MessageQueueAccessRights rights, AccessControlEntryType entryType)
        {
            QueueStore.Open(_path, null);
        }

        public void Purge()
        {
            QueueStore.Purge(QueueStore.Open(_path, null));
        }

        public void Send(object obj)
        {
            Send(obj, null);
        }

        // A send must match the queue's mode: with a transaction to a transactional queue, without one otherwise.
        public void Send(object obj, MessageQueueTransaction transaction)
        {
            if (transaction != null && transaction.Status != MessageQueueTransactionStatus.Pending)
                throw new MessageQueueException(MessageQueueErrorCode.TransactionUsage);
            string folder = QueueStore.Open(_path, transaction != null);
            Message message = obj as Message ?? new Message(obj);
            StoredMessage stored = message.ToStored(Formatter);
            string file = QueueStore.Write(folder, stored, transaction == null ? ".msg" : ".pend-" + Guid.NewGuid().ToString("N"));
            if (transaction != null) transaction.AddSend(file);
        }

        public Message Receive(TimeSpan timeout)
        {
            return Receive(timeout, null);
        }

        // Removes the head message; in a transaction it is hidden until Commit and back at the head after Abort.
        public Message Receive(TimeSpan timeout, MessageQueueTransaction transaction)
        {
            if (transaction != null && transaction.Status != MessageQueueTransactionStatus.Pending)
                throw new MessageQueueException(MessageQueueErrorCode.TransactionUsage);
            string folder = QueueStore.Open(_path, transaction != null ? true : (bool?)null);
            string held = QueueStore.WaitForHead(folder, timeout, true);
            StoredMessage stored;
            try { stored = QueueStore.Read(held); }
            catch { QueueStore.Show(held); throw; }
            if (transaction != null) transaction.AddReceive(held);
            else System.IO.File.Delete(held);
            return new Message(stored, _filter, Formatter);
        }

        // Returns at once; PeekCompleted is raised on another thread when a message is at the head or the time is up.
        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject)
        {
            string folder = QueueStore.Open(_path, null);
            PeekAsyncResult result = new PeekAsyncResult(stateObject);
            Thread thread = new Thread(() =>
            {
                try { result.Message = new Message(QueueStore.Read(QueueStore.WaitForHead(folder, timeout, false)), _filter, Formatter); }
                catch (Exception e) { result.Error = e as MessageQueueException ?? new MessageQueueException(MessageQueueErrorCode.IOTimeout); }
                result.Complete();
                PeekCompletedEventHandler handler = PeekCompleted;
                if (handler != null) handler(this, new PeekCompletedEventArgs(result));
            });
            thread.IsBackground = true;
            thread.Start();
            return result;
        }

        public Message EndPeek(IAsyncResult asyncResult)
        {
            PeekAsyncResult result = (PeekAsyncResult)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            if (result.Error != null) throw result.Error;
            return result.Message;
        }

        // The store keeps no handles open, so the object stays usable after Close, as MSMQ reopens on next use.
        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    internal class PeekAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        public PeekAsyncResult(object state) { AsyncState = state; }
        public Message Message;
        public MessageQueueException Error;
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return _done.WaitOne(0); } }
        public void Complete() { _done.Set(); }
    }

    public delegate void PeekCompletedEventHandler(object sender, PeekCompletedEventArgs e);

    public class PeekCompletedEventArgs : EventArgs
    {
        internal PeekCompletedEventArgs(IAsyncResult result) { AsyncResult = result; }
        public IAsyncResult AsyncResult { get; private set; }
    }

    public enum MessageQueueAccessRights { FullControl = 983103 }

    public enum AccessControlEntryType { Allow = 1 }
}
