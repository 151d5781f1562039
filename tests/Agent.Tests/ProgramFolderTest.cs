using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Agent.Tests
{
    /// <summary>
    /// What AcquisitionAgentTests, AgentWatchdogTests and ImagingAgentTests share: a folder of the test's own with
    /// its home (also the temp folder, where the mutexes' lock files lie), and its programs run
    /// under Mono, as nobody when root (whom Mono counts as SYSTEM).
    /// </summary>
    public abstract class ProgramFolderTest
    {
        protected readonly string _directory;
        protected readonly bool _isRoot = Environment.UserName == "root";

        protected ProgramFolderTest(string name)
        {
            _directory = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_directory, "home"));
        }

        /// <summary>
        /// Opens the folder to everyone, and as root copies the display's authority into it.
        /// </summary>
        protected void OpenFolder()
        {
            var xauthority = Environment.GetEnvironmentVariable("XAUTHORITY");
            if (_isRoot && File.Exists(xauthority))
            {
                File.Copy(xauthority, Path.Combine(_directory, "xauth"));
            }

            Run("chmod", $"-R a+rwX \"{_directory}\"").WaitForExit();
        }

        protected Process StartProgram(string program, string arguments)
        {
            var mono = $"mono \"{Path.Combine(_directory, program)}\" {arguments}";
            return _isRoot ? Run("setpriv", "--reuid=65534 --regid=65534 --clear-groups " + mono) : Run("sh", $"-c '{mono}'");
        }

        protected Process Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = _directory
            };
            startInfo.EnvironmentVariables["HOME"] = Path.Combine(_directory, "home");
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["TMPDIR"] = Path.Combine(_directory, "home");
            if (_isRoot)
            {
                startInfo.EnvironmentVariables["XAUTHORITY"] = Path.Combine(_directory, "xauth");
            }

            return Process.Start(startInfo);
        }

        protected static bool WaitFor(Func<bool> condition, int seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(250);
            }

            return true;
        }
    }
}
