using System.Windows.Forms;

namespace Acquisition_Agent
{
	partial class AutoUpdateDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdateDialog));
			this._buttonDownload = new System.Windows.Forms.Button();
			this._buttonLater = new System.Windows.Forms.Button();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this._labelInfo = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _buttonDownload
			// 
			this._buttonDownload.Location = new System.Drawing.Point(138, 178);
			this._buttonDownload.Name = "_buttonDownload";
			this._buttonDownload.Size = new System.Drawing.Size(120, 23);
			this._buttonDownload.TabIndex = 0;
			this._buttonDownload.Text = "Download And Install";
			this._buttonDownload.UseVisualStyleBackColor = true;
			this._buttonDownload.Click += new System.EventHandler(this._buttonDownload_Click);
			// 
			// _buttonLater
			// 
			this._buttonLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._buttonLater.Location = new System.Drawing.Point(12, 178);
			this._buttonLater.Name = "_buttonLater";
			this._buttonLater.Size = new System.Drawing.Size(120, 23);
			this._buttonLater.TabIndex = 1;
			this._buttonLater.Text = "Remind Me Later";
			this._buttonLater.UseVisualStyleBackColor = true;
			this._buttonLater.Click += new System.EventHandler(this._buttonLater_Click);
			// 
			// _progressBar
			// 
			this._progressBar.Location = new System.Drawing.Point(12, 144);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Size = new System.Drawing.Size(246, 23);
			this._progressBar.TabIndex = 2;
			// 
			// _labelInfo
			// 
			this._labelInfo.Location = new System.Drawing.Point(12, 9);
			this._labelInfo.Name = "_labelInfo";
			this._labelInfo.Size = new System.Drawing.Size(246, 132);
			this._labelInfo.TabIndex = 3;
			this._labelInfo.Text = "A new version of the Acquisition Agent is available.\r\n\r\nChoose Download And Install to download its installer and run it.";
			// 
			// AutoUpdateDialog
			// 
			this.AcceptButton = this._buttonDownload;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._buttonLater;
			this.ClientSize = new System.Drawing.Size(271, 212);
			this.Controls.Add(this._labelInfo);
			this.Controls.Add(this._progressBar);
			this.Controls.Add(this._buttonLater);
			this.Controls.Add(this._buttonDownload);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutoUpdateDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Agent Auto Update";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AutoUpdateDialog_FormClosing);
			this.Load += new System.EventHandler(this.AutoUpdateDialog_Load);
			this.ResumeLayout(false);

		}

		#endregion
		private Button _buttonDownload;
		private Button _buttonLater;
		private ProgressBar _progressBar;
		private Label _labelInfo;
	}
}
