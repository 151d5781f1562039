/*
 * A Windows Forms sample that drives a device through the library: the constructor sets up
 * tracing, creates the library object and subscribes to its device messages, Load fills the device
 * list, and choosing a device opens it and asks for its parameters. Button handlers call thin
 * wrapper methods that return the library's error code and show failures in the status bar. Device
 * messages arrive through DeviceMessageHandler, are posted to the UI thread and handled by
 * OnDeviceMessage, which sets button states, the status light and the property grid, and draws
 * finished images. The RequestParameters flag is shared across these paths: it is set when
 * parameters become stale, and UpdateParameters sends the requests and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using SolriDor;
using SolriDor.Filters;
using System.Threading;
using SolriDor.Common;

namespace Melravia.Sample.Net
{
    public partial class PIEMainForm : Form
    {
        // Data members
        private PIEBaseProperties MainProperties = new PIEBaseProperties();
        /// <summary>
        /// Starts true and is copied from the library after each SelectDevice call. It decides
        /// whether Acquire Image is enabled again after a READY status or a cancel.
        /// </summary>
        private bool IsArmREquired = true;
        /// <summary>
        /// Kept in a field so that the listener created in the constructor stays referenced for the
        /// form's lifetime.
        /// </summary>
        private MelraviaTraceListener traceListener;
        /// <summary>
        /// Stays null if the constructor's library creation throws; Load and FormClosing check for
        /// null before using it.
        /// </summary>
        private MelraviaLibrary LibraryInterface;
        /// <summary>
        /// Name of the device last chosen in the combo box, or "&lt;None&gt;". It starts empty so
        /// the first selection never matches it and is always processed.
        /// </summary>
        private string selectedDevice;
        /// <summary>
        /// Created unsignaled; OnDeviceMessage sets it after every GETPARAM reply, whether or not
        /// the parameter name is recognised.
        /// </summary>
        private ManualResetEvent paramSync = new ManualResetEvent(false);
        /// <summary>
        /// Set when the device's parameters should be read again. UpdateParameters does nothing
        /// while it is false and clears it after sending requests, so each request batch goes out
        /// once.
        /// </summary>
        private bool RequestParameters = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PIEMainForm()
        {
            // Creates the designer controls; every later line in the constructor uses them.
            InitializeComponent();
            // The grid shows MainProperties by reference, so later changes to it appear after
            // propGridDeviceProps.Refresh().
            propGridDeviceProps.SelectedObject = this.MainProperties;
            //Version of the sample app. No version change using sample code
            this.tsVersionLabel.Text = String.Format("Version {0}", System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

            // These names are sent as-is to SendSetParam by pbSet_Click; "<None>" is the entry
            // that makes Set do nothing.
            this.cbSetParam.Items.Add("<None>");
            this.cbSetParam.Items.Add("PatientName");
            this.cbSetParam.Items.Add("ClinicName");
            // Setting the index raises SelectedIndexChanged, whose handler is empty.
            this.cbSetParam.SelectedIndex = 0;

            //Initialize debug trace
            MelraviaTrace.MelraviaTraceSwitch = new System.Diagnostics.TraceSwitch("MelraviaTraceSwitch", "MelraviaTraceSwitch");
            // Tracing is set up before the library is created so that a failure while creating it
            // can still be written with TraceException.
            MelraviaTrace.InitTrace();
            // The listener is created with the file version of the running assembly, the same
            // value shown in tsVersionLabel.
            traceListener = MelraviaTraceListener.CreateInstance(System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion);

            selectedDevice = String.Empty;

            //Initialize Melravia Library
            try
            {
                // If this throws, the exception is traced and LibraryInterface stays null, so the
                // form opens with an empty device list and all device commands disabled.
                this.LibraryInterface = new SolriDor.MelraviaLibrary();
                // Library messages reach the form only through this handler; FormClosing detaches
                // it before the library is disposed.
                this.LibraryInterface.SendDeviceMessageEvent += new EventHandler<DeviceMessageArgs>(DeviceMessageHandler);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Cannot initialize Melravia Library", ex);
            }
        }

        #region Event handlers

        //Main form initialization. Load available device names
        private void PIEMainForm_Load(object sender, EventArgs e)
        {
            // Without a library object there are no devices to list, so the combo box is left
            // empty.
            if (this.LibraryInterface != null)
            {
                LoadDevicesInComboBox();
            }
        }

        //Main form close
        private void PIEMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The wait cursor is left as it is because the form is closing.
            this.Cursor = Cursors.WaitCursor;

            if (this.LibraryInterface != null)
            {
                // Detaching first stops new messages from being posted to a form that is going
                // away while the library shuts down.
                this.LibraryInterface.SendDeviceMessageEvent -= new EventHandler<DeviceMessageArgs>(DeviceMessageHandler);
                LibraryInterface.Dispose();
            }
        }

        //Select one of available devices
        private void cbSelectDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the entry that is already active does nothing, so the device is not
            // reopened and its state is not cleared.
            if (this.cbSelectDevice.SelectedItem.ToString() == this.selectedDevice) return;

            // Every control that depends on a device is cleared or disabled before switching; the
            // next READY status message enables them again.
            this.Cursor = Cursors.WaitCursor;

            //Clean
            this.pImagePanel.BackgroundImage = null;
            // Update forces an immediate repaint, because the selection call below runs on the UI
            // thread and would otherwise delay painting.
            this.pImagePanel.Update();
            this.btnAcquireImage.Enabled = false;
            this.btnCancelAcquisition.Enabled = false;
            this.btnConfigureDevice.Enabled = false;
            this.cbSetParam.Enabled = false;
            this.pbSet.Enabled = false;
            this.pbStatusLight.BackColor = DefaultBackColor;
            this.pbStatusLight.Update();
            // Clears the old device's values so the grid does not show them for the new device.
            this.MainProperties.Reset();
            this.propGridDeviceProps.Refresh();

            //Select device
            this.selectedDevice = this.cbSelectDevice.SelectedItem.ToString();
            // "<None>" closes the current device and leaves every command disabled.
            if (this.selectedDevice == "<None>")
            {
                CloseCurrentDevice();
                this.tsStatusLabel.Text = String.Empty;
            }
            else
            {
                //Select
                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_DEVICE_LOOKING");
                // SelectDevice also copies the library's IsArmRequired into IsArmREquired, which
                // later gates the Acquire Image button.
                MelraviaLibraryErrorCode returnCode = SelectDevice(this.selectedDevice);
                if (returnCode == MelraviaLibraryErrorCode.PLERR_NONE)
                {
                    //Initial parameters
                    UpdateInitialParameters();
                    RequestParameters = true;
                    UpdateParameters();
                    this.propGridDeviceProps.Refresh();
                }
                else
                {
                    // On failure every command stays disabled and selectedDevice still holds the
                    // failed name, so choosing it again is ignored until another entry is chosen.
                    this.tsStatusLabel.Text = String.Format("Selecting of the device failed: {0}", returnCode.ToString());
                }
            }

            this.Cursor = Cursors.Default;
        }

        //Get desired parameters
        private void btnGetParameters_Click(object sender, EventArgs e)
        {
            // Same request path as after selecting a device: the flag is set and consumed
            // immediately rather than waiting for a READY status.
            this.Cursor = Cursors.WaitCursor;

            RequestParameters = true;
            UpdateParameters();
            this.propGridDeviceProps.Refresh();

            this.Cursor = Cursors.Default;
        }

        //Acquire image
        private void btnAcquireImage_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The old image is cleared before the capture command so that a failed acquisition
            // does not leave a stale picture.
            this.pImagePanel.BackgroundImage = null;
            this.pImagePanel.Update();

            // The image itself arrives later as an image message; this call only returns whether
            // the capture command was accepted.
            MelraviaLibraryErrorCode returnCode = SignalAcquisition();
            if (returnCode == MelraviaLibraryErrorCode.PLERR_NONE)
            {
                // While a capture is pending only Cancel stays enabled. A READY status message or
                // a cancel enables the others again.
                this.cbSelectDevice.Enabled = false;
                this.btnAcquireImage.Enabled = false;
                this.btnCancelAcquisition.Enabled = true;
                this.btnConfigureDevice.Enabled = false;
                this.cbSetParam.Enabled = false;
                this.pbSet.Enabled = false;
            }
            else
            {
                this.tsStatusLabel.Text = String.Format("Acquiring failed: {0}", returnCode.ToString());
            }

            this.Cursor = Cursors.Default;
        }

        //Cancel acquisition
        private void btnCancelAcquisition_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The controls below are enabled again whether or not the cancel succeeded, so the
            // form never stays locked.
            MelraviaLibraryErrorCode returnCode = CancelAcquisition();
            if (returnCode == MelraviaLibraryErrorCode.PLERR_NONE)
            {
                // Sleep blocks the UI thread for two seconds; device messages posted with
                // BeginInvoke wait until it returns.
                Thread.Sleep(2000);				//Give the device a chance to wipe memory
            }
            else
            {
                this.tsStatusLabel.Text = String.Format("Canceling acquisition failed: {0}", returnCode.ToString());
            }

            this.cbSelectDevice.Enabled = true;
            // Acquire Image is enabled only when the selected device reported IsArmRequired as
            // true.
            this.btnAcquireImage.Enabled = IsArmREquired;
            this.btnCancelAcquisition.Enabled = false;
            this.btnConfigureDevice.Enabled = true;
            this.cbSetParam.Enabled = true;
            this.pbSet.Enabled = true;

            this.Cursor = Cursors.Default;
        }

        //Send a command to configure currently selected device
        private void btnConfigureDevice_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The library is given this form as the window to work with during configuration.
            MelraviaLibraryErrorCode returnCode = ConfigureCurrentDevice();
            if (returnCode == MelraviaLibraryErrorCode.PLERR_NONE)
            {
                // The parameters requested after configuring are sent only after this two-second
                // pause on the UI thread.
                Thread.Sleep(2000);								//Give the device a chance to wipe memory
                //Get desired parameters
                RequestParameters = true;
                // The flag is consumed immediately, so the requests go out now and the replies
                // update the grid as GETPARAM messages.
                UpdateParameters();
            }
            else
            {
                this.tsStatusLabel.Text = String.Format("Configuring of the device failed: {0}", returnCode.ToString());
            }

            this.Cursor = Cursors.Default;
        }

        //Send a command to reset currently selected device
        private void btnResetDevice_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // Only products "500" and "MPSe" are reset; for any other product the click only
            // toggles the cursor.
            if (this.LibraryInterface.CurrentDevice.Product == "500" ||
                this.LibraryInterface.CurrentDevice.Product == "MPSe")
            {
                MelraviaLibraryErrorCode returnCode = ResetDevice();
                if (returnCode == MelraviaLibraryErrorCode.PLERR_NONE)
                {
                    this.tsStatusLabel.Text = "Device is being reset";
                }
                else
                {
                    this.tsStatusLabel.Text = String.Format("Resetting the device failed: {0}", returnCode.ToString());
                }
            }
            this.Cursor = Cursors.Default;
        }

        //Set param
        private void pbSet_Click(object sender, EventArgs e)
        {
            // "<None>" returns before the cursor changes, so nothing is sent.
            if (this.cbSetParam.SelectedItem.ToString() == "<None>")
                return;

            this.Cursor = Cursors.WaitCursor;

            // The selected item text is the parameter name and the text box value is sent
            // unchanged; a successful set leaves the status text as it is.
            MelraviaLibraryErrorCode returnCode = SetParameter(this.cbSetParam.SelectedItem.ToString(), this.tbParamValue.Text);
            if (returnCode != MelraviaLibraryErrorCode.PLERR_NONE)
            {
                this.tsStatusLabel.Text = String.Format("Setting the parameter failed: {0}", returnCode.ToString());
            }

            this.Cursor = Cursors.Default;
        }

        //Choose parameter
        private void cbSetParam_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Device engine function calls

        //Load devices into combo box
        private void LoadDevicesInComboBox()
        {
            // Rebuilt from scratch on every call, with "<None>" always first at index 0.
            List<string> devices = null;
            this.cbSelectDevice.Items.Clear();
            this.cbSelectDevice.Items.Add("<None>");
            // Selecting index 0 raises cbSelectDevice_SelectedIndexChanged; selectedDevice is
            // still empty at that point, so the "<None>" branch runs and closes any current
            // device.
            this.cbSelectDevice.SelectedIndex = 0;
            try
            {
                // The list is created before the library call; if that call throws, the exception
                // is traced and whatever the list then holds is still added below.
                devices = new List<string>();
                LibraryInterface.LoadDeviceNamesList(ref devices);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Cannot load devices names", ex);
            }
            if (devices.Count > 0)
            {
                foreach (string s in devices)
                {
                    this.cbSelectDevice.Items.Add(s);
                }
            }
        }

        //Connect to the selected device
        private MelraviaLibraryErrorCode SelectDevice(string name)
        {
            // IsArmREquired is read from the library right after every selection attempt,
            // including failed ones.
            MelraviaLibraryErrorCode returnCode = this.LibraryInterface.SelectDevice(name);
            this.IsArmREquired = this.LibraryInterface.IsArmRequired;

            return returnCode;
        }

        //Close compatibility device
        private void CloseCurrentDevice()
        {
            this.LibraryInterface.CurrentDeviceClose();
        }

        //Initial parameters
        private void UpdateInitialParameters()
        {
            // Copies three descriptive fields from the library's current device; it assumes
            // CurrentDevice is set, which holds after a successful SelectDevice.
            this.MainProperties.Name = this.LibraryInterface.CurrentDevice.Name;
            this.MainProperties.Description = this.LibraryInterface.CurrentDevice.Description;
            this.MainProperties.Manufacturer = this.LibraryInterface.CurrentDevice.Manufacture;
        }

        //Update parameters
        private void UpdateParameters()
        {
            // Called after selection, configuration and the Get Parameters button, and on every
            // READY status, so this check is what stops repeated READY heartbeats from sending
            // requests each time.
            if (!this.RequestParameters)
                return;

            // The descriptive fields are refreshed first because a NOT_READY or NOT_INITIALIZED
            // status resets MainProperties.
            UpdateInitialParameters();

            //Request device parameters
            if (this.LibraryInterface.CurrentDevice.Product == "600")
            {
                this.MainProperties.SerialNumber = this.LibraryInterface.CurrentDevice.DeviceSensor.SerialNumber;
            }
            else if (this.LibraryInterface.CurrentDevice.Product == "500" ||
                    this.LibraryInterface.CurrentDevice.Product == "DeviceMPSe")
            {
                // Sent in mixed case; OnDeviceMessage upper-cases reply names, so the reply lands
                // in the "SERIALNUMBER" case and is stored unchanged.
                this.LibraryInterface.SendGetParam("SerialNumber");
            }
            else if (this.LibraryInterface.CurrentDevice.Product == "PAN")
            {
                // Five requests for "PAN"; each reply is handled on its own as a GETPARAM message
                // and fills one property.
                this.LibraryInterface.SendGetParam("SERIALNUMBER");
                this.LibraryInterface.SendGetParam("SENSORTYPE");
                this.LibraryInterface.SendGetParam("PROJECTION");
                this.LibraryInterface.SendGetParam("kV");
                this.LibraryInterface.SendGetParam("mA");
            }
            else if (this.LibraryInterface.CurrentDevice.Product == "630")
            {
                // The "SERIALNUM" reply is read as hexadecimal; for example "1A2B" is stored as
                // "6699".
                this.LibraryInterface.SendGetParam("SERIALNUM");
                this.LibraryInterface.SendGetParam("SENSORTYPE");
            }

            // Cleared for every product, including ones with no requests above, so the next batch
            // needs the flag to be set again.
            RequestParameters = false;
        }

        //Configure compatibility device
        private MelraviaLibraryErrorCode ConfigureCurrentDevice()
        {
            // Passes this form to the library's configuration call; the caller checks the returned
            // code.
            return this.LibraryInterface.ConfigureDevice(this);
        }

        //Capture image from device
        private MelraviaLibraryErrorCode SignalAcquisition()
        {
            // Captures are always requested in 16-bit grey mode, the only mode OnDeviceMessage
            // displays.
            return this.LibraryInterface.SendCapture(ImageMode.IMAGE_MODE_GREY16);
        }

        //Cancel image acquisition
        private MelraviaLibraryErrorCode CancelAcquisition()
        {
            return this.LibraryInterface.SendCancelCapture();
        }

        //Reset device
        private MelraviaLibraryErrorCode ResetDevice()
        {
            return this.LibraryInterface.SendReset();
        }

        //Configure sensor
        private MelraviaLibraryErrorCode ConfigureSensor()
        {
            // Called from OnDeviceMessage when the device reports NO_CALIB_DATA, with this form
            // passed to the library call.
            return this.LibraryInterface.ConfigureDeviceSensors(this);
        }

        //Set some device parameter
        private MelraviaLibraryErrorCode SetParameter(string name, string value)
        {
            return this.LibraryInterface.SendSetParam(name, value);
        }

        //Delegate for getting status messages
        private void DeviceMessageHandler(object sender, DeviceMessageArgs args)
        {
            // Messages with null args or a null SrvMessage are dropped without any UI change.
            MethodInvoker mi = null;
            if ((args != null) && (args.SrvMessage != null))
            {
                if (mi == null)
                {
                    //If you issue a request to update UI or update any parameter, this is NOT carried over to UI thread unless
                    //you SPECIFICALLY request the the msg be called like below
                    mi = new MethodInvoker(delegate
                    {
                        OnDeviceMessage(args.SrvMessage);
                    });
                }
                // BeginInvoke queues OnDeviceMessage on the UI thread and returns at once, so the
                // library's thread is not held while controls are updated. It needs the form's
                // window handle to exist.
                this.BeginInvoke(mi);
            }
        }

        //Display image
        private void DisplayImage(PDSImage image, int offset, bool refresh)
        {
            // Draws a finished image into ImageDisplay. When refresh is true, ImageDisplay is
            // first sized to the aspect ratio of the image inside the bounds of pImagePanel;
            // offset takes extra width from those bounds.
            this.SuspendLayout();

            this.ImageDisplay.SizeMode = PictureBoxSizeMode.Zoom;
            // Show it in the panel
            if (image == null)
            {
                // The null case shows InitialImage and returns before any resizing.
                this.ImageDisplay.BackgroundImage = this.ImageDisplay.InitialImage;
                this.ImageDisplay.Update();
                return;
            }

            // Let us size the picture box to fit the image no matter what
            if (refresh)
            {
                // Both boxes are children of the same panel. With pImagePanel at 251x307 and
                // offset 0, the starting box is 247x303.
                this.ImageDisplay.Size = new Size(this.pImagePanel.Size.Width - 4 - offset, this.pImagePanel.Size.Height - 4);
                this.ImageDisplay.Top = 2;
                this.ImageDisplay.Left = 2;

                // Now we need to determine how to set the image within
                // the borders. Take the smallest of the two and set
                // the other as the factor and apply to it. This backs us into
                // the proper size on the direction we need to shrink/lengthen
                // it.
                if (image.ImageHeight > image.ImageWidth)
                {
                    // Portrait image: height fills the box and width is scaled. A 1000x1500 image
                    // gives a factor of 0.667, a 202x303 box and Left = 284 + (125 - 101) = 308.
                    double dFactor = ((double)image.ImageWidth / (double)image.ImageHeight);				// Normalize it
                    this.ImageDisplay.ClientSize = new Size((int)(ImageDisplay.Size.Height * dFactor), ImageDisplay.Size.Height);
                    this.ImageDisplay.Left = this.pImagePanel.Left + ((this.pImagePanel.Size.Width / 2) - (this.ImageDisplay.ClientSize.Width / 2));
                    this.ImageDisplay.Top = this.pImagePanel.Top + 2;
                }
                else
                {
                    // Landscape or square image: width fills the box and height is scaled. A
                    // 1500x1000 image gives a 247x164 box and Top = 43 + (153 - 82) = 114; a
                    // square image gives 247x247.
                    double dFactor = ((double)image.ImageHeight / (double)image.ImageWidth); // Normalize it
                    this.ImageDisplay.ClientSize = new Size(this.ImageDisplay.Size.Width, (int)(this.ImageDisplay.Size.Width * dFactor));
                    this.ImageDisplay.Top = this.pImagePanel.Top + ((this.pImagePanel.Size.Height / 2) - (this.ImageDisplay.ClientSize.Height / 2));
                    this.ImageDisplay.Left = this.pImagePanel.Left + 2;
                }
            }
            // The converted bitmap is scaled to the box's client size and then disposed; only the
            // scaled copy is kept.
            Bitmap bm = this.CreateBitmapFrom16Bit(image);
            Image previous = this.ImageDisplay.BackgroundImage;
            // set background
            this.ImageDisplay.BackgroundImage = new Bitmap(bm, this.ImageDisplay.ClientSize);
            bm.Dispose();
            // InitialImage is never disposed because the null-image path above shows it again.
            if (previous != null && previous != this.ImageDisplay.InitialImage)
                previous.Dispose();

            this.ImageDisplay.Update();

            // Main update used
            this.ResumeLayout();
        }

        //16-bit grey image to a displayable bitmap: PFImage keeps the high byte of each pixel
        private Bitmap CreateBitmapFrom16Bit(PDSImage image)
        {
            // Converts the image's FilterImage to a 24-bit RGB bitmap; DisplayImage owns the
            // result and disposes it.
            return image.FilterImage.ToBitmap(System.Drawing.Imaging.PixelFormat.Format24bppRgb, 0);
        }

        //device switch helper function
        private void OnDeviceMessage(DeviceMessage message)
        {
            try
            {
                // Messages with IsCorrect false skip all the command handling and only show their
                // text with a red light.
                if (message.IsCorrect)
                {
                    // It is a status message, figure out what the device is up to
                    if (message.Command.Equals("STATUS") ||
                        message.Command.Equals("HEARTBEAT"))
                    {
                        // For STATUS and HEARTBEAT this switch sets control states and
                        // IsDeviceReady; the general status switch further down then sets the
                        // light and the label for every correct message.
                        switch (message.Status)
                        {
                            case DeviceStatusType.DEV_STATUS_READY:
                                {
                                    // READY enables every device command and disables Cancel,
                                    // which also ends the lock set by Acquire Image.
                                    IsDeviceReady = true;

                                    this.cbSelectDevice.Enabled = true;
                                    this.btnAcquireImage.Enabled = this.IsArmREquired;
                                    this.btnCancelAcquisition.Enabled = false;
                                    this.btnConfigureDevice.Enabled = true;
                                    this.cbSetParam.Enabled = true;
                                    this.pbSet.Enabled = true;

                                    break;
                                }
                            // These statuses change IsDeviceReady only and leave the controls as
                            // they are.
                            case DeviceStatusType.DEV_STATUS_CALIBRATING:
                            case DeviceStatusType.DEV_STATUS_DEVICE_CLOSED:
                                {
                                    IsDeviceReady = false;
                                    break;
                                }
                            case DeviceStatusType.DEV_STATUS_BUSY:
                            case DeviceStatusType.DEV_STATUS_PANORAMIC_MODE:
                            case DeviceStatusType.DEV_STATUS_WARMING_UP:
                            case DeviceStatusType.DEV_STATUS_AUTO_EXPOSURE:
                                {
                                    // Cancel is left as it is, so a Cancel button enabled during
                                    // acquisition stays clickable while the device is busy.
                                    this.cbSelectDevice.Enabled = false;
                                    this.btnAcquireImage.Enabled = false;
                                    this.btnConfigureDevice.Enabled = false;
                                    this.cbSetParam.Enabled = false;
                                    this.pbSet.Enabled = false;
                                    break;
                                }
                            case DeviceStatusType.DEV_STATUS_NOT_INITIALIZED:
                            case DeviceStatusType.DEV_STATUS_NOT_READY:
                                {
                                    IsDeviceReady = false;

                                    // The device list stays usable so the user can switch away
                                    // from a device that is not ready.
                                    this.cbSelectDevice.Enabled = true;
                                    this.btnAcquireImage.Enabled = false;
                                    this.btnConfigureDevice.Enabled = false;
                                    this.cbSetParam.Enabled = false;
                                    this.pbSet.Enabled = false;

                                    break;
                                }
                            case DeviceStatusType.DEV_STATUS_NO_CALIB_DATA:
                                {
                                    IsDeviceReady = false;

                                    //Sensor must be configured
                                    MelraviaLibraryErrorCode returnCode = ConfigureSensor();
                                    if (returnCode != MelraviaLibraryErrorCode.PLERR_NONE)
                                    {
                                        this.tsStatusLabel.Text = String.Format("Configuring the sensor failed: {0}", returnCode.ToString());
                                    }
                                    break;
                                }
                        }
                    }
                    else if (message.IsImage)
                    {
                        if (message.IsImageCompleted)
                        {
                            // Image size, type and bit depth are stored before the mode check, so
                            // they are recorded even for modes that are not displayed.
                            this.MainProperties.ImageWidth = message.PdsImage.FilterImage.Size.W.ToString();
                            this.MainProperties.ImageHeight = message.PdsImage.FilterImage.Size.H.ToString();
                            if (message.PdsImage.ImgMode == ImageMode.IMAGE_MODE_GREY16)
                                this.MainProperties.ImageType = "16bit Grey scale";
                            if (message.PdsImage.ImgMode == ImageMode.IMAGE_MODE_GREY8)
                                this.MainProperties.ImageType = "8bit Grey scale";
                            this.MainProperties.BitsPerPixel = message.PdsImage.FilterImage.NumBitsPerPixel.ToString();

                            // Only 16-bit grey images are drawn; RequestParameters is set so that
                            // the next READY status re-reads the device's parameters.
                            if (message.PdsImage.ImgMode == ImageMode.IMAGE_MODE_GREY16)
                            {
                                //Show image
                                DisplayImage(message.PdsImage, 0, true);

                                //Request device parameters
                                RequestParameters = true;
                            }
                            else
                            {
                                this.tsStatusLabel.Text = String.Format(Rules.GetString("IMAGE_UNKNOWN_MODE"), message.PdsImage.ImgMode);
                            }
                            // Returning here skips the status switch and the grid refresh below;
                            // the finally block still disposes the message and collects.
                            return;
                        }
                    }
                    else if (message.Command.Equals("CLOSE"))
                    {
                        // A CLOSE reply changes IsDeviceReady only for the DEVICE_CLOSED status.
                        if (message.Status == DeviceStatusType.DEV_STATUS_DEVICE_CLOSED)
                        {
                            IsDeviceReady = false;
                        }
                    }
                    else if (message.Command.Equals("GETPARAM"))
                    {
                        // Names are upper-cased before matching, so a reply to "kV" matches "KV"
                        // and a reply to "mA" matches "MA". Unknown names are ignored.
                        switch (message.ParamName.ToUpper())
                        {
                            // Parses the value as hexadecimal and stores it in decimal; a value
                            // that is not hex throws and ends up in the catch below.
                            case "SERIALNUM":	//mPS
                                {
                                    this.MainProperties.SerialNumber = System.Convert.ToInt32(message.ParamValue, 16).ToString();
                                    break;
                                }
                            case "SERIALNUMBER":	//PAN
                                {
                                    this.MainProperties.SerialNumber = message.ParamValue;
                                    break;
                                }
                            case "SENSORTYPE":
                                {
                                    this.MainProperties.SensorType = message.ParamValue;
                                    break;
                                }
                            case "PROJECTION":
                                {
                                    this.MainProperties.ProjectionType = message.ParamValue;
                                    break;
                                }
                            case "KV":
                                {
                                    this.MainProperties.Voltage = message.ParamValue;
                                    break;
                                }
                            case "MA":
                                {
                                    this.MainProperties.Current = message.ParamValue;
                                    break;
                                }
                        }

                        //Signal main thread that a parameter received
                        paramSync.Set();
                    }
                    else if (message.Command.Equals("RESET"))
                    {
                        // RESET replies change only IsDeviceReady; any other status leaves it as
                        // it is.
                        switch (message.Status)
                        {
                            case DeviceStatusType.DEV_STATUS_READY:
                                {
                                    IsDeviceReady = true;
                                    break;
                                }
                            case DeviceStatusType.DEV_STATUS_NOT_READY:
                                {
                                    IsDeviceReady = false;
                                    break;
                                }
                        }
                    }

                    //Indicate the device status
                    switch (message.Status)
                    {
                        // Runs for every correct message, not only STATUS ones.
                        case DeviceStatusType.DEV_STATUS_READY:
                            {
                                this.pbStatusLight.BackColor = System.Drawing.Color.Green;
                                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_DEVICE_READY");
                                // Sends the parameter requests that were deferred by setting
                                // RequestParameters, for example after an image or a not-ready
                                // period.
                                UpdateParameters();		//Update parameters if they were requested
                                break;
                            }
                        case DeviceStatusType.DEV_STATUS_CALIBRATING:
                        case DeviceStatusType.DEV_STATUS_BUSY:
                        case DeviceStatusType.DEV_STATUS_PANORAMIC_MODE:
                        case DeviceStatusType.DEV_STATUS_DEVICE_CLOSED:
                        case DeviceStatusType.DEV_STATUS_WARMING_UP:
                        case DeviceStatusType.DEV_STATUS_AUTO_EXPOSURE:
                            {
                                this.pbStatusLight.BackColor = System.Drawing.Color.Yellow;
                                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_DEVICE_BUSY");
                                break;
                            }
                        case DeviceStatusType.DEV_STATUS_NOT_READY:
                            {
                                // RequestParameters is set so that the READY status that follows
                                // fetches fresh values.
                                RequestParameters = true;
                                this.pbStatusLight.BackColor = System.Drawing.Color.Red;
                                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_DEVICE_NOT_READY");
                                // The grid is cleared while the device is not usable; READY
                                // refills it through UpdateParameters.
                                MainProperties.Reset();
                                break;
                            }
                        case DeviceStatusType.DEV_STATUS_NOT_INITIALIZED:
                            {
                                RequestParameters = true;
                                this.pbStatusLight.BackColor = System.Drawing.Color.Red;
                                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_CHECK_DEVICE");
                                MainProperties.Reset();
                                break;
                            }
                        case DeviceStatusType.DEV_STATUS_NO_CALIB_DATA:
                            {
                                this.pbStatusLight.BackColor = System.Drawing.Color.Red;
                                this.tsStatusLabel.Text = Rules.GetString("STATUSMSG_MISSING_CALIB");
                                break;
                            }
                        default:
                            {
                                // Any status not listed above resets the light to the default
                                // control colour.
                                this.pbStatusLight.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                                break;
                            }
                    }
                }
                else
                {
                    // An incorrect message always marks the device not ready and shows the
                    // message's own text.
                    IsDeviceReady = false;
                    this.pbStatusLight.BackColor = System.Drawing.Color.Red;
                    this.tsStatusLabel.Text = message.Text;
                }

                //Refresh light and param grid
                this.pbStatusLight.Update();
                // The status text is recorded for every message that reaches this point, including
                // incorrect ones.
                this.MainProperties.Status = message.Status.ToString();
                this.propGridDeviceProps.Refresh();
            }
            catch (Exception ex)
            {
                // Exceptions from any step, such as a bad hex serial number, are traced and not
                // rethrown, so the UI thread keeps running.
                MelraviaTrace.TraceException("Cannot process a Device message", ex);
            }
            finally
            {
                ///Clean up the object to leave memory footprint in managed code
                message.Dispose();
                // A full garbage collection is forced after every message, heartbeats included,
                // right after the message is disposed.
                GC.Collect();
            }
        }
        #endregion
        /// <summary>
        /// Set only inside OnDeviceMessage: true on a READY status or a READY reset reply, false on
        /// calibrating, closed, not-ready, not-initialized, missing-calibration and incorrect
        /// messages. Busy statuses leave it as it is.
        /// </summary>
        public bool IsDeviceReady { get; set; }
    }
}
