using System.Diagnostics;
using SolriDor.Common;

namespace SolriDor.Product630
{
    /// <summary>
    /// Traces how long the capture steps take: each report gives the time since the previous one.
    /// </summary>
    public static class MelraviaStopWatch
    {
        private static readonly Stopwatch watch = Stopwatch.StartNew();

        public static void Report(string step)
        {
            lock (watch)
            {
                MelraviaTrace.TraceInformation("{0}: {1} ms", step, watch.ElapsedMilliseconds);
                watch.Restart();
            }
        }
    }
}
