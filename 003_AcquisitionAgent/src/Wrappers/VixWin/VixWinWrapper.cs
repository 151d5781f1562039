using System;
using System.Diagnostics;
using System.IO;

namespace Acquisition_Agent.Wrappers.VixWin
{
    /// <summary>
    /// Starts VixWin on a patient from its command line: /I the patient id, /N the name, and /A to
    /// open the acquisition. The program then stores its images and volumes in its own folders.
    /// </summary>
    public static class VixWinWrapper
    {
        /// <summary>
        /// VixWin's program in the 32-bit Program Files folder; where the system has none (Linux),
        /// the folder is taken from the current directory.
        /// </summary>
        public static string ExecutablePath { get; set; } =
            Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "VixWin", "VixWin.exe"));

        /// <summary>Returns the started process, or null when VixWin is not installed.</summary>
        public static Process StartVixWin(string patientId, string lastName, string firstName, bool acquire)
        {
            if (!File.Exists(ExecutablePath))
            {
                Program.Logger.LogError("VixWin not found: " + ExecutablePath);
                return null;
            }

            string arguments = $"/I\"{patientId}\" /N\"{lastName}, {firstName}\"" + (acquire ? " /A" : string.Empty);

            return Process.Start(new ProcessStartInfo(ExecutablePath, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(ExecutablePath)
            });
        }
    }
}
