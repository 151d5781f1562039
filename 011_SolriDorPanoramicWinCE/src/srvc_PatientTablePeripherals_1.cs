/*
 * Runs the service screen for the patient table peripherals procedure, which mirrors hardware keys
 * and switches on screen. StartProcedure sends a Start signal through Service.FireServiceMessage,
 * but the task panel only appears once the STM reports PROCEDURE_STARTED for this procedure. After
 * that, keypad status messages redraw the indicator buttons and the potentiometer label.
 * CurrentProcedure is the shared state: it gates keypad handling, and it decides whether a finish
 * resets this screen or reports the procedure finished.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    public class srvc_PatientTablePeripherals_1 : UserControl, IServiceScreen
    {
        #region Enums

        /// <summary>
        /// Selects which indicator button TurnOnOffControl redraws, one value per hardware key or
        /// switch mirrored on screen.
        /// </summary>
        public enum PatientTableControls
        {
            ColumnUp,
            ColumnDown,
            WandsOpenClose,
            LasersOnOff,
            EmergencySwitch
        }

        #endregion Enums

        #region Member Variables

        /// <summary>
        /// Stays NONE until the STM confirms this procedure started, and returns to NONE on the
        /// first finish.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;

        private IContainer components;
        public PanButton panbuttonColumnUp;
        public PanButton panbuttonColumnDown;
        public PanButton panbuttonWandsOpenClose;
        public PanButton panbuttonLasersOnOff;
        private PanButton panbuttonFinish;
        private PanButton panbuttonEmergencyStop;
        private ScrollingTextBorder stbStatus;
        private ScrollingText scrollingText1;
        private Panel pnlTasks;
        private PictureBox pictureBox1;
        private Label lblCuspidPotValue;
        private Label lblCuspidPotTitle;

        #endregion Member Variables

        #region Constructor(s)

        /// <summary>
        /// default constructor.
        /// </summary>
        public srvc_PatientTablePeripherals_1()
        {
            // The screen starts in the NONE state, so SetProcedureSelection hides the task panel
            // and clears the value label before any message arrives.
            InitializeComponent();
            CurrentProcedure = MaintenanceProcedure.NONE;
            this.SetProcedureSelection(this.CurrentProcedure);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="srvc_PatientTablePeripherals_1"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="style">The style.</param>
        public srvc_PatientTablePeripherals_1(Control parent, DockStyle style)
            : this()
        {
            this.Parent = parent;
            this.Dock = style;
        }

        #endregion Constructor(s)

        #region private Functions

        /// <summary>
        /// Redraws the matching button as pressed or released. A value outside the enum matches no
        /// case, so only the repaint runs.
        /// </summary>
        public void TurnOnOffControl(PatientTableControls control, bool turnon)
        {
            switch (control)
            {
                case PatientTableControls.ColumnDown:
                    this.panbuttonColumnDown.DrawButton(turnon);
                    break;

                case PatientTableControls.ColumnUp:
                    this.panbuttonColumnUp.DrawButton(turnon);
                    break;

                case PatientTableControls.LasersOnOff:
                    this.panbuttonLasersOnOff.DrawButton(turnon);
                    break;

                case PatientTableControls.WandsOpenClose:
                    this.panbuttonWandsOpenClose.DrawButton(turnon);
                    break;

                case PatientTableControls.EmergencySwitch:
                    this.panbuttonEmergencyStop.DrawButton(turnon);
                    break;
            }

            // Forces an immediate repaint, so each key change shows without waiting for the
            // message loop.
            this.Update();
        }

        /// <summary>
        /// Releases all five indicators, so pressed states left from an earlier run don't survive a
        /// change of procedure.
        /// </summary>
        private void ClearControls()
        {
            this.panbuttonColumnDown.DrawButton(false);
            this.panbuttonColumnUp.DrawButton(false);
            this.panbuttonLasersOnOff.DrawButton(false);
            this.panbuttonWandsOpenClose.DrawButton(false);
            this.panbuttonEmergencyStop.DrawButton(false);
        }

        /// <summary>
        /// For PATIENT_TABLE_PERIPHERALS it shows the panel and the start status. Any other value,
        /// including NONE, hides the panel and blanks the potentiometer value.
        /// </summary>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            this.ClearControls();

            switch (procedure)
            {
                case MaintenanceProcedure.PATIENT_TABLE_PERIPHERALS:
                    this.pnlTasks.Visible = true;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;

                default:
                    this.pnlTasks.Visible = false;
                    this.lblCuspidPotValue.Text = String.Empty;
                    break;
            }

            this.Update();
        }


        /// <summary>
        /// The text is assigned first, then the border is shown only for non-empty text, so null or
        /// "" hides the status area.
        /// </summary>
        private void SetStatus(string status)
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

        /// <summary>
        /// The value 65535 (UInt16.MaxValue) is shown as "N/A" instead of a number. For example,
        /// 1234 is shown as "1234".
        /// </summary>
        private void SetPosition(int value)
        {
            if (value == UInt16.MaxValue)
            {
                this.lblCuspidPotValue.Text = "N/A";
            }
            else
            {
                this.lblCuspidPotValue.Text = value.ToString();
            }
        }

        #endregion private Functions

        #region Public Functions

        /// <summary>
        /// Only sends the request and leaves CurrentProcedure unchanged. The screen switches state
        /// when OnStmServiceMessage receives PROCEDURE_STARTED.
        /// </summary>
        public void StartProcedure()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.PatientTablePeripherals;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.PATIENT_TABLE_PERIPHERALS;
            args.UserAction = StmUserAction.Start;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Works in two stages. While a procedure is active, it only resets local state to NONE and
        /// hides the panel. When already NONE, it fires a FinishProcedure command for this
        /// procedure.
        /// </summary>
        private void FinishProcedure()
        {
            if (this.CurrentProcedure != MaintenanceProcedure.NONE)
            {
                this.CurrentProcedure = MaintenanceProcedure.NONE;

                this.SetProcedureSelection(this.CurrentProcedure);
            }
            else
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Command = ServiceCommand.FinishProcedure;
                args.Procedure = ServiceProcedure.PatientTablePeripherals;
                Service.FireServiceMessage(this, args);
            }
        }

        #endregion Public Functions

        #region Event Handlers

        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            // A Quit is sent to the STM only while the procedure is active, and it carries the
            // current procedure.
            if (this.CurrentProcedure != MaintenanceProcedure.NONE)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.PatientTablePeripherals;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.Quit;
                Service.FireServiceMessage(this, args);
            }

            // The enum is concatenated by name, giving
            // "ServiceFinishProcedure=PatientTablePeripherals".
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.PatientTablePeripherals);
            this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            // Runs after the status is set. With an active procedure this call only resets the
            // screen, and a later Finish press with state NONE fires the FinishProcedure command.
            this.FinishProcedure();
        }

        /// <summary>
        /// Handles STM messages by code. Codes other than the three below are ignored.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.PROCEDURE_STARTED:

                    // A start confirmation for any other procedure leaves this screen's state
                    // untouched.
                    if (args.StmMaintenanceParameters.CurrentProcedure != MaintenanceProcedure.PATIENT_TABLE_PERIPHERALS)
                    {
                        break; ;
                    }

                    this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;

                    this.SetProcedureSelection(this.CurrentProcedure);
                    break;

                case MaintenanceMessageCode.KEYPAD_STATUS_INFORMATION:

                    // Key updates are dropped until the start is confirmed, so the indicators
                    // never move while the panel is hidden.
                    if (this.CurrentProcedure == MaintenanceProcedure.NONE)
                    {
                        return;
                    }

                    // Each status group is checked for validity on its own, so an invalid group
                    // skips only its own indicators.
                    if (args.StmMaintenanceParameters.CurrentKeypadStatus.IsValid())
                    {
                        this.TurnOnOffControl(PatientTableControls.ColumnUp, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnUp_Key.ToBoolean());
                        this.TurnOnOffControl(PatientTableControls.ColumnDown, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnDown_Key.ToBoolean());
                        this.TurnOnOffControl(PatientTableControls.WandsOpenClose, args.StmMaintenanceParameters.CurrentKeypadStatus.Wands_Key.ToBoolean());
                        this.TurnOnOffControl(PatientTableControls.LasersOnOff, args.StmMaintenanceParameters.CurrentKeypadStatus.Lasers_Key.ToBoolean());
                    }

                    if (args.StmMaintenanceParameters.CurrentSwitchStatus.IsValid())
                    {
                        this.TurnOnOffControl(PatientTableControls.EmergencySwitch, args.StmMaintenanceParameters.CurrentSwitchStatus.EmergencyStop_Switch.ToBoolean());
                    }

                    if (args.StmMaintenanceParameters.CurrentLasersStatus.IsValid())
                    {
                        this.SetPosition(args.StmMaintenanceParameters.CurrentLasersStatus.PositionPotentiometerValue);
                    }
                    break;

                case MaintenanceMessageCode.ERROR_INFORMATION:
                    // The error text is looked up by the message code itself, then shown with a
                    // red border.
                    string strError = Translator.GetString(args.StmParameters.MaintenanceMessageCode);

                    this.SetStatus(strError);
                    this.stbStatus.SetImage(ScrollingTextBorder.BorderColor.Red);
                    
                    // An active procedure is reset to NONE here, so later keypad messages are
                    // ignored until a new start confirmation.
                    if (this.CurrentProcedure != MaintenanceProcedure.NONE)
                    {
                        this.FinishProcedure();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only to FinishProcedure commands and ignores every other command.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));

                    this.FinishProcedure();
                    break;

                default:
                    break;
            }
        }

        #endregion Event Handlers

        #region Component Designer generated code

        /// <summary>
        /// Builds the layout from the resources. The five indicators are toggle buttons with sound
        /// off and with pressed and released images, and Finish is the only control with a handler.
        /// The indicators and the potentiometer labels sit inside pnlTasks, so hiding that panel
        /// hides them all together.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(srvc_PatientTablePeripherals_1));
            this.pnlTasks = new Panel();
            this.lblCuspidPotTitle = new Label();
            this.lblCuspidPotValue = new Label();
            this.panbuttonEmergencyStop = new PanButton();
            this.panbuttonColumnUp = new PanButton();
            this.panbuttonColumnDown = new PanButton();
            this.panbuttonWandsOpenClose = new PanButton();
            this.panbuttonLasersOnOff = new PanButton();
            this.pictureBox1 = new PictureBox();
            this.panbuttonFinish = new PanButton();
            this.scrollingText1 = new ScrollingText();
            this.stbStatus = new ScrollingTextBorder();
            this.pnlTasks.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = Color.Black;
            this.pnlTasks.Controls.Add(this.lblCuspidPotTitle);
            this.pnlTasks.Controls.Add(this.lblCuspidPotValue);
            this.pnlTasks.Controls.Add(this.panbuttonEmergencyStop);
            this.pnlTasks.Controls.Add(this.panbuttonColumnUp);
            this.pnlTasks.Controls.Add(this.panbuttonColumnDown);
            this.pnlTasks.Controls.Add(this.panbuttonWandsOpenClose);
            this.pnlTasks.Controls.Add(this.panbuttonLasersOnOff);
            this.pnlTasks.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            // 
            // lblCuspidPotTitle
            // 
            resources.ApplyResources(this.lblCuspidPotTitle, "lblCuspidPotTitle");
            this.lblCuspidPotTitle.ForeColor = Color.White;
            this.lblCuspidPotTitle.Name = "lblCuspidPotTitle";
            // 
            // lblCuspidPotValue
            // 
            resources.ApplyResources(this.lblCuspidPotValue, "lblCuspidPotValue");
            this.lblCuspidPotValue.ForeColor = Color.White;
            this.lblCuspidPotValue.Name = "lblCuspidPotValue";
            // 
            // panbuttonEmergencyStop
            // 
            resources.ApplyResources(this.panbuttonEmergencyStop, "panbuttonEmergencyStop");
            this.panbuttonEmergencyStop.EnableSound = false;
            this.panbuttonEmergencyStop.Image = (Image)resources.GetObject("panbuttonEmergencyStop.Image");
            this.panbuttonEmergencyStop.ImagePressed = (Image)resources.GetObject("panbuttonEmergencyStop.ImagePressed");
            this.panbuttonEmergencyStop.Name = "panbuttonEmergencyStop";
            this.panbuttonEmergencyStop.Selected = true;
            this.panbuttonEmergencyStop.ToggleButton = true;
            // 
            // panbuttonColumnUp
            // 
            resources.ApplyResources(this.panbuttonColumnUp, "panbuttonColumnUp");
            this.panbuttonColumnUp.EnableSound = false;
            this.panbuttonColumnUp.Image = (Image)resources.GetObject("panbuttonColumnUp.Image");
            this.panbuttonColumnUp.ImagePressed = (Image)resources.GetObject("panbuttonColumnUp.ImagePressed");
            this.panbuttonColumnUp.Name = "panbuttonColumnUp";
            this.panbuttonColumnUp.Selected = true;
            this.panbuttonColumnUp.ToggleButton = true;
            // 
            // panbuttonColumnDown
            // 
            resources.ApplyResources(this.panbuttonColumnDown, "panbuttonColumnDown");
            this.panbuttonColumnDown.EnableSound = false;
            this.panbuttonColumnDown.Image = (Image)resources.GetObject("panbuttonColumnDown.Image");
            this.panbuttonColumnDown.ImagePressed = (Image)resources.GetObject("panbuttonColumnDown.ImagePressed");
            this.panbuttonColumnDown.Name = "panbuttonColumnDown";
            this.panbuttonColumnDown.Selected = true;
            this.panbuttonColumnDown.ToggleButton = true;
            // 
            // panbuttonWandsOpenClose
            // 
            resources.ApplyResources(this.panbuttonWandsOpenClose, "panbuttonWandsOpenClose");
            this.panbuttonWandsOpenClose.EnableSound = false;
            this.panbuttonWandsOpenClose.Image = (Image)resources.GetObject("panbuttonWandsOpenClose.Image");
            this.panbuttonWandsOpenClose.ImagePressed = (Image)resources.GetObject("panbuttonWandsOpenClose.ImagePressed");
            this.panbuttonWandsOpenClose.Name = "panbuttonWandsOpenClose";
            this.panbuttonWandsOpenClose.Selected = true;
            this.panbuttonWandsOpenClose.ToggleButton = true;
            // 
            // panbuttonLasersOnOff
            // 
            resources.ApplyResources(this.panbuttonLasersOnOff, "panbuttonLasersOnOff");
            this.panbuttonLasersOnOff.EnableSound = false;
            this.panbuttonLasersOnOff.Image = (Image)resources.GetObject("panbuttonLasersOnOff.Image");
            this.panbuttonLasersOnOff.ImagePressed = (Image)resources.GetObject("panbuttonLasersOnOff.ImagePressed");
            this.panbuttonLasersOnOff.Name = "panbuttonLasersOnOff";
            this.panbuttonLasersOnOff.Selected = true;
            this.panbuttonLasersOnOff.ToggleButton = true;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            // 
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.MouseDown += new MouseEventHandler(this.panbuttonFinish_MouseDown);
            // 
            // scrollingText1
            // 
            this.scrollingText1.BackColor = Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // srvc_PatientTablePeripherals_1
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Black;
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.stbStatus);
            this.Controls.Add(this.pnlTasks);
            this.Name = "srvc_PatientTablePeripherals_1";
            resources.ApplyResources(this, "$this");
            this.pnlTasks.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }
}
