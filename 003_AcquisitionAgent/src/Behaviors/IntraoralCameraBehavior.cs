/*
 * Lets the agent work with intraoral cameras: it finds which video capture device to use and wires
 * the camera's hardware buttons to agent messages. It also shows the camera's tuning property
 * pages on request. OnMessage picks out "BeginAcquisition", "CancelAcquisition" and
 * "TuningComplete" work before passing every message to the base class. The chosen capture device
 * name is kept in _captureDevice and shared by the button setup and the tuning dialog. All UI and
 * button work is marshalled to the main form's thread through Invoke.
 */
using System;
using System.Linq;
using Acquisition_Agent.CameraButtons;
using Acquisition_Agent.DirectShow;
using Acquisition_Agent.Win32;
using Agent.Common;
using Agent.Common.Models;
using WebSocketSharp;
using Resources = Acquisition_Agent.Properties.Resources;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Defines the <see cref="IntraoralCameraBehavior" />
    /// </summary>
    public class IntraoralCameraBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// Defines the _captureDevice
        /// </summary>
        private string _captureDevice;

        /// <summary>
        /// Defines the _cameraButton
        /// </summary>
        private ICameraButton _cameraButton;

        /// <summary>
        /// Defines the _isShowingPropPages
        /// </summary>
        private static bool _isShowingPropPages;

        /// <summary>
        /// The OnClose
        /// </summary>
        /// <param name="e">The e<see cref="CloseEventArgs"/></param>
        protected override void OnClose(CloseEventArgs e)
        {
            // The base close runs first, then any open button handler is released so it stops
            // raising button events.
            base.OnClose(e);
            CloseButtonInterface();
        }

        /// <summary>
        /// The OnMessage
        /// </summary>
        /// <param name="agentMessage">The agentMessage<see cref="AgentMessage"/></param>
        protected override void OnMessage(AgentMessage agentMessage)
        {
            switch (agentMessage.Message)
            {
                case "BeginAcquisition":
                    // The capture device is resolved from the message data before base.OnMessage
                    // runs, so _captureDevice is already set if the base handling goes on to call
                    // BeginAcquisition.
                    DetermineCaptureDevice(agentMessage.Data);
                    break;

                case "CancelAcquisition":
                    CloseButtonInterface();
                    break;

                case "TuneCamera":
                    DoCameraTuning();
                    break;
            }

            // Every message, including the three handled above, is still passed to the base class.
            base.OnMessage(agentMessage);
        }

        /// <summary>
        /// The BeginAcquisition
        /// </summary>
        /// <param name="parameters">The parameters<see cref="AcquisitionParameters"/></param>
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            OpenButtonInterface(parameters);
        }

        /// <summary>
        /// Defines the _useAlternateButtons
        /// </summary>
        private bool _useAlternateButtons;

        /// <summary>
        /// The DetermineCaptureDevice
        /// </summary>
        /// <param name="deviceName">The deviceName<see cref="string"/></param>
        private void DetermineCaptureDevice(string deviceName)
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action<string>(DetermineCaptureDevice), deviceName);
                return;
            }

            var captureDevices = VideoCaptureControl.GetCaptureDeviceNames();

            if (!string.IsNullOrEmpty(deviceName))
            {
                // A device matches when its name is contained in the passed name, e.g. data "USB
                // Camera (front)" picks a listed "USB Camera". The first match wins, and no match
                // sets the field to null. An empty or null name leaves the device from an earlier
                // call in place.
                _captureDevice = captureDevices.FirstOrDefault(deviceName.Contains);
            }

            if (string.IsNullOrEmpty(_captureDevice))
            {
                Program.Logger.LogWarning("Capture device not determined.");
            }
            else
            {
                Program.Logger.LogInfo("Capture device determined: " + _captureDevice);
            }
        }

        /// <summary>
        /// The OpenButtonInterface
        /// </summary>
        /// <param name="parameters">The parameters<see cref="AcquisitionParameters"/></param>
        private void OpenButtonInterface(AcquisitionParameters parameters)
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action<AcquisitionParameters>(OpenButtonInterface), parameters);
                return;
            }

            // Any handler left from an earlier acquisition is closed first, which also resets
            // _cameraButton to null for names that match no case below.
            CloseButtonInterface();
            Program.Logger.LogInfo($"Opening button interface for {parameters.Name}.");

            switch (parameters.Name)
            {
                // The when-guards are tried in order, so with both settings on the joystick is
                // used. With neither, the generic camera has no button handler.
                case "GenericIntraoralCamera" when AgentSettings.UseJoyForGeneric:
                    _cameraButton = new Joystick();
                    break;

                case "GenericIntraoralCamera" when AgentSettings.UseStillForGeneric:
                    _cameraButton = new StillPin();
                    break;

                case "GenericIntraoralCamera":
                    _cameraButton = null;
                    break;

                case "DexisDexcam3":
                    _cameraButton = new Dexcam();
                    break;

                case "SoProActeon":
                    _cameraButton = new Sopro();
                    break;

                case "DigitalDocIris":
                    _cameraButton = new DigiDoc();
                    break;
            }

            // Cameras without a button handler, including names not listed above, simply acquire
            // without hardware buttons.
            if (_cameraButton is null)
            {
                return;
            }

            // The alternate flag is read per camera name from the INI data, with
            // UseStillForGeneric passed as the third argument.
            _useAlternateButtons = SettingsUtility.ReadAlternateSetting(
                AgentSettings.IniData, parameters.Name, AgentSettings.UseStillForGeneric);

            _cameraButton.ButtonOne += ButtonOne;
            _cameraButton.ButtonTwo += ButtonTwo;
            // Handlers are attached before Initialize, so an event raised during start-up is not
            // lost. Initialize gets the device found by DetermineCaptureDevice, which may be null.
            _cameraButton.Initialize(_captureDevice);
        }

        /// <summary>
        /// The CloseButtonInterface
        /// </summary>
        private void CloseButtonInterface()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(CloseButtonInterface));
                return;
            }

            if (_cameraButton is null)
            {
                return;
            }

            Program.Logger.LogInfo("Closing button interface.");
            _cameraButton.Close();
            _cameraButton = null;
        }

        /// <summary>
        /// The ButtonOne
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void ButtonOne(object sender, EventArgs e)
        {
            // With alternate buttons enabled, the physical first button is reported as
            // "ButtonThree" instead of "ButtonOne".
            SendAgentMessage(_useAlternateButtons ? "ButtonThree" : "ButtonOne");
        }

        /// <summary>
        /// The ButtonTwo
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void ButtonTwo(object sender, EventArgs e)
        {
            // Likewise the second button is reported as "ButtonFour" when alternate buttons are
            // enabled.
            SendAgentMessage(_useAlternateButtons ? "ButtonFour" : "ButtonTwo");
        }

        /// <summary>
        /// The DoCameraTuning
        /// </summary>
        private void DoCameraTuning()
        {
            Program.Logger.LogInfo("Showing camera tuning dialog.");
            // The dialog returns its exception instead of throwing, so a failure on the UI thread
            // is reported here through base.Error and not lost inside Invoke.
            var exception = ShowTuningDialog();

            if (exception is null)
            {
                SendAgentMessage("TuningComplete");
            }
            else
            {
                base.Error("An error occurred during camera tuning.", exception);
            }
        }

        /// <summary>
        /// The ShowTuningDialog
        /// </summary>
        /// <returns>The <see cref="Exception"/></returns>
        private Exception ShowTuningDialog()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (Exception)Program.MainForm.Invoke(new Func<Exception>(ShowTuningDialog));
            }

            // The static flag covers all instances. A second request while the pages are open only
            // brings the agent window forward and returns null, which DoCameraTuning then reports
            // as "TuningComplete".
            if (_isShowingPropPages)
            {
                Program.Logger.LogWarning("Tuning dialog already active.");
                ActivateInstance.Activate(Resources.StringAcquisitionAgent, false);
                return null;
            }

            // The exception is returned, not thrown, and becomes the inner error of the tuning
            // failure message.
            if (string.IsNullOrEmpty(_captureDevice))
            {
                return new Exception($"Could not find the passed camera.");
            }

            var videoCapture = new VideoCaptureControl { AddToROT = AgentSettings.AddVideoGraphToROT };
            try
            {
                // The flag is set before the filters are built, so a request that arrives while
                // the modal pages are open is turned away.
                _isShowingPropPages = true;
                videoCapture.InitializeCaptureFilters(_captureDevice);
                // The filter, capture pin and crossbar pages are shown one after another, each
                // owned by the main form. An exception from any of them skips the rest.
                videoCapture.ShowVideoCaptureFilterPropertyPages(Program.MainForm.Handle,
                    Resources.StringPropPageCaption);
                videoCapture.ShowCapturePinPropertyPages(Program.MainForm.Handle, Resources.StringPropPageCaption);
                videoCapture.ShowCrossbarPropertyPages(Program.MainForm.Handle, Resources.StringPropPageCaption);
            }
            catch (Exception exception)
            {
                return exception;
            }
            finally
            {
                // Whether the pages closed normally or threw, the flag is cleared and the capture
                // filters are freed so the device can be opened again.
                _isShowingPropPages = false;
                videoCapture.FreeCaptureFilters();
            }

            return null;
        }
    }
}
