/*
 * Touch-screen service panel for the overhead arm: a technician picks an axis (X, Y or R), runs
 * tasks on it and watches its motor and keypad status. Button handlers only send requests through
 * Service.FireServiceMessage. The state fields change when OnStmServiceMessage reports that a
 * procedure or sub-procedure was accepted, succeeded, failed or exited. SetProcedureSelection and
 * SetTaskSelection turn that state into visibility, colours and enabled flags. Alignment and table
 * calibration pass through a Yes/No panel first, and the finish button or a FinishProcedure
 * message unwinds everything back to axis selection.
 */
namespace SolriDor.Panoramic.WinCE
{
    using SolriDor.ProductPAN;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Apart from the constructors, OnStmServiceMessage and OnServiceMessage are the only public
    /// methods. Every other method is a private handler or helper.
    /// </summary>
    public class srvc_OverheadArm : UserControl, IServiceScreen
    {
        private IContainer components;
        /// <summary>
        /// Holds the action that panbuttonYes_Click will send. The alignment and calibrate-table
        /// buttons set it, and Yes or No set it back to None.
        /// </summary>
        public ConfirmationTask CurrentConfirmation;
        /// <summary>
        /// Holds the axis procedure the other side accepted; None means the axis-selection view.
        /// The sub-procedure handlers map it to an axis-specific request, so the task buttons do
        /// nothing useful until it is set.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Holds the task shown as running. Any value other than None keeps all task buttons
        /// disabled until FinishTask resets it.
        /// </summary>
        private ServiceTask CurrentTask;
        /// <summary>
        /// Holds the exact sub-procedure code from the last acceptance message. It is set together
        /// with CurrentTask and cleared with it.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;
        private PictureBox pictureBox1;
        /// <summary>
        /// These six jog buttons have no input handlers. They only mirror the keypad through
        /// DrawButton, and SetProcedureSelection shows the pair that belongs to the chosen axis.
        /// </summary>
        public PanButton panbuttonXLeft;
        public PanButton panbuttonXRight;
        public PanButton panbuttonYUp;
        public PanButton panbuttonYDown;
        public PanButton panbuttonRLeft;
        public PanButton panbuttonRRight;
        private PanButton panbuttonAlignment;
        private PanButton panbuttonReturnToFlag;
        private PanButton panbuttonReturnToZero;
        private PictureBox pictureBox3;
        private Label label1;
        private Label label8;
        private Label label9;
        private Panel pnlStatistics;
        private Label lblCenter;
        private Label lblHome;
        private Label lblCalibrated;
        private Label lblMoving;
        private Label lblPending;
        private PictureBox pictureBox4;
        private Panel pnlTasks;
        private PanButton panbuttonX;
        private PanButton panbuttonY;
        private PanButton panbuttonR;
        private PictureBox pictureBox5;
        private Label lblTasks;
        private PanButton panbuttonFinish;
        private PanButton panbuttonCalibrateTable;
        private PanButton panbuttonReturnToTable;
        private Label lblPositionTitle;
        private Label lblPositionValue;
        private ScrollingText scrollingText1;
        private ScrollingTextBorder stbStatus;
        private Label lblOptoTitle;
        private Label lblOptoValue;
        /// <summary>
        /// This is the Yes/No overlay for the alignment and calibrate-table tasks. Yes, No, the
        /// finish button and FinishProcedure all hide it again.
        /// </summary>
        private Panel pnlConfirmation;
        private PanButton panbuttonYes;
        private Label lblQuestion;
        private PanButton panbuttonNo;

        /// <summary>
        /// InitializeComponent must run first, because the selection methods write to the controls
        /// it creates. Passing None to both selection methods sets the idle state: axis buttons
        /// enabled, task and statistics panels hidden, all task buttons enabled.
        /// </summary>
        public srvc_OverheadArm()
        {
            this.InitializeComponent();
            this.CurrentProcedure = MaintenanceProcedure.None;
            this.CurrentSubProcedure = MaintenanceProcedure.None;
            this.SetProcedureSelection(this.CurrentProcedure);
            this.CurrentTask = ServiceTask.None;
            this.SetTaskSelection(this.CurrentTask);
        }

        /// <summary>
        /// Chains to the default constructor, then sets Parent and Dock. In Windows Forms, setting
        /// Parent adds this control to the parent's Controls collection.
        /// </summary>
        public srvc_OverheadArm(Control parent, DockStyle style) : this()
        {
            this.Parent = parent;
            this.Dock = style;
        }

        /// <summary>
        /// Turns a status label white or grey. For ButtonUp or ButtonDown it instead draws all
        /// three jog buttons of that direction pressed or released, whatever the axis. Which one
        /// the user actually sees depends on the visibility SetProcedureSelection set. Example:
        /// ButtonDown with true draws XRight, YDown and RRight pressed.
        /// </summary>
        private void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            Color foreColor = turnon ? Color.White : Color.Gray;
            switch (statistic)
            {
                case ServiceStatistics.Pending:
                    this.lblPending.ForeColor = foreColor;
                    break;

                case ServiceStatistics.Home:
                    this.lblHome.ForeColor = foreColor;
                    break;

                case ServiceStatistics.Center:
                    this.lblCenter.ForeColor = foreColor;
                    break;

                case ServiceStatistics.Calibrated:
                    this.lblCalibrated.ForeColor = foreColor;
                    break;

                case ServiceStatistics.Moving:
                    this.lblMoving.ForeColor = foreColor;
                    break;

                case ServiceStatistics.ButtonUp:
                    this.panbuttonXLeft.DrawButton(turnon);
                    this.panbuttonYUp.DrawButton(turnon);
                    this.panbuttonRLeft.DrawButton(turnon);
                    break;

                case ServiceStatistics.ButtonDown:
                    this.panbuttonXRight.DrawButton(turnon);
                    this.panbuttonYDown.DrawButton(turnon);
                    this.panbuttonRRight.DrawButton(turnon);
                    break;
            }
            // Repaints at once, so each indicator change shows while the status message is still
            // being handled.
            this.Update();
        }

