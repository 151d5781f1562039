/*
 * Runs an X-ray calibration service screen. It turns STM maintenance messages into indicator
 * colours, status text, set and feedback kV/mA readouts, and an exposure counter painted over the
 * collimator picture. User presses go back out through Service.FireServiceMessage and the control
 * module. StartProcedure asks the STM to enter ChangeKVCollimator at 60 kV and 4 mA; the
 * SxParameter reply records CurrentProcedure and, for the preheat procedure, sends the start.
 * Continue sets ProcedureStarted, so each subprocedure-complete message restarts the next exposure
 * until Finish or success. CurrentProcedure, ProcedureStarted, SensorArmed and ExposureCount are
 * the state these handlers share.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using SolriDor.ProductPAN;


namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// One instance serves one ServiceProcedure, fixed by the constructor that takes it; the
    /// parameterless constructor leaves Procedure at None.
    /// </summary>
    public class srvc_XRayCal : UserControl, IServiceScreen
    {
        /// <summary>
        /// True while pnlVoltageCurrent is open at 388 pixels wide, false while it is collapsed to
        /// 50; the expander handlers choose their arrow image and their action from it.
        /// </summary>
        private bool PanelExpanded;

        // Service parameters

        private ServiceProcedure Procedure;
        /// <summary>
        /// Taken from each SxParameter message and reset to None by FinishProcedure. The Finish
        /// handlers send a cancel only when it is not None, and motion-state messages are processed
        /// only when it is ChangeKVCollimator.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Sent as the StmProcedure of every subprocedure start by StartSubProcedure1.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;
        /// <summary>
        /// Becomes Good or Bad from the calibration status in motion-state messages; the verify
        /// handler sends its request only when this equals Supported.
        /// </summary>
        StmDeviceComponentStatus Calibrated;
        StmDeviceComponentStatus Aligned;
        /// <summary>
        /// First gate checked by the verify handler; while false that handler only shows a status
        /// message.
        /// </summary>
        bool SensorCalibrated;
        /// <summary>
        /// Set by Continue and cleared by Finish or InvokeProcedureSuccess. While true, each
        /// subprocedure-complete message starts another exposure and motion-state messages count
        /// exposures.
        /// </summary>
        bool ProcedureStarted;
        /// <summary>
        /// Set when Cooling is seen and consumed by the next Ready, so each Cooling-then-Ready
        /// sequence adds exactly one to ExposureCount.
        /// </summary>
        bool SensorArmed;
        private CollimatorCalibrationParameters CurrentParameters;
        /// <summary>
        /// Stored together with InitialCurrent only for the preheat procedure, read from
        /// ServiceSetup at construction time.
        /// </summary>
        private int InitialVoltage;
        private int InitialCurrent;
        /// <summary>
        /// Painted over pbCollimator by OnPbCollimator_paint once it is above zero; it only grows
        /// here.
        /// </summary>
        private int ExposureCount;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbCollimator;
        private System.Windows.Forms.Panel pnlStatistics;
        private System.Windows.Forms.Label lblCenter;
        private System.Windows.Forms.Label lblHome;
        private System.Windows.Forms.Label lblCalibrated;
        private System.Windows.Forms.Label lblMoving;
        private System.Windows.Forms.Label lblPending;
        private System.Windows.Forms.PictureBox pictureBox4;
        private PanButton panbuttonFinish;
        private System.Windows.Forms.Label lblExposing;
        private System.Windows.Forms.Label lblCooling;
        private System.Windows.Forms.Label lblReady;
        private PanButton panbuttonContinue;
        private System.Windows.Forms.Panel pnlVoltageCurrent;
        private System.Windows.Forms.PictureBox pbPanelExpander;
        public PanButton btnmADown;
        public PanButton btnmAUp;
        /// <summary>
        /// Its text must stay a plain integer, because StartSubProcedure1, the verify handler and
        /// the step buttons all parse it back into a number.
        /// </summary>
        public VoltageCurrent lblkV;
        public PanButton btnkVDown;
        public PanButton btnkVUp;
        /// <summary>
        /// Same integer-text rule as lblkV, applied to the mA value.
        /// </summary>
        public VoltageCurrent lblmA;
        private ScrollingText scrollingText1;
        private System.Windows.Forms.Label lblAligned;
        private ScrollingTextBorder stbStatus;
        private System.Windows.Forms.Label lblFeedback;
        /// <summary>
        /// Feedback voltage readout, refreshed from FeedbackVoltageLevel during normal or preheat
        /// calibration.
        /// </summary>
        private System.Windows.Forms.Label lblkVValue;
        private System.Windows.Forms.Label lvlkVTitle;
        private System.Windows.Forms.Label lblmATitle;
        private System.Windows.Forms.Label lblmAValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblmAValueSet;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Set-voltage readout, refreshed from XRayParameters.Voltage during normal or preheat
        /// calibration.
        /// </summary>
        private System.Windows.Forms.Label lblkVValueSet;
        private System.Windows.Forms.Label lblProcedure;
        private System.Windows.Forms.Label lvlms;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Label lblDuration;
        /// <summary>
        /// Starts visible. While a procedure is started its visibility follows the Cooling flag,
        /// and the other Finish handler shows it again.
        /// </summary>
        private System.Windows.Forms.Panel pExposurePanel;


        /// <summary>
        /// InitializeComponent has to run first because the next steps touch child controls such as
        /// pExposurePanel. The rest puts every status field into its idle state.
        /// </summary>
        public srvc_XRayCal()
        {
            InitializeComponent();

            Procedure = ServiceProcedure.None;
            CurrentProcedure = MaintenanceProcedure.None;
            CurrentSubProcedure = MaintenanceProcedure.None;
            PanelExpanded = false;
            Calibrated = StmDeviceComponentStatus.Undetermined;
            Aligned = StmDeviceComponentStatus.Undetermined;
            SensorCalibrated = false;
            CurrentParameters.Reset();
            pExposurePanel.Visible = true;

            ProcedureStarted = false;
            SensorArmed = false;
            ExposureCount = 0;
        }

        /// <summary>
        /// Accepts only kV adjustment or preheat calibration; any other value throws
        /// ArgumentException before Procedure is set.
        /// </summary>
        public srvc_XRayCal(ServiceProcedure procedure)
            : this()
        {
            switch (procedure)
            {
                case ServiceProcedure.XRaykVAdjustment:
                    ShowParameters(false);
                    Procedure = procedure;
                    break;

                case ServiceProcedure.XRayPreheatCalibration:  /* Avec Preheat */
                    ShowParameters(true);

                    // User might cancel the procedure, so keep these values to revert back to once 
                    // this screen start again
                    InitialVoltage = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV;
                    InitialCurrent = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA;
                    Procedure = procedure;
                    break;

                default:
                    throw new ArgumentException("Incorrect Service Procedure", "procedure");
            }
        }

        /// <summary>
        /// Attaches and docks the control only after both chained constructors have built and
        /// initialised it.
        /// </summary>
        public srvc_XRayCal(ServiceProcedure procedure, Control parent, DockStyle style)
            : this(procedure)
        {
            this.Parent = parent;
            this.Dock = style;
        }

        #region Landing Zone methods

        /// <summary>
        /// Colours one indicator label white when on and gray when off. Exposing also writes the
        /// exposure status text when turned on. ButtonUp and ButtonDown match no case, so for them
        /// only the Update call runs.
        /// </summary>
        private void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            Color color = turnon ? Color.White : Color.Gray;

            switch (statistic)
            {
                case ServiceStatistics.Calibrated:
                    lblCalibrated.ForeColor = color;
                    break;

                case ServiceStatistics.Center:
                    lblCenter.ForeColor = color;
                    break;

                case ServiceStatistics.Home:
                    lblHome.ForeColor = color;
                    break;

                case ServiceStatistics.Pending:
                    lblPending.ForeColor = color;
                    break;

                case ServiceStatistics.Moving:
                    lblMoving.ForeColor = color;
                    break;

                case ServiceStatistics.Ready:
                    lblReady.ForeColor = color;
                    break;

                case ServiceStatistics.Cooling:
                    lblCooling.ForeColor = color;
                    break;

                case ServiceStatistics.Exposing:
                    lblExposing.ForeColor = color;
                    if (turnon)
                    {
                        SetStatus(Translator.GetString("SERVICE_STATUS_EXPOSURE"));
                    }
                    break;

                case ServiceStatistics.Aligned:
                    lblAligned.ForeColor = color;
                    break;
            }
            // Forces an immediate repaint so the indicator change appears while the STM message
            // handler is still running.
            this.Update();
        }

        /// <summary>
        /// Greys all nine indicator labels. Unlike TurnOnOffStatistic it does not call Update, so
        /// the repaint waits for the message loop.
        /// </summary>
        private void ClearStatistics()
        {
            lblCalibrated.ForeColor = Color.Gray;
            lblCenter.ForeColor = Color.Gray;
            lblHome.ForeColor = Color.Gray;
            lblMoving.ForeColor = Color.Gray;
            lblPending.ForeColor = Color.Gray;
            lblReady.ForeColor = Color.Gray;
            lblCooling.ForeColor = Color.Gray;
            lblExposing.ForeColor = Color.Gray;
            lblAligned.ForeColor = Color.Gray;
        }

        /// <summary>
        /// The text is always stored, even when empty. A null or empty status hides the border; for
        /// example SetStatus("") blanks the text and hides stbStatus.
        /// </summary>
        private void SetStatus(string status)
        {
            scrollingText1.TextScroll = status;
            if (string.IsNullOrEmpty(status))
            {
                stbStatus.Visible = false;
                return;
            }

            stbStatus.Visible = true;
        }

        /// <summary>
        /// Sends a fixed 60 kV and 4 mA and copies the same values into lblkV and lblmA. Later
        /// requests parse those labels, so both sides start from the same numbers.
        /// </summary>
        public void StartProcedure()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ChangeKVCollimator;
            args.UserAction = StmUserAction.MaintenanceProcedureSubProcedureEnter;
            args.Procedure_kV = 60;
            args.Procedure_mA = 4;
            lblkV.Text = "60";
            lblmA.Text = "4";

            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Collapses the voltage panel and clears CurrentProcedure before announcing the finish, so
        /// a second Finish press or failure message does not send another cancel.
        /// </summary>
        private void FinishProcedure()
        {
            CloseVCPanel();
            CurrentProcedure = MaintenanceProcedure.None;
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.FinishProcedure;
            args.Procedure = Procedure;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Asks the service layer to show the startup message for this Procedure; the SxParameter
        /// handler calls it when the calibration status is neither normal nor preheat.
        /// </summary>
        private void ShowStartupMessage()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.ShowMessage;
            args.Procedure = Procedure;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Asks the STM to enter MoveHCollimatorForward, the horizontal counterpart of the Y
        /// handler below.
        /// </summary>
        private void panbuttonX_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure = Procedure;
            args.StmProcedure = MaintenanceProcedure.MoveHCollimatorForward;
            args.UserAction = StmUserAction.MaintenanceProcedureSubProcedureEnter;
            Service.FireServiceMessage(this, args);
        }

        private void panbuttonY_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.MoveVCollimatorForward;
            args.UserAction = StmUserAction.MaintenanceProcedureSubProcedureEnter;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Checks sensor calibration, then alignment, then calibration, and shows the status for
        /// the first check that fails. Only when all three pass does it send a
        /// VerifyAdjustCollimator start with the kV and mA taken from the labels.
        /// </summary>
        private void panbuttonVerifyCalibration_MouseDown(object sender, MouseEventArgs e)
        {
            if (SensorCalibrated)
            {
                if (Aligned == StmDeviceComponentStatus.Supported)
                {
                    if (Calibrated == StmDeviceComponentStatus.Supported)
                    {
                        ServiceMessageArgs args = new ServiceMessageArgs();
                        args.Procedure = Procedure;
                        args.Command = ServiceCommand.SignalToStm;
                        // int.Parse throws FormatException if a label holds anything other than
                        // integer text.
                        args.Procedure_kV = int.Parse(lblkV.Text);
                        args.Procedure_mA = int.Parse(lblmA.Text);
                        args.StmProcedure = MaintenanceProcedure.VerifyAdjustCollimator;
                        args.UserAction = StmUserAction.MaintenanceProcedureStart;

                        Service.FireServiceMessage(this, args);
                    }
                    else
                    {
                        SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOCAL"));
                    }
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

        /// <summary>
        /// Cancels any active STM procedure and reports the finish to the control module. It also
        /// clears ProcedureStarted unconditionally and shows the exposure panel again, which the _1
        /// variant does not do.
        /// </summary>
        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = Procedure;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.MaintenanceProcedureCancel;

                Service.FireServiceMessage(this, args);
            }

            // Concatenating the enum gives its name, for example
            // "ServiceFinishProcedure=XRayPreheatCalibration".
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + Procedure);
            ProcedureStarted = false;
            pExposurePanel.Visible = true;
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }

       

        /// <summary>
        /// Sends one subprocedure start with the current label values. It is called from Continue
        /// and again on each subprocedure-complete message while ProcedureStarted is true, which
        /// makes the exposures repeat.
        /// </summary>
        private void StartSubProcedure1()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure_kV = int.Parse(lblkV.Text);
            args.Procedure_mA = int.Parse(lblmA.Text);
            args.StmProcedure = CurrentSubProcedure;
            args.UserAction = StmUserAction.MaintenanceProcedureSubProcedureStart;

            SetStatus(Translator.GetString("SERVICE_STATUS_MAKE_EXPOSURE"));
            Service.FireServiceMessage(this, args);       
        
        }

        /// <summary>
        /// SensorArmed is cleared so that a Cooling seen before this press cannot produce a count.
        /// Continue is hidden so a second press cannot start a parallel chain.
        /// </summary>
        private void panbuttonContinue_MouseDown(object sender, MouseEventArgs e)
        {          
            StartSubProcedure1();
            ProcedureStarted = true;
            SensorArmed = false;
            panbuttonContinue.Visible = false;
        }

        #endregion

        #region STM MESSAGES HANDLER

        /// <summary>
        /// Dispatches on the maintenance message code; any code not listed below is ignored.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                #region Current Procedure

                case MaintenanceMessageCode.SxParameter:

                    MaintenanceProcedure currentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                    // Recorded for every procedure, so both the Finish handlers and the
                    // motion-state handling know what is running.
                    CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                    // Only the preheat procedure answers with a start; for kV adjustment the
                    // message just records CurrentProcedure.
                    if (Procedure == ServiceProcedure.XRayPreheatCalibration)
                    {
                        ServiceMessageArgs argstmp = new ServiceMessageArgs();
                        argstmp.Procedure = Procedure;              
                        argstmp.Command = ServiceCommand.SignalToStm;
                        argstmp.StmProcedure = CurrentProcedure;
                        // Uses the fixed 60 kV and 4 mA, not the label values.
                        argstmp.Procedure_kV = 60;
                        argstmp.Procedure_mA = 4;
                        
                        argstmp.UserAction = StmUserAction.MaintenanceProcedureStart;

                        Service.FireServiceMessage(this, argstmp);
                        // A normal or preheat calibration status shows the cleared indicator panel
                        // and the Continue button. Any other status hides both and shows the
                        // startup message instead.
                        if (args.StmMaintenanceParameters.XRayParameters.Status == XRayCalibrationStatus.NormalCalibration ||
                            args.StmMaintenanceParameters.XRayParameters.Status == XRayCalibrationStatus.PreheatCalibration)
                        {
                           
                            ClearStatistics();
                            pnlStatistics.Visible = true;
                            panbuttonContinue.Visible = true;
                            stbStatus.Enabled = true;
                            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                        }
                        else
                        {
                            panbuttonContinue.Visible = false;
                            pnlStatistics.Visible = false;
                            stbStatus.Enabled = true;
                            SetStatus(Translator.GetString("SERVICE_STATUS_XRAYCALSWITCH"));
                            ShowStartupMessage();
                        }
                    }
                    break;

                #endregion

                #region Complete Procedure

                // Keeps the exposure chain going: each completed subprocedure starts the next one
                // until ProcedureStarted is cleared.
                case MaintenanceMessageCode.InvokeProcedureOperationSubProcedureComplete:
                    {
                        if (ProcedureStarted)
                        {
                            StartSubProcedure1();
                        }
                    }
                    break;

                #endregion

                // The whole block runs only when CurrentProcedure is ChangeKVCollimator; any other
                // value skips all of it.
                case MaintenanceMessageCode.MotionInfoCurrentMotionState:
                    {
                        MaintenanceProcedure procedure = CurrentProcedure;

                        switch (procedure)
                        {

                            case MaintenanceProcedure.ChangeKVCollimator:
                                // The SX and SY motor blocks write the same four labels. When both
                                // statuses are valid, SY wins: SX Moving true followed by SY
                                // Moving false leaves Moving gray.
                                if (args.StmMaintenanceParameters.SXMotorStatus.IsValid())
                                {
                                    TurnOnOffStatistic(ServiceStatistics.Pending,
                                        args.StmMaintenanceParameters.SXMotorStatus.MotionPending.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Moving,
                                        args.StmMaintenanceParameters.SXMotorStatus.Moving.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Home,
                                        args.StmMaintenanceParameters.SXMotorStatus.AtHome.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Center,
                                        args.StmMaintenanceParameters.SXMotorStatus.AtCenter.ToBoolean());
                                }
                                if (args.StmMaintenanceParameters.SYMotorStatus.IsValid())
                                {
                                    TurnOnOffStatistic(ServiceStatistics.Pending,
                                        args.StmMaintenanceParameters.SYMotorStatus.MotionPending.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Moving,
                                        args.StmMaintenanceParameters.SYMotorStatus.Moving.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Home,
                                        args.StmMaintenanceParameters.SYMotorStatus.AtHome.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Center,
                                        args.StmMaintenanceParameters.SYMotorStatus.AtCenter.ToBoolean());
                                }

                                if (args.StmMaintenanceParameters.CurrentXRayStatus.IsValid())
                                {
                                    TurnOnOffStatistic(ServiceStatistics.Ready,
                                        args.StmMaintenanceParameters.CurrentXRayStatus.Ready.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Cooling,
                                        args.StmMaintenanceParameters.CurrentXRayStatus.Cooling.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Exposing,
                                        args.StmMaintenanceParameters.CurrentXRayStatus.Exposing.ToBoolean());
                                    TurnOnOffStatistic(ServiceStatistics.Aligned,
                                        args.StmMaintenanceParameters.CurrentXRayStatus.Aligned.ToBoolean());

                                    // Counts exposures. Cooling true arms the count, and a later
                                    // Ready true adds one and disarms it. If a single message has
                                    // both Cooling and Ready true, the count is armed and consumed
                                    // within that message.
                                    if (ProcedureStarted)
                                    {
                                        if (args.StmMaintenanceParameters.CurrentXRayStatus.Cooling.ToBoolean())
                                        {
                                            SensorArmed = true;
                                        }
                                        if (SensorArmed &&
                                            args.StmMaintenanceParameters.CurrentXRayStatus.Ready.ToBoolean())
                                        {
                                            SensorArmed = false;
                                            ExposureCount++;
                                        }

                                        // While started, the exposure panel is visible exactly
                                        // while the X-ray status reports Cooling.
                                        pExposurePanel.Visible =
                                            args.StmMaintenanceParameters.CurrentXRayStatus.Cooling.ToBoolean();
                                    }
                                }

                                // Idle changes nothing. The three final statuses set Calibrated
                                // and hide Continue, and the two running statuses refresh the
                                // readouts.
                                switch (args.StmMaintenanceParameters.XRayParameters.Status)
                                {
                                    case XRayCalibrationStatus.Idle:
                                        break;

                                    // A good calibration result also hides Continue, so no further
                                    // exposure chain can be started from this screen.
                                    case XRayCalibrationStatus.AdjustedCalibration:
                                        Calibrated = StmDeviceComponentStatus.Good;
                                        TurnOnOffStatistic(ServiceStatistics.Calibrated, true);
                                        panbuttonContinue.Visible = false;
                                        break;

                                    // A bad result and a missing calibration are handled the same
                                    // way: Calibrated becomes Bad and its indicator turns gray.
                                    case XRayCalibrationStatus.BadCalibration:
                                        Calibrated = StmDeviceComponentStatus.Bad;
                                        TurnOnOffStatistic(ServiceStatistics.Calibrated, false);
                                        panbuttonContinue.Visible = false;
                                        break;

                                    case XRayCalibrationStatus.NoCalibration:
                                        Calibrated = StmDeviceComponentStatus.Bad;
                                        TurnOnOffStatistic(ServiceStatistics.Calibrated, false);
                                        panbuttonContinue.Visible = false;
                                        break;

                                    // Each readout is updated only when its value is non-zero, so
                                    // a zero keeps the previous text. F02 gives two decimals, for
                                    // example 4.5 becomes "4.50".
                                    case XRayCalibrationStatus.NormalCalibration:
                                        lblProcedure.Text = "NormalCal:";
                                        if (args.StmMaintenanceParameters.XRayParameters.Current != 0)
                                        {
                                            lblmAValueSet.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                       Current.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.Voltage != 0)
                                        {
                                            lblkVValueSet.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                       Voltage.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.FeedbackCurrentLevel != 0)
                                        {
                                            lblmAValue.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                    FeedbackCurrentLevel.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.FeedbackVoltageLevel != 0)
                                        {
                                            lblkVValue.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                    FeedbackVoltageLevel.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.ExposureTime != 0)
                                        {
                                            lblTime.Text = args.StmMaintenanceParameters.XRayParameters.ExposureTime.ToString();
                                        }
                                        // Forces pbCollimator to repaint so the exposure counter
                                        // overlay shows the current ExposureCount.
                                        pbCollimator.Invalidate();
                                        break;

                                    // Same handling as normal calibration, apart from the
                                    // procedure title.
                                    case XRayCalibrationStatus.PreheatCalibration:
                                        lblProcedure.Text = "PreheatCal:";
                                        if (args.StmMaintenanceParameters.XRayParameters.Current != 0)
                                        {
                                            lblmAValueSet.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                       Current.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.Voltage != 0)
                                        {
                                            lblkVValueSet.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                       Voltage.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.FeedbackCurrentLevel != 0)
                                        {
                                            lblmAValue.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                    FeedbackCurrentLevel.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.FeedbackVoltageLevel != 0)
                                        {
                                            lblkVValue.Text = args.StmMaintenanceParameters.XRayParameters.
                                                                    FeedbackVoltageLevel.ToString("F02");
                                        }
                                        if (args.StmMaintenanceParameters.XRayParameters.ExposureTime != 0)
                                        {
                                            lblTime.Text = args.StmMaintenanceParameters.XRayParameters.ExposureTime.ToString();
                                        }
                                        pbCollimator.Invalidate();
                                        break;
                                }
                                break;
                        }
                    }
                    break;

                // The status text is looked up by the message code itself rather than by a fixed
                // key.
                case MaintenanceMessageCode.UserActionBox:
                    {
                        string messageStatus = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                        SetStatus(messageStatus);
                    }

                    break;

                // Both failure codes show their translated text. FinishProcedure runs only while a
                // procedure is recorded, and because it resets CurrentProcedure, a repeated
                // failure does not finish twice.
                case MaintenanceMessageCode.MaintenanceProcedureStartSubProcedureFail:
                case MaintenanceMessageCode.MaintenanceProcedureEnterFail:
                    {
                        string messageStatus = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                        SetStatus(messageStatus);
                        if (CurrentProcedure != MaintenanceProcedure.None)
                        {
                            FinishProcedure();
                        }
                    }
                    break;

                case MaintenanceMessageCode.InvokeProcedureFailed:
                    {
                        string messageStatus = Translator.GetString("SERVICE_STATUS_PROC_FAILURE");
                        SetStatus(messageStatus);
                    }
                    break;

                // Clearing ProcedureStarted stops the subprocedure-complete chain. The indicators
                // are then reset with only Calibrated lit.
                case MaintenanceMessageCode.InvokeProcedureSuccess:
                    ProcedureStarted = false;
                    ClearStatistics();
                    TurnOnOffStatistic(ServiceStatistics.Calibrated, true);
                    string messageStatus1 = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                    SetStatus(messageStatus1);
                    break;

                case MaintenanceMessageCode.RepeatMessage:
                    {
                        string messageStatus = Translator.GetString("SERVICE_STATUS_RFI");
                        SetStatus(messageStatus);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles commands from the service layer. Out-of-range kV or mA values are dropped
        /// silently, because the Update_kV and Update_mA results are ignored here.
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

        #region Voltage Current Panel

        /// <summary>
        /// Shows the pressed version of the arrow that matches the current state; the state itself
        /// changes only on mouse up.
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

        /// <summary>
        /// Toggles the panel on release, and each branch also restores the unpressed arrow image.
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

        /// <summary>
        /// Collapsing to 50 pixels leaves room for the expander arrow; the width is a fixed pixel
        /// value.
        /// </summary>
        public void CloseVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowLeft;
            pnlVoltageCurrent.Width = 50;
            PanelExpanded = false;
        }

        public void OpenVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowRight;
            pnlVoltageCurrent.Width = 388;
            PanelExpanded = true;
        }
        /// <summary>
        /// Limits are inclusive: a value equal to Min_kV or Max_kV is accepted. A rejected value
        /// returns false and leaves the label untouched.
        /// </summary>
        private bool Update_kV(int value)
        {
            if ((value > ModuleConfiguration.VoltageLimits.Max_kV))
            {
                return false;
            }
            if ((value < ModuleConfiguration.VoltageLimits.Min_kV))
            {
                return false;
            }
            lblkV.Text = value.ToString();
            return true;
        }

        /// <summary>
        /// Uses the mA limits from VoltageLimits with the same inclusive rule and untouched label
        /// on rejection.
        /// </summary>
        private bool Update_mA(int value)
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

       

        /// <summary>
        /// Steps kV by 2, for example 60 becomes 62, and notifies the control module only if
        /// Update_kV accepted the value. Convert.ToInt16 throws on non-numeric text or anything
        /// beyond the Int16 range.
        /// </summary>
        private void btnkVUp_Click(object sender, EventArgs e)
        {
            int value = Convert.ToInt16(lblkV.Text) + 2;

            if (Update_kV(value))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + value);
            }
        }

        /// <summary>
        /// Steps kV down by 2, with the same range check and the same notification rule as the up
        /// button.
        /// </summary>
        private void btnkVDown_Click(object sender, EventArgs e)
        {
            int value = Convert.ToInt16(lblkV.Text) - 2;
            if (Update_kV(value))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + value);
            }
        }

        /// <summary>
        /// mA steps by 1 in each direction, with the same accept-then-notify order as the kV
        /// buttons.
        /// </summary>
        private void btnmAUp_Click(object sender, EventArgs e)
        {
            int value = Convert.ToInt16(lblmA.Text) + 1;
            if (Update_mA(value))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + value);
            }
        }

        private void btnmADown_Click(object sender, EventArgs e)
        {
            int value = Convert.ToInt16(lblmA.Text) - 1;
            if (Update_mA(value))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + value);
            }
        }

         #endregion

        /// <summary>
        /// Has an empty body, so the constructor's calls to it change nothing on screen.
        /// </summary>
        private void ShowParameters(bool show)
        {
        }

        /// <summary>
        /// The handler InitializeComponent attaches to panbuttonFinish. It clears ProcedureStarted
        /// and the indicators only when a procedure is recorded, and it leaves pExposurePanel as it
        /// is.
        /// </summary>
        private void panbuttonFinish_MouseDown_1(object sender, MouseEventArgs e)
        {
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                ProcedureStarted = false;
                ClearStatistics();
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = Procedure;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.MaintenanceProcedureCancel;
                
                Service.FireServiceMessage(this, args);                
            }

            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + Procedure);
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
            
        }

       
        /// <summary>
        /// Draws the count twice, first in black offset by 2 left and 2 down as a shadow, then in
        /// white. With a 300 x 200 box and 12 x 14 text, the white string lands at x = 100 - 4 = 96
        /// and y = 100 - 7 = 93, and the shadow at (94, 95).
        /// </summary>
        private void OnPbCollimator_paint(object sender, PaintEventArgs e)
        {
            if (ExposureCount > 0)
            {
                e.Graphics.DrawString(
                    ExposureCount.ToString(),
                                        this.Font,
                                        new SolidBrush(Color.Black),
                    pbCollimator.Width / 3 -
                    e.Graphics.MeasureString(
                    ExposureCount.ToString(),
                                                this.Font).Width / 3 - 2,
                    pbCollimator.Height / 2 -
                    e.Graphics.MeasureString(
                    ExposureCount.ToString(),
                                                this.Font).Height / 2 + 2);

                e.Graphics.DrawString(
                    ExposureCount.ToString(),
                                        this.Font,
                                        new SolidBrush(Color.White),
                    pbCollimator.Width / 3 -
                   e.Graphics.MeasureString(
                   ExposureCount.ToString(),
                                               this.Font).Width / 3,
                    pbCollimator.Height / 2 -
                   e.Graphics.MeasureString(
                   ExposureCount.ToString(),
                                               this.Font).Height / 2);
            }
        }

        /// <summary>
        /// Builds and lays out the child controls from resources with layout suspended. The event
        /// hookups made here are Continue's MouseDown, Finish's MouseDown to
        /// panbuttonFinish_MouseDown_1, and pbCollimator's Paint.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_XRayCal));
            this.pbCollimator = new System.Windows.Forms.PictureBox();
            this.pnlStatistics = new System.Windows.Forms.Panel();
            this.lblAligned = new System.Windows.Forms.Label();
            this.lblReady = new System.Windows.Forms.Label();
            this.lblExposing = new System.Windows.Forms.Label();
            this.lblCooling = new System.Windows.Forms.Label();
            this.lblCenter = new System.Windows.Forms.Label();
            this.lblHome = new System.Windows.Forms.Label();
            this.lblCalibrated = new System.Windows.Forms.Label();
            this.lblMoving = new System.Windows.Forms.Label();
            this.lblPending = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pnlVoltageCurrent = new System.Windows.Forms.Panel();
            this.btnkVDown = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnkVUp = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnmADown = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnmAUp = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblkV = new SolriDor.Panoramic.WinCE.VoltageCurrent();
            this.pbPanelExpander = new System.Windows.Forms.PictureBox();
            this.lblmA = new SolriDor.Panoramic.WinCE.VoltageCurrent();
            this.scrollingText1 = new SolriDor.Panoramic.WinCE.ScrollingText();
            this.panbuttonContinue = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonFinish = new SolriDor.Panoramic.WinCE.PanButton();
            this.stbStatus = new SolriDor.Panoramic.WinCE.ScrollingTextBorder();
            this.lblFeedback = new System.Windows.Forms.Label();
            this.lblkVValue = new System.Windows.Forms.Label();
            this.lvlkVTitle = new System.Windows.Forms.Label();
            this.lblmATitle = new System.Windows.Forms.Label();
            this.lblmAValue = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblmAValueSet = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblkVValueSet = new System.Windows.Forms.Label();
            this.lblProcedure = new System.Windows.Forms.Label();
            this.lvlms = new System.Windows.Forms.Label();
            this.lblTime = new System.Windows.Forms.Label();
            this.lblDuration = new System.Windows.Forms.Label();
            this.pExposurePanel = new System.Windows.Forms.Panel();
            this.pnlStatistics.SuspendLayout();
            this.pnlVoltageCurrent.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbCollimator
            // 
            resources.ApplyResources(this.pbCollimator, "pbCollimator");
            this.pbCollimator.Name = "pbCollimator";
            this.pbCollimator.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPbCollimator_paint);

            // 
            // pnlStatistics
            // 
            this.pnlStatistics.BackColor = System.Drawing.Color.Black;
            this.pnlStatistics.Controls.Add(this.lblAligned);
            this.pnlStatistics.Controls.Add(this.lblReady);
            this.pnlStatistics.Controls.Add(this.lblExposing);
            this.pnlStatistics.Controls.Add(this.lblCooling);
            this.pnlStatistics.Controls.Add(this.lblCenter);
            this.pnlStatistics.Controls.Add(this.lblHome);
            this.pnlStatistics.Controls.Add(this.lblCalibrated);
            this.pnlStatistics.Controls.Add(this.lblMoving);
            this.pnlStatistics.Controls.Add(this.lblPending);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            // 
            // lblAligned
            // 
            resources.ApplyResources(this.lblAligned, "lblAligned");
            this.lblAligned.ForeColor = System.Drawing.Color.Gray;
            this.lblAligned.Name = "lblAligned";
            // 
            // lblReady
            // 
            resources.ApplyResources(this.lblReady, "lblReady");
            this.lblReady.ForeColor = System.Drawing.Color.Gray;
            this.lblReady.Name = "lblReady";
            // 
            // lblExposing
            // 
            resources.ApplyResources(this.lblExposing, "lblExposing");
            this.lblExposing.ForeColor = System.Drawing.Color.Gray;
            this.lblExposing.Name = "lblExposing";
            // 
            // lblCooling
            // 
            resources.ApplyResources(this.lblCooling, "lblCooling");
            this.lblCooling.ForeColor = System.Drawing.Color.Gray;
            this.lblCooling.Name = "lblCooling";
            // 
            // lblCenter
            // 
            resources.ApplyResources(this.lblCenter, "lblCenter");
            this.lblCenter.ForeColor = System.Drawing.Color.Gray;
            this.lblCenter.Name = "lblCenter";
            // 
            // lblHome
            // 
            resources.ApplyResources(this.lblHome, "lblHome");
            this.lblHome.ForeColor = System.Drawing.Color.Gray;
            this.lblHome.Name = "lblHome";
            // 
            // lblCalibrated
            // 
            resources.ApplyResources(this.lblCalibrated, "lblCalibrated");
            this.lblCalibrated.ForeColor = System.Drawing.Color.Gray;
            this.lblCalibrated.Name = "lblCalibrated";
            // 
            // lblMoving
            // 
            resources.ApplyResources(this.lblMoving, "lblMoving");
            this.lblMoving.ForeColor = System.Drawing.Color.Gray;
            this.lblMoving.Name = "lblMoving";
            // 
            // lblPending
            // 
            resources.ApplyResources(this.lblPending, "lblPending");
            this.lblPending.ForeColor = System.Drawing.Color.Gray;
            this.lblPending.Name = "lblPending";
            // 
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            // 
            // pnlVoltageCurrent
            // 
            this.pnlVoltageCurrent.BackColor = System.Drawing.Color.Black;
            this.pnlVoltageCurrent.Controls.Add(this.btnkVDown);
            this.pnlVoltageCurrent.Controls.Add(this.btnkVUp);
            this.pnlVoltageCurrent.Controls.Add(this.btnmADown);
            this.pnlVoltageCurrent.Controls.Add(this.btnmAUp);
            this.pnlVoltageCurrent.Controls.Add(this.lblkV);
            this.pnlVoltageCurrent.Controls.Add(this.pbPanelExpander);
            this.pnlVoltageCurrent.Controls.Add(this.lblmA);
            resources.ApplyResources(this.pnlVoltageCurrent, "pnlVoltageCurrent");
            this.pnlVoltageCurrent.Name = "pnlVoltageCurrent";
            // 
            // btnkVDown
            // 
            this.btnkVDown.BackColor = System.Drawing.Color.Black;
            this.btnkVDown.BorderColor = System.Drawing.Color.Red;
            this.btnkVDown.BorderWidth = 1;
            this.btnkVDown.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVDown.ColorStart = System.Drawing.Color.Red;
            this.btnkVDown.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnkVDown, "btnkVDown");
            this.btnkVDown.ForeColor = System.Drawing.Color.White;
            this.btnkVDown.Image = ((System.Drawing.Image)(resources.GetObject("btnkVDown.Image")));
            this.btnkVDown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVDown.ImagePressed")));
            this.btnkVDown.Name = "btnkVDown";
            this.btnkVDown.OffsetEnd = 0;
            this.btnkVDown.OffsetStart = 0;
            this.btnkVDown.Selected = true;
            this.btnkVDown.ShowKnob = false;
            this.btnkVDown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVDown.TextSecondary = "";
            this.btnkVDown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVDown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            // 
            // btnkVUp
            // 
            this.btnkVUp.BackColor = System.Drawing.Color.Black;
            this.btnkVUp.BorderColor = System.Drawing.Color.Red;
            this.btnkVUp.BorderWidth = 1;
            this.btnkVUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVUp.ColorStart = System.Drawing.Color.Red;
            this.btnkVUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnkVUp, "btnkVUp");
            this.btnkVUp.ForeColor = System.Drawing.Color.White;
            this.btnkVUp.Image = ((System.Drawing.Image)(resources.GetObject("btnkVUp.Image")));
            this.btnkVUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVUp.ImagePressed")));
            this.btnkVUp.Name = "btnkVUp";
            this.btnkVUp.OffsetEnd = 0;
            this.btnkVUp.OffsetStart = 0;
            this.btnkVUp.Selected = true;
            this.btnkVUp.ShowKnob = false;
            this.btnkVUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVUp.TextSecondary = "";
            this.btnkVUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            // 
            // btnmADown
            // 
            this.btnmADown.BackColor = System.Drawing.Color.Black;
            this.btnmADown.BorderColor = System.Drawing.Color.Red;
            this.btnmADown.BorderWidth = 1;
            this.btnmADown.ColorEnd = System.Drawing.Color.Blue;
            this.btnmADown.ColorStart = System.Drawing.Color.Red;
            this.btnmADown.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnmADown, "btnmADown");
            this.btnmADown.ForeColor = System.Drawing.Color.White;
            this.btnmADown.Image = ((System.Drawing.Image)(resources.GetObject("btnmADown.Image")));
            this.btnmADown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmADown.ImagePressed")));
            this.btnmADown.Name = "btnmADown";
            this.btnmADown.OffsetEnd = 0;
            this.btnmADown.OffsetStart = 0;
            this.btnmADown.Selected = true;
            this.btnmADown.ShowKnob = false;
            this.btnmADown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmADown.TextSecondary = "";
            this.btnmADown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmADown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            // 
            // btnmAUp
            // 
            this.btnmAUp.BackColor = System.Drawing.Color.Black;
            this.btnmAUp.BorderColor = System.Drawing.Color.Red;
            this.btnmAUp.BorderWidth = 1;
            this.btnmAUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnmAUp.ColorStart = System.Drawing.Color.Red;
            this.btnmAUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnmAUp, "btnmAUp");
            this.btnmAUp.ForeColor = System.Drawing.Color.White;
            this.btnmAUp.Image = ((System.Drawing.Image)(resources.GetObject("btnmAUp.Image")));
            this.btnmAUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmAUp.ImagePressed")));
            this.btnmAUp.Name = "btnmAUp";
            this.btnmAUp.OffsetEnd = 0;
            this.btnmAUp.OffsetStart = 0;
            this.btnmAUp.Selected = true;
            this.btnmAUp.ShowKnob = false;
            this.btnmAUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmAUp.TextSecondary = "";
            this.btnmAUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmAUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            // 
            // lblkV
            // 
            this.lblkV.AutoSize = false;
            this.lblkV.BackColor = System.Drawing.Color.Black;
            this.lblkV.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblkV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblkV.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblkV, "lblkV");
            this.lblkV.ForeColor = System.Drawing.Color.Lime;
            this.lblkV.Index = 0;
            this.lblkV.IsPressed = false;
            this.lblkV.Name = "lblkV";
            this.lblkV.PressedColor = System.Drawing.Color.Lime;
            this.lblkV.TextDefault = "";
            this.lblkV.TextSuffix = "kV";
            // 
            // pbPanelExpander
            // 
            resources.ApplyResources(this.pbPanelExpander, "pbPanelExpander");
            this.pbPanelExpander.Name = "pbPanelExpander";
            // 
            // lblmA
            // 
            this.lblmA.AutoSize = false;
            this.lblmA.BackColor = System.Drawing.Color.Black;
            this.lblmA.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblmA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblmA.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblmA, "lblmA");
            this.lblmA.ForeColor = System.Drawing.Color.Lime;
            this.lblmA.Index = 0;
            this.lblmA.IsPressed = false;
            this.lblmA.Name = "lblmA";
            this.lblmA.PressedColor = System.Drawing.Color.Lime;
            this.lblmA.TextDefault = "";
            this.lblmA.TextSuffix = "mA";
            // 
            // scrollingText1
            // 
            this.scrollingText1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = System.Drawing.Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            // 
            // panbuttonContinue
            // 
            this.panbuttonContinue.BackColor = System.Drawing.Color.Black;
            this.panbuttonContinue.EnableSound = true;
            resources.ApplyResources(this.panbuttonContinue, "panbuttonContinue");
            this.panbuttonContinue.ForeColor = System.Drawing.Color.White;
            this.panbuttonContinue.Name = "panbuttonContinue";
            this.panbuttonContinue.Selected = true;
            this.panbuttonContinue.TextShadow = true;
            this.panbuttonContinue.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonContinue_MouseDown);
            // 
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonFinish_MouseDown_1);
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // lblFeedback
            // 
            resources.ApplyResources(this.lblFeedback, "lblFeedback");
            this.lblFeedback.ForeColor = System.Drawing.Color.White;
            this.lblFeedback.Name = "lblFeedback";
            // 
            // lblkVValue
            // 
            resources.ApplyResources(this.lblkVValue, "lblkVValue");
            this.lblkVValue.ForeColor = System.Drawing.Color.White;
            this.lblkVValue.Name = "lblkVValue";
            // 
            // lvlkVTitle
            // 
            resources.ApplyResources(this.lvlkVTitle, "lvlkVTitle");
            this.lvlkVTitle.ForeColor = System.Drawing.Color.White;
            this.lvlkVTitle.Name = "lvlkVTitle";
            // 
            // lblmATitle
            // 
            resources.ApplyResources(this.lblmATitle, "lblmATitle");
            this.lblmATitle.ForeColor = System.Drawing.Color.White;
            this.lblmATitle.Name = "lblmATitle";
            // 
            // lblmAValue
            // 
            resources.ApplyResources(this.lblmAValue, "lblmAValue");
            this.lblmAValue.ForeColor = System.Drawing.Color.White;
            this.lblmAValue.Name = "lblmAValue";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // lblmAValueSet
            // 
            resources.ApplyResources(this.lblmAValueSet, "lblmAValueSet");
            this.lblmAValueSet.ForeColor = System.Drawing.Color.White;
            this.lblmAValueSet.Name = "lblmAValueSet";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Name = "label3";
            // 
            // lblkVValueSet
            // 
            resources.ApplyResources(this.lblkVValueSet, "lblkVValueSet");
            this.lblkVValueSet.ForeColor = System.Drawing.Color.White;
            this.lblkVValueSet.Name = "lblkVValueSet";
            // 
            // lblProcedure
            // 
            resources.ApplyResources(this.lblProcedure, "lblProcedure");
            this.lblProcedure.ForeColor = System.Drawing.Color.White;
            this.lblProcedure.Name = "lblProcedure";


            // 
            // lvlms
            // 
            resources.ApplyResources(this.lvlms, "lvlms");
            this.lvlms.ForeColor = System.Drawing.Color.White;
            this.lvlms.Name = "lvlms";
            // 
            // lblTime
            // 
            resources.ApplyResources(this.lblTime, "lblTime");
            this.lblTime.ForeColor = System.Drawing.Color.White;
            this.lblTime.Name = "lblTime";
            // 
            // lblDuration
            // 
            resources.ApplyResources(this.lblDuration, "lblDuration");
            this.lblDuration.ForeColor = System.Drawing.Color.White;
            this.lblDuration.Name = "lblDuration";

            // 
            // pExposurePanel
            // 
            pExposurePanel.BackColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.pExposurePanel, "pExposurePanel");
            this.pExposurePanel.Name = "pExposurePanel";



            // 
            // srvc_XRayCal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pExposurePanel);
            this.Controls.Add(this.lblDuration);
            this.Controls.Add(this.lvlms);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblmAValueSet);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblkVValueSet);
            this.Controls.Add(this.lblProcedure);
            this.Controls.Add(this.lblmATitle);
            this.Controls.Add(this.lblmAValue);
            this.Controls.Add(this.lvlkVTitle);
            this.Controls.Add(this.lblkVValue);
            this.Controls.Add(this.lblFeedback);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.pnlVoltageCurrent);
            this.Controls.Add(this.panbuttonContinue);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.pnlStatistics);
            this.Controls.Add(this.pbCollimator);
            this.Controls.Add(this.stbStatus);
            resources.ApplyResources(this, "$this");
            this.Name = "srvc_XRayCal";
            this.pnlStatistics.ResumeLayout(false);
            this.pnlVoltageCurrent.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Names the indicators for TurnOnOffStatistic. ButtonUp and ButtonDown have no label case
        /// there, so passing them only triggers the Update call.
        /// </summary>
        public enum ServiceStatistics
        {
            Pending,
            Home,
            Center,
            Calibrated,
            Moving,
            Ready,
            Cooling,
            Exposing,
            Aligned,
            ButtonUp,
            ButtonDown
        }
    }
}
