/*
 * Shows the lines of a chosen log text file in a list and returns to the service screen when Done
 * is pressed. Choosing an entry in the combo box clears the list, builds a file path from
 * ModuleLog.winlogFilePath, the entry's text and ".txt", and adds the file's lines one by one; any
 * failure goes to ModuleLog.ReportError.
 */
namespace SolriDor.Panoramic.WinCE
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.IO;

	/// <summary>
	/// Screen that shows the contents of a chosen log file.
	/// </summary>
	public class ScreenLog : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		public PanButton btnDone;
		private System.Windows.Forms.Label lblDate;
		public System.Windows.Forms.ComboBox cmbLogFiles;
		public System.Windows.Forms.ListBox lstLogFileView;

		public ScreenLog()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenLog));
            this.cmbLogFiles = new System.Windows.Forms.ComboBox();
            this.lblDate = new System.Windows.Forms.Label();
            this.lstLogFileView = new System.Windows.Forms.ListBox();
            this.btnDone = new PanButton();
            this.SuspendLayout();
            // 
            // cmbLogFiles
            // 
            resources.ApplyResources(this.cmbLogFiles, "cmbLogFiles");
            this.cmbLogFiles.Name = "cmbLogFiles";
            this.cmbLogFiles.SelectedIndexChanged += new System.EventHandler(this.cmbLogFiles_SelectedIndexChanged);
            // 
            // lblDate
            // 
            resources.ApplyResources(this.lblDate, "lblDate");
            this.lblDate.ForeColor = System.Drawing.Color.White;
            this.lblDate.Name = "lblDate";
            // 
            // lstLogFileView
            // 
            resources.ApplyResources(this.lstLogFileView, "lstLogFileView");
            this.lstLogFileView.Name = "lstLogFileView";
            // 
            // btnDone
            // 
            this.btnDone.BackColor = System.Drawing.Color.Black;
            this.btnDone.BorderColor = System.Drawing.Color.Red;
            this.btnDone.BorderWidth = 1;
            this.btnDone.ColorEnd = System.Drawing.Color.Blue;
            this.btnDone.ColorStart = System.Drawing.Color.Red;
            this.btnDone.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnDone, "btnDone");
            this.btnDone.ForeColor = System.Drawing.Color.White;
            this.btnDone.Image = ((System.Drawing.Image)(resources.GetObject("btnDone.Image")));
            this.btnDone.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnDone.ImagePressed")));
            this.btnDone.Name = "btnDone";
            this.btnDone.OffsetEnd = 0;
            this.btnDone.OffsetStart = 0;
            this.btnDone.Selected = true;
            this.btnDone.ShowKnob = false;
            this.btnDone.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnDone.TextSecondary = "";
            this.btnDone.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnDone.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // ScreenLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.lstLogFileView);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.cmbLogFiles);
            this.Controls.Add(this.btnDone);
            this.Name = "ScreenLog";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
		#endregion

        private void btnDone_Click(object sender, System.EventArgs e)
        {
            // The list is emptied on leaving, so the screen shows no lines next time until a file
            // is chosen.
            lstLogFileView.Items.Clear();
            Screens.CurrentScreen = PanScreens.ServiceScreen;
            Screens.SendPanelChange();
        }

        private void cmbLogFiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // If a read fails partway, the lines added before the failure stay in the list.
                lstLogFileView.Items.Clear();
                string path = ModuleLog.winlogFilePath;
                // No separator is inserted, so winlogFilePath must already end with one; selecting
                // "X" opens winlogFilePath + "X.txt". A null SelectedItem throws here and is
                // caught below.
                using (StreamReader sr = new StreamReader(path + cmbLogFiles.SelectedItem.ToString() + ".txt"))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                        this.lstLogFileView.Items.Add(line);
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                ModuleLog.ReportError("Log File Reading Error", ex);
            }
        }
    }
}
