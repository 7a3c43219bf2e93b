// Stand-in for the WWS.Trace library (Tracer), written from the client's calls.

namespace WWS.Trace
{
    /// <summary>
    /// Short forms for writing to System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        /// <summary>
        /// An error line, with details (a stack trace, say) on the lines after it.
        /// </summary>
        public static void Error(string message, string details = null)
        {
            System.Diagnostics.Trace.TraceError(details == null ? message : message + System.Environment.NewLine + details);
        }
    }
}
