/*
 * Drives the acquisition phase of a state machine by reacting to signals from three subsystems
 * (RealTime, Sensor and ControlModule) and a state timer, and by sending commands back to them. On
 * entry it clears its per-acquisition flags and counters and sends out the acquisition parameters.
 * On exit it stops imaging and, when a flagged path needs it, closes the sensor shutters and
 * resets the TMJ interlock. Each handler passes the incoming state to UpdateVerifySystem and acts
 * only when that call returns true, then stays, returns to the acquisition setup state, or
 * replaces itself with the safe state. Out-of-sequence signals are tolerated up to configured
 * counts before escalating.
 */
namespace SolriDor.Panoramic.Stm
{
    // Standard libraries
    using System;
    using System.Diagnostics;

    // Melravia libraries
    using SolriDor.Common;
    using SolriDor.ProductPAN;

    /// <summary>
    /// Manages all the STM work flow for Acquisition sub-state
    /// </summary>
    public sealed class StmAcquisitionState : StmBaseState
    {
        #region Private fields

        /// <summary>
        /// Count the number of times that RealTime enters on a non acquisition state during acquisition
        /// </summary>
        int realTimeIncorrectStatesCounter;

        /// <summary>
        /// Maximum number of times that RealTime can enter on a non acquisition state without raising an error
        /// </summary>
        int realTimeMaxIncorrectStates;

        /// <summary>
        /// Count the number of times that Sensor enters on a non acquisition state during acquisition
        /// </summary>
        int sensorIncorrectStatesCounter;

        /// <summary>
        /// Maximum number of times that Sensor can enter on a non acquisition state without raising an error
        /// </summary>
        int sensorMaxIncorrectStates;

        /// <summary>
        /// Indicates if Sensor signaled imageAcquired
        /// </summary>
        Boolean SensorImageAcquiredSignaled;

        /// <summary>
        /// Indicates if RealTime signaled PreTermination to avoid signaling it two times
        /// </summary>
        Boolean RealTimePreTerminationSignaled;

        /// <summary>
        /// Indicates if RealTime signaled CoolDown to avoid signaling it two times
        /// </summary>
        Boolean RealTimeCoolDownSignaled;

        /// <summary>
        /// Holds the Exposing flag from the last RealTime Scanning signal, so radiation start and
        /// end are sent to the ControlModule only when the flag changes.
        /// </summary>
        Boolean RealTimeExposureSignaled;

        /// <summary>
        /// Indicates if RealTime signaled scanning to avoid signaling it two times
        /// </summary>
        Boolean RealTimeScanningSignaled;

        /// <summary>
        /// Indicates if a TMJInterrupt is required in the finalization state
        /// </summary>
        Boolean TMJInterruptRequired;

        /// <summary>
        /// Timeout for Sensor closing operation
        /// </summary>
        int sensorClosingTimeout;

        /// <summary>
        /// A reference to current device parameters
        /// </summary>
        StmDeviceParameters CurrentDeviceParameters;

        /// <summary>
        /// ImageAcquired lock object
        /// </summary>
        readonly Object ImageAcquiredLock = new Object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the StmAcquisitionState class.
        /// </summary>
        /// <param name="stateManager">Reference to StateManager</param>
        public StmAcquisitionState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Brought to its reset values here and again on every InitializeState, so message
            // codes set during one acquisition are not carried into the next.
            CurrentDeviceParameters.Reset();
            // Neither maximum is range-checked. With a maximum of N, the counter escalates on the
            // N+1th incorrect signal, because the test is ++counter > max. A maximum of 0, or any
            // negative value, escalates on the very first incorrect signal.
            realTimeMaxIncorrectStates = PanoramicConfiguration.StmAcquisitionStateProperties.RealTimeMaxIncorrectStates;
            sensorMaxIncorrectStates = PanoramicConfiguration.StmAcquisitionStateProperties.SensorMaxIncorrectStates;

