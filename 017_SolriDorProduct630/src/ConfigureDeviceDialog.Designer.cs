namespace SolriDor.Product630
{
    partial class ConfigureDeviceDialog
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureDeviceDialog));
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelSensortype = new System.Windows.Forms.Label();
            this.labelXRayTimeout = new System.Windows.Forms.Label();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelDeviceName = new System.Windows.Forms.Label();
            this.lbSensorSerialNumber = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonDefaultAdvOpts = new System.Windows.Forms.Button();
            this.nudXRayTimeout = new System.Windows.Forms.NumericUpDown();
            this.buttonDefaultFilters = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lbFirmwareVersion = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbSensorSize = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lbUSBInterface = new System.Windows.Forms.Label();
            this.lbSensType = new System.Windows.Forms.Label();
            this.Resolution = new System.Windows.Forms.Label();
            this.cbResolution = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tbDeviceName = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numIntegrationTime = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.cbTriggerMode = new System.Windows.Forms.ComboBox();
            this.cbLevel = new System.Windows.Forms.ComboBox();
            this.cbGain = new System.Windows.Forms.ComboBox();
            this.cbRearm = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbInfo2 = new System.Windows.Forms.TextBox();
            this.cbCalBypass = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.cbArmMode = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cbIntegrationMode = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.tbInfo1 = new System.Windows.Forms.TextBox();
            this.cbFastTransfer = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudXRayTimeout)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numIntegrationTime)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.BackColor = System.Drawing.SystemColors.Window;
            this.buttonClose.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = false;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelSensortype
            // 
            this.labelSensortype.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelSensortype, "labelSensortype");
            this.labelSensortype.Name = "labelSensortype";
            // 
            // labelXRayTimeout
            // 
            this.labelXRayTimeout.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelXRayTimeout, "labelXRayTimeout");
            this.labelXRayTimeout.Name = "labelXRayTimeout";
            // 
            // tbDescription
            // 
            resources.ApplyResources(this.tbDescription, "tbDescription");
            this.tbDescription.Name = "tbDescription";
            // 
            // labelDescription
            // 
            this.labelDescription.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelDescription, "labelDescription");
            this.labelDescription.Name = "labelDescription";
            // 
            // labelDeviceName
            // 
            this.labelDeviceName.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelDeviceName, "labelDeviceName");
            this.labelDeviceName.Name = "labelDeviceName";
            // 
            // lbSensorSerialNumber
            // 
            this.lbSensorSerialNumber.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbSensorSerialNumber, "lbSensorSerialNumber");
            this.lbSensorSerialNumber.Name = "lbSensorSerialNumber";
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // buttonDefaultAdvOpts
            // 
            this.buttonDefaultAdvOpts.BackColor = System.Drawing.SystemColors.Window;
            this.buttonDefaultAdvOpts.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.buttonDefaultAdvOpts, "buttonDefaultAdvOpts");
            this.buttonDefaultAdvOpts.Name = "buttonDefaultAdvOpts";
            this.buttonDefaultAdvOpts.UseVisualStyleBackColor = false;
            this.buttonDefaultAdvOpts.Click += new System.EventHandler(this.buttonDefaultAdvOpts_Click);
            // 
            // nudXRayTimeout
            // 
            resources.ApplyResources(this.nudXRayTimeout, "nudXRayTimeout");
            this.nudXRayTimeout.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.nudXRayTimeout.Minimum = new decimal(new int[] {
            17,
            0,
            0,
            0});
            this.nudXRayTimeout.Name = "nudXRayTimeout";
            this.nudXRayTimeout.Value = new decimal(new int[] {
            17,
            0,
            0,
            0});
            this.nudXRayTimeout.ValueChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // buttonDefaultFilters
            // 
            this.buttonDefaultFilters.BackColor = System.Drawing.SystemColors.Window;
            this.buttonDefaultFilters.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.buttonDefaultFilters, "buttonDefaultFilters");
            this.buttonDefaultFilters.Name = "buttonDefaultFilters";
            this.buttonDefaultFilters.UseVisualStyleBackColor = false;
            this.buttonDefaultFilters.Click += new System.EventHandler(this.buttonDefaultFilters_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.lbFirmwareVersion);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.lbSensorSize);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.lbUSBInterface);
            this.groupBox2.Controls.Add(this.lbSensType);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.labelSensortype);
            this.groupBox2.Controls.Add(this.lbSensorSerialNumber);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label6
            // 
            this.label6.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // lbFirmwareVersion
            // 
            this.lbFirmwareVersion.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbFirmwareVersion, "lbFirmwareVersion");
            this.lbFirmwareVersion.Name = "lbFirmwareVersion";
            // 
            // label5
            // 
            this.label5.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lbSensorSize
            // 
            this.lbSensorSize.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbSensorSize, "lbSensorSize");
            this.lbSensorSize.Name = "lbSensorSize";
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lbUSBInterface
            // 
            this.lbUSBInterface.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbUSBInterface, "lbUSBInterface");
            this.lbUSBInterface.Name = "lbUSBInterface";
            // 
            // lbSensType
            // 
            this.lbSensType.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbSensType, "lbSensType");
            this.lbSensType.Name = "lbSensType";
            // 
            // Resolution
            // 
            this.Resolution.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.Resolution, "Resolution");
            this.Resolution.Name = "Resolution";
            // 
            // cbResolution
            // 
            this.cbResolution.FormattingEnabled = true;
            this.cbResolution.Items.AddRange(new object[] {
            resources.GetString("cbResolution.Items"),
            resources.GetString("cbResolution.Items1")});
            resources.ApplyResources(this.cbResolution, "cbResolution");
            this.cbResolution.Name = "cbResolution";
            this.cbResolution.SelectedIndexChanged += new System.EventHandler(this.cbResolution_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = System.Drawing.Color.Transparent;
            this.groupBox3.Controls.Add(this.tbDeviceName);
            this.groupBox3.Controls.Add(this.tbDescription);
            this.groupBox3.Controls.Add(this.cbResolution);
            this.groupBox3.Controls.Add(this.labelDescription);
            this.groupBox3.Controls.Add(this.Resolution);
            this.groupBox3.Controls.Add(this.labelXRayTimeout);
            this.groupBox3.Controls.Add(this.labelDeviceName);
            this.groupBox3.Controls.Add(this.nudXRayTimeout);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // tbDeviceName
            // 
            resources.ApplyResources(this.tbDeviceName, "tbDeviceName");
            this.tbDeviceName.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.tbDeviceName.Name = "tbDeviceName";
            // 
            // label8
            // 
            this.label8.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.Black;
            this.label7.Name = "label7";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Name = "label2";
            // 
            // numIntegrationTime
            // 
            resources.ApplyResources(this.numIntegrationTime, "numIntegrationTime");
            this.numIntegrationTime.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.numIntegrationTime.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numIntegrationTime.Name = "numIntegrationTime";
            this.numIntegrationTime.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numIntegrationTime.ValueChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // label4
            // 
            this.label4.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbTriggerMode
            // 
            this.cbTriggerMode.FormattingEnabled = true;
            this.cbTriggerMode.Items.AddRange(new object[] {
            resources.GetString("cbTriggerMode.Items"),
            resources.GetString("cbTriggerMode.Items1")});
            resources.ApplyResources(this.cbTriggerMode, "cbTriggerMode");
            this.cbTriggerMode.Name = "cbTriggerMode";
            this.cbTriggerMode.SelectedIndexChanged += new System.EventHandler(this.TriggerSetting_Changed);
            // 
            // cbLevel
            // 
            this.cbLevel.FormattingEnabled = true;
            this.cbLevel.Items.AddRange(new object[] {
            resources.GetString("cbLevel.Items"),
            resources.GetString("cbLevel.Items1"),
            resources.GetString("cbLevel.Items2"),
            resources.GetString("cbLevel.Items3"),
            resources.GetString("cbLevel.Items4"),
            resources.GetString("cbLevel.Items5"),
            resources.GetString("cbLevel.Items6"),
            resources.GetString("cbLevel.Items7"),
            resources.GetString("cbLevel.Items8"),
            resources.GetString("cbLevel.Items9"),
            resources.GetString("cbLevel.Items10"),
            resources.GetString("cbLevel.Items11"),
            resources.GetString("cbLevel.Items12")});
            resources.ApplyResources(this.cbLevel, "cbLevel");
            this.cbLevel.Name = "cbLevel";
            this.cbLevel.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // cbGain
            // 
            this.cbGain.FormattingEnabled = true;
            this.cbGain.Items.AddRange(new object[] {
            resources.GetString("cbGain.Items"),
            resources.GetString("cbGain.Items1"),
            resources.GetString("cbGain.Items2"),
            resources.GetString("cbGain.Items3"),
            resources.GetString("cbGain.Items4")});
            resources.ApplyResources(this.cbGain, "cbGain");
            this.cbGain.Name = "cbGain";
            this.cbGain.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // cbRearm
            // 
            this.cbRearm.FormattingEnabled = true;
            this.cbRearm.Items.AddRange(new object[] {
            resources.GetString("cbRearm.Items"),
            resources.GetString("cbRearm.Items1")});
            resources.ApplyResources(this.cbRearm, "cbRearm");
            this.cbRearm.Name = "cbRearm";
            this.cbRearm.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = System.Drawing.Color.Black;
            this.label9.Name = "label9";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbFastTransfer);
            this.groupBox1.Controls.Add(this.tbInfo2);
            this.groupBox1.Controls.Add(this.cbCalBypass);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.cbArmMode);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.cbIntegrationMode);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.cbRearm);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.numIntegrationTime);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.cbGain);
            this.groupBox1.Controls.Add(this.cbTriggerMode);
            this.groupBox1.Controls.Add(this.cbLevel);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tbInfo2
            // 
            resources.ApplyResources(this.tbInfo2, "tbInfo2");
            this.tbInfo2.Name = "tbInfo2";
            // 
            // cbCalBypass
            // 
            resources.ApplyResources(this.cbCalBypass, "cbCalBypass");
            this.cbCalBypass.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.cbCalBypass.Name = "cbCalBypass";
            this.cbCalBypass.UseVisualStyleBackColor = true;
            this.cbCalBypass.CheckedChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // label13
            // 
            this.label13.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.ForeColor = System.Drawing.Color.Black;
            this.label11.Name = "label11";
            // 
            // cbArmMode
            // 
            this.cbArmMode.FormattingEnabled = true;
            this.cbArmMode.Items.AddRange(new object[] {
            resources.GetString("cbArmMode.Items"),
            resources.GetString("cbArmMode.Items1"),
            resources.GetString("cbArmMode.Items2"),
            resources.GetString("cbArmMode.Items3")});
            resources.ApplyResources(this.cbArmMode, "cbArmMode");
            this.cbArmMode.Name = "cbArmMode";
            this.cbArmMode.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.ForeColor = System.Drawing.Color.Black;
            this.label10.Name = "label10";
            // 
            // cbIntegrationMode
            // 
            this.cbIntegrationMode.FormattingEnabled = true;
            this.cbIntegrationMode.Items.AddRange(new object[] {
            resources.GetString("cbIntegrationMode.Items"),
            resources.GetString("cbIntegrationMode.Items1"),
            resources.GetString("cbIntegrationMode.Items2")});
            resources.ApplyResources(this.cbIntegrationMode, "cbIntegrationMode");
            this.cbIntegrationMode.Name = "cbIntegrationMode";
            this.cbIntegrationMode.SelectedIndexChanged += new System.EventHandler(this.Setting_Changed);
            // 
            // label12
            // 
            this.label12.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // tbInfo1
            // 
            resources.ApplyResources(this.tbInfo1, "tbInfo1");
            this.tbInfo1.Name = "tbInfo1";
            // 
            // cbFastTransfer
            // 
            resources.ApplyResources(this.cbFastTransfer, "cbFastTransfer");
            this.cbFastTransfer.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.cbFastTransfer.Name = "cbFastTransfer";
            this.cbFastTransfer.UseVisualStyleBackColor = true;
            this.cbFastTransfer.CheckedChanged += new System.EventHandler(this.cbFastTransfer_CheckedChanged);
            // 
            // ConfigureDeviceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Controls.Add(this.tbInfo1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonDefaultAdvOpts);
            this.Controls.Add(this.buttonDefaultFilters);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBox1);
            this.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureDeviceDialog";
            this.ShowInTaskbar = false;
            this.Activated += new System.EventHandler(this.ConfigureDeviceDialog_Activated);
            this.Load += new System.EventHandler(this.DeviceConfigureDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudXRayTimeout)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numIntegrationTime)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelXRayTimeout;
        private System.Windows.Forms.TextBox tbDescription;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelDeviceName;
        private System.Windows.Forms.Label labelSensortype;
        private System.Windows.Forms.Label lbSensorSerialNumber;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonDefaultAdvOpts;
        private System.Windows.Forms.NumericUpDown nudXRayTimeout;
        private System.Windows.Forms.Button buttonDefaultFilters;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label Resolution;
        private System.Windows.Forms.ComboBox cbResolution;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label tbDeviceName;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lbFirmwareVersion;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbSensorSize;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbUSBInterface;
        private System.Windows.Forms.Label lbSensType;
        private System.Windows.Forms.NumericUpDown numIntegrationTime;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbTriggerMode;
        private System.Windows.Forms.ComboBox cbLevel;
        private System.Windows.Forms.ComboBox cbGain;
        private System.Windows.Forms.ComboBox cbRearm;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cbIntegrationMode;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cbArmMode;
        private System.Windows.Forms.CheckBox cbCalBypass;
        private System.Windows.Forms.TextBox tbInfo1;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox tbInfo2;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox cbFastTransfer;
    }
}
