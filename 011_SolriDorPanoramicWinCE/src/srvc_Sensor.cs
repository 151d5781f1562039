/*
 * Runs the sensor calibration and sensor alignment service procedures as a user control that
 * trades messages with the rest of the system. Button handlers build ServiceMessageArgs and pass
 * them to Service.FireServiceMessage, and the replies arrive through OnStmServiceMessage and
 * OnServiceMessage, which update the shared state and the screen. Procedure is fixed by the
 * constructor, CurrentProcedure stays None until the STM confirms a procedure, and
 * CurrentSubProcedure and CurrentTask track the running task. SensorCalibrated and Aligned decide
 * which tasks may start. The kV/mA panel steps values inside ModuleConfiguration limits and sends
 * each accepted value to the control module.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using SolriDor.ProductPAN;
using SolriDor.Panoramic;

namespace SolriDor.Panoramic.WinCE
{
    public partial class srvc_Sensor : UserControl, IServiceScreen
    {
        #region Constructors
        /// <summary>
        /// Builds the controls and puts every state field into its idle value, so the screen starts
        /// as if no procedure were running.
        /// </summary>
        public srvc_Sensor()
        {
            InitializeComponent();

            Procedure = ServiceProcedure.None;
            CurrentProcedure = MaintenanceProcedure.None;
            CurrentSubProcedure = MaintenanceProcedure.None;

            PanelExpanded = false;
            Aligned = default(StmDeviceComponentStatus);
            SensorCalibrated = false;
            CurrentParameters.Reset();

            // Runs after the state fields are reset. With None it grays all indicators, hides the
            // statistics and task panels and disables the expander arrow.
            SetProcedureSelection(CurrentProcedure);
        }
        /// <summary>
        /// Chains to the default constructor and then chooses which task buttons exist and which
        /// starting kV/mA the selected procedure uses.
        /// </summary>
        public srvc_Sensor(ServiceProcedure procedure)
            : this()
        {
            switch (procedure)
            {
                case ServiceProcedure.SensorCalibration:
                    panbuttonCalibrate.Visible = true;
                    panbuttonAdjustSensor.Visible = false;
                    panbuttonVerifyAlignment.Visible = false;
                    // Calibration starts with the offset readout hidden. Alignment, below, starts
                    // with it shown.
                    ShowParameters(false);

                    InitialVoltage = ModuleConfiguration.ServiceSetup.CalibrateSensor_kV;
                    InitialCurrent = ModuleConfiguration.ServiceSetup.CalibrateSensor_mA;
                    // Only this case sets the step that StepUp_mA adds. In the other cases MA_Step
                    // keeps its default of 0.
                    MA_Step = ModuleConfiguration.ServiceSetup.CalibrateSensor_mAStep;
                    Procedure = procedure;
                    break;
                case ServiceProcedure.SensorAlignment:
                    panbuttonCalibrate.Visible = false;
                    panbuttonAdjustSensor.Visible = true;
                    panbuttonVerifyAlignment.Visible = true;
                    ShowParameters(true);

                    InitialVoltage = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV;
                    InitialCurrent = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA;
                    Procedure = procedure;
                    break;
                default:
                    panbuttonCalibrate.Visible = false;
                    panbuttonAdjustSensor.Visible = false;
                    panbuttonVerifyAlignment.Visible = false;
                    ShowParameters(false);

                    // Any procedure other than the two sensor ones is stored as None, and all
                    // three task buttons stay hidden.
                    Procedure = ServiceProcedure.None;
                    break;
            }

            CurrentTask = ServiceTask.None;
            // This must come after InitialVoltage and InitialCurrent are set. The None branch of
            // SetTaskSelection writes them into the kV and mA labels that the task buttons later
            // parse.
            SetTaskSelection(CurrentTask);
        }
        /// <summary>
        /// Attaches the fully built control to the parent and docks it.
        /// </summary>
        public srvc_Sensor(ServiceProcedure procedure, Control parent, DockStyle style)
            : this(procedure)
        {
            this.Parent = parent;
            this.Dock = style;
        }
        #endregion
        #region Variables
        /// <summary>
        /// When true, pictureBox1_Paint draws the InitialCenterX value. Only ShowParameters changes
        /// it.
        /// </summary>
        bool IsShowingOffsets;

        /// <summary>
        /// True while the voltage/current panel is 400 pixels wide and false at 50. The expander
        /// handlers use it to pick the arrow image and the toggle direction.
        /// </summary>
        bool PanelExpanded;
        /// <summary>
        /// Fixed at construction and copied into every outgoing message.
        /// </summary>
        ServiceProcedure Procedure;
        ServiceTask CurrentTask;
        /// <summary>
        /// Stays None until the STM reports a running sensor procedure. It gates status updates,
        /// Success/Failure handling, the Finish button and which branch FinishProcedure takes.
        /// </summary>
        MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// The sub-procedure the STM last confirmed. The Continue button sends it back, and a
        /// successful SensorAdjust moves it on to SensorVerify.
        /// </summary>
        MaintenanceProcedure CurrentSubProcedure;
        /// <summary>
        /// The latest alignment state from a StatusChanged message. VerifyAlignment starts only
        /// when this equals Aligned.
        /// </summary>
        StmDeviceComponentStatus Aligned;
        /// <summary>
        /// Taken from the STM's procedure confirmation. Both the adjust and verify tasks require
        /// it.
        /// </summary>
        bool SensorCalibrated;
        /// <summary>
        /// Reset whenever the task returns to None and replaced by SensorAlignmentResult. Adjust
        /// failure messages and the offset drawing read it.
        /// </summary>
        CollimatorCalibrationParameters CurrentParameters;

        int InitialVoltage;
        int InitialCurrent;
        int MA_Step;
        #endregion
        #region Methods

        #region TurnOnOffStatistic()
        /// <summary>
        /// One entry per status indicator that TurnOnOffStatistic can light or dim.
        /// </summary>
        private enum ServiceStatistics
        {
            Ready,
            Cooling,
            Exposing,
            Calibrated,
            Aligned,
            Moving
        }
        /// <summary>
        /// None is the idle state in which the task buttons are enabled. Any value without its own
        /// case in SetTaskSelection also takes that idle branch.
        /// </summary>
        private enum ServiceTask
        {
            None,
            CalibrateGainOffset,
            CalibrateDarkCurrent,
            VerifyCalibration,
            AdjustSensor,
            VerifyAlignment
        }
        /// <summary>
        /// A lit indicator turns white and a dimmed one gray. Exposing also posts the exposure
        /// status, and Moving also starts or stops the button flash. Update repaints at once, so
        /// each indicator changes visibly even while a handler updates several in a row.
        /// </summary>
        void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            Color color = turnon ? Color.White : Color.Gray;
            switch (statistic)
            {
                case ServiceStatistics.Ready:
                    this.lblReady.ForeColor = color;
                    break;
                case ServiceStatistics.Cooling:
                    this.lblCooling.ForeColor = color;
                    break;
                case ServiceStatistics.Exposing:
                    this.lblExposing.ForeColor = color;
                    // Only switching exposure on changes the status text. Switching it off leaves
                    // the last text in place.
                    if (turnon)
                    {
                        SetStatus(Translator.GetString("SERVICE_STATUS_EXPOSURE"));
                    }
                    break;
                case ServiceStatistics.Calibrated:
                    this.lblCalibrated.ForeColor = color;
                    break;
                case ServiceStatistics.Aligned:
                    this.lblAligned.ForeColor = color;
                    break;
                case ServiceStatistics.Moving:
                    this.panbuttonMoving.ForeColor = color;
                    if (turnon)
                    {
                        this.panbuttonMoving.FlashStart();
                    }
                    else
                    {
                        this.panbuttonMoving.FlashStop();
                    }
                    break;
            }
            this.Update();
        }
        #endregion
        #region ClearStatistics()
        /// <summary>
        /// Dims every indicator and stops the moving flash. It does not touch the status text and
        /// does not force a repaint.
        /// </summary>
        void ClearStatistics()
        {
            lblReady.ForeColor = System.Drawing.Color.Gray;
            lblCooling.ForeColor = System.Drawing.Color.Gray;
            lblExposing.ForeColor = System.Drawing.Color.Gray;
            lblCalibrated.ForeColor = System.Drawing.Color.Gray;
            lblAligned.ForeColor = System.Drawing.Color.Gray;

            panbuttonMoving.ForeColor = System.Drawing.Color.Gray;
            panbuttonMoving.FlashStop();
        }
        #endregion
        #region SetProcedureSelection()
        /// <summary>
        /// Statistics are cleared first, so a newly shown procedure never displays indicators left
        /// over from an earlier one. Both sensor procedures show the panels, enable the expander
        /// and post the start status, and anything else hides them.
        /// </summary>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            ClearStatistics();

            switch (procedure)
            {
                case MaintenanceProcedure.SensorCalibration:
                case MaintenanceProcedure.SensorAlignment:
                    pnlStatistics.Visible = true;
                    pnlTasks.Visible = true;
                    pbPanelExpander.Enabled = true;

                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;
                case MaintenanceProcedure.None:
                default:
                    pnlStatistics.Visible = false;
                    pnlTasks.Visible = false;
                    pbPanelExpander.Enabled = false;
                    break;
            }
            this.Update();
        }
        #endregion
        #region SetTaskSelection()
        /// <summary>
        /// Every call first grays and disables all three task buttons and hides Continue. While a
        /// task runs, no other task can be started, and the running task's button is drawn white
        /// but stays disabled.
        /// </summary>
        private void SetTaskSelection(ServiceTask task)
        {
            panbuttonContinue.Visible = false;

            panbuttonCalibrate.ForeColor = System.Drawing.Color.Gray;
            panbuttonCalibrate.Enabled = false;

            panbuttonAdjustSensor.ForeColor = System.Drawing.Color.Gray;
            panbuttonAdjustSensor.Enabled = false;

            panbuttonVerifyAlignment.ForeColor = System.Drawing.Color.Gray;
            panbuttonVerifyAlignment.Enabled = false;

            switch (task)
            {
                case ServiceTask.VerifyCalibration:
                    panbuttonCalibrate.ForeColor = System.Drawing.Color.White;

                    SetStatus(Translator.GetString("SERVICE_STATUS_SEN_CAL"));
                    break;
                case ServiceTask.AdjustSensor:
                    panbuttonAdjustSensor.ForeColor = System.Drawing.Color.White;

                    SetStatus(Translator.GetString("SERVICE_STATUS_SEN_ADJUST"));
                    break;
                case ServiceTask.VerifyAlignment:
                    panbuttonVerifyAlignment.ForeColor = System.Drawing.Color.White;

                    SetStatus(Translator.GetString("SERVICE_STATUS_SEN_VERIFY"));
                    break;

                // Idle branch: it re-enables the task buttons but leaves their text gray, restores
                // the starting kV/mA and clears the alignment parameters.
                default:
                    panbuttonCalibrate.Enabled = true;
                    panbuttonAdjustSensor.Enabled = true;
                    panbuttonVerifyAlignment.Enabled = true;

                    // Discards any kV/mA stepping done during the task. For example, a start of 70
                    // that was stepped to 74 shows 70 again once the task ends.
                    lblkV.Text = InitialVoltage.ToString();
                    lblmA.Text = InitialCurrent.ToString();

                    CurrentParameters.Reset();
                    // Repaints so the offset readout reflects the parameters just reset.
                    pictureBox1.Invalidate();
                    break;
            }

            this.Update();
        }
        #endregion
        #region SetStatus()
        /// <summary>
        /// Puts the text into the scroller and shows the border only when there is text. Null or
        /// empty text hides it.
        /// </summary>
        void SetStatus(string status)
        {
            this.scrollingText1.TextScroll = status;
            if (string.IsNullOrEmpty(status))
            {
                this.stbStatus.Visible = false;
            }
            else
            {
                this.stbStatus.Visible = true;
            }
        }
        #endregion

        #region StartProcedure()
        /// <summary>
        /// Only asks the STM to start and changes no local state. The screen switches into the
        /// procedure when OnStmServiceMessage gets the MaintenanceProcedure confirmation. If
        /// Procedure is None, StmProcedure is never assigned here.
        /// </summary>
        public void StartProcedure()
        {
            ServiceMessageArgs e = new ServiceMessageArgs();
            e.Procedure = Procedure;
            e.Command = ServiceCommand.SignalToStm;
            if (Procedure == ServiceProcedure.SensorCalibration)
            {
                e.StmProcedure = MaintenanceProcedure.SensorCalibration;
            }
            else if (Procedure == ServiceProcedure.SensorAlignment)
            {
                e.StmProcedure = MaintenanceProcedure.SensorAlignment;
            }
            e.UserAction = StmUserAction.StartMaintenanceProcedure;

            Service.FireServiceMessage(this, e);
        }
        #endregion
        #region FinishProcedure()
        /// <summary>
        /// Works in two stages. While a procedure is active it resets the screen locally and
        /// returns without sending anything. Once CurrentProcedure is None, it fires the
        /// FinishProcedure command to the host instead.
        /// </summary>
        void FinishProcedure()
        {
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                CurrentProcedure = MaintenanceProcedure.None;
                SetProcedureSelection(CurrentProcedure);
                // Also returns the task state to idle, so the task buttons and kV/mA labels are
                // reset together with the panels.
                FinishTask();

                // Collapses the kV/mA panel so the next procedure starts with it closed.
                CloseVCPanel();
                return;
            }

            ServiceMessageArgs e = new ServiceMessageArgs();
            e.Command = ServiceCommand.FinishProcedure;
            e.Procedure = Procedure;

            Service.FireServiceMessage(this, e);
        }
        #endregion
        #region FinishTask()
        /// <summary>
        /// Acts only when a task is recorded. With no task, CurrentSubProcedure keeps its value.
        /// Otherwise it clears both and lets SetTaskSelection restore the idle buttons and starting
        /// kV/mA.
        /// </summary>
        void FinishTask()
        {
            if (CurrentTask != ServiceTask.None)
            {
                CurrentSubProcedure = MaintenanceProcedure.None;
                CurrentTask = ServiceTask.None;
                SetTaskSelection(CurrentTask);
            }
        }
        #endregion
        #region ShowStartupMessage()
        /// <summary>
        /// Asks the host to show the message for this procedure. It is called once the STM has
        /// confirmed the procedure start.
        /// </summary>
        void ShowStartupMessage()
        {
            ServiceMessageArgs e = new ServiceMessageArgs();
            e.Command = ServiceCommand.ShowMessage;
            e.Procedure = Procedure;
            
            Service.FireServiceMessage(this, e);
        }
        #endregion

        #region panbuttonCalibrate_MouseDown()
        /// <summary>
        /// Starts calibration verification with the kV/mA shown on the labels. int.Parse throws if
        /// a label does not hold an integer, but this code only ever writes integers there. Unlike
        /// the other task buttons, it checks no precondition.
        /// </summary>
        private void panbuttonCalibrate_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs cmargs = new ServiceMessageArgs();
            cmargs.Procedure = Procedure;
            cmargs.Command = ServiceCommand.SignalToStm;
            cmargs.Procedure_kV = int.Parse(lblkV.Text);
            cmargs.Procedure_mA = int.Parse(lblmA.Text);
            cmargs.StmProcedure = MaintenanceProcedure.SensorCalibrationVerification;
            cmargs.UserAction = StmUserAction.StartMaintenanceSubProcedure;

            Service.FireServiceMessage(this, cmargs);
        }
        #endregion
        #region panbuttonAdjustSensor_MouseDown()
        /// <summary>
        /// Adjustment may start only after the STM has reported the sensor as calibrated. Otherwise
        /// only a status message is shown.
        /// </summary>
        private void panbuttonAdjustSensor_MouseDown(object sender, MouseEventArgs e)
        {
            if (SensorCalibrated)
            {
                ServiceMessageArgs cmargs = new ServiceMessageArgs();
                cmargs.Procedure = Procedure;
                cmargs.Command = ServiceCommand.SignalToStm;
                cmargs.Procedure_kV = int.Parse(lblkV.Text);
                cmargs.Procedure_mA = int.Parse(lblmA.Text);
                cmargs.StmProcedure = MaintenanceProcedure.SensorAdjust;
                cmargs.UserAction = StmUserAction.StartMaintenanceSubProcedure;

                Service.FireServiceMessage(this, cmargs);
            }
            else
            {
                SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOSCCAL"));
            }
        }
        #endregion
        #region panbuttonVerifyAlignment_MouseDown()
        /// <summary>
        /// Checks calibration first, so an uncalibrated sensor reports that fault even when
        /// alignment is also missing.
        /// </summary>
        private void panbuttonVerifyAlignment_MouseDown(object sender, MouseEventArgs e)
        {
            if (SensorCalibrated)
            {
                if (Aligned == StmDeviceComponentStatus.Aligned)
                {
                    ServiceMessageArgs cmargs = new ServiceMessageArgs();
                    cmargs.Procedure = Procedure;
                    cmargs.Command = ServiceCommand.SignalToStm;
                    cmargs.Procedure_kV = int.Parse(lblkV.Text);
                    cmargs.Procedure_mA = int.Parse(lblmA.Text);
                    cmargs.StmProcedure = MaintenanceProcedure.SensorVerify;
                    cmargs.UserAction = StmUserAction.StartMaintenanceSubProcedure;

                    Service.FireServiceMessage(this, cmargs);
                }
                else
                {
                    SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOALIGN"));
                }
            }
            else
            {
                SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOSCCAL"));
            }
        }
        #endregion
        #region panbuttonFinish_MouseDown()
        /// <summary>
        /// Tells the STM to finish only when it has a confirmed procedure. The control module is
        /// always notified with the procedure's enum name, for example
        /// "ServiceFinishProcedure=SensorAlignment". FinishProcedure then either resets locally or,
        /// with no active procedure, asks the host to finish.
        /// </summary>
        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                ServiceMessageArgs cmargs = new ServiceMessageArgs();
                cmargs.Procedure = Procedure;
                cmargs.Command = ServiceCommand.SignalToStm;
                cmargs.StmProcedure = CurrentProcedure;
                cmargs.UserAction = StmUserAction.FinishMaintenanceProcedure;

                Service.FireServiceMessage(this, cmargs);
            }
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + Procedure);
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }
        #endregion
        #region panbuttonContinue_MouseDown()
        /// <summary>
        /// Re-sends the stored sub-procedure with the current kV/mA. After a successful adjust this
        /// is SensorVerify, so Continue runs verification. After a failed adjust it is still
        /// SensorAdjust, so Continue repeats the adjustment.
        /// </summary>
        private void panbuttonContinue_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs cmargs = new ServiceMessageArgs();
            cmargs.Procedure = Procedure;
            cmargs.Command = ServiceCommand.SignalToStm;
            cmargs.Procedure_kV = int.Parse(lblkV.Text);
            cmargs.Procedure_mA = int.Parse(lblmA.Text);
            cmargs.StmProcedure = CurrentSubProcedure;
            cmargs.UserAction = StmUserAction.StartMaintenanceSubProcedure;

            Service.FireServiceMessage(this, cmargs);
        }
        #endregion

        #region OnStmServiceMessage()
        /// <summary>
        /// Main reply path from the STM: each message code updates the stored state and the screen.
        /// Codes without a case are ignored.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            string strMessage;
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.MaintenanceProcedure:
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.SensorCalibration:
                        case MaintenanceProcedure.SensorAlignment:
                            {
                                // A main procedure confirmation records the calibrated flag and
                                // the active procedure, then shows the panels and the host's
                                // startup message.
                                SensorCalibrated = args.StmParameters.CurrentSensorParameters.Calibrated;
                                CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                                SetProcedureSelection(CurrentProcedure);

                                ShowStartupMessage();
                                break;
                            }
                        case MaintenanceProcedure.SensorCalibrationVerification:
                            // Each sub-procedure confirmation records what the STM is running and
                            // selects the matching task. That locks the task buttons and posts the
                            // task status.
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.VerifyCalibration;
                            SetTaskSelection(CurrentTask);
                            break;
                        case MaintenanceProcedure.SensorAdjust:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.AdjustSensor;
                            SetTaskSelection(CurrentTask);
                            break;
                        case MaintenanceProcedure.SensorVerify:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.VerifyAlignment;
                            SetTaskSelection(CurrentTask);
                            break;
                    }
                    break;
                case MaintenanceMessageCode.StatusChanged:
                    // Status is shown only while a procedure is active, and each part is applied
                    // only when the STM marks it valid.
                    if (CurrentProcedure != MaintenanceProcedure.None)
                    {
                        if (args.StmMaintenanceParameters.CurrentXRayStatus.IsValid())
                        {
                            TurnOnOffStatistic(ServiceStatistics.Ready, args.StmMaintenanceParameters.CurrentXRayStatus.Ready.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.Cooling, args.StmMaintenanceParameters.CurrentXRayStatus.Cooling.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.Exposing, args.StmMaintenanceParameters.CurrentXRayStatus.Exposing.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.Aligned, args.StmMaintenanceParameters.CurrentXRayStatus.Aligned.ToBoolean());

                            // Kept so that VerifyAlignment can check it later.
                            Aligned = args.StmMaintenanceParameters.CurrentXRayStatus.Aligned;
                        }

                        if (args.StmMaintenanceParameters.SXMotorStatus.IsValid())
                        {
                            TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.SXMotorStatus.Moving.ToBoolean());
                        }

                        // The calibrated indicator comes from the flag stored at procedure start,
                        // not from this message.
                        TurnOnOffStatistic(ServiceStatistics.Calibrated, SensorCalibrated);
                    }
                    break;

                case MaintenanceMessageCode.SensorAlignmentResult:
                    // Stored only. The screen repaints when the following Success or Failure
                    // arrives.
                    CurrentParameters = args.StmMaintenanceParameters.CollimatorParameters;
                    break;

                case MaintenanceMessageCode.StatusScrollText:
                    // The message code itself is passed to the translator to get the text.
                    strMessage = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(strMessage);
                    break;

                case MaintenanceMessageCode.InitializeFailure:
                case MaintenanceMessageCode.TimeoutAdjutSensor:
                case MaintenanceMessageCode.CancelProcedure:
                    // These three codes show their translated text and then end the procedure
                    // locally if one is active.
                    strMessage = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(strMessage);

                    if (CurrentProcedure != MaintenanceProcedure.None)
                    {
                        FinishProcedure();
                    }
                    break;
                case MaintenanceMessageCode.Success:
                    // The outcome text depends on which sub-procedure was running. Replies that
                    // arrive with no active procedure are dropped.
                    if (CurrentProcedure != MaintenanceProcedure.None)
                    {
                        switch (CurrentSubProcedure)
                        {
                            case MaintenanceProcedure.SensorCalibrationVerification:
                                // The two placeholders receive the standard deviation and the
                                // average gain, in that order.
                                strMessage = string.Format(Translator.GetString("SERVICE_STATUS_SEN_CAL_SUCCESS"),
                                                           args.StmParameters.CurrentSensorParameters.StandardDeviation,
                                                           args.StmParameters.CurrentSensorParameters.AverageGain);

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                            case MaintenanceProcedure.SensorAdjust:
                                // A successful adjust keeps the task running, shows Continue and
                                // advances to SensorVerify, so the next Continue press starts
                                // verification.
                                pictureBox1.Invalidate();
                                panbuttonContinue.Visible = true;
                                CurrentSubProcedure = MaintenanceProcedure.SensorVerify;

                                strMessage = Translator.GetString("SERVICE_STATUS_SEN_ADJUST_SUCCESS");

                                SetStatus(strMessage);
                                break;
                            case MaintenanceProcedure.SensorVerify:
                                pictureBox1.Invalidate();
                                strMessage = Translator.GetString("SERVICE_STATUS_SEN_VERIFY_SUCCESS");

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                            default:
                                strMessage = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                        }
                    }
                    break;
                case MaintenanceMessageCode.Failure:
                    if (CurrentProcedure != MaintenanceProcedure.None)
                    {
                        switch (CurrentSubProcedure)
                        {
                            case MaintenanceProcedure.SensorCalibrationVerification:
                                strMessage = string.Format(Translator.GetString("SERVICE_STATUS_SEN_CAL_FAILURE"),
                                                           args.StmParameters.CurrentSensorParameters.StandardDeviation,
                                                           args.StmParameters.CurrentSensorParameters.AverageGain);

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                            // A failed adjust also keeps the task and shows Continue, but leaves
                            // SensorAdjust in place so Continue retries the adjustment.
                            case MaintenanceProcedure.SensorAdjust:
                                pictureBox1.Invalidate();
                                panbuttonContinue.Visible = true;

                                // The direction from the last SensorAlignmentResult picks the
                                // message, and LinearAdjustment fills its placeholder. Any other
                                // direction gets the generic failure text.
                                switch (CurrentParameters.LinearAdjustmentDirection)
                                {
                                    case AdjustmentDirection.CW:
                                        strMessage = string.Format(Translator.GetString("SERVICE_STATUS_SEN_ADJUST_CW_FAILURE"),
                                                                   CurrentParameters.LinearAdjustment);
                                        break;
                                    case AdjustmentDirection.CCW:
                                        strMessage = string.Format(Translator.GetString("SERVICE_STATUS_SEN_ADJUST_CCW_FAILURE"),
                                                                   CurrentParameters.LinearAdjustment);
                                        break;
                                    default:
                                        strMessage = Translator.GetString("SERVICE_STATUS_SEN_ADJUST_FAILURE");
                                        break;
                                }

                                SetStatus(strMessage);
                                break;
                            case MaintenanceProcedure.SensorVerify:
                                pictureBox1.Invalidate();
                                strMessage = Translator.GetString("SERVICE_STATUS_SEN_VERIFY_FAILURE");

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                            default:
                                strMessage = Translator.GetString("SERVICE_STATUS_PROC_FAILURE");

                                SetStatus(strMessage);
                                FinishTask();
                                break;
                        }
                    }
                    break;
                case MaintenanceMessageCode.RequestForInstruction:
                    // Shown only while a procedure is active.
                    if (CurrentProcedure != MaintenanceProcedure.None)
                    {
                        strMessage = Translator.GetString("SERVICE_STATUS_RFI");
                        SetStatus(strMessage);
                    }
                    break;
            }
        }
        #endregion
        #region OnServiceMessage()
        /// <summary>
        /// Commands from the host. Voltage and current updates are applied only within limits, the
        /// return value is ignored and, unlike the buttons, nothing is sent to the control module.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                    FinishProcedure();
                    break;
                case ServiceCommand.UpdateVoltage:
                    Update_kV(args.Procedure_kV);
                    break;
                case ServiceCommand.UpdateCurrent:
                    Update_mA(args.Procedure_mA);
                    break;
            }
        }
        #endregion

        #region pbPanelExpander_MouseDown()
        /// <summary>
        /// Shows the pressed version of the arrow for the current state. The toggle itself happens
        /// on MouseUp.
        /// </summary>
        private void pbPanelExpander_MouseDown(object sender, MouseEventArgs e)
        {
            if (PanelExpanded)
            {
                pbPanelExpander.Image = Service.PanelArrowRightPressed;
            }
            else
            {
                pbPanelExpander.Image = Service.PanelArrowLeftPressed;
            }
        }
        #endregion
        #region pbPanelExpander_MouseUp()
        /// <summary>
        /// Toggles between 50 and 400 pixels wide.
        /// </summary>
        private void pbPanelExpander_MouseUp(object sender, MouseEventArgs e)
        {
            if (PanelExpanded)
            {
                CloseVCPanel();
            }
            else
            {
                OpenVCPanel();
            }
        }
        #endregion
        #region CloseVCPanel()
        /// <summary>
        /// Narrows the panel to 50 pixels and shows the left arrow. FinishProcedure also calls
        /// this.
        /// </summary>
        public void CloseVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowLeft;
            pnlVoltageCurrent.Width = 50;
            PanelExpanded = false;
        }
        #endregion
        #region OpenVCPanel()
        /// <summary>
        /// Widens the panel to 400 pixels and shows the right arrow.
        /// </summary>
        public void OpenVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowRight;
            pnlVoltageCurrent.Width = 400;
            PanelExpanded = true;
        }
        #endregion
        #region Update_kV()
        /// <summary>
        /// Accepts values inside both limits, limits included. On rejection it returns false and
        /// leaves the label unchanged. For example, with Max_kV 90, a value of 92 fails and 90
        /// passes.
        /// </summary>
        bool Update_kV(int value)
        {
            if (value > ModuleConfiguration.VoltageLimits.Max_kV)
            {
                return false;
            }
            if (value < ModuleConfiguration.VoltageLimits.Min_kV)
            {
                return false;
            }
            lblkV.Text = value.ToString();

            return true;
        }
        #endregion
        #region Update_mA()
        /// <summary>
        /// Same rule as Update_kV, using the mA limits from VoltageLimits.
        /// </summary>
        bool Update_mA(int value)
        {
            if (value > ModuleConfiguration.VoltageLimits.Max_mA)
            {
                return false;
            }
            if (value < ModuleConfiguration.VoltageLimits.Min_mA)
            {
                return false;
            }
            lblmA.Text = value.ToString();

            return true;
        }
        #endregion
        #region StepUp_mA()
        /// <summary>
        /// Adds MA_Step and ignores whether the new value was accepted. Nothing is sent to the
        /// control module.
        /// </summary>
        void StepUp_mA()
        {
            int mA = int.Parse(lblmA.Text) + MA_Step;
            Update_mA(mA);
        }
        #endregion
        #region btnkVUp_Click()
        /// <summary>
        /// Steps by 2 kV and sends the new value only if it was accepted. For example, 70 becomes
        /// 72 and sends "Service_kV=72". Convert.ToInt16 throws on text that is not a 16-bit
        /// integer.
        /// </summary>
        private void btnkVUp_Click(object sender, EventArgs e)
        {
            int kV = System.Convert.ToInt16(lblkV.Text) + 2;
            if (Update_kV(kV))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + kV);
            }
        }
        #endregion
        #region btnkVDown_Click()
        /// <summary>
        /// Mirrors the up button: it steps down by 2 kV, and a value below Min_kV leaves the label
        /// and control module untouched.
        /// </summary>
        private void btnkVDown_Click(object sender, EventArgs e)
        {
            int kV = System.Convert.ToInt16(lblkV.Text) - 2;
            if (Update_kV(kV))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + kV);
            }
        }
        #endregion
        #region btnmAUp_Click()
        /// <summary>
        /// Steps current by 1 mA and sends it only when it stays within limits.
        /// </summary>
        private void btnmAUp_Click(object sender, EventArgs e)
        {
            int mA = System.Convert.ToInt16(lblmA.Text) + 1;
            if (Update_mA(mA))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + mA);
            }
        }
        #endregion
        #region btnmADown_Click()
        /// <summary>
        /// Steps current down by 1 mA. The same limit check decides whether anything is sent.
        /// </summary>
        private void btnmADown_Click(object sender, EventArgs e)
        {
            int mA = System.Convert.ToInt16(lblmA.Text) - 1;
            if (Update_mA(mA))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + mA);
            }
        }
        #endregion
        #region pictureBox1_Paint()
        /// <summary>
        /// Centers the InitialCenterX text: x is half the box width minus half the text width. It
        /// is drawn first in black, 2 pixels left and 2 down, as a shadow, then in white on top.
        /// For example, a 200-wide box and 30-wide text give x 85 for the white text and 83 for the
        /// shadow.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (IsShowingOffsets)
            {
                e.Graphics.DrawString(CurrentParameters.InitialCenterX.ToString(),
                                    this.Font, new SolidBrush(Color.Black),
                                    pictureBox1.Width / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), this.Font).Width / 2 - 2,
                                    pictureBox1.Height / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), this.Font).Height / 2 + 2);
                e.Graphics.DrawString(CurrentParameters.InitialCenterX.ToString(),
                                    this.Font, new SolidBrush(Color.White),
                                    pictureBox1.Width / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), this.Font).Width / 2,
                                    pictureBox1.Height / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), this.Font).Height / 2);
            }
        }
        #endregion

        #region pswOffset_OnSelectionChanged()
        /// <summary>
        /// Value1 shows the offset readout and Value2 hides it. Any other selection changes
        /// nothing.
        /// </summary>
        private void pswOffset_OnSelectionChanged(object sender, EventArgs e)
        {
            switch (pswOffset.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    ShowParameters(true);
                    break;
                case PanSwitch.SelectionType.Value2:
                    ShowParameters(false);
                    break;
            }
        }
        #endregion
        #region ShowParameters()
        /// <summary>
        /// Keeps the switch position, the drawing flag and the picture in step whether the change
        /// comes from code or from the switch.
        /// </summary>
        void ShowParameters(bool show)
        {
            this.pswOffset.CurrentSelection = (show ? PanSwitch.SelectionType.Value1 : PanSwitch.SelectionType.Value2);
            this.IsShowingOffsets = show;
            this.pictureBox1.Invalidate();
        }
        #endregion
        #endregion
    }
}