        /// <summary>
        /// Puts the statistics view in its off state: labels grey, all six jog buttons hidden and
        /// drawn released, position and opto titles hidden, values emptied. SetProcedureSelection
        /// calls this first, so only the chosen axis's controls become visible again.
        /// </summary>
        private void ClearStatistics()
        {
            this.lblCalibrated.ForeColor = Color.Gray;
            this.lblCenter.ForeColor = Color.Gray;
            this.lblHome.ForeColor = Color.Gray;
            this.lblMoving.ForeColor = Color.Gray;
            this.lblPending.ForeColor = Color.Gray;
            this.panbuttonYDown.Visible = false;
            this.panbuttonYUp.Visible = false;
            this.panbuttonXLeft.Visible = false;
            this.panbuttonXRight.Visible = false;
            this.panbuttonRLeft.Visible = false;
            this.panbuttonRRight.Visible = false;
            this.panbuttonYDown.DrawButton(false);
            this.panbuttonYUp.DrawButton(false);
            this.panbuttonXLeft.DrawButton(false);
            this.panbuttonXRight.DrawButton(false);
            this.panbuttonRLeft.DrawButton(false);
            this.panbuttonRRight.DrawButton(false);
            this.lblPositionTitle.Visible = false;
            this.lblPositionValue.Text = string.Empty;
            this.lblOptoTitle.Visible = false;
            this.lblOptoValue.Text = string.Empty;
        }

