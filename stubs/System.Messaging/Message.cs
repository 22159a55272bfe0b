// Stands in for MSMQ (System.Messaging.Message, MessagePropertyFilter, BinaryMessageFormatter): a message with the
// body, Id, CorrelationId and ResponseQueue that QueueMain (part 016) uses, stored by QueueStore.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace System.Messaging
{
    public class Message : IDisposable
    {
        // An id no sent message has, as MSMQ gives for a message without a correlation id.
        private const string NoId = "00000000-0000-0000-0000-000000000000\\0";

        private object _body;
        private byte[] _bodyBytes;
        private string _correlationId = NoId;
        private bool _correlationRead = true;

        public Message() { }

        internal Message(object body) { Body = body; }

        internal Message(StoredMessage stored, MessagePropertyFilter filter, IMessageFormatter formatter)
        {
            _bodyBytes = stored.Body;
            Id = stored.Id;
            _correlationId = stored.CorrelationId ?? NoId;
            _correlationRead = filter.CorrelationId;
            ResponseQueue = stored.ResponseQueue == null ? null : new MessageQueue(stored.ResponseQueue);
            Formatter = formatter;
        }

        public IMessageFormatter Formatter { get; set; }

        // A received body is read with the formatter once; later reads give the same object.
        public object Body
        {
            get
            {
                if (_body == null && _bodyBytes != null) _body = (Formatter ?? new BinaryMessageFormatter()).Read(_bodyBytes);
                return _body;
            }
            set { _body = value; _bodyBytes = null; }
        }

        public string Id { get; private set; }

        public string CorrelationId
        {
            get
            {
                if (!_correlationRead) throw new InvalidOperationException("CorrelationId was not retrieved when the message was received.");
                return _correlationId;
            }
            set { _correlationId = value; _correlationRead = true; }
        }

        public MessageQueue ResponseQueue { get; set; }

        // Gives the message a new Id, as each send does, and the record the store keeps.
        internal StoredMessage ToStored(IMessageFormatter queueFormatter)
        {
            Id = QueueStore.NewId();
            byte[] body = _bodyBytes ?? (Formatter ?? queueFormatter ?? new BinaryMessageFormatter()).Write(_body);
            return new StoredMessage { Id = Id, CorrelationId = _correlationRead ? _correlationId : NoId, ResponseQueue = ResponseQueue == null ? null : ResponseQueue.Path, Body = body };
        }

        public void Dispose() { }
    }

    public class MessagePropertyFilter
    {
        public bool CorrelationId { get; set; }

        // As with MSMQ, the defaults do not include CorrelationId.
        public void SetDefaults() { CorrelationId = false; }
    }

    public interface IMessageFormatter
    {
        object Read(byte[] body);
        byte[] Write(object body);
    }

    public class BinaryMessageFormatter : IMessageFormatter
    {
        public object Read(byte[] body)
        {
            using (MemoryStream stream = new MemoryStream(body))
                return new BinaryFormatter().Deserialize(stream);
        }

        public byte[] Write(object body)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, body);
                return stream.ToArray();
            }
        }
    }
}
