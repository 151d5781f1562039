/*
 * Runs the agent as a hidden form that owns a tray icon and a local WebSocket server. The
 * constructor loads INI settings and copies them into static settings on the acquisition and cache
 * behaviors. It then clears the share folder and starts the server, which maps one behavior type
 * to each endpoint path. The tray menu and the two buttons lead to preferences, update checks,
 * offline mode and exit. Offline mode starts a local server process, opens a browser on it once
 * its output reports startup, and stops the server when no offline browser window remains.
 */
using Acquisition_Agent.Behaviors;
using Acquisition_Agent.Win32;
using Agent.Common;
using Agent.Common.Behaviors;
using BitFactory.Logging;
using FellowOakDicom;
using FellowOakDicom.Imaging;
using FellowOakDicom.Imaging.NativeCodec;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using WebSocketSharp.Server;
using Acquisition_Agent.Properties;
using AcquisitionBehavior = Agent.Common.Behaviors.AcquisitionBehavior;

namespace Acquisition_Agent
{
	public class MainForm : Form
	{
		#region Private Constants
		
		/// <summary>
		/// Milliseconds used both as the wait for a child process to exit after a close request and
		/// as the pause before looking for a replacement browser window.
		/// </summary>
		private const int ExitWaitTime = 2000;

		#endregion

		#region Private Fields

		/// <summary>
		/// Created once in the constructor; UpdateWebSocketServer stops and restarts this same
		/// instance rather than building a new one.
		/// </summary>
		private readonly WebSocketServer _webSocketServer;
		/// <summary>
		/// Non-null only while the modal preferences dialog is open, so ShowPreferencesDialog can
		/// refuse to open a second one.
		/// </summary>
		private Form _preferencesDialog;
		/// <summary>
		/// Kept so a later update check can close and dispose the earlier dialog before showing a
		/// new one.
		/// </summary>
		private AutoUpdateDialog _autoUpdateDialog;
		/// <summary>
		/// Offline server child process; null until started, and set back to null once it is
		/// stopped or found to have exited.
		/// </summary>
		private Process _offlineServerProcess;
		/// <summary>
		/// Browser process showing the offline page; its Exited handler may replace it with another
		/// matching browser process.
		/// </summary>
		private Process _offlineChromeProcess;

		private IContainer components;
		private NotifyIcon _notifyIcon;
		private ContextMenuStrip _contextMenuStrip;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem preferencesToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private Button _buttonPreferences;
		private Button _buttonExit;
		private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
		private ToolStripMenuItem startOfflineModeToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;

		#endregion

		#region Public Constructors