            sensorClosingTimeout = PanoramicConfiguration.StmAcquisitionStateProperties.SensorClosingTimeout;
            // Only negative values are rejected here, so a configured 0 is kept as a timeout of
            // zero.
            if (sensorClosingTimeout < 0)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.ConfigurationError, "sensorClosingTimeout is {0}", sensorClosingTimeout);
                // Fallback used whenever the configured value is negative; the value is passed
                // unchanged to StartStateTimeout in the RealTime end-of-scan handlers.
                sensorClosingTimeout = 10000;
            }
        }

        #endregion

        #region Public methods and EventHandlers

        /// <summary>
        /// Gets the State Id
        /// </summary>
        public static StmDriverState StateId
        {
            // Static, so it is referred to by type, the same way this class uses
            // StmSafeState.StateId and StmAcquisitionSetupState.StateId. It is also passed as the
            // from-state on every ReplaceActiveState call here.
            get { return StmDriverState.Acquisition; }
        }

        /// <summary>
        /// Execute initialization operations
        /// </summary>
        public override void InitializeState()
        {
            // Reset operational variables
            SensorImageAcquiredSignaled = false;
            // Flags are cleared before base.InitializeState and before any command goes out, so
            // replies to the commands below are judged against fresh edge-detection flags rather
            // than values left from an earlier pass through this instance.
            RealTimePreTerminationSignaled = false;
            RealTimeCoolDownSignaled = false;
            RealTimeExposureSignaled = false;
            RealTimeScanningSignaled = false;
            // If this stayed true from an earlier safe-state exit, the next FinalizeState would
            // close the shutters and reset the TMJ interlock even after a normal acquisition.
            TMJInterruptRequired = false;
            CurrentDeviceParameters.Reset();

            // Escalation counts restart at zero for each acquisition, so tolerated glitches from a
            // previous pass do not bring the next one closer to the safe state.
            realTimeIncorrectStatesCounter = 0;
            sensorIncorrectStatesCounter = 0;
            base.InitializeState();

            // System Initialization: Send RealTime its parameters
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            // The RealTime parameters come from the state manager's last recorded system state, so
            // whatever was stored there before entry is what gets sent.
            OnSignalToControlModule(StmCommandToControlModule.RequestDeviceParameters);

            // Parameters are written before movement is allowed. Swapping these two lines would
            // send AllowMovement to a sensor that has not yet received this acquisition's
            // parameters.
            OnSignalToSensor(StmCommandToSensor.WriteAcquisitionParameters);
            OnSignalToSensor(StmCommandToSensor.AllowMovement);
        }

        /// <summary>
        /// Execute finalization operations
        /// </summary>
        public override void FinalizeState()
        {
            // The base finalization runs before the shutdown commands. IndicatePANReady and
            // StopImaging may already have been sent by a RealTime end-of-scan handler, and they
            // are sent again here on every exit.
            base.FinalizeState();
            OnSignalToSensor(StmCommandToSensor.DisableExposureSwitch);
            OnSignalToControlModule(StmCommandToControlModule.IndicatePANReady);
            OnSignalToSensor(StmCommandToSensor.StopImaging);
            // Set on every path in this class that replaces this state with the safe state, except
            // the sensor's Unknown and MotorLockError errors. Exits to the acquisition setup state
            // leave it false.
            if (TMJInterruptRequired)
            {
                OnSignalToSensor(StmCommandToSensor.CloseSensorShutters);
                OnSignalToControlModule(StmCommandToControlModule.ResetTMJInterlock);
            }
        }

        #endregion

        #region Protected methods and EventHandlers

        /// <summary>
        /// Verify if all subsystems are still on acquisition after the current signal
        /// </summary>
        /// <returns>True if the system can change its state</returns>
        protected override bool VerifySystemCanChange()
        {
            // These 13 RealTime states are exactly the 12 that OnSignalFromRealTime counts as
            // incorrect, plus ErrorOccurred. Scanning, CoolingDown, Aborted and PreTermination are
            // absent, so they never make this check pass on their own.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Initializing ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Initialized ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Parameterizing ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Parameterized ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.CoolDownRequested ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposing ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposed ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.ImageAcquired ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.ErrorOccurred ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.ImageCacheEmpty ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Uncorrected ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Corrected ||
                 StateManager.LastSystemState.RealTimeState == StmRealTimeState.Transferred)
            {
                return true;
            }
            // Any of these 5 sensor states allows a change whatever the other subsystems report.
            // InvalidMessage is the value the sensor escalation paths pass to UpdateVerifySystem
            // in place of the received state.
            if (StateManager.LastSystemState.SensorState == StmSensorState.ReadyPosteriorePosition ||
                StateManager.LastSystemState.SensorState == StmSensorState.ReadyCephalostatPosition ||
                StateManager.LastSystemState.SensorState == StmSensorState.Error ||
                StateManager.LastSystemState.SensorState == StmSensorState.InvalidMessage ||
                StateManager.LastSystemState.SensorState == StmSensorState.PreTermination)
            {
                return true;
            }
            // A TMJ interrupt from the ControlModule allows a change on its own, matching the
            // immediate safe-state switch in OnSignalFromControlModule.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TMJInterruptActivated)
            {
                return true;
            }
            // The end-of-scan RealTime states allow a change only together with a cooling sensor
            // and a ControlModule in ReceivingAction. For example, RealTime CoolingDown with
            // sensor OnAirCooling and ControlModule ReceivingAction returns true, but the same
            // pair with any other ControlModule state falls through to false.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.CoolingDown ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Aborted ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.PreTermination)
            {
                if (StateManager.LastSystemState.SensorState == StmSensorState.OnAirCooling &&
                    StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ReceivingAction)
                {
                    return true;
                }
            }
            // Any other combination, including RealTime Scanning with a sensor that is Exposing,
            // Scanning, ImageAcquired or Closed, keeps the system in acquisition.
            return false;
        }

        /// <summary>
        /// Process a RealTime signal
        /// </summary>
        /// <param name="args">Contains RealTime's state and parameters</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // States not listed here fall to the default case and are ignored; UpdateVerifySystem
            // is not called for them.
            switch (args.CurrentState)
            {
                case StmRealTimeState.ErrorOccurred:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvents.RealTimeSignaledErrorState, "StmRealTimeState is {0}", args.CurrentState);
                    // A RealTime error goes straight to the safe state when the check passes, with
                    // no tolerance count, and marks the TMJ interrupt as required for
                    // finalization.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
                case StmRealTimeState.Initializing:
                case StmRealTimeState.Initialized:
                case StmRealTimeState.Parameterizing:
                case StmRealTimeState.Uncorrected:
                case StmRealTimeState.ImageAcquired:
                case StmRealTimeState.ImageCacheEmpty:
                case StmRealTimeState.Corrected:
                case StmRealTimeState.Parameterized:
                case StmRealTimeState.CoolDownRequested:
                case StmRealTimeState.Exposing:
                case StmRealTimeState.Exposed:
                case StmRealTimeState.Transferred:
                    // These states belong to earlier or later phases, so they count as incorrect
                    // here. The same counter is shared across all of them and is reset only by
                    // PreTermination, Aborted, CoolingDown or Scanning.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.RealTimeSignaledIncorrectState, "StmRealTimeState is {0}", args.CurrentState);
                    // For example, with a maximum of 2, the first two incorrect signals are only
                    // traced. The third raises the counter to 3, which is greater than 2, and the
                    // escalation below runs.
                    if (++realTimeIncorrectStatesCounter > realTimeMaxIncorrectStates)
                    {
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // The message code is set on the shared device parameters before they
                            // are sent, so the LED command carries it.
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.CodeE12; // Real-time Error
                            OnSignalToControlModule(StmCommandToControlModule.SetDeviceStateLed, CurrentDeviceParameters);
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                case StmRealTimeState.PreTermination:
                    realTimeIncorrectStatesCounter = 0;
                    // The flag is shared with Aborted, so whichever of the two arrives first takes
                    // this branch and any later PreTermination or Aborted takes the else branch.
                    if (!RealTimePreTerminationSignaled)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.RealTimeSignaledPreTermination, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                        // False here and true on the paths that leave the state. This path stays
                        // in acquisition and waits for the sensor to close or for the timeout.
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            RealTimePreTerminationSignaled = true;
                            OnSignalToControlModule(StmCommandToControlModule.IndicatePANReady);
                            OnSignalToSensor(StmCommandToSensor.StopImaging);

                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.CodeE11; // Real-time pre-termination error 
                            // The device error code from RealTime is copied along with the message
                            // code, so the LED command carries both.
                            CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                            OnSignalToControlModule(StmCommandToControlModule.SetDeviceStateLed, CurrentDeviceParameters);

                            // The check and the timer start are made under the same lock the
                            // sensor Closed handler uses to set the flag and stop the timer. This
                            // means a Closed signal cannot arrive between them and leave a timer
                            // running after the image was acquired.
                            lock (ImageAcquiredLock)
                            {
                                if (!SensorImageAcquiredSignaled)
                                {
                                    // wait for Sensor signal
                                    StartStateTimeout(sensorClosingTimeout);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A repeated end-of-scan signal after the first one goes back to the
                        // acquisition setup state, not to the safe state.
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // unexpected RealTime state
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                case StmRealTimeState.Aborted:
                    realTimeIncorrectStatesCounter = 0;
                    // Handled like PreTermination but with its own message code and no device
                    // error code copied. It sets the same flag, so Aborted and PreTermination
                    // together are accepted only once.
                    if (!RealTimePreTerminationSignaled)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.RealTimeSignaledAborted, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            RealTimePreTerminationSignaled = true;
                            OnSignalToControlModule(StmCommandToControlModule.IndicatePANReady);
                            OnSignalToSensor(StmCommandToSensor.StopImaging);

                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.CodeE13; // Real-time aborted error
                            OnSignalToControlModule(StmCommandToControlModule.SetDeviceStateLed, CurrentDeviceParameters);

                            lock (ImageAcquiredLock)
                            {
                                if (!SensorImageAcquiredSignaled)
                                {
                                    // wait for Sensor signal
                                    StartStateTimeout(sensorClosingTimeout);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // unexpected RealTime state
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                case StmRealTimeState.CoolingDown:
                    realTimeIncorrectStatesCounter = 0;
                    // Has its own flag, independent of PreTermination, so a CoolingDown after a
                    // PreTermination is still handled as a first signal. No LED code is set here;
                    // the timer handler sets the user LED when this flag is true.
                    if (!RealTimeCoolDownSignaled)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.RealTimeSignaledCoolingDown, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            RealTimeCoolDownSignaled = true;
                            OnSignalToControlModule(StmCommandToControlModule.IndicatePANReady);
                            OnSignalToSensor(StmCommandToSensor.StopImaging);
                            lock (ImageAcquiredLock)
                            {
                                if (!SensorImageAcquiredSignaled)
                                {
                                    // wait for Sensor signal
                                    StartStateTimeout(sensorClosingTimeout);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // unexpected RealTime state
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                // Scanning is the normal acquisition state, so it clears the incorrect-state
                // counter, and the two flags below act as edge detectors on the Scanning and
                // Exposing values carried with it.
                case StmRealTimeState.Scanning:
                    realTimeIncorrectStatesCounter = 0;
                    // Only a false-to-true change of Scanning is sent to the ControlModule; a
                    // true-to-false change just updates the flag.
                    if (RealTimeScanningSignaled != args.Scanning)
                    {
                        RealTimeScanningSignaled = args.Scanning;
                        if (RealTimeScanningSignaled)
                        {
                            OnSignalToControlModule(StmCommandToControlModule.IndicatePANExposing);
                        }
                    }
                    // Both edges of Exposing are sent. For example, after both flags were false, a
                    // signal with Scanning true and Exposing true sends IndicatePANExposing and
                    // then IndicateSensorRadiationStart. A following signal with Scanning true and
                    // Exposing false sends only IndicateSensorRadiationEnd.
                    if (RealTimeExposureSignaled != args.Exposing)
                    {
                        RealTimeExposureSignaled = args.Exposing;
                        if (RealTimeExposureSignaled)
                        {
                            OnSignalToControlModule(StmCommandToControlModule.IndicateSensorRadiationStart);
                        }
                        else
                        {
                            OnSignalToControlModule(StmCommandToControlModule.IndicateSensorRadiationEnd);
                        }
                    }
                    // The result is ignored, because this signal never leads to a state change
                    // here.
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Process a Sensor signal
        /// </summary>
        /// <param name="args">Contains Sensor's state and parameters</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                // The sensor reaching a ready position during acquisition goes to the safe state
                // with no tolerance count.
                case StmSensorState.ReadyPosteriorePosition:
                case StmSensorState.ReadyCephalostatPosition:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvents.SensorSignaledReadyPosition, "StmSensorState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;
                case StmSensorState.Error:
                    // Both listed errors set a sensor message code, send TerminateApplication and
                    // go to the safe state without setting TMJInterruptRequired. Other error
                    // values reach the default case and are ignored.
                    switch (args.CurrentError)
                    {
                        case StmSensorError.Unknown:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.SensorSignaledUnknownError, "StmSensorState is {0}. CurrentError is {1}", args.CurrentState, args.CurrentError);
                            if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                            {
                                CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE23; // Sensor error
                                OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                            }
                            break;
                        case StmSensorError.MotorLockError:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.SensorSignaledMotorLockError, "StmSensorState is {0}. CurrentError is {1}", args.CurrentState, args.CurrentError);
                            if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                            {
                                CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE22; // Motor lock error
                                OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case StmSensorState.OnAirCooling:
                    // Sensor cooling is accepted only after RealTime has reported CoolingDown,
                    // PreTermination or Aborted. It then leads back to the acquisition setup
                    // state.
                    if (RealTimeCoolDownSignaled || RealTimePreTerminationSignaled)
                    {
                        // If Sensor is CoolingDown correctly
                        if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                        {
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.Sensor);
                        }
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.SensorSignaledOnAirCooling, "StmSensorState is {0}", args.CurrentState);
                        // A cooling sensor before RealTime finished is counted against the sensor
                        // maximum. That counter is shared with the PreTermination, Exposing and
                        // Scanning checks below.
                        if (++sensorIncorrectStatesCounter > sensorMaxIncorrectStates)
                        {
                            // InvalidMessage is passed rather than the received state; it is one
                            // of the sensor states listed in VerifySystemCanChange.
                            if (UpdateVerifySystem(StmSignal.Sensor, (int)StmSensorState.InvalidMessage, 0, true))
                            {
                                CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE20; // Sensor early thermal cycle error
                                OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                                TMJInterruptRequired = true;
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                            }
                        }
                    }
                    break;
                case StmSensorState.PreTermination:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.SensorSignaledPreTermination, "StmSensorState is {0}", args.CurrentState);
                    // A sensor PreTermination is always counted as incorrect in this state, and at
                    // escalation it is passed to UpdateVerifySystem as received, unlike the other
                    // sensor escalations.
                    if (++sensorIncorrectStatesCounter > sensorMaxIncorrectStates)
                    {
                        if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                        {
                            CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE20; // Sensor early thermal cycle error
                            OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                        }
                    }
                    break;
                case StmSensorState.Exposing:
                    // Exposing is accepted only when the last recorded sensor state is already
                    // Exposing; any other previous state counts as incorrect.
                    if (StateManager.LastSystemState.SensorState != StmSensorState.Exposing)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.SensorSignaledExposing, "StmSensorState is {0}", args.CurrentState);
                        if (++sensorIncorrectStatesCounter > sensorMaxIncorrectStates)
                        {
                            if (UpdateVerifySystem(StmSignal.Sensor, (int)StmSensorState.InvalidMessage, 0, true))
                            {
                                CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE20; // Sensor early thermal cycle error
                                OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                                TMJInterruptRequired = true;
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                            }
                        }
                    }
                    else
                    {
                        // An accepted Exposing clears the sensor counter, so only consecutive
                        // incorrect signals without an accepted one between them reach the
                        // maximum.
                        sensorIncorrectStatesCounter = 0;
                        UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    }
                    break;
                case StmSensorState.Scanning:
                    // Scanning is accepted after Exposing or Scanning and counted as incorrect
                    // after any other recorded sensor state.
                    if (StateManager.LastSystemState.SensorState != StmSensorState.Exposing &&
                        StateManager.LastSystemState.SensorState != StmSensorState.Scanning)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.SensorSignaledScanning, "StmSensorState is {0}", args.CurrentState);
                        if (++sensorIncorrectStatesCounter > sensorMaxIncorrectStates)
                        {
                            if (UpdateVerifySystem(StmSignal.Sensor, (int)StmSensorState.InvalidMessage, 0, true))
                            {
                                CurrentDeviceParameters.SensorMessageCode = MessageCode.CodeE20; // Sensor early thermal cycle error
                                OnSignalToControlModule(StmCommandToControlModule.TerminateApplication, CurrentDeviceParameters);
                                TMJInterruptRequired = true;
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                            }
                        }
                    }
                    else
                    {
                        sensorIncorrectStatesCounter = 0;
                        UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    }
                    break;
                case StmSensorState.ImageAcquired:
                    // ImageAcquired is always accepted and clears the counter; the acquisition is
                    // marked as finished only by Closed below.
                    sensorIncorrectStatesCounter = 0;
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    break;
                case StmSensorState.Closed:
                    // The flag is set only when UpdateVerifySystem returns true. Closed is not
                    // among the sensor states listed in VerifySystemCanChange.
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false))
                    {
                        lock (ImageAcquiredLock)
                        {
                            // The flag makes Closed take effect once per acquisition, so a
                            // repeated Closed neither stops the timer again nor resends
                            // IndicateSensorImageAcquired.
                            if (!SensorImageAcquiredSignaled)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.SensorSignaledClosed, "StmSensorState is {0}", args.CurrentState);
                                SensorImageAcquiredSignaled = true;

                                // turn off timer
                                StartStateTimeout(-1);

                                // SensorImageAcquired
                                OnSignalToControlModule(StmCommandToControlModule.IndicateSensorImageAcquired);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Process a ControlModule signal
        /// </summary>
        /// <param name="args">Contains ControlModule's state and parameters</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.TMJInterruptActivated:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvents.ControlModuleSignaledTMJInterrupt, "StmControlModuleState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;
                // Only traced. No call to UpdateVerifySystem or ReplaceActiveState is made, so
                // this signal never changes the state here.
                case StmControlModuleState.TMJInterlockReleased:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvents.ControlModuleSignaledTMJInterlockReleased, "StmControlModuleState is {0}", args.CurrentState);
                    // device info
                    break;
                case StmControlModuleState.ReceivingAction:
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.ButtonExposureReleased:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.ControlModuleSignaledExposureReleased, "CurrentAction is {0}", args.CurrentAction);
                            // Exposure + SensorImageAcquired
                            if (SensorImageAcquiredSignaled &&
                                UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, false))
                            {
                                // Reached only after the sensor reported Closed. Before that, the
                                // && short-circuits and UpdateVerifySystem is not called for the
                                // release at all.
                                OnSignalToSensor(StmCommandToSensor.ReturnToStartPosition);
                            }
                            break;

                        // Other user actions are passed with action 0 and the result is ignored,
                        // so they never change the state here.
                        default:
                            // device info
                            UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Process a Timer event
        /// </summary>
        /// <param name="args">Contains specific arguments</param>
        protected override void OnStateTimer(Object args)
        {
            // Runs when the sensor-closing timeout started by a RealTime end-of-scan handler
            // expires before the sensor reports Closed. It does not set
            // SensorImageAcquiredSignaled, so a later Closed still sends
            // IndicateSensorImageAcquired.
            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvents.StateTimerIsExecuting, "OnStateTimer is executing");
            OnSignalToSensor(StmCommandToSensor.DisableExposureSwitch);
            // The ready-cooling user LED is set only when the timeout followed CoolingDown, not
            // PreTermination or Aborted.
            if (RealTimeCoolDownSignaled)
            {
                CurrentDeviceParameters.UserMessageCode = MessageCode.CodeE24; // Ready cooling
                OnSignalToControlModule(StmCommandToControlModule.SetUserStateLed, CurrentDeviceParameters);
            }
            // The sensor is sent back to its start position whether or not the cooling LED was
            // set, the same command a ButtonExposureReleased sends after a Closed.
            OnSignalToSensor(StmCommandToSensor.ReturnToStartPosition);
        }

        /// <summary>
        /// Handles Terminate, execute them in a shallow state (no child state)
        /// </summary>
        /// <param name="fromState">state from which Terminate event has been triggered</param>
        public override void OnTerminate(StmDriverState fromState)
        {
        }
        #endregion
    }
}
