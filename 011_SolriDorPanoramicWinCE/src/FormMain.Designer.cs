namespace SolriDor.Panoramic.WinCE
{
    partial class FormMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.splashScreenControl = new SplashControl();
            this.scrnWizard = new ScreenWizard();
            this.scrnMessage = new ScreenMessage();
            this.scrnPreview = new ScreenPreview();
            this.scrnLog = new ScreenLog();
            this.scrnkVmAProperties = new ScreenkVmAProperties();
            this.scrnProfileProperties = new ScreenProfileProperties();
            this.scrnPassword = new ScreenPassword();
            this.scrnService = new ScreenService();
            this.scrnOptions = new ScreenOptions();
            this.scrnHelp = new ScreenSystemCenter();
            this.scrnAcquisition = new ScreenAcquisition();
            this.SuspendLayout();
            // 
            // splashScreenControl
            // 
            this.splashScreenControl.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.splashScreenControl, "splashScreenControl");
            this.splashScreenControl.ForeColor = System.Drawing.Color.Black;
            this.splashScreenControl.Name = "splashScreenControl";
            // 
            // scrnWizard
            // 
            resources.ApplyResources(this.scrnWizard, "scrnWizard");
            this.scrnWizard.Name = "scrnWizard";
            // 
            // scrnMessage
            // 
            resources.ApplyResources(this.scrnMessage, "scrnMessage");
            this.scrnMessage.Name = "scrnMessage";
            // 
            // scrnPreview
            // 
            resources.ApplyResources(this.scrnPreview, "scrnPreview");
            this.scrnPreview.Name = "scrnPreview";
            // 
            // scrnLog
            // 
            resources.ApplyResources(this.scrnLog, "scrnLog");
            this.scrnLog.Name = "scrnLog";
            // 
            // scrnkVmAProperties
            // 
            resources.ApplyResources(this.scrnkVmAProperties, "scrnkVmAProperties");
            this.scrnkVmAProperties.Name = "scrnkVmAProperties";
            // 
            // scrnProfileProperties
            // 
            resources.ApplyResources(this.scrnProfileProperties, "scrnProfileProperties");
            this.scrnProfileProperties.Name = "scrnProfileProperties";
            // 
            // scrnPassword
            // 
            resources.ApplyResources(this.scrnPassword, "scrnPassword");
            this.scrnPassword.Name = "scrnPassword";
            // 
            // scrnService
            // 
            resources.ApplyResources(this.scrnService, "scrnService");
            this.scrnService.Name = "scrnService";
            // 
            // scrnOptions
            // 
            resources.ApplyResources(this.scrnOptions, "scrnOptions");
            this.scrnOptions.Name = "scrnOptions";
            // 
            // scrnHelp
            // 
            resources.ApplyResources(this.scrnHelp, "scrnHelp");
            this.scrnHelp.Name = "scrnHelp";
            // 
            // scrnAcquisition
            // 
            resources.ApplyResources(this.scrnAcquisition, "scrnAcquisition");
            this.scrnAcquisition.Name = "scrnAcquisition";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.splashScreenControl);
            this.Controls.Add(this.scrnWizard);
            this.Controls.Add(this.scrnMessage);
            this.Controls.Add(this.scrnPreview);
            this.Controls.Add(this.scrnLog);
            this.Controls.Add(this.scrnkVmAProperties);
            this.Controls.Add(this.scrnProfileProperties);
            this.Controls.Add(this.scrnPassword);
            this.Controls.Add(this.scrnService);
            this.Controls.Add(this.scrnOptions);
            this.Controls.Add(this.scrnHelp);
            this.Controls.Add(this.scrnAcquisition);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "FormMain";
            this.Text = "Melravia Vantage";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Closed += new System.EventHandler(this.FormMain_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
