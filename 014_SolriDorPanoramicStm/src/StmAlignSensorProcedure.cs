/*
 * Runs the align-sensor maintenance procedure as a state machine driven by three inputs (real-time
 * controller signals, sensor signals and control-module user actions) plus a one-shot procedure
 * timer. CurrentStage moves from NotStarted to Started on StartMaintenance, to SubStarted on
 * PerformMaintenance, and to SubSuccess or SubFailure when the sensor reports a result. It returns
 * to Started once the controller reports the exposure transition while the sensor is Ready, and
 * becomes Finished on any error, cancel or timeout. RealTimeStage and SensorStage record whether
 * each device is ready or pending, and PerformMaintenance is accepted only when both are Ready.
 * Every outgoing message goes through ProcedureManager.OnProcedureSignal, with StmSignal choosing
 * the target and the unused argument slots passed as null.
 */
using System;
using System.Diagnostics;
using System.Threading;

using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmAlignSensorProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Used only in the StartMaintenance branch, where it is attached to the control-module
        /// message.
        /// </summary>
        private SensorParameters SensorParameters;
        /// <summary>
        /// Read once from configuration when the object is built. It is armed as the timer's due
        /// time, with Timeout.Infinite as the period, when the sensor first reports Run during a
        /// sub-step.
        /// </summary>
        private int WaitExposureTimeout =
            PanoramicConfiguration.StmServiceProceduresProperties.WaitExposureTimeout;
        /// <summary>
        /// CurrentProcedure is fixed to AlignSensor here and is later copied into the maintenance
        /// parameters by StartMaintenance and by the exposure-transition branch.
        /// </summary>
        public StmAlignSensorProcedure(IStmMaintenanceProcedureManager procedureManager, SensorParameters parameters)
            : base(procedureManager)
        {
            CurrentProcedure = MaintenanceProcedure.AlignSensor;
            SensorParameters = parameters;
        }
        /// <summary>
        /// Controller signals use their own argument objects (rtcArgsRTC, scArgsRTC, cmArgsRTC),
        /// separate from the ones the sensor and control-module handlers reuse.
        /// </summary>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.FatalError:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29600,
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    // The Finished guard makes the teardown run at most once, even if several
                    // fatal signals or other terminal events arrive.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        // The controller is sent reset parameters, then the sensor gets Stop, then
                        // the control module gets RealTimeFatalError, before Destroy.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        scArgsRTC.CurrentCommand = StmCommandToSensor.Stop;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsRTC, null);
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeFatalError;
                        // The device error code from the incoming signal travels with the
                        // fatal-error message.
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                            cmArgsRTC);
                        Destroy();
                    }
                    break;
                case StmRealTimeState.ReceivedExposureTransition:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // The procedure parameters are re-sent to the controller only when the
                        // Waiting branch had left it Pending. In every non-finished case the
                        // controller is then marked Ready and DisableXRays goes out with the
                        // controller's own parameters.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29601,
                                "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        }
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.DisableXRays;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                            cmArgsRTC);
                    }
                    // A finished sub-step is only closed out here, on the controller's transition,
                    // and only if the sensor has reported Ready again. For example:
                    // PerformMaintenance gives SubStarted, sensor DoneSuccess gives SubSuccess,
                    // sensor Ready sets SensorReady, then this signal resets the stage to Started
                    // and sends MoveCollimatorAlignSensor, so a new PerformMaintenance can pass
                    // its gate. If the sensor is not yet Ready, the stage stays SubSuccess until a
                    // later transition.
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            CurrentStage = StmProcedureProgress.Started;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode =
                                MaintenanceMessageCode.MoveCollimatorAlignSensor;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                                cmArgsRTC);
                        }
                    }
                    else if (CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        // Mirrors the success branch but reports MoveCollimatorAlignSensorFailed,
                        // so the user is still told to move the collimator after a failed
                        // sub-step.
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            CurrentStage = StmProcedureProgress.Started;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode =
                                MaintenanceMessageCode.MoveCollimatorAlignSensorFailed;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                                cmArgsRTC);
                        }
                    }
                    break;
                case StmRealTimeState.WaitingForExposureTransition:
                    // Exposure is enabled only if the step is SubStarted and the controller was
                    // Ready. RealTimeStage then becomes Pending, so a repeated Waiting signal does
                    // not arm the controller again.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29602,
                                "StmRealTimeState is {0}", args.CurrentState);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EnableXRays;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                                cmArgsRTC);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        }
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        // While the controller waits for the exposure, EnableXRays also goes out
                        // with the controller's own parameters. Later branches send DisableXRays.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EnableXRays;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                            cmArgsRTC);
                    }
                    else if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        // Once a result is in, a Waiting signal only marks the controller Pending
                        // and sends DisableXRays, so X-rays are not re-enabled after the sensor
                        // has finished.
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.DisableXRays;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                            cmArgsRTC);
                    }
                    else if (CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.DisableXRays;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null,
                            cmArgsRTC);
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // In NotStarted or Started only the controller stage is tracked, and no
                        // message is sent.
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                    }

                    break;
                default:
                    // Any other controller state marks it not ready, which makes
                    // PerformMaintenance reject the request until a transition signal sets Ready
                    // again. This also happens after Finished.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }
        /// <summary>
        /// Sensor signals reuse rtcArgsSC, scArgsSC and cmArgsSC. Error states end the procedure,
        /// Ready and Run update SensorStage, and DoneSuccess or DoneFailure during a sub-step
        /// record the collimator result.
        /// </summary>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                // Both states end the procedure with AutoCorrectionFailed. Unlike
                // ConnectionFailure, no Stop command is sent to the sensor on this path.
                case StmSensorState.AbnormalState:
                case StmSensorState.Error:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgsSC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AutoCorrectionFailed;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        Destroy();
                    }
                    break;
                case StmSensorState.ConnectionFailure:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29610,
                        "StmSensorState is {0}. CurrentError is {1}",
                        args.CurrentState, args.CurrentError);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgsSC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                        scArgsSC.CurrentCommand = StmCommandToSensor.Stop; //  Last command
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AutoCorrectionFailed;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        Destroy();
                    }
                    break;
                // Ready is only recorded here. It is checked by PerformMaintenance, by the
                // exposure-transition branches and by the Run branch.
                case StmSensorState.Ready:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        SensorStage = StmProcedureProgress.SensorReady;
                    }
                    break;
                case StmSensorState.Run:
                    // In a sub-step, the first Run seen while the sensor is Ready sends the
                    // parameters to the controller and arms the timeout. SensorStage then becomes
                    // Pending, so a repeated Run neither re-sends nor re-arms. If
                    // WaitExposureTimeout elapses before DoneSuccess or DoneFailure,
                    // OnProcedureTimer ends the procedure with TimeoutWithoutScanning.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29611,
                                "StmSensorState is {0}", args.CurrentState);
                            rtcArgsSC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                            ProcedureTimer.Change(WaitExposureTimeout, Timeout.Infinite);
                        }
                        // Pending also blocks PerformMaintenance until the sensor reports Ready
                        // again.
                        SensorStage = StmProcedureProgress.SensorPending;
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        SensorStage = StmProcedureProgress.SensorPending;
                    }
                    break;
                case StmSensorState.DoneSuccess:
                    // A result arriving outside SubStarted is not applied, and only marks the
                    // sensor not ready.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        //  Cancel the timer
                        ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        //  Update the collimator parameters
                        CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        // The stored parameters are tagged with the sub-procedure that
                        // PerformMaintenance recorded, and only their collimator part is forwarded
                        // to the control module.
                        CurrentMaintenanceParameters.SetParameterType(CurrentSubProcedure);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.UpdateCollimatorParameters;
                        cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        scArgsSC.CurrentCommand = StmCommandToSensor.Stop;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        // The stage change comes after the Stop command. The next
                        // ReceivedExposureTransition with the sensor Ready moves SubSuccess back
                        // to Started.
                        CurrentStage = StmProcedureProgress.SubSuccess;
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29612,
                            "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
                case StmSensorState.DoneFailure:
                    // Same steps as DoneSuccess, except the stage becomes SubFailure, which leads
                    // the transition branch to send MoveCollimatorAlignSensorFailed.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        //  Cancel the timer
                        ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        //  Update the collimator parameters
                        CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentSubProcedure);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.UpdateCollimatorParameters;
                        cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        scArgsSC.CurrentCommand = StmCommandToSensor.Stop;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        CurrentStage = StmProcedureProgress.SubFailure;
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29613,
                            "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
                default:
                    // Unlisted sensor states mark the sensor not ready, except during SubStarted,
                    // where SensorStage is left as it is.
                    if (CurrentStage != StmProcedureProgress.SubStarted)
                    {
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
            }
        }
        /// <summary>
        /// Errored is checked before the action switch and ends the procedure whatever the action
        /// is. That teardown resets the controller and stops the sensor but sends nothing back to
        /// the control module.
        /// </summary>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            if (args.CurrentState == StmControlModuleState.Errored)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                    scArgs.CurrentCommand = StmCommandToSensor.Stop; //  Last command
                    ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                    Destroy();
                }
                return;
            }
            switch (args.CurrentAction)
            {
                // Accepted only from NotStarted and ignored otherwise. The control module gets
                // EnableRealTimeOnly with the sensor parameters, then the controller gets the
                // procedure parameters.
                case StmUserAction.StartMaintenance:
                    if (CurrentStage == StmProcedureProgress.NotStarted)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.CurrentSensorParameters = SensorParameters;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EnableRealTimeOnly;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;
                // Cancel tears down from any stage other than Finished, including NotStarted.
                case StmUserAction.CancelMaintenance:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29620,
                        "CurrentAction is {0}", args.CurrentAction);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        scArgs.CurrentCommand = StmCommandToSensor.Stop; //  Last command
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                        Destroy();
                    }
                    break;
                case StmUserAction.PerformMaintenance:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29621,
                        "CurrentAction is {0}, CurrentProcedure is {1}",
                        args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);
                    // All three conditions must hold. For example, if the sensor is still Pending
                    // from an earlier Run, or the controller last sent an unlisted state, the
                    // request is answered with SetMaintenanceModeFailed and no stage changes.
                    if (CurrentStage == StmProcedureProgress.Started
                        && RealTimeStage == StmProcedureProgress.RealTimeReady
                        && SensorStage == StmProcedureProgress.SensorReady)
                    {
                        // The incoming parameters replace the stored ones, and the sub-procedure
                        // recorded afterwards is used by the Done branches to tag the result.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EnableRealTimeOnly;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        // The sensor is told to run AutocorrectCollimatorAlign. SubStarted then
                        // lets the Waiting branch enable X-rays and the Run branch arm the timer.
                        scArgs.CurrentCommand = StmCommandToSensor.AutocorrectCollimatorAlign;
                        scArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29622,
                            "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}, SensorStage is {2}",
                            CurrentStage, RealTimeStage, SensorStage);
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SetMaintenanceModeFailed;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The timer acts only during SubStarted, so a firing after a result or after Finished does
        /// nothing.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
            if (CurrentStage == StmProcedureProgress.SubStarted)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29630,
                    "OnProcedureTimer is executing");
                CurrentStage = StmProcedureProgress.Finished;
                rtcArgs.CurrentMaintenanceParameters.Reset();
                ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                scArgs.CurrentCommand = StmCommandToSensor.Stop;
                ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.TimeoutWithoutScanning;
                ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                Destroy();
            }
        }
    }
}
