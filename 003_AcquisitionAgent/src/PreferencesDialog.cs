/*
 * Handles the preferences form's events. Most handlers edit the shared AgentSettings store
 * directly as the user changes a control, usually the IniData sections keyed by trimmed device
 * name. Each settings area has a selector combo. Its SelectedIndexChanged handler looks up a
 * device through one of the index-keyed dictionaries, loads that device's stored values into the
 * dependent controls and enables them. The dependent controls' own handlers then write any edits
 * back. While a selector handler fills its controls it sets _updatingUserInterface, so those
 * write-back handlers skip the values it loads. Other buttons open vendor settings dialogs or
 * launch an external installer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Acquisition_Agent.Properties;

using Agent.Common;
using Agent.Common.Models;

using IniParser.Exceptions;

using Acquisition_Agent.Wrappers.DSD;
using Acquisition_Agent.Wrappers.ITero;
using Acquisition_Agent.Wrappers.Schick;
using Acquisition_Agent.Wrappers.XDR;

namespace Acquisition_Agent
{
    public partial class PreferencesDialog : Form
    {
        #region support for still pin

        private void buttonInstallStill_Click(object sender, EventArgs e)
        {
            // The message is shown modally, so the installer launches only after the user
            // dismisses it.
            MessageBox.Show(Resources.StringInstallStillPin);

            // The checkbox is set before launching and is not reverted later, so it reads checked
            // even if the installer is cancelled or fails.
            checkBoxGenericStillPin.Checked = true;

            // The Verb "runas" asks the shell to start the installer elevated. It only takes
            // effect because UseShellExecute is true. The installer is expected beside the
            // application's own executable.
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                Arguments = "-i -A",
                FileName = Path.Combine(Application.StartupPath, "FilterInstaller.exe"),
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = Application.StartupPath
            };

            try
            {
                // Process.Start returns without waiting for the installer to finish. Launch
                // failures are swallowed by the empty catch, including the exception raised when
                // the user declines elevation, and the user sees nothing.
                Process.Start(processStartInfo);
            }
            catch
            {
            }
        }

        private void buttonRemoveStill_Click(object sender, EventArgs e)
        {
            // Mirrors the install handler: shows a message, clears the checkbox, then launches the
            // same installer elevated with different arguments.
            MessageBox.Show(Resources.StringRemoveStillPin);

            checkBoxGenericStillPin.Checked = false;

            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                Arguments = "-r -u",
                FileName = Path.Combine(Application.StartupPath, "FilterInstaller.exe"),
                UseShellExecute = true,
                Verb = "runas",
                WorkingDirectory = Application.StartupPath
            };

            try
            {
                Process.Start(processStartInfo);
            }
            catch
            {
            }
        }

        #endregion

        #region vendor specific events

        private void ButtonShowLogFilesClick(object sender, EventArgs e)
        {
            // Hands the data folder path to Process.Start, which asks the shell to open it. This
            // handler has no try/catch, so a launch failure propagates.
            Process.Start(AgentSettings.AppDataPath);
        }

        private void buttonCorrectionFilePathDexisBrowse_Click(object sender, EventArgs e)
        {
            // Browse pattern shared by every folder picker below. It starts from the current text
            // only when that text names an existing directory, offers no "new folder" button, and
            // changes the text box only on OK, so Cancel leaves the typed path untouched.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxCorrectionFilePathDexis.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxCorrectionFilePathDexis.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxCorrectionFilePathDexis.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void buttonCorrectionFilePathHamamatsuBrowse_Click(object sender, EventArgs e)
        {
            // Same browse pattern as above, applied to a second correction-file path box.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxCorrectionFilePathHamamatsu.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxCorrectionFilePathHamamatsu.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxCorrectionFilePathHamamatsu.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void buttonCorrectionFilePathE2VBrowse_Click(object sender, EventArgs e)
        {
            // Same browse pattern, applied to a third correction-file path box.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxCorrectionFilePathE2V.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxCorrectionFilePathE2V.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxCorrectionFilePathE2V.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void buttonE2VSettings_Click(object sender, EventArgs e)
        {
            // The sensor settings dialog is shown modally with this form as owner and is disposed
            // when it closes.
            using (e2vSensorSettingsDialog dialog = new e2vSensorSettingsDialog())
            {
                dialog.ShowDialog(this);
            }
        }

        private void buttonXDRSettings_Click(object sender, EventArgs e)
        {
            // The wrapper is initialised before its settings dialog is requested, and the using
            // block disposes it once that dialog returns.
            using (XdrWrapper xdrWrapper = new XdrWrapper())
            {
                xdrWrapper.Initialize();

                xdrWrapper.ShowSettingsDialog();
            }
        }

        private void buttonSchickSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // The acquire control must be created before the properties dialog can be shown.
                // Any exception from construction or either call shows one generic error message,
                // and the wrapper is not kept after the handler ends.
                SchickWrapper schickWrapper = new SchickWrapper();

                schickWrapper.CreateAcquireCtrl();
                schickWrapper.ShowPropertiesDialog();
            }
            catch
            {
                MessageBox.Show(Resources.StringSchickSettingsError);
            }
        }

        private void buttonOptimeSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // An earlier instance stays in _dsdWrapper after its configuration closes. Each
                // click therefore first closes its scanner and frees it before a new one is
                // created, so two instances never stay open at once.
                if (_dsdWrapper != null)
                {
                    _dsdWrapper.CloseScanner();
                    _dsdWrapper.FreeDsd();
                    _dsdWrapper = null;
                }

                _dsdWrapper = new DsdWrapper();

                _dsdWrapper.CreateDsd();
                // This handler and the next differ only in the number passed to OpenScanner and in
                // the error message shown. The new instance stays in _dsdWrapper after this
                // handler returns.
                _dsdWrapper.OpenScanner(4);
                _dsdWrapper.ShowConfiguration();
            }
            catch
            {
                MessageBox.Show(Resources.StringOptimeSettingsError);
            }
        }

        private void buttonOpSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // Same teardown of any instance left by either configuration button before
                // creating a new one.
                if (_dsdWrapper != null)
                {
                    _dsdWrapper.CloseScanner();
                    _dsdWrapper.FreeDsd();
                    _dsdWrapper = null;
                }

                _dsdWrapper = new DsdWrapper();

                _dsdWrapper.CreateDsd();
                _dsdWrapper.OpenScanner(9);
                _dsdWrapper.ShowConfiguration();
            }
            catch
            {
                MessageBox.Show(Resources.StringOp30SettingsError);
            }
        }

        private void buttonITeroSettings_Click(object sender, EventArgs e)
        {
            // Shown modally and disposed on close. The dialog itself decides what gets saved.
            using (ITeroSettingsDialog dialog = new ITeroSettingsDialog())
            {
                dialog.ShowDialog(this);
            }
        }

        #endregion

        #region user interface events

        #region tab twain

        private void comboBoxTwainDeviceCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Sets the guard so the Checked assignments below do not trigger
            // checkBoxTwain_CheckedChanged and write the loaded values straight back.
            _updatingUserInterface = true;

            // With no device selected, the checkboxes are cleared and disabled. The user therefore
            // cannot toggle them, and that keeps checkBoxTwain_CheckedChanged from ever indexing
            // the dictionary with -1.
            if (comboBoxTwainDeviceCategories.SelectedIndex == -1)
            {
                checkBoxDigitalSensorTwain.Checked = false;
                checkBoxPhosphorPlateTwain.Checked = false;
                checkBoxPanoramicTwain.Checked = false;
                checkBoxCephalometricTwain.Checked = false;
                checkBoxIntraoralCameraTwain.Checked = false;
                comboBoxRotateFlip.SelectedIndex = -1;

                checkBoxDigitalSensorTwain.Enabled = false;
                checkBoxPhosphorPlateTwain.Enabled = false;
                checkBoxPanoramicTwain.Enabled = false;
                checkBoxCephalometricTwain.Enabled = false;
                checkBoxIntraoralCameraTwain.Enabled = false;
                comboBoxRotateFlip.Enabled = false;
            }
            else
            {
                // The dictionary is keyed by combo index. The trimmed device name is the ini key
                // under the "Twain Categories" section.
                string deviceName = _twainDeviceDictionary[comboBoxTwainDeviceCategories.SelectedIndex].Name.Trim();

                List<string> settings = new List<string>();

                if ((AgentSettings.IniData.Sections.ContainsSection("Twain Categories")) && (AgentSettings.IniData["Twain Categories"].ContainsKey(deviceName)))
                {
                    // The stored value is a comma list. For example, "DigitalSensor,Panoramic"
                    // checks exactly those two boxes. An empty stored string gives an empty list,
                    // so every box comes up unchecked.
                    settings.AddRange(AgentSettings.IniData["Twain Categories"][deviceName].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    // A device with no entry gets four categories checked by default, with
                    // PhosphorPlate left out. This differs from a saved empty entry, which shows
                    // all boxes unchecked.
                    settings.AddRange(new[] { "Panoramic", "Cephalometric", "DigitalSensor", "IntraoralCamera" });
                }

                checkBoxDigitalSensorTwain.Checked = settings.Contains("DigitalSensor");
                checkBoxPhosphorPlateTwain.Checked = settings.Contains("PhosphorPlate");
                checkBoxPanoramicTwain.Checked = settings.Contains("Panoramic");
                checkBoxCephalometricTwain.Checked = settings.Contains("Cephalometric");
                checkBoxIntraoralCameraTwain.Checked = settings.Contains("IntraoralCamera");

                checkBoxDigitalSensorTwain.Enabled = true;
                checkBoxPhosphorPlateTwain.Enabled = true;
                checkBoxPanoramicTwain.Enabled = true;
                checkBoxCephalometricTwain.Enabled = true;
                checkBoxIntraoralCameraTwain.Enabled = true;
            }

            _updatingUserInterface = false;
        }

        private void checkBoxTwain_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes made while a selector handler is populating the boxes.
            if (_updatingUserInterface)
            {
                return;
            }

            // DigitalSensor and PhosphorPlate are mutually exclusive. Unchecking the other box
            // re-enters this handler without the guard, so that nested call saves an intermediate
            // list. This outer call then overwrites it with the final state.
            if (sender == checkBoxDigitalSensorTwain)
            {
                if (checkBoxDigitalSensorTwain.Checked)
                {
                    checkBoxPhosphorPlateTwain.Checked = false;
                }
            }

            if (sender == checkBoxPhosphorPlateTwain)
            {
                if (checkBoxPhosphorPlateTwain.Checked)
                {
                    checkBoxDigitalSensorTwain.Checked = false;
                }
            }

            // Relies on a device being selected. The boxes are only enabled when the combo index
            // is not -1.
            string deviceName = _twainDeviceDictionary[comboBoxTwainDeviceCategories.SelectedIndex].Name.Trim();

            // The list is rebuilt in a fixed order from all five boxes, not just the one that
            // changed. Unchecking every box stores an empty string, which the loader shows as all
            // unchecked rather than as the defaults.
            List<string> settings = new List<string>();

            if (checkBoxDigitalSensorTwain.Checked)
            {
                settings.Add("DigitalSensor");
            }

            if (checkBoxPhosphorPlateTwain.Checked)
            {
                settings.Add("PhosphorPlate");
            }

            if (checkBoxPanoramicTwain.Checked)
            {
                settings.Add("Panoramic");
            }

            if (checkBoxCephalometricTwain.Checked)
            {
                settings.Add("Cephalometric");
            }

            if (checkBoxIntraoralCameraTwain.Checked)
            {
                settings.Add("IntraoralCamera");
            }

            // Creates the section and key on first use so the assignment below has a target.
            if (!AgentSettings.IniData.Sections.ContainsSection("Twain Categories"))
            {
                AgentSettings.IniData.Sections.AddSection("Twain Categories");
            }

            if (!AgentSettings.IniData["Twain Categories"].ContainsKey(deviceName))
            {
                AgentSettings.IniData["Twain Categories"].AddKey(deviceName);
            }

            AgentSettings.IniData["Twain Categories"][deviceName] = string.Join(",", settings);
        }

        private void comboBoxTwainDeviceRotation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard stops the rotate-category reset below from running its handler.
            _updatingUserInterface = true;

            if (comboBoxTwainDeviceRotation.SelectedIndex == -1)
            {
                // Both branches clear the category and flip selections. A new device always starts
                // with no category chosen, and flips stay disabled until a category is picked.
                comboBoxRotateCategory.SelectedIndex = -1;
                comboBoxRotateFlip.SelectedIndex = -1;
                comboBoxRotateCategory.Enabled = false;
                comboBoxRotateFlip.Enabled = false;
            }
            else
            {
                comboBoxRotateCategory.SelectedIndex = -1;
                comboBoxRotateFlip.SelectedIndex = -1;
                comboBoxRotateCategory.Enabled = true;
                comboBoxRotateFlip.Enabled = false;
            }

            // The category index is already -1 at this point, so clearing the text makes
            // textBoxMicrons_TextChanged return early. If this ran before the category reset, it
            // would remove the new device's stored pixel size.
            textBoxMicrons.Enabled = false;
            textBoxMicrons.Text = string.Empty;

            _updatingUserInterface = false;
        }

        private void comboBoxRotateCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips programmatic resets made by the device-rotation handler.
            if (_updatingUserInterface)
            {
                return;
            }

            _updatingUserInterface = true;

            string deviceName = _twainDeviceDictionary[comboBoxTwainDeviceRotation.SelectedIndex].Name.Trim();
            // For a selected item X, any legacy section "XTwain" is migrated into "XTwainRotation"
            // on first selection. For example, an item Panoramic moves keys from PanoramicTwain to
            // PanoramicTwainRotation.
            string oldVendor = $"{comboBoxRotateCategory.SelectedItem}Twain";
            string newVendor = $"{comboBoxRotateCategory.SelectedItem}TwainRotation";

            if (AgentSettings.IniData.Sections.ContainsSection(oldVendor))
            {
                if (!AgentSettings.IniData.Sections.ContainsSection(newVendor))
                {
                    AgentSettings.IniData.Sections.AddSection(newVendor);
                }

                // Every key is copied and its value assigned, so for a key present in both
                // sections the old section's value wins. The old section is then removed, so the
                // migration runs only once.
                foreach (IniParser.Model.KeyData key in AgentSettings.IniData[oldVendor])
                {
                    AgentSettings.IniData[newVendor].AddKey(key.KeyName);
                    AgentSettings.IniData[newVendor][key.KeyName] = AgentSettings.IniData[oldVendor][key.KeyName];
                }

                AgentSettings.IniData.Sections.RemoveSection(oldVendor);
            }

            if ((AgentSettings.IniData.Sections.ContainsSection(newVendor)) && (AgentSettings.IniData[newVendor].ContainsKey(deviceName)))
            {
                // The stored value must be a RotateFlipType member name, as written by
                // comboBoxRotateFlip_SelectedIndexChanged. Any other text makes Enum.Parse throw,
                // and there is no catch here.
                RotateFlipType rotateFlip = (RotateFlipType)Enum.Parse(typeof(RotateFlipType), AgentSettings.IniData[newVendor][deviceName]);

                // Uses the enum's numeric value as the combo index. The flip combo's items must
                // therefore be listed in RotateFlipType value order.
                comboBoxRotateFlip.SelectedIndex = (int)rotateFlip;
            }
            else
            {
                comboBoxRotateFlip.SelectedIndex = -1;
            }

            // Flips become editable only once both a device and a category are chosen.
            comboBoxRotateFlip.Enabled = true;

            // Pixel size is kept per category in its own "XTwainPixelSize" section, keyed by the
            // same trimmed device name.
            string section = $"{comboBoxRotateCategory.SelectedItem}TwainPixelSize";

            if ((AgentSettings.IniData.Sections.ContainsSection(section)) && (AgentSettings.IniData[section].ContainsKey(deviceName)))
            {
                // textBoxMicrons_TextChanged does not check the guard. Setting the text here
                // writes the same value straight back, and it adds the pixel-size section if it
                // did not exist yet.
                textBoxMicrons.Text = AgentSettings.IniData[section][deviceName];
            }
            else
            {
                textBoxMicrons.Text = string.Empty;
            }

            textBoxMicrons.Enabled = true;

            _updatingUserInterface = false;
        }

        private void comboBoxRotateFlip_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the -1 resets made while loading.
            if (_updatingUserInterface)
            {
                return;
            }

            string deviceName = _twainDeviceDictionary[comboBoxTwainDeviceRotation.SelectedIndex].Name.Trim();
            string category = $"{comboBoxRotateCategory.SelectedItem}TwainRotation";
            // Translates the combo index through _rotateFlipDictionary. The stored string is the
            // enum name, which the category handler parses back with Enum.Parse.
            RotateFlipType rotateFlip = _rotateFlipDictionary[comboBoxRotateFlip.SelectedIndex];

            // Creates the rotation section and key if missing before assigning.
            if (!AgentSettings.IniData.Sections.ContainsSection(category))
            {
                AgentSettings.IniData.Sections.AddSection(category);
            }

            if (!AgentSettings.IniData[category].ContainsKey(deviceName))
            {
                AgentSettings.IniData[category].AddKey(deviceName);
            }

            AgentSettings.IniData[category][deviceName] = rotateFlip.ToString();
        }

        #endregion

        #region tab devices

        private void comboBoxDeviceJpeg_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard keeps the Checked assignment below from writing the loaded value back as a
            // user change.
            _updatingUserInterface = true;

            if (comboBoxDeviceJpeg.SelectedIndex == -1)
            {
                checkBoxUseJpegCompression.Checked = false;
                checkBoxUseJpegCompression.Enabled = false;
            }
            else
            {
                AgentDevice agentDevice = _grayscaleDeviceDictionary[comboBoxDeviceJpeg.SelectedIndex];

                // The device name is passed as stored in the dictionary, without the trimming the
                // TWAIN handlers apply.
                checkBoxUseJpegCompression.Checked = SettingsUtility.ReadJpegSetting(AgentSettings.IniData, agentDevice.Name);
                checkBoxUseJpegCompression.Enabled = true;
            }

            _updatingUserInterface = false;
        }

        private void checkBoxUseJpegCompression_CheckedChanged(object sender, EventArgs e)
        {
            if (_updatingUserInterface)
            {
                return;
            }

            // Safe to index only because the checkbox is disabled whenever no device is selected.
            AgentDevice agentDevice = _grayscaleDeviceDictionary[comboBoxDeviceJpeg.SelectedIndex];

            SettingsUtility.WriteJpegSetting(AgentSettings.IniData, agentDevice.Name, checkBoxUseJpegCompression.Checked);
        }

        private void comboBoxDeviceAlternate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same load pattern as the JPEG selector, but reads from the alternate-device
            // dictionary.
            _updatingUserInterface = true;

            if (comboBoxDeviceAlternate.SelectedIndex == -1)
            {
                checkBoxAlternateButton.Checked = false;
                checkBoxAlternateButton.Enabled = false;
            }
            else
            {
                AgentDevice agentDevice = _alternateDeviceDictionary[comboBoxDeviceAlternate.SelectedIndex];

                // The generic still-pin checkbox state is also passed in, so the value shown here
                // can depend on whether the still pin is marked installed.
                checkBoxAlternateButton.Checked = SettingsUtility.ReadAlternateSetting(AgentSettings.IniData, agentDevice.Name, checkBoxGenericStillPin.Checked);
                checkBoxAlternateButton.Enabled = true;
            }

            _updatingUserInterface = false;
        }

        private void checkBoxAlternateButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_updatingUserInterface)
            {
                return;
            }

            // The checkbox is disabled when no device is selected, so the index here is valid.
            AgentDevice agentDevice = _alternateDeviceDictionary[comboBoxDeviceAlternate.SelectedIndex];

            SettingsUtility.WriteAlternateSetting(AgentSettings.IniData, agentDevice.Name, checkBoxAlternateButton.Checked);
        }

        #endregion

        #region tab filter

        private void comboBoxDeviceFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The guard covers every Checked and Value assignment below, so neither
            // checkBoxFilter_CheckedChanged nor numericUpDownFilter_ValueChanged saves during the
            // load.
            _updatingUserInterface = true;
            if (comboBoxDeviceFilter.SelectedIndex == -1)
            {
                // Update ui.
                checkBoxGammaFilter.Checked = false;
                checkBoxGammaFilter.Enabled = false;
                // With no device selected, the controls are reset to fixed default values and
                // disabled. Assigning Value here raises ValueChanged, but the guard stops it from
                // saving anything.
                numericUpDownGammaFilter.Value = 100;
                numericUpDownGammaFilter.Enabled = false;

                checkBoxPreMedianFilter.Checked = false;
                checkBoxPreMedianFilter.Enabled = false;
                numericUpDownPreMedianRadiusFilter.Value = 3;
                numericUpDownPreMedianRadiusFilter.Enabled = false;

                checkBoxUnsharpFilter.Checked = false;
                checkBoxUnsharpFilter.Enabled = false;
                numericUpDownUnsharpRadiusFilter.Value = 15;
                numericUpDownUnsharpRadiusFilter.Enabled = false;
                numericUpDownUnsharpAmountFilter.Value = 20;
                numericUpDownUnsharpAmountFilter.Enabled = false;

                checkBoxPostMedianFilter.Checked = false;
                checkBoxPostMedianFilter.Enabled = false;
                numericUpDownPostMedianRadiusFilter.Value = 3;
                numericUpDownPostMedianRadiusFilter.Enabled = false;
            }
            else
            {
                AgentDevice agentDevice = _grayscaleDeviceDictionary[comboBoxDeviceFilter.SelectedIndex];

                FilterSettings filterSettings = SettingsUtility.ReadFilterSettings(AgentSettings.IniData, agentDevice.Name);

                // Update ui.
                checkBoxGammaFilter.Checked = filterSettings.ApplyGamma;
                // NumericUpDown.Value throws if the stored number lies outside the control's
                // Minimum–Maximum range.
                numericUpDownGammaFilter.Value = filterSettings.GammaAmount;
                checkBoxGammaFilter.Enabled = true;
                // Each numeric field is editable only while its filter's checkbox is checked.
                numericUpDownGammaFilter.Enabled = checkBoxGammaFilter.Checked;

                checkBoxPreMedianFilter.Checked = filterSettings.ApplyPreMedian;
                numericUpDownPreMedianRadiusFilter.Value = filterSettings.PreMedianRadius;
                checkBoxPreMedianFilter.Enabled = true;
                numericUpDownPreMedianRadiusFilter.Enabled = checkBoxPreMedianFilter.Checked;

                checkBoxUnsharpFilter.Checked = filterSettings.ApplyUnsharpMask;
                numericUpDownUnsharpRadiusFilter.Value = filterSettings.UnsharpMaskRadius;
                numericUpDownUnsharpAmountFilter.Value = filterSettings.UnsharpMaskAmount;
                checkBoxUnsharpFilter.Enabled = true;
                numericUpDownUnsharpRadiusFilter.Enabled = checkBoxUnsharpFilter.Checked;
                numericUpDownUnsharpAmountFilter.Enabled = checkBoxUnsharpFilter.Checked;

                checkBoxPostMedianFilter.Checked = filterSettings.ApplyPostMedian;
                numericUpDownPostMedianRadiusFilter.Value = filterSettings.PostMedianRadius;
                // Post-median is only available while the unsharp mask is enabled. Its checkbox is
                // enabled from the unsharp state, not its own.
                checkBoxPostMedianFilter.Enabled = checkBoxUnsharpFilter.Checked;
                numericUpDownPostMedianRadiusFilter.Enabled = checkBoxPostMedianFilter.Checked;
            }
            _updatingUserInterface = false;
        }

        private void checkBoxFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (_updatingUserInterface)
            {
                return;
            }

            // Turning the unsharp mask off also clears post-median. The guard keeps that nested
            // change from re-entering this handler, and the single save below records both flags.
            if (sender == checkBoxUnsharpFilter)
            {
                if (!checkBoxUnsharpFilter.Checked)
                {
                    _updatingUserInterface = true;
                    checkBoxPostMedianFilter.Checked = false;
                    _updatingUserInterface = false;
                }
            }

            AgentDevice agentDevice = _grayscaleDeviceDictionary[comboBoxDeviceFilter.SelectedIndex];

            // The settings are re-read so the numeric values already stored survive. Only the four
            // Apply flags are replaced from the checkboxes.
            FilterSettings filterSettings = SettingsUtility.ReadFilterSettings(AgentSettings.IniData, agentDevice.Name);

            filterSettings.ApplyGamma = checkBoxGammaFilter.Checked;
            filterSettings.ApplyPreMedian = checkBoxPreMedianFilter.Checked;
            filterSettings.ApplyUnsharpMask = checkBoxUnsharpFilter.Checked;
            filterSettings.ApplyPostMedian = checkBoxPostMedianFilter.Checked;

            SettingsUtility.WriteFilterSettings(AgentSettings.IniData, agentDevice.Name, filterSettings);

            // Enablement is recomputed after saving with the same dependency rules the loader
            // uses.
            numericUpDownGammaFilter.Enabled = checkBoxGammaFilter.Checked;
            numericUpDownPreMedianRadiusFilter.Enabled = checkBoxPreMedianFilter.Checked;
            numericUpDownUnsharpRadiusFilter.Enabled = checkBoxUnsharpFilter.Checked;
            numericUpDownUnsharpAmountFilter.Enabled = checkBoxUnsharpFilter.Checked;
            checkBoxPostMedianFilter.Enabled = checkBoxUnsharpFilter.Checked;
            numericUpDownPostMedianRadiusFilter.Enabled = checkBoxPostMedianFilter.Checked;
        }

        private void numericUpDownFilter_ValueChanged(object sender, EventArgs e)
        {
            if (_updatingUserInterface)
            {
                return;
            }

            // Whichever control raised the event, all five numeric values are read back and saved
            // together. This keeps the stored record consistent with the controls.
            AgentDevice agentDevice = _grayscaleDeviceDictionary[comboBoxDeviceFilter.SelectedIndex];

            FilterSettings filterSettings = SettingsUtility.ReadFilterSettings(AgentSettings.IniData, agentDevice.Name);

            filterSettings.GammaAmount = (int)numericUpDownGammaFilter.Value;
            filterSettings.PreMedianRadius = (int)numericUpDownPreMedianRadiusFilter.Value;
            filterSettings.UnsharpMaskRadius = (int)numericUpDownUnsharpRadiusFilter.Value;
            filterSettings.UnsharpMaskAmount = (int)numericUpDownUnsharpAmountFilter.Value;
            filterSettings.PostMedianRadius = (int)numericUpDownPostMedianRadiusFilter.Value;

            SettingsUtility.WriteFilterSettings(AgentSettings.IniData, agentDevice.Name, filterSettings);
        }

        private void comboBoxSironaDeviceFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the items discards any previous filter selection before the list is
            // refilled for the chosen family.
            comboBoxSironaFilter.Items.Clear();

            switch (comboBoxSironaDeviceFamily.SelectedIndex)
            {
                // Family 0 offers five filter types and family 1 offers four, with no Hygiene
                // entry. Any other index leaves the filter list empty.
                case 0:
                    comboBoxSironaFilter.Items.AddRange(new object[] { "General", "Endodontic", "Periodontic", "Restorative", "Hygiene" });
                    break;
                case 1:
                    comboBoxSironaFilter.Items.AddRange(new object[] { "General", "Endodontic", "Periodontic", "Restorative" });
                    break;
            }

            comboBoxSironaFilter.Enabled = (comboBoxSironaDeviceFamily.SelectedIndex != -1);
            // Sharpness stays disabled until a filter type is chosen for the new family.
            numericUpDownSironaSharpness.Enabled = false;
        }

        private void comboBoxSironaFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedFamilyIndex = comboBoxSironaDeviceFamily.SelectedIndex;

            // Each (family, filter) pair maps to one AgentSettings property. Index pairs with no
            // matching case, including -1, leave the value unchanged.
            switch (selectedFamilyIndex)
            {
                case 0:
                    switch (comboBoxSironaFilter.SelectedIndex)
                    {
                        case 0:
                            // Setting Value raises numericUpDownSironaSharpness_ValueChanged,
                            // which writes the same number back to this property. Both combos
                            // already point at it, so there is no net change.
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaSupremeGeneralSharp;
                            break;
                        case 1:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaSupremeEndodonticSharp;
                            break;
                        case 2:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaSupremePeriodonticSharp;
                            break;
                        case 3:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaSupremeRestorativeSharp;
                            break;
                        case 4:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaSupremeHygieneSharp;
                            break;
                    }
                    break;
                case 1:
                    switch (comboBoxSironaFilter.SelectedIndex)
                    {
                        case 0:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaVelocityGeneralSharp;
                            break;
                        case 1:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaVelocityEndodonticSharp;
                            break;
                        case 2:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaVelocityPeriodonticSharp;
                            break;
                        case 3:
                            numericUpDownSironaSharpness.Value = AgentSettings.SironaVelocityRestorativeSharp;
                            break;
                    }
                    break;
            }

            // Sharpness is editable only once a filter type is selected.
            numericUpDownSironaSharpness.Enabled = (comboBoxSironaFilter.SelectedIndex != -1);
        }

        private void numericUpDownSironaSharpness_ValueChanged(object sender, EventArgs e)
        {
            // Truncates the decimal to int, then stores it in the property matching the current
            // family and filter. This mirrors the mapping used by the loader above.
            int value = (int)numericUpDownSironaSharpness.Value;
            int selectedFamilyIndex = comboBoxSironaDeviceFamily.SelectedIndex;

            // No write happens when either combo is at -1 or the pair has no case. An edit made
            // then is simply not saved.
            switch (selectedFamilyIndex)
            {
                case 0:
                    switch (comboBoxSironaFilter.SelectedIndex)
                    {
                        case 0:
                            AgentSettings.SironaSupremeGeneralSharp = value;
                            break;
                        case 1:
                            AgentSettings.SironaSupremeEndodonticSharp = value;
                            break;
                        case 2:
                            AgentSettings.SironaSupremePeriodonticSharp = value;
                            break;
                        case 3:
                            AgentSettings.SironaSupremeRestorativeSharp = value;
                            break;
                        case 4:
                            AgentSettings.SironaSupremeHygieneSharp = value;
                            break;
                    }
                    break;
                case 1:
                    switch (comboBoxSironaFilter.SelectedIndex)
                    {
                        case 0:
                            AgentSettings.SironaVelocityGeneralSharp = value;
                            break;
                        case 1:
                            AgentSettings.SironaVelocityEndodonticSharp = value;
                            break;
                        case 2:
                            AgentSettings.SironaVelocityPeriodonticSharp = value;
                            break;
                        case 3:
                            AgentSettings.SironaVelocityRestorativeSharp = value;
                            break;
                    }
                    break;
            }
        }

        #endregion

        #region tab miscellaneous

        private void checkBoxDICOMCache_CheckedChanged(object sender, EventArgs e)
        {
            // The cache path and its browse button are usable only while the cache checkbox is
            // checked.
            textBoxDICOMCache.Enabled = checkBoxDICOMCache.Checked;
            buttonDICOMCacheBrowse.Enabled = checkBoxDICOMCache.Checked;
        }

        private void buttonDICOMCacheBrowse_Click(object sender, EventArgs e)
        {
            // Same browse pattern as the other folder pickers: preselect only an existing
            // directory, and update only on OK.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxDICOMCache.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxDICOMCache.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxDICOMCache.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void textBoxMicrons_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits, '.' and backspace (character code 8) get through. Setting Handled drops
            // every other key. Text pasted into the box does not pass through this filter.
            if (!(char.IsDigit(e.KeyChar) || (e.KeyChar == '.') || (e.KeyChar == 8)))
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.')
            {
                // A '.' is refused if the text already has one or is still empty. So "12" then '.'
                // gives "12.", while '.' on an empty box does nothing.
                if ((textBoxMicrons.Text.Contains('.')) || (textBoxMicrons.Text.Length == 0))
                {
                    e.Handled = true;
                }
            }
        }

        private void textBoxMicrons_TextChanged(object sender, EventArgs e)
        {
            // Returns early with no category selected. The device-rotation handler relies on this
            // when it clears the text.
            if (comboBoxRotateCategory.SelectedIndex == -1)
            {
                return;
            }

            string section = $"{comboBoxRotateCategory.SelectedItem}TwainPixelSize";

            if (!AgentSettings.IniData.Sections.ContainsSection(section))
            {
                AgentSettings.IniData.Sections.AddSection(section);
            }

            string deviceName = _twainDeviceDictionary[comboBoxTwainDeviceRotation.SelectedIndex].Name.Trim();
            // Trim('.') removes dots at both ends. For example, "12." is stored as "12", and a
            // text of just "." counts as empty.
            string microns = textBoxMicrons.Text.Trim('.');

            if (string.IsNullOrEmpty(microns))
            {
                // Clearing the box removes the device's pixel-size key instead of storing an empty
                // value.
                AgentSettings.IniData[section].RemoveKey(deviceName);
            }
            else
            {
                AgentSettings.IniData[section][deviceName] = microns;
            }
        }

        #endregion

        #region tab Vendors

        #region iRay

        private void buttoniRayBrowse_Click(object sender, EventArgs e)
        {
            // Same browse pattern, filling the iRay work-directory box.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxiRayWorkDir.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxiRayWorkDir.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxiRayWorkDir.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        #endregion

        private void buttonThreeDeeDownload_Click(object sender, EventArgs e)
        {
            // Same browse pattern, filling the download-folder box.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxThreeDeeDownload.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxThreeDeeDownload.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxThreeDeeDownload.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        #region Acuity

        /// <summary>
        /// Select the folder path for Acquity.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void buttonAcuityBrowse_Click(object sender, EventArgs e)
        {
            // Same browse pattern, filling the configuration-directory box.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (Directory.Exists(textBoxAcuityConfigDir.Text))
                {
                    folderBrowserDialog.SelectedPath = textBoxAcuityConfigDir.Text;
                }

                folderBrowserDialog.ShowNewFolderButton = false;

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxAcuityConfigDir.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        #endregion

        #endregion

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose, not from a
            // finalizer. The base class then releases the form's own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    };
}
