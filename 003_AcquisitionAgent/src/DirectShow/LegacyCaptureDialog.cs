/*
 * Shows a live camera preview in a top-most tool window and collects still frames into a list that
 * other code drains. Once shown, the form opens the saved camera, or the first one listed, builds
 * a capture graph and runs it. Each graph state change then decides which toolbar buttons are
 * enabled. Freeze pauses on the current frame, Capture asks the control for a still of it, and
 * each captured frame is appended to Images before the preview resumes. Closing saves the window
 * bounds and frees the graph and filters, and a lost camera or graph error shows a message and
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Image = SixLabors.ImageSharp.Image;
using Rectangle = System.Drawing.Rectangle;

namespace Acquisition_Agent.DirectShow
{
    public class LegacyCaptureDialog : Form
    {
        #region Fields

        private IContainer components;
        private Panel panelToobar;
        private Button buttonSettings;
        private Button buttonExit;
        private Button buttonDiscard;
        private Button buttonFreezeCapture;
        private VideoCaptureControl videoCaptureControl;
        private Button buttonDevice;

        #endregion Fields

        #region Properties

        /// <summary>
        /// True from the Shown event until FormClosing, so a form that has been constructed but not
        /// yet shown reports false.
        /// </summary>
        public bool FormShown { get; private set; }
        /// <summary>
        /// Captured frames in capture order; the list is created once and never replaced, and this
        /// form's Dispose leaves the images in it undisposed.
        /// </summary>
        public List<Image> Images { get; } = new List<Image>();

        #endregion Properties

        #region Constructors

        public LegacyCaptureDialog()
        {
            // KeyPreview lets the form's KeyPress handler see the F and D keys even while a button
            // or the video control has focus.
            KeyPreview = true;
            InitializeComponent();

            // Saved bounds are reused only if one screen's working area fully contains them. For
            // example, bounds left on a monitor that is no longer attached fall back to centering,
            // and an empty rectangle means none were saved.
            if (AgentSettings.LegacyCaptureBounds != Rectangle.Empty &&
                Screen.AllScreens.Any(s => s.WorkingArea.Contains(AgentSettings.LegacyCaptureBounds)))
            {

                // Manual start position makes the form keep the location carried in the Bounds set
                // next.
                StartPosition = FormStartPosition.Manual;
                Bounds = AgentSettings.LegacyCaptureBounds;
            }
            else
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
        }

        #endregion Constructors

        #region Event Handlers

        private void LegacyCaptureDialog_Shown(object sender, EventArgs e)
        {
            // FormShown is set before the device is opened, so if no camera is found, the Exit
            // click inside TrySelectDevice runs FormClosing, which clears it again.
            FormShown = true;
            TrySelectDevice();
        }

        private void LegacyCaptureDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Bounds are stored for the next dialog before teardown; the graph is freed first,
            // then the capture filters.
            AgentSettings.LegacyCaptureBounds = Bounds;
            videoCaptureControl.FreeGraph();
            videoCaptureControl.FreeCaptureFilters();

            FormShown = false;
        }

        private void LegacyCaptureDialog_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only F and D in either case are handled; any other key returns with Handled left
            // false, so it still reaches the focused control.
            switch (e.KeyChar)
            {
                default:
                    return;
                case 'F':
                case 'f':
                    // PerformClick goes through the button, so the shortcut has no effect while
                    // the button is disabled by the graph-state handler.
                    buttonFreezeCapture.PerformClick();
                    e.Handled = true;
                    break;
                case 'D':
                case 'd':
                    buttonDiscard.PerformClick();
                    e.Handled = true;
                    break;
            }
        }

        private void videoCaptureControl_DeviceLost(object sender, EventArgs e)
        {
            MessageBox.Show("The camera has been unplugged!");
            // Clicking Exit closes the form, and FormClosing then frees the graph and filters.
            buttonExit.PerformClick();
        }

        private void videoCaptureControl_Error(object sender, Exception e)
        {
            MessageBox.Show("An error has occured: " + e.Message);
            buttonExit.PerformClick();
        }

        private void videoCaptureControl_GraphStateChanged(object sender, EventArgs e)
        {
            // Running enables Freeze and Settings, Paused relabels Freeze as Capture and enables
            // Discard, and NoGraph or Stopped disables all three; any other state leaves the
            // buttons untouched.
            switch (videoCaptureControl.GraphState)
            {
                default:
                    return;
                case DsGraphState.NoGraph:
                case DsGraphState.Stopped:
                    buttonFreezeCapture.Text = "Freeze";
                    buttonFreezeCapture.Enabled = false;
                    buttonDiscard.Enabled = false;
                    buttonSettings.Enabled = false;
                    break;
                case DsGraphState.Running:
                    buttonFreezeCapture.Text = "Freeze";
                    buttonFreezeCapture.Enabled = true;
                    buttonDiscard.Enabled = false;
                    buttonSettings.Enabled = true;
                    break;
                case DsGraphState.Paused:
                    buttonFreezeCapture.Text = "Capture";
                    buttonFreezeCapture.Enabled = true;
                    buttonDiscard.Enabled = true;
                    buttonSettings.Enabled = false;
                    break;
            }
        }

        private void videoCaptureControl_StillFrameCaptured(object sender, Image e)
        {
            // The frame stays in Images until LegacyCaptureWrapper.GetImage removes it or
            // FreeDialog disposes it; Run then resumes the preview that Freeze paused.
            Images.Add(e);
            videoCaptureControl.Run();
        }

        private void buttonFreezeCapture_Click(object sender, EventArgs e)
        {
            // The first click while running pauses on the current frame; a second click while
            // paused requests a still of it, which arrives in StillFrameCaptured.
            switch (videoCaptureControl.GraphState)
            {
                case DsGraphState.NoGraph:
                case DsGraphState.Stopped:
                default:
                    return;
                case DsGraphState.Paused:
                    videoCaptureControl.InitiateStillCapture();
                    break;
                case DsGraphState.Running:
                    videoCaptureControl.Pause();
                    break;
            }
        }

        private void buttonDiscard_Click(object sender, EventArgs e)
        {
            // Discard acts only on a paused frame, resuming the preview without storing anything.
            switch (videoCaptureControl.GraphState)
            {
                case DsGraphState.NoGraph:
                case DsGraphState.Stopped:
                case DsGraphState.Running:
                default:
                    return;
                case DsGraphState.Paused:
                    videoCaptureControl.Run();
                    break;
            }
        }

        private void buttonDevice_Click(object sender, EventArgs e)
        {
            // The current graph is released before the picker opens, so the preview stops
            // meanwhile, and the title drops the camera name.
            videoCaptureControl.FreeGraph();
            videoCaptureControl.FreeCaptureFilters();

            Text = "Legacy Video Capture";

            var deviceNames = VideoCaptureControl.GetCaptureDeviceNames();
            using (var dialog = new SelectDeviceDialog())
            {
                dialog.SetDevices(deviceNames, AgentSettings.LegacyCaptureDevice);
                // Cancelling keeps the saved device name. Either way, TrySelectDevice reopens a
                // camera, and an empty selection falls back to the first device.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    AgentSettings.LegacyCaptureDevice = dialog.GetSelectedDevice();
                }
            }

            TrySelectDevice();
        }

        private void buttonSettings_Click(object sender, EventArgs e)
        {
            // Device-specific configuration
            if (videoCaptureControl.HasVideoPreviewPinPropPages)
            {
                videoCaptureControl.ShowPreviewPinPropertyPages(Handle, Properties.Resources.StringPropPageCaption);
            }
            if (videoCaptureControl.HasVideoCapturePinPropPages)
            {
                videoCaptureControl.ShowCapturePinPropertyPages(Handle, Properties.Resources.StringPropPageCaption);
            }
            if (videoCaptureControl.HasCrossbarPropPages)
            {
                videoCaptureControl.ShowCrossbarPropertyPages(Handle, Properties.Resources.StringPropPageCaption);
            }
            if (videoCaptureControl.HasVideoCaptureFilterPropPages)
            {
                videoCaptureControl.ShowVideoCaptureFilterPropertyPages(Handle, Properties.Resources.StringPropPageCaption);
            }
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Picks the saved camera if it is still listed, otherwise the first; for example, a saved
        /// name A with devices B and C opens B. It then creates the filters, builds the graph and
        /// runs it, the reverse of the teardown order in FormClosing.
        /// </summary>
        private void TrySelectDevice()
        {
            var deviceNames = VideoCaptureControl.GetCaptureDeviceNames();
            if (deviceNames.Length == 0)
            {
                MessageBox.Show("No cameras were found!");
                buttonExit.PerformClick();
                return;
            }

            var cameraName = deviceNames.Any(d => d == AgentSettings.LegacyCaptureDevice) ? AgentSettings.LegacyCaptureDevice : deviceNames[0];
            Text = "Legacy Video Capture - " + cameraName;

            videoCaptureControl.InitializeCaptureFilters(cameraName);
            videoCaptureControl.InitializeGraph();
            videoCaptureControl.Run();
        }

        /// <summary>
        /// Only designer components are disposed here; the graph is freed in FormClosing, and
        /// captured images remain in Images.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the bottom toolbar and the fill-docked video control and wires every handler
        /// above; the control ignores the still pin and previews from the capture pin.
        /// </summary>
        private void InitializeComponent()
        {
            panelToobar = new Panel();
            buttonDevice = new Button();
            buttonSettings = new Button();
            buttonExit = new Button();
            buttonDiscard = new Button();
            buttonFreezeCapture = new Button();
            videoCaptureControl = new VideoCaptureControl();
            panelToobar.SuspendLayout();
            SuspendLayout();
            // 
            // panelToobar
            // 
            panelToobar.Controls.Add(buttonDevice);
            panelToobar.Controls.Add(buttonSettings);
            panelToobar.Controls.Add(buttonExit);
            panelToobar.Controls.Add(buttonDiscard);
            panelToobar.Controls.Add(buttonFreezeCapture);
            panelToobar.Dock = DockStyle.Bottom;
            panelToobar.Location = new System.Drawing.Point(0, 406);
            panelToobar.Name = "panelToobar";
            panelToobar.Size = new System.Drawing.Size(800, 44);
            panelToobar.TabIndex = 0;
            // 
            // buttonDevice
            // 
            buttonDevice.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonDevice.Location = new System.Drawing.Point(491, 9);
            buttonDevice.Name = "buttonDevice";
            buttonDevice.Size = new System.Drawing.Size(105, 23);
            buttonDevice.TabIndex = 2;
            buttonDevice.Text = "Change Camera";
            buttonDevice.UseVisualStyleBackColor = true;
            buttonDevice.Click += buttonDevice_Click;
            // 
            // buttonSettings
            // 
            buttonSettings.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonSettings.Location = new System.Drawing.Point(602, 9);
            buttonSettings.Name = "buttonSettings";
            buttonSettings.Size = new System.Drawing.Size(105, 23);
            buttonSettings.TabIndex = 3;
            buttonSettings.Text = "Camera Settings";
            buttonSettings.UseVisualStyleBackColor = true;
            buttonSettings.Click += buttonSettings_Click;
            // 
            // buttonExit
            // 
            buttonExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonExit.DialogResult = DialogResult.Cancel;
            buttonExit.Location = new System.Drawing.Point(713, 9);
            buttonExit.Name = "buttonExit";
            buttonExit.Size = new System.Drawing.Size(75, 23);
            buttonExit.TabIndex = 4;
            buttonExit.Text = "Exit";
            buttonExit.UseVisualStyleBackColor = true;
            buttonExit.Click += buttonExit_Click;
            // 
            // buttonDiscard
            // 
            buttonDiscard.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonDiscard.Location = new System.Drawing.Point(93, 9);
            buttonDiscard.Name = "buttonDiscard";
            buttonDiscard.Size = new System.Drawing.Size(75, 23);
            buttonDiscard.TabIndex = 1;
            buttonDiscard.Text = "Discard";
            buttonDiscard.UseVisualStyleBackColor = true;
            buttonDiscard.Click += buttonDiscard_Click;
            // 
            // buttonFreezeCapture
            // 
            buttonFreezeCapture.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonFreezeCapture.Location = new System.Drawing.Point(12, 9);
            buttonFreezeCapture.Name = "buttonFreezeCapture";
            buttonFreezeCapture.Size = new System.Drawing.Size(75, 23);
            buttonFreezeCapture.TabIndex = 0;
            buttonFreezeCapture.Text = "Freeze";
            buttonFreezeCapture.UseVisualStyleBackColor = true;
            buttonFreezeCapture.Click += buttonFreezeCapture_Click;
            // 
            // videoCaptureControl
            // 
            videoCaptureControl.AddToROT = false;
            videoCaptureControl.AllowVideoUpSizing = true;
            videoCaptureControl.BackColor = System.Drawing.Color.Black;
            videoCaptureControl.Dock = DockStyle.Fill;
            videoCaptureControl.IgnoreStillPin = true;
            videoCaptureControl.Location = new System.Drawing.Point(0, 0);
            videoCaptureControl.Name = "videoCaptureControl";
            videoCaptureControl.Size = new System.Drawing.Size(800, 406);
            videoCaptureControl.TabIndex = 1;
            videoCaptureControl.UseCapturePinForPreview = true;
            videoCaptureControl.UseVmr9 = true;
            videoCaptureControl.VideoSize = new System.Drawing.Size(0, 0);
            videoCaptureControl.GraphStateChanged += videoCaptureControl_GraphStateChanged;
            videoCaptureControl.DeviceLost += videoCaptureControl_DeviceLost;
            videoCaptureControl.StillFrameCaptured += videoCaptureControl_StillFrameCaptured;
            videoCaptureControl.Error += videoCaptureControl_Error;
            // 
            // LegacyCaptureDialog
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(videoCaptureControl);
            Controls.Add(panelToobar);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LegacyCaptureDialog";
            ShowIcon = false;
            Text = "Legacy Video Capture";
            TopMost = true;
            FormClosing += LegacyCaptureDialog_FormClosing;
            Shown += LegacyCaptureDialog_Shown;
            KeyPress += LegacyCaptureDialog_KeyPress;
            panelToobar.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion Methods
    }
}
