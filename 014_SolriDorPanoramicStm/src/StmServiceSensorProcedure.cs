/*
 * Runs the sensor service procedure, which coordinates the control module, the real-time side and
 * the sensor through a main stage (CurrentStage) and two readiness stages (RealTimeStage,
 * SensorStage) that are updated from their events. Start in stage None announces the procedure and
 * moves to Started. A detector button press is accepted only when the stage is Started, real time
 * is Ready and the sensor is Ready; it then commands a standard deviation measurement and moves to
 * SubStarted. When the sensor reports Stopped, the parameters go to the real-time side and a
 * timeout is armed. A Complete or Exceed result cancels the timeout, stores the standard deviation
 * and average gain, stops the sensor and moves to SubSuccess or SubFailure; the result is reported
 * on a later real-time Ready once the sensor is Ready again, returning to Started. Stop, faults,
 * failures and the timeout move to Finished, reset the real-time parameters and call Destroy; most
 * of them also stop the sensor.
 */
using System;
using System.Threading;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// This class implements Sensor part of the Service procedure
    /// </summary>
    public sealed class StmServiceSensorProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Holds Sensor parameters
        /// </summary>
        private SensorParameters SensorParameters;

        /// <summary>
        /// Timeout to wait sensor WaitExposureTimeout
        /// </summary>
        private int WaitExposureTimeout = PanoramicConfiguration.StmServiceProceduresProperties.WaitExposureTimeout;

        /// <summary>
        /// Stm Maintenance Procedure constructor
        /// </summary>
        /// <param name="procedureManager">Stm Maintenance Procedure manager</param>
        /// <param name="parameters">Sensor parameters</param>
        public StmServiceSensorProcedure(IStmMaintenanceProcedureManager procedureManager, SensorParameters parameters)
            : base(procedureManager)
        {
            // Fixes the procedure kind that Start copies into the maintenance parameters and that
            // the real-time Ready handler restores before resending them.
            CurrentProcedure = MaintenanceProcedure.ServiceSensor;
            // Kept as given. Measurement results are later written into this object, and it is
            // attached to the start and result messages for the control module.
            SensorParameters = parameters;
            
        }

        #region public Overriden Methods

        #region events

        /// <summary>
        /// Real Time event notifier
        /// </summary>
        /// <param name="args">Real Time event arguments</param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.Fail:
                    {
                        // Logged for every Fail event, even after Finished; the teardown below
                        // runs only once.
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            29350,
                            "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                                new object[] { args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode });

                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            // Finished is set before signalling, so events arriving during or
                            // after teardown are ignored by the stage checks.
                            CurrentStage = StmProcedureProgress.Finished;
                            rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                            ProcedureManager.OnProcedureSignal(
                               this,
                               StmSignal.RealTime,
                               rtcArgsRTC);

                            // The sensor is stopped after the real-time side is reset and before
                            // the control module hears of the failure with the event's device
                            // error code.
                            scArgsRTC.CurrentCommand = StmCommandToSensor.Stop;
                            ProcedureManager.OnProcedureSignal(
                              this,
                              StmSignal.Sensor,
                              null,
                              scArgsRTC);

                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureStatusFailure;
                            cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                            ProcedureManager.OnProcedureSignal(
                              this,
                              StmSignal.ControlModule,
                              null,
                              null,
                              cmArgsRTC);

                            // Destroy comes last, after all three signals.
                            this.Destroy();
                        }

                        break;
                    }
                // Ready is handled in every non-finished stage. It both tracks real-time readiness
                // and, when a measurement result is waiting, completes the report.
                case StmRealTimeState.Ready:
                    // Real Time state changes from Pending to Ready within OneAppCycle. 
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Make sure that CurrenteProcedure is set as needed
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            // Reached only when an earlier ActiveState marked real time Pending.
                            // It resends the maintenance parameters with the procedure kind
                            // restored.
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information,
                                29351,
                                "StmRealTimeState is {0}",
                                new object[] { args.CurrentState });

                            // A button press replaces CurrentMaintenanceParameters with the
                            // event's parameters, so this restores the procedure kind to this
                            // procedure's own (ServiceSensor) before resending.
                            CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.RealTime,
                                rtcArgsRTC);
                        }
                        // Supports polling
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        // Every Ready while the stage is not Finished is passed through to the
                        // control module, whether or not the parameters were resent.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStateChanged;
                        // Pass-through
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(
                          this,
                          StmSignal.ControlModule,
                          null,
                          null,
                          cmArgsRTC);
                    }

                    // Real Time Ready state changed.
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        // The result is held until the sensor is Ready again. After Stopped sets
                        // SensorPending, only a sensor Idle event restores SensorReady, so the
                        // report waits for both Idle and a later real-time Ready. Example: in
                        // SubSuccess, a sensor Idle followed by a Ready sends
                        // SensorModuleProcedureEnd and returns to Started.
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            // Returning to Started re-enables the detector button for another
                            // measurement, while the results stay in SensorParameters.
                            CurrentStage = StmProcedureProgress.Started;
                            cmArgsRTC.CurrentParameters.CurrentSensorParameters = SensorParameters;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorModuleProcedureEnd;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgsRTC);
                        }
                    }

                    // Real Time Ready state changed.
                    if (CurrentStage == StmProcedureProgress.SubFailure)
                    {
                        // Works like the success report but sends a failure code; the measured
                        // values are still attached.
                        if (SensorStage == StmProcedureProgress.SensorReady)
                        {
                            CurrentStage = StmProcedureProgress.Started;
                            cmArgsRTC.CurrentParameters.CurrentSensorParameters = SensorParameters;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorModuleProcedureFailure;
                            ProcedureManager.OnProcedureSignal(
                              this,
                              StmSignal.ControlModule,
                              null,
                              null,
                              cmArgsRTC);
                        }
                    }

                    break;
                case StmRealTimeState.ActiveState:
                    {
                        // During a measurement, the first ActiveState after real time was Ready
                        // tells the control module that real time is pending and sends the
                        // parameters marked pending. Later ActiveState events only record and
                        // forward the state.
                        if (CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(
                                    System.Diagnostics.TraceEventType.Information,
                                    29352,
                                    "StmRealTimeState is {0}",
                                    new object[] { args.CurrentState });

                                // Send
                                cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStatePending;
                                ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);

                                // Set this procedure as pending and pass it to GRTC
                                rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                                // SetPending is applied to the parameters after they are assigned
                                // to rtcArgsRTC, and they are then sent to the real-time side.
                                rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                                ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC);
                            }
                            // Runs whether or not the block above ran. On the first ActiveState
                            // the control module therefore gets a RealTimeStatePending notice
                            // followed by a RealTimeStateChanged notice.
                            RealTimeStage = StmProcedureProgress.RealTimePending;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStateChanged;
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            // Notify
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgsRTC);
                        }

                        // In SubSuccess and SubFailure an ActiveState is only recorded and
                        // forwarded. The Pending value later makes the Ready handler resend the
                        // parameters before the result is reported.
                        if (CurrentStage == StmProcedureProgress.SubSuccess)
                        {
                            RealTimeStage = StmProcedureProgress.RealTimePending;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStateChanged;
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgsRTC);
                        }

                        if (CurrentStage == StmProcedureProgress.SubFailure)
                        {
                            RealTimeStage = StmProcedureProgress.RealTimePending;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStateChanged;
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgsRTC);
                        }

                        // Covers the remaining non-finished stages, such as None and Started,
                        // where ActiveState is recorded as Pending without notifying the control
                        // module. This keeps the detector button blocked until the next Ready.
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            RealTimeStage = StmProcedureProgress.RealTimePending;
                        }
                        break;
                    }
                default:
                    // Any other real-time state marks it NotReady, even after Finished, and blocks
                    // the button until a Ready arrives.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }

        }

        /// <summary>
        /// Sensor event notifier
        /// </summary>
        /// <param name="args">Sensor module event arguments</param>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                // Loss of the sensor or a sensor failure ends the procedure without a Stop command
                // to the sensor, unlike SystemError below. The control module gets
                // SensorModuleStatusFailure.
                case StmSensorState.NotConnected:
                case StmSensorState.Fail:
                    {
                        // System Error may be due to something else,
                        // that's why check "current stage" first
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            CurrentStage = StmProcedureProgress.Finished;
                            // The real-time side receives the reset parameters held in rtcArgsSC;
                            // the sensor-event handler uses its own SC argument objects
                            // throughout.
                            rtcArgsSC.CurrentMaintenanceParameters.Reset();
                            
                            //Turn OFF active RT bit 
                            ProcedureManager.OnProcedureSignal(
                                 this,
                                 StmSignal.RealTime,
                                 rtcArgsSC);
                            //Notify ProcedureStatus
                            cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorModuleStatusFailure;
                            ProcedureManager.OnProcedureSignal(
                                 this,
                                 StmSignal.ControlModule,
                                 null,
                                 null,
                                 cmArgsSC);

                            this.Destroy();
                        }
                        break;
                    }
                case StmSensorState.SystemError:
                    {
                        // Traced for every SystemError, including after Finished.
                        StmStateManager.StmTraceSource.TraceEvent(
                                    System.Diagnostics.TraceEventType.Information,
                                    29360,
                                    "StmSensorState is {0}. CurrentError is {1}",
                                        new object[] { args.CurrentState, args.CurrentError });

                        // System Error may be due to something else,
                        // that's why check "current stage" first
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                           CurrentStage = StmProcedureProgress.Finished;
                            rtcArgsSC.CurrentMaintenanceParameters.Reset();

                            // Turn OFF active RT bit 
                            ProcedureManager.OnProcedureSignal(
                                 this,
                                 StmSignal.RealTime,
                                 rtcArgsSC);
                            // Set Sensor to STOP, just in case
                            scArgsSC.CurrentCommand = StmCommandToSensor.Stop;
                            // Stop is sent after the real-time reset and before the control module
                            // is told of the failure.
                            ProcedureManager.OnProcedureSignal(
                                 this,
                                 StmSignal.Sensor,
                                 null,
                                 scArgsSC);
                            //Notify ProcedureStatus
                            cmArgsSC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorModuleStatusFailure;
                            ProcedureManager.OnProcedureSignal(
                                 this,
                                 StmSignal.ControlModule,
                                 null,
                                 null,
                                 cmArgsSC);

                            this.Destroy();
                        }
                        break;
                    }
                // Idle is the only sensor event that sets SensorReady, which both the button press
                // and the result reports require.
                case StmSensorState.Idle:
                    {
                        // It may be used for polling
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            SensorStage = StmProcedureProgress.SensorReady;
                        }
                        break;
                    }
                case StmSensorState.Stopped:
                    {
                        // A Stopped event during a measurement, with the sensor previously Ready,
                        // is where the procedure hands its parameters to the real-time side and
                        // starts waiting for the result.
                        if (CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            // The first Stopped sets SensorPending, so a repeated Stopped fails
                            // this check and neither resends the parameters nor re-arms the timer.
                            if (SensorStage == StmProcedureProgress.SensorReady)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(
                                    System.Diagnostics.TraceEventType.Information,
                                    29361,
                                    "StmSensorState is {0}",
                                    new object[] { args.CurrentState });

                                // Now, pass this procedure to GRTC
                                rtcArgsSC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                                ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsSC);
                                // Arms ProcedureTimer once: the due time is WaitExposureTimeout
                                // and the period is Timeout.Infinite, so it does not repeat. The
                                // Complete and Exceed cases cancel it.
                                ProcedureTimer.Change(WaitExposureTimeout, Timeout.Infinite);
                            }
                            // First of all, notify this Procedure that it can be set as Pending
                            SensorStage = StmProcedureProgress.SensorPending;
                        }
                        else
                        {
                            // Outside a measurement, Stopped only records SensorPending, unless
                            // the stage is Finished.
                            if (CurrentStage != StmProcedureProgress.Finished)
                            {
                                SensorStage = StmProcedureProgress.SensorPending;
                            }
                        }
                        break;
                    }
                case StmSensorState.StandardDeviationComplete:
                    {
                        // A result is accepted only in SubStarted; outside that stage the event
                        // just marks the sensor NotReady.
                        if (CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            // Cancel Timer
                            ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);

                            //Copy Sensor calculated parameters
                            SensorParameters.StandardDeviation = args.CurrentParameters.StandardDeviation;
                            // The measured standard deviation and average gain are stored here and
                            // attached to the result message sent on the next qualifying real-time
                            // Ready.
                            SensorParameters.AverageGain = args.CurrentParameters.AverageGain;

                            // The sensor is stopped once the result is in. SensorStage is not
                            // changed here, so the report waits for a later Idle.
                            scArgsSC.CurrentCommand = StmCommandToSensor.Stop;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.Sensor,
                                null,
                                scArgsSC);

                            // Set after the Stop command; the Ready handler turns this stage into
                            // SensorModuleProcedureEnd.
                            CurrentStage = StmProcedureProgress.SubSuccess;
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information,
                                29362,
                                "StmSensorState is {0}",
                                new object[] { args.CurrentState });
                        }
                        else
                        {
                            SensorStage = StmProcedureProgress.SensorNotReady;
                        }
                        
                        break;
                    }
                case StmSensorState.StandardDeviationExceed:
                    {
                        // Identical to the Complete case except that the stage becomes SubFailure,
                        // which the Ready handler reports as SensorModuleProcedureFailure.
                        if (CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            // Cancel Timer
                            ProcedureTimer.Change(Timeout.Infinite, Timeout.Infinite);

                            //Copy Sensor calculated parameters
                            SensorParameters.StandardDeviation = args.CurrentParameters.StandardDeviation;
                            SensorParameters.AverageGain = args.CurrentParameters.AverageGain;

                            scArgsSC.CurrentCommand = StmCommandToSensor.Stop;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.Sensor,
                                null,
                                scArgsSC);
                            CurrentStage = StmProcedureProgress.SubFailure;
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information,
                                29363,
                                "StmSensorState is {0}",
                                new object[] { args.CurrentState });
                        }
                        else
                        {
                            SensorStage = StmProcedureProgress.SensorNotReady;
                        }
                        
                        break;
                    }
                default:
                    {
                        // Other sensor states mark the sensor NotReady, except during a
                        // measurement, where SensorStage is left as it is.
                        if (CurrentStage != StmProcedureProgress.SubStarted)
                        {
                            SensorStage = StmProcedureProgress.SensorNotReady;
                        }
                        break;
                    }                   
            }
        } 
        #endregion events

        #region state logic
        /// <summary>
        /// Control Module event notifier
        /// </summary>
        /// <param name="args">event arguments</param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Checked before the action switch, so a Fault ends the procedure whatever the action.
            // It resets real time and stops the sensor, but sends no failure message to the
            // control module.
            if (args.CurrentState == StmControlModuleState.Fault)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    
                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    
                    ProcedureManager.OnProcedureSignal(
                       this,
                       StmSignal.RealTime,
                       rtcArgs);

                    scArgs.CurrentCommand = StmCommandToSensor.Stop;
                    ProcedureManager.OnProcedureSignal(
                      this,
                      StmSignal.Sensor,
                      null,
                      scArgs);

                    this.Destroy();
                }
                return;
            }
        

            switch (args.CurrentAction)
            {
                case StmUserAction.Start:
                    {
                        // Start acts only from None; repeated Starts are ignored.
                        if (CurrentStage == StmProcedureProgress.None)
                        {
                            // Copy Enum MeasureType state in this procedure :)
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            
                            // The start message also carries SensorParameters as given at
                            // construction.
                            cmArgs.CurrentParameters.CurrentSensorParameters = SensorParameters;
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureStarted;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgs);

                            // The real-time side gets the procedure's own parameters, with the
                            // procedure kind set above.
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                                ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.RealTime,
                                rtcArgs);

                            // Started is set only after both signals, and the button press is
                            // accepted only from this stage.
                            CurrentStage = StmProcedureProgress.Started;
                        }
                        break;
                    }
                case StmUserAction.Stop:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            29370,
                            "CurrentAction is {0}",
                            new object[] { args.CurrentAction });

                        // A Stop after Finished is logged and ignored.
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            CurrentStage = StmProcedureProgress.Finished;
                            rtcArgs.CurrentMaintenanceParameters.Reset();
                            ProcedureManager.OnProcedureSignal(
                               this,
                               StmSignal.RealTime,
                               rtcArgs);

                            scArgs.CurrentCommand = StmCommandToSensor.Stop;
                            ProcedureManager.OnProcedureSignal(
                              this,
                              StmSignal.Sensor,
                              null,
                              scArgs);

                            this.Destroy();
                        }
                        break;
                    }
                case StmUserAction.DetectorButtonPressed:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            29371,
                            "CurrentAction is {0}, CurrentProcedure is {1}",
                            new object[] { args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure });
                        
                        // All three conditions must hold. Example: after Start (Started), a
                        // real-time Ready (RealTimeReady) and a sensor Idle (SensorReady), a press
                        // starts a measurement. A press during a measurement (SubStarted), or
                        // before the sensor has reported Idle, is rejected below.
                        if (CurrentStage == StmProcedureProgress.Started &&
                            RealTimeStage == StmProcedureProgress.RealTimeReady &&
                            SensorStage == StmProcedureProgress.SensorReady)
                        {
                            
                            // Replaces the procedure's maintenance parameters with the event's
                            // before SetParameterType adjusts them for this procedure kind.
                            CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            // Get CurrentProcedure
                            CurrentMaintenanceParameters.SetParameterType(this.CurrentProcedure);
                            // CurrentSubProcedure is assigned only here, from the procedure kind
                            // SetParameterType left in the parameters.
                            CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                            // Send State notification to Control Module
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureStarted;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgs);

                            // Send StandardDeviation command to Sensor
                            scArgs.CurrentCommand = StmCommandToSensor.StandardDeviation;
                            // The sensor command carries the same procedure kind as the control
                            // module message.
                            scArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.Sensor,
                                null,
                                scArgs);

                            // SubStarted gates the measurement handling of Stopped, Complete,
                            // Exceed and ActiveState, as well as the timeout.
                            CurrentStage = StmProcedureProgress.SubStarted;
                        }
                        else
                        {
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Warning,
                                29372,
                                "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}, SensorStage is {2}", 
                                new object[] {CurrentStage, RealTimeStage, SensorStage});

                            // The rejection leaves every stage unchanged, so a later press can
                            // succeed once the conditions hold.
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorModuleProcedureFailed;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgs);
                        }
                        
                        break;
                    } 
                default:
                    {
                        break;
                    }
            }
        }

        #endregion state logic

        #region Timer

        /// <summary>
        /// Procedure waits for a response from Sensor.
        /// </summary>
        /// <param name="args">Timer arguments</param>
        protected override void OnProcedureTimer(object args)
        {
            // Check 
            if (CurrentStage == StmProcedureProgress.SubStarted)
            {
                // Only a measurement still in SubStarted is ended. Once Complete or Exceed has
                // moved the stage on, a late call does nothing.
                StmStateManager.StmTraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning,
                    29380,
                    "OnProcedureTimer is executing");

                CurrentStage = StmProcedureProgress.Finished;
                rtcArgs.CurrentMaintenanceParameters.Reset();
                ProcedureManager.OnProcedureSignal(
                   this,
                   StmSignal.RealTime,
                   rtcArgs);

                scArgs.CurrentCommand = StmCommandToSensor.Stop;
                ProcedureManager.OnProcedureSignal(
                  this,
                  StmSignal.Sensor,
                  null,
                  scArgs);

                // Notify STM-NUI about Timeout
                cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.StandardDeviationFailure;
                // The control module is told with StandardDeviationFailure, after real time is
                // reset and the sensor is stopped.
                ProcedureManager.OnProcedureSignal(
                    this,
                    StmSignal.ControlModule,
                    null,
                    null,
                    cmArgs);

                // Destroy comes after all signals; Finished was set first, so further events are
                // ignored.
                this.Destroy(); 
            }
        }
      #endregion Timer

        #endregion public Overriden Methods
    }
}