		/// <summary>
		/// secure selects whether the WebSocket server uses TLS with the certificate file from the
		/// startup folder.
		/// </summary>
		public MainForm(bool secure)
		{
			InitializeComponent();

			// Enable TLS so that download with WebClient is successful.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls 
				| SecurityProtocolType.Tls11 
				| SecurityProtocolType.Tls12;

			// Registers the DICOM services with the native transcoder and WinForms image manager
			// before the server that hosts the behaviors is started.
			new DicomSetupBuilder()
				.RegisterServices(s => s.AddFellowOakDicom().AddTranscoderManager<NativeTranscoderManager>().AddImageManager<WinFormsImageManager>())
				.Build();

			try
			{
				// If loading fails, the error is logged and startup continues with whatever values
				// AgentSettings already holds.
				AgentSettings.LoadIni();
			}
			catch (Exception ex)
			{
				Program.Logger.LogError("Error loading INI settings. Message: " + ex.Message);
				Program.Logger.LogError(ex);
			}

			Program.Logger.SeverityThreshold = AgentSettings.EnableDebugLogging ? LogSeverity.Debug : LogSeverity.Info;

			MessageBroker.Logger = Program.Logger;

			// These are static, so every behavior instance the server creates later shares them;
			// they must be assigned before Start.
			AcquisitionBehavior.OversizeImageLimit = AgentSettings.OversizeImageLimit;
			AcquisitionBehavior.OversizeModelLimit = AgentSettings.OversizeModelLimit;
			AcquisitionBehavior.OversizeVolumeLimit = AgentSettings.OversizeVolumeLimit;
			AcquisitionBehavior.IniData = AgentSettings.IniData;
			AcquisitionBehavior.DCMTKPath = Path.Combine(Application.StartupPath, "DCMTK");
			AcquisitionBehavior.CompressVolumes = AgentSettings.CompressVolumes;
			AcquisitionBehavior.RetainLastVolume = AgentSettings.RetainLastVolume;
			AcquisitionBehavior.UseInternalPatientId = AgentSettings.UseInternalPatientId;

			// Sanitization
			AcquisitionBehavior.SanitizeImageHandler = Behaviors.AcquisitionBehavior.SanitizeImage;

			// Public so it can be run again later to apply changed cache settings.
			UpdateCachePath();

			// Deletes leftovers from an earlier run before any Share session can write new files.
			CleanupShareFolder();

			SimulationImage.InitializeSimulationImages(Path.Combine(Application.StartupPath, "SimulationImages"));

			// Bound to the loopback interface on port 8844, so only clients on this machine can
			// connect.
			_webSocketServer = new WebSocketServer(IPAddress.Parse("127.0.0.1"), 8844, secure);

			if (secure)
			{
				// The constructor throws here if the file is missing or the password does not
				// match, because no handler wraps this call.
				_webSocketServer.SslConfiguration.ServerCertificate =
					new X509Certificate2(Path.Combine(Application.StartupPath, "AcquisitionAgent.pfx"), "CERTIFICATE_PASSWORD_PLACEHOLDER");

				_webSocketServer.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
			}

			// Each call maps a URL path to a behavior type; the lambda initializes each session's
			// behavior instance with its name and, for some services, a folder.
			_webSocketServer.AddWebSocketService<AgentBehavior>("/Agent",
				be => be.BehaviorName = @"AgentBehavior");

			_webSocketServer.AddWebSocketService<BridgeBehavior>("/Bridge",
				be => be.BehaviorName = @"BridgeBehavior");

			_webSocketServer.AddWebSocketService<CacheBehavior>("/Cache",
				be => be.BehaviorName = @"CacheBehavior");

            _webSocketServer.AddWebSocketService<DigitalPanCephBehavior>("/DigitalPanCeph",
				be => be.BehaviorName = @"DigitalPanCephBehavior");

			_webSocketServer.AddWebSocketService<FileImportBehavior>("/FileImport",
				be => be.BehaviorName = @"FileImportBehavior");

			// The same Recovery folder is also handed to the Sync behavior below.
			_webSocketServer.AddWebSocketService<ImageRecoveryBehavior>("/ImageRecovery",
				be =>
				{
					be.BehaviorName = @"ImageRecoveryBehavior";
					be.RecoveryPath = Path.Combine(Application.StartupPath, "Recovery");
				});

			_webSocketServer.AddWebSocketService<IntraoralCameraBehavior>("/IntraoralCamera",
				be => be.BehaviorName = @"IntraoralCameraBehavior");

			_webSocketServer.AddWebSocketService<IntraoralSensorBehavior>("/IntraoralSensor",
				be => be.BehaviorName = @"IntraoralSensorBehavior");

			_webSocketServer.AddWebSocketService<LegacyIntraoralCameraBehavior>("/LegacyIntraoralCamera",
				be => be.BehaviorName = @"LegacyIntraoralCameraBehavior");

			_webSocketServer.AddWebSocketService<MultiFileImportBehavior>("/MultiFileImport",
				be => be.BehaviorName = @"MultiFileImportBehavior");

			_webSocketServer.AddWebSocketService<PhosphorPlateBehavior>("/PhosphorPlate",
				be => be.BehaviorName = @"PhosphorPlateBehavior");

			_webSocketServer.AddWebSocketService<PhosphorPlateSimulationBehavior>("/PhosphorPlateSimulation",
				be => be.BehaviorName = @"PhosphorPlateSimulationBehavior");

			_webSocketServer.AddWebSocketService<ShareBehavior>("/Share",
				be =>
				{
					be.BehaviorName = @"ShareBehavior";
					be.SharePath = Path.Combine(Application.StartupPath, "Share");
				});

			// Both variants are served on the same /Simulation path, and the choice is read once
			// here, so it does not change until the agent restarts.
			if (AgentSettings.RandomizeSimulationImages)
			{
				_webSocketServer.AddWebSocketService<RandomizedSimulationBehavior>("/Simulation",
					be => be.BehaviorName = @"SimulationBehavior");
			}
			else
			{
				_webSocketServer.AddWebSocketService<SimulationBehavior>("/Simulation",
					be => be.BehaviorName = @"SimulationBehavior");
			}

			_webSocketServer.AddWebSocketService<SoftwareBridgeBehavior>("/SoftwareBridge",
				be => be.BehaviorName = @"SoftwareBridgeBehavior");

			_webSocketServer.AddWebSocketService<SyncBehavior>("/Sync",
				be =>
				{
					be.BehaviorName = @"Sync";
					be.SyncPath = Path.Combine(Application.StartupPath, "Offline", "App_Data");
					be.RecoveryPath = Path.Combine(Application.StartupPath, "Recovery");
				});

			_webSocketServer.AddWebSocketService<TwainBehavior>("/Twain",
				be => be.BehaviorName = @"TwainBehavior");

			_webSocketServer.AddWebSocketService<UtilityBehavior>("/Utility",
				be => be.BehaviorName = @"UtilityBehavior");

			_webSocketServer.AddWebSocketService<ConeBeamBehavior>("/ConeBeam",
				be => be.BehaviorName = @"ConeBeamBehavior");

			// If the port is already taken, Start throws and the error is shown; MainFormShown
			// then finds the server not listening and exits.
			try
			{
				_webSocketServer.Start();

				Program.Logger.LogInfo("Web socket server started.");
			}
			catch (Exception ex)
			{
				Program.Logger.LogError(ex.Message);
				MessageBox.Show(Resources.StringPortInUseError, Resources.StringError);
			}

			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;

			// Places the form just past the top-left corner of the combined screen area so it
			// stays off every screen. For example, screens at (0,0) and (-1920,-200) give point
			// (-1920,-200), so a form of width W and height H goes to (-1920-W, -200-H).
			var point = Point.Empty;

			foreach (var screen in Screen.AllScreens)
			{
				if (screen.Bounds.X < point.X)
				{
					point.X = screen.Bounds.X;
				}
				
				if (screen.Bounds.Y < point.Y)
				{
					point.Y = screen.Bounds.Y;
				}
			}

			Location = new Point(point.X - Width, point.Y - Height);

			_notifyIcon.Icon = new Icon(Path.Combine(Application.StartupPath, "Icon.ico"));
		}

