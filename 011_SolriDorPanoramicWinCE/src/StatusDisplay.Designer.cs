namespace SolriDor.Panoramic.WinCE
{
    partial class StatusDisplay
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusDisplay));
            this.pbControlModule = new System.Windows.Forms.PictureBox();
            this.pbRTC = new System.Windows.Forms.PictureBox();
            this.pbSensor = new System.Windows.Forms.PictureBox();
            this.pbWorkstation = new System.Windows.Forms.PictureBox();
            this.ilPictures = new System.Windows.Forms.ImageList();
            this.pbRTCOffline = new System.Windows.Forms.PictureBox();
            this.pbSensorOffline = new System.Windows.Forms.PictureBox();
            this.pbWorkstationOffline = new System.Windows.Forms.PictureBox();
            this.pbControlModuleOffline = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pbControlModule
            // 
            this.pbControlModule.Image = ((System.Drawing.Image)(resources.GetObject("pbControlModule.Image")));
            this.pbControlModule.Location = new System.Drawing.Point(91, 1);
            this.pbControlModule.Name = "pbControlModule";
            this.pbControlModule.Size = new System.Drawing.Size(36, 38);
            this.pbControlModule.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbControlModule.Visible = false;
            // 
            // pbRTC
            // 
            this.pbRTC.Image = ((System.Drawing.Image)(resources.GetObject("pbRTC.Image")));
            this.pbRTC.Location = new System.Drawing.Point(7, 1);
            this.pbRTC.Name = "pbRTC";
            this.pbRTC.Size = new System.Drawing.Size(36, 34);
            this.pbRTC.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbRTC.Visible = false;
            // 
            // pbSensor
            // 
            this.pbSensor.Image = ((System.Drawing.Image)(resources.GetObject("pbSensor.Image")));
            this.pbSensor.Location = new System.Drawing.Point(52, 1);
            this.pbSensor.Name = "pbSensor";
            this.pbSensor.Size = new System.Drawing.Size(30, 38);
            this.pbSensor.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbSensor.Visible = false;
            // 
            // pbWorkstation
            // 
            this.pbWorkstation.Image = ((System.Drawing.Image)(resources.GetObject("pbWorkstation.Image")));
            this.pbWorkstation.Location = new System.Drawing.Point(91, 3);
            this.pbWorkstation.Name = "pbWorkstation";
            this.pbWorkstation.Size = new System.Drawing.Size(36, 34);
            this.pbWorkstation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbWorkstation.Visible = false;
            // 
            // ilPictures
            // 
            this.ilPictures.Images.Clear();
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
            this.ilPictures.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
            // 
            // pbRTCOffline
            // 
            this.pbRTCOffline.Image = ((System.Drawing.Image)(resources.GetObject("pbRTCOffline.Image")));
            this.pbRTCOffline.Location = new System.Drawing.Point(7, 1);
            this.pbRTCOffline.Name = "pbRTCOffline";
            this.pbRTCOffline.Size = new System.Drawing.Size(36, 34);
            this.pbRTCOffline.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbSensorOffline
            // 
            this.pbSensorOffline.Image = ((System.Drawing.Image)(resources.GetObject("pbSensorOffline.Image")));
            this.pbSensorOffline.Location = new System.Drawing.Point(52, 1);
            this.pbSensorOffline.Name = "pbSensorOffline";
            this.pbSensorOffline.Size = new System.Drawing.Size(30, 38);
            this.pbSensorOffline.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbWorkstationOffline
            // 
            this.pbWorkstationOffline.Image = ((System.Drawing.Image)(resources.GetObject("pbWorkstationOffline.Image")));
            this.pbWorkstationOffline.Location = new System.Drawing.Point(91, 3);
            this.pbWorkstationOffline.Name = "pbWorkstationOffline";
            this.pbWorkstationOffline.Size = new System.Drawing.Size(36, 34);
            this.pbWorkstationOffline.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbControlModuleOffline
            // 
            this.pbControlModuleOffline.Image = ((System.Drawing.Image)(resources.GetObject("pbControlModuleOffline.Image")));
            this.pbControlModuleOffline.Location = new System.Drawing.Point(91, 3);
            this.pbControlModuleOffline.Name = "pbControlModuleOffline";
            this.pbControlModuleOffline.Size = new System.Drawing.Size(36, 34);
            this.pbControlModuleOffline.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // StatusDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pbControlModuleOffline);
            this.Controls.Add(this.pbWorkstationOffline);
            this.Controls.Add(this.pbSensorOffline);
            this.Controls.Add(this.pbRTCOffline);
            this.Controls.Add(this.pbWorkstation);
            this.Controls.Add(this.pbSensor);
            this.Controls.Add(this.pbRTC);
            this.Controls.Add(this.pbControlModule);
            this.Name = "StatusDisplay";
            this.Size = new System.Drawing.Size(136, 40);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pbControlModule;
        private System.Windows.Forms.PictureBox pbRTC;
        private System.Windows.Forms.PictureBox pbSensor;
        private System.Windows.Forms.PictureBox pbWorkstation;
        private System.Windows.Forms.ImageList ilPictures;
        private System.Windows.Forms.PictureBox pbRTCOffline;
        private System.Windows.Forms.PictureBox pbSensorOffline;
        private System.Windows.Forms.PictureBox pbWorkstationOffline;
        private System.Windows.Forms.PictureBox pbControlModuleOffline;
    }
}
