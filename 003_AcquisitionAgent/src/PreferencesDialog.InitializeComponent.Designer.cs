using System;
using System.Windows.Forms;

namespace Acquisition_Agent
{
    partial class PreferencesDialog
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Initialize the form components.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.buttonDone = new System.Windows.Forms.Button();
            this.labelCorrectionFilePathDexis = new System.Windows.Forms.Label();
            this.textBoxCorrectionFilePathDexis = new System.Windows.Forms.TextBox();
            this.checkBoxUseBinnedDexis = new System.Windows.Forms.CheckBox();
            this.buttonShowLogFiles = new System.Windows.Forms.Button();
            this.labelVersion = new System.Windows.Forms.Label();
            this.numericUpDownJoyNum = new System.Windows.Forms.NumericUpDown();
            this.labelJoyNumber = new System.Windows.Forms.Label();
            this.checkBoxGenericJoy = new System.Windows.Forms.CheckBox();
            this.buttonOptimeSettings = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.checkBoxApplyDexisDeviceFilter = new System.Windows.Forms.CheckBox();
            this.groupBoxThreeDeeDownload = new System.Windows.Forms.GroupBox();
            this.buttonThreeDeeDownload = new System.Windows.Forms.Button();
            this.textBoxThreeDeeDownload = new System.Windows.Forms.TextBox();
            this.labelThreeDeeDownload = new System.Windows.Forms.Label();
            this.buttonITeroSettings = new System.Windows.Forms.Button();
            this.checkBoxEnableSimulation = new System.Windows.Forms.CheckBox();
            this.groupBoxAlternateButton = new System.Windows.Forms.GroupBox();
            this.checkBoxAlternateButton = new System.Windows.Forms.CheckBox();
            this.labelDeviceAlternate = new System.Windows.Forms.Label();
            this.comboBoxDeviceAlternate = new System.Windows.Forms.ComboBox();
            this.groupBoxStillPin = new System.Windows.Forms.GroupBox();
            this.buttonRemoveStill = new System.Windows.Forms.Button();
            this.buttonInstallStill = new System.Windows.Forms.Button();
            this.checkBoxGenericStillPin = new System.Windows.Forms.CheckBox();
            this.groupBoxJpeg = new System.Windows.Forms.GroupBox();
            this.checkBoxUseJpegCompression = new System.Windows.Forms.CheckBox();
            this.labelDeviceJpeg = new System.Windows.Forms.Label();
            this.comboBoxDeviceJpeg = new System.Windows.Forms.ComboBox();
            this.groupBoxJoystick = new System.Windows.Forms.GroupBox();
            this.tabPageDigitalSensor = new System.Windows.Forms.TabPage();
            this.groupBoxiRayPluto = new System.Windows.Forms.GroupBox();
            this.buttoniRayBrowse = new System.Windows.Forms.Button();
            this.textBoxiRayWorkDir = new System.Windows.Forms.TextBox();
            this.labeliRayWorkDir = new System.Windows.Forms.Label();
            this.groupBoxAcuity = new System.Windows.Forms.GroupBox();
            this.buttonAcuityBrowse = new System.Windows.Forms.Button();
            this.textBoxAcuityConfigDir = new System.Windows.Forms.TextBox();
            this.labelAcuityConfigDir = new System.Windows.Forms.Label();
            this.buttonXDRSettings = new System.Windows.Forms.Button();
            this.buttonSchickSettings = new System.Windows.Forms.Button();
            this.buttonE2VSettings = new System.Windows.Forms.Button();
            this.groupBoxE2VCorrection = new System.Windows.Forms.GroupBox();
            this.buttonCorrectionFilePathE2VBrowse = new System.Windows.Forms.Button();
            this.textBoxCorrectionFilePathE2V = new System.Windows.Forms.TextBox();
            this.labelCorrectionFilePathE2V = new System.Windows.Forms.Label();
            this.groupBoxPlanmeca = new System.Windows.Forms.GroupBox();
            this.checkBoxUseBinnedPlanmeca = new System.Windows.Forms.CheckBox();
            this.groupBoxHamamatsu = new System.Windows.Forms.GroupBox();
            this.numericUpDownIntegrationEndThresholdHamamatsu = new System.Windows.Forms.NumericUpDown();
            this.labelIntegrationEndThreshold = new System.Windows.Forms.Label();
            this.numericUpDownIncidenceThresholdHamamatsu = new System.Windows.Forms.NumericUpDown();
            this.labelIncidenceThresholdHamamatsu = new System.Windows.Forms.Label();
            this.numericUpDownIntegrationTimeHamamatsu = new System.Windows.Forms.NumericUpDown();
            this.labelIntegrationTimeHamamatsu = new System.Windows.Forms.Label();
            this.numericUpDownGammaHamamatsu = new System.Windows.Forms.NumericUpDown();
            this.labelGammaHamamatsu = new System.Windows.Forms.Label();
            this.groupBoxHamamatsuCorrection = new System.Windows.Forms.GroupBox();
            this.buttonCorrectionFilePathHamamatsuBrowse = new System.Windows.Forms.Button();
            this.textBoxCorrectionFilePathHamamatsu = new System.Windows.Forms.TextBox();
            this.labelCorrectionFilePathHamamatsu = new System.Windows.Forms.Label();
            this.groupBoxDexisSensor = new System.Windows.Forms.GroupBox();
            this.buttonCorrectionFilePathDexisBrowse = new System.Windows.Forms.Button();
            this.tabPagePhosphorPlate = new System.Windows.Forms.TabPage();
            this.groupBoxVistaScan = new System.Windows.Forms.GroupBox();
            this.checkBoxVistaScanSendPatientID = new System.Windows.Forms.CheckBox();
            this.checkBoxMirrorVistaScan = new System.Windows.Forms.CheckBox();
            this.labelRegisteredDeviceVistaScan = new System.Windows.Forms.Label();
            this.textBoxRegisteredDeviceVistaScan = new System.Windows.Forms.TextBox();
            this.labelDeviceTypeVistaScan = new System.Windows.Forms.Label();
            this.textBoxDeviceTypeVistaScan = new System.Windows.Forms.TextBox();
            this.groupBoxScanX = new System.Windows.Forms.GroupBox();
            this.numericUpDownGammaScanX = new System.Windows.Forms.NumericUpDown();
            this.labelGammaScanX = new System.Windows.Forms.Label();
            this.numericUpDownCephalometricModeScanX = new System.Windows.Forms.NumericUpDown();
            this.labelCephalometricModeScanX = new System.Windows.Forms.Label();
            this.numericUpDownPanoramicModeScanX = new System.Windows.Forms.NumericUpDown();
            this.labelPanoramicModeScanX = new System.Windows.Forms.Label();
            this.numericUpDownIntraoralModeScanX = new System.Windows.Forms.NumericUpDown();
            this.labelIntraoralModeScanX = new System.Windows.Forms.Label();
            this.buttonOpSettings = new System.Windows.Forms.Button();
            this.tabPageTwain = new System.Windows.Forms.TabPage();
            this.groupBoxTwainRotation = new System.Windows.Forms.GroupBox();
            this.labelMicrons = new System.Windows.Forms.Label();
            this.labelPixelSize = new System.Windows.Forms.Label();
            this.textBoxMicrons = new System.Windows.Forms.TextBox();
            this.comboBoxRotateCategory = new System.Windows.Forms.ComboBox();
            this.comboBoxRotateFlip = new System.Windows.Forms.ComboBox();
            this.labelTwainDeviceRotation = new System.Windows.Forms.Label();
            this.comboBoxTwainDeviceRotation = new System.Windows.Forms.ComboBox();
            this.groupBoxTwainCategories = new System.Windows.Forms.GroupBox();
            this.labelTwainDeviceCategories = new System.Windows.Forms.Label();
            this.checkBoxIntraoralCameraTwain = new System.Windows.Forms.CheckBox();
            this.comboBoxTwainDeviceCategories = new System.Windows.Forms.ComboBox();
            this.checkBoxPhosphorPlateTwain = new System.Windows.Forms.CheckBox();
            this.checkBoxPanoramicTwain = new System.Windows.Forms.CheckBox();
            this.checkBoxDigitalSensorTwain = new System.Windows.Forms.CheckBox();
            this.checkBoxCephalometricTwain = new System.Windows.Forms.CheckBox();
            this.groupBoxTwain = new System.Windows.Forms.GroupBox();
            this.checkBoxUseBufferedTwain = new System.Windows.Forms.CheckBox();
            this.tabPageSoftwareBridge = new System.Windows.Forms.TabPage();
            this.groupBoxVixWinSoftware = new System.Windows.Forms.GroupBox();
            this.textBoxVixWinVolumePath = new System.Windows.Forms.TextBox();
            this.labelVixWinVolumePath = new System.Windows.Forms.Label();
            this.groupBoxCarestreamSoftware = new System.Windows.Forms.GroupBox();
            this.textBoxCarestreamPatientsPath = new System.Windows.Forms.TextBox();
            this.labelCarestreamPatientsPath = new System.Windows.Forms.Label();
            this.groupBoxSidexisSoftware = new System.Windows.Forms.GroupBox();
            this.textBoxAgentMailboxFile = new System.Windows.Forms.TextBox();
            this.labelAgentMailboxFile = new System.Windows.Forms.Label();
            this.textBoxSlidaMailboxFile = new System.Windows.Forms.TextBox();
            this.labelSlidaMailboxFile = new System.Windows.Forms.Label();
            this.textBoxAgentMailboxPath = new System.Windows.Forms.TextBox();
            this.labelAgentMailboxPath = new System.Windows.Forms.Label();
            this.textBoxSlidaMailboxPath = new System.Windows.Forms.TextBox();
            this.labelSlidaMailboxPath = new System.Windows.Forms.Label();
            this.textBoxApplicationPathSidexis = new System.Windows.Forms.TextBox();
            this.labelSidexisApplicationPath = new System.Windows.Forms.Label();
            this.groupBoxDexisSoftware = new System.Windows.Forms.GroupBox();
            this.textBoxImagesPathDexis = new System.Windows.Forms.TextBox();
            this.textBoxVolumesPathDexis = new System.Windows.Forms.TextBox();
            this.labelImagesPathDexis = new System.Windows.Forms.Label();
            this.labelVolumesPathDexis = new System.Windows.Forms.Label();
            this.textBoxApplicationPathDexis = new System.Windows.Forms.TextBox();
            this.labelApplicationPathDexis = new System.Windows.Forms.Label();
            this.tabPageFilters = new System.Windows.Forms.TabPage();
            this.groupBoxSirona = new System.Windows.Forms.GroupBox();
            this.numericUpDownSironaSharpness = new System.Windows.Forms.NumericUpDown();
            this.labelSironaSharpness = new System.Windows.Forms.Label();
            this.comboBoxSironaFilter = new System.Windows.Forms.ComboBox();
            this.labelSironaFilter = new System.Windows.Forms.Label();
            this.comboBoxSironaDeviceFamily = new System.Windows.Forms.ComboBox();
            this.labelSironaDeviceFamily = new System.Windows.Forms.Label();
            this.groupBoxSchick = new System.Windows.Forms.GroupBox();
            this.checkBoxEdgeProSchick = new System.Windows.Forms.CheckBox();
            this.textBoxHygieneSharpnessSchick = new System.Windows.Forms.TextBox();
            this.labelHygieneSharpnessSchick = new System.Windows.Forms.Label();
            this.textBoxCariesSharpnessSchick = new System.Windows.Forms.TextBox();
            this.labelCariesSharpnessSchick = new System.Windows.Forms.Label();
            this.textBoxPeriodonticSharpnessSchick = new System.Windows.Forms.TextBox();
            this.labelPeriodonticSharpnessSchick = new System.Windows.Forms.Label();
            this.textBoxEndodonticSharpnessSchick = new System.Windows.Forms.TextBox();
            this.labelEndodonticSharpnessSchick = new System.Windows.Forms.Label();
            this.textBoxGeneralSharpnessSchick = new System.Windows.Forms.TextBox();
            this.labelGeneralSharpnessSchick = new System.Windows.Forms.Label();
            this.groupBoxAcquisitionFilters = new System.Windows.Forms.GroupBox();
            this.checkBoxPostMedianFilter = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownPostMedianRadiusFilter = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownUnsharpAmountFilter = new System.Windows.Forms.NumericUpDown();
            this.labelUnsharpAmountFilter = new System.Windows.Forms.Label();
            this.checkBoxPreMedianFilter = new System.Windows.Forms.CheckBox();
            this.labelMedianRadiusFilter = new System.Windows.Forms.Label();
            this.numericUpDownUnsharpRadiusFilter = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownPreMedianRadiusFilter = new System.Windows.Forms.NumericUpDown();
            this.labelUnsharpRadiusFilter = new System.Windows.Forms.Label();
            this.checkBoxUnsharpFilter = new System.Windows.Forms.CheckBox();
            this.numericUpDownGammaFilter = new System.Windows.Forms.NumericUpDown();
            this.labelGammaFilter = new System.Windows.Forms.Label();
            this.checkBoxGammaFilter = new System.Windows.Forms.CheckBox();
            this.labelDeviceFilter = new System.Windows.Forms.Label();
            this.comboBoxDeviceFilter = new System.Windows.Forms.ComboBox();
            this.tabPageDICOM = new System.Windows.Forms.TabPage();
            this.checkBoxDICOMIgnoreHeader = new System.Windows.Forms.CheckBox();
            this.labelDICOMCache = new System.Windows.Forms.Label();
            this.buttonDICOMCacheBrowse = new System.Windows.Forms.Button();
            this.textBoxDICOMCache = new System.Windows.Forms.TextBox();
            this.checkBoxDICOMCache = new System.Windows.Forms.CheckBox();
            this.checkBoxDICOMCompress = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownJoyNum)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxThreeDeeDownload.SuspendLayout();
            this.groupBoxAlternateButton.SuspendLayout();
            this.groupBoxStillPin.SuspendLayout();
            this.groupBoxJpeg.SuspendLayout();
            this.groupBoxJoystick.SuspendLayout();
            this.tabPageDigitalSensor.SuspendLayout();
            this.groupBoxiRayPluto.SuspendLayout();
            this.groupBoxAcuity.SuspendLayout();
            this.groupBoxE2VCorrection.SuspendLayout();
            this.groupBoxPlanmeca.SuspendLayout();
            this.groupBoxHamamatsu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntegrationEndThresholdHamamatsu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIncidenceThresholdHamamatsu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntegrationTimeHamamatsu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaHamamatsu)).BeginInit();
            this.groupBoxHamamatsuCorrection.SuspendLayout();
            this.groupBoxDexisSensor.SuspendLayout();
            this.tabPagePhosphorPlate.SuspendLayout();
            this.groupBoxVistaScan.SuspendLayout();
            this.groupBoxScanX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaScanX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCephalometricModeScanX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPanoramicModeScanX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntraoralModeScanX)).BeginInit();
            this.tabPageTwain.SuspendLayout();
            this.groupBoxTwainRotation.SuspendLayout();
            this.groupBoxTwainCategories.SuspendLayout();
            this.groupBoxTwain.SuspendLayout();
            this.tabPageSoftwareBridge.SuspendLayout();
            this.groupBoxVixWinSoftware.SuspendLayout();
            this.groupBoxCarestreamSoftware.SuspendLayout();
            this.groupBoxSidexisSoftware.SuspendLayout();
            this.groupBoxDexisSoftware.SuspendLayout();
            this.tabPageFilters.SuspendLayout();
            this.groupBoxSirona.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSironaSharpness)).BeginInit();
            this.groupBoxSchick.SuspendLayout();
            this.groupBoxAcquisitionFilters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPostMedianRadiusFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnsharpAmountFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnsharpRadiusFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPreMedianRadiusFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaFilter)).BeginInit();
            this.tabPageDICOM.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonDone
            // 
            this.buttonDone.Location = new System.Drawing.Point(191, 345);
            this.buttonDone.Name = "buttonDone";
            this.buttonDone.Size = new System.Drawing.Size(75, 23);
            this.buttonDone.TabIndex = 0;
            this.buttonDone.Text = "Done";
            this.buttonDone.UseVisualStyleBackColor = true;
            this.buttonDone.Click += new System.EventHandler(this.ButtonDoneClick);
            // 
            // labelCorrectionFilePathDexis
            // 
            this.labelCorrectionFilePathDexis.AutoSize = true;
            this.labelCorrectionFilePathDexis.Location = new System.Drawing.Point(6, 15);
            this.labelCorrectionFilePathDexis.Name = "labelCorrectionFilePathDexis";
            this.labelCorrectionFilePathDexis.Size = new System.Drawing.Size(83, 13);
            this.labelCorrectionFilePathDexis.TabIndex = 1;
            this.labelCorrectionFilePathDexis.Text = "Correction Path:";
            // 
            // textBoxCorrectionFilePathDexis
            // 
            this.textBoxCorrectionFilePathDexis.Location = new System.Drawing.Point(87, 12);
            this.textBoxCorrectionFilePathDexis.Name = "textBoxCorrectionFilePathDexis";
            this.textBoxCorrectionFilePathDexis.Size = new System.Drawing.Size(133, 20);
            this.textBoxCorrectionFilePathDexis.TabIndex = 2;
            this.toolTip.SetToolTip(this.textBoxCorrectionFilePathDexis, "The folder where DEXIS sensor correction files are located");
            // 
            // checkBoxUseBinnedDexis
            // 
            this.checkBoxUseBinnedDexis.AutoSize = true;
            this.checkBoxUseBinnedDexis.Location = new System.Drawing.Point(288, 15);
            this.checkBoxUseBinnedDexis.Name = "checkBoxUseBinnedDexis";
            this.checkBoxUseBinnedDexis.Size = new System.Drawing.Size(135, 17);
            this.checkBoxUseBinnedDexis.TabIndex = 0;
            this.checkBoxUseBinnedDexis.Text = "Use Binned Acquisition";
            this.toolTip.SetToolTip(this.checkBoxUseBinnedDexis, "Capture binned images with the DEXIS sensor");
            this.checkBoxUseBinnedDexis.UseVisualStyleBackColor = true;
            // 
            // buttonShowLogFiles
            // 
            this.buttonShowLogFiles.Location = new System.Drawing.Point(6, 272);
            this.buttonShowLogFiles.Name = "buttonShowLogFiles";
            this.buttonShowLogFiles.Size = new System.Drawing.Size(95, 23);
            this.buttonShowLogFiles.TabIndex = 6;
            this.buttonShowLogFiles.Text = "Show Log Files";
            this.toolTip.SetToolTip(this.buttonShowLogFiles, "Show the Acquisition Agent log files");
            this.buttonShowLogFiles.UseVisualStyleBackColor = true;
            this.buttonShowLogFiles.Click += new System.EventHandler(this.ButtonShowLogFilesClick);
            // 
            // labelVersion
            // 
            this.labelVersion.Enabled = false;
            this.labelVersion.Location = new System.Drawing.Point(293, 277);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(122, 13);
            this.labelVersion.TabIndex = 7;
            this.labelVersion.Text = "Version";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numericUpDownJoyNum
            // 
            this.numericUpDownJoyNum.Location = new System.Drawing.Point(75, 14);
            this.numericUpDownJoyNum.Maximum = new decimal(new int[] {
            14,
            0,
            0,
            0});
            this.numericUpDownJoyNum.Name = "numericUpDownJoyNum";
            this.numericUpDownJoyNum.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownJoyNum.TabIndex = 8;
            this.toolTip.SetToolTip(this.numericUpDownJoyNum, "Specify the joystick number to capture for button events");
            // 
            // labelJoyNumber
            // 
            this.labelJoyNumber.AutoSize = true;
            this.labelJoyNumber.Location = new System.Drawing.Point(6, 16);
            this.labelJoyNumber.Name = "labelJoyNumber";
            this.labelJoyNumber.Size = new System.Drawing.Size(63, 13);
            this.labelJoyNumber.TabIndex = 9;
            this.labelJoyNumber.Text = "Joy Number";
            // 
            // checkBoxGenericJoy
            // 
            this.checkBoxGenericJoy.AutoSize = true;
            this.checkBoxGenericJoy.Location = new System.Drawing.Point(6, 40);
            this.checkBoxGenericJoy.Name = "checkBoxGenericJoy";
            this.checkBoxGenericJoy.Size = new System.Drawing.Size(187, 17);
            this.checkBoxGenericJoy.TabIndex = 10;
            this.checkBoxGenericJoy.Text = "Use Joystick with Generic Camera";
            this.toolTip.SetToolTip(this.checkBoxGenericJoy, "Use joystick for buttons when the Generic Camera device is selected");
            this.checkBoxGenericJoy.UseVisualStyleBackColor = true;
            this.checkBoxGenericJoy.CheckedChanged += new System.EventHandler(this.checkBoxGenericJoy_CheckedChanged);
            // 
            // buttonOptimeSettings
            // 
            this.buttonOptimeSettings.Location = new System.Drawing.Point(6, 145);
            this.buttonOptimeSettings.Name = "buttonOptimeSettings";
            this.buttonOptimeSettings.Size = new System.Drawing.Size(95, 23);
            this.buttonOptimeSettings.TabIndex = 11;
            this.buttonOptimeSettings.Text = "Optime Settings";
            this.toolTip.SetToolTip(this.buttonOptimeSettings, "View the Digora Optime settings");
            this.buttonOptimeSettings.UseVisualStyleBackColor = true;
            this.buttonOptimeSettings.Click += new System.EventHandler(this.buttonOptimeSettings_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPageDigitalSensor);
            this.tabControl.Controls.Add(this.tabPagePhosphorPlate);
            this.tabControl.Controls.Add(this.tabPageTwain);
            this.tabControl.Controls.Add(this.tabPageSoftwareBridge);
            this.tabControl.Controls.Add(this.tabPageFilters);
            this.tabControl.Controls.Add(this.tabPageDICOM);
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(443, 327);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.checkBoxApplyDexisDeviceFilter);
            this.tabPageGeneral.Controls.Add(this.groupBoxThreeDeeDownload);
            this.tabPageGeneral.Controls.Add(this.buttonITeroSettings);
            this.tabPageGeneral.Controls.Add(this.checkBoxEnableSimulation);
            this.tabPageGeneral.Controls.Add(this.groupBoxAlternateButton);
            this.tabPageGeneral.Controls.Add(this.groupBoxStillPin);
            this.tabPageGeneral.Controls.Add(this.groupBoxJpeg);
            this.tabPageGeneral.Controls.Add(this.buttonShowLogFiles);
            this.tabPageGeneral.Controls.Add(this.labelVersion);
            this.tabPageGeneral.Controls.Add(this.groupBoxJoystick);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(435, 301);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // checkBoxApplyDexisDeviceFilter
            // 
            this.checkBoxApplyDexisDeviceFilter.AutoSize = true;
            this.checkBoxApplyDexisDeviceFilter.Location = new System.Drawing.Point(12, 253);
            this.checkBoxApplyDexisDeviceFilter.Name = "checkBoxApplyDexisDeviceFilter";
            this.checkBoxApplyDexisDeviceFilter.Size = new System.Drawing.Size(206, 17);
            this.checkBoxApplyDexisDeviceFilter.TabIndex = 16;
            this.checkBoxApplyDexisDeviceFilter.Text = "Filter device list to DEXIS devices";
            this.toolTip.SetToolTip(this.checkBoxApplyDexisDeviceFilter, "“Limits the device list to those commonly used in DEXIS");
            this.checkBoxApplyDexisDeviceFilter.UseVisualStyleBackColor = true;
            // 
            // groupBoxThreeDeeDownload
            // 
            this.groupBoxThreeDeeDownload.Controls.Add(this.buttonThreeDeeDownload);
            this.groupBoxThreeDeeDownload.Controls.Add(this.textBoxThreeDeeDownload);
            this.groupBoxThreeDeeDownload.Controls.Add(this.labelThreeDeeDownload);
            this.groupBoxThreeDeeDownload.Location = new System.Drawing.Point(9, 189);
            this.groupBoxThreeDeeDownload.Name = "groupBoxThreeDeeDownload";
            this.groupBoxThreeDeeDownload.Size = new System.Drawing.Size(410, 42);
            this.groupBoxThreeDeeDownload.TabIndex = 15;
            this.groupBoxThreeDeeDownload.TabStop = false;
            this.groupBoxThreeDeeDownload.Text = "3D Volume Download Directory";
            // 
            // buttonThreeDeeDownload
            // 
            this.buttonThreeDeeDownload.Location = new System.Drawing.Point(342, 13);
            this.buttonThreeDeeDownload.Name = "buttonThreeDeeDownload";
            this.buttonThreeDeeDownload.Size = new System.Drawing.Size(63, 23);
            this.buttonThreeDeeDownload.TabIndex = 2;
            this.buttonThreeDeeDownload.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonThreeDeeDownload, "Browse folders to select the path");
            this.buttonThreeDeeDownload.UseVisualStyleBackColor = true;
            this.buttonThreeDeeDownload.Click += new System.EventHandler(this.buttonThreeDeeDownload_Click);
            // 
            // textBoxThreeDeeDownload
            // 
            this.textBoxThreeDeeDownload.Location = new System.Drawing.Point(88, 15);
            this.textBoxThreeDeeDownload.Name = "textBoxThreeDeeDownload";
            this.textBoxThreeDeeDownload.Size = new System.Drawing.Size(250, 20);
            this.textBoxThreeDeeDownload.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxThreeDeeDownload, "The folder to download 3D Volume files into");
            // 
            // labelThreeDeeDownload
            // 
            this.labelThreeDeeDownload.AutoSize = true;
            this.labelThreeDeeDownload.Location = new System.Drawing.Point(6, 18);
            this.labelThreeDeeDownload.Name = "labelThreeDeeDownload";
            this.labelThreeDeeDownload.Size = new System.Drawing.Size(80, 13);
            this.labelThreeDeeDownload.TabIndex = 0;
            this.labelThreeDeeDownload.Text = "Download Path";
            // 
            // buttonITeroSettings
            // 
            this.buttonITeroSettings.Location = new System.Drawing.Point(319, 238);
            this.buttonITeroSettings.Name = "buttonITeroSettings";
            this.buttonITeroSettings.Size = new System.Drawing.Size(100, 23);
            this.buttonITeroSettings.TabIndex = 14;
            this.buttonITeroSettings.Text = "iTero Settings";
            this.buttonITeroSettings.UseVisualStyleBackColor = true;
            this.buttonITeroSettings.Click += new System.EventHandler(this.buttonITeroSettings_Click);
            // 
            // checkBoxEnableSimulation
            // 
            this.checkBoxEnableSimulation.AutoSize = true;
            this.checkBoxEnableSimulation.Location = new System.Drawing.Point(12, 234);
            this.checkBoxEnableSimulation.Name = "checkBoxEnableSimulation";
            this.checkBoxEnableSimulation.Size = new System.Drawing.Size(148, 17);
            this.checkBoxEnableSimulation.TabIndex = 13;
            this.checkBoxEnableSimulation.Text = "Enable simulation devices";
            this.toolTip.SetToolTip(this.checkBoxEnableSimulation, "Show simulation devices in the acquisition device list");
            this.checkBoxEnableSimulation.UseVisualStyleBackColor = true;
            // 
            // groupBoxAlternateButton
            // 
            this.groupBoxAlternateButton.Controls.Add(this.checkBoxAlternateButton);
            this.groupBoxAlternateButton.Controls.Add(this.labelDeviceAlternate);
            this.groupBoxAlternateButton.Controls.Add(this.comboBoxDeviceAlternate);
            this.groupBoxAlternateButton.Location = new System.Drawing.Point(219, 99);
            this.groupBoxAlternateButton.Name = "groupBoxAlternateButton";
            this.groupBoxAlternateButton.Size = new System.Drawing.Size(200, 87);
            this.groupBoxAlternateButton.TabIndex = 12;
            this.groupBoxAlternateButton.TabStop = false;
            this.groupBoxAlternateButton.Text = "Alternate Button Workflow";
            // 
            // checkBoxAlternateButton
            // 
            this.checkBoxAlternateButton.AutoSize = true;
            this.checkBoxAlternateButton.Enabled = false;
            this.checkBoxAlternateButton.Location = new System.Drawing.Point(6, 61);
            this.checkBoxAlternateButton.Name = "checkBoxAlternateButton";
            this.checkBoxAlternateButton.Size = new System.Drawing.Size(168, 17);
            this.checkBoxAlternateButton.TabIndex = 11;
            this.checkBoxAlternateButton.Text = "Use Pause/Capture Workflow";
            this.toolTip.SetToolTip(this.checkBoxAlternateButton, "Enable use of alternate capture button workflow with this device\r\n");
            this.checkBoxAlternateButton.UseVisualStyleBackColor = true;
            this.checkBoxAlternateButton.CheckedChanged += new System.EventHandler(this.checkBoxAlternateButton_CheckedChanged);
            // 
            // labelDeviceAlternate
            // 
            this.labelDeviceAlternate.AutoSize = true;
            this.labelDeviceAlternate.Location = new System.Drawing.Point(6, 18);
            this.labelDeviceAlternate.Name = "labelDeviceAlternate";
            this.labelDeviceAlternate.Size = new System.Drawing.Size(44, 13);
            this.labelDeviceAlternate.TabIndex = 10;
            this.labelDeviceAlternate.Text = "Device:";
            // 
            // comboBoxDeviceAlternate
            // 
            this.comboBoxDeviceAlternate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDeviceAlternate.FormattingEnabled = true;
            this.comboBoxDeviceAlternate.Location = new System.Drawing.Point(6, 34);
            this.comboBoxDeviceAlternate.Name = "comboBoxDeviceAlternate";
            this.comboBoxDeviceAlternate.Size = new System.Drawing.Size(187, 21);
            this.comboBoxDeviceAlternate.TabIndex = 9;
            this.toolTip.SetToolTip(this.comboBoxDeviceAlternate, "Choose a device and specify whether to use the alternate capture button workflow" +
        "");
            this.comboBoxDeviceAlternate.SelectedIndexChanged += new System.EventHandler(this.comboBoxDeviceAlternate_SelectedIndexChanged);
            // 
            // groupBoxStillPin
            // 
            this.groupBoxStillPin.Controls.Add(this.buttonRemoveStill);
            this.groupBoxStillPin.Controls.Add(this.buttonInstallStill);
            this.groupBoxStillPin.Controls.Add(this.checkBoxGenericStillPin);
            this.groupBoxStillPin.Location = new System.Drawing.Point(9, 73);
            this.groupBoxStillPin.Name = "groupBoxStillPin";
            this.groupBoxStillPin.Size = new System.Drawing.Size(200, 107);
            this.groupBoxStillPin.TabIndex = 11;
            this.groupBoxStillPin.TabStop = false;
            this.groupBoxStillPin.Text = "Still Pin";
            // 
            // buttonRemoveStill
            // 
            this.buttonRemoveStill.Location = new System.Drawing.Point(6, 71);
            this.buttonRemoveStill.Name = "buttonRemoveStill";
            this.buttonRemoveStill.Size = new System.Drawing.Size(143, 23);
            this.buttonRemoveStill.TabIndex = 13;
            this.buttonRemoveStill.Text = "Remove Still Pin Support";
            this.toolTip.SetToolTip(this.buttonRemoveStill, "Remove still pin support for all cameras");
            this.buttonRemoveStill.UseVisualStyleBackColor = true;
            this.buttonRemoveStill.Click += new System.EventHandler(this.buttonRemoveStill_Click);
            // 
            // buttonInstallStill
            // 
            this.buttonInstallStill.Location = new System.Drawing.Point(6, 42);
            this.buttonInstallStill.Name = "buttonInstallStill";
            this.buttonInstallStill.Size = new System.Drawing.Size(143, 23);
            this.buttonInstallStill.TabIndex = 12;
            this.buttonInstallStill.Text = "Install Still Pin Support";
            this.toolTip.SetToolTip(this.buttonInstallStill, "Install still pin support for a camera");
            this.buttonInstallStill.UseVisualStyleBackColor = true;
            this.buttonInstallStill.Click += new System.EventHandler(this.buttonInstallStill_Click);
            // 
            // checkBoxGenericStillPin
            // 
            this.checkBoxGenericStillPin.AutoSize = true;
            this.checkBoxGenericStillPin.Location = new System.Drawing.Point(6, 19);
            this.checkBoxGenericStillPin.Name = "checkBoxGenericStillPin";
            this.checkBoxGenericStillPin.Size = new System.Drawing.Size(180, 17);
            this.checkBoxGenericStillPin.TabIndex = 11;
            this.checkBoxGenericStillPin.Text = "Use still pin with Generic Camera";
            this.toolTip.SetToolTip(this.checkBoxGenericStillPin, "Use still pin for buttons when the Generic Camera device is selected");
            this.checkBoxGenericStillPin.UseVisualStyleBackColor = true;
            this.checkBoxGenericStillPin.CheckedChanged += new System.EventHandler(this.checkBoxGenericStillPin_CheckedChanged);
            // 
            // groupBoxJpeg
            // 
            this.groupBoxJpeg.Controls.Add(this.checkBoxUseJpegCompression);
            this.groupBoxJpeg.Controls.Add(this.labelDeviceJpeg);
            this.groupBoxJpeg.Controls.Add(this.comboBoxDeviceJpeg);
            this.groupBoxJpeg.Location = new System.Drawing.Point(219, 6);
            this.groupBoxJpeg.Name = "groupBoxJpeg";
            this.groupBoxJpeg.Size = new System.Drawing.Size(200, 87);
            this.groupBoxJpeg.TabIndex = 10;
            this.groupBoxJpeg.TabStop = false;
            this.groupBoxJpeg.Text = "Grayscale JPEG Compression";
            // 
            // checkBoxUseJpegCompression
            // 
            this.checkBoxUseJpegCompression.AutoSize = true;
            this.checkBoxUseJpegCompression.Enabled = false;
            this.checkBoxUseJpegCompression.Location = new System.Drawing.Point(6, 61);
            this.checkBoxUseJpegCompression.Name = "checkBoxUseJpegCompression";
            this.checkBoxUseJpegCompression.Size = new System.Drawing.Size(138, 17);
            this.checkBoxUseJpegCompression.TabIndex = 11;
            this.checkBoxUseJpegCompression.Text = "Use JPEG Compression";
            this.toolTip.SetToolTip(this.checkBoxUseJpegCompression, "Enable use of JPEG compression on grayscale images acquired with this device");
            this.checkBoxUseJpegCompression.UseVisualStyleBackColor = true;
            this.checkBoxUseJpegCompression.CheckedChanged += new System.EventHandler(this.checkBoxUseJpegCompression_CheckedChanged);
            // 
            // labelDeviceJpeg
            // 
            this.labelDeviceJpeg.AutoSize = true;
            this.labelDeviceJpeg.Location = new System.Drawing.Point(6, 18);
            this.labelDeviceJpeg.Name = "labelDeviceJpeg";
            this.labelDeviceJpeg.Size = new System.Drawing.Size(44, 13);
            this.labelDeviceJpeg.TabIndex = 10;
            this.labelDeviceJpeg.Text = "Device:";
            // 
            // comboBoxDeviceJpeg
            // 
            this.comboBoxDeviceJpeg.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDeviceJpeg.FormattingEnabled = true;
            this.comboBoxDeviceJpeg.Location = new System.Drawing.Point(6, 34);
            this.comboBoxDeviceJpeg.Name = "comboBoxDeviceJpeg";
            this.comboBoxDeviceJpeg.Size = new System.Drawing.Size(187, 21);
            this.comboBoxDeviceJpeg.TabIndex = 9;
            this.toolTip.SetToolTip(this.comboBoxDeviceJpeg, "Choose a device and specify whether to use compression for grayscale images");
            this.comboBoxDeviceJpeg.SelectedIndexChanged += new System.EventHandler(this.comboBoxDeviceJpeg_SelectedIndexChanged);
            // 
            // groupBoxJoystick
            // 
            this.groupBoxJoystick.Controls.Add(this.numericUpDownJoyNum);
            this.groupBoxJoystick.Controls.Add(this.checkBoxGenericJoy);
            this.groupBoxJoystick.Controls.Add(this.labelJoyNumber);
            this.groupBoxJoystick.Location = new System.Drawing.Point(9, 6);
            this.groupBoxJoystick.Name = "groupBoxJoystick";
            this.groupBoxJoystick.Size = new System.Drawing.Size(200, 61);
            this.groupBoxJoystick.TabIndex = 0;
            this.groupBoxJoystick.TabStop = false;
            this.groupBoxJoystick.Text = "Joystick";
            // 
            // tabPageDigitalSensor
            // 
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxiRayPluto);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxAcuity);
            this.tabPageDigitalSensor.Controls.Add(this.buttonXDRSettings);
            this.tabPageDigitalSensor.Controls.Add(this.buttonSchickSettings);
            this.tabPageDigitalSensor.Controls.Add(this.buttonE2VSettings);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxE2VCorrection);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxPlanmeca);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxHamamatsu);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxHamamatsuCorrection);
            this.tabPageDigitalSensor.Controls.Add(this.groupBoxDexisSensor);
            this.tabPageDigitalSensor.Location = new System.Drawing.Point(4, 22);
            this.tabPageDigitalSensor.Name = "tabPageDigitalSensor";
            this.tabPageDigitalSensor.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDigitalSensor.Size = new System.Drawing.Size(435, 301);
            this.tabPageDigitalSensor.TabIndex = 2;
            this.tabPageDigitalSensor.Text = "Digital Sensor";
            this.tabPageDigitalSensor.UseVisualStyleBackColor = true;
            // 
            // groupBoxiRayPluto
            // 
            this.groupBoxiRayPluto.Controls.Add(this.buttoniRayBrowse);
            this.groupBoxiRayPluto.Controls.Add(this.textBoxiRayWorkDir);
            this.groupBoxiRayPluto.Controls.Add(this.labeliRayWorkDir);
            this.groupBoxiRayPluto.Location = new System.Drawing.Point(6, 124);
            this.groupBoxiRayPluto.Name = "groupBoxiRayPluto";
            this.groupBoxiRayPluto.Size = new System.Drawing.Size(423, 42);
            this.groupBoxiRayPluto.TabIndex = 3;
            this.groupBoxiRayPluto.TabStop = false;
            this.groupBoxiRayPluto.Text = "iRay Pluto Sensor";
            // 
            // buttoniRayBrowse
            // 
            this.buttoniRayBrowse.Location = new System.Drawing.Point(355, 14);
            this.buttoniRayBrowse.Name = "buttoniRayBrowse";
            this.buttoniRayBrowse.Size = new System.Drawing.Size(63, 23);
            this.buttoniRayBrowse.TabIndex = 2;
            this.buttoniRayBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttoniRayBrowse, "Browse folders to select the work directory.");
            this.buttoniRayBrowse.UseVisualStyleBackColor = true;
            this.buttoniRayBrowse.Click += new System.EventHandler(this.buttoniRayBrowse_Click);
            // 
            // textBoxiRayWorkDir
            // 
            this.textBoxiRayWorkDir.Location = new System.Drawing.Point(88, 15);
            this.textBoxiRayWorkDir.Name = "textBoxiRayWorkDir";
            this.textBoxiRayWorkDir.Size = new System.Drawing.Size(260, 20);
            this.textBoxiRayWorkDir.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxiRayWorkDir, "The folder for the selected work directory.");
            // 
            // labeliRayWorkDir
            // 
            this.labeliRayWorkDir.AutoSize = true;
            this.labeliRayWorkDir.Location = new System.Drawing.Point(6, 18);
            this.labeliRayWorkDir.Name = "labeliRayWorkDir";
            this.labeliRayWorkDir.Size = new System.Drawing.Size(81, 13);
            this.labeliRayWorkDir.TabIndex = 0;
            this.labeliRayWorkDir.Text = "Work Directory:";
            // 
            // groupBoxAcuity
            // 
            this.groupBoxAcuity.Controls.Add(this.buttonAcuityBrowse);
            this.groupBoxAcuity.Controls.Add(this.textBoxAcuityConfigDir);
            this.groupBoxAcuity.Controls.Add(this.labelAcuityConfigDir);
            this.groupBoxAcuity.Location = new System.Drawing.Point(6, 166);
            this.groupBoxAcuity.Name = "groupBoxAcuity";
            this.groupBoxAcuity.Size = new System.Drawing.Size(423, 42);
            this.groupBoxAcuity.TabIndex = 3;
            this.groupBoxAcuity.TabStop = false;
            this.groupBoxAcuity.Text = "Acuity Sensor";
            // 
            // buttonAcuityBrowse
            // 
            this.buttonAcuityBrowse.Location = new System.Drawing.Point(355, 14);
            this.buttonAcuityBrowse.Name = "buttonAcuityBrowse";
            this.buttonAcuityBrowse.Size = new System.Drawing.Size(63, 23);
            this.buttonAcuityBrowse.TabIndex = 2;
            this.buttonAcuityBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonAcuityBrowse, "Browse folders to select the work directory.");
            this.buttonAcuityBrowse.UseVisualStyleBackColor = true;
            this.buttonAcuityBrowse.Click += new System.EventHandler(this.buttonAcuityBrowse_Click);
            // 
            // textBoxAcuityConfigDir
            // 
            this.textBoxAcuityConfigDir.Location = new System.Drawing.Point(88, 15);
            this.textBoxAcuityConfigDir.Name = "textBoxAcuityConfigDir";
            this.textBoxAcuityConfigDir.Size = new System.Drawing.Size(260, 20);
            this.textBoxAcuityConfigDir.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxAcuityConfigDir, "The folder for the selected work directory.");
            // 
            // labelAcuityConfigDir
            // 
            this.labelAcuityConfigDir.AutoSize = true;
            this.labelAcuityConfigDir.Location = new System.Drawing.Point(6, 18);
            this.labelAcuityConfigDir.Name = "labelAcuityConfigDir";
            this.labelAcuityConfigDir.Size = new System.Drawing.Size(81, 13);
            this.labelAcuityConfigDir.TabIndex = 0;
            this.labelAcuityConfigDir.Text = "Work Directory:";
            // 
            // buttonXDRSettings
            // 
            this.buttonXDRSettings.Location = new System.Drawing.Point(212, 273);
            this.buttonXDRSettings.Name = "buttonXDRSettings";
            this.buttonXDRSettings.Size = new System.Drawing.Size(95, 23);
            this.buttonXDRSettings.TabIndex = 7;
            this.buttonXDRSettings.Text = "XDR Settings";
            this.toolTip.SetToolTip(this.buttonXDRSettings, "View the XDR sensor settings");
            this.buttonXDRSettings.UseVisualStyleBackColor = true;
            this.buttonXDRSettings.Click += new System.EventHandler(this.buttonXDRSettings_Click);
            // 
            // buttonSchickSettings
            // 
            this.buttonSchickSettings.Location = new System.Drawing.Point(312, 248);
            this.buttonSchickSettings.Name = "buttonSchickSettings";
            this.buttonSchickSettings.Size = new System.Drawing.Size(95, 23);
            this.buttonSchickSettings.TabIndex = 6;
            this.buttonSchickSettings.Text = "Schick Settings";
            this.toolTip.SetToolTip(this.buttonSchickSettings, "View the Schick sensor settings");
            this.buttonSchickSettings.UseVisualStyleBackColor = true;
            this.buttonSchickSettings.Click += new System.EventHandler(this.buttonSchickSettings_Click);
            // 
            // buttonE2VSettings
            // 
            this.buttonE2VSettings.Location = new System.Drawing.Point(212, 248);
            this.buttonE2VSettings.Name = "buttonE2VSettings";
            this.buttonE2VSettings.Size = new System.Drawing.Size(95, 23);
            this.buttonE2VSettings.TabIndex = 5;
            this.buttonE2VSettings.Text = "e2v Settings";
            this.toolTip.SetToolTip(this.buttonE2VSettings, "View the e2v sensor settings");
            this.buttonE2VSettings.UseVisualStyleBackColor = true;
            this.buttonE2VSettings.Click += new System.EventHandler(this.buttonE2VSettings_Click);
            // 
            // groupBoxE2VCorrection
            // 
            this.groupBoxE2VCorrection.Controls.Add(this.buttonCorrectionFilePathE2VBrowse);
            this.groupBoxE2VCorrection.Controls.Add(this.textBoxCorrectionFilePathE2V);
            this.groupBoxE2VCorrection.Controls.Add(this.labelCorrectionFilePathE2V);
            this.groupBoxE2VCorrection.Location = new System.Drawing.Point(6, 81);
            this.groupBoxE2VCorrection.Name = "groupBoxE2VCorrection";
            this.groupBoxE2VCorrection.Size = new System.Drawing.Size(423, 42);
            this.groupBoxE2VCorrection.TabIndex = 2;
            this.groupBoxE2VCorrection.TabStop = false;
            this.groupBoxE2VCorrection.Text = "e2v";
            // 
            // buttonCorrectionFilePathE2VBrowse
            // 
            this.buttonCorrectionFilePathE2VBrowse.Location = new System.Drawing.Point(355, 13);
            this.buttonCorrectionFilePathE2VBrowse.Name = "buttonCorrectionFilePathE2VBrowse";
            this.buttonCorrectionFilePathE2VBrowse.Size = new System.Drawing.Size(63, 23);
            this.buttonCorrectionFilePathE2VBrowse.TabIndex = 2;
            this.buttonCorrectionFilePathE2VBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonCorrectionFilePathE2VBrowse, "Browse folders to select the path");
            this.buttonCorrectionFilePathE2VBrowse.UseVisualStyleBackColor = true;
            this.buttonCorrectionFilePathE2VBrowse.Click += new System.EventHandler(this.buttonCorrectionFilePathE2VBrowse_Click);
            // 
            // textBoxCorrectionFilePathE2V
            // 
            this.textBoxCorrectionFilePathE2V.Location = new System.Drawing.Point(88, 14);
            this.textBoxCorrectionFilePathE2V.Name = "textBoxCorrectionFilePathE2V";
            this.textBoxCorrectionFilePathE2V.Size = new System.Drawing.Size(260, 20);
            this.textBoxCorrectionFilePathE2V.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxCorrectionFilePathE2V, "The folder where e2v sensor correction files are located");
            // 
            // labelCorrectionFilePathE2V
            // 
            this.labelCorrectionFilePathE2V.AutoSize = true;
            this.labelCorrectionFilePathE2V.Location = new System.Drawing.Point(6, 17);
            this.labelCorrectionFilePathE2V.Name = "labelCorrectionFilePathE2V";
            this.labelCorrectionFilePathE2V.Size = new System.Drawing.Size(83, 13);
            this.labelCorrectionFilePathE2V.TabIndex = 0;
            this.labelCorrectionFilePathE2V.Text = "Correction Path:";
            // 
            // groupBoxPlanmeca
            // 
            this.groupBoxPlanmeca.Controls.Add(this.checkBoxUseBinnedPlanmeca);
            this.groupBoxPlanmeca.Location = new System.Drawing.Point(213, 207);
            this.groupBoxPlanmeca.Name = "groupBoxPlanmeca";
            this.groupBoxPlanmeca.Size = new System.Drawing.Size(200, 40);
            this.groupBoxPlanmeca.TabIndex = 4;
            this.groupBoxPlanmeca.TabStop = false;
            this.groupBoxPlanmeca.Text = "Planmeca";
            // 
            // checkBoxUseBinnedPlanmeca
            // 
            this.checkBoxUseBinnedPlanmeca.AutoSize = true;
            this.checkBoxUseBinnedPlanmeca.Location = new System.Drawing.Point(6, 16);
            this.checkBoxUseBinnedPlanmeca.Name = "checkBoxUseBinnedPlanmeca";
            this.checkBoxUseBinnedPlanmeca.Size = new System.Drawing.Size(135, 17);
            this.checkBoxUseBinnedPlanmeca.TabIndex = 0;
            this.checkBoxUseBinnedPlanmeca.Text = "Use Binned Acquisition";
            this.toolTip.SetToolTip(this.checkBoxUseBinnedPlanmeca, "Capture binned images with Planmeca sensors");
            this.checkBoxUseBinnedPlanmeca.UseVisualStyleBackColor = true;
            // 
            // groupBoxHamamatsu
            // 
            this.groupBoxHamamatsu.Controls.Add(this.numericUpDownIntegrationEndThresholdHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.labelIntegrationEndThreshold);
            this.groupBoxHamamatsu.Controls.Add(this.numericUpDownIncidenceThresholdHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.labelIncidenceThresholdHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.numericUpDownIntegrationTimeHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.labelIntegrationTimeHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.numericUpDownGammaHamamatsu);
            this.groupBoxHamamatsu.Controls.Add(this.labelGammaHamamatsu);
            this.groupBoxHamamatsu.Location = new System.Drawing.Point(6, 207);
            this.groupBoxHamamatsu.Name = "groupBoxHamamatsu";
            this.groupBoxHamamatsu.Size = new System.Drawing.Size(200, 90);
            this.groupBoxHamamatsu.TabIndex = 3;
            this.groupBoxHamamatsu.TabStop = false;
            this.groupBoxHamamatsu.Text = "Hamamatsu";
            // 
            // numericUpDownIntegrationEndThresholdHamamatsu
            // 
            this.numericUpDownIntegrationEndThresholdHamamatsu.Location = new System.Drawing.Point(151, 65);
            this.numericUpDownIntegrationEndThresholdHamamatsu.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numericUpDownIntegrationEndThresholdHamamatsu.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownIntegrationEndThresholdHamamatsu.Name = "numericUpDownIntegrationEndThresholdHamamatsu";
            this.numericUpDownIntegrationEndThresholdHamamatsu.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownIntegrationEndThresholdHamamatsu.TabIndex = 7;
            this.toolTip.SetToolTip(this.numericUpDownIntegrationEndThresholdHamamatsu, "Set the Hamamatsu sensor integration end threshold");
            this.numericUpDownIntegrationEndThresholdHamamatsu.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelIntegrationEndThreshold
            // 
            this.labelIntegrationEndThreshold.AutoSize = true;
            this.labelIntegrationEndThreshold.Location = new System.Drawing.Point(18, 68);
            this.labelIntegrationEndThreshold.Name = "labelIntegrationEndThreshold";
            this.labelIntegrationEndThreshold.Size = new System.Drawing.Size(132, 13);
            this.labelIntegrationEndThreshold.TabIndex = 6;
            this.labelIntegrationEndThreshold.Text = "Integration End Threshold:";
            // 
            // numericUpDownIncidenceThresholdHamamatsu
            // 
            this.numericUpDownIncidenceThresholdHamamatsu.Location = new System.Drawing.Point(151, 39);
            this.numericUpDownIncidenceThresholdHamamatsu.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numericUpDownIncidenceThresholdHamamatsu.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownIncidenceThresholdHamamatsu.Name = "numericUpDownIncidenceThresholdHamamatsu";
            this.numericUpDownIncidenceThresholdHamamatsu.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownIncidenceThresholdHamamatsu.TabIndex = 5;
            this.toolTip.SetToolTip(this.numericUpDownIncidenceThresholdHamamatsu, "Set the Hamamatsu sensor incidence threshold");
            this.numericUpDownIncidenceThresholdHamamatsu.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelIncidenceThresholdHamamatsu
            // 
            this.labelIncidenceThresholdHamamatsu.AutoSize = true;
            this.labelIncidenceThresholdHamamatsu.Location = new System.Drawing.Point(41, 42);
            this.labelIncidenceThresholdHamamatsu.Name = "labelIncidenceThresholdHamamatsu";
            this.labelIncidenceThresholdHamamatsu.Size = new System.Drawing.Size(107, 13);
            this.labelIncidenceThresholdHamamatsu.TabIndex = 4;
            this.labelIncidenceThresholdHamamatsu.Text = "Incidence Threshold:";
            // 
            // numericUpDownIntegrationTimeHamamatsu
            // 
            this.numericUpDownIntegrationTimeHamamatsu.Location = new System.Drawing.Point(151, 14);
            this.numericUpDownIntegrationTimeHamamatsu.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numericUpDownIntegrationTimeHamamatsu.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownIntegrationTimeHamamatsu.Name = "numericUpDownIntegrationTimeHamamatsu";
            this.numericUpDownIntegrationTimeHamamatsu.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownIntegrationTimeHamamatsu.TabIndex = 3;
            this.toolTip.SetToolTip(this.numericUpDownIntegrationTimeHamamatsu, "Set the Hamamatsu sensor integration time");
            this.numericUpDownIntegrationTimeHamamatsu.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelIntegrationTimeHamamatsu
            // 
            this.labelIntegrationTimeHamamatsu.AutoSize = true;
            this.labelIntegrationTimeHamamatsu.Location = new System.Drawing.Point(102, 16);
            this.labelIntegrationTimeHamamatsu.Name = "labelIntegrationTimeHamamatsu";
            this.labelIntegrationTimeHamamatsu.Size = new System.Drawing.Size(51, 13);
            this.labelIntegrationTimeHamamatsu.TabIndex = 2;
            this.labelIntegrationTimeHamamatsu.Text = "Int. Time:";
            // 
            // numericUpDownGammaHamamatsu
            // 
            this.numericUpDownGammaHamamatsu.Location = new System.Drawing.Point(55, 14);
            this.numericUpDownGammaHamamatsu.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericUpDownGammaHamamatsu.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownGammaHamamatsu.Name = "numericUpDownGammaHamamatsu";
            this.numericUpDownGammaHamamatsu.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownGammaHamamatsu.TabIndex = 1;
            this.toolTip.SetToolTip(this.numericUpDownGammaHamamatsu, "Set the gamma value for Hamamatsu sensor images");
            this.numericUpDownGammaHamamatsu.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // labelGammaHamamatsu
            // 
            this.labelGammaHamamatsu.AutoSize = true;
            this.labelGammaHamamatsu.Location = new System.Drawing.Point(6, 16);
            this.labelGammaHamamatsu.Name = "labelGammaHamamatsu";
            this.labelGammaHamamatsu.Size = new System.Drawing.Size(46, 13);
            this.labelGammaHamamatsu.TabIndex = 0;
            this.labelGammaHamamatsu.Text = "Gamma:";
            // 
            // groupBoxHamamatsuCorrection
            // 
            this.groupBoxHamamatsuCorrection.Controls.Add(this.buttonCorrectionFilePathHamamatsuBrowse);
            this.groupBoxHamamatsuCorrection.Controls.Add(this.textBoxCorrectionFilePathHamamatsu);
            this.groupBoxHamamatsuCorrection.Controls.Add(this.labelCorrectionFilePathHamamatsu);
            this.groupBoxHamamatsuCorrection.Location = new System.Drawing.Point(6, 40);
            this.groupBoxHamamatsuCorrection.Name = "groupBoxHamamatsuCorrection";
            this.groupBoxHamamatsuCorrection.Size = new System.Drawing.Size(423, 42);
            this.groupBoxHamamatsuCorrection.TabIndex = 1;
            this.groupBoxHamamatsuCorrection.TabStop = false;
            this.groupBoxHamamatsuCorrection.Text = "Hamamatsu";
            // 
            // buttonCorrectionFilePathHamamatsuBrowse
            // 
            this.buttonCorrectionFilePathHamamatsuBrowse.Location = new System.Drawing.Point(355, 13);
            this.buttonCorrectionFilePathHamamatsuBrowse.Name = "buttonCorrectionFilePathHamamatsuBrowse";
            this.buttonCorrectionFilePathHamamatsuBrowse.Size = new System.Drawing.Size(63, 23);
            this.buttonCorrectionFilePathHamamatsuBrowse.TabIndex = 2;
            this.buttonCorrectionFilePathHamamatsuBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonCorrectionFilePathHamamatsuBrowse, "Browse folders to select the path");
            this.buttonCorrectionFilePathHamamatsuBrowse.UseVisualStyleBackColor = true;
            this.buttonCorrectionFilePathHamamatsuBrowse.Click += new System.EventHandler(this.buttonCorrectionFilePathHamamatsuBrowse_Click);
            // 
            // textBoxCorrectionFilePathHamamatsu
            // 
            this.textBoxCorrectionFilePathHamamatsu.Location = new System.Drawing.Point(88, 15);
            this.textBoxCorrectionFilePathHamamatsu.Name = "textBoxCorrectionFilePathHamamatsu";
            this.textBoxCorrectionFilePathHamamatsu.Size = new System.Drawing.Size(260, 20);
            this.textBoxCorrectionFilePathHamamatsu.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxCorrectionFilePathHamamatsu, "The folder where Hamamatsu sensor correction files are located");
            // 
            // labelCorrectionFilePathHamamatsu
            // 
            this.labelCorrectionFilePathHamamatsu.AutoSize = true;
            this.labelCorrectionFilePathHamamatsu.Location = new System.Drawing.Point(6, 18);
            this.labelCorrectionFilePathHamamatsu.Name = "labelCorrectionFilePathHamamatsu";
            this.labelCorrectionFilePathHamamatsu.Size = new System.Drawing.Size(83, 13);
            this.labelCorrectionFilePathHamamatsu.TabIndex = 0;
            this.labelCorrectionFilePathHamamatsu.Text = "Correction Path:";
            // 
            // groupBoxDexisSensor
            // 
            this.groupBoxDexisSensor.Controls.Add(this.buttonCorrectionFilePathDexisBrowse);
            this.groupBoxDexisSensor.Controls.Add(this.checkBoxUseBinnedDexis);
            this.groupBoxDexisSensor.Controls.Add(this.textBoxCorrectionFilePathDexis);
            this.groupBoxDexisSensor.Controls.Add(this.labelCorrectionFilePathDexis);
            this.groupBoxDexisSensor.Location = new System.Drawing.Point(6, 2);
            this.groupBoxDexisSensor.Name = "groupBoxDexisSensor";
            this.groupBoxDexisSensor.Size = new System.Drawing.Size(423, 39);
            this.groupBoxDexisSensor.TabIndex = 0;
            this.groupBoxDexisSensor.TabStop = false;
            this.groupBoxDexisSensor.Text = "DEXIS";
            // 
            // buttonCorrectionFilePathDexisBrowse
            // 
            this.buttonCorrectionFilePathDexisBrowse.Location = new System.Drawing.Point(222, 11);
            this.buttonCorrectionFilePathDexisBrowse.Name = "buttonCorrectionFilePathDexisBrowse";
            this.buttonCorrectionFilePathDexisBrowse.Size = new System.Drawing.Size(63, 23);
            this.buttonCorrectionFilePathDexisBrowse.TabIndex = 3;
            this.buttonCorrectionFilePathDexisBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonCorrectionFilePathDexisBrowse, "Browse folders to select the path");
            this.buttonCorrectionFilePathDexisBrowse.UseVisualStyleBackColor = true;
            this.buttonCorrectionFilePathDexisBrowse.Click += new System.EventHandler(this.buttonCorrectionFilePathDexisBrowse_Click);
            // 
            // tabPagePhosphorPlate
            // 
            this.tabPagePhosphorPlate.Controls.Add(this.groupBoxVistaScan);
            this.tabPagePhosphorPlate.Controls.Add(this.groupBoxScanX);
            this.tabPagePhosphorPlate.Controls.Add(this.buttonOpSettings);
            this.tabPagePhosphorPlate.Controls.Add(this.buttonOptimeSettings);
            this.tabPagePhosphorPlate.Location = new System.Drawing.Point(4, 22);
            this.tabPagePhosphorPlate.Name = "tabPagePhosphorPlate";
            this.tabPagePhosphorPlate.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePhosphorPlate.Size = new System.Drawing.Size(435, 301);
            this.tabPagePhosphorPlate.TabIndex = 3;
            this.tabPagePhosphorPlate.Text = "Phosphor Plate";
            this.tabPagePhosphorPlate.UseVisualStyleBackColor = true;
            // 
            // groupBoxVistaScan
            // 
            this.groupBoxVistaScan.Controls.Add(this.checkBoxVistaScanSendPatientID);
            this.groupBoxVistaScan.Controls.Add(this.checkBoxMirrorVistaScan);
            this.groupBoxVistaScan.Controls.Add(this.labelRegisteredDeviceVistaScan);
            this.groupBoxVistaScan.Controls.Add(this.textBoxRegisteredDeviceVistaScan);
            this.groupBoxVistaScan.Controls.Add(this.labelDeviceTypeVistaScan);
            this.groupBoxVistaScan.Controls.Add(this.textBoxDeviceTypeVistaScan);
            this.groupBoxVistaScan.Location = new System.Drawing.Point(212, 6);
            this.groupBoxVistaScan.Name = "groupBoxVistaScan";
            this.groupBoxVistaScan.Size = new System.Drawing.Size(200, 162);
            this.groupBoxVistaScan.TabIndex = 14;
            this.groupBoxVistaScan.TabStop = false;
            this.groupBoxVistaScan.Text = "VistaScan";
            // 
            // checkBoxVistaScanSendPatientID
            // 
            this.checkBoxVistaScanSendPatientID.AutoSize = true;
            this.checkBoxVistaScanSendPatientID.Location = new System.Drawing.Point(6, 115);
            this.checkBoxVistaScanSendPatientID.Name = "checkBoxVistaScanSendPatientID";
            this.checkBoxVistaScanSendPatientID.Size = new System.Drawing.Size(101, 17);
            this.checkBoxVistaScanSendPatientID.TabIndex = 5;
            this.checkBoxVistaScanSendPatientID.Text = "Send Patient ID";
            this.toolTip.SetToolTip(this.checkBoxVistaScanSendPatientID, "When checked the Patient ID will be shown in the VistaEasy scan application.");
            this.checkBoxVistaScanSendPatientID.UseVisualStyleBackColor = true;
            // 
            // checkBoxMirrorVistaScan
            // 
            this.checkBoxMirrorVistaScan.AutoSize = true;
            this.checkBoxMirrorVistaScan.Location = new System.Drawing.Point(6, 96);
            this.checkBoxMirrorVistaScan.Name = "checkBoxMirrorVistaScan";
            this.checkBoxMirrorVistaScan.Size = new System.Drawing.Size(133, 17);
            this.checkBoxMirrorVistaScan.TabIndex = 4;
            this.checkBoxMirrorVistaScan.Text = "Mirror VistaEasy Image";
            this.toolTip.SetToolTip(this.checkBoxMirrorVistaScan, "Mirror acquired VistaEasy images");
            this.checkBoxMirrorVistaScan.UseVisualStyleBackColor = true;
            // 
            // labelRegisteredDeviceVistaScan
            // 
            this.labelRegisteredDeviceVistaScan.AutoSize = true;
            this.labelRegisteredDeviceVistaScan.Location = new System.Drawing.Point(6, 54);
            this.labelRegisteredDeviceVistaScan.Name = "labelRegisteredDeviceVistaScan";
            this.labelRegisteredDeviceVistaScan.Size = new System.Drawing.Size(98, 13);
            this.labelRegisteredDeviceVistaScan.TabIndex = 2;
            this.labelRegisteredDeviceVistaScan.Text = "Registered Device:";
            // 
            // textBoxRegisteredDeviceVistaScan
            // 
            this.textBoxRegisteredDeviceVistaScan.Location = new System.Drawing.Point(6, 70);
            this.textBoxRegisteredDeviceVistaScan.Name = "textBoxRegisteredDeviceVistaScan";
            this.textBoxRegisteredDeviceVistaScan.Size = new System.Drawing.Size(150, 20);
            this.textBoxRegisteredDeviceVistaScan.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxRegisteredDeviceVistaScan, "Specify the registered VistaScan device to use. Leave blank to use the first devi" +
        "ce that matches the specified device type.");
            // 
            // labelDeviceTypeVistaScan
            // 
            this.labelDeviceTypeVistaScan.AutoSize = true;
            this.labelDeviceTypeVistaScan.Location = new System.Drawing.Point(3, 16);
            this.labelDeviceTypeVistaScan.Name = "labelDeviceTypeVistaScan";
            this.labelDeviceTypeVistaScan.Size = new System.Drawing.Size(71, 13);
            this.labelDeviceTypeVistaScan.TabIndex = 0;
            this.labelDeviceTypeVistaScan.Text = "Device Type:";
            // 
            // textBoxDeviceTypeVistaScan
            // 
            this.textBoxDeviceTypeVistaScan.Location = new System.Drawing.Point(6, 32);
            this.textBoxDeviceTypeVistaScan.Name = "textBoxDeviceTypeVistaScan";
            this.textBoxDeviceTypeVistaScan.Size = new System.Drawing.Size(100, 20);
            this.textBoxDeviceTypeVistaScan.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxDeviceTypeVistaScan, "Specify the VistaScan device type to use");
            // 
            // groupBoxScanX
            // 
            this.groupBoxScanX.Controls.Add(this.numericUpDownGammaScanX);
            this.groupBoxScanX.Controls.Add(this.labelGammaScanX);
            this.groupBoxScanX.Controls.Add(this.numericUpDownCephalometricModeScanX);
            this.groupBoxScanX.Controls.Add(this.labelCephalometricModeScanX);
            this.groupBoxScanX.Controls.Add(this.numericUpDownPanoramicModeScanX);
            this.groupBoxScanX.Controls.Add(this.labelPanoramicModeScanX);
            this.groupBoxScanX.Controls.Add(this.numericUpDownIntraoralModeScanX);
            this.groupBoxScanX.Controls.Add(this.labelIntraoralModeScanX);
            this.groupBoxScanX.Location = new System.Drawing.Point(6, 6);
            this.groupBoxScanX.Name = "groupBoxScanX";
            this.groupBoxScanX.Size = new System.Drawing.Size(200, 133);
            this.groupBoxScanX.TabIndex = 13;
            this.groupBoxScanX.TabStop = false;
            this.groupBoxScanX.Text = "ScanX";
            // 
            // numericUpDownGammaScanX
            // 
            this.numericUpDownGammaScanX.Location = new System.Drawing.Point(122, 16);
            this.numericUpDownGammaScanX.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericUpDownGammaScanX.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownGammaScanX.Name = "numericUpDownGammaScanX";
            this.numericUpDownGammaScanX.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownGammaScanX.TabIndex = 16;
            this.toolTip.SetToolTip(this.numericUpDownGammaScanX, "Set the ScanX exposure gamma");
            this.numericUpDownGammaScanX.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // labelGammaScanX
            // 
            this.labelGammaScanX.AutoSize = true;
            this.labelGammaScanX.Location = new System.Drawing.Point(73, 18);
            this.labelGammaScanX.Name = "labelGammaScanX";
            this.labelGammaScanX.Size = new System.Drawing.Size(46, 13);
            this.labelGammaScanX.TabIndex = 17;
            this.labelGammaScanX.Text = "Gamma:";
            // 
            // numericUpDownCephalometricModeScanX
            // 
            this.numericUpDownCephalometricModeScanX.Location = new System.Drawing.Point(122, 94);
            this.numericUpDownCephalometricModeScanX.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownCephalometricModeScanX.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCephalometricModeScanX.Name = "numericUpDownCephalometricModeScanX";
            this.numericUpDownCephalometricModeScanX.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownCephalometricModeScanX.TabIndex = 14;
            this.toolTip.SetToolTip(this.numericUpDownCephalometricModeScanX, "Set the ScanX cephalometric scan mode");
            this.numericUpDownCephalometricModeScanX.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelCephalometricModeScanX
            // 
            this.labelCephalometricModeScanX.AutoSize = true;
            this.labelCephalometricModeScanX.Location = new System.Drawing.Point(12, 96);
            this.labelCephalometricModeScanX.Name = "labelCephalometricModeScanX";
            this.labelCephalometricModeScanX.Size = new System.Drawing.Size(107, 13);
            this.labelCephalometricModeScanX.TabIndex = 15;
            this.labelCephalometricModeScanX.Text = "Cephalometric Mode:";
            // 
            // numericUpDownPanoramicModeScanX
            // 
            this.numericUpDownPanoramicModeScanX.Location = new System.Drawing.Point(122, 68);
            this.numericUpDownPanoramicModeScanX.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownPanoramicModeScanX.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownPanoramicModeScanX.Name = "numericUpDownPanoramicModeScanX";
            this.numericUpDownPanoramicModeScanX.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownPanoramicModeScanX.TabIndex = 12;
            this.toolTip.SetToolTip(this.numericUpDownPanoramicModeScanX, "Set the ScanX panoramic scan mode");
            this.numericUpDownPanoramicModeScanX.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelPanoramicModeScanX
            // 
            this.labelPanoramicModeScanX.AutoSize = true;
            this.labelPanoramicModeScanX.Location = new System.Drawing.Point(29, 70);
            this.labelPanoramicModeScanX.Name = "labelPanoramicModeScanX";
            this.labelPanoramicModeScanX.Size = new System.Drawing.Size(90, 13);
            this.labelPanoramicModeScanX.TabIndex = 13;
            this.labelPanoramicModeScanX.Text = "Panoramic Mode:";
            // 
            // numericUpDownIntraoralModeScanX
            // 
            this.numericUpDownIntraoralModeScanX.Location = new System.Drawing.Point(122, 42);
            this.numericUpDownIntraoralModeScanX.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownIntraoralModeScanX.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownIntraoralModeScanX.Name = "numericUpDownIntraoralModeScanX";
            this.numericUpDownIntraoralModeScanX.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownIntraoralModeScanX.TabIndex = 10;
            this.toolTip.SetToolTip(this.numericUpDownIntraoralModeScanX, "Set the ScanX intraoral scan mode");
            this.numericUpDownIntraoralModeScanX.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelIntraoralModeScanX
            // 
            this.labelIntraoralModeScanX.AutoSize = true;
            this.labelIntraoralModeScanX.Location = new System.Drawing.Point(41, 44);
            this.labelIntraoralModeScanX.Name = "labelIntraoralModeScanX";
            this.labelIntraoralModeScanX.Size = new System.Drawing.Size(78, 13);
            this.labelIntraoralModeScanX.TabIndex = 11;
            this.labelIntraoralModeScanX.Text = "Intraoral Mode:";
            // 
            // buttonOpSettings
            // 
            this.buttonOpSettings.Location = new System.Drawing.Point(111, 145);
            this.buttonOpSettings.Name = "buttonOpSettings";
            this.buttonOpSettings.Size = new System.Drawing.Size(95, 23);
            this.buttonOpSettings.TabIndex = 12;
            this.buttonOpSettings.Text = "OP30 Settings";
            this.toolTip.SetToolTip(this.buttonOpSettings, "View the Instrumentarium OP30 settings");
            this.buttonOpSettings.UseVisualStyleBackColor = true;
            this.buttonOpSettings.Click += new System.EventHandler(this.buttonOpSettings_Click);
            // 
            // tabPageTwain
            // 
            this.tabPageTwain.Controls.Add(this.groupBoxTwainRotation);
            this.tabPageTwain.Controls.Add(this.groupBoxTwainCategories);
            this.tabPageTwain.Controls.Add(this.groupBoxTwain);
            this.tabPageTwain.Location = new System.Drawing.Point(4, 22);
            this.tabPageTwain.Name = "tabPageTwain";
            this.tabPageTwain.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTwain.Size = new System.Drawing.Size(435, 301);
            this.tabPageTwain.TabIndex = 6;
            this.tabPageTwain.Text = "TWAIN";
            this.tabPageTwain.UseVisualStyleBackColor = true;
            // 
            // groupBoxTwainRotation
            // 
            this.groupBoxTwainRotation.Controls.Add(this.labelMicrons);
            this.groupBoxTwainRotation.Controls.Add(this.labelPixelSize);
            this.groupBoxTwainRotation.Controls.Add(this.textBoxMicrons);
            this.groupBoxTwainRotation.Controls.Add(this.comboBoxRotateCategory);
            this.groupBoxTwainRotation.Controls.Add(this.comboBoxRotateFlip);
            this.groupBoxTwainRotation.Controls.Add(this.labelTwainDeviceRotation);
            this.groupBoxTwainRotation.Controls.Add(this.comboBoxTwainDeviceRotation);
            this.groupBoxTwainRotation.Location = new System.Drawing.Point(212, 6);
            this.groupBoxTwainRotation.Name = "groupBoxTwainRotation";
            this.groupBoxTwainRotation.Size = new System.Drawing.Size(200, 164);
            this.groupBoxTwainRotation.TabIndex = 2;
            this.groupBoxTwainRotation.TabStop = false;
            this.groupBoxTwainRotation.Text = "TWAIN Rotation";
            // 
            // labelMicrons
            // 
            this.labelMicrons.AutoSize = true;
            this.labelMicrons.Location = new System.Drawing.Point(110, 132);
            this.labelMicrons.Name = "labelMicrons";
            this.labelMicrons.Size = new System.Drawing.Size(43, 13);
            this.labelMicrons.TabIndex = 17;
            this.labelMicrons.Text = "microns";
            // 
            // labelPixelSize
            // 
            this.labelPixelSize.AutoSize = true;
            this.labelPixelSize.Location = new System.Drawing.Point(6, 113);
            this.labelPixelSize.Name = "labelPixelSize";
            this.labelPixelSize.Size = new System.Drawing.Size(55, 13);
            this.labelPixelSize.TabIndex = 16;
            this.labelPixelSize.Text = "Pixel Size:";
            // 
            // textBoxMicrons
            // 
            this.textBoxMicrons.Enabled = false;
            this.textBoxMicrons.Location = new System.Drawing.Point(6, 129);
            this.textBoxMicrons.Name = "textBoxMicrons";
            this.textBoxMicrons.Size = new System.Drawing.Size(100, 20);
            this.textBoxMicrons.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxMicrons, "Specify the VistaScan device type to use");
            this.textBoxMicrons.TextChanged += new System.EventHandler(this.textBoxMicrons_TextChanged);
            this.textBoxMicrons.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMicrons_KeyPress);
            // 
            // comboBoxRotateCategory
            // 
            this.comboBoxRotateCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRotateCategory.Enabled = false;
            this.comboBoxRotateCategory.FormattingEnabled = true;
            this.comboBoxRotateCategory.Location = new System.Drawing.Point(6, 59);
            this.comboBoxRotateCategory.Name = "comboBoxRotateCategory";
            this.comboBoxRotateCategory.Size = new System.Drawing.Size(187, 21);
            this.comboBoxRotateCategory.TabIndex = 1;
            this.toolTip.SetToolTip(this.comboBoxRotateCategory, "Choose in which acquisition category to apply the rotation");
            this.comboBoxRotateCategory.SelectedIndexChanged += new System.EventHandler(this.comboBoxRotateCategory_SelectedIndexChanged);
            // 
            // comboBoxRotateFlip
            // 
            this.comboBoxRotateFlip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRotateFlip.Enabled = false;
            this.comboBoxRotateFlip.FormattingEnabled = true;
            this.comboBoxRotateFlip.Location = new System.Drawing.Point(6, 86);
            this.comboBoxRotateFlip.Name = "comboBoxRotateFlip";
            this.comboBoxRotateFlip.Size = new System.Drawing.Size(187, 21);
            this.comboBoxRotateFlip.TabIndex = 2;
            this.toolTip.SetToolTip(this.comboBoxRotateFlip, "Choose which rotation to apply");
            this.comboBoxRotateFlip.SelectedIndexChanged += new System.EventHandler(this.comboBoxRotateFlip_SelectedIndexChanged);
            // 
            // labelTwainDeviceRotation
            // 
            this.labelTwainDeviceRotation.AutoSize = true;
            this.labelTwainDeviceRotation.Location = new System.Drawing.Point(6, 16);
            this.labelTwainDeviceRotation.Name = "labelTwainDeviceRotation";
            this.labelTwainDeviceRotation.Size = new System.Drawing.Size(44, 13);
            this.labelTwainDeviceRotation.TabIndex = 10;
            this.labelTwainDeviceRotation.Text = "Device:";
            // 
            // comboBoxTwainDeviceRotation
            // 
            this.comboBoxTwainDeviceRotation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTwainDeviceRotation.FormattingEnabled = true;
            this.comboBoxTwainDeviceRotation.Location = new System.Drawing.Point(6, 32);
            this.comboBoxTwainDeviceRotation.Name = "comboBoxTwainDeviceRotation";
            this.comboBoxTwainDeviceRotation.Size = new System.Drawing.Size(187, 21);
            this.comboBoxTwainDeviceRotation.TabIndex = 0;
            this.toolTip.SetToolTip(this.comboBoxTwainDeviceRotation, "Choose a TWAIN device and specify which rotation to use");
            this.comboBoxTwainDeviceRotation.SelectedIndexChanged += new System.EventHandler(this.comboBoxTwainDeviceRotation_SelectedIndexChanged);
            // 
            // groupBoxTwainCategories
            // 
            this.groupBoxTwainCategories.Controls.Add(this.labelTwainDeviceCategories);
            this.groupBoxTwainCategories.Controls.Add(this.checkBoxIntraoralCameraTwain);
            this.groupBoxTwainCategories.Controls.Add(this.comboBoxTwainDeviceCategories);
            this.groupBoxTwainCategories.Controls.Add(this.checkBoxPhosphorPlateTwain);
            this.groupBoxTwainCategories.Controls.Add(this.checkBoxPanoramicTwain);
            this.groupBoxTwainCategories.Controls.Add(this.checkBoxDigitalSensorTwain);
            this.groupBoxTwainCategories.Controls.Add(this.checkBoxCephalometricTwain);
            this.groupBoxTwainCategories.Location = new System.Drawing.Point(6, 60);
            this.groupBoxTwainCategories.Name = "groupBoxTwainCategories";
            this.groupBoxTwainCategories.Size = new System.Drawing.Size(200, 133);
            this.groupBoxTwainCategories.TabIndex = 1;
            this.groupBoxTwainCategories.TabStop = false;
            this.groupBoxTwainCategories.Text = "TWAIN Categories";
            // 
            // labelTwainDeviceCategories
            // 
            this.labelTwainDeviceCategories.AutoSize = true;
            this.labelTwainDeviceCategories.Location = new System.Drawing.Point(6, 16);
            this.labelTwainDeviceCategories.Name = "labelTwainDeviceCategories";
            this.labelTwainDeviceCategories.Size = new System.Drawing.Size(44, 13);
            this.labelTwainDeviceCategories.TabIndex = 8;
            this.labelTwainDeviceCategories.Text = "Device:";
            // 
            // checkBoxIntraoralCameraTwain
            // 
            this.checkBoxIntraoralCameraTwain.AutoSize = true;
            this.checkBoxIntraoralCameraTwain.Enabled = false;
            this.checkBoxIntraoralCameraTwain.Location = new System.Drawing.Point(6, 105);
            this.checkBoxIntraoralCameraTwain.Name = "checkBoxIntraoralCameraTwain";
            this.checkBoxIntraoralCameraTwain.Size = new System.Drawing.Size(103, 17);
            this.checkBoxIntraoralCameraTwain.TabIndex = 12;
            this.checkBoxIntraoralCameraTwain.Text = "Intraoral Camera";
            this.checkBoxIntraoralCameraTwain.UseVisualStyleBackColor = true;
            this.checkBoxIntraoralCameraTwain.CheckedChanged += new System.EventHandler(this.checkBoxTwain_CheckedChanged);
            // 
            // comboBoxTwainDeviceCategories
            // 
            this.comboBoxTwainDeviceCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTwainDeviceCategories.FormattingEnabled = true;
            this.comboBoxTwainDeviceCategories.Location = new System.Drawing.Point(6, 32);
            this.comboBoxTwainDeviceCategories.Name = "comboBoxTwainDeviceCategories";
            this.comboBoxTwainDeviceCategories.Size = new System.Drawing.Size(187, 21);
            this.comboBoxTwainDeviceCategories.TabIndex = 0;
            this.toolTip.SetToolTip(this.comboBoxTwainDeviceCategories, "Choose a TWAIN device and specify which acquisition categories to use");
            this.comboBoxTwainDeviceCategories.SelectedIndexChanged += new System.EventHandler(this.comboBoxTwainDeviceCategories_SelectedIndexChanged);
            // 
            // checkBoxPhosphorPlateTwain
            // 
            this.checkBoxPhosphorPlateTwain.AutoSize = true;
            this.checkBoxPhosphorPlateTwain.Enabled = false;
            this.checkBoxPhosphorPlateTwain.Location = new System.Drawing.Point(96, 59);
            this.checkBoxPhosphorPlateTwain.Name = "checkBoxPhosphorPlateTwain";
            this.checkBoxPhosphorPlateTwain.Size = new System.Drawing.Size(98, 17);
            this.checkBoxPhosphorPlateTwain.TabIndex = 11;
            this.checkBoxPhosphorPlateTwain.Text = "Phosphor Plate";
            this.checkBoxPhosphorPlateTwain.UseVisualStyleBackColor = true;
            this.checkBoxPhosphorPlateTwain.CheckedChanged += new System.EventHandler(this.checkBoxTwain_CheckedChanged);
            // 
            // checkBoxPanoramicTwain
            // 
            this.checkBoxPanoramicTwain.AutoSize = true;
            this.checkBoxPanoramicTwain.Enabled = false;
            this.checkBoxPanoramicTwain.Location = new System.Drawing.Point(6, 82);
            this.checkBoxPanoramicTwain.Name = "checkBoxPanoramicTwain";
            this.checkBoxPanoramicTwain.Size = new System.Drawing.Size(76, 17);
            this.checkBoxPanoramicTwain.TabIndex = 8;
            this.checkBoxPanoramicTwain.Text = "Panoramic";
            this.checkBoxPanoramicTwain.UseVisualStyleBackColor = true;
            this.checkBoxPanoramicTwain.CheckedChanged += new System.EventHandler(this.checkBoxTwain_CheckedChanged);
            // 
            // checkBoxDigitalSensorTwain
            // 
            this.checkBoxDigitalSensorTwain.AutoSize = true;
            this.checkBoxDigitalSensorTwain.Enabled = false;
            this.checkBoxDigitalSensorTwain.Location = new System.Drawing.Point(6, 59);
            this.checkBoxDigitalSensorTwain.Name = "checkBoxDigitalSensorTwain";
            this.checkBoxDigitalSensorTwain.Size = new System.Drawing.Size(91, 17);
            this.checkBoxDigitalSensorTwain.TabIndex = 10;
            this.checkBoxDigitalSensorTwain.Text = "Digital Sensor";
            this.checkBoxDigitalSensorTwain.UseVisualStyleBackColor = true;
            this.checkBoxDigitalSensorTwain.CheckedChanged += new System.EventHandler(this.checkBoxTwain_CheckedChanged);
            // 
            // checkBoxCephalometricTwain
            // 
            this.checkBoxCephalometricTwain.AutoSize = true;
            this.checkBoxCephalometricTwain.Enabled = false;
            this.checkBoxCephalometricTwain.Location = new System.Drawing.Point(96, 82);
            this.checkBoxCephalometricTwain.Name = "checkBoxCephalometricTwain";
            this.checkBoxCephalometricTwain.Size = new System.Drawing.Size(93, 17);
            this.checkBoxCephalometricTwain.TabIndex = 9;
            this.checkBoxCephalometricTwain.Text = "Cephalometric";
            this.checkBoxCephalometricTwain.UseVisualStyleBackColor = true;
            this.checkBoxCephalometricTwain.CheckedChanged += new System.EventHandler(this.checkBoxTwain_CheckedChanged);
            // 
            // groupBoxTwain
            // 
            this.groupBoxTwain.Controls.Add(this.checkBoxUseBufferedTwain);
            this.groupBoxTwain.Location = new System.Drawing.Point(6, 6);
            this.groupBoxTwain.Name = "groupBoxTwain";
            this.groupBoxTwain.Size = new System.Drawing.Size(200, 48);
            this.groupBoxTwain.TabIndex = 0;
            this.groupBoxTwain.TabStop = false;
            this.groupBoxTwain.Text = "TWAIN";
            // 
            // checkBoxUseBufferedTwain
            // 
            this.checkBoxUseBufferedTwain.AutoSize = true;
            this.checkBoxUseBufferedTwain.Location = new System.Drawing.Point(6, 19);
            this.checkBoxUseBufferedTwain.Name = "checkBoxUseBufferedTwain";
            this.checkBoxUseBufferedTwain.Size = new System.Drawing.Size(169, 17);
            this.checkBoxUseBufferedTwain.TabIndex = 5;
            this.checkBoxUseBufferedTwain.Text = "Use Buffered TWAIN Transfer";
            this.toolTip.SetToolTip(this.checkBoxUseBufferedTwain, "Use memory TWAIN image transfer instead of native");
            this.checkBoxUseBufferedTwain.UseVisualStyleBackColor = true;
            // 
            // tabPageSoftwareBridge
            // 
            this.tabPageSoftwareBridge.Controls.Add(this.groupBoxVixWinSoftware);
            this.tabPageSoftwareBridge.Controls.Add(this.groupBoxCarestreamSoftware);
            this.tabPageSoftwareBridge.Controls.Add(this.groupBoxSidexisSoftware);
            this.tabPageSoftwareBridge.Controls.Add(this.groupBoxDexisSoftware);
            this.tabPageSoftwareBridge.Location = new System.Drawing.Point(4, 22);
            this.tabPageSoftwareBridge.Name = "tabPageSoftwareBridge";
            this.tabPageSoftwareBridge.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSoftwareBridge.Size = new System.Drawing.Size(435, 301);
            this.tabPageSoftwareBridge.TabIndex = 4;
            this.tabPageSoftwareBridge.Text = "Software Bridge";
            this.tabPageSoftwareBridge.UseVisualStyleBackColor = true;
            // 
            // groupBoxVixWinSoftware
            // 
            this.groupBoxVixWinSoftware.Controls.Add(this.textBoxVixWinVolumePath);
            this.groupBoxVixWinSoftware.Controls.Add(this.labelVixWinVolumePath);
            this.groupBoxVixWinSoftware.Location = new System.Drawing.Point(6, 224);
            this.groupBoxVixWinSoftware.Name = "groupBoxVixWinSoftware";
            this.groupBoxVixWinSoftware.Size = new System.Drawing.Size(200, 70);
            this.groupBoxVixWinSoftware.TabIndex = 11;
            this.groupBoxVixWinSoftware.TabStop = false;
            this.groupBoxVixWinSoftware.Text = "VixWin";
            // 
            // textBoxVixWinVolumePath
            // 
            this.textBoxVixWinVolumePath.Location = new System.Drawing.Point(6, 37);
            this.textBoxVixWinVolumePath.Name = "textBoxVixWinVolumePath";
            this.textBoxVixWinVolumePath.Size = new System.Drawing.Size(188, 20);
            this.textBoxVixWinVolumePath.TabIndex = 6;
            this.toolTip.SetToolTip(this.textBoxVixWinVolumePath, "Specify the location of the VixWin volume path");
            // 
            // labelVixWinVolumePath
            // 
            this.labelVixWinVolumePath.AutoSize = true;
            this.labelVixWinVolumePath.Location = new System.Drawing.Point(6, 21);
            this.labelVixWinVolumePath.Name = "labelVixWinVolumePath";
            this.labelVixWinVolumePath.Size = new System.Drawing.Size(87, 13);
            this.labelVixWinVolumePath.TabIndex = 5;
            this.labelVixWinVolumePath.Text = "3D Volume Path:";
            // 
            // groupBoxCarestreamSoftware
            // 
            this.groupBoxCarestreamSoftware.Controls.Add(this.textBoxCarestreamPatientsPath);
            this.groupBoxCarestreamSoftware.Controls.Add(this.labelCarestreamPatientsPath);
            this.groupBoxCarestreamSoftware.Location = new System.Drawing.Point(219, 224);
            this.groupBoxCarestreamSoftware.Name = "groupBoxCarestreamSoftware";
            this.groupBoxCarestreamSoftware.Size = new System.Drawing.Size(200, 70);
            this.groupBoxCarestreamSoftware.TabIndex = 10;
            this.groupBoxCarestreamSoftware.TabStop = false;
            this.groupBoxCarestreamSoftware.Text = "Carestream";
            // 
            // textBoxCarestreamPatientsPath
            // 
            this.textBoxCarestreamPatientsPath.Location = new System.Drawing.Point(6, 37);
            this.textBoxCarestreamPatientsPath.Name = "textBoxCarestreamPatientsPath";
            this.textBoxCarestreamPatientsPath.Size = new System.Drawing.Size(188, 20);
            this.textBoxCarestreamPatientsPath.TabIndex = 6;
            this.toolTip.SetToolTip(this.textBoxCarestreamPatientsPath, "Specify the location of the Carestream application patients");
            // 
            // labelCarestreamPatientsPath
            // 
            this.labelCarestreamPatientsPath.AutoSize = true;
            this.labelCarestreamPatientsPath.Location = new System.Drawing.Point(6, 21);
            this.labelCarestreamPatientsPath.Name = "labelCarestreamPatientsPath";
            this.labelCarestreamPatientsPath.Size = new System.Drawing.Size(73, 13);
            this.labelCarestreamPatientsPath.TabIndex = 5;
            this.labelCarestreamPatientsPath.Text = "Patients Path:";
            // 
            // groupBoxSidexisSoftware
            // 
            this.groupBoxSidexisSoftware.Controls.Add(this.textBoxAgentMailboxFile);
            this.groupBoxSidexisSoftware.Controls.Add(this.labelAgentMailboxFile);
            this.groupBoxSidexisSoftware.Controls.Add(this.textBoxSlidaMailboxFile);
            this.groupBoxSidexisSoftware.Controls.Add(this.labelSlidaMailboxFile);
            this.groupBoxSidexisSoftware.Controls.Add(this.textBoxAgentMailboxPath);
            this.groupBoxSidexisSoftware.Controls.Add(this.labelAgentMailboxPath);
            this.groupBoxSidexisSoftware.Controls.Add(this.textBoxSlidaMailboxPath);
            this.groupBoxSidexisSoftware.Controls.Add(this.labelSlidaMailboxPath);
            this.groupBoxSidexisSoftware.Controls.Add(this.textBoxApplicationPathSidexis);
            this.groupBoxSidexisSoftware.Controls.Add(this.labelSidexisApplicationPath);
            this.groupBoxSidexisSoftware.Location = new System.Drawing.Point(6, 95);
            this.groupBoxSidexisSoftware.Name = "groupBoxSidexisSoftware";
            this.groupBoxSidexisSoftware.Size = new System.Drawing.Size(413, 123);
            this.groupBoxSidexisSoftware.TabIndex = 8;
            this.groupBoxSidexisSoftware.TabStop = false;
            this.groupBoxSidexisSoftware.Text = "SIDEXIS";
            // 
            // textBoxAgentMailboxFile
            // 
            this.textBoxAgentMailboxFile.Location = new System.Drawing.Point(317, 96);
            this.textBoxAgentMailboxFile.Name = "textBoxAgentMailboxFile";
            this.textBoxAgentMailboxFile.Size = new System.Drawing.Size(90, 20);
            this.textBoxAgentMailboxFile.TabIndex = 10;
            this.toolTip.SetToolTip(this.textBoxAgentMailboxFile, "Specify the Agent mailbox filename");
            // 
            // labelAgentMailboxFile
            // 
            this.labelAgentMailboxFile.AutoSize = true;
            this.labelAgentMailboxFile.Location = new System.Drawing.Point(207, 99);
            this.labelAgentMailboxFile.Name = "labelAgentMailboxFile";
            this.labelAgentMailboxFile.Size = new System.Drawing.Size(96, 13);
            this.labelAgentMailboxFile.TabIndex = 9;
            this.labelAgentMailboxFile.Text = "Agent Mailbox File:";
            // 
            // textBoxSlidaMailboxFile
            // 
            this.textBoxSlidaMailboxFile.Location = new System.Drawing.Point(111, 96);
            this.textBoxSlidaMailboxFile.Name = "textBoxSlidaMailboxFile";
            this.textBoxSlidaMailboxFile.Size = new System.Drawing.Size(90, 20);
            this.textBoxSlidaMailboxFile.TabIndex = 8;
            this.toolTip.SetToolTip(this.textBoxSlidaMailboxFile, "Specify the SLIDA mailbox filename");
            // 
            // labelSlidaMailboxFile
            // 
            this.labelSlidaMailboxFile.AutoSize = true;
            this.labelSlidaMailboxFile.Location = new System.Drawing.Point(6, 99);
            this.labelSlidaMailboxFile.Name = "labelSlidaMailboxFile";
            this.labelSlidaMailboxFile.Size = new System.Drawing.Size(99, 13);
            this.labelSlidaMailboxFile.TabIndex = 7;
            this.labelSlidaMailboxFile.Text = "SLIDA Mailbox File:";
            // 
            // textBoxAgentMailboxPath
            // 
            this.textBoxAgentMailboxPath.Location = new System.Drawing.Point(114, 70);
            this.textBoxAgentMailboxPath.Name = "textBoxAgentMailboxPath";
            this.textBoxAgentMailboxPath.Size = new System.Drawing.Size(293, 20);
            this.textBoxAgentMailboxPath.TabIndex = 6;
            this.toolTip.SetToolTip(this.textBoxAgentMailboxPath, "Specify the location of the Agent mailbox file");
            // 
            // labelAgentMailboxPath
            // 
            this.labelAgentMailboxPath.AutoSize = true;
            this.labelAgentMailboxPath.Location = new System.Drawing.Point(0, 73);
            this.labelAgentMailboxPath.Name = "labelAgentMailboxPath";
            this.labelAgentMailboxPath.Size = new System.Drawing.Size(102, 13);
            this.labelAgentMailboxPath.TabIndex = 5;
            this.labelAgentMailboxPath.Text = "Agent Mailbox Path:";
            // 
            // textBoxSlidaMailboxPath
            // 
            this.textBoxSlidaMailboxPath.Location = new System.Drawing.Point(114, 44);
            this.textBoxSlidaMailboxPath.Name = "textBoxSlidaMailboxPath";
            this.textBoxSlidaMailboxPath.Size = new System.Drawing.Size(293, 20);
            this.textBoxSlidaMailboxPath.TabIndex = 4;
            this.toolTip.SetToolTip(this.textBoxSlidaMailboxPath, "Specify the location of the SLIDA mailbox file");
            // 
            // labelSlidaMailboxPath
            // 
            this.labelSlidaMailboxPath.AutoSize = true;
            this.labelSlidaMailboxPath.Location = new System.Drawing.Point(11, 47);
            this.labelSlidaMailboxPath.Name = "labelSlidaMailboxPath";
            this.labelSlidaMailboxPath.Size = new System.Drawing.Size(105, 13);
            this.labelSlidaMailboxPath.TabIndex = 3;
            this.labelSlidaMailboxPath.Text = "SLIDA Mailbox Path:";
            // 
            // textBoxApplicationPathSidexis
            // 
            this.textBoxApplicationPathSidexis.Location = new System.Drawing.Point(114, 19);
            this.textBoxApplicationPathSidexis.Name = "textBoxApplicationPathSidexis";
            this.textBoxApplicationPathSidexis.Size = new System.Drawing.Size(293, 20);
            this.textBoxApplicationPathSidexis.TabIndex = 2;
            this.toolTip.SetToolTip(this.textBoxApplicationPathSidexis, "Specify the location of the SIDEXIS application");
            // 
            // labelSidexisApplicationPath
            // 
            this.labelSidexisApplicationPath.AutoSize = true;
            this.labelSidexisApplicationPath.Location = new System.Drawing.Point(21, 22);
            this.labelSidexisApplicationPath.Name = "labelSidexisApplicationPath";
            this.labelSidexisApplicationPath.Size = new System.Drawing.Size(87, 13);
            this.labelSidexisApplicationPath.TabIndex = 1;
            this.labelSidexisApplicationPath.Text = "Application Path:";
            // 
            // groupBoxDexisSoftware
            // 
            this.groupBoxDexisSoftware.Controls.Add(this.textBoxImagesPathDexis);
            this.groupBoxDexisSoftware.Controls.Add(this.textBoxVolumesPathDexis);
            this.groupBoxDexisSoftware.Controls.Add(this.labelImagesPathDexis);
            this.groupBoxDexisSoftware.Controls.Add(this.labelVolumesPathDexis);
            this.groupBoxDexisSoftware.Controls.Add(this.textBoxApplicationPathDexis);
            this.groupBoxDexisSoftware.Controls.Add(this.labelApplicationPathDexis);
            this.groupBoxDexisSoftware.Location = new System.Drawing.Point(6, 6);
            this.groupBoxDexisSoftware.Name = "groupBoxDexisSoftware";
            this.groupBoxDexisSoftware.Size = new System.Drawing.Size(413, 86);
            this.groupBoxDexisSoftware.TabIndex = 7;
            this.groupBoxDexisSoftware.TabStop = false;
            this.groupBoxDexisSoftware.Text = "DEXIS";
            // 
            // textBoxImagesPathDexis
            // 
            this.textBoxImagesPathDexis.Location = new System.Drawing.Point(114, 36);
            this.textBoxImagesPathDexis.Name = "textBoxImagesPathDexis";
            this.textBoxImagesPathDexis.Size = new System.Drawing.Size(293, 20);
            this.textBoxImagesPathDexis.TabIndex = 4;
            this.toolTip.SetToolTip(this.textBoxImagesPathDexis, "Specify the loaction of the DEXIS application images");
            // 
            // textBoxVolumesPathDexis
            // 
            this.textBoxVolumesPathDexis.Location = new System.Drawing.Point(114, 60);
            this.textBoxVolumesPathDexis.Name = "textBoxVolumesPathDexis";
            this.textBoxVolumesPathDexis.Size = new System.Drawing.Size(293, 20);
            this.textBoxVolumesPathDexis.TabIndex = 6;
            this.toolTip.SetToolTip(this.textBoxVolumesPathDexis, "Specify the location of the DEXIS application images");
            // 
            // labelImagesPathDexis
            // 
            this.labelImagesPathDexis.AutoSize = true;
            this.labelImagesPathDexis.Location = new System.Drawing.Point(39, 39);
            this.labelImagesPathDexis.Name = "labelImagesPathDexis";
            this.labelImagesPathDexis.Size = new System.Drawing.Size(69, 13);
            this.labelImagesPathDexis.TabIndex = 3;
            this.labelImagesPathDexis.Text = "Images Path:";
            // 
            // labelVolumesPathDexis
            // 
            this.labelVolumesPathDexis.AutoSize = true;
            this.labelVolumesPathDexis.Location = new System.Drawing.Point(33, 63);
            this.labelVolumesPathDexis.Name = "labelVolumesPathDexis";
            this.labelVolumesPathDexis.Size = new System.Drawing.Size(75, 13);
            this.labelVolumesPathDexis.TabIndex = 5;
            this.labelVolumesPathDexis.Text = "Volumes Path:";
            // 
            // textBoxApplicationPathDexis
            // 
            this.textBoxApplicationPathDexis.Location = new System.Drawing.Point(114, 12);
            this.textBoxApplicationPathDexis.Name = "textBoxApplicationPathDexis";
            this.textBoxApplicationPathDexis.Size = new System.Drawing.Size(293, 20);
            this.textBoxApplicationPathDexis.TabIndex = 2;
            this.toolTip.SetToolTip(this.textBoxApplicationPathDexis, "Specify the location of the  DEXIS application");
            // 
            // labelApplicationPathDexis
            // 
            this.labelApplicationPathDexis.AutoSize = true;
            this.labelApplicationPathDexis.Location = new System.Drawing.Point(21, 16);
            this.labelApplicationPathDexis.Name = "labelApplicationPathDexis";
            this.labelApplicationPathDexis.Size = new System.Drawing.Size(87, 13);
            this.labelApplicationPathDexis.TabIndex = 1;
            this.labelApplicationPathDexis.Text = "Application Path:";
            // 
            // tabPageFilters
            // 
            this.tabPageFilters.Controls.Add(this.groupBoxSirona);
            this.tabPageFilters.Controls.Add(this.groupBoxSchick);
            this.tabPageFilters.Controls.Add(this.groupBoxAcquisitionFilters);
            this.tabPageFilters.Location = new System.Drawing.Point(4, 22);
            this.tabPageFilters.Name = "tabPageFilters";
            this.tabPageFilters.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFilters.Size = new System.Drawing.Size(435, 301);
            this.tabPageFilters.TabIndex = 5;
            this.tabPageFilters.Text = "Filters";
            this.tabPageFilters.UseVisualStyleBackColor = true;
            // 
            // groupBoxSirona
            // 
            this.groupBoxSirona.Controls.Add(this.numericUpDownSironaSharpness);
            this.groupBoxSirona.Controls.Add(this.labelSironaSharpness);
            this.groupBoxSirona.Controls.Add(this.comboBoxSironaFilter);
            this.groupBoxSirona.Controls.Add(this.labelSironaFilter);
            this.groupBoxSirona.Controls.Add(this.comboBoxSironaDeviceFamily);
            this.groupBoxSirona.Controls.Add(this.labelSironaDeviceFamily);
            this.groupBoxSirona.Location = new System.Drawing.Point(220, 178);
            this.groupBoxSirona.Name = "groupBoxSirona";
            this.groupBoxSirona.Size = new System.Drawing.Size(200, 118);
            this.groupBoxSirona.TabIndex = 26;
            this.groupBoxSirona.TabStop = false;
            this.groupBoxSirona.Text = "Sirona Filter";
            // 
            // numericUpDownSironaSharpness
            // 
            this.numericUpDownSironaSharpness.Enabled = false;
            this.numericUpDownSironaSharpness.Location = new System.Drawing.Point(121, 91);
            this.numericUpDownSironaSharpness.Name = "numericUpDownSironaSharpness";
            this.numericUpDownSironaSharpness.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownSironaSharpness.TabIndex = 33;
            this.toolTip.SetToolTip(this.numericUpDownSironaSharpness, "Set the sharpness value for newly acquired images");
            this.numericUpDownSironaSharpness.Value = new decimal(new int[] {
            70,
            0,
            0,
            0});
            this.numericUpDownSironaSharpness.ValueChanged += new System.EventHandler(this.numericUpDownSironaSharpness_ValueChanged);
            // 
            // labelSironaSharpness
            // 
            this.labelSironaSharpness.AutoSize = true;
            this.labelSironaSharpness.Location = new System.Drawing.Point(8, 93);
            this.labelSironaSharpness.Name = "labelSironaSharpness";
            this.labelSironaSharpness.Size = new System.Drawing.Size(109, 13);
            this.labelSironaSharpness.TabIndex = 26;
            this.labelSironaSharpness.Text = "Set Sharpness Value:";
            // 
            // comboBoxSironaFilter
            // 
            this.comboBoxSironaFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSironaFilter.Enabled = false;
            this.comboBoxSironaFilter.FormattingEnabled = true;
            this.comboBoxSironaFilter.Location = new System.Drawing.Point(11, 67);
            this.comboBoxSironaFilter.Name = "comboBoxSironaFilter";
            this.comboBoxSironaFilter.Size = new System.Drawing.Size(183, 21);
            this.comboBoxSironaFilter.TabIndex = 25;
            this.toolTip.SetToolTip(this.comboBoxSironaFilter, "Choose a device and specify what filters to apply to images after acquisition");
            this.comboBoxSironaFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxSironaFilter_SelectedIndexChanged);
            // 
            // labelSironaFilter
            // 
            this.labelSironaFilter.AutoSize = true;
            this.labelSironaFilter.Location = new System.Drawing.Point(8, 53);
            this.labelSironaFilter.Name = "labelSironaFilter";
            this.labelSironaFilter.Size = new System.Drawing.Size(65, 13);
            this.labelSironaFilter.TabIndex = 26;
            this.labelSironaFilter.Text = "Select Filter:";
            // 
            // comboBoxSironaDeviceFamily
            // 
            this.comboBoxSironaDeviceFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSironaDeviceFamily.FormattingEnabled = true;
            this.comboBoxSironaDeviceFamily.Items.AddRange(new object[] {
            "Supreme",
            "AE"});
            this.comboBoxSironaDeviceFamily.Location = new System.Drawing.Point(11, 29);
            this.comboBoxSironaDeviceFamily.Name = "comboBoxSironaDeviceFamily";
            this.comboBoxSironaDeviceFamily.Size = new System.Drawing.Size(183, 21);
            this.comboBoxSironaDeviceFamily.TabIndex = 9;
            this.toolTip.SetToolTip(this.comboBoxSironaDeviceFamily, "Choose a device and specify what filters to apply to images after acquisition");
            this.comboBoxSironaDeviceFamily.SelectedIndexChanged += new System.EventHandler(this.comboBoxSironaDeviceFamily_SelectedIndexChanged);
            // 
            // labelSironaDeviceFamily
            // 
            this.labelSironaDeviceFamily.AutoSize = true;
            this.labelSironaDeviceFamily.Location = new System.Drawing.Point(8, 15);
            this.labelSironaDeviceFamily.Name = "labelSironaDeviceFamily";
            this.labelSironaDeviceFamily.Size = new System.Drawing.Size(95, 13);
            this.labelSironaDeviceFamily.TabIndex = 24;
            this.labelSironaDeviceFamily.Text = "Set Device Family:";
            // 
            // groupBoxSchick
            // 
            this.groupBoxSchick.Controls.Add(this.checkBoxEdgeProSchick);
            this.groupBoxSchick.Controls.Add(this.textBoxHygieneSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.labelHygieneSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.textBoxCariesSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.labelCariesSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.textBoxPeriodonticSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.labelPeriodonticSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.textBoxEndodonticSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.labelEndodonticSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.textBoxGeneralSharpnessSchick);
            this.groupBoxSchick.Controls.Add(this.labelGeneralSharpnessSchick);
            this.groupBoxSchick.Location = new System.Drawing.Point(219, 6);
            this.groupBoxSchick.Name = "groupBoxSchick";
            this.groupBoxSchick.Size = new System.Drawing.Size(200, 173);
            this.groupBoxSchick.TabIndex = 12;
            this.groupBoxSchick.TabStop = false;
            this.groupBoxSchick.Text = "Schick Filter";
            // 
            // checkBoxEdgeProSchick
            // 
            this.checkBoxEdgeProSchick.AutoSize = true;
            this.checkBoxEdgeProSchick.Location = new System.Drawing.Point(11, 149);
            this.checkBoxEdgeProSchick.Name = "checkBoxEdgeProSchick";
            this.checkBoxEdgeProSchick.Size = new System.Drawing.Size(160, 17);
            this.checkBoxEdgeProSchick.TabIndex = 23;
            this.checkBoxEdgeProSchick.Text = "Use edgePro Enhancement ";
            this.toolTip.SetToolTip(this.checkBoxEdgeProSchick, "When enabled edgePro (Mode B) enhancement is used, otherwise edgeHigh (Mode A) is" +
        " used");
            this.checkBoxEdgeProSchick.UseVisualStyleBackColor = true;
            // 
            // textBoxHygieneSharpnessSchick
            // 
            this.textBoxHygieneSharpnessSchick.Location = new System.Drawing.Point(128, 123);
            this.textBoxHygieneSharpnessSchick.Name = "textBoxHygieneSharpnessSchick";
            this.textBoxHygieneSharpnessSchick.Size = new System.Drawing.Size(50, 20);
            this.textBoxHygieneSharpnessSchick.TabIndex = 16;
            this.toolTip.SetToolTip(this.textBoxHygieneSharpnessSchick, "Set the sharpness value for the Hygiene Schick filter");
            // 
            // labelHygieneSharpnessSchick
            // 
            this.labelHygieneSharpnessSchick.AutoSize = true;
            this.labelHygieneSharpnessSchick.Location = new System.Drawing.Point(8, 126);
            this.labelHygieneSharpnessSchick.Name = "labelHygieneSharpnessSchick";
            this.labelHygieneSharpnessSchick.Size = new System.Drawing.Size(102, 13);
            this.labelHygieneSharpnessSchick.TabIndex = 17;
            this.labelHygieneSharpnessSchick.Text = "Hygiene Sharpness:";
            // 
            // textBoxCariesSharpnessSchick
            // 
            this.textBoxCariesSharpnessSchick.Location = new System.Drawing.Point(128, 97);
            this.textBoxCariesSharpnessSchick.Name = "textBoxCariesSharpnessSchick";
            this.textBoxCariesSharpnessSchick.Size = new System.Drawing.Size(50, 20);
            this.textBoxCariesSharpnessSchick.TabIndex = 14;
            this.toolTip.SetToolTip(this.textBoxCariesSharpnessSchick, "Set the sharpness value for the Caries Schick filter");
            // 
            // labelCariesSharpnessSchick
            // 
            this.labelCariesSharpnessSchick.AutoSize = true;
            this.labelCariesSharpnessSchick.Location = new System.Drawing.Point(8, 100);
            this.labelCariesSharpnessSchick.Name = "labelCariesSharpnessSchick";
            this.labelCariesSharpnessSchick.Size = new System.Drawing.Size(92, 13);
            this.labelCariesSharpnessSchick.TabIndex = 15;
            this.labelCariesSharpnessSchick.Text = "Caries Sharpness:";
            // 
            // textBoxPeriodonticSharpnessSchick
            // 
            this.textBoxPeriodonticSharpnessSchick.Location = new System.Drawing.Point(128, 71);
            this.textBoxPeriodonticSharpnessSchick.Name = "textBoxPeriodonticSharpnessSchick";
            this.textBoxPeriodonticSharpnessSchick.Size = new System.Drawing.Size(50, 20);
            this.textBoxPeriodonticSharpnessSchick.TabIndex = 12;
            this.toolTip.SetToolTip(this.textBoxPeriodonticSharpnessSchick, "Set the sharpness value for the Periodontic Schick filter");
            // 
            // labelPeriodonticSharpnessSchick
            // 
            this.labelPeriodonticSharpnessSchick.AutoSize = true;
            this.labelPeriodonticSharpnessSchick.Location = new System.Drawing.Point(8, 74);
            this.labelPeriodonticSharpnessSchick.Name = "labelPeriodonticSharpnessSchick";
            this.labelPeriodonticSharpnessSchick.Size = new System.Drawing.Size(116, 13);
            this.labelPeriodonticSharpnessSchick.TabIndex = 13;
            this.labelPeriodonticSharpnessSchick.Text = "Periodontic Sharpness:";
            // 
            // textBoxEndodonticSharpnessSchick
            // 
            this.textBoxEndodonticSharpnessSchick.Location = new System.Drawing.Point(128, 45);
            this.textBoxEndodonticSharpnessSchick.Name = "textBoxEndodonticSharpnessSchick";
            this.textBoxEndodonticSharpnessSchick.Size = new System.Drawing.Size(50, 20);
            this.textBoxEndodonticSharpnessSchick.TabIndex = 10;
            this.toolTip.SetToolTip(this.textBoxEndodonticSharpnessSchick, "Set the sharpness value for the Endodontic Schick filter");
            // 
            // labelEndodonticSharpnessSchick
            // 
            this.labelEndodonticSharpnessSchick.AutoSize = true;
            this.labelEndodonticSharpnessSchick.Location = new System.Drawing.Point(8, 48);
            this.labelEndodonticSharpnessSchick.Name = "labelEndodonticSharpnessSchick";
            this.labelEndodonticSharpnessSchick.Size = new System.Drawing.Size(117, 13);
            this.labelEndodonticSharpnessSchick.TabIndex = 11;
            this.labelEndodonticSharpnessSchick.Text = "Endodontic Sharpness:";
            // 
            // textBoxGeneralSharpnessSchick
            // 
            this.textBoxGeneralSharpnessSchick.Location = new System.Drawing.Point(128, 19);
            this.textBoxGeneralSharpnessSchick.Name = "textBoxGeneralSharpnessSchick";
            this.textBoxGeneralSharpnessSchick.Size = new System.Drawing.Size(50, 20);
            this.textBoxGeneralSharpnessSchick.TabIndex = 9;
            this.toolTip.SetToolTip(this.textBoxGeneralSharpnessSchick, "Set the sharpness value for the General Schick filter");
            // 
            // labelGeneralSharpnessSchick
            // 
            this.labelGeneralSharpnessSchick.AutoSize = true;
            this.labelGeneralSharpnessSchick.Location = new System.Drawing.Point(8, 22);
            this.labelGeneralSharpnessSchick.Name = "labelGeneralSharpnessSchick";
            this.labelGeneralSharpnessSchick.Size = new System.Drawing.Size(100, 13);
            this.labelGeneralSharpnessSchick.TabIndex = 9;
            this.labelGeneralSharpnessSchick.Text = "General Sharpness:";
            // 
            // groupBoxAcquisitionFilters
            // 
            this.groupBoxAcquisitionFilters.Controls.Add(this.checkBoxPostMedianFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.label1);
            this.groupBoxAcquisitionFilters.Controls.Add(this.numericUpDownPostMedianRadiusFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.numericUpDownUnsharpAmountFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.labelUnsharpAmountFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.checkBoxPreMedianFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.labelMedianRadiusFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.numericUpDownUnsharpRadiusFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.numericUpDownPreMedianRadiusFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.labelUnsharpRadiusFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.checkBoxUnsharpFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.numericUpDownGammaFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.labelGammaFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.checkBoxGammaFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.labelDeviceFilter);
            this.groupBoxAcquisitionFilters.Controls.Add(this.comboBoxDeviceFilter);
            this.groupBoxAcquisitionFilters.Location = new System.Drawing.Point(6, 6);
            this.groupBoxAcquisitionFilters.Name = "groupBoxAcquisitionFilters";
            this.groupBoxAcquisitionFilters.Size = new System.Drawing.Size(200, 289);
            this.groupBoxAcquisitionFilters.TabIndex = 11;
            this.groupBoxAcquisitionFilters.TabStop = false;
            this.groupBoxAcquisitionFilters.Text = "Acquisition Filters";
            // 
            // checkBoxPostMedianFilter
            // 
            this.checkBoxPostMedianFilter.AutoSize = true;
            this.checkBoxPostMedianFilter.Enabled = false;
            this.checkBoxPostMedianFilter.Location = new System.Drawing.Point(6, 234);
            this.checkBoxPostMedianFilter.Name = "checkBoxPostMedianFilter";
            this.checkBoxPostMedianFilter.Size = new System.Drawing.Size(129, 17);
            this.checkBoxPostMedianFilter.TabIndex = 30;
            this.checkBoxPostMedianFilter.Text = "Apply Post Smoothing";
            this.toolTip.SetToolTip(this.checkBoxPostMedianFilter, "Enable smoothing on newly acquired images after sharpening");
            this.checkBoxPostMedianFilter.UseVisualStyleBackColor = true;
            this.checkBoxPostMedianFilter.CheckedChanged += new System.EventHandler(this.checkBoxFilter_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 259);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 32;
            this.label1.Text = "Strength:";
            // 
            // numericUpDownPostMedianRadiusFilter
            // 
            this.numericUpDownPostMedianRadiusFilter.Enabled = false;
            this.numericUpDownPostMedianRadiusFilter.Location = new System.Drawing.Point(61, 257);
            this.numericUpDownPostMedianRadiusFilter.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownPostMedianRadiusFilter.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownPostMedianRadiusFilter.Name = "numericUpDownPostMedianRadiusFilter";
            this.numericUpDownPostMedianRadiusFilter.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownPostMedianRadiusFilter.TabIndex = 31;
            this.toolTip.SetToolTip(this.numericUpDownPostMedianRadiusFilter, "Set the smoothing strength for newly acquired images");
            this.numericUpDownPostMedianRadiusFilter.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownPostMedianRadiusFilter.ValueChanged += new System.EventHandler(this.numericUpDownFilter_ValueChanged);
            // 
            // numericUpDownUnsharpAmountFilter
            // 
            this.numericUpDownUnsharpAmountFilter.Enabled = false;
            this.numericUpDownUnsharpAmountFilter.Location = new System.Drawing.Point(61, 208);
            this.numericUpDownUnsharpAmountFilter.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.numericUpDownUnsharpAmountFilter.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDownUnsharpAmountFilter.Name = "numericUpDownUnsharpAmountFilter";
            this.numericUpDownUnsharpAmountFilter.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownUnsharpAmountFilter.TabIndex = 28;
            this.toolTip.SetToolTip(this.numericUpDownUnsharpAmountFilter, "Set the sharpening strength for newly acquired images");
            this.numericUpDownUnsharpAmountFilter.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownUnsharpAmountFilter.ValueChanged += new System.EventHandler(this.numericUpDownFilter_ValueChanged);
            // 
            // labelUnsharpAmountFilter
            // 
            this.labelUnsharpAmountFilter.AutoSize = true;
            this.labelUnsharpAmountFilter.Location = new System.Drawing.Point(5, 210);
            this.labelUnsharpAmountFilter.Name = "labelUnsharpAmountFilter";
            this.labelUnsharpAmountFilter.Size = new System.Drawing.Size(50, 13);
            this.labelUnsharpAmountFilter.TabIndex = 29;
            this.labelUnsharpAmountFilter.Text = "Strength:";
            // 
            // checkBoxPreMedianFilter
            // 
            this.checkBoxPreMedianFilter.AutoSize = true;
            this.checkBoxPreMedianFilter.Enabled = false;
            this.checkBoxPreMedianFilter.Location = new System.Drawing.Point(6, 110);
            this.checkBoxPreMedianFilter.Name = "checkBoxPreMedianFilter";
            this.checkBoxPreMedianFilter.Size = new System.Drawing.Size(124, 17);
            this.checkBoxPreMedianFilter.TabIndex = 22;
            this.checkBoxPreMedianFilter.Text = "Apply Pre Smoothing";
            this.toolTip.SetToolTip(this.checkBoxPreMedianFilter, "Enable smoothing on newly acquired images");
            this.checkBoxPreMedianFilter.UseVisualStyleBackColor = true;
            this.checkBoxPreMedianFilter.CheckedChanged += new System.EventHandler(this.checkBoxFilter_CheckedChanged);
            // 
            // labelMedianRadiusFilter
            // 
            this.labelMedianRadiusFilter.AutoSize = true;
            this.labelMedianRadiusFilter.Location = new System.Drawing.Point(5, 135);
            this.labelMedianRadiusFilter.Name = "labelMedianRadiusFilter";
            this.labelMedianRadiusFilter.Size = new System.Drawing.Size(50, 13);
            this.labelMedianRadiusFilter.TabIndex = 24;
            this.labelMedianRadiusFilter.Text = "Strength:";
            // 
            // numericUpDownUnsharpRadiusFilter
            // 
            this.numericUpDownUnsharpRadiusFilter.Enabled = false;
            this.numericUpDownUnsharpRadiusFilter.Location = new System.Drawing.Point(61, 182);
            this.numericUpDownUnsharpRadiusFilter.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numericUpDownUnsharpRadiusFilter.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownUnsharpRadiusFilter.Name = "numericUpDownUnsharpRadiusFilter";
            this.numericUpDownUnsharpRadiusFilter.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownUnsharpRadiusFilter.TabIndex = 26;
            this.toolTip.SetToolTip(this.numericUpDownUnsharpRadiusFilter, "Set the sharpening effect for newly acquired images");
            this.numericUpDownUnsharpRadiusFilter.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.numericUpDownUnsharpRadiusFilter.ValueChanged += new System.EventHandler(this.numericUpDownFilter_ValueChanged);
            // 
            // numericUpDownPreMedianRadiusFilter
            // 
            this.numericUpDownPreMedianRadiusFilter.Enabled = false;
            this.numericUpDownPreMedianRadiusFilter.Location = new System.Drawing.Point(61, 133);
            this.numericUpDownPreMedianRadiusFilter.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownPreMedianRadiusFilter.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownPreMedianRadiusFilter.Name = "numericUpDownPreMedianRadiusFilter";
            this.numericUpDownPreMedianRadiusFilter.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownPreMedianRadiusFilter.TabIndex = 23;
            this.toolTip.SetToolTip(this.numericUpDownPreMedianRadiusFilter, "Set the smoothing strength for newly acquired images");
            this.numericUpDownPreMedianRadiusFilter.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownPreMedianRadiusFilter.ValueChanged += new System.EventHandler(this.numericUpDownFilter_ValueChanged);
            // 
            // labelUnsharpRadiusFilter
            // 
            this.labelUnsharpRadiusFilter.AutoSize = true;
            this.labelUnsharpRadiusFilter.Location = new System.Drawing.Point(5, 184);
            this.labelUnsharpRadiusFilter.Name = "labelUnsharpRadiusFilter";
            this.labelUnsharpRadiusFilter.Size = new System.Drawing.Size(38, 13);
            this.labelUnsharpRadiusFilter.TabIndex = 27;
            this.labelUnsharpRadiusFilter.Text = "Effect:";
            // 
            // checkBoxUnsharpFilter
            // 
            this.checkBoxUnsharpFilter.AutoSize = true;
            this.checkBoxUnsharpFilter.Enabled = false;
            this.checkBoxUnsharpFilter.Location = new System.Drawing.Point(6, 159);
            this.checkBoxUnsharpFilter.Name = "checkBoxUnsharpFilter";
            this.checkBoxUnsharpFilter.Size = new System.Drawing.Size(109, 17);
            this.checkBoxUnsharpFilter.TabIndex = 25;
            this.checkBoxUnsharpFilter.Text = "Apply Sharpening";
            this.toolTip.SetToolTip(this.checkBoxUnsharpFilter, "Enable sharpening on newly acquired images");
            this.checkBoxUnsharpFilter.UseVisualStyleBackColor = true;
            this.checkBoxUnsharpFilter.CheckedChanged += new System.EventHandler(this.checkBoxFilter_CheckedChanged);
            // 
            // numericUpDownGammaFilter
            // 
            this.numericUpDownGammaFilter.Enabled = false;
            this.numericUpDownGammaFilter.Location = new System.Drawing.Point(61, 84);
            this.numericUpDownGammaFilter.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericUpDownGammaFilter.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numericUpDownGammaFilter.Name = "numericUpDownGammaFilter";
            this.numericUpDownGammaFilter.Size = new System.Drawing.Size(43, 20);
            this.numericUpDownGammaFilter.TabIndex = 20;
            this.toolTip.SetToolTip(this.numericUpDownGammaFilter, "Set the gamma value for newly acquired images");
            this.numericUpDownGammaFilter.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numericUpDownGammaFilter.ValueChanged += new System.EventHandler(this.numericUpDownFilter_ValueChanged);
            // 
            // labelGammaFilter
            // 
            this.labelGammaFilter.AutoSize = true;
            this.labelGammaFilter.Location = new System.Drawing.Point(5, 86);
            this.labelGammaFilter.Name = "labelGammaFilter";
            this.labelGammaFilter.Size = new System.Drawing.Size(46, 13);
            this.labelGammaFilter.TabIndex = 21;
            this.labelGammaFilter.Text = "Gamma:";
            // 
            // checkBoxGammaFilter
            // 
            this.checkBoxGammaFilter.AutoSize = true;
            this.checkBoxGammaFilter.Enabled = false;
            this.checkBoxGammaFilter.Location = new System.Drawing.Point(6, 61);
            this.checkBoxGammaFilter.Name = "checkBoxGammaFilter";
            this.checkBoxGammaFilter.Size = new System.Drawing.Size(142, 17);
            this.checkBoxGammaFilter.TabIndex = 11;
            this.checkBoxGammaFilter.Text = "Apply Gamma Correction";
            this.toolTip.SetToolTip(this.checkBoxGammaFilter, "Enable gamma correction on newly acquired images");
            this.checkBoxGammaFilter.UseVisualStyleBackColor = true;
            this.checkBoxGammaFilter.CheckedChanged += new System.EventHandler(this.checkBoxFilter_CheckedChanged);
            // 
            // labelDeviceFilter
            // 
            this.labelDeviceFilter.AutoSize = true;
            this.labelDeviceFilter.Location = new System.Drawing.Point(6, 18);
            this.labelDeviceFilter.Name = "labelDeviceFilter";
            this.labelDeviceFilter.Size = new System.Drawing.Size(44, 13);
            this.labelDeviceFilter.TabIndex = 10;
            this.labelDeviceFilter.Text = "Device:";
            // 
            // comboBoxDeviceFilter
            // 
            this.comboBoxDeviceFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDeviceFilter.FormattingEnabled = true;
            this.comboBoxDeviceFilter.Location = new System.Drawing.Point(6, 34);
            this.comboBoxDeviceFilter.Name = "comboBoxDeviceFilter";
            this.comboBoxDeviceFilter.Size = new System.Drawing.Size(187, 21);
            this.comboBoxDeviceFilter.TabIndex = 9;
            this.toolTip.SetToolTip(this.comboBoxDeviceFilter, "Choose a device and specify what filters to apply to images after acquisition");
            this.comboBoxDeviceFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxDeviceFilter_SelectedIndexChanged);
            // 
            // tabPageDICOM
            // 
            this.tabPageDICOM.Controls.Add(this.checkBoxDICOMIgnoreHeader);
            this.tabPageDICOM.Controls.Add(this.labelDICOMCache);
            this.tabPageDICOM.Controls.Add(this.buttonDICOMCacheBrowse);
            this.tabPageDICOM.Controls.Add(this.textBoxDICOMCache);
            this.tabPageDICOM.Controls.Add(this.checkBoxDICOMCache);
            this.tabPageDICOM.Controls.Add(this.checkBoxDICOMCompress);
            this.tabPageDICOM.Location = new System.Drawing.Point(4, 22);
            this.tabPageDICOM.Name = "tabPageDICOM";
            this.tabPageDICOM.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDICOM.Size = new System.Drawing.Size(435, 301);
            this.tabPageDICOM.TabIndex = 8;
            this.tabPageDICOM.Text = "DICOM";
            this.tabPageDICOM.UseVisualStyleBackColor = true;
            // 
            // checkBoxDICOMIgnoreHeader
            // 
            this.checkBoxDICOMIgnoreHeader.AutoSize = true;
            this.checkBoxDICOMIgnoreHeader.Location = new System.Drawing.Point(3, 6);
            this.checkBoxDICOMIgnoreHeader.Name = "checkBoxDICOMIgnoreHeader";
            this.checkBoxDICOMIgnoreHeader.Size = new System.Drawing.Size(171, 17);
            this.checkBoxDICOMIgnoreHeader.TabIndex = 5;
            this.checkBoxDICOMIgnoreHeader.Text = "Ignore Invalid DICOM Headers";
            this.toolTip.SetToolTip(this.checkBoxDICOMIgnoreHeader, "When importing DICOM do not check for a valid DICM header.");
            this.checkBoxDICOMIgnoreHeader.UseVisualStyleBackColor = true;
            // 
            // labelDICOMCache
            // 
            this.labelDICOMCache.AutoSize = true;
            this.labelDICOMCache.Location = new System.Drawing.Point(3, 72);
            this.labelDICOMCache.Name = "labelDICOMCache";
            this.labelDICOMCache.Size = new System.Drawing.Size(70, 13);
            this.labelDICOMCache.TabIndex = 2;
            this.labelDICOMCache.Text = "Cache folder:";
            // 
            // buttonDICOMCacheBrowse
            // 
            this.buttonDICOMCacheBrowse.Enabled = false;
            this.buttonDICOMCacheBrowse.Location = new System.Drawing.Point(309, 85);
            this.buttonDICOMCacheBrowse.Name = "buttonDICOMCacheBrowse";
            this.buttonDICOMCacheBrowse.Size = new System.Drawing.Size(51, 23);
            this.buttonDICOMCacheBrowse.TabIndex = 4;
            this.buttonDICOMCacheBrowse.Text = "Browse";
            this.toolTip.SetToolTip(this.buttonDICOMCacheBrowse, "Browse folders to select the path");
            this.buttonDICOMCacheBrowse.UseVisualStyleBackColor = true;
            this.buttonDICOMCacheBrowse.Click += new System.EventHandler(this.buttonDICOMCacheBrowse_Click);
            // 
            // textBoxDICOMCache
            // 
            this.textBoxDICOMCache.Enabled = false;
            this.textBoxDICOMCache.Location = new System.Drawing.Point(3, 88);
            this.textBoxDICOMCache.Name = "textBoxDICOMCache";
            this.textBoxDICOMCache.Size = new System.Drawing.Size(300, 20);
            this.textBoxDICOMCache.TabIndex = 3;
            this.toolTip.SetToolTip(this.textBoxDICOMCache, "Enter the path to the cache folder");
            // 
            // checkBoxDICOMCache
            // 
            this.checkBoxDICOMCache.AutoSize = true;
            this.checkBoxDICOMCache.Location = new System.Drawing.Point(3, 52);
            this.checkBoxDICOMCache.Name = "checkBoxDICOMCache";
            this.checkBoxDICOMCache.Size = new System.Drawing.Size(138, 17);
            this.checkBoxDICOMCache.TabIndex = 1;
            this.checkBoxDICOMCache.Text = "Cache DICOM Volumes";
            this.toolTip.SetToolTip(this.checkBoxDICOMCache, "Store newly acquired DICOM volumes to a cache folder");
            this.checkBoxDICOMCache.UseVisualStyleBackColor = true;
            this.checkBoxDICOMCache.CheckedChanged += new System.EventHandler(this.checkBoxDICOMCache_CheckedChanged);
            // 
            // checkBoxDICOMCompress
            // 
            this.checkBoxDICOMCompress.AutoSize = true;
            this.checkBoxDICOMCompress.Location = new System.Drawing.Point(3, 29);
            this.checkBoxDICOMCompress.Name = "checkBoxDICOMCompress";
            this.checkBoxDICOMCompress.Size = new System.Drawing.Size(153, 17);
            this.checkBoxDICOMCompress.TabIndex = 0;
            this.checkBoxDICOMCompress.Text = "Compress DICOM Volumes";
            this.toolTip.SetToolTip(this.checkBoxDICOMCompress, "Use lossless JPEG compression on newly acquired DICOM volumes");
            this.checkBoxDICOMCompress.UseVisualStyleBackColor = true;
            // 
            // PreferencesDialog
            // 
            this.AcceptButton = this.buttonDone;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(475, 412);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonDone);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreferencesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Preferences";
            this.Load += new System.EventHandler(this.PreferencesLoad);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownJoyNum)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.groupBoxThreeDeeDownload.ResumeLayout(false);
            this.groupBoxThreeDeeDownload.PerformLayout();
            this.groupBoxAlternateButton.ResumeLayout(false);
            this.groupBoxAlternateButton.PerformLayout();
            this.groupBoxStillPin.ResumeLayout(false);
            this.groupBoxStillPin.PerformLayout();
            this.groupBoxJpeg.ResumeLayout(false);
            this.groupBoxJpeg.PerformLayout();
            this.groupBoxJoystick.ResumeLayout(false);
            this.groupBoxJoystick.PerformLayout();
            this.tabPageDigitalSensor.ResumeLayout(false);
            this.groupBoxiRayPluto.ResumeLayout(false);
            this.groupBoxiRayPluto.PerformLayout();
            this.groupBoxAcuity.ResumeLayout(false);
            this.groupBoxAcuity.PerformLayout();
            this.groupBoxE2VCorrection.ResumeLayout(false);
            this.groupBoxE2VCorrection.PerformLayout();
            this.groupBoxPlanmeca.ResumeLayout(false);
            this.groupBoxPlanmeca.PerformLayout();
            this.groupBoxHamamatsu.ResumeLayout(false);
            this.groupBoxHamamatsu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntegrationEndThresholdHamamatsu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIncidenceThresholdHamamatsu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntegrationTimeHamamatsu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaHamamatsu)).EndInit();
            this.groupBoxHamamatsuCorrection.ResumeLayout(false);
            this.groupBoxHamamatsuCorrection.PerformLayout();
            this.groupBoxDexisSensor.ResumeLayout(false);
            this.groupBoxDexisSensor.PerformLayout();
            this.tabPagePhosphorPlate.ResumeLayout(false);
            this.groupBoxVistaScan.ResumeLayout(false);
            this.groupBoxVistaScan.PerformLayout();
            this.groupBoxScanX.ResumeLayout(false);
            this.groupBoxScanX.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaScanX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCephalometricModeScanX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPanoramicModeScanX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIntraoralModeScanX)).EndInit();
            this.tabPageTwain.ResumeLayout(false);
            this.groupBoxTwainRotation.ResumeLayout(false);
            this.groupBoxTwainRotation.PerformLayout();
            this.groupBoxTwainCategories.ResumeLayout(false);
            this.groupBoxTwainCategories.PerformLayout();
            this.groupBoxTwain.ResumeLayout(false);
            this.groupBoxTwain.PerformLayout();
            this.tabPageSoftwareBridge.ResumeLayout(false);
            this.groupBoxVixWinSoftware.ResumeLayout(false);
            this.groupBoxVixWinSoftware.PerformLayout();
            this.groupBoxCarestreamSoftware.ResumeLayout(false);
            this.groupBoxCarestreamSoftware.PerformLayout();
            this.groupBoxSidexisSoftware.ResumeLayout(false);
            this.groupBoxSidexisSoftware.PerformLayout();
            this.groupBoxDexisSoftware.ResumeLayout(false);
            this.groupBoxDexisSoftware.PerformLayout();
            this.tabPageFilters.ResumeLayout(false);
            this.groupBoxSirona.ResumeLayout(false);
            this.groupBoxSirona.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSironaSharpness)).EndInit();
            this.groupBoxSchick.ResumeLayout(false);
            this.groupBoxSchick.PerformLayout();
            this.groupBoxAcquisitionFilters.ResumeLayout(false);
            this.groupBoxAcquisitionFilters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPostMedianRadiusFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnsharpAmountFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUnsharpRadiusFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPreMedianRadiusFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGammaFilter)).EndInit();
            this.tabPageDICOM.ResumeLayout(false);
            this.tabPageDICOM.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