		/// <summary>
		/// Selects either the configured persistent volume cache or a temporary Cache folder under
		/// the startup path; only the static CacheBehavior fields change.
		/// </summary>
		public void UpdateCachePath()
		{
			if (AgentSettings.UseVolumeCache)
			{
				CacheBehavior.IsTemporaryCache = false;
				CacheBehavior.CachePath = AgentSettings.VolumeCachePath;
			}
			else
			{
				CacheBehavior.IsTemporaryCache = true;
				CacheBehavior.CachePath = Path.Combine(Application.StartupPath, "Cache");
			}
		}

		/// <summary>
		/// Keeps the server listening only while this process runs in the active console session.
		/// It stops the server when another session owns the console and starts it when this
		/// session does.
		/// </summary>
		public void UpdateWebSocketServer()
		{
			var processSessionId = Process.GetCurrentProcess().SessionId;
			var activeSessionId = Kernel32.WTSGetActiveConsoleSessionId();

			if (activeSessionId != processSessionId)
			{
				_webSocketServer.Stop();

				Program.Logger.LogInfo("Web socket server stopped.");
			}
			else
			{
				_webSocketServer.Start();

				Program.Logger.LogInfo("Web socket server started.");
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// A window message with the value 0x8400 triggers a full exit, and the message is still
		/// passed to the base handler afterwards.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x8400)
			{
				ExitApplication();
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Components and the tray icon are released only on explicit disposal, not on the
		/// finalizer path.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				// Mono's NotifyIcon does not join the container; left to its finalizer, it
				// removes the tray icon through X11 while the runtime shuts down and hangs there.
				_notifyIcon.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The form only hosts the tray icon and receives messages, so it hides as soon as it is
		/// first shown. If the server failed to start in the constructor, the application exits
		/// here instead of running without endpoints.
		/// </summary>
		private void MainFormShown(object sender, EventArgs e)
		{
			Hide();

			if (!_webSocketServer.IsListening)
			{
				Program.Logger.LogWarning("Web socket server is not listening. Exiting application.");

				Application.Exit();
			}
		}

		/// <summary>
		/// This runs on any close, including the one raised by Application.Exit in ExitApplication,
		/// so the server is stopped and settings are saved on every exit path.
		/// </summary>
		private void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			_webSocketServer.Stop();
			AgentSettings.SaveIni();
		}

		private void ButtonPreferencesClick(object sender, EventArgs e)
		{
			ShowPreferencesDialog();
		}

		private void ButtonExitClick(object sender, EventArgs e)
		{
			ExitApplication();
		}

		private void NotifyIconClick(object sender, EventArgs e)
		{
			// Recomputed on every click, so the update item appears only when an update URL is set
			// and the hide setting is off.
			checkForUpdatesToolStripMenuItem.Visible = !string.IsNullOrEmpty(AgentSettings.AutoUpdateUrl) && !AgentSettings.HideCheckForUpdatesLink;

			_contextMenuStrip.Show(Cursor.Position);
		}

		private void PreferencesToolStripMenuItemClick(object sender, EventArgs e)
		{
			ShowPreferencesDialog();
		}

		private void CheckForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(AgentSettings.AutoUpdateUrl))
			{
				// This is a programmer error.
				MessageBox.Show(Resources.StringUnitializedCheckError, Resources.StringError);
				return;
			}

			var agentUpdateAvailable = false;

			try
			{
				agentUpdateAvailable = AutoUpdate.PerformCurrentAutoUpdateCheck(AgentSettings.AutoUpdateUrl);
			}
			catch (Exception ex)
			{
				Program.Logger.LogError("An error occurred while checking for updates.");
				Program.Logger.LogError(ex);

				MessageBox.Show(Resources.StringAgentCheckError, Resources.StringError);
			}

			if (agentUpdateAvailable)
			{
				// Only one update dialog is kept: the previous one is closed if visible and
				// disposed before a new one replaces it.
				if (_autoUpdateDialog != null)
				{
					if (_autoUpdateDialog.Visible)
					{
						_autoUpdateDialog.Close();
					}

					_autoUpdateDialog.Dispose();
				}

				_autoUpdateDialog = new AutoUpdateDialog
				{
					BaseUrl = AgentSettings.AutoUpdateUrl
				};

				_autoUpdateDialog.Show();

				return;
			}

			MessageBox.Show(Resources.StringAgentUpToDate, Resources.StringInfo);
		}

