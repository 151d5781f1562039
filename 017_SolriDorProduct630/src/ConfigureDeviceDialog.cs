/*
 * Shows and edits the settings of one Product630Device in a modal form. The constructor copies
 * device and DeviceInfo values into the controls. Some handlers keep linked controls in step:
 * trigger mode drives trigger level, and fast transfer drives arm mode. On close,
 * IsAnythingChanged compares the controls with the device, and only if the user agrees does
 * SaveChanges write them back and set ApplyChanges for the caller to read. IsAnythingChanged
 * reports nothing until the form has been activated, so changes made while the constructor fills
 * the controls never count as user edits.
 */
namespace SolriDor.Product630
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using System.Xml.XPath;

    using SolriDor.Common;
    using SolriDor.Filters;

    /// <summary>
    /// Provides a winform dialog for configuring a 630 sensor
    /// </summary>
    public partial class ConfigureDeviceDialog : Form
    {
        /// <summary>
        /// A flag to prevent a dialog from getting populated 
        /// before it is validated and prevent change to configure dialog
        /// due to exernal event.
        /// </summary>
        private bool bConfigValidated;

        /// <summary>
        /// An indicator if the device control changes need to be saved.
        /// </summary>
        public bool ApplyChanges;

        /// <summary>
        /// Stores the active Product630Device for this control
        /// </summary>
        private Product630Device myProduct630;

        /// <summary>
        /// Gets or sets the Product630Device.
        /// </summary>
        private Product630Device MyProduct630
        {
            get { return myProduct630; }
            set { myProduct630 = value; }
        }

        private bool defaultFiltersChanged;

        /// <summary>
        /// Gets or sets the DefaultFiltersChanged.
        /// </summary>
        private bool DefaultFiltersChanged
        {
            set { defaultFiltersChanged = value; }
            get { return defaultFiltersChanged; }
        }
		
        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string DeviceName
        {
            get { return MyProduct630.Name; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureDeviceDialog"/> class.
        /// </summary>
        /// <param name="open_device">Device to be configured. Must be a Product630Device</param>
        public ConfigureDeviceDialog(DeviceBase open_device)
        {
            // The 'as' cast gives null for any other DeviceBase type, so the null check below
            // rejects it before any control is built.
            this.MyProduct630 = open_device as Product630Device;

            if (MyProduct630 == null)
            {
                throw new Exception("This dialog can only configure Product800 Sensors");

            }

            // don't poluate before validated
            bConfigValidated = false;

            ApplyChanges = false;
            InitializeComponent();

           
            // With AdvancedSetup equal to 1 the form is tall enough to show groupBox1 with the
            // advanced trigger and integration options; otherwise it ends just below groupBox2,
            // leaving groupBox1 outside the visible area.
            if (MyProduct630.AdvancedSetup == 1)
                this.Height = groupBox1.Bottom + 40;
            else
                this.Height = groupBox2.Bottom + 34;
         
            #region Resolution pull down
            // If the device does not allow resolution selection, the list stays visible but is
            // disabled, showing the current value read-only.
            if (!MyProduct630.UseResolutionSelection)
            {
                cbResolution.DropDownStyle = ComboBoxStyle.Simple;
                cbResolution.Enabled = false;
            }
            // The designer's resource items are replaced by the device's own display strings, so
            // matching a selection back to a resolution always goes through GetDisplayResolution.
            cbResolution.Items.Clear();

            // display 1x1 or 3x3 since those are the available options.
            cbResolution.Items.Add(MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_1X1));
            cbResolution.Items.Add(MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_3X3));

            // IndexOf returns -1 when the target resolution is neither of the two listed options,
            // and setting SelectedIndex to -1 leaves the list with no selection.
            cbResolution.SelectedIndex = cbResolution.Items.IndexOf(
                                         MyProduct630.GetDisplayResolution((uint)MyProduct630.TargetResolution));
            #endregion


            // User data
            #region user data setting up
            nudXRayTimeout.Minimum = (decimal)MyProduct630.XRayTimeoutMin;  
            // Limits are set before any value is assigned, because a NumericUpDown rejects a value
            // outside its current Minimum and Maximum.
            nudXRayTimeout.Maximum = (decimal)MyProduct630.XRayTimeoutMax;   

            numIntegrationTime.Minimum = (decimal)MyProduct630.IntTimeMin;
            numIntegrationTime.Maximum = (decimal)MyProduct630.IntTimeMax;      
            
            // convert from millis to seconds, within the device's range
            nudXRayTimeout.Value = Math.Max(nudXRayTimeout.Minimum, Math.Min(nudXRayTimeout.Maximum, MyProduct630.DeviceInfo.XRayTimeout / 1000));
            
            // Unlike the timeout, the integration time is not clamped, so a stored value outside
            // IntTimeMin..IntTimeMax makes NumericUpDown throw here.
            numIntegrationTime.Value = (decimal)MyProduct630.DeviceInfo.IntegrationTime;
            cbIntegrationMode.SelectedIndex = MyProduct630.DeviceInfo.IntegrationMode;
            
            lbUSBInterface.Text = MyProduct630.DeviceInfo.ControllerSerialNum;
            // The serial is stored as a hex string and shown both as decimal and in its raw form.
            // For example, "1A" gives "26 (1A)". A string that is not valid hex makes
            // Convert.ToInt32 throw, and the constructor does not catch it.
            lbSensorSerialNumber.Text =
            Convert.ToInt32(MyProduct630.DeviceInfo.SensorSerialNum, 16).ToString() 
                + " (" + MyProduct630.DeviceInfo.SensorSerialNum + ")";
            lbSensType.Text = MyProduct630.DeviceInfo.SensorType;
            lbUSBInterface.Text = MyProduct630.DeviceInfo.USBSpeed;
            lbSensorSize.Text = MyProduct630.DeviceInfo.SensorHeight.ToString() + " x" + 
                MyProduct630.DeviceInfo.SensorWidth.ToString();
            lbFirmwareVersion.Text = MyProduct630.DeviceInfo.FirmwareVersion;
            lbSensType.Text = MyProduct630.DeviceInfo.SensorType;

            // This fires TriggerSetting_Changed. For mode 1 that handler forces cbLevel to index
            // 6, but the level assignment a few lines below runs later and restores the stored
            // level.
            cbTriggerMode.SelectedIndex = MyProduct630.DeviceInfo.TriggerMode;
            if (MyProduct630.DeviceInfo.AutoRearm == false)
                cbRearm.SelectedIndex = 0;
            else cbRearm.SelectedIndex = 1; // 1 is enable Auto Rearm

            // The stored level and gain are matched by their text against the list items. A value
            // not in the list gives -1, and SaveChanges later reads that empty selection as 0.
            cbLevel.SelectedIndex = cbLevel.Items.IndexOf((MyProduct630.DeviceInfo.TriggerLevel).ToString());
            cbGain.SelectedIndex = cbGain.Items.IndexOf((MyProduct630.DeviceInfo.Gain).ToString());
            cbArmMode.SelectedIndex = MyProduct630.DeviceInfo.ArmMode;
            tbDescription.Text = MyProduct630.Description;
            tbDeviceName.Text = MyProduct630.Name;

            if (MyProduct630.DeviceInfo.CalBypass == true)
                this.cbCalBypass.CheckState = CheckState.Checked;
            else
                this.cbCalBypass.CheckState = CheckState.Unchecked;
                
            // This runs after arm mode is set, so a change of check state fires
            // cbFastTransfer_CheckedChanged and overwrites the stored arm mode. Checked gives 1,
            // and unchecked gives 0.
            if (MyProduct630.FastTransfer == true)
                this.cbFastTransfer.CheckState = CheckState.Checked;
            else
                this.cbFastTransfer.CheckState = CheckState.Unchecked;


            tbInfo1.Text = MyProduct630.DeviceInfo.CustField1;
            tbInfo2.Text = MyProduct630.DeviceInfo.CustField2;

            #endregion


            // ApplyChanges is cleared again after all the population, so nothing set during
            // construction counts as an accepted change.
            this.Update();

            // indicator to see if any change to apply
            ApplyChanges = false;
        }

        #region event handlers

        /// <summary>
        /// On Load of the Dialog
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void DeviceConfigureDialog_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Saves changed to the device before termianting the dialog
        /// </summary>
        private void SaveChanges()
        {
            // Fields are written one at a time, so if a line throws, the values written before it
            // stay on the device. The exception is only traced.
            try
            {
                // This only takes effect when the user answers Yes at close; until then the device
                // keeps its old values.
                MyProduct630.Description = tbDescription.Text;
                
                // convert from seconds to millis
                MyProduct630.DeviceInfo.XRayTimeout = (int)nudXRayTimeout.Value*1000;   

                // Resolution
                if (Convert.ToString(cbResolution.SelectedItem) == MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_1X1))
                {
                    MyProduct630.TargetResolution = (uint)SolriDor.Filters.Resolution.R_1X1;
                    MyProduct630.DeviceInfo.Resolution = SolriDor.Filters.Resolution.R_1X1;
                }

                // If the selected text matches neither display string, TargetResolution and
                // DeviceInfo.Resolution keep their earlier values.
                if (Convert.ToString(cbResolution.SelectedItem) == MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_3X3))
                {
                    MyProduct630.TargetResolution = (uint)SolriDor.Filters.Resolution.R_3X3;
                    MyProduct630.DeviceInfo.Resolution = SolriDor.Filters.Resolution.R_3X3;
                }

                MyProduct630.DeviceInfo.IntegrationMode = cbIntegrationMode.SelectedIndex;
                MyProduct630.DeviceInfo.TriggerMode = cbTriggerMode.SelectedIndex;
                MyProduct630.DeviceInfo.IntegrationTime = (int)numIntegrationTime.Value;
                // The level and gain items are numeric strings, so each selection is converted
                // back to the stored integer. A missing selection (null) converts to 0.
                MyProduct630.DeviceInfo.TriggerLevel = Convert.ToInt32(cbLevel.SelectedItem);
                MyProduct630.DeviceInfo.Gain = Convert.ToInt32(cbGain.SelectedItem);
                MyProduct630.DeviceInfo.ArmMode = cbArmMode.SelectedIndex;
                if (cbRearm.SelectedIndex == 0)
                    MyProduct630.DeviceInfo.AutoRearm = false;
                else MyProduct630.DeviceInfo.AutoRearm = true;

                if (this.cbCalBypass.CheckState == CheckState.Checked)
                    MyProduct630.DeviceInfo.CalBypass = true;
                else
                    MyProduct630.DeviceInfo.CalBypass= false;
 
                if (this.cbFastTransfer.CheckState == CheckState.Checked)
                    MyProduct630.FastTransfer = true;
                else
                    MyProduct630.FastTransfer = false;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("ConfigureDeviceDialog.SaveChanges Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Check if anything changes on the Dialog
        /// </summary>
        /// <returns>Return true if anything is changed</returns>
        private bool IsAnythingChanged()
        {
            // Any exception during the comparison is traced and treated as "nothing changed", so
            // the dialog then closes without prompting.
            try
            {
                // bConfigValidated becomes true only in the Activated handler. Before that,
                // changes fired while the constructor fills the controls never count as user
                // edits.
                if (!bConfigValidated) return false;

                if (!tbDescription.Text.Equals(MyProduct630.Description))
                    return true;

                // The device keeps the timeout in milliseconds and the control shows seconds. For
                // example, 90000 ms is compared with a control value of 90.
                if (!nudXRayTimeout.Value.Equals((decimal)(MyProduct630.DeviceInfo.XRayTimeout/1000)))   // convert Xray time from SDK to seconds 
                    return true;

                // A filters dialog confirmed with OK counts as a change even when no control here
                // differs, so closing will still prompt.
                if (DefaultFiltersChanged) return true;

                if (cbResolution.SelectedIndex != MyProduct630.DeviceInfo.BinningMode)
                    return true;

                if (!numIntegrationTime.Value.Equals((decimal)MyProduct630.DeviceInfo.IntegrationTime))
                    return true;

                if (cbIntegrationMode.SelectedIndex != MyProduct630.DeviceInfo.IntegrationMode)
                    return true;

                if (cbTriggerMode.SelectedIndex != MyProduct630.DeviceInfo.TriggerMode)
                    return true;

                if (Convert.ToInt32(cbLevel.SelectedItem) != MyProduct630.DeviceInfo.TriggerLevel)
                    return true;

                if (Convert.ToInt32(cbGain.SelectedItem) != MyProduct630.DeviceInfo.Gain)
                    return true;

                if (cbArmMode.SelectedIndex != MyProduct630.DeviceInfo.ArmMode)
                    return true;

                // The rearm list maps index 0 to AutoRearm false and index 1 to true. This check
                // flags any mismatch in either direction.
                if (cbRearm.SelectedIndex == 0 && MyProduct630.DeviceInfo.AutoRearm == true
                      || cbRearm.SelectedIndex == 1 && MyProduct630.DeviceInfo.AutoRearm == false)
                    return true;

                if (cbCalBypass.CheckState == CheckState.Checked && !MyProduct630.DeviceInfo.CalBypass
                     || cbCalBypass.CheckState == CheckState.Unchecked && MyProduct630.DeviceInfo.CalBypass)
                    return true;

                // Fast Transfer
                if (cbFastTransfer.CheckState == CheckState.Checked && !MyProduct630.FastTransfer
                     || cbFastTransfer.CheckState == CheckState.Unchecked && MyProduct630.FastTransfer)
                    return true;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("ConfigureProduct600.IsAnythingChanged Exception: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Closes the Device Dialog after saving any changes
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Every path ends in Close. Only the Yes answer sets ApplyChanges and writes the
            // control values to the device.
            if (IsAnythingChanged())
            {
                DialogResult Promptresult;

                Promptresult = MessageBox.Show(this,
                                              Rules.GetString("PROMPT_APPLY"),
                                              Rules.ApplicationTitle,
                                              MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Asterisk);
                if (Promptresult == DialogResult.Yes)
                {
                    ApplyChanges = true;
                    SaveChanges();
                    this.Close();
                }
                else if (Promptresult == DialogResult.No)
                {
                    ApplyChanges = false;
                    this.Close();
                }

            }
            else
            {
                // no need to ask
                ApplyChanges = false;
                this.Close();
            }

        }

        /// <summary>
        /// Removes a device from the PC.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // The device's configuration file is ConfigurationFilePath followed by the device
                // name and ".xml".
                string xmlPath = MyProduct630.ConfigurationFilePath + MyProduct630.Name + ".xml";

                Cursor.Current = Cursors.WaitCursor;
                DialogResult pResult;

                pResult = MessageBox.Show(this,
                                           Rules.GetString("PROMPT_REMOVE"),
                                           Rules.ApplicationTitle,
                                           MessageBoxButtons.YesNo,
                                           MessageBoxIcon.Asterisk);
                if (pResult == DialogResult.Yes)
                {
                    // If the file does not exist, nothing is removed and the dialog stays open.
                    if (File.Exists(xmlPath))
                    {
                        File.Delete(xmlPath);

                        // Abort tells the code that opened this dialog that the device's
                        // configuration file was deleted, as opposed to a normal close.
                        this.DialogResult = DialogResult.Abort; 

                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.Fail("DeviceConfigureProduct600.Remove Exception: "
                    + tbDeviceName.Text + " can't be removed: ", ex);
            }

            finally
            {
                // The wait cursor is reset here whether the user declined, the delete succeeded,
                // or an exception was traced.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the exposure and threshold back to default values
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void buttonDefaultAdvOpts_Click(object sender, EventArgs e)
        {
            // This needs 335 to lie within IntTimeMin..IntTimeMax, and later 90 within the timeout
            // limits; otherwise NumericUpDown throws. The defaults are written directly to the
            // device object below, so they stay even if the user later declines to apply.
            this.numIntegrationTime.Value = 335;
            MyProduct630.DeviceInfo.IntegrationMode = 0;
            MyProduct630.DeviceInfo.XRayTimeout = 90*1000;
         
            MyProduct630.XRayTimeout = 300;
            // IsAnythingChanged compares the resolution index with BinningMode. With BinningMode
            // set to 1, the list selection of index 0 made below counts as a change.
            MyProduct630.DeviceInfo.BinningMode = 1;
            MyProduct630.DeviceInfo.Gain = 4;
            MyProduct630.DeviceInfo.IntegrationMode = 2;
            MyProduct630.DeviceInfo.IntegrationTime = 335;
            MyProduct630.DeviceInfo.TriggerLevel = 300;
            MyProduct630.DeviceInfo.TriggerMode = 0;
            MyProduct630.DeviceInfo.AutoRearm = false;

            this.cbRearm.SelectedIndex = 0;
            // The level and gain defaults are set by list position, not by value, so they depend
            // on the item order held in the resources.
            this.cbLevel.SelectedIndex = 7;
            this.cbTriggerMode.SelectedIndex = 0;
            this.cbIntegrationMode.SelectedIndex = 2;
            this.cbGain.SelectedIndex = 4;
            this.cbResolution.SelectedIndex = 0;
            MyProduct630.Resolution = SolriDor.Filters.Resolution.R_3X3;

            this.tbDescription.Text = "VetPro VDX";
            // 90000 ms is divided back to 90 seconds to match what the control shows.
            nudXRayTimeout.Value = (decimal)(MyProduct630.DeviceInfo.XRayTimeout/1000);
            this.Update();
        }

        /// <summary>
        /// Handles numeric input box keys. Only numeric keys are allowed
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void nudXRayTimeout_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits and control keys such as Backspace pass through; every other key is marked
            // handled and dropped.
            if (!((char.IsNumber(e.KeyChar)) || (char.IsControl(e.KeyChar))))
                e.Handled = true;
        }

        /// <summary>
        /// Launches the Filters Setup Dialog
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void buttonDefaultFilters_Click(object sender, EventArgs e)
        {
            try
            {
                // The filters dialog works on the same device object, so its changes take effect
                // on the device without going through SaveChanges.
                FiltersSetupDialog Filters = new FiltersSetupDialog(MyProduct630, false);
                if (DialogResult.OK == Filters.ShowDialog(this))
                {
                    // This flag is never cleared, so after one confirmed filters dialog every
                    // close of this form prompts to apply.
                    DefaultFiltersChanged = true;
                }
            }
            catch (Exception exp)
            {
                MelraviaTrace.TraceError("ConfigureSensorsDialog Exception: " + exp.Message);
            }            
        }

        /// <summary>
        /// Hardware Combo Max Resolution value is changed
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void cbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This writes TargetResolution as soon as the selection changes, including the
            // selection made in the constructor, before the user confirms anything at close.
            if (cbResolution.SelectedItem.ToString() == 
                MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_1X1))
                    MyProduct630.TargetResolution = (uint)SolriDor.Filters.Resolution.R_1X1;

            if (cbResolution.SelectedItem.ToString() == 
                MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_3X3))
                    MyProduct630.TargetResolution = (uint)SolriDor.Filters.Resolution.R_3X3;

            if (cbResolution.SelectedItem.ToString() == 
                MyProduct630.GetDisplayResolution((uint)SolriDor.Filters.Resolution.R_2X2))
                    MyProduct630.TargetResolution = (uint)SolriDor.Filters.Resolution.R_2X2;
        }

        private void Setting_Changed(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Control level specific logic for turning off/on embedded controls
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void TriggerSetting_Changed(object sender, EventArgs e)
        {  
            //External Trigger
            if (cbTriggerMode.SelectedIndex == 1)
            {
                // In external trigger mode the level is fixed at list index 6 and the list is
                // disabled. Any other mode enables the list again without changing the selection.
                cbLevel.Enabled = false;        // trigger level not programmable
                cbLevel.SelectedIndex = 6;
            }
            else
            {
                cbLevel.Enabled = true;
            }
        }

        /// <summary>
        /// Activated runs after the constructor has filled the controls, which is why change
        /// tracking is switched on here and not earlier.
        /// </summary>
        private void ConfigureDeviceDialog_Activated(object sender, EventArgs e)
        {
            // enable configure dialog for its control
            bConfigValidated = true;
        }

        /// <summary>
        /// Checking fast transfer sets arm mode to index 1 and unchecking sets index 0, overwriting
        /// any arm mode the user chose before.
        /// </summary>
        private void cbFastTransfer_CheckedChanged(object sender, EventArgs e)
        {
            if (cbFastTransfer.CheckState == CheckState.Checked)
                cbArmMode.SelectedIndex = 1; // Host
            else
                cbArmMode.SelectedIndex = 0; // Internal

            
        }
        
    }
}
