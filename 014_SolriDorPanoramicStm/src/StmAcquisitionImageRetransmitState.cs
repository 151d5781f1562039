// STM State: AcquisitionImageRetransmitState 

// Processes the acquisition Image Retransmit option.
// PANORAMIC - In this state, the tomographic (pan) and TMJ snap (localizer) RTs are repeated
// but the normal image is not re-acquired from the intensifier camera. The system returns
// to SafeState when the tomographic or localizer RT ends, or a Retake selection is made.

using System;
using System.Diagnostics;
using System.Threading;
using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;
using SensorMessageCode = SolriDor.ProductPAN.MessageCode;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// Runs an image retransmit for the panoramic acquisition. On entry it starts the retransmit
    /// real-time sequence and resends the last acquisition parameters to the sensor. It then waits
    /// for the sensor to report TransmissionFinished or for the state timer to expire, whichever
    /// comes first. Faults reported by the real-time, sensor or control-module devices move the
    /// manager to the safe state. An image data transmission error, or a user cancel while the
    /// control module is transmitting, moves it to the user options state instead.
    /// </summary>
    public sealed class StmAcquisitionImageRetransmitState : StmBaseState
    {
        #region [ Constants, Class variables ]

        /// <summary>
        /// Set once per visit by whichever of the TransmissionFinished branch and OnStateTimer
        /// takes ImageAcquiredLock first. The other then finds it true and skips its work, so the
        /// communication line and film are freed only once per visit. InitializeState clears it.
        /// </summary>
        private bool SensorImageAcquiredSignaled = false;

        /// <summary>
        /// Message parameters reused by every handler. Each handler changes only the code it needs,
        /// so other codes keep whatever an earlier handler left in them.
        /// </summary>
        StmDeviceParameters CurrentDeviceParameters;

        /// <summary>
        /// The state timer delay is the sensor image timeout. If it elapses before
        /// TransmissionFinished is handled, OnStateTimer cancels the transmission and shows the
        /// rescan-canceled message.
        /// </summary>
        protected override int StateTimeDelay
        {
            get { return StmAcquisitionImageRetransmitStateProperties.SensorImageAcquiredTimeout; }
        }

        /// <summary>
        /// Makes the check and set of SensorImageAcquiredSignaled a single step for both the sensor
        /// handler and the timer callback.
        /// </summary>
        private readonly object ImageAcquiredLock = new object();
        #endregion

        #region [ Constructor ]

        public StmAcquisitionImageRetransmitState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Reset once here, not on each InitializeState, so message codes set during one visit
            // are still set on the next.
            CurrentDeviceParameters.Reset();
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Identifies this state to the manager; the handlers pass it to ReplaceActiveState as the
        /// state being replaced.
        /// </summary>
        public static StmDriverState StateId
        {
            get { return StmDriverState.AcquisitionImageRetransmit; }
        }

        #endregion

        #region [ IStmState Members ]
        public override void InitializeState()
        {
            // Cleared before base.InitializeState starts the timer. Otherwise a stale true from an
            // earlier visit would make both the timeout path and the TransmissionFinished path do
            // nothing.
            SensorImageAcquiredSignaled = false;

            base.InitializeState(); // start timer, etc.
            // The real-time module is sent AcquisitionImageRetransmitRT rather than StateId, with
            // the acquisition parameters stored in the last system state; the sensor receives the
            // same parameters below.
            OnSignalToRealTime(StmDriverState.AcquisitionImageRetransmitRT, StateManager.LastSystemState.AcquisitionParameters); // Set RealTime
            // The sensor's transmission-finished status is reset before the parameters are sent.
            // The film is held in static mode until TransmissionFinished or the timeout frees it.
            OnSignalToSensor(StmCommandToSensor.ResetTransmissionFinished);
            OnSignalToControlModule(StmCommandToControlModule.KeepTheFilmInStaticMode);
            OnSignalToSensor(StmCommandToSensor.SetAcquisitionParameters, StateManager.LastSystemState.AcquisitionParameters);
        }

        public override void FinalizeState()
        {
            base.FinalizeState(); // stop timer, etc.
            // The sensor is told to cancel transmission on every exit: after a completed
            // transmission as well as after a fault or a user cancel.
            OnSignalToSensor(StmCommandToSensor.CancelTransmission);
        }

        #endregion

        #region [ Overridden Base Methods ]

        /// <summary>
        /// Decides from the last recorded system state whether a change is allowed, returning true
        /// as soon as one group below matches and false otherwise. Unknown, PostWatchdog, Error,
        /// LightFail, Mode1PowerFail, DuplicatedModule and CommunicationFail are absent from the
        /// real-time list. The handler for the last five records Cancel instead, and Cancel is
        /// listed.
        /// </summary>
        protected override Boolean VerifySystemCanChange()
        {
            if
            (
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Watchdog)             ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Cancel)               ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Connected)            ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.RealTimeCommoFail)    ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.PowerError)           ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.FrontTiltFail)        ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.LowPotPowerFail)      ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Mode2PowerFail)       ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SenPowerFail )        ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SenVelFail)           ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.StandbyFail)
            )
                return true;

            // These are exactly the sensor states whose handler cases move to the safe state.
            if
            (
                (StateManager.LastSystemState.SensorState == StmSensorState.Ready) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Expose)   ||
                (StateManager.LastSystemState.SensorState == StmSensorState.CameraCurrentError)  ||
                (StateManager.LastSystemState.SensorState == StmSensorState.LineVoltageError)    ||
                (StateManager.LastSystemState.SensorState == StmSensorState.VoltageInPin9Error)  ||
                (StateManager.LastSystemState.SensorState == StmSensorState.VoltageInPin11Error)
            )
                return true;

            if
            (
                (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Watchdog)
            )
                return true;

            // An image data transmission error is allowed; its handler moves to the user options
            // state rather than the safe state.
            if
            (
                (StateManager.LastSystemState.SensorState == StmSensorState.ImageDataTransmittingError)
            )
                return true;

            // A transmitting or finished sensor counts only while the control module is in
            // TransmittingImage and the user action is CancelSequence, the pair the control-module
            // handler sends to user options. For example, TransmissionFinished with the control
            // module Ready, and no other group matching, returns false.
            if
            (
                (StateManager.LastSystemState.SensorState == StmSensorState.Transmitting1) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.TransmissionFinished)
            )
            {
                if
                (
                    (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TransmittingImage) &&
                    (StateManager.LastSystemState.UserAction == StmUserAction.CancelSequence)
                )
                return true;
            }

            return false;
        }
        /// <summary>
        /// Real-time reports fall into four groups. Watchdog goes to the safe state. The fault
        /// group shows a see-log message and goes to the safe state. Unknown and PostWatchdog are
        /// only recorded. The Error group is escalated as a Cancel the first time it differs from
        /// the last recorded state. Each transition happens only when UpdateVerifySystem returns
        /// true.
        /// </summary>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.Watchdog:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.AILSTRM_RT1, "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState)) // set system state
                    {
                        // Watchdog goes to the safe state without sending any message to the
                        // control module, unlike the fault group below.
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.Connected:
                case StmRealTimeState.RealTimeCommoFail:
                case StmRealTimeState.PowerError:
                case StmRealTimeState.FrontTiltFail:
                case StmRealTimeState.LowPotPowerFail:
                case StmRealTimeState.Mode2PowerFail:
                case StmRealTimeState.SenPowerFail:
                case StmRealTimeState.SenVelFail:
                case StmRealTimeState.StandbyFail:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.AILSTRM_RT2, "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        // Turn off the exposure portion of realtime
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealtimeErrorSeeLogFile;
                        // The message is sent before ReplaceActiveState, while this state is still
                        // the active one.
                        OnSignalToControlModule(StmCommandToControlModule.SetMessage, CurrentDeviceParameters);

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.Unknown:
                case StmRealTimeState.PostWatchdog:
                    // Traced only when the state differs from the last recorded one, so repeated
                    // reports add no log lines. Either way the state is recorded with the result
                    // ignored, so no transition follows.
                    if (StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.AILSTRM_RT3, "StmRealTimeState is {0}", args.CurrentState);
                    }
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;

                case StmRealTimeState.Error:
                case StmRealTimeState.LightFail:
                case StmRealTimeState.Mode1PowerFail:
                case StmRealTimeState.DuplicatedModule:
                case StmRealTimeState.CommunicationFail:
                    // Only a change into one of these states escalates; a repeat of the last
                    // recorded state is just recorded in the else branch.
                    if (StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.AILSTRM_RT4,
                            "StmRealTimeState is {0}", args.CurrentState);

                        // Cancel is recorded in place of the reported state. Cancel is in
                        // VerifySystemCanChange's real-time list, while these five states are not.
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Cancel))
                        {
                            // Turn off the exposure portion of realtime
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealtimeErrorSeeLogFile;
                            OnSignalToControlModule(StmCommandToControlModule.SetMessage, CurrentDeviceParameters);

                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    else
                    {
                        UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Sensor reports work as follows. Ready or Expose go to the safe state. An image data
        /// transmission error goes to user options with a transmission-error message. Camera and
        /// voltage faults go to the safe state with a sensor-assembly message. Transmitting1 is
        /// only recorded, and TransmissionFinished completes the retransmit.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmSensorState.Ready:
                case StmSensorState.Expose:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.AILSTRM_SEN0, "StmSensorState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState)) // set system state
                    {
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                case StmSensorState.ImageDataTransmittingError:
                    // Only the matching ImageDataTransmittingError error code is acted on; any
                    // other error code with this state is ignored and not recorded.
                    switch (args.CurrentError)
                    {
                        case StmSensorError.ImageDataTransmittingError:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.AILSTRM_SEN2, "StmSensorState is {0}. CurrentError is {1}", args.CurrentState, args.CurrentError);

                            if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState)) // set system state
                            {
                                CurrentDeviceParameters.SensorMessageCode = SensorMessageCode.ImageTransmissionError;
                                OnSignalToControlModule(StmCommandToControlModule.SetSensorMessage, CurrentDeviceParameters);
                                // Unlike the other sensor faults, this one returns to the user
                                // options state rather than the safe state.
                                StateManager.ReplaceActiveState(StmAcquisitionUserOptionsState.StateId, StateId, StmSignal.Sensor);
                            }
                            break;

                        default:
                            break;
                    }
                    break;
                                       
                case StmSensorState.VoltageInPin9Error:
                case StmSensorState.CameraCurrentError:
                case StmSensorState.LineVoltageError:
                case StmSensorState.VoltageInPin11Error:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.AILSTRM_SEN6, "StmSensorState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState)) // set system state
                    {
                        CurrentDeviceParameters.SensorMessageCode = SensorMessageCode.SensorAssemblyError;
                        OnSignalToControlModule(StmCommandToControlModule.SetSensorMessage, CurrentDeviceParameters);
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                
                case StmSensorState.Transmitting1:
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false); // set system state
                    break;

                case StmSensorState.TransmissionFinished:
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false))
                    {
                        // Monitor.Enter with a ref flag lets the finally block call Monitor.Exit
                        // only when the lock was actually acquired.
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(ImageAcquiredLock, ref lockTaken);
                            // Checking the flag under the lock makes completion run once. If
                            // OnStateTimer already fired and canceled the transmission, a late
                            // TransmissionFinished finds the flag true and does not free the line
                            // and film again.
                            if (!SensorImageAcquiredSignaled)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.AILSTRM_SEN7, "StmSensorState is {0}", args.CurrentState);
                                SensorImageAcquiredSignaled = true;
                                // Even if a timer callback is already pending, it finds the flag
                                // set above and does nothing.
                                StartStateTimeout(Timeout.Infinite); // stop timer
                                // Completion releases the sensor's communication line and lets the
                                // film leave the static mode set in InitializeState; no state
                                // change is requested here.
                                OnSignalToSensor(StmCommandToSensor.FreeCommunicationLine);
                                OnSignalToControlModule(StmCommandToControlModule.FreeFilmFromStaticMode);
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                                Monitor.Exit(ImageAcquiredLock);
                        }
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Control-module reports work as follows. Watchdog goes to the safe state. FilmMotorError
        /// and Ready are traced as errors and only recorded. TransmittingImage goes to user options
        /// only when its action is CancelSequence.
        /// </summary>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.Watchdog:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.AILSTRM_CM0, "StmControlModuleState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState)) // set system state
                    {
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                case StmControlModuleState.FilmMotorError:
                case StmControlModuleState.Ready:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.AILSTRM_CM1, "StmControlModuleState is {0}", args.CurrentState);
                    // The result is ignored, so these reports never change state here even though
                    // they are traced as errors.
                    UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    break;

                case StmControlModuleState.TransmittingImage:
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.CancelSequence:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.AILSTRM_CM2, "CurrentAction is {0}", args.CurrentAction);

                            // Both state and action are recorded, and VerifySystemCanChange checks
                            // them together with the sensor state.
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction))
                            {
                                StateManager.ReplaceActiveState(StmAcquisitionUserOptionsState.StateId, StateId, StmSignal.ControlModule);
                            }
                            break;

                        default:
                            // Indicate that the system is already in safe state
                            UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                            break;
                    }
                    break;
                                       
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs when the state timer expires. Under the same lock as the TransmissionFinished
        /// branch, it acts only if that branch has not. It then cancels the transmission, shows the
        /// rescan-canceled error and frees the communication line and film. It requests no state
        /// change.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.AILSTRM_TMR0, "OnStateTimer is executing");
            bool lockTaken = false;
            try
            {
                Monitor.Enter(ImageAcquiredLock, ref lockTaken);
                if (!SensorImageAcquiredSignaled)
                {
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.AILSTRM_TMR1, "Sensor Transmission Timeout detected");
                    // The flag is set before the commands, so a TransmissionFinished arriving
                    // afterwards is ignored; the transmission is canceled before the line is
                    // freed.
                    SensorImageAcquiredSignaled = true;
                    OnSignalToSensor(StmCommandToSensor.CancelTransmission);
                    CurrentDeviceParameters.UserMessageCode = MessageCode.RescanSequenceCanceled;
                    OnSignalToControlModule(StmCommandToControlModule.SetErrorMessage, CurrentDeviceParameters);

                    OnSignalToSensor(StmCommandToSensor.FreeCommunicationLine);
                    OnSignalToControlModule(StmCommandToControlModule.FreeFilmFromStaticMode);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ImageAcquiredLock);
            }
        }
        #endregion
    }
}
