/*
 * Runs the collimator Y axis maintenance procedure as a state machine driven by signals from the
 * real-time controller, the sensor and the control module, plus a procedure timer. Each handler
 * reads the overall CurrentStage together with the RealTimeStage and SensorStage readiness flags
 * set by the other handlers. It answers by filling argument objects and passing them to
 * ProcedureManager.OnProcedureSignal for the real-time side, the sensor or the control module. A
 * user action moves the stage from NotStarted to Started, and a centering action starts a sub-step
 * once both devices are ready. The sensor's collimator result marks the sub-step SubSuccess or
 * SubFailure, and the next scan start returns it to Started. Reset, end of maintenance, sensor
 * errors, a finished scan and the exposure timeout lead to Finished and Destroy, and the teardown
 * branches check for Finished so that each teardown runs at most once.
 */
using System;
using System.Diagnostics;
using SolriDor.Common;
using SolriDor.ProductPAN;
using SolriDor.Production;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// enables the service personnel to calibrate the Collimator Y axis found in the sensor.
    /// </summary>
    public sealed class StmCalibrateCollimatorYProcedure : StmBaseMaintenanceProcedure
    {
        #region Members
        /// <summary>
        /// Sensor parameters kept from construction; they are passed to the control module only
        /// when AccessDefaultMode first enters the procedure.
        /// </summary>
        private SensorParameters SensorParameters;

        // Exposure wait
        private int WaitExposureTimeout = PanoramicConfiguration.StmServiceProceduresProperties.WaitExposureTimeout;

        #endregion

        #region Constructors

        public StmCalibrateCollimatorYProcedure(IStmMaintenanceProcedureManager procedureManager,
                                                SensorParameters parameters)
            : base(procedureManager)
        {
            // CalibrateYAxis is later copied into the maintenance parameters sent to real time and
            // the control module, and it is the parameter type set on each centering action.
            this.CurrentProcedure = MaintenanceProcedure.CalibrateYAxis;

            this.SensorParameters = parameters;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles real-time states with the RTC-suffixed argument objects: a finished scan ends
        /// the procedure, a started scan marks real time ready and may close a sub-step, a trace
        /// marks real time pending, and any other state marks it not ready.
        /// </summary>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            StmRealTimeState state = args.CurrentState;
            switch (state)
            {
                case StmRealTimeState.RadiationScanningFinished:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29450, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    // The Finished guard stops a repeated finish signal, or one arriving after
                    // another path ended the procedure, from tearing down a second time.
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.CurrentStage = StmProcedureProgress.Finished;

                        // Teardown order is reset parameters to real time, ResetSensor to the
                        // sensor, ExposureComplete to the control module, then Destroy after all
                        // three signals are sent.
                        this.rtcArgsRTC.CurrentMaintenanceParameters.Reset();

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgsRTC);
                        
                        StmCommandToSensor state1 = StmCommandToSensor.ResetSensor;
                        this.scArgsRTC.CurrentCommand = state1;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, this.scArgsRTC);

                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ExposureComplete;
                        // The device error code comes from the incoming real-time parameters, so
                        // the control module receives whatever the controller reported along with
                        // the completion message.
                        this.cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsRTC);

                        this.Destroy();
                    }
                    break;

                case StmRealTimeState.RadiationScanningStarted:
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Parameters tagged with this procedure are resent only if a Trace left
                        // real time pending; a scan start with real time already ready skips the
                        // resend.
                        if (this.RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29451, "StmRealTimeState is {0}", args.CurrentState);

                            this.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;

                            rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;

                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                        }

                        // RadiationScanningStarted is the only place RealTimeStage becomes
                        // RealTimeReady, which CollimatorCenterRight requires.
                        this.RealTimeStage = StmProcedureProgress.RealTimeReady;

                        // Every scan start before Finished forwards AcceptActionAdvanceRun with
                        // the parameters real time reported.
                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcceptActionAdvanceRun;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }

                    // A sub-step that ended in success or failure returns to Started only if the
                    // sensor has reported Ready since; otherwise the stage stays SubSuccess or
                    // SubFailure until a later scan start.
                    if (this.CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        if (this.SensorStage == StmProcedureProgress.SensorReady)
                        {
                            this.CurrentStage = StmProcedureProgress.Started;

                            this.rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);

                            this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.PresentationRevealBeam;

                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        }
                    }
                    else if (this.CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        if (this.SensorStage == StmProcedureProgress.SensorReady)
                        {
                            this.CurrentStage = StmProcedureProgress.Started;

                            this.rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);

                            // The failure branch matches the success branch above except that the
                            // control module receives the Retake variant of the message.
                            this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.PresentationRevealBeamRetake;

                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                        }
                    }
                    break;
                case StmRealTimeState.Trace:
                    // While a sub-step runs and real time was ready, the control module is first
                    // told to display the image, then the parameters are marked pending and resent
                    // to real time.
                    if (this.CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (this.RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29452, "StmRealTimeState is {0}", args.CurrentState);

                            this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.LanguageDisplayImage;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);

                            this.rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                        }

                        // Marking real time pending here is what makes the next
                        // RadiationScanningStarted resend parameters and blocks
                        // CollimatorCenterRight until then.
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;

                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcceptActionAdvanceRun;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (this.CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        // After a sub-step result, a trace only marks real time pending and
                        // forwards AcceptActionAdvanceRun, with no image message.
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;

                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcceptActionAdvanceRun;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (this.CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;

                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcceptActionAdvanceRun;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                    }
                    else if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Any other stage short of Finished only marks real time pending and sends
                        // nothing.
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;
                    }
                    break;
                default:
                    // Any unlisted real-time state clears readiness, even after Finished, so
                    // CollimatorCenterRight fails until the next scan start.
                    this.RealTimeStage = StmProcedureProgress.RealTimeNotReady;

                    break;
            }
        }

        /// <summary>
        /// Handles sensor states with the SC-suffixed argument objects: errors end the procedure,
        /// Ready and Start track sensor readiness, and collimator results close a running sub-step.
        /// </summary>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            StmSensorState state = args.CurrentState;
            switch (state)
            {
                // Error and Cancel end the procedure with an Exception message to the control
                // module; unlike ExposureError they send no ResetSensor command.
                case StmSensorState.Error:
                case StmSensorState.Cancel:
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.CurrentStage = StmProcedureProgress.Finished;

                        this.rtcArgsSC.CurrentMaintenanceParameters.Reset();

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC);

                        this.cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Exception;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsSC);

                        this.Destroy();
                    }
                    break;

                // ExposureError logs the reported error, then resets real time and the sensor and
                // reports Exception before Destroy.
                case StmSensorState.ExposureError:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29460, "StmSensorState is {0}. CurrentError is {1}", args.CurrentState, args.CurrentError);

                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.CurrentStage = StmProcedureProgress.Finished;

                        this.rtcArgsSC.CurrentMaintenanceParameters.Reset();

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC);

                        StmCommandToSensor state1 = StmCommandToSensor.ResetSensor;
                        this.scArgsSC.CurrentCommand = state1;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC);

                        this.cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Exception;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);

                        this.Destroy();
                    }
                    break;

                case StmSensorState.Ready:
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // This is the only place SensorStage becomes SensorReady, which both
                        // CollimatorCenterRight and the sub-step return on scan start require.
                        this.SensorStage = StmProcedureProgress.SensorReady;
                    }
                    break;

                case StmSensorState.Start:
                    if (this.CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        // Only the first Start of a running sub-step, seen while the sensor was
                        // still ready, resends the parameters to real time and arms the exposure
                        // wait with WaitExposureTimeout as due time and -1 as period; a second
                        // Start finds SensorPending and skips both.
                        if (this.SensorStage == StmProcedureProgress.SensorReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29461, "StmSensorState is {0}", args.CurrentState);

                            this.rtcArgsSC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC);

                            // Start exposure wait timer
                            this.ProcedureTimer.Change(this.WaitExposureTimeout, -1);
                        }

                        this.SensorStage = StmProcedureProgress.SensorPending;
                    }
                    else if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Outside a running sub-step, and short of Finished, Start only marks the
                        // sensor pending without arming the wait.
                        this.SensorStage = StmProcedureProgress.SensorPending;
                    }
                    break;

                case StmSensorState.CollimatorSuccess:
                    if (this.CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        // Changing the timer to -1, -1 disarms the exposure wait armed on Start,
                        // so the timeout teardown cannot run after a result has arrived.
                        this.ProcedureTimer.Change(-1, -1);

                        this.CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        // The parameter type comes from CurrentSubProcedure chosen in
                        // CollimatorCenterRight, which is EndCalibration when that action carried
                        // Demo.
                        this.CurrentMaintenanceParameters.SetParameterType(this.CurrentSubProcedure);

                        this.cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.LayoutRecordSuccess;
                        this.cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);

                        // The sensor is reset after the control module has received the collimator
                        // parameters, and the stage changes last.
                        StmCommandToSensor state1 = StmCommandToSensor.ResetSensor;
                        this.scArgsSC.CurrentCommand = state1;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC);

                        // SubSuccess holds until RadiationScanningStarted arrives with the sensor
                        // ready again, and meanwhile a Trace keeps real time pending.
                        this.CurrentStage = StmProcedureProgress.SubSuccess;

                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29462, "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        // A collimator result outside a running sub-step only clears sensor
                        // readiness, and this branch runs even after Finished.
                        this.SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;

                // CollimatorFail takes the same steps as CollimatorSuccess and differs only in
                // ending at SubFailure, which leads to the retake message on the next scan start.
                case StmSensorState.CollimatorFail:
                    if (this.CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        this.ProcedureTimer.Change(-1, -1);

                        this.CurrentMaintenanceParameters.CollimatorParameters = args.CollimatorParameters;
                        this.CurrentMaintenanceParameters.SetParameterType(this.CurrentSubProcedure);

                        this.cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.LayoutRecordSuccess;
                        this.cmArgsSC.CurrentMaintenanceParameters.CollimatorParameters = CurrentMaintenanceParameters.CollimatorParameters;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsSC);

                        StmCommandToSensor state2 = StmCommandToSensor.ResetSensor;
                        this.scArgsSC.CurrentCommand = state2;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgsSC);

                        this.CurrentStage = StmProcedureProgress.SubFailure;

                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29463, "StmSensorState is {0}", args.CurrentState);
                    }
                    else
                    {
                        this.SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;

                default:
                    // Other sensor states clear readiness except during a running sub-step, where
                    // SensorStage stays as Start left it.
                    if (this.CurrentStage != StmProcedureProgress.SubStarted)
                    {
                        this.SensorStage = StmProcedureProgress.SensorNotReady;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles control-module input with the unsuffixed argument objects, which the timer
        /// handler also uses.
        /// </summary>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Reset is checked before the action switch, so it ends the procedure whatever action
            // the args carry; it resets real time and the sensor but sends nothing back to the
            // control module.
            if (args.CurrentState == StmControlModuleState.Reset)
            {
                if (this.CurrentStage != StmProcedureProgress.Finished)
                {
                    this.CurrentStage = StmProcedureProgress.Finished;

                    this.rtcArgs.CurrentMaintenanceParameters.Reset();

                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                    StmCommandToSensor state = StmCommandToSensor.ResetSensor;
                    this.scArgs.CurrentCommand = state;

                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs);

                    this.Destroy();
                }
                return;
            }

            switch (args.CurrentAction)
            {
                case StmUserAction.AccessDefaultMode:

                    // The procedure starts only from NotStarted, so a repeated AccessDefaultMode
                    // is ignored; the setup message with the sensor parameters goes out first,
                    // then the tagged parameters to real time, and only then does the stage become
                    // Started.
                    if (this.CurrentStage == StmProcedureProgress.NotStarted)
                    {
                        this.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;

                        this.cmArgs.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                        this.cmArgs.CurrentParameters.CurrentSensorParameters = this.SensorParameters;
                        this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ExposureSetupStart;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        this.rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                        this.CurrentStage = StmProcedureProgress.Started;
                    }
                    break;

                // EndMaintenance performs the same teardown as Reset but is logged first.
                case StmUserAction.EndMaintenance:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29470, "CurrentAction is {0}", args.CurrentAction);

                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.CurrentStage = StmProcedureProgress.Finished;

                        this.rtcArgs.CurrentMaintenanceParameters.Reset();

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                        StmCommandToSensor state = StmCommandToSensor.ResetSensor;
                        this.scArgs.CurrentCommand = state;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs);

                        this.Destroy();
                    }
                    break;

                case StmUserAction.CollimatorCenterRight:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29471, "CurrentAction is {0}, CurrentProcedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);

                    // All three conditions must hold; for example, a Trace after the last scan
                    // start leaves RealTimePending, so the action fails with ActionFailureFunction
                    // until the next RadiationScanningStarted.
                    if ((this.CurrentStage == StmProcedureProgress.Started) &&
                        (this.RealTimeStage == StmProcedureProgress.RealTimeReady) &&
                        (this.SensorStage == StmProcedureProgress.SensorReady)
                        )
                    {
                        if (args.CurrentMaintenanceParameters.CurrentProcedure == MaintenanceProcedure.Demo)
                        {
                            CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                            // In the Demo case the procedure's own parameters get the Demo
                            // parameter type and are sent to real time before they are replaced
                            // below.
                            CurrentMaintenanceParameters.SetParameterType(args.CurrentMaintenanceParameters.CurrentProcedure);

                            rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                            // Overwriting the incoming procedure before it is adopted below makes
                            // EndCalibration the sub-procedure for this sub-step.
                            args.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.EndCalibration;
                        }

                        // The action's parameters become the procedure's parameters, typed with
                        // CalibrateYAxis, and their procedure value is kept as CurrentSubProcedure
                        // for the collimator result handlers.
                        this.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        this.CurrentMaintenanceParameters.SetParameterType(this.CurrentProcedure);
                        this.CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                        this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ExposureSetupStart;
                        this.cmArgs.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                        // The sensor receives ExposureSetup with the sub-procedure, and the stage
                        // then becomes SubStarted, which the Start, collimator result and timer
                        // handlers wait for.
                        this.scArgs.CurrentCommand = StmCommandToSensor.ExposureSetup;
                        this.scArgs.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;

                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, this.scArgs);

                        this.CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        // Logs all three stages so the failed condition can be identified.
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29472, "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}, SensorStage is {2}", this.CurrentStage, this.RealTimeStage, this.SensorStage);

                        this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ActionFailureFunction;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;

                default:
                    break;
            }

        }

        protected override void OnProcedureTimer(Object args)
        {
            // Acts only while a sub-step is still SubStarted, so a firing after a result moved the
            // stage to SubSuccess or SubFailure has no effect.
            if (this.CurrentStage == StmProcedureProgress.SubStarted)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29480, "OnProcedureTimer is executing");

                this.CurrentStage = StmProcedureProgress.Finished;

                this.rtcArgs.CurrentMaintenanceParameters.Reset();
                this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs);

                this.scArgs.CurrentCommand = StmCommandToSensor.ResetSensor;
                this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs);

                // Unlike the other teardowns, the control module is told ExpoSetupFailure, after
                // real time and the sensor have been reset.
                this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ExpoSetupFailure;
                this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                this.Destroy();
            }

        }
        #endregion
    }
}
