/*
 * Runs the wand-servicing maintenance procedure as a stage machine driven by two inputs: real-time
 * signals and control-module signals. A user start action announces the procedure and sends its
 * parameters to the real-time side. Each user Completed action then starts one sub-procedure,
 * which moves through SubStarted, a pending state on the real-time side, SubSuccess, and back to
 * Started, where the next wand scan is requested. CurrentStage tracks the operator-facing progress
 * and RealTimeStage tracks the last readiness the real-time side reported. A maintenance error, a
 * PerformScan action or a ProcedureComplete state all end the procedure the same way: they reset
 * the real-time parameters and call Destroy.
 */
using System;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmServiceWandsProcedure : StmBaseMaintenanceProcedure
    {

        public StmServiceWandsProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            // Fixes which maintenance procedure this object runs; every later parameter set is
            // stamped with this value.
            CurrentProcedure = MaintenanceProcedure.ServiceWands;
        }

        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                // The guard on Finished stops a teardown or exit path from running twice. This
                // guard appears in each such path in this class.
                case StmRealTimeState.MaintenanceError:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 29550, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                                                              args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        // The real-time side receives cleared parameters before the control module
                        // hears about the fault, and Destroy comes last.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ExecutionFaultByOperator;
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        Destroy();
                    }
                    break;
                // Both blocks below can run on the same signal. If a pending sub-procedure becomes
                // ready here, the stage passes through SubSuccess to Started in one call, and the
                // control module receives WandsReady and then StartWandsScan.
                case StmRealTimeState.MaintenanceReady:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // This branch runs only when the real-time side was previously pending, as
                        // set in the MaintenancePending case. The current parameters are sent
                        // again and the sub-procedure is marked as succeeded.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 29551, "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                            CurrentStage = StmProcedureProgress.SubSuccess;
                        }
                        // The Completed user action checks this readiness flag before it accepts
                        // another sub-procedure.
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.WandsReady;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        CurrentStage = StmProcedureProgress.Started;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.StartWandsScan;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    break;
                // A pending report counts as the answer to a sub-procedure only while the stage is
                // SubStarted. Any earlier report only records the pending state, unless the
                // procedure has finished.
                case StmRealTimeState.MaintenancePending:
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        // The parameters are re-sent flagged as pending only on the
                        // Ready-to-Pending transition, so repeated pending signals do not resend
                        // them.
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 29552, "StmRealTimeState is {0}", args.CurrentState);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                        }
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.WandsReady;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else
                    {
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            RealTimeStage = StmProcedureProgress.RealTimePending;
                        }
                    }
                    break;
                // Any other real-time state marks the real-time side as not ready, so Completed
                // actions are rejected until MaintenanceReady arrives again.
                default:
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        /// <summary>
        /// Sensor signals play no part in this procedure.
        /// </summary>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                // A ProcedureComplete state ends the procedure whatever user action came with it.
                // The early return keeps the action switch below from running.
                case StmControlModuleState.ProcedureComplete:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);
                        Destroy();
                    }
                    return;
                default:
                    break;
            }
            switch (args.CurrentAction)
            {
                case StmUserAction.StartProcedure:
                    // The start action is accepted only while the stage still holds its zero
                    // value, so a second start after Started is ignored.
                    if (CurrentStage == 0)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceReady;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);
                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;
                // PerformScan ends this procedure the same way ProcedureComplete does, without
                // sending a message code to the control module.
                case StmUserAction.PerformScan:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 29570, "CurrentAction is {0}", args.CurrentAction);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);
                        Destroy();
                    }
                    break;
                case StmUserAction.Completed:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 29571, "CurrentAction is {0}, CurrentProcedure is {1}",
                                                              args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);
                    // A sub-procedure is accepted only when no other sub-procedure is in flight
                    // and the real-time side is ready. For example, a Completed action sent while
                    // the stage is SubStarted goes to the else branch and is reported as an
                    // invalid action.
                    if (CurrentStage == StmProcedureProgress.Started && RealTimeStage == StmProcedureProgress.RealTimeReady)
                    {
                        // The control module's parameters replace the stored ones.
                        // SetParameterType then re-applies this procedure's type, and the
                        // sub-procedure chosen by the control module is recorded.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceReady;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 29572,
                                                                  "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}", CurrentStage, RealTimeStage);
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.InvalidActionPerformedByTechnique;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// No timer-driven behaviour is defined for this procedure.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
        }
    }
}
