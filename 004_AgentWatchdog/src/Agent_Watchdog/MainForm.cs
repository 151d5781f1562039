/*
 * Runs a hidden tray form that periodically checks whether the acquisition agent is running and
 * starts it again when it is not. The constructor loads the INI settings, places the window off
 * every screen and starts a timer whose interval comes from WatchdogSettings. Each tick waits out
 * the startup delay, stops when the watchdog is disabled or when this process is not in the active
 * console session, and probes the agent's named mutex. If the agent is not seen, the tick counts a
 * start attempt and writes an incident report on the first one. The tray icon shows the state:
 * green when the agent is seen, yellow when disabled, red after an error. The menu, the Exit
 * button and a custom window message all end in Application.Exit, and closing the form saves the
 * settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Acquisition_Agent.Win32;

namespace Agent_Watchdog
{
    public class MainForm : Form
    {
        /// <summary>
        /// Set once at construction; timerWatch_Tick compares the elapsed UTC time against it to
        /// apply the startup delay.
        /// </summary>
        private readonly DateTime _startupTime;
        private readonly Icon _greenIcon;
        private readonly Icon _yellowIcon;
        private readonly Icon _redIcon;

        /// <summary>
        /// Counts consecutive start attempts since the agent was last seen running; it is reset to
        /// zero when the agent mutex is found and compared with WatchdogSettings.AgentStartTries on
        /// each tick.
        /// </summary>
        private int _agentStartTries;

        public MainForm()
        {
            InitializeComponent();

            // A failed load is only logged, and the form keeps running with whatever settings data
            // was already in memory.
            try
            {
                WatchdogSettings.LoadIni();
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error loading INI settings. Message: {e.Message}");
                Program.Logger.LogError(e);
            }

            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;

            // Starts at (0,0), so after the loop it holds the smallest screen X and Y, which are
            // never greater than zero.
            var topLeft = Point.Empty;
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.Bounds.X < topLeft.X)
                {
                    topLeft.X = screen.Bounds.X;
                }

                if (screen.Bounds.Y < topLeft.Y)
                {
                    topLeft.Y = screen.Bounds.Y;
                }
            }
            // Puts the window entirely above and to the left of every screen so it never shows;
            // for example, a monitor at X = -1920 and a form 200 wide give X = -2120.
            Location = new Point(topLeft.X - Width, topLeft.Y - Height);

            // The icons are loaded from files beside the executable, and a missing file makes the
            // constructor throw.
            _greenIcon = new Icon(Path.Combine(Application.StartupPath, "IconGreen.ico"));
            _yellowIcon = new Icon(Path.Combine(Application.StartupPath, "IconYellow.ico"));
            _redIcon = new Icon(Path.Combine(Application.StartupPath, "IconRed.ico"));
            _notifyIcon.Icon = WatchdogSettings.WatchdogEnabled ? _greenIcon : _yellowIcon;
            _startupTime = DateTime.UtcNow;

            // WatchdogInterval is in seconds and replaces the designer's 1000 ms; for example, the
            // default 5 becomes 5000 ms.
            _timerWatch.Interval = (int)TimeSpan.FromSeconds(WatchdogSettings.WatchdogInterval).TotalMilliseconds;
            _timerWatch.Start();
        }

        protected override void WndProc(ref Message m)
        {
            // Program sends this message to the window titled "Agent Watchdog" when it is started
            // with the Exit argument; the message is still passed to the base handler afterwards.
            if (m.Msg == Program.ExitMessage)
            {
                ExitApplication();
            }

            base.WndProc(ref m);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The form only owns the tray icon, timer and message loop, so it hides as soon as it
            // first appears.
            Hide();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit raises FormClosing on open forms, so every exit path saves the
            // settings, including a toggled enable flag.
            WatchdogSettings.SaveIni();
        }

        private void _buttonExit_Click(object sender, EventArgs e)
        {
            ExitApplication();
        }

        private void _notifyIcon_Click(object sender, EventArgs e)
        {
            // Refreshes the check mark from the setting before showing the menu at the cursor,
            // because the flag may have changed since the menu was last shown.
            enableWatchdogToolStripMenuItem.Checked = WatchdogSettings.WatchdogEnabled;
            _contextMenuStrip.Show(Cursor.Position);
        }

        private void enableWatchdogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The toggle only changes the in-memory settings; it reaches the INI file when the
            // form closes.
            WatchdogSettings.WatchdogEnabled = !WatchdogSettings.WatchdogEnabled;
            _notifyIcon.Icon = WatchdogSettings.WatchdogEnabled ? _greenIcon : _yellowIcon;
        }

        private void startAcquisitionAgentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Failures are logged and shown with the red icon, but the start-attempt counter
                // is left unchanged.
                RunAcquisitionAgent();
            }
            catch (Exception exception)
            {
                Program.Logger.LogError($"Error running the acquisition agent manually. Message: {exception.Message}");
                Program.Logger.LogError(exception);
                _notifyIcon.Icon = _redIcon;
            }
        }

        private void showLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Off Windows a folder has no shell-open; the desktop's opener takes it instead.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Process.Start(WatchdogSettings.AppDataPath);
            }
            else
            {
                Process.Start("xdg-open", $"\"{WatchdogSettings.AppDataPath}\"");
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExitApplication();
        }

        private void timerWatch_Tick(object sender, EventArgs e)
        {
            // Ticks within StartupDelay seconds of construction do nothing; with the default of
            // 30, every tick up to 30 seconds after startup returns here.
            if (DateTime.UtcNow - _startupTime <= TimeSpan.FromSeconds(WatchdogSettings.StartupDelay))
            {
                return;
            }

            // When the watchdog is disabled the icon turns yellow and nothing else happens; the
            // counter keeps its value.
            if (!WatchdogSettings.WatchdogEnabled)
            {
                _notifyIcon.Icon = _yellowIcon;
                return;
            }

            // The session comparison needs the active console session id; if it cannot be read,
            // the tick is abandoned with a red icon.
            try
            {
                // Ignore the agent check if the remote session is still active
                if (Kernel32.WTSGetActiveConsoleSessionId() != Process.GetCurrentProcess().SessionId)
                {
                    // Nothing else changes here, so the icon keeps its last colour while another
                    // session is active.
                    return;
                }
            }
            catch (Exception exception)
            {
                Program.Logger.LogError($"Unable to determine active session. Message: {exception.Message}");
                Program.Logger.LogError(exception);
                _notifyIcon.Icon = _redIcon;
                return;
            }

            try
            {
                // Create system mutex, if successful then it isn't running so proceed to attempt to start the agent
                bool slaveSystemMutex;
                // The returned object is disposed at the end of this block, so only the flag is
                // kept between ticks.
                using (Kernel32.CreateMutex("Acquisition Agent Mutex", out slaveSystemMutex))
                {
                    if (!slaveSystemMutex)
                    {
                        // Agent is still running, so don't proceed to attempt to start it
                        _agentStartTries = 0;
                        // Seeing the agent clears the attempt count, so a later outage gets a
                        // fresh set of tries and a new incident report.
                        _notifyIcon.Icon = _greenIcon;
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                Program.Logger.LogError($"Unable to create Agent mutex. Message: {exception.Message}");
                Program.Logger.LogError(exception);
                _notifyIcon.Icon = _redIcon;
                return;
            }

            try
            {
                // The cap keeps the counter from wrapping to a negative value after a very large
                // number of failing ticks.
                if (_agentStartTries < int.MaxValue)
                {
                    _agentStartTries++;
                }

                // With AgentStartTries = 5, attempts 1 to 5 start the agent and attempt 1 also
                // writes the incident report. Attempt 6 throws once, so the failure is logged and
                // the icon goes red, and attempts 7 onward do nothing.
                if (_agentStartTries <= WatchdogSettings.AgentStartTries)
                {
                    if (_agentStartTries == 1)
                    {
                        CreateIncidentReport();
                    }

                    RunAcquisitionAgent();
                }
                else if (_agentStartTries == WatchdogSettings.AgentStartTries + 1)
                {
                    // Thrown only on the attempt just after the limit, so the error is logged once
                    // per outage rather than on every tick.
                    throw new Exception(
                        $"Exceeded the number of agent start tries: {WatchdogSettings.AgentStartTries}");
                }
            }
            catch (Exception exception)
            {
                // Any start failure, including an exception from launching the agent, turns the
                // icon red until a later tick sets another colour.
                Program.Logger.LogError($"Unable to start Acquisition Agent. Message: {exception.Message}");
                Program.Logger.LogError(exception);
                _notifyIcon.Icon = _redIcon;
            }
        }

        private void ExitApplication()
        {
            // Closes the open forms and ends the message loop, which saves the settings in
            // MainForm_FormClosing.
            Application.Exit();
        }

        private void CreateIncidentReport()
        {
            // Each section below catches its own errors and leaves "Unknown" in place, so one
            // failed step does not stop the report.
            Program.Logger.LogWarning(
                "Watchdog detected Acquisition Agent process not running. Creating incident report...");

            var agentVersion = "Unknown";
            try
            {
                // The agent's version is read from the assembly metadata of the executable beside
                // this one, without loading that assembly.
                var acquisitionAgentPath = Path.Combine(Application.StartupPath, "Acquisition Agent.exe");
                if (File.Exists(acquisitionAgentPath))
                {
                    var assemblyName = AssemblyName.GetAssemblyName(acquisitionAgentPath);
                    agentVersion = assemblyName.Version.ToString();
                }
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error retrieving agent version. Message: {e.Message}");
                Program.Logger.LogError(e);
            }

            var agentLogFilesPath = "Unknown";
            try
            {
                var agentLogFilesBasePath = Path.GetDirectoryName(Application.UserAppDataPath);
                if (agentLogFilesBasePath == null)
                {
                    throw new Exception("UseAppDataPath directory name was null.");
                }

                agentLogFilesPath = Path.Combine(agentLogFilesBasePath, agentVersion);
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error retrieving agent log files path. Message: {e.Message}");
                Program.Logger.LogError(e);
            }

            var lastModifiedAgentLog = "Unknown";
            var lastModifiedDateTime = DateTime.MinValue;
            try
            {
                // When the folder does not exist the list stays empty and the log name stays
                // "Unknown".
                var agentLogFiles = Array.Empty<string>();
                if (Directory.Exists(agentLogFilesPath))
                {
                    agentLogFiles = Directory.GetFiles(agentLogFilesPath, "Acquisition Agent_*.txt",
                        SearchOption.TopDirectoryOnly);
                }

                foreach (var logFile in agentLogFiles)
                {
                    var logFileWriteTime = File.GetLastWriteTime(logFile);
                    // Keeps the newest file by last write time; on a tie, the file found first
                    // wins.
                    if (logFileWriteTime <= lastModifiedDateTime)
                    {
                        continue;
                    }

                    lastModifiedAgentLog = logFile;
                    lastModifiedDateTime = logFileWriteTime;
                }
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error determining last modified agent log. Message: {e.Message}");
                Program.Logger.LogError(e);
            }

            var lastAppStartLine = "Unknown";
            var lastAppExitLine = "Unknown";
            var lastSetParamsLine = "Unknown";
            var lastErrorLine = "Unknown";
            try
            {
                if (File.Exists(lastModifiedAgentLog))
                {
                    // Reverse buffers the whole file, then each field takes the newest line that
                    // contains its marker; one line can fill several fields.
                    foreach (var line in File.ReadLines(lastModifiedAgentLog).Reverse())
                    {
                        // Stops as soon as all four fields are found, so older lines are not
                        // scanned.
                        if (lastAppStartLine != "Unknown" &&
                            lastAppExitLine != "Unknown" &&
                            lastSetParamsLine != "Unknown" &&
                            lastErrorLine != "Unknown")
                        {
                            break;
                        }

                        if (lastAppStartLine == "Unknown" && line.Contains("Application start."))
                        {
                            lastAppStartLine = line;
                        }

                        if (lastAppExitLine == "Unknown" && line.Contains("Application exit."))
                        {
                            lastAppExitLine = line;
                        }

                        if (lastSetParamsLine == "Unknown" && line.Contains("\"Message\":\"SetParameters\""))
                        {
                            lastSetParamsLine = line;
                        }

                        if (lastErrorLine == "Unknown" && line.Contains("Exception"))
                        {
                            lastErrorLine = line;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error reading last modified agent log. Message: {e.Message}");
                Program.Logger.LogError(e);
            }

            // All values, whether found or "Unknown", go into a single warning with each field on
            // its own tab-indented line.
            Program.Logger.LogWarning(
                $"Incident report:" +
                $"\n\tAgent version: {agentVersion}" +
                $"\n\tLast log file: {lastModifiedAgentLog}" +
                $"\n\tLast start line: {lastAppStartLine}" +
                $"\n\tLast exit line: {lastAppExitLine}" +
                $"\n\tLast set parameters line: {lastSetParamsLine}" +
                $"\n\tLast error line: {lastErrorLine}");
        }

        private void RunAcquisitionAgent()
        {
            // The agent is started from the executable beside the watchdog; exceptions go to the
            // caller, which logs them and shows the red icon.
            var fi = new ProcessStartInfo
            {
                FileName = Path.Combine(Application.StartupPath, "Acquisition Agent.exe")
            };

            // With the runas verb the shell launches the agent elevated, which can show a consent
            // prompt; shell execute must be on for the verb to take effect.
            if (WatchdogSettings.RunAgentAsAdmin)
            {
                fi.UseShellExecute = true;
                fi.Verb = "runas";
            }

            // Start the agent from this parent process, as a non-SYSTEM context
            Process.Start(fi);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu, the notify icon and the timer created in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon does not join the container it is given; left to its
                // finalizer, it removes itself from the tray during shutdown and can hang there.
                _notifyIcon.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            enableWatchdogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            startAcquisitionAgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            showLogFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            _notifyIcon = new System.Windows.Forms.NotifyIcon(components);
            _buttonExit = new System.Windows.Forms.Button();
            _timerWatch = new System.Windows.Forms.Timer(components);
            _contextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // _contextMenuStrip
            // 
            _contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            enableWatchdogToolStripMenuItem,
            toolStripSeparator1,
            startAcquisitionAgentToolStripMenuItem,
            showLogFilesToolStripMenuItem,
            toolStripSeparator2,
            exitToolStripMenuItem});
            _contextMenuStrip.Name = "_contextMenuStrip";
            _contextMenuStrip.Size = new System.Drawing.Size(197, 104);
            // 
            // enableWatchdogToolStripMenuItem
            // 
            enableWatchdogToolStripMenuItem.Name = "enableWatchdogToolStripMenuItem";
            enableWatchdogToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            enableWatchdogToolStripMenuItem.Text = "Enable Watchdog";
            enableWatchdogToolStripMenuItem.ToolTipText = "When checked the Agent Watchdog will periodically check that the Acquisition Agent is running and if not will try to start the Acquisition Agent.";
            enableWatchdogToolStripMenuItem.Click += enableWatchdogToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(193, 6);
            // 
            // startAcquisitionAgentToolStripMenuItem
            // 
            startAcquisitionAgentToolStripMenuItem.Name = "startAcquisitionAgentToolStripMenuItem";
            startAcquisitionAgentToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            startAcquisitionAgentToolStripMenuItem.Text = "Start Acquisition Agent";
            startAcquisitionAgentToolStripMenuItem.ToolTipText = "Attempt to manually start the Acquisition Agent.";
            startAcquisitionAgentToolStripMenuItem.Click += startAcquisitionAgentToolStripMenuItem_Click;
            // 
            // showLogFilesToolStripMenuItem
            // 
            showLogFilesToolStripMenuItem.Name = "showLogFilesToolStripMenuItem";
            showLogFilesToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            showLogFilesToolStripMenuItem.Text = "Show Log Files";
            showLogFilesToolStripMenuItem.ToolTipText = "Opens the folder containing the log files for the Agent Watchdog.";
            showLogFilesToolStripMenuItem.Click += showLogFilesToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(193, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            exitToolStripMenuItem.Text = "E&xit";
            exitToolStripMenuItem.ToolTipText = "Exits the Agent Watchdog.";
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            // 
            // _notifyIcon
            // 
            _notifyIcon.ContextMenuStrip = _contextMenuStrip;
            _notifyIcon.Text = "Agent Watchdog";
            _notifyIcon.Visible = true;
            _notifyIcon.Click += _notifyIcon_Click;
            // 
            // _buttonExit
            // 
            _buttonExit.Location = new System.Drawing.Point(97, 12);
            _buttonExit.Name = "_buttonExit";
            _buttonExit.Size = new System.Drawing.Size(75, 23);
            _buttonExit.TabIndex = 4;
            _buttonExit.Text = "Exit";
            _buttonExit.UseVisualStyleBackColor = true;
            _buttonExit.Click += _buttonExit_Click;
            // 
            // _timerWatch
            // 
            _timerWatch.Interval = 1000;
            _timerWatch.Tick += timerWatch_Tick;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(184, 50);
            Controls.Add(_buttonExit);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "MainForm";
            Text = "Agent Watchdog";
            TopMost = true;
            FormClosing += MainForm_FormClosing;
            Shown += MainForm_Shown;
            _contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip _contextMenuStrip;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private System.Windows.Forms.Button _buttonExit;
        private System.Windows.Forms.Timer _timerWatch;
        private System.Windows.Forms.ToolStripMenuItem enableWatchdogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showLogFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem startAcquisitionAgentToolStripMenuItem;
    }
}
