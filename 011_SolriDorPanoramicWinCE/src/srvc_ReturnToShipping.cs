namespace SolriDor.Panoramic.WinCE
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SolriDor.ProductPAN;
    using SolriDor.Panoramic.ControlModuleManager;

    /// <summary>
    /// This is the 'Return to Shipping' service control
    /// </summary>
    public class srvc_ReturnToShipping : UserControl, WinCE.IServiceScreen
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Button that will finish the service procedure
        /// </summary>
        private PanButton panbuttonFinish;
        /// <summary>
        /// What is shown while the procedure is in progress
        /// </summary>
        private PictureBox pbProgress;
        /// <summary>
        /// Text that scrolls on the top of the screen
        /// </summary>
        private ScrollingText scrollingText1;
        /// <summary>
        /// Holds the scrolling text of the top of the screen
        /// </summary>
        private ScrollingTextBorder stbStatus;
        /// <summary>
        /// The success image
        /// </summary>
        private PictureBox pbSuccess;
        /// <summary>
        /// The failure image
        /// </summary>
        private PictureBox pbFailure;
        /// <summary>
        /// Button that will start the return to shipping procedure
        /// </summary>
        private PanButton panbuttonRTS;
        /// <summary>
        /// Current main procedure in progress
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Current sub procedure in progress
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;
        /// <summary>
        /// Is the system in the shipping position.
        /// </summary>
        private bool InShippingPosition;

        /// <summary>
        /// Which status image to show
        /// </summary>
        private enum StatusImage
        {
            Start,
            InProgress,
            Success,
            Failure,
        }

        /// <summary>
        /// Required Method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager res = new ComponentResourceManager(typeof(srvc_ReturnToShipping));
            this.panbuttonFinish = new PanButton();
            this.pbProgress = new PictureBox();
            this.scrollingText1 = new ScrollingText();
            this.stbStatus = new ScrollingTextBorder();
            this.pbSuccess = new PictureBox();
            this.pbFailure = new PictureBox();
            this.panbuttonRTS = new PanButton();
            this.SuspendLayout();
            //
            // panbuttonFinish
            //
            this.panbuttonFinish.BackColor = Color.Black;
            this.panbuttonFinish.EnableSound = true;
            res.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new MouseEventHandler(this.panbuttonFinish_MouseDown);
            //
            // pbProgress
            //
            res.ApplyResources(this.pbProgress, "pbProgress");
            this.pbProgress.Name = "pbProgress";
            //
            // scrollingText1
            //
            this.scrollingText1.BackColor = Color.Black;
            res.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = string.Empty;
            //
            // stbStatus
            //
            res.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            //
            // pbSuccess
            //
            res.ApplyResources(this.pbSuccess, "pbSuccess");
            this.pbSuccess.Name = "pbSuccess";
            //
            // pbFailure
            //
            res.ApplyResources(this.pbFailure, "pbFailure");
            this.pbFailure.Name = "pbFailure";
            //
            // panbuttonRTS
            //
            this.panbuttonRTS.Image = (Image)res.GetObject("panbuttonRTS.Image");
            this.panbuttonRTS.ImagePressed = (Image)res.GetObject("panbuttonRTS.ImagePressed");
            res.ApplyResources(this.panbuttonRTS, "panbuttonRTS");
            this.panbuttonRTS.Name = "panbuttonRTS";
            this.panbuttonRTS.Selected = true;
            this.panbuttonRTS.Click += new System.EventHandler(this.panbuttonRTS_Click);
            //
            // Control
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Black;
            this.Controls.Add(this.panbuttonRTS);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.stbStatus);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.pbSuccess);
            this.Controls.Add(this.pbFailure);
            this.Name = "srvc_ReturnToShipping";
            res.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public srvc_ReturnToShipping()
        {
            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();
            // A zero procedure means none is active. Passing it to SetProcedureSelection falls
            // into the default branch, so a freshly built screen shows the failure image until the
            // STM reports ReturnToShipping as the current procedure.
            CurrentProcedure = 0;
            CurrentSubProcedure = 0;
            SetProcedureSelection(CurrentProcedure);
        }

        /// <summary>
        /// Optional constructor to make this user control a child control
        /// </summary>
        /// <param name="parent">Parent the control will live in</param>
        /// <param name="style">Dock style (generally, DockStyle.Fill)</param>
        public srvc_ReturnToShipping(Control parent, DockStyle style)
            : this()
        {
            // The parent is set after the default constructor has finished, so the initial
            // ready-or-failure state is already set up before the control is attached.
            this.Parent = parent;
            this.Dock = style;
        }

        /// <summary>
        /// Display the status on the top of the screen
        /// </summary>
        /// <param name="status">Status Message</param>
        /// <param name="color">Color of the border</param>
        private void SetStatus(string status, ScrollingTextBorder.BorderColor color)
        {
            this.scrollingText1.TextScroll = status;
            // An empty or null status hides the border but still clears the scrolling text, so old
            // text never stays behind a hidden border.
            if (!(string.IsNullOrEmpty(status)))
            {
                this.stbStatus.SetImage(color);
                this.stbStatus.Visible = true;
            }
            else
            {
                this.stbStatus.Visible = false;
            }
        }

        /// <summary>
        /// Display the status on the top of the screen (white border)
        /// </summary>
        /// <param name="status">Status Message</param>
        private void SetStatus(string status)
        {
            this.SetStatus(status, ScrollingTextBorder.BorderColor.White);
        }

        /// <summary>
        /// Displays what procedure is ready to be exercised
        /// </summary>
        /// <param name="procedure">Procedure to exercise</param>
        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            switch (procedure)
            {
                case MaintenanceProcedure.ReturnToShipping:
                    // For the Start state the RTS button itself is the ready image.
                    this.SetImage(StatusImage.Start);    // RTS service button showing
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_READY"));
                    break;
                // This covers zero and any procedure this screen does not handle. Neither status
                // nor border is changed here.
                default:
                    this.SetImage(StatusImage.Failure);
                    break;
            }

            // This forces an immediate repaint so the new image shows even if further work follows
            // on the same UI thread.
            this.Update();
        }

        /// <summary>
        /// Start the Procedure when RTS is pressed on the service UI.
        /// </summary>
        public void StartProcedure()
        {
            // StartProcedure signals the main ReturnToShipping procedure with the press action,
            // while the RTS button signals RTSInProgress. The two stages are sent as separate
            // messages.
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.ReturnToShipping;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ReturnToShipping;
            args.UserAction = StmUserAction.ReturnToShippingPress;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Finish the current procedure
        /// </summary>
        private void FinishProcedure()
        {
            // This works in two stages. When a procedure is active, the first call only clears it
            // and shows the ready screen again. The FinishProcedure service message is sent only
            // when no procedure is active.
            if (this.CurrentProcedure != 0)
            {
                this.CurrentProcedure = 0;
                this.SetProcedureSelection(this.CurrentProcedure);
            }
            else
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Command = ServiceCommand.FinishProcedure;
                args.Procedure = ServiceProcedure.ReturnToShipping;
                Service.FireServiceMessage(this, args);
            }
        }

        /// <summary>
        /// Show the specified image on top of the other images
        /// </summary>
        /// <param name="image">Image To Show</param>
        private void SetImage(StatusImage image)
        {
            // All images share one area and only z-order picks the visible one. An unlisted value
            // leaves the current front image in place.
            switch (image)
            {
                case StatusImage.Start:
                    this.panbuttonRTS.BringToFront();
                    break;
                case StatusImage.InProgress:
                    this.pbProgress.BringToFront();
                    break;
                case StatusImage.Failure:
                    this.pbFailure.BringToFront();
                    break;
                case StatusImage.Success:
                    this.pbSuccess.BringToFront();
                    break;
            }
        }

        /// <summary>
        /// RTS Button pressed.  Start the procedure!
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void panbuttonRTS_Click(object sender, EventArgs e)
        {
            // Pressing the RTS button asks the STM to move to the in-progress sub procedure. The
            // in-progress image appears only when the STM echoes back RTSInProgress as the current
            // procedure.
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure = ServiceProcedure.ReturnToShipping;
            args.StmProcedure = MaintenanceProcedure.RTSInProgress;
            args.UserAction = StmUserAction.RTSInProgress;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Finish Button Pressed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            // Send signal to the STM to NOT go to shipping position
            if (this.CurrentProcedure != 0)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.ReturnToShipping;
                args.Command = ServiceCommand.SignalToStm;
                // The exit signal names the main procedure, not CurrentSubProcedure, even while
                // the RTS-in-progress sub procedure is running.
                args.StmProcedure = this.CurrentProcedure;
                args.UserAction = StmUserAction.ExitProcedure;
                Service.FireServiceMessage(this, args);
            }

            // Finish the Procedure
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.ReturnToShipping);

            // This status is set before FinishProcedure runs. When a procedure is active,
            // FinishProcedure replaces it with the ready status, so the end message shows only
            // when nothing was active.
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }

        /// <summary>
        /// Monitor messages from the STM
        /// </summary>
        /// <param name="sender">Sender of the message</param>
        /// <param name="args">Message Parmaters</param>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            // No more messages are accepted if the system is in the shipping position
            if (this.InShippingPosition) return;

            // Once Success has set InShippingPosition, the early return above drops every later
            // STM message, so the screen stays on the success image and never returns to the ready
            // state.
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.CurrentProcedure:
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.ReturnToShipping:
                            // Only ReturnToShipping is stored as the main procedure. Every
                            // non-zero check on CurrentProcedure depends on this assignment.
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetProcedureSelection(this.CurrentProcedure);
                            break;
                        case MaintenanceProcedure.RTSInProgress:
                            // This is kept apart from CurrentProcedure so that the in-progress
                            // phase does not reset the main procedure that Finish and Success
                            // check.
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            this.SetImage(StatusImage.InProgress);
                            this.SetStatus(Translator.GetString("SERVICE_STATUS_SHIPPING"));
                            break;
                    }

                    break;

                case MaintenanceMessageCode.FilterStatus:
                    // The status text is looked up by the message code itself, not by a fixed
                    // resource key.
                    string szFilterStatus = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(szFilterStatus);
                    break;

                case MaintenanceMessageCode.Failure:
                    string szFailure = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    this.SetStatus(szFailure, ScrollingTextBorder.BorderColor.Red);
                    this.SetImage(StatusImage.Failure);
                    // This clears the active procedure so the next Finish press sends the
                    // service-level finish message. SetProcedureSelection(0) then brings the
                    // failure image to the front again, because 0 falls into its default branch.
                    if (this.CurrentProcedure != 0)
                    {
                        this.FinishProcedure();
                    }

                    break;

                case MaintenanceMessageCode.Success:
                {
                    // Success only counts while a main procedure is active. A Success that arrives
                    // before any CurrentProcedure message is ignored and leaves the screen
                    // unchanged.
                    if (this.CurrentProcedure != 0)
                    {
                        // RTS sequence done, system is in the shipping position
                        this.SetStatus(Translator.GetString("SERVICE_STATUS_SHIPPING_SUCCESS"), ScrollingTextBorder.BorderColor.Amber);
                        this.SetImage(StatusImage.Success);
                        // Hiding Finish here is the only thing that stops the user from sending
                        // ExitProcedure or ServiceFinishProcedure after the unit has reached the
                        // shipping position.
                        this.panbuttonFinish.Visible = false;
                        this.InShippingPosition = true;
                    }
                }

                break;
            }
        }

        /// <summary>
        /// Monitor Service Framework messages
        /// </summary>
        /// <param name="sender">Sender of the message</param>
        /// <param name="args">Message Parameters</param>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    this.SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                    this.FinishProcedure();
                    break;
            }
        }
    }
}
