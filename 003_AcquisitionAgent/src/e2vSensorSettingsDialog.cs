/*
 * Lets the user edit e2v sensor settings for two sensor sizes, which are kept in static
 * AgentSettings members. The Load handler fills the controls from AgentSettings, and the
 * FormClosing handler writes them all back. Both handlers are wired up in InitializeComponent.
 * Triggering levels are stored in millivolts, but the combo boxes work by position, so two switch
 * helpers convert between the two forms.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Acquisition_Agent
{
    public class e2vSensorSettingsDialog : Form
    {
        private IContainer components;

        private Button _buttonDone;
        private GroupBox _groupBoxSize2;
        private NumericUpDown _numericUpDownSize2Gamma;
        private Label _labelSize2Gamma;
        private ComboBox _comboBoxSize2TriggeringLevel;
        private Label _label2TriggeringLevel;
        private NumericUpDown _numericUpDownSize2IntegrationTime;
        private Label _labelSize2IntegrationTime;
        private ComboBox _comboBoxSize2Gain;
        private CheckBox _checkBoxSize2Binning;
        private Label _labelSize2Gain;
        private GroupBox _groupBoxSize1;
        private NumericUpDown _numericUpDownSize1Gamma;
        private Label _labelSize1Gamma;
        private ComboBox _comboBoxSize1TriggeringLevel;
        private Label _labelSize1TriggeringLevel;
        private NumericUpDown _numericUpDownSize1IntegrationTime;
        private Label _labelSize1IntegrationTime;
        private CheckBox _checkBoxSize1Binning;
        private ComboBox _comboBoxSize1Gain;
        private Label _labelSize1Gain;
        private CheckBox _checkBoxDoNotUseCalibration;
        private CheckBox _checkBoxRotateSizeTwo;

        public e2vSensorSettingsDialog()
        {
            InitializeComponent();
        }

        private void e2vSensorSettingsDialogLoad(object sender, EventArgs e)
        {
            this._checkBoxSize1Binning.Checked = AgentSettings.e2vSizeOneSensorBinning;
            // The gain is stored as the combo index itself, where 0 to 5 select "1.0" to "6.0". A
            // stored value outside that range makes the SelectedIndex setter throw
            // ArgumentOutOfRangeException.
            this._comboBoxSize1Gain.SelectedIndex = AgentSettings.e2vSizeOneSensorGain;
            // NumericUpDown.Value throws ArgumentOutOfRangeException for values outside its
            // limits. Integration time accepts 0 to 29175 and gamma accepts 5 to 200, so stored
            // settings must fall inside those ranges.
            this._numericUpDownSize1IntegrationTime.Value = AgentSettings.e2vSizeOneSensorIntegrationTime;
            // A stored level that is not in the list falls back to index 11 (250 mV). For example,
            // 30 shows as "250 mV" and is saved back as 250 on close.
            this._comboBoxSize1TriggeringLevel.SelectedIndex = GetSelectedIndexFromTriggeringLevel(AgentSettings.e2vSizeOneTriggeringLevel);
            this._numericUpDownSize1Gamma.Value = AgentSettings.e2vSizeOneSensorGamma;

            this._checkBoxSize2Binning.Checked = AgentSettings.e2vSizeTwoSensorBinning;
            this._comboBoxSize2Gain.SelectedIndex = AgentSettings.e2vSizeTwoSensorGain;
            this._numericUpDownSize2IntegrationTime.Value = AgentSettings.e2vSizeTwoSensorIntegrationTime;
            this._comboBoxSize2TriggeringLevel.SelectedIndex = GetSelectedIndexFromTriggeringLevel(AgentSettings.e2vSizeTwoTriggeringLevel);
            this._numericUpDownSize2Gamma.Value = AgentSettings.e2vSizeTwoSensorGamma;

            this._checkBoxDoNotUseCalibration.Checked = AgentSettings.e2vDoNotUseCalibration;

            this._checkBoxRotateSizeTwo.Checked = AgentSettings.e2vSizeTwoRotate180;
        }

        private void e2vSensorSettingsDialogFormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is validated and nothing cancels the close. Whatever the controls hold is
            // saved, whether the dialog is closed with Done or with the title-bar close box.
            AgentSettings.e2vSizeOneSensorBinning = this._checkBoxSize1Binning.Checked;
            AgentSettings.e2vSizeOneSensorGain = this._comboBoxSize1Gain.SelectedIndex;
            AgentSettings.e2vSizeOneSensorIntegrationTime = (int)this._numericUpDownSize1IntegrationTime.Value;
            // An index outside 0 to 15, such as -1 when nothing is selected, is saved as 250.
            AgentSettings.e2vSizeOneTriggeringLevel = GetTriggeringLevelFromSelectedIndex(this._comboBoxSize1TriggeringLevel.SelectedIndex);
            AgentSettings.e2vSizeOneSensorGamma = (int)this._numericUpDownSize1Gamma.Value;

            AgentSettings.e2vSizeTwoSensorBinning = this._checkBoxSize2Binning.Checked;
            AgentSettings.e2vSizeTwoSensorGain = this._comboBoxSize2Gain.SelectedIndex;
            AgentSettings.e2vSizeTwoSensorIntegrationTime = (int)this._numericUpDownSize2IntegrationTime.Value;
            AgentSettings.e2vSizeTwoTriggeringLevel = GetTriggeringLevelFromSelectedIndex(this._comboBoxSize2TriggeringLevel.SelectedIndex);
            AgentSettings.e2vSizeTwoSensorGamma = (int)this._numericUpDownSize2Gamma.Value;

            AgentSettings.e2vDoNotUseCalibration = this._checkBoxDoNotUseCalibration.Checked;

            AgentSettings.e2vSizeTwoRotate180 = this._checkBoxRotateSizeTwo.Checked;
        }

        /// <summary>
        /// Converts a level in millivolts to its position in the sixteen-item "mV" list. This table
        /// must stay in step with that list and with GetTriggeringLevelFromSelectedIndex. For
        /// example, 400 gives 13, which is the "400 mV" entry.
        /// </summary>
        private static int GetSelectedIndexFromTriggeringLevel(int triggeringLevel)
        {
            switch (triggeringLevel)
            {
                case 0: return 0;
                case 20: return 1;
                case 40: return 2;
                case 60: return 3;
                case 80: return 4;
                case 100: return 5;
                case 120: return 6;
                case 140: return 7;
                case 160: return 8;
                case 180: return 9;
                case 200: return 10;
                case 250: return 11;
                case 300: return 12;
                case 400: return 13;
                case 550: return 14;
                case 800: return 15;
                default: return 11; // Default for 250
            }
        }

        /// <summary>
        /// Does the reverse of GetSelectedIndexFromTriggeringLevel, so every listed level survives
        /// a round trip. For example, 550 gives 14, and 14 gives 550 again. Both defaults land on
        /// 250, so an unknown value on either side ends up as 250 mV.
        /// </summary>
        private static int GetTriggeringLevelFromSelectedIndex(int selectedIndex)
        {
            switch (selectedIndex)
            {
                case 0: return 0;
                case 1: return 20;
                case 2: return 40;
                case 3: return 60;
                case 4: return 80;
                case 5: return 100;
                case 6: return 120;
                case 7: return 140;
                case 8: return 160;
                case 9: return 180;
                case 10: return 200;
                case 11: return 250;
                case 12: return 300;
                case 13: return 400;
                case 14: return 550;
                case 15: return 800;
                default: return 250; // Default for 250
            }
        }

        /// <summary>
        /// Disposes the components container only when it exists and disposal is explicit. It then
        /// lets the base Form dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, sets their limits and list items, and attaches the Load and
        /// FormClosing handlers. The starting values set here, gamma 85 and integration time 700,
        /// are replaced by the Load handler before the dialog is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this._buttonDone = new System.Windows.Forms.Button();
            this._groupBoxSize2 = new System.Windows.Forms.GroupBox();
            this._numericUpDownSize2Gamma = new System.Windows.Forms.NumericUpDown();
            this._labelSize2Gamma = new System.Windows.Forms.Label();
            this._comboBoxSize2TriggeringLevel = new System.Windows.Forms.ComboBox();
            this._label2TriggeringLevel = new System.Windows.Forms.Label();
            this._numericUpDownSize2IntegrationTime = new System.Windows.Forms.NumericUpDown();
            this._labelSize2IntegrationTime = new System.Windows.Forms.Label();
            this._comboBoxSize2Gain = new System.Windows.Forms.ComboBox();
            this._checkBoxSize2Binning = new System.Windows.Forms.CheckBox();
            this._labelSize2Gain = new System.Windows.Forms.Label();
            this._groupBoxSize1 = new System.Windows.Forms.GroupBox();
            this._numericUpDownSize1Gamma = new System.Windows.Forms.NumericUpDown();
            this._labelSize1Gamma = new System.Windows.Forms.Label();
            this._comboBoxSize1TriggeringLevel = new System.Windows.Forms.ComboBox();
            this._labelSize1TriggeringLevel = new System.Windows.Forms.Label();
            this._numericUpDownSize1IntegrationTime = new System.Windows.Forms.NumericUpDown();
            this._labelSize1IntegrationTime = new System.Windows.Forms.Label();
            this._checkBoxSize1Binning = new System.Windows.Forms.CheckBox();
            this._comboBoxSize1Gain = new System.Windows.Forms.ComboBox();
            this._labelSize1Gain = new System.Windows.Forms.Label();
            this._checkBoxDoNotUseCalibration = new System.Windows.Forms.CheckBox();
            this._checkBoxRotateSizeTwo = new System.Windows.Forms.CheckBox();
            this._groupBoxSize2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize2Gamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize2IntegrationTime)).BeginInit();
            this._groupBoxSize1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize1Gamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize1IntegrationTime)).BeginInit();
            this.SuspendLayout();
            // 
            // _buttonDone
            // 
            this._buttonDone.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._buttonDone.Location = new System.Drawing.Point(159, 193);
            this._buttonDone.Name = "_buttonDone";
            this._buttonDone.Size = new System.Drawing.Size(75, 23);
            this._buttonDone.TabIndex = 1;
            this._buttonDone.Text = "Done";
            this._buttonDone.UseVisualStyleBackColor = true;
            // 
            // _groupBoxSize2
            // 
            this._groupBoxSize2.Controls.Add(this._numericUpDownSize2Gamma);
            this._groupBoxSize2.Controls.Add(this._labelSize2Gamma);
            this._groupBoxSize2.Controls.Add(this._comboBoxSize2TriggeringLevel);
            this._groupBoxSize2.Controls.Add(this._label2TriggeringLevel);
            this._groupBoxSize2.Controls.Add(this._numericUpDownSize2IntegrationTime);
            this._groupBoxSize2.Controls.Add(this._labelSize2IntegrationTime);
            this._groupBoxSize2.Controls.Add(this._comboBoxSize2Gain);
            this._groupBoxSize2.Controls.Add(this._checkBoxSize2Binning);
            this._groupBoxSize2.Controls.Add(this._labelSize2Gain);
            this._groupBoxSize2.Location = new System.Drawing.Point(201, 12);
            this._groupBoxSize2.Name = "_groupBoxSize2";
            this._groupBoxSize2.Size = new System.Drawing.Size(183, 152);
            this._groupBoxSize2.TabIndex = 25;
            this._groupBoxSize2.TabStop = false;
            this._groupBoxSize2.Text = "Size 2";
            // 
            // _numericUpDownSize2Gamma
            // 
            this._numericUpDownSize2Gamma.Increment = new decimal(new int[] {5, 0, 0, 0});
            this._numericUpDownSize2Gamma.Location = new System.Drawing.Point(98, 123);
            this._numericUpDownSize2Gamma.Maximum = new decimal(new int[] {200, 0, 0, 0});
            this._numericUpDownSize2Gamma.Minimum = new decimal(new int[] {5, 0, 0, 0});
            this._numericUpDownSize2Gamma.Name = "_numericUpDownSize2Gamma";
            this._numericUpDownSize2Gamma.Size = new System.Drawing.Size(71, 20);
            this._numericUpDownSize2Gamma.TabIndex = 24;
            this._numericUpDownSize2Gamma.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDownSize2Gamma.Value = new decimal(new int[] {85, 0, 0, 0});
            // 
            // _labelSize2Gamma
            // 
            this._labelSize2Gamma.AutoSize = true;
            this._labelSize2Gamma.Location = new System.Drawing.Point(6, 126);
            this._labelSize2Gamma.Name = "_labelSize2Gamma";
            this._labelSize2Gamma.Size = new System.Drawing.Size(75, 13);
            this._labelSize2Gamma.TabIndex = 23;
            this._labelSize2Gamma.Text = "Gamma Level:";
            // 
            // _comboBoxSize2TriggeringLevel
            // 
            this._comboBoxSize2TriggeringLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxSize2TriggeringLevel.FormattingEnabled = true;
            this._comboBoxSize2TriggeringLevel.Items.AddRange(new object[] {
            "0 mV",
            "20 mV",
            "40 mV",
            "60 mV",
            "80 mV",
            "100 mV",
            "120 mV",
            "140 mV",
            "160 mV",
            "180 mV",
            "200 mV",
            "250 mV",
            "300 mV",
            "400 mV",
            "550 mV",
            "800 mV"});
            this._comboBoxSize2TriggeringLevel.Location = new System.Drawing.Point(98, 96);
            this._comboBoxSize2TriggeringLevel.Name = "_comboBoxSize2TriggeringLevel";
            this._comboBoxSize2TriggeringLevel.Size = new System.Drawing.Size(71, 21);
            this._comboBoxSize2TriggeringLevel.TabIndex = 22;
            // 
            // _label2TriggeringLevel
            // 
            this._label2TriggeringLevel.AutoSize = true;
            this._label2TriggeringLevel.Location = new System.Drawing.Point(6, 99);
            this._label2TriggeringLevel.Name = "_label2TriggeringLevel";
            this._label2TriggeringLevel.Size = new System.Drawing.Size(86, 13);
            this._label2TriggeringLevel.TabIndex = 21;
            this._label2TriggeringLevel.Text = "Triggering Level:";
            // 
            // _numericUpDownSize2IntegrationTime
            // 
            this._numericUpDownSize2IntegrationTime.Increment = new decimal(new int[] {50, 0, 0, 0});
            this._numericUpDownSize2IntegrationTime.Location = new System.Drawing.Point(98, 70);
            this._numericUpDownSize2IntegrationTime.Maximum = new decimal(new int[] {29175, 0, 0, 0});
            this._numericUpDownSize2IntegrationTime.Name = "_numericUpDownSize2IntegrationTime";
            this._numericUpDownSize2IntegrationTime.Size = new System.Drawing.Size(71, 20);
            this._numericUpDownSize2IntegrationTime.TabIndex = 19;
            this._numericUpDownSize2IntegrationTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDownSize2IntegrationTime.Value = new decimal(new int[] {700, 0, 0, 0});
            // 
            // _labelSize2IntegrationTime
            // 
            this._labelSize2IntegrationTime.AutoSize = true;
            this._labelSize2IntegrationTime.Location = new System.Drawing.Point(6, 72);
            this._labelSize2IntegrationTime.Name = "_labelSize2IntegrationTime";
            this._labelSize2IntegrationTime.Size = new System.Drawing.Size(86, 13);
            this._labelSize2IntegrationTime.TabIndex = 17;
            this._labelSize2IntegrationTime.Text = "Integration Time:";
            //
            // _comboBoxSize2Gain
            // 
            this._comboBoxSize2Gain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxSize2Gain.FormattingEnabled = true;
            this._comboBoxSize2Gain.Items.AddRange(new object[] {
            "1.0",
            "1.2",
            "1.5",
            "2.0",
            "4.0",
            "6.0"});
            this._comboBoxSize2Gain.Location = new System.Drawing.Point(80, 42);
            this._comboBoxSize2Gain.Name = "_comboBoxSize2Gain";
            this._comboBoxSize2Gain.Size = new System.Drawing.Size(89, 21);
            this._comboBoxSize2Gain.TabIndex = 16;
            //
            // _checkBoxSize2Binning
            // 
            this._checkBoxSize2Binning.AutoSize = true;
            this._checkBoxSize2Binning.Location = new System.Drawing.Point(9, 19);
            this._checkBoxSize2Binning.Name = "_checkBoxSize2Binning";
            this._checkBoxSize2Binning.Size = new System.Drawing.Size(135, 17);
            this._checkBoxSize2Binning.TabIndex = 3;
            this._checkBoxSize2Binning.Text = "Use Binned Acquisition";
            this._checkBoxSize2Binning.UseVisualStyleBackColor = true;
            //
            // _labelSize2Gain
            // 
            this._labelSize2Gain.AutoSize = true;
            this._labelSize2Gain.Location = new System.Drawing.Point(6, 45);
            this._labelSize2Gain.Name = "_labelSize2Gain";
            this._labelSize2Gain.Size = new System.Drawing.Size(68, 13);
            this._labelSize2Gain.TabIndex = 15;
            this._labelSize2Gain.Text = "Sensor Gain:";
            //
            // _groupBoxSize1
            // 
            this._groupBoxSize1.Controls.Add(this._numericUpDownSize1Gamma);
            this._groupBoxSize1.Controls.Add(this._labelSize1Gamma);
            this._groupBoxSize1.Controls.Add(this._comboBoxSize1TriggeringLevel);
            this._groupBoxSize1.Controls.Add(this._labelSize1TriggeringLevel);
            this._groupBoxSize1.Controls.Add(this._numericUpDownSize1IntegrationTime);
            this._groupBoxSize1.Controls.Add(this._labelSize1IntegrationTime);
            this._groupBoxSize1.Controls.Add(this._checkBoxSize1Binning);
            this._groupBoxSize1.Controls.Add(this._comboBoxSize1Gain);
            this._groupBoxSize1.Controls.Add(this._labelSize1Gain);
            this._groupBoxSize1.Location = new System.Drawing.Point(12, 12);
            this._groupBoxSize1.Name = "_groupBoxSize1";
            this._groupBoxSize1.Size = new System.Drawing.Size(183, 152);
            this._groupBoxSize1.TabIndex = 24;
            this._groupBoxSize1.TabStop = false;
            this._groupBoxSize1.Text = "Size 1";
            // 
            // _numericUpDownSize1Gamma
            // 
            this._numericUpDownSize1Gamma.Increment = new decimal(new int[] {5, 0, 0, 0});
            this._numericUpDownSize1Gamma.Location = new System.Drawing.Point(98, 123);
            this._numericUpDownSize1Gamma.Maximum = new decimal(new int[] {200, 0, 0, 0});
            this._numericUpDownSize1Gamma.Minimum = new decimal(new int[] {5, 0, 0, 0});
            this._numericUpDownSize1Gamma.Name = "_numericUpDownSize1Gamma";
            this._numericUpDownSize1Gamma.Size = new System.Drawing.Size(71, 20);
            this._numericUpDownSize1Gamma.TabIndex = 22;
            this._numericUpDownSize1Gamma.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDownSize1Gamma.Value = new decimal(new int[] {85, 0, 0, 0});
            // 
            // _labelSize1Gamma
            // 
            this._labelSize1Gamma.AutoSize = true;
            this._labelSize1Gamma.Location = new System.Drawing.Point(6, 126);
            this._labelSize1Gamma.Name = "_labelSize1Gamma";
            this._labelSize1Gamma.Size = new System.Drawing.Size(75, 13);
            this._labelSize1Gamma.TabIndex = 21;
            this._labelSize1Gamma.Text = "Gamma Level:";
            // 
            // _comboBoxSize1TriggeringLevel
            // 
            this._comboBoxSize1TriggeringLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxSize1TriggeringLevel.FormattingEnabled = true;
            this._comboBoxSize1TriggeringLevel.Items.AddRange(new object[] {
            "0 mV",
            "20 mV",
            "40 mV",
            "60 mV",
            "80 mV",
            "100 mV",
            "120 mV",
            "140 mV",
            "160 mV",
            "180 mV",
            "200 mV",
            "250 mV",
            "300 mV",
            "400 mV",
            "550 mV",
            "800 mV"});
            this._comboBoxSize1TriggeringLevel.Location = new System.Drawing.Point(98, 96);
            this._comboBoxSize1TriggeringLevel.Name = "_comboBoxSize1TriggeringLevel";
            this._comboBoxSize1TriggeringLevel.Size = new System.Drawing.Size(71, 21);
            this._comboBoxSize1TriggeringLevel.TabIndex = 20;
            // 
            // _labelSize1TriggeringLevel
            // 
            this._labelSize1TriggeringLevel.AutoSize = true;
            this._labelSize1TriggeringLevel.Location = new System.Drawing.Point(6, 99);
            this._labelSize1TriggeringLevel.Name = "_labelSize1TriggeringLevel";
            this._labelSize1TriggeringLevel.Size = new System.Drawing.Size(86, 13);
            this._labelSize1TriggeringLevel.TabIndex = 19;
            this._labelSize1TriggeringLevel.Text = "Triggering Level:";
            // 
            // _numericUpDownSize1IntegrationTime
            // 
            this._numericUpDownSize1IntegrationTime.Increment = new decimal(new int[] {50, 0, 0, 0});
            this._numericUpDownSize1IntegrationTime.Location = new System.Drawing.Point(98, 69);
            this._numericUpDownSize1IntegrationTime.Maximum = new decimal(new int[] {29175, 0, 0, 0});
            this._numericUpDownSize1IntegrationTime.Name = "_numericUpDownSize1IntegrationTime";
            this._numericUpDownSize1IntegrationTime.Size = new System.Drawing.Size(71, 20);
            this._numericUpDownSize1IntegrationTime.TabIndex = 18;
            this._numericUpDownSize1IntegrationTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this._numericUpDownSize1IntegrationTime.Value = new decimal(new int[] {700, 0, 0, 0});
            // 
            // _labelSize1IntegrationTime
            // 
            this._labelSize1IntegrationTime.AutoSize = true;
            this._labelSize1IntegrationTime.Location = new System.Drawing.Point(6, 72);
            this._labelSize1IntegrationTime.Name = "_labelSize1IntegrationTime";
            this._labelSize1IntegrationTime.Size = new System.Drawing.Size(86, 13);
            this._labelSize1IntegrationTime.TabIndex = 17;
            this._labelSize1IntegrationTime.Text = "Integration Time:";
            // 
            // _checkBoxSize1Binning
            // 
            this._checkBoxSize1Binning.AutoSize = true;
            this._checkBoxSize1Binning.Location = new System.Drawing.Point(6, 19);
            this._checkBoxSize1Binning.Name = "_checkBoxSize1Binning";
            this._checkBoxSize1Binning.Size = new System.Drawing.Size(135, 17);
            this._checkBoxSize1Binning.TabIndex = 2;
            this._checkBoxSize1Binning.Text = "Use Binned Acquisition";
            this._checkBoxSize1Binning.UseVisualStyleBackColor = true;
            // 
            // _comboBoxSize1Gain
            // 
            this._comboBoxSize1Gain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxSize1Gain.FormattingEnabled = true;
            this._comboBoxSize1Gain.Items.AddRange(new object[] {
            "1.0",
            "1.2",
            "1.5",
            "2.0",
            "4.0",
            "6.0"});
            this._comboBoxSize1Gain.Location = new System.Drawing.Point(80, 42);
            this._comboBoxSize1Gain.Name = "_comboBoxSize1Gain";
            this._comboBoxSize1Gain.Size = new System.Drawing.Size(89, 21);
            this._comboBoxSize1Gain.TabIndex = 16;
            // 
            // _labelSize1Gain
            // 
            this._labelSize1Gain.AutoSize = true;
            this._labelSize1Gain.Location = new System.Drawing.Point(6, 45);
            this._labelSize1Gain.Name = "_labelSize1Gain";
            this._labelSize1Gain.Size = new System.Drawing.Size(68, 13);
            this._labelSize1Gain.TabIndex = 15;
            this._labelSize1Gain.Text = "Sensor Gain:";
            //
            // _checkBoxDoNotUseCalibration
            // 
            this._checkBoxDoNotUseCalibration.AutoSize = true;
            this._checkBoxDoNotUseCalibration.Location = new System.Drawing.Point(12, 170);
            this._checkBoxDoNotUseCalibration.Name = "_checkBoxDoNotUseCalibration";
            this._checkBoxDoNotUseCalibration.Size = new System.Drawing.Size(194, 17);
            this._checkBoxDoNotUseCalibration.TabIndex = 26;
            this._checkBoxDoNotUseCalibration.Text = "Do Not Use Sensor Calibration Files";
            this._checkBoxDoNotUseCalibration.UseVisualStyleBackColor = true;
            // 
            // _checkBoxRotateSizeTwo
            // 
            this._checkBoxRotateSizeTwo.AutoSize = true;
            this._checkBoxRotateSizeTwo.Location = new System.Drawing.Point(227, 170);
            this._checkBoxRotateSizeTwo.Name = "_checkBoxRotateSizeTwo";
            this._checkBoxRotateSizeTwo.Size = new System.Drawing.Size(154, 17);
            this._checkBoxRotateSizeTwo.TabIndex = 27;
            this._checkBoxRotateSizeTwo.Text = "Rotate Size 2 Image (XDR)";
            this._checkBoxRotateSizeTwo.UseVisualStyleBackColor = true;
            // 
            // e2vSensorSettingsDialog
            // 
            this.AcceptButton = this._buttonDone;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(393, 230);
            this.Controls.Add(this._checkBoxRotateSizeTwo);
            this.Controls.Add(this._checkBoxDoNotUseCalibration);
            this.Controls.Add(this._groupBoxSize2);
            this.Controls.Add(this._groupBoxSize1);
            this.Controls.Add(this._buttonDone);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "e2vSensorSettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "e2v Sensor Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.e2vSensorSettingsDialogFormClosing);
            this.Load += new System.EventHandler(this.e2vSensorSettingsDialogLoad);
            this._groupBoxSize2.ResumeLayout(false);
            this._groupBoxSize2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize2Gamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize2IntegrationTime)).EndInit();
            this._groupBoxSize1.ResumeLayout(false);
            this._groupBoxSize1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize1Gamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownSize1IntegrationTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
