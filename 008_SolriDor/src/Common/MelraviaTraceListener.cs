// Missing part of SolriDor.Common, written from its callers in parts 007 and 009: the trace log
// file of a program, in the data folder.
using System;
using System.Diagnostics;
using System.IO;

namespace SolriDor.Common
{
    /// <summary>
    /// Writes the Trace output to MelraviaTrace.log in Rules.MelraviaDirectory. One listener is
    /// open at a time: CreateInstance hands back the open one.
    /// </summary>
    public class MelraviaTraceListener : TextWriterTraceListener
    {
        private static readonly object sync = new object();

        private static MelraviaTraceListener current;

        private MelraviaTraceListener(TextWriter writer) : base(writer, "MelraviaTraceListener")
        {
        }

        private static string LogFileName
        {
            get { return Path.Combine(Rules.MelraviaDirectory, "MelraviaTrace.log"); }
        }

        /// <summary>Opens the log (appending), registers it with Trace and writes the version line.</summary>
        public static MelraviaTraceListener CreateInstance(string version)
        {
            lock (sync)
            {
                if (current == null)
                {
                    Directory.CreateDirectory(Rules.MelraviaDirectory);
                    FileStream stream = new FileStream(LogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    current = new MelraviaTraceListener(new StreamWriter(stream) { AutoFlush = true });
                    Trace.Listeners.Add(current);
                }

                current.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} trace started, version {1}", DateTime.Now, version));
                return current;
            }
        }

        /// <summary>Removes the listener from Trace and closes the file.</summary>
        public override void Close()
        {
            lock (sync)
            {
                Trace.Listeners.Remove(this);
                if (current == this)
                {
                    current = null;
                }

                base.Close();
            }
        }
    }
}
