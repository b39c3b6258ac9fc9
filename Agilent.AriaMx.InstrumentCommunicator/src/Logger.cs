/*
 * Writes log lines to a file named after the entry assembly: for example, Foo.exe logs to Foo.log
 * in the current directory. Setting Source recomputes the file name and empties the file. Each
 * write appends one quoted, comma-separated line while holding a per-instance lock, so concurrent
 * writes through one logger do not interleave.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    public interface ILogger
    {
        string Source { get; set; }
        void Write(String message);
        void WriteWithThreadID(String message);
       
    }

    public abstract class BaseLogger : ILogger
    {
        private string _source;
        public BaseLogger()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            // Source is virtual, so for a FileLogger this call runs the overriding setter, and the
            // log file is truncated as soon as the logger is constructed.
            Source = System.IO.Path.GetFileNameWithoutExtension(assembly.Location);
        }

        public abstract void Write(String message);
        public abstract void WriteWithThreadID(String message);


        public virtual String Source
        {
            get { return _source; }
            set { _source = value; }
        }
    }

    public class FileLogger : BaseLogger
    {
        private string _fileName;
        private readonly object _writeLock = new object();
        public override String Source
        {
            get { return base.Source; }
            set
            {
                base.Source = value;
                _fileName = Path.ChangeExtension(base.Source, ".log");
                ClearFileContent(_fileName);
            }
        }

        private void ClearFileContent(string path)
        {
            File.Create(path).Close();
        }


        public override void Write(string message)
        {
            // Example: message "start" gives a line of the form "time","start", with the time in
            // UTC.
            var logEntry = string.Format("\"{0}\",\"{1}\"\r\n", DateTime.UtcNow, message);
            lock (_writeLock)
            {
                File.AppendAllText(_fileName, logEntry);
            }
        }

        public override void WriteWithThreadID(string message)
        {
            var threadid = Thread.CurrentThread.ManagedThreadId;
            // The managed thread ID is appended to the message text, so "start" on thread 7
            // becomes "start-(7)".
            var logEntry = string.Format("\"{0}\",\"{1}-({2})\"\r\n", DateTime.UtcNow, message, threadid);
            lock (_writeLock)
            {
                File.AppendAllText(_fileName, logEntry);
            }
        }
    }
}
