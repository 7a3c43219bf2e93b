// Stand-in for the WWS.Trace library (TraceListener), written from the client's calls.
using System;
using System.Diagnostics;
using System.IO;

namespace WWS.Trace
{
    /// <summary>
    /// Writes the trace to a log file, each line stamped with the time. Without a file name the
    /// log is "&lt;process name&gt;.log" in the user's temp folder.
    /// </summary>
    public class TraceListener : System.Diagnostics.TraceListener
    {
        private readonly object _lock = new object();
        private readonly string _fileName;
        private bool _lineStart = true;

        public TraceListener(string fileName)
        {
            _fileName = fileName ?? Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName + ".log");
        }

        public override void Write(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_fileName, (_lineStart ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") : "") + message);
                _lineStart = false;
            }
        }

        public override void WriteLine(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_fileName, (_lineStart ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") : "") + message + Environment.NewLine);
                _lineStart = true;
            }
        }
    }
}
