using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.CodeDom.Compiler;
using System.Threading;
using Agent.Common;
using Agent.Common.Models;
using Microsoft.CSharp;
using WebSocketSharp;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Runs the agent's program in a folder of its own under Mono, as nobody when root (whom Mono
    /// counts as SYSTEM). Its tests all serve port 8844, so they share this class and run one after
    /// the other.
    /// </summary>
    [Collection("Agent processes")]
    public class AcquisitionAgentTests : ProgramFolderTest, IDisposable
    {
        public AcquisitionAgentTests() : base("AcquisitionAgentTests")
        {
            // The agent's folder as built: its libraries, icon, samples and stand-in programs.
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(baseDirectory, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_directory, file.Substring(baseDirectory.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            File.WriteAllText(Path.Combine(_directory, "Acquisition Agent.ini"), "[General]\nEnableSimulationDevices=True\n[Devices]\nFileImport=False\n");
            OpenFolder();

            // An agent of an earlier test may still be closing; a second one would not serve.
            Assert.True(WaitFor(IsPortFree, 120), "port 8844 in use");
        }

        public void Dispose()
        {
            if (Directory.Exists(_directory))
            {
                Directory.Delete(_directory, true);
            }
        }

        /// <summary>
        /// Starts "Acquisition Agent.exe" and asks ws://127.0.0.1:8844/Agent for the devices the
        /// INI enables; "Exit" then closes it.
        /// </summary>
        [Fact]
        public void AgentStartsLogsAndServesTheDeviceList()
        {
            using (var agent = StartAgent(string.Empty))
            {
                try
                {
                    var received = new BlockingCollection<string>();
                    using (var client = new WebSocket("ws://127.0.0.1:8844/Agent"))
                    {
                        client.OnMessage += (sender, e) => received.Add(e.Data);
                        Assert.True(WaitFor(() =>
                        {
                            client.Connect();
                            return client.ReadyState == WebSocketState.Open;
                        }, 60), "agent not listening");
                        client.Send("{\"Message\":\"ListDevices\"}");
                        Assert.True(received.TryTake(out var answer, TimeSpan.FromSeconds(10)), "no answer");

                        var devices = MessageBroker.Deserialize<AgentDevice[]>(MessageBroker.Deserialize<AgentMessage>(answer).Data);
                        Assert.Equal(new[] { "PhosphorPlateFileImport", "Simulation", "PhosphorPlateSimulation" }, devices.Select(device => device.Name));
                    }

                    var log = string.Concat(Directory.GetFiles(Path.Combine(_directory, "home"), "Acquisition Agent_*.txt", SearchOption.AllDirectories)
                        .Select(path => File.ReadAllText(path)));
                    Assert.Contains("Application start.", log);
                    Assert.Contains("AgentBehavior received: {\"Message\":\"ListDevices\"}", log);

                    StartAgent("Exit").WaitForExit(30000);
                    Assert.True(agent.WaitForExit(15000), "agent still running");
                }
                finally
                {
                    if (!agent.HasExited)
                    {
                        agent.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Opens Preferences from the tray as the agent does, shows every tab, changes a setting
        /// and presses Done; the INI then holds it and the next load reads it back. A small program
        /// beside the agent drives its forms, so that they find their files in its folder.
        /// </summary>
        [Fact]
        public void PreferencesShowEveryTabAndDoneSavesTheIni()
        {
            Assert.Equal("tabs=7 saved=True", RunDriver(PreferencesDriver));
            Assert.Contains("EnableSimulationDevices = False", File.ReadAllText(Path.Combine(_directory, "Acquisition Agent.ini")));
        }

        /// <summary>
        /// The tray's Start Offline Mode, through the agent's handler in a small program beside the
        /// agent: the offline server stand-in starts, the browser stand-in loads its page at
        /// https://localhost:8855, and once the browser has ended the agent stops the server.
        /// </summary>
        [Fact]
        public void StartOfflineModeOpensTheOfflinePageAndStopsTheServerAfterTheBrowser()
        {
            Assert.Equal("server stopped", RunDriver(OfflineDriver));
            Assert.Equal(new[] { "https://localhost:8855", "Title: Imaging Offline" }, File.ReadAllLines(Path.Combine(_directory, "chrome.txt")));
        }

        /// <summary>Builds the driver program beside the agent, runs it and returns what it wrote.</summary>
        private string RunDriver(string source)
        {
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll", "System.Core.dll",
                Path.Combine(_directory, "Acquisition Agent.exe"), Path.Combine(_directory, "INIFileParser.dll") }, Path.Combine(_directory, "Driver.exe"))
            {
                GenerateExecutable = true
            };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            Run("chmod", $"-R a+rwX \"{_directory}\"").WaitForExit();

            var driver = StartProgram("Driver.exe", string.Empty);
            if (!driver.WaitForExit(60000))
            {
                driver.Kill();
                Assert.Fail("driver still running");
            }

            return File.ReadAllText(Path.Combine(_directory, "driver.txt"));
        }

        private const string PreferencesDriver = @"
using System; using System.IO; using System.Linq; using System.Reflection; using System.Windows.Forms; using Acquisition_Agent;
static class PreferencesDriver {
    static void Main() {
        var mainForm = new MainForm(false);
        typeof(Program).GetProperty(""MainForm"").SetValue(null, mainForm);
        var tabs = 0;
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) => {
            var dialog = Application.OpenForms.OfType<PreferencesDialog>().FirstOrDefault();
            if (dialog == null || !dialog.Visible) return;
            timer.Stop();
            var tabControl = (TabControl)dialog.Controls.Find(""tabControl"", true).Single();
            foreach (TabPage tabPage in tabControl.TabPages) { tabControl.SelectedTab = tabPage; Application.DoEvents(); if (tabPage.Visible) tabs++; }
            ((CheckBox)dialog.Controls.Find(""checkBoxEnableSimulation"", true).Single()).Checked = !AgentSettings.EnableSimulationDevices;
            dialog.BeginInvoke(new Action(((Button)dialog.Controls.Find(""buttonDone"", true).Single()).PerformClick));
        };
        mainForm.Shown += (s, e) => {
            timer.Start();
            typeof(MainForm).GetMethod(""ShowPreferencesDialog"", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mainForm, null);
            var enabled = AgentSettings.EnableSimulationDevices;
            AgentSettings.EnableSimulationDevices = !enabled;
            AgentSettings.LoadIni();
            File.WriteAllText(Path.Combine(Application.StartupPath, ""driver.txt""), ""tabs="" + tabs + "" saved="" + (AgentSettings.EnableSimulationDevices == enabled));
            mainForm.Close();
        };
        Application.Run(mainForm);
    }
}";

        private const string OfflineDriver = @"
using System; using System.Diagnostics; using System.IO; using System.Reflection; using System.Windows.Forms; using Acquisition_Agent;
static class OfflineDriver {
    static void Main() {
        var mainForm = new MainForm(false);
        var server = typeof(MainForm).GetField(""_offlineServerProcess"", BindingFlags.NonPublic | BindingFlags.Instance);
        var id = 0;
        var timer = new Timer { Interval = 250 };
        timer.Tick += (s, e) => {
            if (server.GetValue(mainForm) != null || Array.Exists(Process.GetProcesses(), p => p.Id == id)) return;
            timer.Stop();
            File.WriteAllText(Path.Combine(Application.StartupPath, ""driver.txt""), ""server stopped"");
            mainForm.Close();
        };
        mainForm.Shown += (s, e) => {
            typeof(MainForm).GetMethod(""startOfflineModeToolStripMenuItem_Click"", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mainForm, new object[] { mainForm, EventArgs.Empty });
            id = ((Process)server.GetValue(mainForm)).Id;
            timer.Start();
        };
        Application.Run(mainForm);
    }
}";

        private Process StartAgent(string arguments) => StartProgram("Acquisition Agent.exe", arguments);

        private static bool IsPortFree()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8844);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