		/// <summary>
		/// First drops a server process that has already exited, then closes any browser from an
		/// earlier start. With no server running, a new one is launched and the browser opens only
		/// after the server reports startup. With a server still running, the browser opens at
		/// once.
		/// </summary>
		private void startOfflineModeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (_offlineServerProcess != null && _offlineServerProcess.HasExited)
			{
				_offlineServerProcess.Dispose();
				_offlineServerProcess = null;
			}

			StopOfflineChrome();

			if (_offlineServerProcess == null)
			{
				// Output is redirected without a shell so OutputDataReceived can watch the
				// server's log lines for the startup message.
				_offlineServerProcess = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						CreateNoWindow = true,
						FileName = Path.Combine(Application.StartupPath, "Offline", "Offline.exe"),
						RedirectStandardOutput = true,
						UseShellExecute = false,
						WorkingDirectory = Path.Combine(Application.StartupPath, "Offline")
					}
				};

				_offlineServerProcess.OutputDataReceived += _offlineServerProcess_OutputDataReceived;

				_offlineServerProcess.Start();
				_offlineServerProcess.BeginOutputReadLine();
			}
			else
			{
				StartOfflineChrome();
			}
		}

		/// <summary>
		/// Runs on a background thread for each output line, and a null Data marks the end of the
		/// stream. Reading is cancelled after the first startup line, so the browser is launched at
		/// most once per server start.
		/// </summary>
		private void _offlineServerProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (e.Data == null || !e.Data.Contains("Application started."))
			{
				return;
			}

			_offlineServerProcess.CancelOutputRead();

			StartOfflineChrome();
		}

		/// <summary>
		/// When the tracked browser exits, waits ExitWaitTime and then looks for another browser
		/// process whose window title marks the offline page. If none is found, the offline server
		/// is stopped. Otherwise that process is tracked and this same handler is attached to it,
		/// so the check repeats when it exits.
		/// </summary>
		private void _offlineChromeProcess_Exited(object sender, EventArgs e)
		{
			_offlineChromeProcess.Dispose();
			_offlineChromeProcess = null;

			Thread.Sleep(ExitWaitTime); // Give time for subsequent process to load

			_offlineChromeProcess = Process.GetProcessesByName("chrome").FirstOrDefault(p => p.MainWindowTitle.Contains("Imaging Offline"));

			if (_offlineChromeProcess == null)
			{
				StopOfflineServer();
			}
			else
			{
				_offlineChromeProcess.EnableRaisingEvents = true;
				_offlineChromeProcess.Exited += _offlineChromeProcess_Exited;
			}
		}

		private void ExitToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExitApplication();
		}

		/// <summary>
		/// The field doubles as a re-entrancy guard. The using block disposes the dialog after
		/// ShowDialog returns, and the field is then cleared so the next request can open a new
		/// dialog. The dialog sits at the bottom-right corner of the primary screen's working area.
		/// </summary>
		private void ShowPreferencesDialog()
		{
			if (_preferencesDialog != null)
			{
				return;
			}

			using (_preferencesDialog = new PreferencesDialog())
			{
				var workingArea = Screen.PrimaryScreen.WorkingArea;

				_preferencesDialog.Location = new Point(workingArea.Right - _preferencesDialog.Size.Width,
					workingArea.Bottom - _preferencesDialog.Size.Height);

				_preferencesDialog.ShowDialog(this);
			}

			_preferencesDialog = null;
		}

		/// <summary>
		/// Child processes are stopped before Application.Exit so the offline server and browser do
		/// not outlive the agent.
		/// </summary>
		private void ExitApplication()
		{
			StopOfflineChrome();
			StopOfflineServer();

			Application.Exit();
		}

		/// <summary>
		/// Sends Ctrl+C by attaching to the server's console. SetConsoleCtrlHandler(null, true)
		/// makes this process ignore that same signal, and the event goes to group 0, meaning every
		/// process on the attached console. The handler is restored after the wait. If attaching
		/// fails, or the server is still running after ExitWaitTime, it is killed.
		/// </summary>
		private void StopOfflineServer()
		{
			if (_offlineServerProcess == null)
			{
				return;
			}

			if (!_offlineServerProcess.HasExited)
			{
				if (Kernel32.AttachConsole((uint)_offlineServerProcess.Id))
				{
					Kernel32.SetConsoleCtrlHandler(null, true);

					Kernel32.GenerateConsoleCtrlEvent(Kernel32.CtrlTypes.CTRL_C_EVENT, 0);

					Kernel32.FreeConsole();

					_offlineServerProcess.WaitForExit(ExitWaitTime);

					Kernel32.SetConsoleCtrlHandler(null, false);
				}
			}

			if (!_offlineServerProcess.HasExited)
			{
				_offlineServerProcess.Kill();
			}

			_offlineServerProcess.Dispose();
			_offlineServerProcess = null;
		}

		/// <summary>
		/// Does nothing if a browser process is already tracked. EnableRaisingEvents must be true
		/// for Exited to fire, and that event drives the offline server shutdown chain.
		/// </summary>
		private void StartOfflineChrome()
		{
			if (_offlineChromeProcess != null)
			{
				return;
			}

			_offlineChromeProcess = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					Arguments = @"https://localhost:8855  --new-window",
					FileName = @"chrome.exe"
				},
				EnableRaisingEvents = true
			};

			_offlineChromeProcess.Exited += _offlineChromeProcess_Exited;

			_offlineChromeProcess.Start();
		}

		/// <summary>
		/// Unhooks Exited first so that closing the browser here does not trigger the handler's
		/// replacement search and server stop. It asks the main window to close and waits
		/// ExitWaitTime. The tracked process is killed only if a browser window with the offline
		/// title still exists.
		/// </summary>
		private void StopOfflineChrome()
		{
			if (_offlineChromeProcess == null)
			{
				return;
			}

			_offlineChromeProcess.Exited -= _offlineChromeProcess_Exited;

			if (!_offlineChromeProcess.HasExited)
			{
				_offlineChromeProcess.CloseMainWindow();
				_offlineChromeProcess.WaitForExit(ExitWaitTime);
			}

			if (!_offlineChromeProcess.HasExited)
			{
				// signaling for graceful close, did not succeed
				// check for offline chrome instance
				var chromeProcess = Process.GetProcessesByName("chrome").FirstOrDefault(p => p.MainWindowTitle.Contains("Imaging Offline"));

				// offline chrome is still around, kill it
				if (chromeProcess != null)
				{
					_offlineChromeProcess.Kill();
				}
			}

			_offlineChromeProcess.Dispose();
			_offlineChromeProcess = null;
		}

		/// <summary>
		/// Removes top-level .dcm files and every subdirectory of the Share folder, leaving other
		/// top-level files in place. Any IO failure ends the cleanup at that point and is only
		/// logged.
		/// </summary>
		private void CleanupShareFolder()
		{
			try
			{
				var shareFolderPath = Path.Combine(Application.StartupPath, "Share");

				if (!Directory.Exists(shareFolderPath))
				{
					Program.Logger.LogWarning("Share path does not exist at: " + shareFolderPath);

					return;
				}

				var dicomFileNames = Directory.GetFiles(shareFolderPath, "*.dcm", SearchOption.TopDirectoryOnly);

				foreach (var dicomFileName in dicomFileNames)
				{
					File.Delete(dicomFileName);
				}

				var subdirectoryPaths = Directory.GetDirectories(shareFolderPath);

				foreach (var subdirectoryPath in subdirectoryPaths)
				{
					Directory.Delete(subdirectoryPath, true);
				}
			}
			catch (Exception ex)
			{
				Program.Logger.LogError("Error cleaning share folder. Message: " + ex.Message);
				Program.Logger.LogError(ex);
			}
		}

		/// <summary>
		/// The tray icon and context menu join the components container that Dispose releases. The
		/// form's own two buttons call the same handlers as the Preferences and Exit menu items.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this._notifyIcon = new NotifyIcon(this.components);
			this._contextMenuStrip = new ContextMenuStrip(this.components);
			this.preferencesToolStripMenuItem = new ToolStripMenuItem();
			this.checkForUpdatesToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this._buttonPreferences = new Button();
			this._buttonExit = new Button();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.startOfflineModeToolStripMenuItem = new ToolStripMenuItem();
			this._contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _notifyIcon
			// 
			this._notifyIcon.ContextMenuStrip = this._contextMenuStrip;
			this._notifyIcon.Text = "Acquisition Agent";
			this._notifyIcon.Visible = true;
			this._notifyIcon.Click += new EventHandler(this.NotifyIconClick);
			// 
			// _contextMenuStrip
			// 
			this._contextMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.preferencesToolStripMenuItem,
				this.checkForUpdatesToolStripMenuItem,
				this.toolStripSeparator1,
				this.startOfflineModeToolStripMenuItem,
				this.toolStripSeparator2,
				this.exitToolStripMenuItem});
			this._contextMenuStrip.Name = "_contextMenuStrip";
			this._contextMenuStrip.Size = new Size(181, 126);
			// 
			// preferencesToolStripMenuItem
			// 
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			this.preferencesToolStripMenuItem.Size = new Size(180, 22);
			this.preferencesToolStripMenuItem.Text = "&Preferences";
			this.preferencesToolStripMenuItem.Click += new EventHandler(this.PreferencesToolStripMenuItemClick);
			// 
			// checkForUpdatesToolStripMenuItem
			// 
			this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
			this.checkForUpdatesToolStripMenuItem.Size = new Size(180, 22);
			this.checkForUpdatesToolStripMenuItem.Text = "Check For &Updates";
			this.checkForUpdatesToolStripMenuItem.Click += new EventHandler(this.CheckForUpdatesToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(177, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new Size(180, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new EventHandler(this.ExitToolStripMenuItemClick);
			// 
			// _buttonPreferences
			// 
			this._buttonPreferences.Location = new Point(16, 12);
			this._buttonPreferences.Name = "_buttonPreferences";
			this._buttonPreferences.Size = new Size(75, 23);
			this._buttonPreferences.TabIndex = 2;
			this._buttonPreferences.Text = "Preferences";
			this._buttonPreferences.UseVisualStyleBackColor = true;
			this._buttonPreferences.Click += new EventHandler(this.ButtonPreferencesClick);
			// 
			// _buttonExit
			// 
			this._buttonExit.Location = new Point(97, 12);
			this._buttonExit.Name = "_buttonExit";
			this._buttonExit.Size = new Size(75, 23);
			this._buttonExit.TabIndex = 3;
			this._buttonExit.Text = "Exit";
			this._buttonExit.UseVisualStyleBackColor = true;
			this._buttonExit.Click += new EventHandler(this.ButtonExitClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(177, 6);
			// 
			// startOfflineModeToolStripMenuItem
			// 
			this.startOfflineModeToolStripMenuItem.Name = "startOfflineModeToolStripMenuItem";
			this.startOfflineModeToolStripMenuItem.Size = new Size(180, 22);
			this.startOfflineModeToolStripMenuItem.Text = "Start &Offline Mode";
			this.startOfflineModeToolStripMenuItem.Click += new EventHandler(this.startOfflineModeToolStripMenuItem_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(184, 50);
			this.Controls.Add(this._buttonExit);
			this.Controls.Add(this._buttonPreferences);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "Acquisition Agent";
			this.TopMost = true;
			this.FormClosing += new FormClosingEventHandler(this.MainFormFormClosing);
			this.Shown += new EventHandler(this.MainFormShown);
			this._contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
    }
}
