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
            foreach (var file in new[] { "Agent Watchdog.exe", "Agent.Common.dll", "BitFactory.Logging.dll", "INIFileParser.dll", "IconGreen.ico", "IconYellow.ico", "IconRed.ico" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_directory, file));
            }

            // A stand-in agent: holds the agent's mutex and leaves its process id beside it.
            var parameters = new CompilerParameters(new[] { "System.dll", Path.Combine(_directory, "Agent.Common.dll") }, Path.Combine(_directory, "Acquisition Agent.exe"))
            {
                GenerateExecutable = true
            };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class FakeAgent { static void Main() { bool owns; using (Acquisition_Agent.Win32.Kernel32.CreateMutex(\"Acquisition Agent Mutex\", out owns)) {" +
                " System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"started.txt\"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString());" +
                " System.Threading.Thread.Sleep(60000); } } }");
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            OpenFolder();
        }

        public void Dispose()
        {
            var startedFile = Path.Combine(_directory, "started.txt");
            if (File.Exists(startedFile))
            {
                try
                {
                    Process.GetProcessById(int.Parse(File.ReadAllText(startedFile))).Kill();
                }
                catch (ArgumentException)
                {
                }
            }

            Directory.Delete(_directory, true);
        }

        [Fact]
        public void StartsTheAgentWhenItIsDown()
        {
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
            File.WriteAllText(Path.Combine(_directory, "Agent Watchdog.ini"), "[General]\nWatchdogEnabled=False\n");
            using (var watchdog = StartWatchdog(string.Empty))
            {
                Assert.True(WaitFor(() => ReadLog().Contains("non-SYSTEM"), 30), "watchdog not running");
                Thread.Sleep(3000);
                Assert.False(watchdog.HasExited);

                StartWatchdog("Exit").WaitForExit(30000);

                Assert.True(watchdog.WaitForExit(15000), "watchdog still running");
            }
        }

        private Process StartWatchdog(string arguments) => StartProgram("Agent Watchdog.exe", arguments);

        private string ReadLog()
        {
            var home = Path.Combine(_directory, "home");
            return string.Concat(Directory.GetFiles(home, "Agent Watchdog_*.txt", SearchOption.AllDirectories)
                .Select(path => File.ReadAllText(path)));
        }
    }
}
