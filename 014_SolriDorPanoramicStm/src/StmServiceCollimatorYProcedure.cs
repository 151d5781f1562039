/*
 * Drives the Y-collimator service procedure as a stage machine held in CurrentStage and
 * RealTimeStage. A MaintenanceStop action from the control module starts it. Each
 * MaintenanceSelectAdjustment then sends an adjustment to the real-time controller. Real-time
 * StateChanged_Maintained and Maintenance_StepCompleted events move RealTimeStage between pending
 * and ready and return the procedure to Started with an adjust-receptor prompt. All outgoing
 * messages go through ProcedureManager.OnProcedureSignal: control module handling fills rtcArgs
 * and cmArgs, and real-time handling fills rtcArgsRTC and cmArgsRTC. A real-time failure, a
 * control module maintenance error or a cancel finishes the procedure, resets the real-time
 * parameters and destroys it. Sensor signals and the procedure timer are ignored.
 */
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;
namespace SolriDor.Panoramic.Stm
{
    sealed public class StmServiceCollimatorYProcedure : StmBaseMaintenanceProcedure
    {
        #region Constructor/Destructor
        /// <param name="procedureManager">
        /// An instance of StmMaintenanceManager.
        /// </param>
        public StmServiceCollimatorYProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            // This fixed id is stamped into the maintenance parameters on start and on each
            // completed step, and it sets the parameter type on each adjustment.
            CurrentProcedure = MaintenanceProcedure.ServiceCollimatorY;
        }

        #endregion

        #region Maintenance Procedure

        /// <param name="args"></param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {

                case StmRealTimeState.Maintenance_Failure:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information,
                        29300,
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode,
                        args.CurrentParameters.SubSystemErrorCode);

                    // The Finished check makes teardown run once, so repeated failure events after
                    // the first do nothing.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;

                        // Returns the system back to idle.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);

                        // Reports fault from the control module.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode =
                            MaintenanceMessageCode.MaintenanceProcessFailedDueToUnknownErrorCode;
                        // The device error code from the real-time event is forwarded to the
                        // control module together with the unknown-error message code.
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);

                        // Do not store this procedure in the procedures hash table.
                        Destroy();
                    }
                    break;

                case StmRealTimeState.Maintenance_StepCompleted:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // If StateChanged_Maintained left the real-time side pending, the
                        // parameters are resent with the procedure id and the stage becomes
                        // SubSuccess. Otherwise only the ready flag and the report below apply.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(
                                TraceEventType.Information, 29301,
                                "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            CurrentStage = StmProcedureProgress.SubSuccess;
                        }

                        // Ready is what MaintenanceSelectAdjustment requires, so a completed step
                        // is what allows the next adjustment.
                        RealTimeStage = StmProcedureProgress.RealTimeReady;

                        // Reports current procedures completion status on the control module.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcessReady_SubItemSucceeded;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }

                    // SubSuccess is a passing stage that turns straight back into Started with an
                    // adjust-receptor prompt. For example: in SubStarted with Ready,
                    // StateChanged_Maintained sends pending parameters and sets Pending;
                    // StepCompleted then resends, sets SubSuccess and Ready, and ends here in
                    // Started.
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        CurrentStage = StmProcedureProgress.Started;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AdjustReceptor;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    break;

                case StmRealTimeState.StateChanged_Maintained:
                    // Only while an adjustment is running is this event forwarded and reported.
                    // The pending parameters are sent only when the real-time side was ready, so a
                    // second StateChanged_Maintained in a row does not resend them.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(
                                TraceEventType.Information, 29302,
                                "StmRealTimeState is {0}", args.CurrentState);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            // The parameters handed to the real-time controller are marked pending
                            // before sending.
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        }

                        RealTimeStage = StmProcedureProgress.RealTimePending;

                        // Reports current procedures status on the control module.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcessReady_SubItemSucceeded;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // In any stage other than SubStarted, this event only marks the real-time
                        // side pending; after Finished it is ignored.
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                    }
                    break;

                default:
                    // Any other real-time state marks the real-time side not ready, which blocks
                    // MaintenanceSelectAdjustment until a completed step sets it ready again.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        /// <param name="args"></param>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        /// <param name="args"></param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // A maintenance error from the control module ends the procedure whatever the user
            // action is, and it sends no fault message, unlike the real-time failure path.
            if (args.CurrentState == StmControlModuleState.Error_Maintenance)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    CurrentStage = StmProcedureProgress.Finished;

                    // Returns the maintenance procedure to idle.
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                    // Do not store this procedure in the procedures hash table.
                    Destroy();
                }

                // Returning here keeps the user-action switch from running after a maintenance
                // error.
                return;
            }

            switch (args.CurrentAction)
            {
                case StmUserAction.MaintenanceStop:
                    // Start is accepted only from Invalid, so a repeated MaintenanceStop after
                    // starting is ignored.
                    if (CurrentStage == StmProcedureProgress.Invalid)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SequenceBusyWait;
                        // The busy message goes to the control module before the parameters go to
                        // the real-time controller, and the stage becomes Started only after both.
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;

                case StmUserAction.MaintenanceCancel:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information, 29320,
                        "CurrentAction is {0}", args.CurrentAction);

                    // Cancel is logged every time, but teardown runs only once.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;

                        // Returns the maintenance procedure to idle.
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                        // Do not store this procedure in the procedures hash table.
                        Destroy();
                    }
                    break;

                case StmUserAction.MaintenanceSelectAdjustment:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information, 29321,
                        "CurrentAction is {0}, CurrentProcedure is {1}",
                        args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);

                    // An adjustment needs both Started and a ready real-time side. For example,
                    // Started with RealTimeStage at RealTimePending takes the else branch.
                    if ((CurrentStage == StmProcedureProgress.Started) && (RealTimeStage == StmProcedureProgress.RealTimeReady))
                    {
                        // The user's selection replaces the stored parameters. SetParameterType
                        // then applies this procedure's type, and the resulting procedure value
                        // becomes CurrentSubProcedure.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SequenceBusyWait;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                        // SubStarted is the stage that StateChanged_Maintained waits for before
                        // forwarding parameters.
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Warning, 29322,
                            "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}", CurrentStage, RealTimeStage);

                        // Allows the user to click the "Adjust Receptor" button again if a "Sequence Busy"
                        // message is received.
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.NotReadyAdjustReceptor;
                        // The stage is left unchanged, so the same selection can be retried once
                        // the real-time side is ready.
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;

            }
        }

        /// <param name="args"></param>
        protected override void OnProcedureTimer(object args)
        {
        }

        #endregion
    }
}
