/*
 * Stops in the debugger on each traced WriteLine and discards plain Write output.
 */
using System.Diagnostics;

namespace WPF_Smart {
    public class DebugTraceListener : TraceListener
    {
        public override void Write(string message) {
        }

        public override void WriteLine(string message) {
            System.Diagnostics.Debugger.Break();
        }
    }
}
