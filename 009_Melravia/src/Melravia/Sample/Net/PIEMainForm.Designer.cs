namespace Melravia.Sample.Net
{
    partial class PIEMainForm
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
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tsStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsVersionLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.ImageDisplay = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxDevices = new System.Windows.Forms.GroupBox();
            this.cbSelectDevice = new System.Windows.Forms.ComboBox();
            this.pbStatusLight = new System.Windows.Forms.PictureBox();
            this.groupBoxCommands = new System.Windows.Forms.GroupBox();
            this.btnAcquireImage = new System.Windows.Forms.Button();
            this.btnCancelAcquisition = new System.Windows.Forms.Button();
            this.btnConfigureDevice = new System.Windows.Forms.Button();
            this.groupBoxParameters = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbParamValue = new System.Windows.Forms.TextBox();
            this.cbSetParam = new System.Windows.Forms.ComboBox();
            this.pImagePanel = new System.Windows.Forms.PictureBox();
            this.propGridDeviceProps = new System.Windows.Forms.PropertyGrid();
            this.formTip = new System.Windows.Forms.ToolTip(this.components);
            this.pbSet = new System.Windows.Forms.Button();
            this.statusStrip1.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).BeginInit();
            this.groupBoxDevices.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbStatusLight)).BeginInit();
            this.groupBoxCommands.SuspendLayout();
            this.groupBoxParameters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pImagePanel)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsStatusLabel,
            this.tsVersionLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 410);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(864, 22);
            this.statusStrip1.TabIndex = 300;
            // 
            // tsStatusLabel
            // 
            this.tsStatusLabel.AutoSize = false;
            this.tsStatusLabel.Name = "tsStatusLabel";
            this.tsStatusLabel.Size = new System.Drawing.Size(849, 17);
            this.tsStatusLabel.Spring = true;
            this.tsStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsVersionLabel
            // 
            this.tsVersionLabel.Name = "tsVersionLabel";
            this.tsVersionLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(864, 385);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(864, 410);
            this.toolStripContainer1.TabIndex = 220;
            this.toolStripContainer1.TabStop = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.MinimumSize = new System.Drawing.Size(670, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.splitContainer1.Panel1.Controls.Add(this.ImageDisplay);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxDevices);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxCommands);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxParameters);
            this.splitContainer1.Panel1.Controls.Add(this.pImagePanel);
            this.splitContainer1.Panel1MinSize = 225;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.propGridDeviceProps);
            this.splitContainer1.Panel2MinSize = 222;
            this.splitContainer1.Size = new System.Drawing.Size(864, 385);
            this.splitContainer1.SplitterDistance = 570;
            this.splitContainer1.TabIndex = 210;
            // 
            // ImageDisplay
            // 
            this.ImageDisplay.Location = new System.Drawing.Point(295, 67);
            this.ImageDisplay.Name = "ImageDisplay";
            this.ImageDisplay.Size = new System.Drawing.Size(231, 260);
            this.ImageDisplay.TabIndex = 104;
            this.ImageDisplay.TabStop = false;
            this.formTip.SetToolTip(this.ImageDisplay, "Image display");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(360, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 103;
            this.label1.Text = "Device image";
            // 
            // groupBoxDevices
            // 
            this.groupBoxDevices.Controls.Add(this.cbSelectDevice);
            this.groupBoxDevices.Controls.Add(this.pbStatusLight);
            this.groupBoxDevices.Location = new System.Drawing.Point(11, 14);
            this.groupBoxDevices.Name = "groupBoxDevices";
            this.groupBoxDevices.Size = new System.Drawing.Size(222, 53);
            this.groupBoxDevices.TabIndex = 100;
            this.groupBoxDevices.TabStop = false;
            this.groupBoxDevices.Text = "Device Selection";
            // 
            // cbSelectDevice
            // 
            this.cbSelectDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSelectDevice.FormattingEnabled = true;
            this.cbSelectDevice.Location = new System.Drawing.Point(6, 20);
            this.cbSelectDevice.Name = "cbSelectDevice";
            this.cbSelectDevice.Size = new System.Drawing.Size(178, 21);
            this.cbSelectDevice.TabIndex = 2;
            this.formTip.SetToolTip(this.cbSelectDevice, "Select a device from the list to connect to it");
            this.cbSelectDevice.SelectedIndexChanged += new System.EventHandler(this.cbSelectDevice_SelectedIndexChanged);
            // 
            // pbStatusLight
            // 
            this.pbStatusLight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbStatusLight.Location = new System.Drawing.Point(191, 21);
            this.pbStatusLight.Name = "pbStatusLight";
            this.pbStatusLight.Size = new System.Drawing.Size(20, 21);
            this.pbStatusLight.TabIndex = 3;
            this.pbStatusLight.TabStop = false;
            this.formTip.SetToolTip(this.pbStatusLight, "Status of the selected device");
            // 
            // groupBoxCommands
            // 
            this.groupBoxCommands.Controls.Add(this.btnAcquireImage);
            this.groupBoxCommands.Controls.Add(this.btnCancelAcquisition);
            this.groupBoxCommands.Controls.Add(this.btnConfigureDevice);
            this.groupBoxCommands.Location = new System.Drawing.Point(11, 78);
            this.groupBoxCommands.Name = "groupBoxCommands";
            this.groupBoxCommands.Size = new System.Drawing.Size(222, 195);
            this.groupBoxCommands.TabIndex = 101;
            this.groupBoxCommands.TabStop = false;
            this.groupBoxCommands.Text = "Device Commands";
            // 
            // btnAcquireImage
            // 
            this.btnAcquireImage.Enabled = false;
            this.btnAcquireImage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAcquireImage.Location = new System.Drawing.Point(6, 93);
            this.btnAcquireImage.Name = "btnAcquireImage";
            this.btnAcquireImage.Size = new System.Drawing.Size(205, 39);
            this.btnAcquireImage.TabIndex = 5;
            this.btnAcquireImage.Text = "&Acquire Image";
            this.formTip.SetToolTip(this.btnAcquireImage, "Image acquisition");
            this.btnAcquireImage.UseVisualStyleBackColor = true;
            this.btnAcquireImage.Click += new System.EventHandler(this.btnAcquireImage_Click);
            // 
            // btnCancelAcquisition
            // 
            this.btnCancelAcquisition.Enabled = false;
            this.btnCancelAcquisition.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancelAcquisition.Location = new System.Drawing.Point(6, 138);
            this.btnCancelAcquisition.Name = "btnCancelAcquisition";
            this.btnCancelAcquisition.Size = new System.Drawing.Size(205, 38);
            this.btnCancelAcquisition.TabIndex = 6;
            this.btnCancelAcquisition.Text = "&Cancel Acquistion";
            this.formTip.SetToolTip(this.btnCancelAcquisition, "Image acquisition cancel");
            this.btnCancelAcquisition.UseVisualStyleBackColor = true;
            this.btnCancelAcquisition.Click += new System.EventHandler(this.btnCancelAcquisition_Click);
            // 
            // btnConfigureDevice
            // 
            this.btnConfigureDevice.Enabled = false;
            this.btnConfigureDevice.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnConfigureDevice.Location = new System.Drawing.Point(6, 19);
            this.btnConfigureDevice.Name = "btnConfigureDevice";
            this.btnConfigureDevice.Size = new System.Drawing.Size(205, 31);
            this.btnConfigureDevice.TabIndex = 8;
            this.btnConfigureDevice.Text = "&Configure Device";
            this.formTip.SetToolTip(this.btnConfigureDevice, "Device configuration access");
            this.btnConfigureDevice.UseVisualStyleBackColor = true;
            this.btnConfigureDevice.Click += new System.EventHandler(this.btnConfigureDevice_Click);
            // 
            // groupBoxParameters
            // 
            this.groupBoxParameters.Controls.Add(this.pbSet);
            this.groupBoxParameters.Controls.Add(this.label3);
            this.groupBoxParameters.Controls.Add(this.label2);
            this.groupBoxParameters.Controls.Add(this.tbParamValue);
            this.groupBoxParameters.Controls.Add(this.cbSetParam);
            this.groupBoxParameters.Location = new System.Drawing.Point(11, 279);
            this.groupBoxParameters.Name = "groupBoxParameters";
            this.groupBoxParameters.Size = new System.Drawing.Size(222, 71);
            this.groupBoxParameters.TabIndex = 102;
            this.groupBoxParameters.TabStop = false;
            this.groupBoxParameters.Text = "Device Parameters ( PAN Only )";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(31, 13);
            this.label3.TabIndex = 105;
            this.label3.Text = "Type";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 13);
            this.label2.TabIndex = 104;
            this.label2.Text = "Value";
            // 
            // tbParamValue
            // 
            this.tbParamValue.Location = new System.Drawing.Point(46, 19);
            this.tbParamValue.Name = "tbParamValue";
            this.tbParamValue.Size = new System.Drawing.Size(164, 20);
            this.tbParamValue.TabIndex = 10;
            this.formTip.SetToolTip(this.tbParamValue, "Enter value to be set in parameter");
            // 
            // cbSetParam
            // 
            this.cbSetParam.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSetParam.FormattingEnabled = true;
            this.cbSetParam.Location = new System.Drawing.Point(46, 44);
            this.cbSetParam.Name = "cbSetParam";
            this.cbSetParam.Size = new System.Drawing.Size(109, 21);
            this.cbSetParam.TabIndex = 11;
            this.formTip.SetToolTip(this.cbSetParam, "Select a parameter to set ");
            this.cbSetParam.SelectedIndexChanged += new System.EventHandler(this.cbSetParam_SelectedIndexChanged);
            // 
            // pImagePanel
            // 
            this.pImagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pImagePanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pImagePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pImagePanel.Enabled = false;
            this.pImagePanel.Location = new System.Drawing.Point(284, 43);
            this.pImagePanel.Name = "pImagePanel";
            this.pImagePanel.Size = new System.Drawing.Size(251, 307);
            this.pImagePanel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pImagePanel.TabIndex = 8;
            this.pImagePanel.TabStop = false;
            // 
            // propGridDeviceProps
            // 
            this.propGridDeviceProps.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.propGridDeviceProps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGridDeviceProps.Location = new System.Drawing.Point(0, 0);
            this.propGridDeviceProps.MinimumSize = new System.Drawing.Size(120, 300);
            this.propGridDeviceProps.Name = "propGridDeviceProps";
            this.propGridDeviceProps.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propGridDeviceProps.Size = new System.Drawing.Size(288, 383);
            this.propGridDeviceProps.TabIndex = 20;
            this.propGridDeviceProps.TabStop = false;
            this.formTip.SetToolTip(this.propGridDeviceProps, "Device parameters");
            this.propGridDeviceProps.ViewBackColor = System.Drawing.Color.Linen;
            // 
            // pbSet
            // 
            this.pbSet.Location = new System.Drawing.Point(161, 42);
            this.pbSet.Name = "pbSet";
            this.pbSet.Size = new System.Drawing.Size(49, 23);
            this.pbSet.TabIndex = 106;
            this.pbSet.Text = "Set";
            this.formTip.SetToolTip(this.pbSet, "Set the selected parameter");
            this.pbSet.UseVisualStyleBackColor = true;
            this.pbSet.Click += new System.EventHandler(this.pbSet_Click);
            // 
            // PIEMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(864, 432);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.statusStrip1);
            this.MinimumSize = new System.Drawing.Size(670, 380);
            this.Name = "PIEMainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Melravia Interface Example";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PIEMainForm_FormClosing);
            this.Load += new System.EventHandler(this.PIEMainForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).EndInit();
            this.groupBoxDevices.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbStatusLight)).EndInit();
            this.groupBoxCommands.ResumeLayout(false);
            this.groupBoxParameters.ResumeLayout(false);
            this.groupBoxParameters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pImagePanel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.PropertyGrid propGridDeviceProps;
        private System.Windows.Forms.ComboBox cbSelectDevice;
        private System.Windows.Forms.Button btnAcquireImage;
        private System.Windows.Forms.Button btnConfigureDevice;
        private System.Windows.Forms.PictureBox pImagePanel;
        private System.Windows.Forms.GroupBox groupBoxDevices;
        private System.Windows.Forms.ToolStripStatusLabel tsStatusLabel;
        private System.Windows.Forms.GroupBox groupBoxCommands;
        private System.Windows.Forms.Button btnCancelAcquisition;
        private System.Windows.Forms.PictureBox pbStatusLight;
        private System.Windows.Forms.ToolStripStatusLabel tsVersionLabel;
        private System.Windows.Forms.ToolTip formTip;
        private System.Windows.Forms.GroupBox groupBoxParameters;
        private System.Windows.Forms.TextBox tbParamValue;
        private System.Windows.Forms.ComboBox cbSetParam;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox ImageDisplay;
        private System.Windows.Forms.Button pbSet;
    }
}
