/*
 * Wizard page where the user names an existing device, enters its network settings and connects to
 * it to read its hardware version and serial number before moving on. Each box starts with gray
 * placeholder text that its Enter, Leave and KeyPress handlers swap in and out. Connect builds a
 * new device object on the wizard, subscribes to its message event and opens it. Replies arrive
 * through MyMessageHandler, are moved onto the UI thread and are handled by MPSeMessageHandler,
 * which enables Next once the serial number arrives. A 60-second timer reports the device as
 * unreachable if that reply never comes, and Back or Next detaches the handlers and disposes the
 * timer.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using SolriDor.Common;
using SolriDor.Filters;
using SolriDor.Product500;
using SolriDor.Wizard.Properties;
using System.Net;
using System.IO;

namespace SolriDor.Wizard
{
    public partial class AddExisting_Step3 : InteriorWizardPage
    {
        public AddExisting_Step3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the page goes active.
        /// </summary>
        /// <returns>True if the page is successfully activated; otherwise, false</returns>
        public override bool OnSetActive()
        {
            // The base page decides first; when it refuses activation, none of the boxes are
            // reset.
            if (!base.OnSetActive())
                return false;

            // Version and serial number are filled only from device replies, so the user cannot
            // edit them.
            textBoxSerialNumber.Enabled = false;
            textBoxVersion.Enabled = false;

            // Each box starts with its placeholder in dark gray. OnWizardNext rejects a name still
            // equal to its placeholder, and the Leave handlers put the same text back when a box
            // is emptied.
            textBoxName.Text = Rules.GetString("GEN_NAME");
            textBoxName.ForeColor = System.Drawing.Color.DarkGray;
            textBoxDescription.Text = Rules.GetString("GEN_DESCRIPTION");
            textBoxDescription.ForeColor = System.Drawing.Color.DarkGray;
            textBoxIPAddress.Text = Rules.GetString("WIZ_IPADDRESS");
            textBoxIPAddress.ForeColor = System.Drawing.Color.DarkGray;
            textBoxSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
            textBoxSubnetMask.ForeColor = System.Drawing.Color.DarkGray;
            textBoxGateway.Text = Rules.GetString("WIZ_GATEWAY");
            textBoxGateway.ForeColor = System.Drawing.Color.DarkGray;

            // With DynamicIP the three address boxes are locked and filled with fixed values, and
            // OnWizardNext skips the subnet and gateway checks. With StaticIP they are editable
            // and checked. Any other connection type leaves their enabled state unchanged.
            if (Wizard.ConnectionType == DeviceConnectionType.DynamicIP)
            {
                textBoxIPAddress.Enabled = false;
                textBoxIPAddress.Text = "192.168.100.190";
                textBoxSubnetMask.Enabled = false;
                textBoxSubnetMask.Text = "255.255.255.0";
                textBoxGateway.Enabled = false;
                textBoxGateway.Text = "0.0.0.0";
            }
            else if (Wizard.ConnectionType == DeviceConnectionType.StaticIP)
            {
                textBoxIPAddress.Enabled = true;
                textBoxSubnetMask.Enabled = true;
                textBoxGateway.Enabled = true;
            }

            // Next stays off until MPSeMessageHandler receives the serial number reply.
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
            // A fresh timer is created on every activation. Only Connect starts it, and its tick
            // after 60000 ms (one minute) reports the device as unreachable.
            discoveryTimer = new Timer();
            discoveryTimer.Interval = 60000;
            discoveryTimer.Tick += new EventHandler(TimerEventProcessor);

            return true;
        }

        /// <summary>
        /// Going back empties every box, detaches device message handlers so late replies no longer
        /// reach this page, and stops and disposes the timer created in OnSetActive.
        /// </summary>
        public override string OnWizardBack()
        {
            textBoxName.Clear();
            textBoxDescription.Clear();
            textBoxIPAddress.Clear();
            textBoxSubnetMask.Clear();
            textBoxGateway.Clear();
            textBoxSerialNumber.Clear();
            textBoxVersion.Clear();
            // Mpse is null when Connect was never pressed, so handlers are removed only when a
            // device was created.
            if (((AddExisting_Device)Wizard).Mpse != null)
                ((AddExisting_Device)Wizard).Mpse.RemoveAllDeviceMessageHandler();
            discoveryTimer.Stop();
            discoveryTimer.Dispose();
            return base.OnWizardBack();
        }

        /// <summary>
        /// Called whenever the user clicks the Next button on the wizard.
        /// </summary>
        /// <returns>Return null to cancel the action; otherwise, move to the next location</returns>
        public override string OnWizardNext()
        {
            // An empty name or the untouched placeholder keeps the page in place, because
            // returning null cancels navigation.
            if (textBoxName.Text.Length <= 0 || textBoxName.Text == Rules.GetString("GEN_NAME"))
            {
                MessageBox.Show(Rules.GetString("DEVICE_ENTER_NAME"), Rules.ApplicationTitle);
                return null;
            }

            // Subnet and gateway go through ValidateAddress only for non-dynamic connections. The
            // address itself was already checked by Connect with IPAddress.TryParse.
            if (Wizard.ConnectionType != DeviceConnectionType.DynamicIP && !ValidateAddress(textBoxSubnetMask.Text))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_SUBNET"), Rules.ApplicationTitle);
                return null;
            }
            if (Wizard.ConnectionType != DeviceConnectionType.DynamicIP && !ValidateAddress(textBoxGateway.Text))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_GATEWAY"), Rules.ApplicationTitle);
                return null;
            }
            ((AddExisting_Device)Wizard).Mpse.Name = textBoxName.Text;
            ((AddExisting_Device)Wizard).Mpse.Description = textBoxDescription.Text;
            ((AddExisting_Device)Wizard).Mpse.UnitNetMask = textBoxSubnetMask.Text;
            ((AddExisting_Device)Wizard).Mpse.UnitAddress = textBoxIPAddress.Text;
            ((AddExisting_Device)Wizard).Mpse.UnitGateway = textBoxGateway.Text;

            ((AddExisting_Device)Wizard).Mpse.RemoveAllDeviceMessageHandler();
            // Handlers were removed just above; stopping and disposing the timer here means no
            // late tick can report the device as unreachable after the page is left.
            discoveryTimer.Stop();
            discoveryTimer.Dispose();

            // Next is enabled only after Connect created Mpse and the serial number arrived, so
            // Mpse exists when the box values above are copied into it.
            return "AddExisting_Step4";
        }

        /// <summary>
        /// Method that will handle the P3 Device Message event
        /// </summary>
        /// <param name="arg">Event arguments, including message result</param>
        public void MyMessageHandler(object sender, DeviceMessageArgs arg)
        {
            // Device events may be raised off the UI thread. Messages with content are forwarded
            // to MPSeMessageHandler, through BeginInvoke when the call came from another thread.
            // BeginInvoke queues the call without waiting, so exceptions thrown inside the
            // forwarded handler are not caught here. Messages with a null SrvMessage are dropped.
            try
            {
                if (arg.SrvMessage != null)
                {
                    if (this.InvokeRequired)
                    {
                        MethodInvoker mi = delegate { MPSeMessageHandler(sender, arg); };
                        BeginInvoke(mi);
                    }
                    else
                        MPSeMessageHandler(sender, arg);
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, including the inner exception when there is one, so
                // the event source never receives them.
                MelraviaTrace.TraceInformation("AddExisting_Step3.MyMessageHandler: " + ex.Message);
                if (ex.InnerException != null)
                    MelraviaTrace.TraceInformation("AddExisting_Step3.MyMessageHandler: " + ex.InnerException);
            }
        }

        /// <summary>
        /// Message Handler for the MPSE device
        /// </summary>
        /// <param name="sender">object reference to send click event</param>
        /// <param name="arg">Contains the server's device message</param>
        public void MPSeMessageHandler(object sender, DeviceMessageArgs arg)
        {
            try
            {
                // A null message goes to the trace in the outer else branch. Image messages are
                // passed over without any change. Both cases still reach the finally block.
                if (arg.SrvMessage != null)
                {
                    // Check for image
                    DeviceMessage message = arg.SrvMessage;
                    if (!message.IsImage)
                    {
                        // Check for response to our command
                        if (message.Command.Equals("STATUS"))
                        {
                            // A STATUS reply whose text contains FAILED means the connection
                            // attempt failed. The page reports the device as unreachable, leaves
                            // Next off and restores both cursors.
                            if (message.Text.Contains("FAILED"))
                            {
                                labelStatus.Text = Common.Rules.GetString("DEVICE_UNREACHABLE");
                                Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                                Wizard.Cursor = Cursors.Default;
                                Cursor = Cursors.Default;
                                return;
                            }
                            // CONNECTED, CONNECTINPROG, INIT and PINGFAILED all leave Next off and
                            // show the same message. NOTPRESENT, and any status not listed, falls
                            // through to the version-reading message.
                            switch (message.Status)
                            {
                                case DeviceStatusType.CONNECTED:
                                    Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                                    labelStatus.Text = Common.Rules.GetString("DEVICE_CANNOT_SELECT");
                                    return;
                                case DeviceStatusType.CONNECTINPROG:
                                    Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                                    labelStatus.Text = Common.Rules.GetString("DEVICE_CANNOT_SELECT");
                                    return;
                                case DeviceStatusType.INIT:
                                    Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                                    labelStatus.Text = Common.Rules.GetString("DEVICE_CANNOT_SELECT");
                                    return;
                                case DeviceStatusType.PINGFAILED:
                                    Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                                    labelStatus.Text = Common.Rules.GetString("DEVICE_CANNOT_SELECT");
                                    return;
                                case DeviceStatusType.NOTPRESENT:
                                    break;
                            }
                            labelStatus.Text = Common.Rules.GetString("DEVICE_CONFIG_VERSION");
                        }
                        // GETPARAM message: ParamName, ParamValue
                        else if (message.Command.Equals("GETPARAM"))
                        {
                            // The version is read from Mpse rather than from the message, so the
                            // device object must already hold it when this reply arrives.
                            if (message.ParamName.Equals("HardwareVersion"))
                            {
                                textBoxVersion.Text = ((AddExisting_Device)Wizard).Mpse.HardwareVersion;
                                labelStatus.Text = Common.Rules.GetString("DEVICE_CONFIG_SERIAL");
                            }
                            else if (message.ParamName.Equals("SerialNumber"))
                            {
                                // The serial reply is the last step. The sensor serial becomes the
                                // device serial number, Next is enabled, and the timer is stopped
                                // so its tick cannot overwrite the status.
                                textBoxSerialNumber.Text = ((AddExisting_Device)Wizard).Mpse.SensorSN;
                                ((AddExisting_Device)Wizard).Mpse.SerialNumber = ((AddExisting_Device)Wizard).Mpse.SensorSN;
                                labelStatus.Text = Common.Rules.GetString("PROMPT_PLZ_CLICK_NEXT");
                                Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next | WizardButton.Cancel);
                                Wizard.Cursor = Cursors.Default;
                                discoveryTimer.Stop();
                            }
                            else
                            {
                                // Other parameters and commands are only traced and the cursor is
                                // restored; the buttons stay as they were.
                                MelraviaTrace.TraceWarning("Step4.MPSeMessageHandler got unprocessing parameter: {0}", message.ParamName);
                                Wizard.Cursor = Cursors.Default;
                            }
                        }
                        else
                        {
                            MelraviaTrace.TraceWarning("Step4.MPSeMessageHandler got unprocessing command: {0}", message.Command);
                            Wizard.Cursor = Cursors.Default;
                        }
                    }
                }
                else
                {
                    MelraviaTrace.TraceInformation("Step4.MPSeMessageHandler got non device message:");
                    Wizard.Cursor = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("Step4.MPSeMessageHandler got exception: ", ex);
                // When Wizard is set, any failure falls back to Back and Cancel with a normal
                // cursor, so the user is not left without buttons after Connect disabled them all.
                if (Wizard != null)
                {
                    Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
                    Wizard.Cursor = Cursors.Default;
                }
            }
            finally
            {
                // Each handled message is disposed here whichever branch ran, threw or returned
                // early, and a full garbage collection is forced after every message.
                if ((arg != null) && (arg.SrvMessage != null))
                    arg.SrvMessage.Dispose();

                System.GC.Collect();
            }
        }

        /// <summary>
        /// An address is required only for non-dynamic connections. Dynamic ones go straight to
        /// connecting with the fixed values set in OnSetActive.
        /// </summary>
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            try
            {
                IPAddress iPAddress;
                if (Wizard.ConnectionType != DeviceConnectionType.DynamicIP && (!IPAddress.TryParse(textBoxIPAddress.Text, out iPAddress)))
                {
                    MessageBox.Show(Rules.GetString("DEVICE_INVALID_IP") + "\n" + Rules.GetString("DEVICE_CONTACT_ADMIN_FOR_HELP"), Rules.ApplicationTitle);
                    return;
                }
                // All buttons are turned off and the wait cursor is shown. Update repaints now so
                // the status text is visible before DeviceOpen runs on this thread.
                Wizard.SetWizardButtons(WizardButton.None);
                labelStatus.Text = Common.Rules.GetString("STATUSMSG_DEVICE_LOOKING");
                Wizard.Cursor = Cursors.WaitCursor;
                Wizard.Update();
                ((AddExisting_Device)Wizard).Mpse = new Product500Device(Wizard);
                ((AddExisting_Device)Wizard).Mpse.Name = textBoxName.Text;
                ((AddExisting_Device)Wizard).Mpse.Description = textBoxDescription.Text;
                ((AddExisting_Device)Wizard).Mpse.UnitNetMask = textBoxSubnetMask.Text;
                ((AddExisting_Device)Wizard).Mpse.UnitAddress = textBoxIPAddress.Text;
                ((AddExisting_Device)Wizard).Mpse.UnitGateway = textBoxGateway.Text;
                ((AddExisting_Device)Wizard).Mpse.DeviceMessageEvent += MyMessageHandler;
                // DeviceOpen's connect step queues the version, serial number and host ID reads.
                ((AddExisting_Device)Wizard).Mpse.DeviceOpen();
                // Each click has already replaced Mpse with a new device that carries the current
                // box values and MyMessageHandler. The timer starts after DeviceOpen returns, and
                // if the serial number reply does not stop it within 60 seconds,
                // TimerEventProcessor reports the device as unreachable.
                discoveryTimer.Start();
            }
            catch (Exception ex)
            {
                // Any failure while creating or opening the device restores Back and Cancel so the
                // user can retry or leave.
                MelraviaTrace.TraceError("Step4 got exception: ", ex);
                Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
            }
        }

        /// <summary>
        /// Stopping first makes the tick fire only once per Connect. The page then reports the
        /// device as unreachable, leaves Next off, restores both cursors and closes the device if
        /// one was created.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            discoveryTimer.Stop();
            labelStatus.Text = Common.Rules.GetString("DEVICE_UNREACHABLE");
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Cancel);
            Wizard.Cursor = Cursors.Default;
            Cursor = Cursors.Default;
            if (((AddExisting_Device)Wizard).Mpse != null)
                ((AddExisting_Device)Wizard).Mpse.DeviceClose();
        }

        private void textBoxName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The devices directory is created when absent so that GetFiles does not fail on first
            // use. A new directory yields no files and so no conflict.
            if (!Directory.Exists(Rules.MelraviaDevicesDirectory))
                Directory.CreateDirectory(Rules.MelraviaDevicesDirectory);
            string[] deviceList = Directory.GetFiles(Rules.MelraviaDevicesDirectory);
            // Every file is loaded as XML (one that is not XML holds no name and is passed over),
            // and each /Configuration/Device/Attribute node whose
            // Name attribute equals the entered text raises a message. The comparison is
            // case-sensitive, several matches show several messages, and leaving the box is
            // blocked.
            foreach (string device in deviceList)
            {
                XmlDocument xmlDocument = Common.XmlManager.CreateXmlDocument();
                try
                {
                    xmlDocument.Load(device);
                }
                catch (XmlException)
                {
                    continue;
                }
                XmlNodeList nodeList = xmlDocument.SelectNodes("/Configuration/Device/Attribute");
                foreach (XmlNode xmlNode in nodeList)
                {
                    if (Common.XmlManager.GetAttributeValue(xmlNode, "Name") != null && Common.XmlManager.GetAttributeValue(xmlNode, "Name").Equals(textBoxName.Text))
                    {
                        MessageBox.Show(Rules.GetString("DEVICE_NAME_IN_USE"), Rules.ApplicationTitle);
                        textBoxName.Focus();
                        e.Cancel = true;
                    }
                }
            }
        }

        public bool ValidateAddress(string address)
        {
            char[] delimiters = new char[] { '.' };
            string[] ipAddress = address.Split(delimiters);
            bool isCorrectAddress = false;
            if (ipAddress.GetUpperBound(0) == 3)
            {
                short part;
                foreach (string s in ipAddress)
                    if (!short.TryParse(s, out part))
                        return false;
                // The four parts are checked in order, and the first one above 255 returns false
                // at once. isCorrectAddress ends true only when the last part passes.
                if (Convert.ToInt16(ipAddress.GetValue(0)) <= 255)
                {
                    isCorrectAddress = true;
                }
                else
                {
                    isCorrectAddress = false;
                    return isCorrectAddress;
                }

                if (Convert.ToInt16(ipAddress.GetValue(1)) <= 255)
                {
                    isCorrectAddress = true;
                }
                else
                {
                    isCorrectAddress = false;
                    return isCorrectAddress;
                }
                if (Convert.ToInt16(ipAddress.GetValue(2)) <= 255)
                {
                    isCorrectAddress = true;
                }
                else
                {
                    isCorrectAddress = false;
                    return isCorrectAddress;
                }
                if (Convert.ToInt16(ipAddress.GetValue(3)) <= 255)
                {
                    isCorrectAddress = true;
                }
                else
                {
                    isCorrectAddress = false;
                    return isCorrectAddress;
                }
            }
            else
            {
                isCorrectAddress = false;
            }
            return isCorrectAddress;
        }

        /// <summary>
        /// Selecting everything on entry lets the first keystroke replace the placeholder. The
        /// description, address, subnet and gateway boxes repeat the same pattern.
        /// </summary>
        private void textBoxName_Enter(object sender, EventArgs e)
        {
            textBoxName.SelectAll();
        }

        /// <summary>
        /// An emptied box gets its gray placeholder back, which OnWizardNext treats the same as no
        /// name.
        /// </summary>
        private void textBoxName_Leave(object sender, EventArgs e)
        {
            if (textBoxName.Text == "")
            {
                textBoxName.Text = Rules.GetString("GEN_NAME");
                textBoxName.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        /// <summary>
        /// Typing switches the text back to the normal window color, so entered text no longer
        /// looks like a placeholder.
        /// </summary>
        private void textBoxName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (textBoxName.SelectedText != null)
                textBoxName.ForeColor = System.Drawing.SystemColors.WindowText;
            else
                textBoxName.Text = Rules.GetString("GEN_NAME");
        }

        /// <summary>
        /// A click also selects everything, so clicking into a box that already has focus still
        /// lets typing replace its contents.
        /// </summary>
        private void textBoxName_Click(object sender, EventArgs e)
        {
            if (textBoxName.Text != null)
                textBoxName.SelectAll();
        }

        private void textBoxDescription_Enter(object sender, EventArgs e)
        {
            textBoxDescription.SelectAll();
        }

        /// <summary>
        /// Description is never checked, so a restored placeholder here is copied into
        /// Mpse.Description by OnWizardNext as it stands.
        /// </summary>
        private void textBoxDescription_Leave(object sender, EventArgs e)
        {
            if (textBoxDescription.Text == "")
            {
                textBoxDescription.Text = Rules.GetString("GEN_DESCRIPTION");
                textBoxDescription.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        private void textBoxDescription_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (textBoxDescription.SelectedText != null)
                textBoxDescription.ForeColor = System.Drawing.SystemColors.WindowText;
            else
                textBoxDescription.Text = Rules.GetString("GEN_DESCRIPTION");
        }

        private void textBoxDescription_Click(object sender, EventArgs e)
        {
            if (textBoxDescription.Text != null)
                textBoxDescription.SelectAll();
        }

        private void textBoxIPAddress_Enter(object sender, EventArgs e)
        {
            textBoxIPAddress.SelectAll();
        }

        /// <summary>
        /// With dynamic connections this box is disabled and cannot take focus, so these handlers
        /// only act on editable static addresses.
        /// </summary>
        private void textBoxIPAddress_Leave(object sender, EventArgs e)
        {
            if (textBoxIPAddress.Text == "")
            {
                textBoxIPAddress.Text = Rules.GetString("WIZ_IPADDRESS");
                textBoxIPAddress.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        private void textBoxIPAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (textBoxIPAddress.SelectedText != null)
                textBoxIPAddress.ForeColor = System.Drawing.SystemColors.WindowText;
            else
                textBoxIPAddress.Text = Rules.GetString("WIZ_IPADDRESS");
        }

        private void textBoxIPAddress_Click(object sender, EventArgs e)
        {
            if (textBoxIPAddress.Text != null)
                textBoxIPAddress.SelectAll();
        }

        private void textBoxSubnetMask_Enter(object sender, EventArgs e)
        {
            textBoxSubnetMask.SelectAll();
        }

        /// <summary>
        /// An emptied subnet box reaches OnWizardNext holding the placeholder rather than empty
        /// text, and that text is what ValidateAddress checks.
        /// </summary>
        private void textBoxSubnetMask_Leave(object sender, EventArgs e)
        {
            if (textBoxSubnetMask.Text == "")
            {
                textBoxSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
                textBoxSubnetMask.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        private void textBoxSubnetMask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (textBoxSubnetMask.SelectedText != null)
                textBoxSubnetMask.ForeColor = System.Drawing.SystemColors.WindowText;
            else
                textBoxSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
        }

        private void textBoxSubnetMask_Click(object sender, EventArgs e)
        {
            if (textBoxSubnetMask.Text != null)
                textBoxSubnetMask.SelectAll();
        }

        private void textBoxGateway_Enter(object sender, EventArgs e)
        {
            textBoxGateway.SelectAll();
        }

        private void textBoxGateway_Leave(object sender, EventArgs e)
        {
            if (textBoxGateway.Text == "")
            {
                textBoxGateway.Text = Rules.GetString("WIZ_GATEWAY");
                textBoxGateway.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        private void textBoxGateway_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (textBoxGateway.SelectedText != null)
                textBoxGateway.ForeColor = System.Drawing.SystemColors.WindowText;
            else
                textBoxGateway.Text = Rules.GetString("WIZ_GATEWAY");
        }

        private void textBoxGateway_Click(object sender, EventArgs e)
        {
            if (textBoxGateway.Text != null)
                textBoxGateway.SelectAll();
        }
    }
}
