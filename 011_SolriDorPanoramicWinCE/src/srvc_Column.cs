/*
 * Drives a touch-screen maintenance page for a column service procedure on Windows CE.
 * StartProcedure asks the STM to begin the procedure, and the STM's replies arrive in
 * OnStmServiceMessage, which records CurrentProcedure, CurrentSubProcedure and CurrentTask and
 * shows or hides the matching panels. Motor and keypad status replies light up the statistic
 * buttons while a procedure is active. The code treats MaintenanceProcedure.PanError as the idle
 * value, so most handlers do nothing, or do something else, once that value is set. Finishing
 * takes two stages: the first resets the screen to PanError, and only a later finish request tells
 * the Service layer that the procedure is done.
 */
namespace SolriDor.Panoramic.WinCE
{
    using SolriDor.ProductPAN;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class srvc_Column : UserControl, IServiceScreen
    {
        private IContainer components;
        private PanButton panbuttonFinish;
        private PictureBox pictureBox1;
        private Label lblTitle;
        private Panel pnlTasks;
        private Label lblTasks;
        public PanButton panbuttonReturnToDownFlag;
        public PanButton panbuttonReturnToUpFlag;
        public PanButton panbuttonYAxisUp;
        public PanButton panbuttonYAxisDown;
        private Panel pnlStatistics;
        private PictureBox pictureBox4;
        private PanButton panbuttonHomeTop;
        private PanButton panbuttonMoving;
        private PanButton panbuttonHomeBottom;
        private ScrollingText scrollingText1;
        private PanButton panbuttonPending;
        private ScrollingTextBorder stbStatus;
        /// <summary>
        /// Set only from STM replies or by FinishTask. SetTaskSelection reads it to choose which
        /// return button is highlighted.
        /// </summary>
        private ServiceTask CurrentTask;
        /// <summary>
        /// Set to ServiceColumn only when the STM reports that procedure started. Every finish path
        /// sets it back to PanError.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Written whenever a return-to-limit task starts or ends, but nothing in this class reads
        /// it.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;

        /// <summary>
        /// Builds the layout from the form's resources. Only the Finish button and the two return
        /// buttons get MouseDown handlers, so the statistic buttons and the Y-axis toggle buttons
        /// are display only and are driven through TurnOnOffStatistic.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(srvc_Column));
            this.panbuttonFinish = new PanButton();
            this.pictureBox1 = new PictureBox();
            this.lblTitle = new Label();
            this.pnlTasks = new Panel();
            this.panbuttonReturnToDownFlag = new PanButton();
            this.panbuttonReturnToUpFlag = new PanButton();
            this.lblTasks = new Label();
            this.panbuttonYAxisUp = new PanButton();
            this.panbuttonYAxisDown = new PanButton();
            this.pnlStatistics = new Panel();
            this.panbuttonPending = new PanButton();
            this.panbuttonMoving = new PanButton();
            this.panbuttonHomeBottom = new PanButton();
            this.panbuttonHomeTop = new PanButton();
            this.pictureBox4 = new PictureBox();
            this.scrollingText1 = new ScrollingText();
            this.stbStatus = new ScrollingTextBorder();
            this.pnlTasks.SuspendLayout();
            this.pnlStatistics.SuspendLayout();
            base.SuspendLayout();
            this.panbuttonFinish.BackColor = Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new MouseEventHandler(this.panbuttonFinish_MouseDown);
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.lblTitle.BackColor = Color.Black;
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Name = "lblTitle";
            this.pnlTasks.BackColor = Color.Black;
            this.pnlTasks.Controls.Add(this.panbuttonReturnToDownFlag);
            this.pnlTasks.Controls.Add(this.panbuttonReturnToUpFlag);
            this.pnlTasks.Controls.Add(this.lblTasks);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            this.panbuttonReturnToDownFlag.BackColor = Color.Black;
            this.panbuttonReturnToDownFlag.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonReturnToDownFlag, "panbuttonReturnToDownFlag");
            this.panbuttonReturnToDownFlag.ForeColor = Color.White;
            this.panbuttonReturnToDownFlag.Name = "panbuttonReturnToDownFlag";
            this.panbuttonReturnToDownFlag.Selected = true;
            this.panbuttonReturnToDownFlag.ShowKnob = true;
            this.panbuttonReturnToDownFlag.TextShadow = true;
            this.panbuttonReturnToDownFlag.MouseDown += new MouseEventHandler(this.panbuttonReturnToDownFlag_MouseDown);
            this.panbuttonReturnToUpFlag.BackColor = Color.Black;
            this.panbuttonReturnToUpFlag.BorderColor = Color.White;
            resources.ApplyResources(this.panbuttonReturnToUpFlag, "panbuttonReturnToUpFlag");
            this.panbuttonReturnToUpFlag.ForeColor = Color.White;
            this.panbuttonReturnToUpFlag.Name = "panbuttonReturnToUpFlag";
            this.panbuttonReturnToUpFlag.Selected = true;
            this.panbuttonReturnToUpFlag.ShowKnob = true;
            this.panbuttonReturnToUpFlag.TextShadow = true;
            this.panbuttonReturnToUpFlag.MouseDown += new MouseEventHandler(this.panbuttonReturnToUpFlag_MouseDown);
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = Color.White;
            this.lblTasks.Name = "lblTasks";
            this.panbuttonYAxisUp.BackColor = Color.Black;
            this.panbuttonYAxisUp.BorderColor = Color.Red;
            this.panbuttonYAxisUp.BorderWidth = 1;
            this.panbuttonYAxisUp.ColorEnd = Color.Blue;
            this.panbuttonYAxisUp.ColorStart = Color.Red;
            this.panbuttonYAxisUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYAxisUp, "panbuttonYAxisUp");
            this.panbuttonYAxisUp.EnableSound = false;
            this.panbuttonYAxisUp.ForeColor = Color.White;
            this.panbuttonYAxisUp.Image = (Image) resources.GetObject("panbuttonYAxisUp.Image");
            this.panbuttonYAxisUp.ImagePressed = (Image) resources.GetObject("panbuttonYAxisUp.ImagePressed");
            this.panbuttonYAxisUp.Name = "panbuttonYAxisUp";
            this.panbuttonYAxisUp.OffsetEnd = 0;
            this.panbuttonYAxisUp.OffsetStart = 0;
            this.panbuttonYAxisUp.Selected = true;
            this.panbuttonYAxisUp.ShowKnob = false;
            this.panbuttonYAxisUp.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonYAxisUp.TextSecondary = "";
            this.panbuttonYAxisUp.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonYAxisUp.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonYAxisUp.ToggleButton = true;
            this.panbuttonYAxisDown.BackColor = Color.Black;
            this.panbuttonYAxisDown.BorderColor = Color.Red;
            this.panbuttonYAxisDown.BorderWidth = 1;
            this.panbuttonYAxisDown.ColorEnd = Color.Blue;
            this.panbuttonYAxisDown.ColorStart = Color.Red;
            this.panbuttonYAxisDown.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYAxisDown, "panbuttonYAxisDown");
            this.panbuttonYAxisDown.EnableSound = false;
            this.panbuttonYAxisDown.ForeColor = Color.White;
            this.panbuttonYAxisDown.Image = (Image) resources.GetObject("panbuttonYAxisDown.Image");
            this.panbuttonYAxisDown.ImagePressed = (Image) resources.GetObject("panbuttonYAxisDown.ImagePressed");
            this.panbuttonYAxisDown.Name = "panbuttonYAxisDown";
            this.panbuttonYAxisDown.OffsetEnd = 0;
            this.panbuttonYAxisDown.OffsetStart = 0;
            this.panbuttonYAxisDown.Selected = true;
            this.panbuttonYAxisDown.ShowKnob = false;
            this.panbuttonYAxisDown.TextAlignment = ContentAlignment.TopCenter;
            this.panbuttonYAxisDown.TextSecondary = "";
            this.panbuttonYAxisDown.TextSecondaryColor = Color.SteelBlue;
            this.panbuttonYAxisDown.TextSecondaryFont = new Font("Tahoma", 14f, FontStyle.Bold);
            this.panbuttonYAxisDown.ToggleButton = true;
            this.pnlStatistics.BackColor = Color.Black;
            this.pnlStatistics.Controls.Add(this.panbuttonPending);
            this.pnlStatistics.Controls.Add(this.panbuttonMoving);
            this.pnlStatistics.Controls.Add(this.panbuttonHomeBottom);
            this.pnlStatistics.Controls.Add(this.panbuttonHomeTop);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            this.panbuttonPending.BackColor = Color.Black;
            this.panbuttonPending.EnableSound = false;
            resources.ApplyResources(this.panbuttonPending, "panbuttonPending");
            this.panbuttonPending.ForeColor = Color.White;
            this.panbuttonPending.Name = "panbuttonPending";
            this.panbuttonPending.Selected = true;
            this.panbuttonPending.TextShadow = true;
            this.panbuttonMoving.BackColor = Color.Black;
            this.panbuttonMoving.EnableSound = false;
            resources.ApplyResources(this.panbuttonMoving, "panbuttonMoving");
            this.panbuttonMoving.ForeColor = Color.White;
            this.panbuttonMoving.Name = "panbuttonMoving";
            this.panbuttonMoving.Selected = true;
            this.panbuttonMoving.TextShadow = true;
            this.panbuttonHomeBottom.BackColor = Color.Black;
            this.panbuttonHomeBottom.EnableSound = false;
            resources.ApplyResources(this.panbuttonHomeBottom, "panbuttonHomeBottom");
            this.panbuttonHomeBottom.ForeColor = Color.White;
            this.panbuttonHomeBottom.Name = "panbuttonHomeBottom";
            this.panbuttonHomeBottom.Selected = true;
            this.panbuttonHomeBottom.TextShadow = true;
            this.panbuttonHomeTop.BackColor = Color.Black;
            this.panbuttonHomeTop.EnableSound = false;
            resources.ApplyResources(this.panbuttonHomeTop, "panbuttonHomeTop");
            this.panbuttonHomeTop.ForeColor = Color.White;
            this.panbuttonHomeTop.Name = "panbuttonHomeTop";
            this.panbuttonHomeTop.Selected = true;
            this.panbuttonHomeTop.TextShadow = true;
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            this.scrollingText1.BackColor = Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Black;
            base.Controls.Add(this.panbuttonYAxisUp);
            base.Controls.Add(this.scrollingText1);
            base.Controls.Add(this.pnlStatistics);
            base.Controls.Add(this.panbuttonYAxisDown);
            base.Controls.Add(this.pnlTasks);
            base.Controls.Add(this.lblTitle);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.panbuttonFinish);
            base.Controls.Add(this.stbStatus);
            base.Name = "srvc_Column";
            resources.ApplyResources(this, "$this");
            this.pnlTasks.ResumeLayout(false);
            this.pnlStatistics.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        public srvc_Column()
        {
            // The layout must be built before the selection methods run, because they set
            // visibility and colours on the child controls.
            this.InitializeComponent();
            // Both fields start at the enum's zero value. SetProcedureSelection then hides the
            // panels unless that value is ServiceColumn.
            this.CurrentProcedure = 0;
            this.CurrentSubProcedure = 0;
            this.SetProcedureSelection(this.CurrentProcedure);
            this.CurrentTask = ServiceTask.None;
            this.SetTaskSelection(this.CurrentTask);
        }

        /// <summary>
        /// Convenience overload that runs the full default setup and then docks the control into
        /// the given parent.
        /// </summary>
        public srvc_Column(Control parent, DockStyle style) : this()
        {
            this.Parent = parent;
            this.Dock = style;
        }

        /// <summary>
        /// Shows one motor or keypad flag: White means on and Gray means off. For the Y-axis
        /// buttons the pressed state is drawn instead of being recoloured.
        /// </summary>
        private void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            switch (statistic)
            {
                case ServiceStatistics.Pending:
                    this.panbuttonPending.ForeColor = turnon ? Color.White : Color.Gray;
                    break;

                case ServiceStatistics.Moving:
                    this.panbuttonMoving.ForeColor = turnon ? Color.White : Color.Gray;
                    // Only the Moving indicator flashes. Turning it off must stop the flash, or it
                    // would keep flashing while shown in gray.
                    if (!turnon)
                    {
                        this.panbuttonMoving.FlashStop();
                        break;
                    }
                    this.panbuttonMoving.FlashStart();
                    break;

                case ServiceStatistics.AtHomeTop:
                    this.panbuttonHomeTop.ForeColor = turnon ? Color.White : Color.Gray;
                    break;

                case ServiceStatistics.AtHomeBottom:
                    this.panbuttonHomeBottom.ForeColor = turnon ? Color.White : Color.Gray;
                    break;

                case ServiceStatistics.ButtonUp:
                    this.panbuttonYAxisUp.DrawButton(turnon);
                    break;

                case ServiceStatistics.ButtonDown:
                    this.panbuttonYAxisDown.DrawButton(turnon);
                    break;
            }
            // Forces a repaint right away, because each status message can change several
            // indicators in a row.
            base.Update();
        }

        /// <summary>
        /// Puts every indicator in its off state and hides the Y-axis buttons. Only a ServiceColumn
        /// selection in SetProcedureSelection shows those buttons again.
        /// </summary>
        private void ClearStatistics()
        {
            this.panbuttonMoving.ForeColor = Color.Gray;
            this.panbuttonPending.ForeColor = Color.Gray;
            this.panbuttonHomeTop.ForeColor = Color.Gray;
            this.panbuttonHomeBottom.ForeColor = Color.Gray;
            this.panbuttonMoving.FlashStop();
            this.panbuttonYAxisDown.Visible = false;
            this.panbuttonYAxisUp.Visible = false;
            this.panbuttonYAxisDown.DrawButton(false);
            this.panbuttonYAxisUp.DrawButton(false);
        }

        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            // Clearing first means every call starts from all-off, so a newly selected procedure
            // never shows the old flags.
            this.ClearStatistics();
            if (procedure == MaintenanceProcedure.ServiceColumn)
            {
                this.pnlStatistics.Visible = true;
                this.pnlTasks.Visible = true;
                this.panbuttonYAxisUp.Visible = true;
                this.panbuttonYAxisDown.Visible = true;
                this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
            }
            else
            {
                this.pnlStatistics.Visible = false;
                this.pnlTasks.Visible = false;
            }
            base.Update();
        }

        /// <summary>
        /// Example: with ReturnToFlagTop, the up button turns white and the down button stays gray,
        /// and both stay disabled. So no second move can be requested until the task goes back to
        /// None.
        /// </summary>
        private void SetTaskSelection(ServiceTask task)
        {
            this.panbuttonReturnToUpFlag.ForeColor = Color.Gray;
            this.panbuttonReturnToUpFlag.Enabled = false;
            this.panbuttonReturnToDownFlag.ForeColor = Color.Gray;
            this.panbuttonReturnToDownFlag.Enabled = false;
            if (task == ServiceTask.ReturnToFlagTop)
            {
                this.panbuttonReturnToUpFlag.ForeColor = Color.White;
                this.SetStatus(Translator.GetString("SERVICE_STATUS_CN_TO_UPPER"));
            }
            else if (task == ServiceTask.ReturnToFlagBottom)
            {
                this.panbuttonReturnToDownFlag.ForeColor = Color.White;
                this.SetStatus(Translator.GetString("SERVICE_STATUS_CN_TO_LOWER"));
            }
            else
            {
                this.panbuttonReturnToUpFlag.Enabled = true;
                this.panbuttonReturnToDownFlag.Enabled = true;
            }
            base.Update();
        }

        /// <summary>
        /// A null or empty status blanks the scroller and also hides its border.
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
        /// Only sends the request. The panels appear later, when the STM answers with ProcedureOut
        /// for ServiceColumn.
        /// </summary>
        public void StartProcedure()
        {
            ServiceMessageArgs msg = new ServiceMessageArgs();
            msg.Procedure = ServiceProcedure.Column;
            msg.Command = ServiceCommand.SignalToStm;
            msg.StmProcedure = MaintenanceProcedure.ServiceColumn;
            msg.UserAction = StmUserAction.SERVICECOLUMN;
            Service.FireServiceMessage(this, msg);
        }

        /// <summary>
        /// First call, with a procedure still active: sets PanError, hides the panels and clears
        /// any running task, and nothing is sent. A call made when the value is already PanError
        /// fires FinishProcedure to the Service layer instead.
        /// </summary>
        private void FinishProcedure()
        {
            if (this.CurrentProcedure != MaintenanceProcedure.PanError)
            {
                this.CurrentProcedure = MaintenanceProcedure.PanError;
                this.SetProcedureSelection(this.CurrentProcedure);
                this.FinishTask();
            }
            else
            {
                ServiceMessageArgs msg = new ServiceMessageArgs();
                msg.Command = ServiceCommand.FinishProcedure;
                msg.Procedure = ServiceProcedure.Column;
                Service.FireServiceMessage(this, msg);
            }
        }

        private void FinishTask()
        {
            // Runs only if a task is active, so a repeated completion message does not redraw the
            // buttons again.
            if (this.CurrentTask != ServiceTask.None)
            {
                this.CurrentSubProcedure = MaintenanceProcedure.PanError;
                this.CurrentTask = ServiceTask.None;
                this.SetTaskSelection(this.CurrentTask);
            }
        }

        /// <summary>
        /// Asks the STM to start the motion. The highlight and the button locking wait until the
        /// STM reports ServiceReturnToUpperLimit through ProcedureOut.
        /// </summary>
        private void panbuttonReturnToUpFlag_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs msg = new ServiceMessageArgs();
            msg.Procedure = ServiceProcedure.Column;
            msg.Command = ServiceCommand.SignalToStm;
            msg.StmProcedure = MaintenanceProcedure.ServiceReturnToUpperLimit;
            msg.UserAction = StmUserAction.MOTIONSTART;
            Service.FireServiceMessage(this, msg);
        }

        private void panbuttonReturnToDownFlag_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs msg = new ServiceMessageArgs();
            msg.Procedure = ServiceProcedure.Column;
            msg.Command = ServiceCommand.SignalToStm;
            msg.StmProcedure = MaintenanceProcedure.ServiceReturnToLowerLimit;
            msg.UserAction = StmUserAction.MOTIONSTART;
            Service.FireServiceMessage(this, msg);
        }

        /// <summary>
        /// Example of a first press during ServiceColumn: the STM is told to finish that procedure,
        /// the control module is sent the text ServiceFinishProcedure=Column, and FinishProcedure
        /// resets the screen to PanError. A second press skips the STM signal and reaches the
        /// Service-level finish.
        /// </summary>
        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            // When the value is already PanError there is no active STM procedure to signal.
            if (this.CurrentProcedure != MaintenanceProcedure.PanError)
            {
                ServiceMessageArgs msg = new ServiceMessageArgs();
                msg.Procedure = ServiceProcedure.Column;
                msg.Command = ServiceCommand.SignalToStm;
                msg.StmProcedure = this.CurrentProcedure;
                msg.UserAction = StmUserAction.SIGNALFINISHPROCEDURE;
                Service.FireServiceMessage(this, msg);
            }
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.Column.ToString());
            this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            this.FinishProcedure();
        }

        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            // Routes each STM reply by its message code. Codes not listed here are ignored.
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.ProcedureOut:
                    // The main procedure and the two return-to-limit tasks are told apart by the
                    // procedure the STM reports. Any other procedure value changes nothing.
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ServiceColumn:
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetProcedureSelection(this.CurrentProcedure);
                            break;

                        case MaintenanceProcedure.ServiceReturnToUpperLimit:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.ReturnToFlagTop;
                            this.SetTaskSelection(this.CurrentTask);
                            break;

                        case MaintenanceProcedure.ServiceReturnToLowerLimit:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.CurrentTask = ServiceTask.ReturnToFlagBottom;
                            this.SetTaskSelection(this.CurrentTask);
                            break;
                    }
                    break;

                case MaintenanceMessageCode.KeypadAndMotorStatus:
                    // Status is ignored while the screen is idle, so flags never light up after
                    // finishing.
                    if (this.CurrentProcedure != MaintenanceProcedure.PanError)
                    {
                        // The motor flags and the key flags are checked for validity on their own.
                        // One group can update while the other keeps its last drawn state.
                        if (args.StmMaintenanceParameters.CMotorStatus.IsValid())
                        {
                            this.TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.CMotorStatus.MotionPending.ToBoolean());
                            this.TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.CMotorStatus.Moving.ToBoolean());
                            this.TurnOnOffStatistic(ServiceStatistics.AtHomeBottom, args.StmMaintenanceParameters.CMotorStatus.AtHomeBottom.ToBoolean());
                            this.TurnOnOffStatistic(ServiceStatistics.AtHomeTop, args.StmMaintenanceParameters.CMotorStatus.AtHomeTop.ToBoolean());
                        }
                        if (args.StmMaintenanceParameters.CurrentKeypadStatus.IsValid())
                        {
                            this.TurnOnOffStatistic(ServiceStatistics.ButtonUp, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnUp_Key.ToBoolean());
                            this.TurnOnOffStatistic(ServiceStatistics.ButtonDown, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnDown_Key.ToBoolean());
                        }
                    }
                    break;

                case MaintenanceMessageCode.InfoMsg:
                {
                    // The text is looked up from the message code itself, not from a fixed key.
                    string msg = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(msg);
                    return;
                }
                case MaintenanceMessageCode.ProcedureAborted:
                {
                    string msg = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(msg);
                    // An abort during an active procedure only resets the screen to idle. It goes
                    // through the first stage of FinishProcedure, so no finish message is sent to
                    // the Service layer.
                    if (this.CurrentProcedure != MaintenanceProcedure.PanError)
                    {
                        this.FinishProcedure();
                    }
                    return;
                }
                case MaintenanceMessageCode.ProcedureComplete:
                    // Completion ends only the current task. The column procedure stays active, so
                    // another return move can be started.
                    if (this.CurrentProcedure != MaintenanceProcedure.PanError)
                    {
                        string msg = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                        this.SetStatus(msg);
                        this.FinishTask();
                    }
                    break;
            }
        }

        /// <summary>
        /// A FinishProcedure command from the Service layer is handled like pressing Finish, but
        /// without signalling the STM or the control module.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            ServiceCommand command = args.Command;
            if (command == ServiceCommand.FinishProcedure)
            {
                this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                this.FinishProcedure();
            }
        }

        /// <summary>
        /// Chooses which indicator TurnOnOffStatistic changes.
        /// </summary>
        public enum ServiceStatistics
        {
            Pending,
            Moving,
            AtHomeTop,
            AtHomeBottom,
            ButtonUp,
            ButtonDown
        }

        /// <summary>
        /// None is the only state in which SetTaskSelection enables the return buttons.
        /// </summary>
        public enum ServiceTask
        {
            None,
            ReturnToFlagTop,
            ReturnToFlagBottom
        }
    }
}
