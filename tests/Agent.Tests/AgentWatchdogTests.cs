/*
 * Tests the watchdog by running it from a scratch folder with an INI written for each test, then
 * watching for effects. These are a file that FakeAgent writes when launched, lines in the
 * watchdog's logs under home, the process exiting, and a file an xdg-open script writes. The
 * constructor copies the watchdog and its libraries and compiles FakeAgent as "Acquisition
 * Agent.exe", so the watchdog finds a program by the agent's name to launch. Dispose kills each
 * process whose command line mentions the folder before deleting it, since launched agents can
 * outlive the watchdog.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Runs "Agent Watchdog.exe" under Mono in a folder of its own. As root the watchdog counts as
    /// SYSTEM and quits, so there it runs as nobody. The agent's mutex is one per user, so these
    /// tests and the agent's own run one after the other.
    /// </summary>
    [Collection("Agent processes")]
    public class AgentWatchdogTests : ProgramFolderTest, IDisposable
    {
        public AgentWatchdogTests() : base("AgentWatchdogTests")
        {
            // Only these files are copied here; the incident test later copies the whole build
            // output over them.
            foreach (var file in new[] { "Agent Watchdog.exe", "Agent.Common.dll", "BitFactory.Logging.dll", "INIFileParser.dll", "IconGreen.ico", "IconYellow.ico", "IconRed.ico" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_directory, file));
            }

            // A stand-in agent: holds the agent's mutex and leaves its process id beside it.
            var parameters = new CompilerParameters(new[] { "System.dll", Path.Combine(_directory, "Agent.Common.dll") }, Path.Combine(_directory, "Acquisition Agent.exe"))
            {
                GenerateExecutable = true
            };
            // FakeAgent takes the mutex through the Kernel32 wrapper in Agent.Common.dll, writes
            // its process id to started.txt and holds the mutex for sixty seconds.
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class FakeAgent { static void Main() { bool owns; using (Acquisition_Agent.Win32.Kernel32.CreateMutex(\"Acquisition Agent Mutex\", out owns)) {" +
                " System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"started.txt\"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString());" +
                " System.Threading.Thread.Sleep(60000); } } }");
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            OpenFolder();
        }

        public void Dispose()
        {
            // Whatever still runs from this folder: the stand-in agent, or an agent the watchdog
            // started.
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    // /proc/<pid>/cmdline holds the program and its arguments, so a match on the
                    // folder path finds what was started from here; processes that end or cannot
                    // be read throw and are skipped.
                    if (File.ReadAllText($"/proc/{process.Id}/cmdline").Contains(_directory))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch (SystemException)
                {
                }
            }

            Directory.Delete(_directory, true);
        }

        [Fact]
        public void StartsTheAgentWhenItIsDown()
        {
            // With no agent running, the watchdog is expected to launch FakeAgent, whose
            // started.txt is the signal waited for below.
            File.WriteAllText(Path.Combine(_directory, "Agent Watchdog.ini"), "[General]\nStartupDelay=0\nWatchdogInterval=1\n");
            using (var watchdog = StartWatchdog(string.Empty))
            {
                try
                {
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(_directory, "started.txt")), 30), "agent not started");
                    Assert.Contains("Watchdog detected Acquisition Agent process not running", ReadLog());
                }
                finally
                {
                    watchdog.Kill();
                }
            }
        }

        [Fact]
        public void ExitArgumentClosesTheRunningWatchdog()
        {
            // With WatchdogEnabled=False the watchdog is not expected to launch anything, so this
            // test sees only the Exit path.
            File.WriteAllText(Path.Combine(_directory, "Agent Watchdog.ini"), "[General]\nWatchdogEnabled=False\n");
            using (var watchdog = StartWatchdog(string.Empty))
            {
                // The non-SYSTEM log line shows the watchdog got past its account check; the
                // three-second pause then shows it stays up instead of quitting.
                Assert.True(WaitFor(() => ReadLog().Contains("non-SYSTEM"), 30), "watchdog not running");
                Thread.Sleep(3000);
                Assert.False(watchdog.HasExited);

                // A second instance started with Exit is expected to make the first one close and
                // then end itself.
                StartWatchdog("Exit").WaitForExit(30000);

                Assert.True(watchdog.WaitForExit(15000), "watchdog still running");
            }
        }

        [Fact]
        public void IncidentReportNamesTheKilledAgentsLastLog()
        {
            // The agent's own program beside the watchdog, as the README copies it: it starts,
            // logs, and is killed.
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(baseDirectory, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_directory, file.Substring(baseDirectory.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            // Everyone gets read and write access, and execute on folders, so the launched program
            // can write its home folder and logs whatever account it runs under.
            Run("chmod", $"-R a+rwX \"{_directory}\"").WaitForExit();
            var home = Path.Combine(_directory, "home");
            using (var agent = StartProgram("Acquisition Agent.exe", string.Empty))
            {
                // The first log file under home shows the agent has started; it is then killed
                // rather than sent Exit, which is what the watchdog should report.
                Assert.True(WaitFor(() => Directory.GetFiles(home, "Acquisition Agent_*.txt", SearchOption.AllDirectories).Any(), 60), "agent not logging");
                agent.Kill();
                agent.WaitForExit();
            }

            // Single asserts the killed agent left exactly one log file, whose path the report
            // must name.
            var agentLog = Directory.GetFiles(home, "Acquisition Agent_*.txt", SearchOption.AllDirectories).Single();
            File.WriteAllText(Path.Combine(_directory, "Agent Watchdog.ini"), "[General]\nStartupDelay=0\nWatchdogInterval=1\n");
            // Dispose ends the watchdog and the agent it starts again.
            StartWatchdog(string.Empty);
            // Last error line is waited for first; the other report entries are then checked in
            // the same log.
            Assert.True(WaitFor(() => ReadLog().Contains("Last error line"), 30), "no incident report");
            // The trailing newline makes the match end at the path, so a longer path that merely
            // begins with it would not pass.
            Assert.Contains("Last log file: " + agentLog + "\n", ReadLog());
            Assert.Contains("Last start line: " + File.ReadLines(agentLog).First(line => line.Contains("Application start.")), ReadLog());
        }

        [Fact]
        public void ShowLogFilesHandsTheLogFolderToTheOpener()
        {
            // A system tray for the watchdog's icon (Debian's trayer), and an opener on the PATH
            // that notes the folder it is given.
            File.WriteAllText(Path.Combine(_directory, "Agent Watchdog.ini"), "[General]\nWatchdogEnabled=False\n");
            var opened = Path.Combine(_directory, "opened.txt");
            var opener = Path.Combine(_directory, "bin", "xdg-open");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            // The script writes its first argument to opened.txt, so the folder the watchdog hands
            // to xdg-open can be read back.
            File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
            Run("chmod", $"a+rx \"{opener}\"").WaitForExit();
            using (var trayer = Process.Start(new ProcessStartInfo("trayer") { UseShellExecute = false }))
            {
                try
                {
                    // --sync makes xdotool wait until a window named exactly panel exists.
                    Assert.True(Xdotool("search --sync --name \"^panel$\""), "no tray");
                    var path = Environment.GetEnvironmentVariable("PATH");
                    // PATH is changed only around the start, so the watchdog finds the script's
                    // folder first, then restored for the rest of the test.
                    Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
                    var watchdog = StartWatchdog(string.Empty);
                    Environment.SetEnvironmentVariable("PATH", path);
                    Assert.True(WaitFor(() => ReadLog().Contains("non-SYSTEM"), 30), "watchdog not running");

                    // The icon's menu: Enable Watchdog, Start Acquisition Agent, Show Log Files.
                    Assert.True(WaitFor(() => Xdotool("search --name \"^panel$\" mousemove --window %1 12 12 click 1")
                        && Xdotool("sleep 1 key --delay 300 Down Down Down Return")
                        && WaitFor(() => File.Exists(opened), 3), 30), "log folder not opened");
                    // The watchdog must still be running two seconds after the click, so opening
                    // the folder does not end it.
                    Thread.Sleep(2000);
                    Assert.False(watchdog.HasExited, "watchdog ended");
                    // The opener's argument must be a folder that holds the watchdog's own log
                    // files.
                    Assert.NotEmpty(Directory.GetFiles(File.ReadAllText(opened).Trim(), "Agent Watchdog_*.txt"));
                }
                finally
                {
                    trayer.Kill();
                }
            }
        }

        /// <summary>
        /// Runs xdotool and reports success only when it exits with code 0 within thirty seconds; a
        /// hung run is killed and counts as failure.
        /// </summary>
        private static bool Xdotool(string arguments)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                if (!xdotool.WaitForExit(30000))
                {
                    xdotool.Kill();
                }

                return xdotool.HasExited && xdotool.ExitCode == 0;
            }
        }

        private Process StartWatchdog(string arguments) => StartProgram("Agent Watchdog.exe", arguments);

        /// <summary>
        /// Joins every watchdog log under home, in any subfolder, so callers can search all of it
        /// as one string.
        /// </summary>
        private string ReadLog()
        {
            var home = Path.Combine(_directory, "home");
            return string.Concat(Directory.GetFiles(home, "Agent Watchdog_*.txt", SearchOption.AllDirectories)
                .Select(path => File.ReadAllText(path)));
        }
    }
}
