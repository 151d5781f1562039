/*
 * Runs the Service Overhead R motor calibration as a small state machine fed by real-time and
 * control module signals. CurrentStage follows the procedure (Default, Started, SubStarted,
 * SubSuccess, Finished), and RealTimeStage follows whether the real-time side is not ready, ready
 * or pending. StartMotorCal moves Default to Started, and MotorCalRStart, accepted only when
 * Started and RealTimeReady, moves to SubStarted. A RawVrMotorScanSuccess then marks the real-time
 * side pending, and the next RealTimeReady resends the parameters and returns the stage to
 * Started. A real-time fault, ResetConfirmed or KillMotorCal resets the real-time parameters,
 * sends them and calls Destroy. The real-time handler uses rtcArgsRTC and cmArgsRTC, while the
 * control module handler uses rtcArgs and cmArgs.
 */
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// Provides the procedure control for Service Overhead lifting R motor calibration of the Service Overhead calibration process.
    /// </summary>
    public sealed class StmServiceOverheadRProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StmServiceOverheadRProcedure"/> class.
        /// </summary>
        /// <param name="procedureManager">The procedure manager.</param>
        public StmServiceOverheadRProcedure(IStmMaintenanceProcedureManager procedureManager) : base(procedureManager)
        {
            // Fixes the procedure identity that is later copied into CurrentMaintenanceParameters
            // before anything is sent out.
            CurrentProcedure = MaintenanceProcedure.ServiceOverheadR;
        }

        #region Signalling

        /// <summary>
        /// Called when a signal received from RTC side.
        /// </summary>
        /// <param name="args">The args.</param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Any state other than the three handled below falls to default, which marks the
            // real-time side not ready.
            switch (args.CurrentState)
            {
                case StmRealTimeState.RealTimeFault:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)EventType.Service + 200, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    // Setting Finished before teardown keeps a repeated fault, reset or kill from
                    // sending the reset or calling Destroy a second time.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        // Reset maintenance parameters tell the real-time side to drop the
                        // calibration before the failure is reported.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);

                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MotorCalFailure;
                        // The device error code from the fault is passed through so the control
                        // module can show the cause with MotorCalFailure.
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);

                        Destroy();
                    }
                    break;

                case StmRealTimeState.RealTimeReady:
                    // A finished procedure ignores readiness, so no message reaches the control
                    // module after teardown.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Pending is set only after a scan success, so this branch marks the
                        // completion of one R scan and resends the current parameters to the
                        // real-time side.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)EventType.Service + 201, "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);

                            CurrentStage = StmProcedureProgress.SubSuccess;
                        }

                        // Ready is recorded even when no scan was pending, which lets a later
                        // MotorCalRStart pass its check.
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.InitMotor;
                        // The control module receives the maintenance parameters reported by the
                        // real-time side, not the local copy.
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }

                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        CurrentStage = StmProcedureProgress.Started;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MotorCalStarted;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    break;

                // The first scan success in SubStarted moves the real-time side from Ready to
                // Pending; only a pending stage lets the next RealTimeReady complete the sub step.
                case StmRealTimeState.RawVrMotorScanSuccess:
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        // If the real-time side was already pending, the pending parameters are
                        // not sent again; only the control module is updated.
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)EventType.Service + 202, "StmRealTimeState is {0}", args.CurrentState);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            // The parameters are marked pending before they are sent, so the
                            // real-time side receives them in that state.
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                        }

                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.InitMotor;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Outside SubStarted, a scan success only records Pending; nothing is sent
                        // until the next RealTimeReady.
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                    }
                    break;

                default:
                    // Not ready blocks MotorCalRStart at the check below until a fresh
                    // RealTimeReady arrives.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        /// <summary>
        /// Called when a signal received from Sensor side.
        /// </summary>
        /// <param name="args">The args.</param>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // No Op
        }

        /// <summary>
        /// Called when a signal received from Control Module side.
        /// </summary>
        /// <param name="args">The args.</param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // A confirmed reset is handled before the user action and returns early, so any action
            // carried in the same signal is ignored.
            if (args.CurrentState == StmControlModuleState.ResetConfirmed)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                    Destroy();
                }
                return;
            }

            switch (args.CurrentAction)
            {
                case StmUserAction.StartMotorCal:
                    // StartMotorCal is accepted only from Default; a repeat after the procedure
                    // has started is silently dropped.
                    if (CurrentStage == StmProcedureProgress.Default)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        // The control module is told to wait for reinitialisation before the
                        // real-time side gets the parameters.
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ReinitWait;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                        // The stage becomes Started only after both signals are sent, while
                        // RealTimeStage stays as it is until the real-time side reports.
                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;

                case StmUserAction.KillMotorCal:
                    // Kill is logged in every stage, including Finished, but teardown runs only
                    // once.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)EventType.Service + 220, "CurrentAction is {0}", args.CurrentAction);

                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                        Destroy();
                    }
                    break;

                case StmUserAction.MotorCalRStart:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)EventType.Service + 221, "CurrentAction is {0}, CurrentProcedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);

                    // Both conditions are needed: for example, Started with RealTimeStage still
                    // NotReady goes to the error branch below.
                    if (CurrentStage == StmProcedureProgress.Started && RealTimeStage == StmProcedureProgress.RealTimeReady)
                    {
                        // The user's parameters replace the local set, SetParameterType applies
                        // this procedure's type, and the resulting procedure is kept as
                        // CurrentSubProcedure.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ReinitWait;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                        // SubStarted is the only stage in which a RawVrMotorScanSuccess signal
                        // sends pending parameters.
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        // A rejected start leaves both stages unchanged and only reports
                        // UserInputError to the control module.
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)EventType.Service + 222, "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}", CurrentStage, RealTimeStage);
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.UserInputError;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// This procedure never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
        }
    }
}
