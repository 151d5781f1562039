namespace MelviFen
{
    partial class MelviFen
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MelviFen));
            this.pbDeviceSuite = new System.Windows.Forms.Button();
            this.pbMelraviaImaging = new System.Windows.Forms.Button();
            this.pbViewManuals = new System.Windows.Forms.Button();
            this.lbDeviceSuiteVersion = new System.Windows.Forms.Label();
            this.lbMelraviaImagingVersion = new System.Windows.Forms.Label();
            this.plPicture = new System.Windows.Forms.Panel();
            this.pbPDSInstalled = new System.Windows.Forms.PictureBox();
            this.pbPIInstalled = new System.Windows.Forms.PictureBox();
            this.pbExit = new System.Windows.Forms.PictureBox();
            this.pbAddCalFiles = new System.Windows.Forms.Button();
            this.pbCallFiles = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbPDSInstalled)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPIInstalled)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCallFiles)).BeginInit();
            this.SuspendLayout();
            // 
            // pbDeviceSuite
            // 
            this.pbDeviceSuite.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbDeviceSuite.ForeColor = System.Drawing.Color.Black;
            this.pbDeviceSuite.Location = new System.Drawing.Point(59, 46);
            this.pbDeviceSuite.Name = "pbDeviceSuite";
            this.pbDeviceSuite.Size = new System.Drawing.Size(204, 47);
            this.pbDeviceSuite.TabIndex = 0;
            this.pbDeviceSuite.Text = "Install Melravia Device Suite";
            this.pbDeviceSuite.UseVisualStyleBackColor = true;
            this.pbDeviceSuite.Click += new System.EventHandler(this.pbDeviceSuite_Click);
            this.pbDeviceSuite.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this.pbDeviceSuite.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            // 
            // pbMelraviaImaging
            // 
            this.pbMelraviaImaging.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbMelraviaImaging.Location = new System.Drawing.Point(59, 116);
            this.pbMelraviaImaging.Name = "pbMelraviaImaging";
            this.pbMelraviaImaging.Size = new System.Drawing.Size(204, 47);
            this.pbMelraviaImaging.TabIndex = 1;
            this.pbMelraviaImaging.Text = "Install Melravia Imaging";
            this.pbMelraviaImaging.UseVisualStyleBackColor = true;
            this.pbMelraviaImaging.Click += new System.EventHandler(this.pbMelraviaImaging_Click);
            this.pbMelraviaImaging.MouseEnter += new System.EventHandler(this.OnMouseEnterPI);
            this.pbMelraviaImaging.MouseLeave += new System.EventHandler(this.OnMouseLeavePI);
            // 
            // pbViewManuals
            // 
            this.pbViewManuals.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbViewManuals.Location = new System.Drawing.Point(59, 249);
            this.pbViewManuals.Name = "pbViewManuals";
            this.pbViewManuals.Size = new System.Drawing.Size(204, 47);
            this.pbViewManuals.TabIndex = 4;
            this.pbViewManuals.Text = "View Manuals";
            this.pbViewManuals.UseVisualStyleBackColor = true;
            this.pbViewManuals.Click += new System.EventHandler(this.pbViewManuals_Click);
            // 
            // lbDeviceSuiteVersion
            // 
            this.lbDeviceSuiteVersion.AutoSize = true;
            this.lbDeviceSuiteVersion.BackColor = System.Drawing.Color.Transparent;
            this.lbDeviceSuiteVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDeviceSuiteVersion.Location = new System.Drawing.Point(71, 30);
            this.lbDeviceSuiteVersion.Name = "lbDeviceSuiteVersion";
            this.lbDeviceSuiteVersion.Size = new System.Drawing.Size(48, 13);
            this.lbDeviceSuiteVersion.TabIndex = 5;
            this.lbDeviceSuiteVersion.Text = "Version: ";
            this.lbDeviceSuiteVersion.Click += new System.EventHandler(this.pbDeviceSuite_Click);
            // 
            // lbMelraviaImagingVersion
            // 
            this.lbMelraviaImagingVersion.AutoSize = true;
            this.lbMelraviaImagingVersion.BackColor = System.Drawing.Color.Transparent;
            this.lbMelraviaImagingVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMelraviaImagingVersion.Location = new System.Drawing.Point(71, 100);
            this.lbMelraviaImagingVersion.Name = "lbMelraviaImagingVersion";
            this.lbMelraviaImagingVersion.Size = new System.Drawing.Size(48, 13);
            this.lbMelraviaImagingVersion.TabIndex = 6;
            this.lbMelraviaImagingVersion.Text = "Version: ";
            this.lbMelraviaImagingVersion.Click += new System.EventHandler(this.pbMelraviaImaging_Click);
            // 
            // plPicture
            // 
            this.plPicture.BackColor = System.Drawing.Color.Transparent;
            this.plPicture.BackgroundImage = global::MelviFen.Properties.Resources.Install2;
            this.plPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.plPicture.Location = new System.Drawing.Point(293, 69);
            this.plPicture.Name = "plPicture";
            this.plPicture.Size = new System.Drawing.Size(202, 197);
            this.plPicture.TabIndex = 3;
            // 
            // pbPDSInstalled
            // 
            this.pbPDSInstalled.BackColor = System.Drawing.Color.Transparent;
            this.pbPDSInstalled.BackgroundImage = global::MelviFen.Properties.Resources.symbol_check_hoover;
            this.pbPDSInstalled.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbPDSInstalled.Location = new System.Drawing.Point(12, 46);
            this.pbPDSInstalled.Name = "pbPDSInstalled";
            this.pbPDSInstalled.Size = new System.Drawing.Size(41, 47);
            this.pbPDSInstalled.TabIndex = 7;
            this.pbPDSInstalled.TabStop = false;
            // 
            // pbPIInstalled
            // 
            this.pbPIInstalled.BackColor = System.Drawing.Color.Transparent;
            this.pbPIInstalled.BackgroundImage = global::MelviFen.Properties.Resources.symbol_check_hoover;
            this.pbPIInstalled.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbPIInstalled.Location = new System.Drawing.Point(12, 116);
            this.pbPIInstalled.Name = "pbPIInstalled";
            this.pbPIInstalled.Size = new System.Drawing.Size(41, 47);
            this.pbPIInstalled.TabIndex = 8;
            this.pbPIInstalled.TabStop = false;
            // 
            // pbExit
            // 
            this.pbExit.BackColor = System.Drawing.Color.Transparent;
            this.pbExit.BackgroundImage = global::MelviFen.Properties.Resources.exit;
            this.pbExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbExit.Location = new System.Drawing.Point(487, 290);
            this.pbExit.Name = "pbExit";
            this.pbExit.Size = new System.Drawing.Size(33, 34);
            this.pbExit.TabIndex = 9;
            this.pbExit.TabStop = false;
            this.pbExit.Click += new System.EventHandler(this.pbExit_Click);
            this.pbExit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnExitDown);
            this.pbExit.MouseEnter += new System.EventHandler(this.OnExitEnter);
            this.pbExit.MouseLeave += new System.EventHandler(this.OnExitLeave);
            this.pbExit.MouseHover += new System.EventHandler(this.OnExitEnter);
            this.pbExit.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnExitUp);
            // 
            // pbAddCalFiles
            // 
            this.pbAddCalFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbAddCalFiles.Location = new System.Drawing.Point(59, 182);
            this.pbAddCalFiles.Name = "pbAddCalFiles";
            this.pbAddCalFiles.Size = new System.Drawing.Size(204, 47);
            this.pbAddCalFiles.TabIndex = 10;
            this.pbAddCalFiles.Text = "Add Calibration Files";
            this.pbAddCalFiles.UseVisualStyleBackColor = true;
            this.pbAddCalFiles.Click += new System.EventHandler(this.pbAddCalFiles_Click);
            // 
            // pbCallFiles
            // 
            this.pbCallFiles.BackColor = System.Drawing.Color.Transparent;
            this.pbCallFiles.BackgroundImage = global::MelviFen.Properties.Resources.symbol_check_hoover;
            this.pbCallFiles.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbCallFiles.Location = new System.Drawing.Point(12, 182);
            this.pbCallFiles.Name = "pbCallFiles";
            this.pbCallFiles.Size = new System.Drawing.Size(41, 47);
            this.pbCallFiles.TabIndex = 11;
            this.pbCallFiles.TabStop = false;
            this.pbCallFiles.Visible = false;
            // 
            // MelviFen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::MelviFen.Properties.Resources.Splash;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(521, 325);
            this.Controls.Add(this.pbCallFiles);
            this.Controls.Add(this.pbAddCalFiles);
            this.Controls.Add(this.pbExit);
            this.Controls.Add(this.pbPIInstalled);
            this.Controls.Add(this.pbPDSInstalled);
            this.Controls.Add(this.lbMelraviaImagingVersion);
            this.Controls.Add(this.lbDeviceSuiteVersion);
            this.Controls.Add(this.pbViewManuals);
            this.Controls.Add(this.plPicture);
            this.Controls.Add(this.pbMelraviaImaging);
            this.Controls.Add(this.pbDeviceSuite);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MelviFen";
            this.Text = "Melravia Device Suite";
            ((System.ComponentModel.ISupportInitialize)(this.pbPDSInstalled)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPIInstalled)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbCallFiles)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button pbDeviceSuite;
        private System.Windows.Forms.Button pbMelraviaImaging;
        private System.Windows.Forms.Button pbViewManuals;
        private System.Windows.Forms.Label lbDeviceSuiteVersion;
        private System.Windows.Forms.Label lbMelraviaImagingVersion;
        private System.Windows.Forms.Panel plPicture;
        private System.Windows.Forms.PictureBox pbPDSInstalled;
        private System.Windows.Forms.PictureBox pbPIInstalled;
        private System.Windows.Forms.PictureBox pbExit;
        private System.Windows.Forms.Button pbAddCalFiles;
        private System.Windows.Forms.PictureBox pbCallFiles;
    }
}
