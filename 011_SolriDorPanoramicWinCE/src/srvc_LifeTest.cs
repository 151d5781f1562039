/*
 * Runs a service screen for a system cycle (life) test or an engineering life test: it sends the
 * user's choices to the STM through Service.FireServiceMessage and redraws itself from the
 * messages the STM sends back. The screen keeps four pieces of state. Procedure is fixed when the
 * screen is built. CurrentProcedure, CurrentTask and CurrentSubProcedure follow what the STM
 * reports. Task buttons only send requests; the task is marked as running when the STM answers
 * with a MaintenanceResponse, and it ends on an Idle message, an error or the Finish button.
 * Finish works in two steps: the first press cancels and resets a running procedure, and a press
 * with nothing running closes the screen.
 */
#region Using directives.
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SolriDor.ProductPAN;
#endregion

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Implements IServiceScreen so the service framework can deliver both STM messages
    /// (OnStmServiceMessage) and control-module messages (OnServiceMessage) to it.
    /// </summary>
    public class srvc_LifeTest : UserControl, IServiceScreen
    {
        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private PanButton panbuttonFinish;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblCycleCount;
        private System.Windows.Forms.Label lblCycleCountValue;
        private System.Windows.Forms.Panel pnlTasks;
        private System.Windows.Forms.Label lblTasks;
        public PanButton panbuttonOpenEndedLifeTest;
        public PanButton panbuttonShortLifeTest;
        private ScrollingText scrollingText1;
        private ScrollingTextBorder stbStatus;
        private PanSwitch pswLifeTestDevMode;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_LifeTest));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblCycleCount = new System.Windows.Forms.Label();
            this.lblCycleCountValue = new System.Windows.Forms.Label();
            this.pnlTasks = new System.Windows.Forms.Panel();
            this.panbuttonOpenEndedLifeTest = new PanButton();
            this.panbuttonShortLifeTest = new PanButton();
            this.lblTasks = new System.Windows.Forms.Label();
            this.scrollingText1 = new ScrollingText();
            this.panbuttonFinish = new PanButton();
            this.stbStatus = new ScrollingTextBorder();
            this.pswLifeTestDevMode = new PanSwitch();
            this.pnlTasks.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // lblCycleCount
            // 
            resources.ApplyResources(this.lblCycleCount, "lblCycleCount");
            this.lblCycleCount.ForeColor = System.Drawing.Color.White;
            this.lblCycleCount.Name = "lblCycleCount";
            // 
            // lblCycleCountValue
            // 
            resources.ApplyResources(this.lblCycleCountValue, "lblCycleCountValue");
            this.lblCycleCountValue.ForeColor = System.Drawing.Color.White;
            this.lblCycleCountValue.Name = "lblCycleCountValue";
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = System.Drawing.Color.Black;
            this.pnlTasks.Controls.Add(this.panbuttonOpenEndedLifeTest);
            this.pnlTasks.Controls.Add(this.panbuttonShortLifeTest);
            this.pnlTasks.Controls.Add(this.lblTasks);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            // 
            // panbuttonOpenEndedLifeTest
            // 
            this.panbuttonOpenEndedLifeTest.BackColor = System.Drawing.Color.Black;
            this.panbuttonOpenEndedLifeTest.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonOpenEndedLifeTest, "panbuttonOpenEndedLifeTest");
            this.panbuttonOpenEndedLifeTest.ForeColor = System.Drawing.Color.White;
            this.panbuttonOpenEndedLifeTest.Name = "panbuttonOpenEndedLifeTest";
            this.panbuttonOpenEndedLifeTest.Selected = true;
            this.panbuttonOpenEndedLifeTest.ShowKnob = true;
            this.panbuttonOpenEndedLifeTest.Click += new System.EventHandler(this.panbuttonOpenEndedLifeTest_Click);
            // 
            // panbuttonShortLifeTest
            // 
            this.panbuttonShortLifeTest.BackColor = System.Drawing.Color.Black;
            this.panbuttonShortLifeTest.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonShortLifeTest, "panbuttonShortLifeTest");
            this.panbuttonShortLifeTest.ForeColor = System.Drawing.Color.White;
            this.panbuttonShortLifeTest.Name = "panbuttonShortLifeTest";
            this.panbuttonShortLifeTest.Selected = true;
            this.panbuttonShortLifeTest.ShowKnob = true;
            this.panbuttonShortLifeTest.Click += new System.EventHandler(this.panbuttonShortLifeTest_Click);
            // 
            // lblTasks
            // 
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = System.Drawing.Color.White;
            this.lblTasks.Name = "lblTasks";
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
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.Click += new System.EventHandler(this.panbuttonFinish_Click);
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // pswLifeTestDevMode
            // 
            this.pswLifeTestDevMode.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pswLifeTestDevMode, "pswLifeTestDevMode");
            this.pswLifeTestDevMode.ForeColor = System.Drawing.Color.SteelBlue;
            this.pswLifeTestDevMode.Name = "pswLifeTestDevMode";
            this.pswLifeTestDevMode.Tag = false;
            this.pswLifeTestDevMode.TextSecondary = "Engineering";
            this.pswLifeTestDevMode.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            // 
            // srvc_LifeTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pswLifeTestDevMode);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.pnlTasks);
            this.Controls.Add(this.lblCycleCountValue);
            this.Controls.Add(this.lblCycleCount);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.stbStatus);
            this.Name = "srvc_LifeTest";
            resources.ApplyResources(this, "$this");
            this.pnlTasks.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the controls first, because SetProcedureSelection touches them. Starting at None
        /// hides the task panel and blanks the cycle count.
        /// </summary>
        public srvc_LifeTest()
        {

            InitializeComponent();

            Procedure = ServiceProcedure.None;

            CurrentProcedure = MaintenanceProcedure.None;
            CurrentSubProcedure = MaintenanceProcedure.None;

            SetProcedureSelection(CurrentProcedure);
        }

        /// <summary>
        /// A LifeTest screen only sets its title and waits for the STM to report LifeCycleTest
        /// before showing tasks. An EngineeringTest screen sets CurrentProcedure itself, so its
        /// task panel shows at once. Any other value leaves the screen at None. Ending with
        /// SetTaskSelection(None) enables both task buttons.
        /// </summary>
        public srvc_LifeTest(ServiceProcedure procedure)
            : this()
        {
            switch (procedure)
            {
                case ServiceProcedure.LifeTest:
                    lblTitle.Text = "System Cycle Test";
                    Procedure = procedure;
                    break;
                case ServiceProcedure.EngineeringTest:
                    lblTitle.Text = "Engineering Life Test";
                    Procedure = procedure;
                    CurrentProcedure = MaintenanceProcedure.EngineeringTest;
                    SetProcedureSelection(CurrentProcedure);
                    break;
                default:
                    Procedure = ServiceProcedure.None;
                    break;
            }
            CurrentTask = ServiceTask.None;
            SetTaskSelection(CurrentTask);
        }

        /// <summary>
        /// Parent and Dock are set only after the chained constructors have fully set up state and
        /// controls.
        /// </summary>
        public srvc_LifeTest(ServiceProcedure procedure, Control parent, DockStyle style)
            : this(procedure)
        {
            this.Parent = parent;
            this.Dock = style;
        }

        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Clears the count every time, so an empty label means "no procedure" and 0 means "task
        /// started, no cycles yet". Only the two known procedures show the task panel and the start
        /// status. Any other value hides the panel and leaves the status text as it was, which lets
        /// a caller's PROC_END message survive a reset. Update() repaints at once rather than
        /// waiting for the message loop.
        /// </summary>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            ClearCycleCount(); // clear the count anytime a procedure is selected

            switch (procedure)
            {
                case MaintenanceProcedure.LifeCycleTest:
                    pnlTasks.Visible = true;
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;
                case MaintenanceProcedure.EngineeringTest:
                    pnlTasks.Visible = true;
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;
                default:
                    pnlTasks.Visible = false;
                    break;
            }

            this.Update();
        }

        /// <summary>
        /// Both buttons are greyed and disabled first. A running task then only turns its own
        /// button white and leaves both disabled, so no second task can be requested while one
        /// runs. With None both are re-enabled but keep the grey colour.
        /// </summary>
        private void SetTaskSelection(ServiceTask task)
        {
            // reset buttons (event if it is not the current selection)
            panbuttonOpenEndedLifeTest.ForeColor = System.Drawing.Color.Gray;
            panbuttonOpenEndedLifeTest.Enabled = false;

            panbuttonShortLifeTest.ForeColor = System.Drawing.Color.Gray;
            panbuttonShortLifeTest.Enabled = false;

            // enable selected task...
            switch (task)
            {
                case ServiceTask.OpenEnded:
                    panbuttonOpenEndedLifeTest.ForeColor = System.Drawing.Color.White;
                    pswLifeTestDevMode.Enabled = false;
                    SetStatus(Translator.GetString("SERVICE_STATUS_SYS_OPEN"));
                    // A task that has just started resets the counter to 0. LifeCycleTestStatus
                    // messages then advance it.
                    SetCycleCount(0);
                    break;
                case ServiceTask.Short:
                    panbuttonShortLifeTest.ForeColor = System.Drawing.Color.White;
                    pswLifeTestDevMode.Enabled = false;  
                    SetStatus(Translator.GetString("SERVICE_STATUS_SYS_SHORT"));
                    SetCycleCount(0);
                    break;
                case ServiceTask.None:
                default:
                    panbuttonOpenEndedLifeTest.Enabled = true;
                    panbuttonShortLifeTest.Enabled = true;
                    break;
            }

            this.Update();
        }

        /// <summary>
        /// The scroll text is always replaced. A null or empty status also hides the coloured
        /// border; for example, Idle with no running task passes an empty string and the frame
        /// disappears.
        /// </summary>
        private void SetStatus(string status, ScrollingTextBorder.BorderColor color)
        {
            scrollingText1.TextScroll = status;

            if (string.IsNullOrEmpty(status))
            {
                stbStatus.Visible = false;
            }
            else
            {
                stbStatus.SetImage(color);
                stbStatus.Visible = true;
            }
        }

        /// <summary>
        /// White is the colour for normal progress messages; warnings and errors use the
        /// two-argument overload with Amber or Red.
        /// </summary>
        private void SetStatus(string status)
        {
            SetStatus(status, ScrollingTextBorder.BorderColor.White);
        }

        /// <summary>
        /// Update() forces the label to repaint at once, so each STM status message shows the new
        /// count even during a busy loop.
        /// </summary>
        private void SetCycleCount(int number)
        {
            lblCycleCountValue.Text = number.ToString();
            lblCycleCountValue.Update();
        }

        private void ClearCycleCount()
        {
            lblCycleCountValue.Text = string.Empty;
            lblCycleCountValue.Update();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Trigger stm to start procedure
        /// </summary>
        public void StartProcedure()
        {
            // Always asks the STM to start LifeCycleTest, whatever Procedure is; Procedure only
            // tags which screen sent the request. CurrentProcedure is not changed here but when
            // the STM answers with MaintenanceResponse.
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.LifeCycleTest;
            args.UserAction = StmUserAction.Start;

            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Finish/Reset the current procedure (or task)
        /// </summary>
        private void FinishProcedure()
        {
            // With a procedure active, the screen resets only locally (procedure first, then task)
            // and sends nothing. Only when nothing is active does it send FinishProcedure to close
            // the screen. So a Finish press during a test resets it, and the next press exits.
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                CurrentProcedure = MaintenanceProcedure.None;
                SetProcedureSelection(CurrentProcedure);

                // since we have a running procedure, we need to check if there are any tasks
                // assigned to the particular procedure
                FinishTask();
            }
            else
            {
                // if no procedure is currently running, then just finish the service screen
                ServiceMessageArgs args = new ServiceMessageArgs();

                args.Command = ServiceCommand.FinishProcedure;
                args.Procedure = Procedure;

                Service.FireServiceMessage(this, args);
            }
        }

        /// <summary>
        /// Does nothing when no task is running. Otherwise it clears the task and sub-procedure and
        /// re-enables both task buttons.
        /// </summary>
        private void FinishTask()
        {
            if (CurrentTask != ServiceTask.None)
            {
                CurrentSubProcedure = MaintenanceProcedure.None;
                CurrentTask = ServiceTask.None;
                SetTaskSelection(CurrentTask);
            }
        }
        #endregion

        #region Event Methods

        /// <summary>
        /// CurrentTask is not set here; it changes only when the STM confirms the sub-procedure
        /// with a MaintenanceResponse.
        /// </summary>
        private void panbuttonOpenEndedLifeTest_Click(object sender, EventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure = Procedure;

            // Under LifeCycleTest the STM already runs the base procedure, so the task is sent as
            // Continue. Under EngineeringTest the procedure was only set locally by the
            // constructor, so the task is sent as Start. With neither, the message is sent without
            // StmProcedure or UserAction assigned.
            switch (CurrentProcedure)
            {
                case MaintenanceProcedure.LifeCycleTest:
                    args.StmProcedure = MaintenanceProcedure.LifeCycleTestOpenEnded;
                    args.UserAction = StmUserAction.Continue;
                    break;
                case MaintenanceProcedure.EngineeringTest:
                    args.StmProcedure = MaintenanceProcedure.EngineeringTestOpenEnded;
                    args.UserAction = StmUserAction.Start;
                    break;
            }

            Service.FireServiceMessage(this, args);
        }

        private void panbuttonShortLifeTest_Click(object sender, EventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure = Procedure;

            // Mirrors the open-ended handler: Continue within a running LifeCycleTest, Start for
            // an EngineeringTest.
            switch (CurrentProcedure)
            {
                case MaintenanceProcedure.LifeCycleTest:
                    args.StmProcedure = MaintenanceProcedure.LifeCycleTestShortTest;
                    args.UserAction = StmUserAction.Continue;
                    break;
                case MaintenanceProcedure.EngineeringTest:
                    args.StmProcedure = MaintenanceProcedure.EngineeringTestShortTest;
                    args.UserAction = StmUserAction.Start;
                    break;
            }

            Service.FireServiceMessage(this, args);
        }

        private void panbuttonFinish_Click(object sender, EventArgs e)
        {
            // Cancels whatever base procedure is recorded as running, not the sub-procedure.
            if (CurrentProcedure != MaintenanceProcedure.None)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = Procedure;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.Cancel;

                Service.FireServiceMessage(this, args);
            }

            // The enum name is appended to the text. For example, a LifeTest screen sends
            // "ServiceFinishProcedure=LifeTest". This is sent on every press, whether or not
            // anything was running.
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + this.Procedure);

            // Set before FinishProcedure, because resetting to None leaves the status text
            // untouched, so PROC_END stays visible.
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }
        #endregion

        #region SRVC Message Handling

        /// <summary>
        /// STM -> RTC service messages; these messages are fired from the STM
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            string status;

            // Messages are dispatched on MaintenanceMessageCode. Codes not listed are ignored.
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                #region Operational Messages
                case MaintenanceMessageCode.MaintenanceResponse:
                    // The STM confirms what it is running. The base LifeCycleTest sets the
                    // procedure and shows the tasks. Either open-ended or either short
                    // sub-procedure marks the matching task as running, which disables the task
                    // buttons and zeroes the count. Other reported procedures change nothing.
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.LifeCycleTest:
                            CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            SetProcedureSelection(CurrentProcedure);
                            break;
                        case MaintenanceProcedure.LifeCycleTestOpenEnded:
                        case MaintenanceProcedure.EngineeringTestOpenEnded:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.OpenEnded;
                            SetTaskSelection(CurrentTask);
                            break;
                        case MaintenanceProcedure.LifeCycleTestShortTest:
                        case MaintenanceProcedure.EngineeringTestShortTest:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.Short;
                            SetTaskSelection(CurrentTask);
                            break;
                    }
                    break;
                case MaintenanceMessageCode.LifeCycleTestStatus:
                    // The count comes directly from the STM; the screen keeps no running total.
                    SetCycleCount(args.StmMaintenanceParameters.CurrentCycleCount);
                    break;

                #endregion

                #region Informational & Error Messages
                case MaintenanceMessageCode.PanoramicError:
                    // This Translator overload is keyed by the message code itself. The error is
                    // shown with a white border and does not end the procedure.
                    status = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(status);
                    break;
                case MaintenanceMessageCode.RTCMechanicalError:
                    // The device error code is placed into the translated format string and shown
                    // with a red border.
                    status = string.Format(Translator.GetString("RTCMECHANICALERROR_SVC"), (args.StmParameters.DeviceErrorCode));
                    SetStatus(status, ScrollingTextBorder.BorderColor.Red);
                    // Only a life cycle test is reset on error. An engineering test stays active
                    // so another task can be chosen.
                    if (CurrentProcedure == MaintenanceProcedure.LifeCycleTest)
                    {
                        FinishProcedure();
                    }
                    break;
                case MaintenanceMessageCode.RTCPreTerminationError:
                    status = Translator.GetString("RTCPRETERMINATIONERROR_SVC");
                    SetStatus(status, ScrollingTextBorder.BorderColor.Amber);
                    if (CurrentProcedure == MaintenanceProcedure.LifeCycleTest)
                    {
                        FinishProcedure();
                    }
                    break;
                // All three X-ray codes are shown through their own translated text with an amber
                // border. They reset a life cycle test the same way the error cases do.
                case MaintenanceMessageCode.XRayDelayStarted:
                case MaintenanceMessageCode.XRayDelayCanceled:
                case MaintenanceMessageCode.XRayExposureRejected:
                    status = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(status, ScrollingTextBorder.BorderColor.Amber);
                    if (CurrentProcedure == MaintenanceProcedure.LifeCycleTest)
                    {
                        FinishProcedure();
                    }
                    break;
                // Idle means the STM has stopped working on the current request.
                case MaintenanceMessageCode.Idle:
                    status = string.Empty;
                    // In a life cycle test, success is shown only if a task was running. If no
                    // task was running, the status stays empty and the border is hidden. The task
                    // is then cleared but the procedure kept, so the buttons return for another
                    // run.
                    if (CurrentProcedure == MaintenanceProcedure.LifeCycleTest)
                    {
                        // for overall life cycle test, determine which task is running and return
                        // the status to success
                        switch (CurrentTask)
                        {
                            case ServiceTask.OpenEnded:
                                status = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                                break;
                            case ServiceTask.Short:
                                status = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                                break;
                        }

                        SetStatus(status);

                        // finish current task
                        FinishTask();
                    }
                    else
                    {
                        // if running singular tasks, then use these vars to reset back to running procedure
                        switch (CurrentTask)
                        {
                            case ServiceTask.OpenEnded:
                                status = Translator.GetString("SERVICE_STATUS_SYS_OPEN");
                                break;
                            case ServiceTask.Short:
                                status = Translator.GetString("SERVICE_STATUS_SYS_SHORT");
                                break;
                        }

                        SetStatus(status);
                    }
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Generated when a messaage is sent from the RTC or STM. This will receive any messages
        /// sent by the current control module.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            // Only FinishProcedure is handled. It resets or closes the screen like the Finish
            // button, but sends no STM cancel and no control-module message.
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                    FinishProcedure();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Which task button is active. None means both buttons are available.
        /// </summary>
        public enum ServiceTask
        {
            None,
            OpenEnded,
            Short,
        }

        /// <summary>
        /// Set only from STM MaintenanceResponse messages and cleared by FinishTask.
        /// </summary>
        private ServiceTask CurrentTask;
        /// <summary>
        /// The kind of screen, fixed at construction and copied into every outgoing
        /// ServiceMessageArgs.
        /// </summary>
        private ServiceProcedure Procedure;
        /// <summary>
        /// The base procedure reported by the STM, or set locally for engineering tests. None means
        /// nothing is running, and Finish closes the screen.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// The exact open-ended or short sub-procedure last reported by the STM; it is cleared
        /// together with CurrentTask.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;
        #endregion
    }

}
