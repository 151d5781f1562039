/*
 * Runs the X-axis collimator calibration maintenance procedure as a state machine driven by
 * signals from the real-time component, the sensor, the control module and a one-shot timer. Each
 * handler reads and updates the stage fields held by the base class (CurrentStage, RealTimeStage,
 * SensorStage) and replies through ProcedureManager.OnProcedureSignal, with one call per target
 * component. The normal path is: Start from the control module, then Continue once real time and
 * sensor both report ready, which puts the sensor into service mode. The sensor's Pending signal
 * arms the timer, and its BackFromServiceMode result stores collimator parameters and marks the
 * sub-procedure as succeeded or failed. A later real-time Error signal returns the stage to
 * Started once the sensor is ready again. Device or sensor errors, Stop, control module Finished
 * or timer expiry set Finished and call Destroy.
 */
using System;
using System.Diagnostics;
using System.Threading;

using SolriDor.Common;
using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// The real-time handler fills only the argument objects ending in RTC, the sensor handler only
    /// those ending in SC, and the control-module handler and timer only the unsuffixed ones.
    /// </summary>
    public sealed class StmCalibrateCollimatorXProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Passed as the due time to ProcedureTimer when the sensor first reports Pending. The
        /// field initializer copies the shared value when the instance is built, so later changes
        /// to that property do not reach an existing procedure.
        /// </summary>
        private int WaitExposureTimeout = StmServiceProceduresProperties.WaitExposureTimeout;

        /// <summary>
        /// A reference to the sensor parameters.
        /// </summary>
        private SensorParameters SensorParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="StmCalibrateCollimatorXProcedure"/> class.
        /// </summary>
        public StmCalibrateCollimatorXProcedure(IStmMaintenanceProcedureManager procedureManager, SensorParameters parameters)
            : base(procedureManager)
        {
            // This value is written into the parameters sent at Start and used as the parameter
            // type at Continue.
            CurrentProcedure = MaintenanceProcedure.CalibrateCollimatorX;
            // Used only on Start, where it is handed to the control module together with the
            // Select_Sensor message.
            SensorParameters = parameters;
        }

        /// <summary>
        /// Handles a signal from real time component.
        /// </summary>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // An Error state leaves RealTimeStage at RealTimeReady. Pending sets RealTimePending.
            // Any state not listed sets RealTimeNotReady. DeviceError ends the procedure.
            switch (args.CurrentState)
            {
                case StmRealTimeState.DeviceError:
                    // The device error is logged even when the procedure has already finished.
                    // Only the teardown below is guarded.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29400,
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState,
                        args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    // The Finished guard lets teardown run only once. A second DeviceError only
                    // logs.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        // Reset parameters go to real time before the sensor receives the Error
                        // command and the control module receives Uasd_Inoperable together with
                        // the device error code.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        scArgsRTC.CurrentCommand = StmCommandToSensor.Error;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsRTC, null);
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Uasd_Inoperable;
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        Destroy();
                    }
                    break;
                case StmRealTimeState.Error:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // If real time was pending, the current parameters, tagged with
                        // CalibrateCollimatorX, are sent again before the stage is marked ready.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29401,
                                "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        }
                        // This is set whenever the procedure is not finished, whatever the
                        // previous value was. The control module then gets a Reset message that
                        // carries the parameters reported by real time.
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Reset;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    // After the sensor handler ends a sub-procedure, the stage returns to Started
                    // here, but only if SensorStage is SensorReady. Only an InitializedCommReady
                    // sensor signal sets that. Until then the stage stays SubSuccess, and a later
                    // Error signal checks again.
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            CurrentStage = StmProcedureProgress.Started;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Sensor_Success;
                            // This runs after the Reset message sent above, so the control module
                            // receives Reset first and Sensor_Success second.
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        }
                    }
                    else if (CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        // Same as the success branch, except the control module is told
                        // Sensor_Failed.
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            CurrentStage = StmProcedureProgress.Started;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Sensor_Failed;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        }
                    }
                    break;

                case StmRealTimeState.Pending:
                    // On the first Pending of a sub-procedure (RealTimeReady), the user is shown
                    // Calibrate_Collimator_X_Down and real time gets parameters marked pending.
                    // The stage then becomes RealTimePending, so repeated Pending signals skip
                    // this block and send only Reset.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29402,
                                "StmRealTimeState is {0}", args.CurrentState);
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Calibrate_Collimator_X_Down;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        }
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Reset;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Reset;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Reset;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                    }
                    break;
                default:
                    // This happens even after Finished. A not-ready real-time stage makes Continue
                    // refuse to run.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        /// <summary>
        /// Handles a signal from sensor component.
        /// </summary>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                // Loss of communication ends the procedure. Unlike the Error case below, no Error
                // command is sent to the sensor. The control module is told
                // Uasd_Inoperable_Check_Com_Port.
                case StmSensorState.Uninitialized:
                case StmSensorState.InitializedNoComms:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgsSC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Uasd_Inoperable_Check_Com_Port;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        Destroy();
                    }
                    break;
                case StmSensorState.Error:
                    // Sensor errors are logged whatever the stage. Teardown runs only once,
                    // because of the Finished guard.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29410,
                        "StmSensorState is {0}. CurrentError is {1}", args.CurrentState, args.CurrentError);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgsSC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                        scArgsSC.CurrentCommand = StmCommandToSensor.Error;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Uasd_Inoperable_Check_Com_Port;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        Destroy();
                    }
                    break;
                // This is the only place SensorStage becomes SensorReady. Both Continue and the
                // real-time Error path that returns to Started require it.
                case StmSensorState.InitializedCommReady:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        SensorStage = StmProcedureProgress.SensorReady;
                    }
                    break;
                case StmSensorState.Pending:
                    // The first Pending while SubStarted sends the current parameters to real time
                    // and arms the timer once, with an infinite period. Example: SensorReady then
                    // Pending arms the timer and sets SensorPending. A second Pending finds
                    // SensorPending and does not re-arm it.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29411,
                                "StmSensorState is {0}", args.CurrentState);
                            rtcArgsSC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC, null, null);
                            ProcedureTimer.Change(WaitExposureTimeout, Timeout.Infinite);
                        }
                        SensorStage = StmProcedureProgress.SensorPending;
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        SensorStage = StmProcedureProgress.SensorPending;
                    }
                    break;
                case StmSensorState.BackFromServiceModeSuccess:
                    // A service-mode result counts only while SubStarted. The timer is disarmed
                    // first, so it does not fire later and report a detection failure.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // The collimator parameters reported by the sensor are stored with the
                        // parameter type of the sub-procedure chosen at Continue, then forwarded
                        // with Update_Parameters.
                        CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentSubProcedure);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Update_Parameters;
                        cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        // The sensor gets the same Error command the teardown paths send. Here the
                        // stage becomes SubSuccess rather than Finished, so the procedure stays
                        // alive.
                        scArgsSC.CurrentCommand = StmCommandToSensor.Error;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        // The real-time Error handler reads SubSuccess to report Sensor_Success
                        // and return to Started.
                        CurrentStage = StmProcedureProgress.SubSuccess;
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29412,
                            "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        // A result that arrives outside a sub-procedure is not applied. It only
                        // marks the sensor not ready.
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
                case StmSensorState.BackFromServiceModeFailed:
                    // This mirrors the success case, and the control module still receives the
                    // sensor's collimator parameters. The only difference is the SubFailure stage,
                    // which makes the real-time handler report Sensor_Failed.
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentSubProcedure);
                        cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Update_Parameters;
                        cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);
                        scArgsSC.CurrentCommand = StmCommandToSensor.Error;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC, null);
                        CurrentStage = StmProcedureProgress.SubFailure;
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29413,
                            "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
                default:
                    // States not listed mark the sensor not ready, except during SubStarted. There
                    // the current stage, for example SensorPending, is kept so the sub-procedure
                    // can finish.
                    if (CurrentStage != StmProcedureProgress.SubStarted)
                    {
                        SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a signal from ControlModule component.
        /// </summary>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Finished is checked before any user action is read. It ends the procedure without
            // sending a message back to the control module.
            if (args.CurrentState == StmControlModuleState.Finished)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                    scArgs.CurrentCommand = StmCommandToSensor.Error;
                    ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                    Destroy();
                }
                return;
            }

            switch (args.CurrentAction)
            {
                case StmUserAction.Start:
                    // Start acts only from NotStarted, so a repeated Start is ignored.
                    if (CurrentStage == StmProcedureProgress.NotStarted)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.CurrentSensorParameters = SensorParameters;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Select_Sensor;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        // Continue needs Started, but it also needs real time and sensor to report
                        // ready through their own signals.
                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;

                case StmUserAction.Stop:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29420,
                        "CurrentAction is {0}", args.CurrentAction);
                    // Stop follows the same teardown as control module Finished, guarded so it
                    // runs once.
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        scArgs.CurrentCommand = StmCommandToSensor.Error;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                        Destroy();
                    }
                    break;

                case StmUserAction.Continue:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29421,
                        "CurrentAction is {0}, CurrentProcedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);
                    // All three conditions must hold. Example: after Start, if the sensor has not
                    // yet sent InitializedCommReady, Continue is refused with
                    // UnableToContinue_Initialize_First. While the stage is SubSuccess or
                    // SubFailure it is refused until the real-time Error handler restores Started.
                    if ((CurrentStage == StmProcedureProgress.Started) && (RealTimeStage == StmProcedureProgress.RealTimeReady) &&
                        (SensorStage == StmProcedureProgress.SensorReady))
                    {
                        // For a Calibrate request, real time first gets parameters typed as
                        // Calibrate. The caller's args object is then rewritten to CalibrateX, so
                        // the sub-procedure chosen below is CalibrateX.
                        if (args.CurrentMaintenanceParameters.CurrentProcedure == MaintenanceProcedure.Calibrate)
                        {
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            CurrentMaintenanceParameters.SetParameterType(args.CurrentMaintenanceParameters.CurrentProcedure);
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            args.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.CalibrateX;
                        }
                        // The incoming parameters replace the current ones. Example: Continue with
                        // Calibrate makes CurrentSubProcedure CalibrateX. Any other procedure
                        // value is used as received.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Select_Sensor;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        // The sensor is told to set up for service with the sub-procedure. Its
                        // Pending and BackFromServiceMode replies drive the rest of the
                        // sub-procedure.
                        scArgs.CurrentCommand = StmCommandToSensor.Set_Up_For_Service;
                        scArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                        // SubStarted enables the first-Pending handling in both signal handlers,
                        // lets the service-mode result be accepted, and makes the timer callback
                        // act.
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        // The warning records all three stages, which shows which condition
                        // refused the Continue.
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29422,
                            "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}, SensorStage is {2}",
                            CurrentStage, RealTimeStage, SensorStage);
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.UnableToContinue_Initialize_First;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fires WaitExposureTimeout after the sensor's first Pending in a sub-procedure. It acts
        /// only if the stage is still SubStarted, meaning no service-mode result arrived. In that
        /// case it ends the procedure with CalibrateX_FailedToDetectCollimatorPosition. Otherwise
        /// it does nothing.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
            if (CurrentStage == StmProcedureProgress.SubStarted)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29430,
                    "OnProcedureTimer is executing");
                CurrentStage = StmProcedureProgress.Finished;
                rtcArgs.CurrentMaintenanceParameters.Reset();
                ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                scArgs.CurrentCommand = StmCommandToSensor.Error;
                ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.CalibrateX_FailedToDetectCollimatorPosition;
                ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                Destroy();
            }
        }
    }
}
