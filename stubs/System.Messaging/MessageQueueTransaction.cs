// Stands in for MSMQ (System.Messaging.MessageQueueTransaction, MessageQueueException and its codes): a transaction
// over QueueStore files. Commit removes the received messages and shows the sent ones; Abort or Dispose while
// Pending puts the received messages back at the head and drops the sent ones.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Messaging
{
    public enum MessageQueueTransactionStatus { Aborted, Committed, Initialized, Pending }

    public class MessageQueueTransaction : IDisposable
    {
        private readonly List<string> _received = new List<string>();
        private readonly List<string> _sent = new List<string>();

        public MessageQueueTransaction() { Status = MessageQueueTransactionStatus.Initialized; }

        public MessageQueueTransactionStatus Status { get; private set; }

        public void Begin()
        {
            if (Status == MessageQueueTransactionStatus.Pending) throw new InvalidOperationException("The transaction has already begun.");
            _received.Clear();
            _sent.Clear();
            Status = MessageQueueTransactionStatus.Pending;
        }

        internal void AddReceive(string heldFile) { _received.Add(heldFile); }

        internal void AddSend(string pendingFile) { _sent.Add(pendingFile); }

        public void Commit()
        {
            End(MessageQueueTransactionStatus.Committed);
            foreach (string held in _received) File.Delete(held);
            foreach (string pending in _sent) QueueStore.Show(pending);
        }

        public void Abort()
        {
            End(MessageQueueTransactionStatus.Aborted);
            foreach (string held in _received) QueueStore.Show(held);
            foreach (string pending in _sent) File.Delete(pending);
        }

        public void Dispose()
        {
            if (Status == MessageQueueTransactionStatus.Pending) Abort();
        }

        private void End(MessageQueueTransactionStatus status)
        {
            if (Status != MessageQueueTransactionStatus.Pending) throw new InvalidOperationException("The transaction has not begun.");
            Status = status;
        }
    }

    public enum MessageQueueErrorCode
    {
        QueueNotFound = unchecked((int)0xC00E0003),
        QueueExists = unchecked((int)0xC00E0005),
        IllegalQueuePathName = unchecked((int)0xC00E0014),
        IOTimeout = unchecked((int)0xC00E001B),
        IllegalFormatName = unchecked((int)0xC00E001E),
        TransactionUsage = unchecked((int)0xC00E0050),
        QueueDeleted = unchecked((int)0xC00E005A),
        RemoteMachineNotAvailable = unchecked((int)0xC00E0069)
    }

    // MSMQ's exception derives from ExternalException, a SystemException, which QueueMain catches.
    public class MessageQueueException : System.Runtime.InteropServices.ExternalException
    {
        public MessageQueueException(MessageQueueErrorCode code) : base("Message queue error " + code + ".", (int)code)
        {
            MessageQueueErrorCode = code;
        }

        public MessageQueueErrorCode MessageQueueErrorCode { get; private set; }
    }
}
