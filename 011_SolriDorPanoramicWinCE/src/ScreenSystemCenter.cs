/*
 * Shows version, calibration and counter values for four system parts on stacked black panels, and
 * lets the user pick which panel is in front. The panel choice comes from the selection control's
 * MouseUp handler, which also updates the title text and the circle indicator. Data collection
 * starts in StartProcedure, which sends a start signal through Service.FireServiceMessage.
 * OnStmServiceMessage then drives the rest: an acknowledgement records the running procedure, each
 * response is written to the label chosen by CurrentDataType, and each completion moves
 * CurrentDataType on and requests the next item until the list is exhausted. CurrentProcedure
 * being NotSet marks that no collection is running, and most incoming messages are ignored in that
 * state.
 */
using System;
using System.Windows.Forms;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// System Center screen
    /// </summary>
    public partial class ScreenSystemCenter : UserControl, IServiceScreen
    {
        #region Enums

        /// <summary>
        /// Selects which panel label the string overload of SetValue writes; each member maps to
        /// exactly one label.
        /// </summary>
        public enum VantageTouchValue
        {
            Version,
            Bootloader,
            OS
        }

        /// <summary>
        /// Selects the workstation label written by the matching SetValue overload.
        /// </summary>
        public enum WorkstationValue
        {
            Version,
            ProtocolVersion
        }

        /// <summary>
        /// Selects the sensor label written by the matching SetValue overload; SetSensorParameters
        /// uses all five members.
        /// </summary>
        public enum SensorValue
        {
            Type,
            SerialNumber,
            Version,
            CalibrationStatus,
            CalibrationTimestamp
        }

        /// <summary>
        /// Selects which controller label the RealTimeParameters overload of SetValue fills.
        /// </summary>
        public enum RealTimeValue
        {
            Version,
            ProtocolVersion
        }

        #endregion

        /// <summary>
        /// The data item currently being requested. StmResponse writes into the label for this
        /// value, and StmComplete increments it, so its numeric position in MaintenanceDataType
        /// decides the request order.
        /// </summary>
        MaintenanceDataType CurrentDataType;
        /// <summary>
        /// NotSet means no collection is running. It is set only when an acknowledgement for
        /// GetDeviceData arrives, and that gates responses, errors, completions and the cancel path
        /// of the close button.
        /// </summary>
        MaintenanceProcedure CurrentProcedure;

        #region constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public ScreenSystemCenter()
        {
            InitializeComponent();
            // The service-only panel stays hidden until OnGetRealTimeData finds that every data
            // item has been requested.
            pnlRTCServiceOnly.Visible = false;
        }

        #endregion
        #region private methods

        /// <summary>
        /// Empties only the controller version and protocol labels, which sit outside the
        /// service-only panel.
        /// </summary>
        private void ClearRealTimeParameters()
        {
            lblRealTimeVersion.Text = string.Empty;            
            lblProtocolVersion.Text = string.Empty;
        }

        /// <summary>
        /// Empties every label inside the service-only panel. Labels left blank are those whose
        /// value has not yet arrived during a new collection.
        /// </summary>
        private void ClearRealTimeData()
        {
            lblNode0Version.Text = string.Empty;
            lblNode1Version.Text = string.Empty;
            lblNode2Version.Text = string.Empty;
            lblNode3Version.Text = string.Empty;
            lblNode4Version.Text = string.Empty;
            lblNode5Version.Text = string.Empty;
            lblNode6Version.Text = string.Empty;
            lblXRayVersion.Text = string.Empty;
            lblRealTimeBootupsCount.Text = "";
            lblTotalExposuresCount.Text = "";
            lblTotalExposuresEnergy.Text = "";
            lblClockCalibration.Text = "";
            lblCalibrationPosition0.Text = "";
            lblCalibrationPosition1.Text = "";
            lblCalibrationPosition2.Text = "";
            lblCalibrationPosition3.Text = "";
            lblCalibrationPosition4.Text = "";
            lblPotentiometerCalibrationPosition0.Text = "";
            lblPotentiometerCalibrationPosition1.Text = "";
            lblPotentiometerCalibrationPosition2.Text = "";
            lblPotentiometerCalibrationPosition3.Text = "";
            lblCollimatorCalibration0.Text = string.Empty;
            lblCollimatorCalibration1.Text = string.Empty;
            lblCollimatorCalibration2.Text = string.Empty;
            lblCollimatorCalibration3.Text = string.Empty;
        }

        /// <summary>
        /// Empties the five sensor value labels and leaves their titles untouched.
        /// </summary>
        private void ClearSensorParameters()
        {
            lblSensorCalibrationTimestamp.Text = string.Empty;
            lblSensorSerialValue.Text = string.Empty;
            lblSensorCalibrationStatusValue.Text = string.Empty;
            lblSensorTypeValue.Text = string.Empty;
            lblSensorVersionValue.Text = string.Empty;
        }

        /// <summary>
        /// Runs when the controller acknowledges a procedure. Old values are cleared first so a new
        /// run never shows figures from a previous one.
        /// </summary>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            ClearRealTimeData();
            switch (procedure)
            {
                case MaintenanceProcedure.GetDeviceData:
                    // Hiding the close button during collection means it only reappears from
                    // FinishProcedure, StmFinished or the end of the data walk.
                    CloseButton.Visible = false;                    
                    Screens.CurrentScreen = PanScreens.HelpScreen;                    
                    break;
            }
            // Update repaints the control at once, so the cleared labels show before the next
            // message is handled.
            this.Update();
        }

        /// <summary>
        /// Both fields are reset before the signal goes out. Any response that arrives before the
        /// acknowledgement is dropped, because CurrentProcedure is still NotSet. The first
        /// StmComplete then moves CurrentDataType one past NotSet.
        /// </summary>
        public void StartProcedure()
        {
            CurrentDataType = MaintenanceDataType.NotSet;
            CurrentProcedure = MaintenanceProcedure.NotSet;
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.GetDeviceData;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.GetDeviceData;
            args.UserAction = StmUserAction.StartProcedure;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Resetting CurrentProcedure makes later response, error and completion messages no-ops.
        /// The service-only panel is hidden again, so partial data is not left on view.
        /// </summary>
        private void FinishProcedure()
        {
            CurrentProcedure = MaintenanceProcedure.NotSet;
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.FinishProcedure;
            args.Procedure = ServiceProcedure.GetDeviceData;
            Service.FireServiceMessage(this, args);
            pnlRTCServiceOnly.Visible = false;
            CloseButton.Visible = true;       
        }

        /// <summary>
        /// Passes the device error code to the service layer as a ShowMessage command for this
        /// procedure. This screen does not display the error itself.
        /// </summary>
        private void ShowErrorMessage(RealTimeError error)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.ShowMessage;
            args.Procedure = ServiceProcedure.GetDeviceData;
            args.DeviceError = error;           
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Writes one controller value into the label that matches the data type. Each case reads a
        /// different field of the parameters, chosen by the value's width. parameters.Value throws
        /// if the nullable is null, in every case except NotSet and types not listed here, which
        /// only repaint.
        /// </summary>
        public void SetValue(MaintenanceDataType type, RealTimeDataParameters? parameters)
        {
            switch (type)
            {
                case MaintenanceDataType.RealTimeVersionParts:
                    // The controller's own version parts go into the Node0 label. With Part1 = 2
                    // and Part2 = 15 the text is "2.15".
                    lblNode0Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node1VersionParts:
                    lblNode1Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node2VersionParts:
                    lblNode2Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node3VersionParts:
                    lblNode3Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node4VersionParts:
                    lblNode4Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node5VersionParts:
                    lblNode5Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.Node6VersionParts:
                    lblNode6Version.Text = string.Format("{0:G}.{1:G}", parameters.Value.Part1, parameters.Value.Part2);
                    break;
                case MaintenanceDataType.XrayVersion:
                    // Unlike the node versions, this uses hex formatting on the two nibble
                    // results. Values 1 and 10 become "1.A".
                    lblXRayVersion.Text = string.Format("{0:X}.{1:X}", parameters.Value.Part1.MajorNibble(), parameters.Value.Part1.MinorNibble());
                    break;
                case MaintenanceDataType.RealTimeBootupsCount:
                    lblRealTimeBootupsCount.Text = string.Format("{0:G}", parameters.Value.UInt32Data);
                    break;
                case MaintenanceDataType.TotalExposuresCount:
                    lblTotalExposuresCount.Text = string.Format("{0:G}", parameters.Value.UInt32Data);
                    break;
                case MaintenanceDataType.TotalExposuresEnergy:
                    lblTotalExposuresEnergy.Text = string.Format("{0:G}", parameters.Value.UInt32Data);                   
                    break;
                case MaintenanceDataType.ClockCalibration:
                    lblClockCalibration.Text = string.Format("{0:G}", parameters.Value.Part1);
                    break;
                case MaintenanceDataType.CalibrationPosition0:
                    lblCalibrationPosition0.Text = string.Format("{0:G}", parameters.Value.Int32Data);
                    break;
                case MaintenanceDataType.CalibrationPosition1:
                    lblCalibrationPosition1.Text = string.Format("{0:G}", parameters.Value.Int32Data);
                    break;
                case MaintenanceDataType.CalibrationPosition2:
                    lblCalibrationPosition2.Text = string.Format("{0:G}", parameters.Value.Int32Data);
                    break;
                case MaintenanceDataType.CalibrationPosition3:
                    lblCalibrationPosition3.Text = string.Format("{0:G}", parameters.Value.Int32Data);
                    break;
                case MaintenanceDataType.CalibrationPosition4:
                    lblCalibrationPosition4.Text = string.Format("{0:G}", parameters.Value.Int32Data);
                    break;
                case MaintenanceDataType.PotentiometerCalibrationPosition0:
                    lblPotentiometerCalibrationPosition0.Text = string.Format("{0:G}", parameters.Value.UInt16Data);
                    break;
                case MaintenanceDataType.PotentiometerCalibrationPosition1:
                    lblPotentiometerCalibrationPosition1.Text = string.Format("{0:G}", parameters.Value.UInt16Data);
                    break;
                case MaintenanceDataType.PotentiometerCalibrationPosition2:
                    lblPotentiometerCalibrationPosition2.Text = string.Format("{0:G}", parameters.Value.UInt16Data);
                    break;
                case MaintenanceDataType.PotentiometerCalibrationPosition3:
                    lblPotentiometerCalibrationPosition3.Text = string.Format("{0:G}", parameters.Value.UInt16Data);
                    break;
                case MaintenanceDataType.CollimatorCalibration0:
                    // The first two collimator values read the 8-bit field and the last two read
                    // the 16-bit field.
                    lblCollimatorCalibration0.Text = string.Format("{0:G}", parameters.Value.Int8Data);
                    break;
                case MaintenanceDataType.CollimatorCalibration1:
                    lblCollimatorCalibration1.Text = string.Format("{0:G}", parameters.Value.Int8Data);
                    break;
                case MaintenanceDataType.CollimatorCalibration2:
                    lblCollimatorCalibration2.Text = string.Format("{0:G}", parameters.Value.Int16Data);
                    break;
                case MaintenanceDataType.CollimatorCalibration3:
                    lblCollimatorCalibration3.Text = string.Format("{0:G}", parameters.Value.Int16Data);
                    break;
                // Reached when no item has been requested yet; nothing is written.
                case MaintenanceDataType.NotSet:
                    break;
            }

            this.Update();
        }

        /// <summary>
        /// Fills the controller version and protocol labels from one parameters record.
        /// parameters.Value throws if the nullable is null. Unlike the sensor and workstation
        /// overloads, this one does not call Update.
        /// </summary>
        public void SetValue(RealTimeValue type, RealTimeParameters? parameters)
        {
            switch (type)
            {
                case RealTimeValue.Version:
                    // The version is split into two nibble results printed in hex. For example, 3
                    // and 12 are shown as "3.C".
                    lblRealTimeVersion.Text = string.Format("{0:X}.{1:X}",
                        parameters.Value.Version.MajorNibble(), parameters.Value.Version.MinorNibble());
                    break;
                case RealTimeValue.ProtocolVersion:
                    lblProtocolVersion.Text = string.Format("{0:G}", parameters.Value.ProtocolVersion);
                    break;
            }
        }

        /// <summary>
        /// Copies the string unchanged into the sensor label chosen by type, then repaints at once.
        /// </summary>
        public void SetValue(SensorValue type, string value)
        {
            switch (type)
            {
                case SensorValue.CalibrationTimestamp:
                    lblSensorCalibrationTimestamp.Text = value;
                    break;
                case SensorValue.SerialNumber:
                    lblSensorSerialValue.Text = value;
                    break;
                case SensorValue.CalibrationStatus:
                    lblSensorCalibrationStatusValue.Text = value;
                    break;
                case SensorValue.Type:
                    lblSensorTypeValue.Text = value;
                    break;
                case SensorValue.Version:
                    lblSensorVersionValue.Text = value;
                    break;
            }
            this.Update();
        }

        /// <summary>
        /// Copies the string into the panel label chosen by type. There is no Update call here, so
        /// the repaint waits for the normal message loop.
        /// </summary>
        public void SetValue(VantageTouchValue type, string value)
        {
            switch (type)
            {
                case VantageTouchValue.Bootloader:
                    lblVantageTouchBootLoader.Text = value;
                    break;
                case VantageTouchValue.OS:
                    lblVantageTouchOS.Text = value;
                    break;
                case VantageTouchValue.Version:
                    lblVantageTouchVersion.Text = value;
                    break;
            }
        }

        /// <summary>
        /// Copies the string into the workstation label chosen by type, then repaints.
        /// </summary>
        public void SetValue(WorkstationValue type, string value)
        {
            switch (type)
            {
                case WorkstationValue.Version:
                    lblWorkstationVersion.Text = value;
                    break;
                case WorkstationValue.ProtocolVersion:
                    lblWorkstationProtocolVersion.Text = value;
                    break;
            }
            this.Update();
        }

        /// <summary>
        /// Demo mode only blanks the sensor values. Passing false leaves whatever is shown in
        /// place.
        /// </summary>
        public void SetDemoMode(bool demo)
        {
            if (demo)
            {
                ClearSensorParameters();
            }
        }

        /// <summary>
        /// Clears first, so a value the call does not produce never survives from an earlier
        /// sensor.
        /// </summary>
        public void SetSensorParameters(SensorParameters parameters)
        {
            ClearSensorParameters();
            SetValue(SensorValue.Type, parameters.Type);
            SetValue(SensorValue.SerialNumber, parameters.SerialNumber);
            // Both firmware versions share one label, joined by " / ". For example, "1.2" and
            // "3.4" give "1.2 / 3.4".
            SetValue(SensorValue.Version, string.Format("{0} / {1}", parameters.FirmwareVersion1, parameters.FirmwareVersion2));
            SetValue(SensorValue.CalibrationStatus, parameters.Calibrated.ToString());
            SetValue(SensorValue.CalibrationTimestamp, parameters.CalibrationTimestamp.ToString());
        }

        public void SetRealTimeParameters(RealTimeParameters parameters)
        {
            // This clears the service-only labels, not the two controller labels, which the next
            // two calls overwrite anyway.
            ClearRealTimeData();
            SetValue(RealTimeValue.Version, parameters);
            SetValue(RealTimeValue.ProtocolVersion, parameters);
        }

        /// <summary>
        /// Requests the next data item, or ends the walk once CurrentDataType has moved past
        /// CollimatorCalibration3.
        /// </summary>
        private void OnGetRealTimeData()
        {
            // The check relies on enum order. Every member up to and including
            // CollimatorCalibration3 is requested in turn. After the response for
            // CollimatorCalibration3 completes, the increment takes the value past it, and the
            // else branch runs.
            if (CurrentDataType <= MaintenanceDataType.CollimatorCalibration3)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.GetDeviceData;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = MaintenanceProcedure.GetRealtimeData;
                args.UserAction = StmUserAction.Next;
                // Tells the controller which item to send; the reply is written to the matching
                // label when it arrives.
                args.Procedure_DataType = CurrentDataType;
                Service.FireServiceMessage(this, args);
            }
            else
            {
                // Collection is over, so the close button returns and the full set of service
                // values becomes visible.
                CloseButton.Visible = true;
                pnlRTCServiceOnly.Visible = true;
            }
        }

        #endregion event handlers

        /// <summary>
        /// While a procedure is running, the button cancels it instead of leaving the screen. The
        /// controller gets a Cancel, the control module gets the finish text, and the screen then
        /// resets itself.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            if (CurrentProcedure != MaintenanceProcedure.NotSet)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.GetDeviceData;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.Cancel;
                Service.FireServiceMessage(this, args);
                // The enum is concatenated by name, producing text of the form
                // "ServiceFinishProcedure=GetDeviceData".
                ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.GetDeviceData);
                FinishProcedure();
                // Returning here keeps the user on this screen after a cancel; only a second press
                // navigates away.
                return;
            }

            // With no procedure running, the button sets the options screen as current and
            // broadcasts the panel change.
            Screens.CurrentScreen = PanScreens.OptionsScreen;
            Screens.SendPanelChange();
        }
        #region IServiceScreen Members

        /// <summary>
        /// Brings the panel for the chosen item to the front and sets the matching indicator circle
        /// and title. Neither sender nor e is read, which lets Show call it with nulls.
        /// </summary>
        private void systemCenterSelection1_MouseUp(object sender, MouseEventArgs e)
        {
            switch (systemCenterSelection1.CurrentSystemItem)
            {
                case SystemCenterSelection.SystemItem.RTC:
                    {
                        this.systemCenterSelectionIndicator1.ChangeSelection(SystemCenterSelectionIndicator.CircleSelection.One);
                        lblComponentTitle.Text = "Real Time Controller";
                        pnlRTC.BringToFront();
                    }
                    break;
                case SystemCenterSelection.SystemItem.Sensor:
                    {
                        this.systemCenterSelectionIndicator1.ChangeSelection(SystemCenterSelectionIndicator.CircleSelection.Two);
                        lblComponentTitle.Text = "Sensor";
                        pnlSensor.BringToFront();
                    }
                    break;
                case SystemCenterSelection.SystemItem.VantageTouch:
                    {
                        this.systemCenterSelectionIndicator1.ChangeSelection(SystemCenterSelectionIndicator.CircleSelection.Three);
                        lblComponentTitle.Text = "VantageTouch Panel";
                        pnlVantageTouch.BringToFront();
                    }
                    break;
                case SystemCenterSelection.SystemItem.Workstation:
                    {
                        this.systemCenterSelectionIndicator1.ChangeSelection(SystemCenterSelectionIndicator.CircleSelection.Four);
                        lblComponentTitle.Text = "Workstation";
                        pnlWorkstation.BringToFront();
                    }
                    break;
            }
            // The switcher button is raised last so it stays above whichever panel was just
            // brought forward.
            panbuttonCenterSwitcher.BringToFront();
        }

        /// <summary>
        /// Jumps to the message center screen and announces the change, like the close button's
        /// navigation path.
        /// </summary>
        private void panbuttonCenterSwitcher_Click(object sender, EventArgs e)
        {
            Screens.CurrentScreen = PanScreens.MessageCenter;
            Screens.SendPanelChange();
        }

        /// <summary>
        /// This Show hides the base method rather than overriding it. The reset to the panel item
        /// runs only when called through this type. The selection is drawn and the handler is run
        /// before showing, so title, indicator and front panel agree.
        /// </summary>
        public void Show()
        {
            systemCenterSelection1.CurrentSystemItem = SystemCenterSelection.SystemItem.VantageTouch;
            systemCenterSelection1.Draw();
            systemCenterSelection1_MouseUp(null, null);
            base.Show();
        }

        /// <summary>
        /// Drives the data walk from controller messages. Only an acknowledgement can start a
        /// procedure, and every other data-related case does nothing while CurrentProcedure is
        /// NotSet.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            MaintenanceMessageCode cmd = args.StmParameters.MaintenanceMessageCode;
            switch (cmd)
            {
                case MaintenanceMessageCode.StmAck:
                    {
                        // Acknowledgements for other procedures are ignored, so CurrentProcedure
                        // can only ever become GetDeviceData here.
                        if (args.StmMaintenanceParameters.CurrentProcedure == MaintenanceProcedure.GetDeviceData)
                        {
                            CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            SetProcedureSelection(CurrentProcedure);
                        }
                    }
                    break;

                case MaintenanceMessageCode.StmResponse:
                    if (CurrentProcedure != MaintenanceProcedure.NotSet)
                    {
                        // The reply is assumed to belong to CurrentDataType. A response that
                        // arrives out of step would land in the wrong label.
                        SetValue(CurrentDataType, args.StmMaintenanceParameters.RealTimeData);
                    }
                    break;

                case MaintenanceMessageCode.StmFinished:
                    {
                        // Shows the close button only; CurrentProcedure stays set, so pressing it
                        // still takes the cancel path.
                        CloseButton.Visible = true;
                    }
                    break;

                case MaintenanceMessageCode.StmError:
                    if (CurrentProcedure != MaintenanceProcedure.NotSet)
                    {
                        // The error is reported before FinishProcedure resets the state; the walk
                        // stops at the failed item.
                        ShowErrorMessage(args.StmParameters.DeviceErrorCode);
                        FinishProcedure();
                    }
                    break;

                case MaintenanceMessageCode.StmComplete:
                    {
                        if (CurrentProcedure != MaintenanceProcedure.NotSet)
                        {
                            // Advances to the next item before asking for it. If an increment is
                            // missed, that label stays blank.
                            CurrentDataType += 1;
                            OnGetRealTimeData();
                        }
                    }
                    break;

                // Ready and Next messages need no action on this screen.
                case MaintenanceMessageCode.StmReady:
                    break;

                case MaintenanceMessageCode.StmNext:
                    break;
            }
        }

        /// <summary>
        /// Of all service commands, only FinishProcedure is acted on here, with the same reset that
        /// an error or a cancel runs.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    FinishProcedure();
                    break;
            }
        }
        #endregion IServiceScreen Members
    }
}
