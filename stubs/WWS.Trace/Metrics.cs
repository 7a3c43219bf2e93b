// Stand-in for the WWS.Trace library (Metrics), written from the client's calls.
using System.Collections.Concurrent;

namespace WWS.Trace
{
    /// <summary>
    /// Named measurements (queue lengths and the like). The latest value of each is kept, and a
    /// changed value is written to the trace.
    /// </summary>
    public static class Metrics
    {
        private static readonly ConcurrentDictionary<string, long> _values = new ConcurrentDictionary<string, long>();

        public static void SetMetric(string name, long value)
        {
            long old;
            if (_values.TryGetValue(name, out old) && old == value)
                return;
            _values[name] = value;
            System.Diagnostics.Trace.WriteLine(name + " = " + value, "Metric");
        }
    }
}
