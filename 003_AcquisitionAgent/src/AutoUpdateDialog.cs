/*
 * Offers to download the agent installer from BaseUrl into the common application data folder,
 * then runs it with "/S" and closes the dialog. One WebClient field is shared. The download button
 * replaces any earlier client. Its progress and completion events drive the progress bar and the
 * launch. Closing the form cancels and disposes it. Each failure is logged, shown in a message box
 * and re-enables the download button.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Acquisition_Agent.Properties;
using BitFactory.Logging;

namespace Acquisition_Agent
{
	public partial class AutoUpdateDialog : Form
	{
		/// <summary>
		/// Read only when the download starts, so set it before the user clicks; the URL is
		/// BaseUrl, a "/" and InstallerName.
		/// </summary>
		public string BaseUrl { get; set; }
		private WebClient _webClient;
		
		private string InstallerDirectory
		{ 
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Acquisition Agent"); }
		}
		
		private string InstallerName
		{ 
			get { return "Acquisition Agent Installer.exe"; }
		}
		
		private string InstallerPath 
		{
			get { return Path.Combine(InstallerDirectory, InstallerName); }
		}
		
		public AutoUpdateDialog()
		{
			InitializeComponent();
		}

		private void AutoUpdateDialog_Load(object sender, EventArgs e)
		{
			CenterToParent();
		}

		private void AutoUpdateDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
            if (_webClient == null) { return; }

            _webClient.CancelAsync();
            _webClient.Dispose();
        }

		private void _buttonDownload_Click(object sender, EventArgs e)
		{
			// Disabled so that repeated clicks cannot start parallel downloads; only the failure
			// paths enable it again.
			_buttonDownload.Enabled = false;
			_progressBar.Value = 0;

			if (_webClient != null)
			{
				_webClient.CancelAsync();
				_webClient.Dispose();
			}
			
			_webClient = new WebClient();
			_webClient.DownloadProgressChanged += _webClient_DownloadProgressChanged;
			_webClient.DownloadFileCompleted += _webClient_DownloadFileCompleted;
			
			try
			{
				// Does nothing if the folder already exists, and ensures the target folder exists
				// before the file is written there.
				Directory.CreateDirectory(InstallerDirectory);
				_webClient.DownloadFileAsync(new Uri(BaseUrl + "/" + InstallerName), InstallerPath);
			}
			catch (Exception ex)
			{
				Program.Logger.LogError("Unable to download the acquisition agent installer from url:" + BaseUrl + " to location: " + InstallerPath);
				Program.Logger.LogError(ex);
				MessageBox.Show(Resources.StringAgentDownloadError, Resources.StringError);
				_buttonDownload.Enabled = true;
			}
		}
		
		private void _buttonLater_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		private void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// ProgressPercentage runs from 0 to 100, which matches the bar's default range.
			_progressBar.Value = e.ProgressPercentage;
		}

		private void _webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Cancellation comes from closing the form or replacing the client, so it only resets
			// the bar and leaves the button alone.
			if (e.Cancelled)
			{ 
				_progressBar.Value = 0;
				return; 
			}

			if (e.Error != null)
			{
				Program.Logger.LogError("Unable to download the acquisition agent installer from url:" + BaseUrl + " to location: " + InstallerPath);
				Program.Logger.LogError(e.Error);
				MessageBox.Show(Resources.StringAgentDownloadError, Resources.StringError);
				_buttonDownload.Enabled = true;
				return;
			}
			
			Program.Logger.LogInfo("Acquisition Agent Install downloaded. Launching the process.");
			try
			{ 
				Process.Start(InstallerPath, "/S");
                // Closing only after a successful start keeps the dialog open so the user can
                // retry if the launch throws.
                Close();
			}
			catch (Exception ex)
			{
				Program.Logger.LogError("Unable to run the acquisition agent installer from location:" + InstallerPath);
				Program.Logger.LogError(ex);
				MessageBox.Show(Resources.StringAgentDownloadError, Resources.StringError);
				_buttonDownload.Enabled = true;
			}
		}
	}
}
