using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Agent.Common.Models;
using Acquisition_Agent.Behaviors;
using Agent.Common;
using Acquisition_Agent.Wrappers.DSD;
using System.Linq;

namespace Acquisition_Agent
{
    public partial class PreferencesDialog : Form
    {
        private bool _updatingUserInterface;
        private DsdWrapper _dsdWrapper;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonDone;
        private System.Windows.Forms.Label labelCorrectionFilePathDexis;
        private System.Windows.Forms.TextBox textBoxCorrectionFilePathDexis;
        private System.Windows.Forms.CheckBox checkBoxUseBinnedDexis;
        private System.Windows.Forms.Button buttonShowLogFiles;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.NumericUpDown numericUpDownJoyNum;
        private System.Windows.Forms.Label labelJoyNumber;
        private System.Windows.Forms.CheckBox checkBoxGenericJoy;
        private System.Windows.Forms.Button buttonOptimeSettings;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageDigitalSensor;
        private System.Windows.Forms.TabPage tabPagePhosphorPlate;
        private System.Windows.Forms.CheckBox checkBoxUseBinnedPlanmeca;
        private System.Windows.Forms.GroupBox groupBoxScanX;
        private System.Windows.Forms.NumericUpDown numericUpDownGammaScanX;
        private System.Windows.Forms.Label labelGammaScanX;
        private System.Windows.Forms.NumericUpDown numericUpDownCephalometricModeScanX;
        private System.Windows.Forms.Label labelCephalometricModeScanX;
        private System.Windows.Forms.NumericUpDown numericUpDownPanoramicModeScanX;
        private System.Windows.Forms.Label labelPanoramicModeScanX;
        private System.Windows.Forms.NumericUpDown numericUpDownIntraoralModeScanX;
        private System.Windows.Forms.Label labelIntraoralModeScanX;
        private System.Windows.Forms.Button buttonOpSettings;
        private System.Windows.Forms.GroupBox groupBoxDexisSensor;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.GroupBox groupBoxJoystick;
        private System.Windows.Forms.GroupBox groupBoxPlanmeca;
        private System.Windows.Forms.TabPage tabPageSoftwareBridge;
        private System.Windows.Forms.GroupBox groupBoxVistaScan;
        private System.Windows.Forms.Label labelRegisteredDeviceVistaScan;
        private System.Windows.Forms.TextBox textBoxRegisteredDeviceVistaScan;
        private System.Windows.Forms.Label labelDeviceTypeVistaScan;
        private System.Windows.Forms.TextBox textBoxDeviceTypeVistaScan;
        private System.Windows.Forms.GroupBox groupBoxDexisSoftware;
        private System.Windows.Forms.TextBox textBoxImagesPathDexis;
        private System.Windows.Forms.TextBox textBoxVolumesPathDexis;
        private System.Windows.Forms.Label labelImagesPathDexis;
        private System.Windows.Forms.Label labelVolumesPathDexis;
        private System.Windows.Forms.TextBox textBoxApplicationPathDexis;
        private System.Windows.Forms.Label labelApplicationPathDexis;
        private System.Windows.Forms.GroupBox groupBoxSidexisSoftware;
        private System.Windows.Forms.TextBox textBoxSlidaMailboxPath;
        private System.Windows.Forms.Label labelSlidaMailboxPath;
        private System.Windows.Forms.TextBox textBoxApplicationPathSidexis;
        private System.Windows.Forms.Label labelSidexisApplicationPath;
        private System.Windows.Forms.TextBox textBoxAgentMailboxFile;
        private System.Windows.Forms.Label labelAgentMailboxFile;
        private System.Windows.Forms.TextBox textBoxSlidaMailboxFile;
        private System.Windows.Forms.Label labelSlidaMailboxFile;
        private System.Windows.Forms.TextBox textBoxAgentMailboxPath;
        private System.Windows.Forms.Label labelAgentMailboxPath;
        private System.Windows.Forms.GroupBox groupBoxHamamatsu;
        private System.Windows.Forms.NumericUpDown numericUpDownIntegrationEndThresholdHamamatsu;
        private System.Windows.Forms.Label labelIntegrationEndThreshold;
        private System.Windows.Forms.NumericUpDown numericUpDownIncidenceThresholdHamamatsu;
        private System.Windows.Forms.Label labelIncidenceThresholdHamamatsu;
        private System.Windows.Forms.NumericUpDown numericUpDownIntegrationTimeHamamatsu;
        private System.Windows.Forms.Label labelIntegrationTimeHamamatsu;
        private System.Windows.Forms.NumericUpDown numericUpDownGammaHamamatsu;
        private System.Windows.Forms.Label labelGammaHamamatsu;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxJpeg;
        private System.Windows.Forms.CheckBox checkBoxUseJpegCompression;
        private System.Windows.Forms.Label labelDeviceJpeg;
        private System.Windows.Forms.ComboBox comboBoxDeviceJpeg;
        private System.Windows.Forms.TabPage tabPageFilters;
        private System.Windows.Forms.GroupBox groupBoxAcquisitionFilters;
        private System.Windows.Forms.CheckBox checkBoxGammaFilter;
        private System.Windows.Forms.Label labelDeviceFilter;
        private System.Windows.Forms.ComboBox comboBoxDeviceFilter;
        private System.Windows.Forms.NumericUpDown numericUpDownGammaFilter;
        private System.Windows.Forms.Label labelGammaFilter;
        private System.Windows.Forms.NumericUpDown numericUpDownPreMedianRadiusFilter;
        private System.Windows.Forms.Label labelMedianRadiusFilter;
        private System.Windows.Forms.CheckBox checkBoxPreMedianFilter;
        private System.Windows.Forms.NumericUpDown numericUpDownUnsharpAmountFilter;
        private System.Windows.Forms.Label labelUnsharpAmountFilter;
        private System.Windows.Forms.NumericUpDown numericUpDownUnsharpRadiusFilter;
        private System.Windows.Forms.Label labelUnsharpRadiusFilter;
        private System.Windows.Forms.CheckBox checkBoxUnsharpFilter;
        private System.Windows.Forms.TabPage tabPageTwain;
        private System.Windows.Forms.GroupBox groupBoxTwainRotation;
        private System.Windows.Forms.ComboBox comboBoxRotateCategory;
        private System.Windows.Forms.ComboBox comboBoxRotateFlip;
        private System.Windows.Forms.Label labelTwainDeviceRotation;
        private System.Windows.Forms.ComboBox comboBoxTwainDeviceRotation;
        private System.Windows.Forms.GroupBox groupBoxTwainCategories;
        private System.Windows.Forms.Label labelTwainDeviceCategories;
        private System.Windows.Forms.CheckBox checkBoxIntraoralCameraTwain;
        private System.Windows.Forms.ComboBox comboBoxTwainDeviceCategories;
        private System.Windows.Forms.CheckBox checkBoxPhosphorPlateTwain;
        private System.Windows.Forms.CheckBox checkBoxPanoramicTwain;
        private System.Windows.Forms.CheckBox checkBoxDigitalSensorTwain;
        private System.Windows.Forms.CheckBox checkBoxCephalometricTwain;
        private System.Windows.Forms.GroupBox groupBoxTwain;
        private System.Windows.Forms.CheckBox checkBoxUseBufferedTwain;
        private System.Windows.Forms.GroupBox groupBoxSchick;
        private System.Windows.Forms.TextBox textBoxHygieneSharpnessSchick;
        private System.Windows.Forms.Label labelHygieneSharpnessSchick;
        private System.Windows.Forms.TextBox textBoxCariesSharpnessSchick;
        private System.Windows.Forms.Label labelCariesSharpnessSchick;
        private System.Windows.Forms.TextBox textBoxPeriodonticSharpnessSchick;
        private System.Windows.Forms.Label labelPeriodonticSharpnessSchick;
        private System.Windows.Forms.TextBox textBoxEndodonticSharpnessSchick;
        private System.Windows.Forms.Label labelEndodonticSharpnessSchick;
        private System.Windows.Forms.TextBox textBoxGeneralSharpnessSchick;
        private System.Windows.Forms.Label labelGeneralSharpnessSchick;
        private System.Windows.Forms.CheckBox checkBoxPostMedianFilter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownPostMedianRadiusFilter;
        private System.Windows.Forms.GroupBox groupBoxStillPin;
        private System.Windows.Forms.Button buttonRemoveStill;
        private System.Windows.Forms.Button buttonInstallStill;
        private System.Windows.Forms.CheckBox checkBoxGenericStillPin;
        private System.Windows.Forms.Button buttonCorrectionFilePathDexisBrowse;
        private System.Windows.Forms.GroupBox groupBoxE2VCorrection;
        private System.Windows.Forms.Button buttonCorrectionFilePathE2VBrowse;
        private System.Windows.Forms.TextBox textBoxCorrectionFilePathE2V;
        private System.Windows.Forms.Label labelCorrectionFilePathE2V;
        private System.Windows.Forms.Button buttonE2VSettings;
        private System.Windows.Forms.GroupBox groupBoxAlternateButton;
        private System.Windows.Forms.CheckBox checkBoxAlternateButton;
        private System.Windows.Forms.Label labelDeviceAlternate;
        private System.Windows.Forms.ComboBox comboBoxDeviceAlternate;
        private System.Windows.Forms.CheckBox checkBoxMirrorVistaScan;
        private System.Windows.Forms.CheckBox checkBoxVistaScanSendPatientID;
        private System.Windows.Forms.Button buttonSchickSettings;
        private System.Windows.Forms.CheckBox checkBoxEdgeProSchick;
        private System.Windows.Forms.GroupBox groupBoxCarestreamSoftware;
        private System.Windows.Forms.TextBox textBoxCarestreamPatientsPath;
        private System.Windows.Forms.Label labelCarestreamPatientsPath;
        private System.Windows.Forms.TabPage tabPageDICOM;
        private System.Windows.Forms.Label labelDICOMCache;
        private System.Windows.Forms.Button buttonDICOMCacheBrowse;
        private System.Windows.Forms.TextBox textBoxDICOMCache;
        private System.Windows.Forms.CheckBox checkBoxDICOMCache;
        private System.Windows.Forms.CheckBox checkBoxDICOMCompress;
        private System.Windows.Forms.Button buttonXDRSettings;
        private System.Windows.Forms.CheckBox checkBoxDICOMIgnoreHeader;
        private System.Windows.Forms.Label labelPixelSize;
        private System.Windows.Forms.TextBox textBoxMicrons;
        private System.Windows.Forms.Label labelMicrons;
        private System.Windows.Forms.CheckBox checkBoxEnableSimulation;
        private System.Windows.Forms.GroupBox groupBoxSirona;
        private System.Windows.Forms.NumericUpDown numericUpDownSironaSharpness;
        private System.Windows.Forms.Label labelSironaSharpness;
        private System.Windows.Forms.ComboBox comboBoxSironaFilter;
        private System.Windows.Forms.Label labelSironaFilter;
        private System.Windows.Forms.ComboBox comboBoxSironaDeviceFamily;
        private System.Windows.Forms.Label labelSironaDeviceFamily;
        private System.Windows.Forms.GroupBox groupBoxVixWinSoftware;
        private System.Windows.Forms.TextBox textBoxVixWinVolumePath;
        private System.Windows.Forms.Label labelVixWinVolumePath;
        private System.Windows.Forms.Button buttonITeroSettings;
        private System.Windows.Forms.GroupBox groupBoxiRayPluto;
        private System.Windows.Forms.Button buttoniRayBrowse;
        private System.Windows.Forms.TextBox textBoxiRayWorkDir;
        private System.Windows.Forms.Label labeliRayWorkDir;
        private System.Windows.Forms.GroupBox groupBoxAcuity;
        private System.Windows.Forms.Button buttonAcuityBrowse;
        private System.Windows.Forms.TextBox textBoxAcuityConfigDir;
        private System.Windows.Forms.Label labelAcuityConfigDir;
        private System.Windows.Forms.GroupBox groupBoxThreeDeeDownload;
        private System.Windows.Forms.Button buttonThreeDeeDownload;
        private System.Windows.Forms.TextBox textBoxThreeDeeDownload;
        private System.Windows.Forms.Label labelThreeDeeDownload;
        private System.Windows.Forms.GroupBox groupBoxHamamatsuCorrection;
        private System.Windows.Forms.Button buttonCorrectionFilePathHamamatsuBrowse;
        private System.Windows.Forms.TextBox textBoxCorrectionFilePathHamamatsu;
        private System.Windows.Forms.Label labelCorrectionFilePathHamamatsu;
        private System.Windows.Forms.CheckBox checkBoxApplyDexisDeviceFilter;
        private readonly Dictionary<int, AgentDevice> _grayscaleDeviceDictionary = new Dictionary<int, AgentDevice>();
        private readonly Dictionary<int, AgentDevice> _alternateDeviceDictionary = new Dictionary<int, AgentDevice>();
        private readonly Dictionary<int, AgentDevice> _twainDeviceDictionary = new Dictionary<int, AgentDevice>();
        private readonly Dictionary<int, System.Drawing.RotateFlipType> _rotateFlipDictionary = new Dictionary<int, System.Drawing.RotateFlipType>();

