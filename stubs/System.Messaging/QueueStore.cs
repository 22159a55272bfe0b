// Stands in for MSMQ (System.Messaging): the file-backed store behind the MessageQueue stand-in.
// Each private queue is a folder under the root folder named by the environment variable MSMQ_STANDIN_ROOT
// (default: the folder "msmq" beside the program). The folder holds "queue.info" (its transactional flag) and one
// file per message, "<send time>-<process>-<number>.msg", read in name order (FIFO). A message being received in a
// transaction is renamed to ".held-<guid>"; a message sent in a transaction waits as ".pend-<guid>" until Commit.
// Every step is a single file create or rename, so several processes can share the queues.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace System.Messaging
{
    [Serializable]
    internal class StoredMessage
    {
        public string Id;
        public string CorrelationId;
        public string ResponseQueue;
        public byte[] Body;
    }

    internal static class QueueStore
    {
        private const string FormatNamePrefix = "FORMATNAME:DIRECT=OS:";
        private static readonly string ProcessTag = Process.GetCurrentProcess().Id.ToString("D7");
        private static readonly string MachineGuid = Guid.NewGuid().ToString("B");
        private static long _counter;

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MSMQ_STANDIN_ROOT");
                return string.IsNullOrEmpty(root) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msmq") : root;
            }
        }

        public static bool IsFormatName(string path)
        {
            return path != null && path.StartsWith(FormatNamePrefix, StringComparison.OrdinalIgnoreCase);
        }

        // Both "machine\Private$\name" and "FormatName:DIRECT=OS:machine\Private$\name" give the folder of the queue.
        public static string Folder(string path)
        {
            string rest = IsFormatName(path) ? path.Substring(FormatNamePrefix.Length) : path;
            string[] parts = rest == null ? new string[0] : rest.Split('\\');
            if (parts.Length != 3 || parts[2].Length == 0 || !parts[1].Equals("private$", StringComparison.OrdinalIgnoreCase))
                throw new MessageQueueException(IsFormatName(path) ? MessageQueueErrorCode.IllegalFormatName : MessageQueueErrorCode.IllegalQueuePathName);
            string machine = parts[0];
            if (machine != "." && !machine.Equals("localhost", StringComparison.OrdinalIgnoreCase) && !machine.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new MessageQueueException(MessageQueueErrorCode.RemoteMachineNotAvailable);
            string name = string.Empty;
            foreach (char c in parts[2].ToLowerInvariant())
                name += (char.IsLetterOrDigit(c) && c < 128) || c == '-' || c == '_' || c == '.' ? c.ToString() : "%" + ((int)c).ToString("X4");
            return Path.Combine(Root, name);
        }

        public static bool Exists(string folder)
        {
            return File.Exists(Path.Combine(folder, "queue.info"));
        }

        // The queue's folder, after checking that the queue exists and has the mode the call needs.
        public static string Open(string path, bool? transactional)
        {
            string folder = Folder(path);
            if (!Exists(folder)) throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            if (transactional.HasValue && transactional.Value != IsTransactional(folder))
                throw new MessageQueueException(MessageQueueErrorCode.TransactionUsage);
            return folder;
        }

        public static bool IsTransactional(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, "queue.info")).Trim() == "transactional=true";
        }

        public static void Create(string folder, bool transactional)
        {
            Directory.CreateDirectory(folder);
            string temp = Path.Combine(folder, "queue.info.tmp-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(temp, "transactional=" + (transactional ? "true" : "false"));
            try { File.Move(temp, Path.Combine(folder, "queue.info")); }
            catch (IOException) { File.Delete(temp); throw new MessageQueueException(MessageQueueErrorCode.QueueExists); }
        }

        public static void Delete(string folder)
        {
            string gone = Path.Combine(Root, ".deleted-" + Guid.NewGuid().ToString("N"));
            try { Directory.Move(folder, gone); }
            catch (IOException) { throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound); }
            Directory.Delete(gone, true);
        }

        public static string NewId()
        {
            return MachineGuid + "\\" + Interlocked.Increment(ref _counter);
        }

        // Writes the message under a new FIFO name; with a suffix other than ".msg" it stays hidden from readers.
        public static string Write(string folder, StoredMessage message, string suffix)
        {
            string name = DateTime.UtcNow.Ticks.ToString("D19") + "-" + ProcessTag + "-" + Interlocked.Increment(ref _counter).ToString("D12");
            string temp = Path.Combine(folder, name + ".tmp-" + Guid.NewGuid().ToString("N"));
            using (FileStream stream = new FileStream(temp, FileMode.CreateNew))
                new BinaryFormatter().Serialize(stream, message);
            File.Move(temp, Path.Combine(folder, name + suffix));
            return Path.Combine(folder, name + suffix);
        }

        // Puts a held or pending message file back under its ".msg" name, where readers see it in its FIFO place.
        public static void Show(string file)
        {
            File.Move(file, file.Substring(0, file.LastIndexOf('.')) + ".msg");
        }

        public static StoredMessage Read(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return (StoredMessage)new BinaryFormatter().Deserialize(stream);
        }

        // The head message's file, renamed to a name of the caller's own when take is true; null when the queue is empty.
        public static string Head(string folder, bool take)
        {
            string[] files;
            try { files = Directory.GetFiles(folder, "*.msg"); }
            catch (DirectoryNotFoundException) { throw new MessageQueueException(MessageQueueErrorCode.QueueDeleted); }
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (!file.EndsWith(".msg", StringComparison.Ordinal)) continue;
                if (!take) return file;
                string held = file.Substring(0, file.Length - 4) + ".held-" + Guid.NewGuid().ToString("N");
                try { File.Move(file, held); return held; }
                catch (IOException) { }
            }
            return null;
        }

        // Polls the queue until a message is at its head or the timeout has passed.
        public static string WaitForHead(string folder, TimeSpan timeout, bool take)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                string file = Head(folder, take);
                if (file != null) return file;
                if (DateTime.UtcNow >= deadline) throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
                Thread.Sleep(10);
            }
        }

        public static void Purge(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.msg"))
                if (file.EndsWith(".msg", StringComparison.Ordinal)) File.Delete(file);
        }
    }
}
