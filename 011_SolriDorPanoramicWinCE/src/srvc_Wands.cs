/*
 * Runs a service screen for testing the wands. Each button press only sends a SignalToStm request
 * through Service.FireServiceMessage, and the screen changes its own state only when the replies
 * come back through OnStmServiceMessage. A ProcedureStarted reply for WandsTest shows the
 * statistics and task panels, and one for ReturnToFlagTest marks the return task as running.
 * ProcedureUpdate replies relight the motor and keypad indicators, while motion-completed, aborted
 * and finish messages wind the task and then the procedure back to none. CurrentProcedure and
 * CurrentTask are shared by every handler and decide whether updates are shown and what Finish
 * does.
 */
using System.Windows.Forms;
using System.Drawing;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    public partial class srvc_Wands : UserControl, IServiceScreen
    {
        /// <summary>
        /// Each value maps to one indicator in TurnOnOffStatistic: the first three recolor a button
        /// and the last two show or hide a picture box.
        /// </summary>
        public enum ServiceStatistics
        {
            Pending,
            Moving,
            AtHome,
            ButtonUp,
            ButtonDown,
        }

        public enum ServiceTask
        {
            None,
            ReturnToFlag
        }

        /// <summary>
        /// Stays None except from the ReturnToFlagTest ProcedureStarted reply until FinishTask
        /// resets it.
        /// </summary>
        private ServiceTask CurrentTask;
        /// <summary>
        /// Remains NoCurrentProcedure until the WandsTest ProcedureStarted reply arrives, and most
        /// handlers check it before acting.
        /// </summary>
        private MaintenanceProcedure CurrentProcedure;
        /// <summary>
        /// Holds ReturnToFlagTest while that task runs; FinishTask puts it back to
        /// NoCurrentProcedure.
        /// </summary>
        private MaintenanceProcedure CurrentSubProcedure;

        public srvc_Wands()
        {
            InitializeComponent();

            CurrentProcedure = MaintenanceProcedure.NoCurrentProcedure;
            CurrentSubProcedure = MaintenanceProcedure.NoCurrentProcedure;
            // NoCurrentProcedure falls to the default branch, so the screen opens with both panels
            // hidden, and task None leaves the return button enabled.
            SetProcedureSelection(CurrentProcedure);
            
            CurrentTask = ServiceTask.None;
            SetTaskSelection(CurrentTask);
        }

        /// <summary>
        /// The chained this() runs InitializeComponent and the state setup before the control is
        /// attached and docked.
        /// </summary>
        public srvc_Wands(Control parent, DockStyle style)
            : this()
        {
            this.Parent = parent;
            this.Dock = style;
        }

        #region Statistics

        private void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            // White marks an active indicator and Gray an inactive one; for Moving, turning on
            // also starts the button flashing and turning off stops it.
            Color c = turnon ? Color.White : Color.Gray;

            switch (statistic)
            {
                case ServiceStatistics.Pending:
                    panbuttonPending.ForeColor = c;
                    break;
                case ServiceStatistics.Moving:
                    panbuttonMoving.ForeColor = c;
                    if (turnon)
                        panbuttonMoving.FlashStart();
                    else
                        panbuttonMoving.FlashStop();

                    break;
                case ServiceStatistics.AtHome:
                    panbuttonHome.ForeColor = c;
                    break;
                case ServiceStatistics.ButtonUp:
                    pbWandsIn.Visible = turnon;
                    break;
                case ServiceStatistics.ButtonDown:
                    pbWandsOut.Visible = turnon;
                    break;
                default:
                    break;
            }

            // Repaints at once, so each call shows its change even while several calls run in a
            // row.
            this.Update();
        }

        /// <summary>
        /// Resets every indicator to off without repainting; SetProcedureSelection calls Update
        /// afterwards.
        /// </summary>
        private void ClearStatistics()
        {
            panbuttonMoving.ForeColor = Color.Gray;
            panbuttonMoving.FlashStop();
            panbuttonPending.ForeColor = Color.Gray;
            panbuttonHome.ForeColor = Color.Gray;
            pbWandsOut.Visible = false;
            pbWandsIn.Visible = false;
        }

        #endregion Statistics

        #region Procedures and Tasks

        private void SetProcedureSelection(MaintenanceProcedure procedure)
        {
            // Clearing first means no indicator from an earlier run is still lit when the panels
            // reappear.
            ClearStatistics();

            switch (procedure)
            {
                case MaintenanceProcedure.WandsTest:
                    pnlStatistics.Visible = true;
                    pnlTasks.Visible = true;
                    // Only WandsTest shows the panels; any other value, NoCurrentProcedure
                    // included, hides both.
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;
                default:
                    pnlStatistics.Visible = false;
                    pnlTasks.Visible = false;
                    break;
            }

            this.Update();
        }

        private void SetTaskSelection(ServiceTask task)
        {
            // The button starts gray and disabled, and only the default branch enables it, so
            // while ReturnToFlag runs it is white but cannot be pressed again, and once the task
            // is None it is gray and pressable.
            panbuttonReturnToFlag.ForeColor = System.Drawing.Color.Gray;
            panbuttonReturnToFlag.Enabled = false;

            switch (task)
            {
                case ServiceTask.ReturnToFlag:
                    panbuttonReturnToFlag.ForeColor = System.Drawing.Color.White;
                    SetStatus(Translator.GetString("SERVICE_STATUS_TO_HOME"));
                    break;
                default:
                    panbuttonReturnToFlag.Enabled = true;
                    break;
            }

            this.Update();
        }

        private void SetStatus(string status)
        {
            // The text is always assigned, but a null or empty status hides the surrounding
            // border.
            scrollingText1.TextScroll = status;
            if (string.IsNullOrEmpty(status))
                stbStatus.Visible = false;
            else
                stbStatus.Visible = true;
        }

        /// <summary>
        /// start the selected procedure
        /// </summary>
        public void StartProcedure()
        {
            // CurrentProcedure is not set here; the screen switches only when the WandsTest
            // ProcedureStarted reply comes back.
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.Wands;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.WandsTest;
            args.UserAction = StmUserAction.ContinueTestAction;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// finish current procedure
        /// </summary>
        private void FinishProcedure()
        {
            // Works in two stages: with a procedure active it only resets local state, and only
            // when none is active does it ask the service layer to finish the Wands procedure. For
            // example, pressing Finish during a test first ends the test on screen, and a second
            // press sends FinishProcedure.
            if (this.CurrentProcedure != MaintenanceProcedure.NoCurrentProcedure)
            {
                CurrentProcedure = MaintenanceProcedure.NoCurrentProcedure;
                SetProcedureSelection(CurrentProcedure);
                FinishTask();
            }
            else
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Command = ServiceCommand.FinishProcedure;
                args.Procedure = ServiceProcedure.Wands;
                Service.FireServiceMessage(this, args);
            }
        }

        /// <summary>
        /// finished a task
        /// </summary>
        private void FinishTask()
        {
            // Does nothing when no task runs; otherwise it clears the sub procedure and restores
            // the return button through SetTaskSelection.
            if (this.CurrentTask != ServiceTask.None)
            {
                this.CurrentSubProcedure = MaintenanceProcedure.NoCurrentProcedure;
                CurrentTask = ServiceTask.None;
                SetTaskSelection(CurrentTask);
            }
        }

        #endregion Procedures and Tasks

        #region button events

        /// <summary>
        /// Only sends the request; the task state changes when ProcedureStarted for
        /// ReturnToFlagTest arrives.
        /// </summary>
        private void panbuttonReturnToFlag_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = ServiceProcedure.Wands;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = MaintenanceProcedure.ReturnToFlagTest;
            args.UserAction = StmUserAction.ContinueAction;
            Service.FireServiceMessage(this, args);
        }

        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            // EndTestAction is sent only while a procedure is active, naming the stored procedure.
            if (this.CurrentProcedure != MaintenanceProcedure.NoCurrentProcedure)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = ServiceProcedure.Wands;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = StmUserAction.EndTestAction;
                Service.FireServiceMessage(this, args);
            }

            // turn off emulated screen
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + ServiceProcedure.Wands);

            // The status is set before FinishProcedure, and with no procedure the default branch
            // of SetProcedureSelection leaves it unchanged, so the end text stays on screen.
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }

        #endregion button events

        #region

        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case MaintenanceMessageCode.ProcedureStarted:
                    // ProcedureStarted for any other procedure is ignored.
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        case MaintenanceProcedure.WandsTest:
                            this.CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            SetProcedureSelection(CurrentProcedure);
                            break;
                        case MaintenanceProcedure.ReturnToFlagTest:
                            this.CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.ReturnToFlag;
                            SetTaskSelection(CurrentTask);
                            break;
                    }
                    break;
                case MaintenanceMessageCode.ProcedureUpdate:
                    // Updates are ignored unless a procedure is active, and each status group is
                    // applied only when IsValid, so an invalid block leaves its indicators as they
                    // were.
                    if (CurrentProcedure != MaintenanceProcedure.NoCurrentProcedure)
                    {
                        if (args.StmMaintenanceParameters.WMotorStatus.IsValid())
                        {
                            // Each call repaints, so one update message can cause up to five
                            // repaints.
                            TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.WMotorStatus.MotionPending.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.WMotorStatus.Moving.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.AtHome, args.StmMaintenanceParameters.WMotorStatus.AtHome.ToBoolean());
                        }
                        if (args.StmMaintenanceParameters.CurrentKeypadStatus.IsValid())
                        {
                            TurnOnOffStatistic(ServiceStatistics.ButtonUp, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnUp_Key.ToBoolean());
                            TurnOnOffStatistic(ServiceStatistics.ButtonDown, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnDown_Key.ToBoolean());
                        }
                    }
                    break;
                case MaintenanceMessageCode.ProcedureSuccessAck:
                    {
                        // The status text is looked up by the message code itself rather than by a
                        // fixed key.
                        string scrollerText = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                        SetStatus(scrollerText);
                    }
                    break;
                case MaintenanceMessageCode.ProcedureMotionCompleted:
                    // Completed motion ends only the task, not the procedure, so the test stays
                    // open and the return button can be used again.
                    if (CurrentProcedure != MaintenanceProcedure.NoCurrentProcedure)
                    {
                        string scrollerText = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                        SetStatus(scrollerText);
                        FinishTask();
                    }
                    break;
                case MaintenanceMessageCode.ProcedureAborted:
                    // The aborted text is shown even with no procedure active, but the procedure
                    // is finished only if one is.
                    string scrollText = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(scrollText);
                    if (CurrentProcedure != MaintenanceProcedure.NoCurrentProcedure)
                    {
                        FinishProcedure();
                    }
                    break;
                    // nothing to do
                case MaintenanceMessageCode.ProcedureFailed:
                // These codes leave the screen unchanged.
                case MaintenanceMessageCode.NotReady:
                case MaintenanceMessageCode.PanelMustBeLocked:
                default:
                    break;
            }
        }

        /// <summary>
        /// Only FinishProcedure acts, with the same status and FinishProcedure call as the Finish
        /// button but without EndTestAction or the control module message.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                    FinishProcedure();
                    break;
                    // nothing to do
                case ServiceCommand.StmResponse:
                case ServiceCommand.SignalToStm:
                case ServiceCommand.StartProcedure:
                default:
                    break;
            }
        }

        #endregion stm event
    }
}