        /// <summary>
        /// Initializes the form.
        /// </summary>
        public PreferencesDialog()
        {
            InitializeComponent();
            this.labelVersion.Text = AutoUpdate.CoreVersion;
        }

        /// <summary>
        /// Sets all the preferences.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event arguments.</param>
        private void PreferencesLoad(object sender, EventArgs e)
        {
            try
            {
                // Initialize the dictionary of devices
                this.InitializeDeviceComboBoxes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            this.checkBoxEnableSimulation.Checked = AgentSettings.EnableSimulationDevices;
            this.checkBoxApplyDexisDeviceFilter.Checked = AgentSettings.ApplyDexisDeviceFilter;
            this.numericUpDownJoyNum.Value = AgentSettings.JoyNum;
            this.checkBoxGenericJoy.Checked = AgentSettings.UseJoyForGeneric;
            this.checkBoxGenericStillPin.Checked = AgentSettings.UseStillForGeneric;
            this.checkBoxUseBufferedTwain.Checked = AgentSettings.TwainUseBufferedTransfer;
            this.textBoxThreeDeeDownload.Text = AgentSettings.ThreeDeeVolumeDownloadDirectory;
            this.checkBoxUseBinnedDexis.Checked = AgentSettings.DexisUseBinnedCapture;
            this.textBoxCorrectionFilePathDexis.Text = AgentSettings.DexisCorrectionFilePath;
            this.textBoxCorrectionFilePathHamamatsu.Text = AgentSettings.HamamatsuCorrectionPath;
            this.numericUpDownGammaHamamatsu.Value = AgentSettings.HamamatsuGamma;
            this.numericUpDownIntegrationTimeHamamatsu.Value = AgentSettings.HamamatsuIntegrationTime;
            this.numericUpDownIncidenceThresholdHamamatsu.Value = AgentSettings.HamamatsuIncidentThreshold;
            this.numericUpDownIntegrationEndThresholdHamamatsu.Value = AgentSettings.HamamatsuIntegrationEndThreshold;
            this.checkBoxUseBinnedPlanmeca.Checked = AgentSettings.PlanmecaUseBinnedCapture;
            this.textBoxGeneralSharpnessSchick.Text = AgentSettings.GeneralSharp;
            this.textBoxEndodonticSharpnessSchick.Text = AgentSettings.EndodonticSharp;
            this.textBoxPeriodonticSharpnessSchick.Text = AgentSettings.PeriodonticSharp;
            this.textBoxCariesSharpnessSchick.Text = AgentSettings.CariesSharp;
            this.textBoxHygieneSharpnessSchick.Text = AgentSettings.HygieneSharp;
            this.checkBoxEdgeProSchick.Checked = AgentSettings.UseEdgePro;
            this.textBoxCorrectionFilePathE2V.Text = AgentSettings.e2vCorrectionPath;
            this.textBoxiRayWorkDir.Text = AgentSettings.IRayPlutoWorkDirectory;
            this.textBoxAcuityConfigDir.Text = AgentSettings.AcuityConfigDirectory;
            this.numericUpDownGammaScanX.Value = AgentSettings.ScanXGamma;
            this.numericUpDownIntraoralModeScanX.Value = AgentSettings.ScanXIntraoralMode;
            this.numericUpDownPanoramicModeScanX.Value = AgentSettings.ScanXPanoramicMode;
            this.numericUpDownCephalometricModeScanX.Value = AgentSettings.ScanXCephalometricMode;
            this.textBoxDeviceTypeVistaScan.Text = AgentSettings.VistaEasyDeviceType;
            this.textBoxRegisteredDeviceVistaScan.Text = AgentSettings.VistaEasyRegisteredDevice;
            this.checkBoxMirrorVistaScan.Checked = AgentSettings.VistaEasyMirror;
            this.checkBoxVistaScanSendPatientID.Checked = AgentSettings.VistaEasySendPatientId;
            this.textBoxApplicationPathDexis.Text = AgentSettings.DexisApplicationPath;
            this.textBoxImagesPathDexis.Text = AgentSettings.DexisImagesPath;
            this.textBoxVolumesPathDexis.Text = AgentSettings.DexisVolumesPath;
            this.textBoxApplicationPathSidexis.Text = AgentSettings.SidexisPath;
            this.textBoxSlidaMailboxPath.Text = AgentSettings.SlidaMailboxPath;
            this.textBoxAgentMailboxPath.Text = AgentSettings.AgentMailboxPath;
            this.textBoxSlidaMailboxFile.Text = AgentSettings.SlidaMailboxFile;
            this.textBoxAgentMailboxFile.Text = AgentSettings.AgentMailboxFile;
            this.textBoxCarestreamPatientsPath.Text = AgentSettings.CarestreamPatientsPath;
            this.textBoxVixWinVolumePath.Text = AgentSettings.VixWinVolumesPath;
            this.checkBoxDICOMIgnoreHeader.Checked = AgentSettings.IgnoreInvalidDicomHeader;
            this.checkBoxDICOMCompress.Checked = AgentSettings.CompressVolumes;
            this.checkBoxDICOMCache.Checked = AgentSettings.UseVolumeCache;
            this.textBoxDICOMCache.Text = AgentSettings.VolumeCachePath;
        }

        /// <summary>
        /// Saves all preferences.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ButtonDoneClick(object sender, EventArgs e)
        {
            try
            {
                if (this._dsdWrapper != null)
                {
                    this._dsdWrapper.CloseScanner();
                    this._dsdWrapper.FreeDsd();
                    this._dsdWrapper = null;
                }
            }
            catch
            {
                // ignored
            }
            AgentSettings.EnableSimulationDevices = this.checkBoxEnableSimulation.Checked;
            AgentSettings.ApplyDexisDeviceFilter = this.checkBoxApplyDexisDeviceFilter.Checked;
            AgentSettings.JoyNum = (int) this.numericUpDownJoyNum.Value;
            AgentSettings.UseJoyForGeneric = this.checkBoxGenericJoy.Checked;
            AgentSettings.UseStillForGeneric = this.checkBoxGenericStillPin.Checked;
            AgentSettings.TwainUseBufferedTransfer = this.checkBoxUseBufferedTwain.Checked;
            AgentSettings.ThreeDeeVolumeDownloadDirectory = this.textBoxThreeDeeDownload.Text;
            AgentSettings.DexisUseBinnedCapture = this.checkBoxUseBinnedDexis.Checked;
            AgentSettings.DexisCorrectionFilePath = this.textBoxCorrectionFilePathDexis.Text;
            AgentSettings.HamamatsuCorrectionPath = this.textBoxCorrectionFilePathHamamatsu.Text;
            AgentSettings.HamamatsuGamma = (int) this.numericUpDownGammaHamamatsu.Value;
            AgentSettings.HamamatsuIntegrationTime = (int)this.numericUpDownIntegrationTimeHamamatsu.Value;
            AgentSettings.HamamatsuIncidentThreshold = (int)this.numericUpDownIncidenceThresholdHamamatsu.Value;
            AgentSettings.HamamatsuIntegrationEndThreshold = (int)this.numericUpDownIntegrationEndThresholdHamamatsu.Value;
            AgentSettings.PlanmecaUseBinnedCapture = this.checkBoxUseBinnedPlanmeca.Checked;
            AgentSettings.GeneralSharp = this.textBoxGeneralSharpnessSchick.Text;
            AgentSettings.EndodonticSharp = this.textBoxEndodonticSharpnessSchick.Text;
            AgentSettings.PeriodonticSharp = this.textBoxPeriodonticSharpnessSchick.Text;
            AgentSettings.CariesSharp = this.textBoxCariesSharpnessSchick.Text;
            AgentSettings.HygieneSharp = this.textBoxHygieneSharpnessSchick.Text;
            AgentSettings.UseEdgePro = this.checkBoxEdgeProSchick.Checked;
            AgentSettings.e2vCorrectionPath = this.textBoxCorrectionFilePathE2V.Text;
            AgentSettings.IRayPlutoWorkDirectory = this.textBoxiRayWorkDir.Text;
            AgentSettings.AcuityConfigDirectory = this.textBoxAcuityConfigDir.Text;
            AgentSettings.ScanXGamma = (int)this.numericUpDownGammaScanX.Value;
            AgentSettings.ScanXIntraoralMode = (int)this.numericUpDownIntraoralModeScanX.Value;
            AgentSettings.ScanXPanoramicMode = (int)this.numericUpDownPanoramicModeScanX.Value;
            AgentSettings.ScanXCephalometricMode = (int)this.numericUpDownCephalometricModeScanX.Value;
            AgentSettings.VistaEasyDeviceType = this.textBoxDeviceTypeVistaScan.Text;
            AgentSettings.VistaEasyRegisteredDevice = this.textBoxRegisteredDeviceVistaScan.Text;
            AgentSettings.VistaEasyMirror = this.checkBoxMirrorVistaScan.Checked;
            AgentSettings.VistaEasySendPatientId = this.checkBoxVistaScanSendPatientID.Checked;
            AgentSettings.DexisApplicationPath = this.textBoxApplicationPathDexis.Text;
            AgentSettings.DexisImagesPath = this.textBoxImagesPathDexis.Text;
            AgentSettings.DexisVolumesPath = this.textBoxVolumesPathDexis.Text;
            AgentSettings.SidexisPath = this.textBoxApplicationPathSidexis.Text;
            AgentSettings.SlidaMailboxPath = this.textBoxSlidaMailboxPath.Text;
            AgentSettings.AgentMailboxPath = this.textBoxAgentMailboxPath.Text;
            AgentSettings.SlidaMailboxFile = this.textBoxSlidaMailboxFile.Text;
            AgentSettings.AgentMailboxFile = this.textBoxAgentMailboxFile.Text;
            AgentSettings.CarestreamPatientsPath = this.textBoxCarestreamPatientsPath.Text;
            AgentSettings.VixWinVolumesPath = this.textBoxVixWinVolumePath.Text;
            AgentSettings.IgnoreInvalidDicomHeader = this.checkBoxDICOMIgnoreHeader.Checked;
            AgentSettings.CompressVolumes = this.checkBoxDICOMCompress.Checked;
            AgentSettings.UseVolumeCache = this.checkBoxDICOMCache.Checked;
            AgentSettings.VolumeCachePath = this.textBoxDICOMCache.Text;
            Program.MainForm.UpdateCachePath();
            AgentSettings.SaveIni();
            this.DialogResult = DialogResult.OK;
        }



        /// <summary>
        /// Sets the display options in the device comboboxes.
        /// </summary>
        private void InitializeDeviceComboBoxes()
        {
            var devices = AgentBehavior.Devices.OrderBy(device => SortDeviceName(device.Name)).ToList();
            var twainDevices = TwainBehavior.GetTwainSources().OrderBy(device => device.Name).ToList();
            // Grayscale Devices
            foreach (
                var device in
                    devices.Where(
                        d => d.Categories.Contains("DigitalSensor") || d.Categories.Contains("Panoramic") || d.Categories.Contains("Cephalometric") || d.Categories.Contains("PhosphorPlate")))
            {
                var name = Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap.ContainsKey(device.Name)
                    ? Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap[device.Name]
                    : device.Name;
                this.comboBoxDeviceJpeg.Items.Add(name);
                this.comboBoxDeviceFilter.Items.Add(name);
                this._grayscaleDeviceDictionary.Add(this.comboBoxDeviceJpeg.Items.Count - 1, device);
            }

            foreach (var device in twainDevices.Where(
                d => d.Categories.Contains("DigitalSensor") || d.Categories.Contains("Panoramic") ||
                     d.Categories.Contains("Cephalometric") || d.Categories.Contains("PhosphorPlate")))
            { 
                this.comboBoxDeviceJpeg.Items.Add(device.Name);
                this.comboBoxDeviceFilter.Items.Add(device.Name);
                this._grayscaleDeviceDictionary.Add(this.comboBoxDeviceJpeg.Items.Count - 1, device);
            }
            // ALternate Devices
            foreach (var device in devices.Where(d =>
                d.Name == "GenericIntraoralCamera" || d.Name == "DexisDexcam3" || d.Name == "SoProActeon" ||
                d.Name == "DigitalDocIris"))
            {
                var name = Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap.ContainsKey(device.Name)
                    ? Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap[device.Name]
                    : device.Name;
                this.comboBoxDeviceAlternate.Items.Add(name);
                this._alternateDeviceDictionary.Add(this.comboBoxDeviceAlternate.Items.Count - 1, device);
            }

            // Twain Devices
            foreach (var device in twainDevices)
            {
                this.comboBoxTwainDeviceCategories.Items.Add(device.Name);
                this.comboBoxTwainDeviceRotation.Items.Add(device.Name);
                this._twainDeviceDictionary.Add(this.comboBoxTwainDeviceCategories.Items.Count - 1, device);
            }

            // Rotate Flip categories and types
            this.comboBoxRotateCategory.Items.Add("DigitalSensor");
            this.comboBoxRotateCategory.Items.Add("PhosphorPlate");
            this.comboBoxRotateCategory.Items.Add("Panoramic");
            this.comboBoxRotateCategory.Items.Add("Cephalometric");
            this.comboBoxRotateCategory.Items.Add("IntraoralCamera");
            this.comboBoxRotateFlip.Items.Add("No Rotation");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.RotateNoneFlipNone);
            this.comboBoxRotateFlip.Items.Add("Rotate 90");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate90FlipNone);
            this.comboBoxRotateFlip.Items.Add("Rotate 180");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate180FlipNone);
            this.comboBoxRotateFlip.Items.Add("Rotate 270");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate270FlipNone);
            this.comboBoxRotateFlip.Items.Add("Mirror");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.RotateNoneFlipX);
            this.comboBoxRotateFlip.Items.Add("Rotate 90 + Mirror");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate90FlipX);
            this.comboBoxRotateFlip.Items.Add("Flip");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate180FlipX);
            this.comboBoxRotateFlip.Items.Add("Rotate 90 + Flip");
            this._rotateFlipDictionary.Add(this.comboBoxRotateFlip.Items.Count - 1, System.Drawing.RotateFlipType.Rotate270FlipX);
        }

        private string SortDeviceName(string deviceName)
        {
            if (deviceName.Contains("File"))
            {
                return string.Empty;
            }
            return Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap.ContainsKey(deviceName)
                ? Agent.Common.Behaviors.AgentBehaviorBase.DeviceNameMap[deviceName]
                : deviceName;
        }

        private void checkBoxGenericJoy_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxGenericJoy.Checked)
            {
                this.checkBoxGenericStillPin.Checked = false;
            }
        }

        private void checkBoxGenericStillPin_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBoxGenericStillPin.Checked)
            {
                this.checkBoxGenericJoy.Checked = false;
            }
        }
    }
}
