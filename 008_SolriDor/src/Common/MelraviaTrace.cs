// Missing part of SolriDor.Common, written from its callers in parts 002-022: the libraries'
// tracing, on System.Diagnostics.Trace, filtered by one TraceSwitch.
using System;
using System.Diagnostics;

namespace SolriDor.Common
{
    /// <summary>
    /// Writes error, warning and information lines to the Trace listeners when
    /// MelraviaTraceSwitch lets that level through.
    /// </summary>
    public static class MelraviaTrace
    {
        /// <summary>The switch that sets the level; its value comes from the application's config.</summary>
        public static TraceSwitch MelraviaTraceSwitch = new TraceSwitch("MelraviaTraceSwitch", "MelraviaTraceSwitch");

        /// <summary>Makes every line reach the listeners at once.</summary>
        public static void InitTrace()
        {
            Trace.AutoFlush = true;
        }

        public static void TraceError(string format, params object[] args)
        {
            Write(MelraviaTraceSwitch.TraceError, "Error", format, args);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Write(MelraviaTraceSwitch.TraceWarning, "Warning", format, args);
        }

        public static void TraceInformation(string format, params object[] args)
        {
            Write(MelraviaTraceSwitch.TraceInfo, "Information", format, args);
        }

        public static void TraceException(string message, Exception exception)
        {
            Write(MelraviaTraceSwitch.TraceError, "Exception", message + " " + exception, null);
        }

        /// <summary>A failure that the code caught and goes on from.</summary>
        public static void Fail(string message)
        {
            Write(MelraviaTraceSwitch.TraceError, "Fail", message, null);
        }

        public static void Fail(string message, Exception exception)
        {
            Write(MelraviaTraceSwitch.TraceError, "Fail", message + " " + exception, null);
        }

        private static void Write(bool enabled, string category, string format, object[] args)
        {
            if (!enabled)
            {
                return;
            }

            string message = format;
            if (args != null && args.Length > 0)
            {
                // Callers also pass a text without placeholders followed by the exception or value
                // to show: those arguments are appended.
                try
                {
                    message = format.IndexOf('{') < 0 ? format + " " + string.Join(" ", args) : string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " " + string.Join(" ", args);
                }
            }

            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message, category);
        }
    }
}