        /// <summary>
        /// Turns the selected procedure into the screen layout. For any axis, the chosen axis
        /// button turns white and all three axis buttons are disabled, so the axis cannot change
        /// until the procedure ends. Only Y shows the opto title. None, via the default case,
        /// re-enables the axis buttons and hides the task and statistics panels.
        /// </summary>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            this.ClearStatistics();
            switch (procedure)
            {
                case MaintenanceProcedure.ProcXAxisService:
                    this.panbuttonX.ForeColor = Color.White;
                    this.panbuttonY.ForeColor = Color.Gray;
                    this.panbuttonR.ForeColor = Color.Gray;
                    this.panbuttonX.Enabled = false;
                    this.panbuttonY.Enabled = false;
                    this.panbuttonR.Enabled = false;
                    this.pnlTasks.Visible = true;
                    this.pnlStatistics.Visible = true;
                    this.panbuttonXRight.Visible = true;
                    this.panbuttonXLeft.Visible = true;
                    this.lblPositionTitle.Visible = true;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;

                case MaintenanceProcedure.ProcYAxisService:
                    this.panbuttonX.ForeColor = Color.Gray;
                    this.panbuttonY.ForeColor = Color.White;
                    this.panbuttonR.ForeColor = Color.Gray;
                    this.panbuttonX.Enabled = false;
                    this.panbuttonY.Enabled = false;
                    this.panbuttonR.Enabled = false;
                    this.pnlTasks.Visible = true;
                    this.pnlStatistics.Visible = true;
                    this.panbuttonYUp.Visible = true;
                    this.panbuttonYDown.Visible = true;
                    this.lblPositionTitle.Visible = true;
                    this.lblOptoTitle.Visible = true;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;

                case MaintenanceProcedure.ProcRAxisService:
                    this.panbuttonX.ForeColor = Color.Gray;
                    this.panbuttonY.ForeColor = Color.Gray;
                    this.panbuttonR.ForeColor = Color.White;
                    this.panbuttonX.Enabled = false;
                    this.panbuttonY.Enabled = false;
                    this.panbuttonR.Enabled = false;
                    // The table handlers have no R mapping, so these two buttons are hidden for R.
                    // The X and Y cases leave their visibility unchanged; only the default case
                    // shows them again.
                    this.panbuttonReturnToTable.Visible = false;
                    this.panbuttonCalibrateTable.Visible = false;
                    this.pnlTasks.Visible = true;
                    this.pnlStatistics.Visible = true;
                    this.panbuttonRLeft.Visible = true;
                    this.panbuttonRRight.Visible = true;
                    this.lblPositionTitle.Visible = true;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;

                default:
                    this.panbuttonX.ForeColor = Color.Gray;
                    this.panbuttonY.ForeColor = Color.Gray;
                    this.panbuttonR.ForeColor = Color.Gray;
                    this.panbuttonX.Enabled = true;
                    this.panbuttonY.Enabled = true;
                    this.panbuttonR.Enabled = true;
                    this.panbuttonReturnToTable.Visible = true;
                    this.panbuttonCalibrateTable.Visible = true;
                    this.pnlTasks.Visible = false;
                    this.pnlStatistics.Visible = false;
                    break;
            }
            this.Update();
        }

        /// <summary>
        /// First greys and disables all five task buttons, then lights the running one and shows
        /// its status text. Only None reaches the default case and re-enables them, so no task can
        /// start while another runs. Enabled idle buttons stay grey.
        /// </summary>
        private void SetTaskSelection(ServiceTask task)
        {
            this.panbuttonAlignment.ForeColor = Color.Gray;
            this.panbuttonAlignment.Enabled = false;
            this.panbuttonReturnToFlag.ForeColor = Color.Gray;
            this.panbuttonReturnToFlag.Enabled = false;
            this.panbuttonReturnToZero.ForeColor = Color.Gray;
            this.panbuttonReturnToZero.Enabled = false;
            this.panbuttonReturnToTable.ForeColor = Color.Gray;
            this.panbuttonReturnToTable.Enabled = false;
            this.panbuttonCalibrateTable.ForeColor = Color.Gray;
            this.panbuttonCalibrateTable.Enabled = false;
            switch (task)
            {
                case ServiceTask.Alignment:
                    this.panbuttonAlignment.ForeColor = Color.White;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_OH_ZERO_ALIGNMENT"));
                    break;

                case ServiceTask.ReturnToFlag:
                    this.panbuttonReturnToFlag.ForeColor = Color.White;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_TO_HOME"));
                    break;

                case ServiceTask.ReturnToZero:
                    this.panbuttonReturnToZero.ForeColor = Color.White;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_OH_TO_ZERO"));
                    break;

                case ServiceTask.ReturnToTable:
                    this.panbuttonReturnToTable.ForeColor = Color.White;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_OH_TO_TABLE"));
                    break;

                case ServiceTask.TableAlignment:
                    this.panbuttonCalibrateTable.ForeColor = Color.White;
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_OH_TABLE_ALIGNMENT"));
                    break;

                default:
                    this.panbuttonAlignment.Enabled = true;
                    this.panbuttonReturnToFlag.Enabled = true;
                    this.panbuttonReturnToZero.Enabled = true;
                    this.panbuttonReturnToTable.Enabled = true;
                    this.panbuttonCalibrateTable.Enabled = true;
                    break;
            }
            this.Update();
        }

        /// <summary>
        /// Sets the scrolling status line. It hides the border when the text is null or empty, so
        /// clearing the status also removes the frame.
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
        /// Shows the potentiometer reading as a number. A value of 0xffff (65535) is shown as N/A.
        /// Example: 512 shows "512", while 65535 shows "N/A".
        /// </summary>
        private void SetPosition(int value)
        {
            if (value == 0xffff)
            {
                this.lblPositionValue.Text = "N/A";
            }
            else
            {
                this.lblPositionValue.Text = value.ToString();
            }
        }

        /// <summary>
        /// Shows the opto offset: 0 shows "OK", 0x7fff (32767) shows "?", and any other value shows
        /// as a number. Example: -12 shows "-12".
        /// </summary>
        private void SetOffset(int value)
        {
            if (value == 0)
            {
                this.lblOptoValue.Text = "OK";
            }
            else
            {
                if (value == 0x7fff)
                {
                    this.lblOptoValue.Text = "?";
                }
                else
                {
                    this.lblOptoValue.Text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Unwinds in two stages. With a procedure active, it only resets local state: procedure to
        /// None, layout back to axis selection, and any running task cleared. With no procedure
        /// active, it fires a FinishProcedure command for this screen instead. Example: finish
        /// pressed during X returns to axis selection, and pressing it again there fires the
        /// command.
        /// </summary>
        private void FinishProcedure()
        {
            if (this.pnlConfirmation.Visible)
            {
                this.pnlConfirmation.Visible = false;
            }
            if (this.CurrentProcedure != MaintenanceProcedure.None)
            {
                this.CurrentProcedure = MaintenanceProcedure.None;
                this.SetProcedureSelection(this.CurrentProcedure);
                this.FinishTask();
            }
            else
            {
                ServiceMessageArgs e = new ServiceMessageArgs();
                e.Command = ServiceCommand.FinishProcedure;
                e.Procedure = ServiceProcedure.OverheadArm;
                Service.FireServiceMessage(this, e);
            }
        }

        /// <summary>
        /// Does nothing when no task is set. Otherwise it clears both task fields and re-enables
        /// the task buttons through SetTaskSelection(None).
        /// </summary>
        private void FinishTask()
        {
            if (this.CurrentTask != ServiceTask.None)
            {
                this.CurrentSubProcedure = MaintenanceProcedure.None;
                this.CurrentTask = ServiceTask.None;
                this.SetTaskSelection(this.CurrentTask);
            }
        }

        /// <summary>
        /// Fires a ShowMessage command for this screen. It is called only when the R procedure is
        /// accepted.
        /// </summary>
        private void ShowStartupMessage()
        {
            ServiceMessageArgs e = new ServiceMessageArgs();
            e.Command = ServiceCommand.ShowMessage;
            e.Procedure = ServiceProcedure.OverheadArm;
            Service.FireServiceMessage(this, e);
        }

        /// <summary>
        /// Requests the X-axis procedure. Nothing changes on screen here; the layout switches only
        /// when MsgNewProcedureAccepted comes back. The Y and R handlers below differ only in the
        /// procedure code.
        /// </summary>
        private void panbuttonX_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ProcXAxisService;
            args.UserAction = StmUserAction.UserActionNewProcedure;
            Service.FireServiceMessage(this, args);
        }

        private void panbuttonY_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ProcYAxisService;
            args.UserAction = StmUserAction.UserActionNewProcedure;
            Service.FireServiceMessage(this, args);
        }

        private void panbuttonR_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ProcRAxisService;
            args.UserAction = StmUserAction.UserActionNewProcedure;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Maps the current axis procedure to its return-to-zero sub-procedure. With no axis
        /// procedure it returns without sending. Task state is set later, when the acceptance
        /// message arrives.
        /// </summary>
        private void panbuttonReturnToZero_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.UserAction = StmUserAction.UserActionSubProcedure;
            switch (this.CurrentProcedure)
            {
                case MaintenanceProcedure.ProcXAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnXToZero;
                    break;

                case MaintenanceProcedure.ProcYAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnYToZero;
                    break;

                case MaintenanceProcedure.ProcRAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnRToZero;
                    break;

                default:
                    return;
            }
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Maps the current axis to its return-to-home sub-procedure, which ServiceTask calls
        /// ReturnToFlag. With no axis procedure nothing is sent.
        /// </summary>
        private void panbuttonReturnToFlag_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.UserAction = StmUserAction.UserActionSubProcedure;
            switch (this.CurrentProcedure)
            {
                case MaintenanceProcedure.ProcXAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnXToHome;
                    break;

                case MaintenanceProcedure.ProcYAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnYToHome;
                    break;

                case MaintenanceProcedure.ProcRAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnRToHome;
                    break;

                default:
                    return;
            }
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Sends nothing itself. It records the pending action and shows the confirmation panel,
        /// and panbuttonYes_Click later sends the matching sub-procedure.
        /// </summary>
        private void panbuttonAlignment_MouseDown(object sender, MouseEventArgs e)
        {
            this.CurrentConfirmation = ConfirmationTask.SetZeroAlignment;
            this.pnlConfirmation.Visible = true;
        }

        /// <summary>
        /// Only X and Y have a return-to-table sub-procedure. With R or no procedure selected,
        /// nothing is sent.
        /// </summary>
        private void panbuttonReturnToTable_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.OverheadArm;
            args.Command = ServiceCommand.SignalToStm;
            args.UserAction = StmUserAction.UserActionSubProcedure;
            switch (this.CurrentProcedure)
            {
                case MaintenanceProcedure.ProcXAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnXToTable;
                    break;

                case MaintenanceProcedure.ProcYAxisService:
                    args.StmProcedure = MaintenanceProcedure.SubProcReturnYToTable;
                    break;

                default:
                    return;
            }
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Works like the alignment button: the table calibration request goes out only from
        /// panbuttonYes_Click after confirmation.
        /// </summary>
        private void panbuttonCalibrateTable_MouseDown(object sender, MouseEventArgs e)
        {
            this.CurrentConfirmation = ConfirmationTask.CalibrateTable;
            this.pnlConfirmation.Visible = true;
        }

        /// <summary>
        /// Closes any open confirmation and asks to exit the active procedure, if there is one. It
        /// then sends a finish notice to the control module, shows the end status and runs
        /// FinishProcedure. The exit request must go out before FinishProcedure sets
        /// CurrentProcedure to None, because it carries that procedure's code.
        /// </summary>
        private void panbuttonFinish_MouseDown_1(object sender, MouseEventArgs e)
        {
            if (this.pnlConfirmation.Visible)
            {
                this.pnlConfirmation.Visible = false;
            }
            if (this.CurrentProcedure != MaintenanceProcedure.None)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.OverheadArm;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = this.CurrentProcedure;
                args.UserAction = StmUserAction.UserActionExitProcedure;
                Service.FireServiceMessage(this, args);
            }
            // Concatenating a string with an enum value uses the member's name, so the text sent
            // ends with "OverheadArm".
            SolriDor.Panoramic.ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.OverheadArm);
            this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            this.FinishProcedure();
        }

        /// <summary>
        /// Dispatches on the maintenance message code. Acceptance messages set the procedure, or
        /// for sub-procedure codes the task. Status messages refresh the readouts, and success,
        /// failure and exit messages update the status line and unwind the task or procedure. Other
        /// codes are ignored.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            string statusValue;
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.MsgNewProcedureAccepted:
                    // Axis procedure codes replace CurrentProcedure and the layout. Sub-procedure
                    // codes of any axis map to one shared ServiceTask. An accepted code not listed
                    // here reaches the return below with no change.
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ProcXAxisService:
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetProcedureSelection(this.CurrentProcedure);
                            return;

                        case MaintenanceProcedure.ProcYAxisService:
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetProcedureSelection(this.CurrentProcedure);
                            return;

                        case MaintenanceProcedure.ProcRAxisService:
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetProcedureSelection(this.CurrentProcedure);
                            // The R procedure is the only one that shows the startup message, and
                            // it does so after its layout is in place.
                            this.ShowStartupMessage();
                            return;

                        case MaintenanceProcedure.SubProcReturnXToZero:
                        case MaintenanceProcedure.SubProcReturnYToZero:
                        case MaintenanceProcedure.SubProcReturnRToZero:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.ReturnToZero;
                            this.SetTaskSelection(this.CurrentTask);
                            return;

                        case MaintenanceProcedure.SubProcReturnXToHome:
                        case MaintenanceProcedure.SubProcReturnYToHome:
                        case MaintenanceProcedure.SubProcReturnRToHome:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.ReturnToFlag;
                            this.SetTaskSelection(this.CurrentTask);
                            return;

                        case MaintenanceProcedure.SubProcSetXZeroAlignment:
                        case MaintenanceProcedure.SubProcSetYZeroAlignment:
                        case MaintenanceProcedure.SubProcSetRZeroAlignment:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.Alignment;
                            this.SetTaskSelection(this.CurrentTask);
                            return;

                        case MaintenanceProcedure.SubProcReturnXToTable:
                        case MaintenanceProcedure.SubProcReturnYToTable:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.ReturnToTable;
                            this.SetTaskSelection(this.CurrentTask);
                            return;

                        case MaintenanceProcedure.SubProcCalibrateXTable:
                        case MaintenanceProcedure.SubProcCalibrateYTable:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.TableAlignment;
                            this.SetTaskSelection(this.CurrentTask);
                            return;
                    }
                    return;

                // Reads only the motor status of the selected axis, and skips it when IsValid
                // fails. With no procedure selected the method returns before the keypad block, so
                // the jog buttons are not redrawn on the selection screen.
                case MaintenanceMessageCode.MsgCurrentStatus:
                    switch (this.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ProcXAxisService:
                            if (args.StmMaintenanceParameters.XMotorStatus.IsValid())
                            {
                                this.TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.XMotorStatus.MotionPending.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.XMotorStatus.Moving.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Home, args.StmMaintenanceParameters.XMotorStatus.AtHome.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Center, args.StmMaintenanceParameters.XMotorStatus.AtCenter.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Calibrated, args.StmMaintenanceParameters.XMotorStatus.Calibrated.ToBoolean());
                                this.SetPosition(args.StmMaintenanceParameters.XMotorStatus.PositionPotentiometerValue);
                            }
                            break;

                        case MaintenanceProcedure.ProcYAxisService:
                            if (args.StmMaintenanceParameters.YMotorStatus.IsValid())
                            {
                                this.TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.YMotorStatus.MotionPending.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.YMotorStatus.Moving.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Home, args.StmMaintenanceParameters.YMotorStatus.AtHome.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Center, args.StmMaintenanceParameters.YMotorStatus.AtCenter.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Calibrated, args.StmMaintenanceParameters.YMotorStatus.Calibrated.ToBoolean());
                                this.SetPosition(args.StmMaintenanceParameters.YMotorStatus.PositionPotentiometerValue);
                                // Only the Y axis shows the opto offset, matching the opto title
                                // that SetProcedureSelection makes visible for Y.
                                this.SetOffset(args.StmMaintenanceParameters.YMotorStatus.OptoOffset);
                            }
                            break;

                        case MaintenanceProcedure.ProcRAxisService:
                            if (args.StmMaintenanceParameters.RMotorStatus.IsValid())
                            {
                                this.TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.RMotorStatus.MotionPending.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.RMotorStatus.Moving.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Home, args.StmMaintenanceParameters.RMotorStatus.AtHome.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Center, args.StmMaintenanceParameters.RMotorStatus.AtCenter.ToBoolean());
                                this.TurnOnOffStatistic(ServiceStatistics.Calibrated, args.StmMaintenanceParameters.RMotorStatus.Calibrated.ToBoolean());
                                this.SetPosition(args.StmMaintenanceParameters.RMotorStatus.PositionPotentiometerValue);
                            }
                            break;

                        default:
                            return;
                    }
                    // The keypad's up and down keys drive the jog button images through the
                    // ButtonUp and ButtonDown statistics, after the motor values are applied.
                    if (args.StmMaintenanceParameters.CurrentKeypadStatus.IsValid())
                    {
                        this.TurnOnOffStatistic(ServiceStatistics.ButtonUp, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnUp_Key.ToBoolean());
                        this.TurnOnOffStatistic(ServiceStatistics.ButtonDown, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnDown_Key.ToBoolean());
                    }
                    return;

                case MaintenanceMessageCode.MsgNonTpuState:
                    // The status text is looked up by the message code itself rather than by a
                    // fixed key.
                    statusValue = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(statusValue);
                    return;

                case MaintenanceMessageCode.MsgExitProcedureComplete:
                    statusValue = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(statusValue);
                    // Without this check, a completion arriving after CurrentProcedure is already
                    // None would reach FinishProcedure's other branch and fire a FinishProcedure
                    // command.
                    if (this.CurrentProcedure != MaintenanceProcedure.None)
                    {
                        this.FinishProcedure();
                    }
                    return;

                case MaintenanceMessageCode.MsgSubProcedureSuccess:
                    // Success and failure both end the task and re-enable the task buttons. The
                    // axis procedure stays active.
                    statusValue = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                    this.SetStatus(statusValue);
                    this.FinishTask();
                    return;

                case MaintenanceMessageCode.MsgSubProcedureFailure:
                    statusValue = Translator.GetString("SERVICE_STATUS_PROC_FAILURE");
                    this.SetStatus(statusValue);
                    this.FinishTask();
                    return;
            }
        }

        /// <summary>
        /// Reacts only to the FinishProcedure command and ignores all others. It unwinds the same
        /// way as the finish button, but sends no exit request.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            if (args.Command == ServiceCommand.FinishProcedure)
            {
                this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                this.FinishProcedure();
            }
        }

        /// <summary>
        /// Builds every child control, taking sizes, positions and text from this type's resources.
        /// It wires MouseDown on the axis, task and finish buttons and Click on Yes and No; the jog
        /// buttons get images and toggle style but no handler. pnlConfirmation is added to Controls
        /// first, which puts it at the front of the z-order so it covers the rest when shown.
        /// Layout stays suspended until every control is added.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(srvc_OverheadArm));
            this.pictureBox1 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.label1 = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.pnlStatistics = new Panel();
            this.lblPending = new Label();
            this.lblMoving = new Label();
            this.lblHome = new Label();
            this.lblCenter = new Label();
            this.lblCalibrated = new Label();
            this.pictureBox4 = new PictureBox();
            this.pnlTasks = new Panel();
            this.lblTasks = new Label();
            this.panbuttonReturnToFlag = new PanButton();
            this.panbuttonReturnToZero = new PanButton();
            this.panbuttonAlignment = new PanButton();
            this.panbuttonReturnToTable = new PanButton();
            this.panbuttonCalibrateTable = new PanButton();
            this.pictureBox5 = new PictureBox();
            this.lblPositionTitle = new Label();
            this.lblPositionValue = new Label();
            this.lblOptoTitle = new Label();
            this.lblOptoValue = new Label();
            this.pnlConfirmation = new Panel();
            this.lblQuestion = new Label();
            this.panbuttonNo = new PanButton();
            this.panbuttonYes = new PanButton();
            this.panbuttonXLeft = new PanButton();
            this.scrollingText1 = new ScrollingText();
            this.panbuttonFinish = new PanButton();
            this.panbuttonRRight = new PanButton();
            this.panbuttonRLeft = new PanButton();
            this.panbuttonYDown = new PanButton();
            this.panbuttonYUp = new PanButton();
            this.panbuttonXRight = new PanButton();
            this.panbuttonX = new PanButton();
            this.panbuttonY = new PanButton();
            this.panbuttonR = new PanButton();
            this.stbStatus = new ScrollingTextBorder();
            this.pnlStatistics.SuspendLayout();
            this.pnlTasks.SuspendLayout();
            this.pnlConfirmation.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.label1.ForeColor = Color.White;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label8.ForeColor = Color.White;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            this.label9.ForeColor = Color.White;
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            this.pnlStatistics.BackColor = Color.Black;
            this.pnlStatistics.Controls.Add(this.lblPending);
            this.pnlStatistics.Controls.Add(this.lblMoving);
            this.pnlStatistics.Controls.Add(this.lblHome);
            this.pnlStatistics.Controls.Add(this.lblCenter);
            this.pnlStatistics.Controls.Add(this.lblCalibrated);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            resources.ApplyResources(this.lblPending, "lblPending");
            this.lblPending.ForeColor = Color.Gray;
            this.lblPending.Name = "lblPending";
            resources.ApplyResources(this.lblMoving, "lblMoving");
            this.lblMoving.ForeColor = Color.Gray;
            this.lblMoving.Name = "lblMoving";
            resources.ApplyResources(this.lblHome, "lblHome");
            this.lblHome.ForeColor = Color.Gray;
            this.lblHome.Name = "lblHome";
            resources.ApplyResources(this.lblCenter, "lblCenter");
            this.lblCenter.ForeColor = Color.Gray;
            this.lblCenter.Name = "lblCenter";
            resources.ApplyResources(this.lblCalibrated, "lblCalibrated");
            this.lblCalibrated.ForeColor = Color.Gray;
            this.lblCalibrated.Name = "lblCalibrated";
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            this.pnlTasks.BackColor = Color.Black;
            this.pnlTasks.Controls.Add(this.lblTasks);
            this.pnlTasks.Controls.Add(this.panbuttonReturnToFlag);
            this.pnlTasks.Controls.Add(this.panbuttonReturnToZero);
            this.pnlTasks.Controls.Add(this.panbuttonAlignment);
            this.pnlTasks.Controls.Add(this.panbuttonReturnToTable);
            this.pnlTasks.Controls.Add(this.panbuttonCalibrateTable);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = Color.White;
            this.lblTasks.Name = "lblTasks";
            this.panbuttonReturnToFlag.BackColor = Color.Black;
            this.panbuttonReturnToFlag.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonReturnToFlag, "panbuttonReturnToFlag");
            this.panbuttonReturnToFlag.ForeColor = Color.White;
            this.panbuttonReturnToFlag.Name = "panbuttonReturnToFlag";
            this.panbuttonReturnToFlag.Selected = true;
            this.panbuttonReturnToFlag.ShowKnob = true;
            this.panbuttonReturnToFlag.TextShadow = true;
            this.panbuttonReturnToFlag.MouseDown += new MouseEventHandler(this.panbuttonReturnToFlag_MouseDown);
            this.panbuttonReturnToZero.BackColor = Color.Black;
            this.panbuttonReturnToZero.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonReturnToZero, "panbuttonReturnToZero");
            this.panbuttonReturnToZero.ForeColor = Color.White;
            this.panbuttonReturnToZero.Name = "panbuttonReturnToZero";
            this.panbuttonReturnToZero.Selected = true;
            this.panbuttonReturnToZero.ShowKnob = true;
            this.panbuttonReturnToZero.TextShadow = true;
            this.panbuttonReturnToZero.MouseDown += new MouseEventHandler(this.panbuttonReturnToZero_MouseDown);
            this.panbuttonAlignment.BackColor = Color.Black;
            this.panbuttonAlignment.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonAlignment, "panbuttonAlignment");
            this.panbuttonAlignment.ForeColor = Color.White;
            this.panbuttonAlignment.Name = "panbuttonAlignment";
            this.panbuttonAlignment.Selected = true;
            this.panbuttonAlignment.ShowKnob = true;
            this.panbuttonAlignment.TextShadow = true;
            this.panbuttonAlignment.MouseDown += new MouseEventHandler(this.panbuttonAlignment_MouseDown);
            this.panbuttonReturnToTable.BackColor = Color.Black;
            this.panbuttonReturnToTable.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonReturnToTable, "panbuttonReturnToTable");
            this.panbuttonReturnToTable.ForeColor = Color.White;
            this.panbuttonReturnToTable.Name = "panbuttonReturnToTable";
            this.panbuttonReturnToTable.Selected = true;
            this.panbuttonReturnToTable.ShowKnob = true;
            this.panbuttonReturnToTable.TextShadow = true;
            this.panbuttonReturnToTable.MouseDown += new MouseEventHandler(this.panbuttonReturnToTable_MouseDown);
            this.panbuttonCalibrateTable.BackColor = Color.Black;
            this.panbuttonCalibrateTable.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonCalibrateTable, "panbuttonCalibrateTable");
            this.panbuttonCalibrateTable.ForeColor = Color.White;
            this.panbuttonCalibrateTable.Name = "panbuttonCalibrateTable";
            this.panbuttonCalibrateTable.Selected = true;
            this.panbuttonCalibrateTable.ShowKnob = true;
            this.panbuttonCalibrateTable.TextAlignment = ContentAlignment.TopLeft;
            this.panbuttonCalibrateTable.TextShadow = true;
            this.panbuttonCalibrateTable.MouseDown += new MouseEventHandler(this.panbuttonCalibrateTable_MouseDown);
            resources.ApplyResources(this.pictureBox5, "pictureBox5");
            this.pictureBox5.Name = "pictureBox5";
            resources.ApplyResources(this.lblPositionTitle, "lblPositionTitle");
            this.lblPositionTitle.ForeColor = Color.White;
            this.lblPositionTitle.Name = "lblPositionTitle";
            resources.ApplyResources(this.lblPositionValue, "lblPositionValue");
            this.lblPositionValue.ForeColor = Color.White;
            this.lblPositionValue.Name = "lblPositionValue";
            resources.ApplyResources(this.lblOptoTitle, "lblOptoTitle");
            this.lblOptoTitle.ForeColor = Color.White;
            this.lblOptoTitle.Name = "lblOptoTitle";
            resources.ApplyResources(this.lblOptoValue, "lblOptoValue");
            this.lblOptoValue.ForeColor = Color.White;
            this.lblOptoValue.Name = "lblOptoValue";
            this.pnlConfirmation.BackColor = Color.Black;
            this.pnlConfirmation.Controls.Add(this.lblQuestion);
            this.pnlConfirmation.Controls.Add(this.panbuttonNo);
            this.pnlConfirmation.Controls.Add(this.panbuttonYes);
            resources.ApplyResources(this.pnlConfirmation, "pnlConfirmation");
            this.pnlConfirmation.Name = "pnlConfirmation";
            resources.ApplyResources(this.lblQuestion, "lblQuestion");
            this.lblQuestion.ForeColor = Color.White;
            this.lblQuestion.Name = "lblQuestion";
            this.panbuttonNo.BackColor = Color.Black;
            resources.ApplyResources(this.panbuttonNo, "panbuttonNo");
            this.panbuttonNo.ForeColor = Color.White;
            this.panbuttonNo.Name = "panbuttonNo";
            this.panbuttonNo.Selected = true;
            this.panbuttonNo.Click += new EventHandler(this.panbuttonNo_Click);
            this.panbuttonYes.BackColor = Color.Black;
            resources.ApplyResources(this.panbuttonYes, "panbuttonYes");
            this.panbuttonYes.ForeColor = Color.White;
            this.panbuttonYes.Name = "panbuttonYes";
            this.panbuttonYes.Selected = true;
            this.panbuttonYes.Click += new EventHandler(this.panbuttonYes_Click);
            this.panbuttonXLeft.BackColor = Color.Black;
            this.panbuttonXLeft.BorderColor = Color.Red;
            this.panbuttonXLeft.BorderWidth = 1;
            this.panbuttonXLeft.ColorEnd = Color.Blue;
            this.panbuttonXLeft.ColorStart = Color.Red;
            this.panbuttonXLeft.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonXLeft, "panbuttonXLeft");
            this.panbuttonXLeft.ForeColor = Color.White;
            this.panbuttonXLeft.Image = (Image)resources.GetObject("panbuttonXLeft.Image");
            this.panbuttonXLeft.ImagePressed = (Image)resources.GetObject("panbuttonXLeft.ImagePressed");
            this.panbuttonXLeft.Name = "panbuttonXLeft";
            this.panbuttonXLeft.OffsetEnd = 0;
            this.panbuttonXLeft.OffsetStart = 0;
            this.panbuttonXLeft.Selected = true;
            this.panbuttonXLeft.ShowKnob = false;
            this.panbuttonXLeft.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonXLeft.TextSecondary = "";
            this.panbuttonXLeft.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonXLeft.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonXLeft.ToggleButton = true;
            this.scrollingText1.BackColor = Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            this.panbuttonFinish.BackColor = Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new MouseEventHandler(this.panbuttonFinish_MouseDown_1);
            this.panbuttonRRight.BackColor = Color.Black;
            this.panbuttonRRight.BorderColor = Color.Red;
            this.panbuttonRRight.BorderWidth = 1;
            this.panbuttonRRight.ColorEnd = Color.Blue;
            this.panbuttonRRight.ColorStart = Color.Red;
            this.panbuttonRRight.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonRRight, "panbuttonRRight");
            this.panbuttonRRight.ForeColor = Color.White;
            this.panbuttonRRight.Image = (Image)resources.GetObject("panbuttonRRight.Image");
            this.panbuttonRRight.ImagePressed = (Image)resources.GetObject("panbuttonRRight.ImagePressed");
            this.panbuttonRRight.Name = "panbuttonRRight";
            this.panbuttonRRight.OffsetEnd = 0;
            this.panbuttonRRight.OffsetStart = 0;
            this.panbuttonRRight.Selected = true;
            this.panbuttonRRight.ShowKnob = false;
            this.panbuttonRRight.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonRRight.TextSecondary = "";
            this.panbuttonRRight.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonRRight.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonRRight.ToggleButton = true;
            this.panbuttonRLeft.BackColor = Color.Black;
            this.panbuttonRLeft.BorderColor = Color.Red;
            this.panbuttonRLeft.BorderWidth = 1;
            this.panbuttonRLeft.ColorEnd = Color.Blue;
            this.panbuttonRLeft.ColorStart = Color.Red;
            this.panbuttonRLeft.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonRLeft, "panbuttonRLeft");
            this.panbuttonRLeft.ForeColor = Color.White;
            this.panbuttonRLeft.Image = (Image)resources.GetObject("panbuttonRLeft.Image");
            this.panbuttonRLeft.ImagePressed = (Image)resources.GetObject("panbuttonRLeft.ImagePressed");
            this.panbuttonRLeft.Name = "panbuttonRLeft";
            this.panbuttonRLeft.OffsetEnd = 0;
            this.panbuttonRLeft.OffsetStart = 0;
            this.panbuttonRLeft.Selected = true;
            this.panbuttonRLeft.ShowKnob = false;
            this.panbuttonRLeft.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonRLeft.TextSecondary = "";
            this.panbuttonRLeft.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonRLeft.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonRLeft.ToggleButton = true;
            this.panbuttonYDown.BackColor = Color.Black;
            this.panbuttonYDown.BorderColor = Color.Red;
            this.panbuttonYDown.BorderWidth = 1;
            this.panbuttonYDown.ColorEnd = Color.Blue;
            this.panbuttonYDown.ColorStart = Color.Red;
            this.panbuttonYDown.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYDown, "panbuttonYDown");
            this.panbuttonYDown.ForeColor = Color.White;
            this.panbuttonYDown.Image = (Image)resources.GetObject("panbuttonYDown.Image");
            this.panbuttonYDown.ImagePressed = (Image)resources.GetObject("panbuttonYDown.ImagePressed");
            this.panbuttonYDown.Name = "panbuttonYDown";
            this.panbuttonYDown.OffsetEnd = 0;
            this.panbuttonYDown.OffsetStart = 0;
            this.panbuttonYDown.Selected = true;
            this.panbuttonYDown.ShowKnob = false;
            this.panbuttonYDown.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonYDown.TextSecondary = "";
            this.panbuttonYDown.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonYDown.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonYDown.ToggleButton = true;
            this.panbuttonYUp.BackColor = Color.Black;
            this.panbuttonYUp.BorderColor = Color.Red;
            this.panbuttonYUp.BorderWidth = 1;
            this.panbuttonYUp.ColorEnd = Color.Blue;
            this.panbuttonYUp.ColorStart = Color.Red;
            this.panbuttonYUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYUp, "panbuttonYUp");
            this.panbuttonYUp.ForeColor = Color.White;
            this.panbuttonYUp.Image = (Image)resources.GetObject("panbuttonYUp.Image");
            this.panbuttonYUp.ImagePressed = (Image)resources.GetObject("panbuttonYUp.ImagePressed");
            this.panbuttonYUp.Name = "panbuttonYUp";
            this.panbuttonYUp.OffsetEnd = 0;
            this.panbuttonYUp.OffsetStart = 0;
            this.panbuttonYUp.Selected = true;
            this.panbuttonYUp.ShowKnob = false;
            this.panbuttonYUp.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonYUp.TextSecondary = "";
            this.panbuttonYUp.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonYUp.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonYUp.ToggleButton = true;
            this.panbuttonXRight.BackColor = Color.Black;
            this.panbuttonXRight.BorderColor = Color.Red;
            this.panbuttonXRight.BorderWidth = 1;
            this.panbuttonXRight.ColorEnd = Color.Blue;
            this.panbuttonXRight.ColorStart = Color.Red;
            this.panbuttonXRight.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonXRight, "panbuttonXRight");
            this.panbuttonXRight.ForeColor = Color.White;
            this.panbuttonXRight.Image = (Image)resources.GetObject("panbuttonXRight.Image");
            this.panbuttonXRight.ImagePressed = (Image)resources.GetObject("panbuttonXRight.ImagePressed");
            this.panbuttonXRight.Name = "panbuttonXRight";
            this.panbuttonXRight.OffsetEnd = 0;
            this.panbuttonXRight.OffsetStart = 0;
            this.panbuttonXRight.Selected = true;
            this.panbuttonXRight.ShowKnob = false;
            this.panbuttonXRight.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonXRight.TextSecondary = "";
            this.panbuttonXRight.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonXRight.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonXRight.ToggleButton = true;
            this.panbuttonX.BackColor = Color.Black;
            resources.ApplyResources(this.panbuttonX, "panbuttonX");
            this.panbuttonX.ForeColor = Color.Gray;
            this.panbuttonX.Name = "panbuttonX";
            this.panbuttonX.Selected = true;
            this.panbuttonX.TextShadow = true;
            this.panbuttonX.MouseDown += new MouseEventHandler(this.panbuttonX_MouseDown);
            this.panbuttonY.BackColor = Color.Black;
            resources.ApplyResources(this.panbuttonY, "panbuttonY");
            this.panbuttonY.ForeColor = Color.Gray;
            this.panbuttonY.Name = "panbuttonY";
            this.panbuttonY.Selected = true;
            this.panbuttonY.TextShadow = true;
            this.panbuttonY.MouseDown += new MouseEventHandler(this.panbuttonY_MouseDown);
            this.panbuttonR.BackColor = Color.Black;
            resources.ApplyResources(this.panbuttonR, "panbuttonR");
            this.panbuttonR.ForeColor = Color.Gray;
            this.panbuttonR.Name = "panbuttonR";
            this.panbuttonR.Selected = true;
            this.panbuttonR.TextShadow = true;
            this.panbuttonR.MouseDown += new MouseEventHandler(this.panbuttonR_MouseDown);
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Black;
            this.Controls.Add(this.pnlConfirmation);
            this.Controls.Add(this.lblOptoTitle);
            this.Controls.Add(this.lblOptoValue);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panbuttonXLeft);
            this.Controls.Add(this.panbuttonXRight);
            this.Controls.Add(this.panbuttonYUp);
            this.Controls.Add(this.panbuttonYDown);
            this.Controls.Add(this.panbuttonRRight);
            this.Controls.Add(this.panbuttonRLeft);
            this.Controls.Add(this.lblPositionTitle);
            this.Controls.Add(this.lblPositionValue);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.stbStatus);
            this.Controls.Add(this.panbuttonX);
            this.Controls.Add(this.panbuttonY);
            this.Controls.Add(this.panbuttonR);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.pnlTasks);
            this.Controls.Add(this.pnlStatistics);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.pictureBox3);
            this.Name = "srvc_OverheadArm";
            resources.ApplyResources(this, "$this");
            this.pnlStatistics.ResumeLayout(false);
            this.pnlTasks.ResumeLayout(false);
            this.pnlConfirmation.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Sends the confirmed sub-procedure for the current axis: zero alignment for X, Y or R,
        /// and table calibration for X or Y only. When no mapping exists it returns early, after
        /// the panel is hidden but before CurrentConfirmation is set back to None.
        /// </summary>
        private void panbuttonYes_Click(object sender, EventArgs e)
        {
            this.pnlConfirmation.Visible = false;
            switch (this.CurrentConfirmation)
            {
                case ConfirmationTask.SetZeroAlignment:
                {
                    ServiceMessageArgs args = new ServiceMessageArgs();
                    args.Procedure = ServiceProcedure.OverheadArm;
                    args.Command = ServiceCommand.SignalToStm;
                    args.UserAction = StmUserAction.UserActionSubProcedure;
                    switch (this.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ProcXAxisService:
                            args.StmProcedure = MaintenanceProcedure.SubProcSetXZeroAlignment;
                            break;

                        case MaintenanceProcedure.ProcYAxisService:
                            args.StmProcedure = MaintenanceProcedure.SubProcSetYZeroAlignment;
                            break;

                        case MaintenanceProcedure.ProcRAxisService:
                            args.StmProcedure = MaintenanceProcedure.SubProcSetRZeroAlignment;
                            break;

                        default:
                            return;
                    }
                    Service.FireServiceMessage(this, args);
                    break;
                }
                case ConfirmationTask.CalibrateTable:
                {
                    ServiceMessageArgs args = new ServiceMessageArgs();
                    args.Procedure = ServiceProcedure.OverheadArm;
                    args.Command = ServiceCommand.SignalToStm;
                    args.UserAction = StmUserAction.UserActionSubProcedure;
                    switch (this.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ProcXAxisService:
                            args.StmProcedure = MaintenanceProcedure.SubProcCalibrateXTable;
                            break;

                        case MaintenanceProcedure.ProcYAxisService:
                            args.StmProcedure = MaintenanceProcedure.SubProcCalibrateYTable;
                            break;

                        default:
                            return;
                    }
                    Service.FireServiceMessage(this, args);
                    break;
                }
            }
            // Clears the pending action, so the next confirmation starts from None.
            this.CurrentConfirmation = ConfirmationTask.None;
            this.pnlConfirmation.Visible = false;
        }

        /// <summary>
        /// Discards the pending action without sending anything.
        /// </summary>
        private void panbuttonNo_Click(object sender, EventArgs e)
        {
            this.CurrentConfirmation = ConfirmationTask.None;
            this.pnlConfirmation.Visible = false;
        }

        /// <summary>
        /// Names the action waiting on the Yes/No panel; None means nothing is pending.
        /// </summary>
        public enum ConfirmationTask
        {
            None,
            SetZeroAlignment,
            CalibrateTable
        }

        /// <summary>
        /// Lists the indicators TurnOnOffStatistic can switch: five status labels, plus two jog
        /// directions that each cover all three axes.
        /// </summary>
        public enum ServiceStatistics
        {
            Pending,
            Home,
            Center,
            Calibrated,
            Moving,
            ButtonUp,
            ButtonDown
        }

        /// <summary>
        /// Names the task shown as running. Each member except None matches one task button, and
        /// acceptance messages for any axis map to the same member.
        /// </summary>
        public enum ServiceTask
        {
            None,
            Alignment,
            ReturnToFlag,
            ReturnToZero,
            ReturnToTable,
            TableAlignment
        }
    }
}
