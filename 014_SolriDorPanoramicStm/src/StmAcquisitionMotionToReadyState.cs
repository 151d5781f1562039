namespace SolriDor.Panoramic.Stm
{
    using System.Diagnostics;
    using SolriDor.Panoramic;
    using SolriDor.ProductPAN;

    /// <summary>
    /// Panoramic External Radiography
    /// STM State Machine Class
    /// </summary>
    public sealed class StmAcquisitionMotionToReadyState : StmBaseState
    {
        #region Data Members
        /// <summary>
        /// TMJ Interrupt Required flag
        /// </summary>
        private bool TMJInterruptRequired = false;

        /// <summary>
        /// Holds the current device parameters while this state is active
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Initializes a new instance of the StmAcquisitionMotionToReadyState class.
        /// </summary>
        /// <param name="stateManager">The manager that begins and ends state activation</param>
        public StmAcquisitionMotionToReadyState(StmStateManager stateManager)
            : base(stateManager)
        {
            // The parameters are cleared once here and are not cleared again on later activations,
            // so message and error codes set in one run stay until a handler overwrites them.
            this.CurrentDeviceParameters.Reset();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the state ID of this state.
        /// </summary>
        public static StmDriverState StateId
        {
            get
            {
                return StmDriverState.AcquisitionMotionToReady;
            }
        }

        /// <summary>
        /// Gets the delay to use for the state timer when this state is active.
        /// </summary>
        protected override int StateTimeDelay
        {
            get
            {
                return PanoramicConfiguration.StmAcquisitionMotionToReadyStateProperties.SensorPreparationTimeout;
            }
        }
        #endregion

        /// <summary>
        /// Initializes this state and informs other components that this state has activated.
        /// </summary>
        public override void InitializeState()
        {
            // Cleared before base initialization so that an interrupt request from an earlier
            // activation cannot trigger the jaw-close and TMJ commands when this activation
            // finalizes.
            this.TMJInterruptRequired = false;
            base.InitializeState();

            // Make the appropriate requests.
            this.OnSignalToRealTime(StmDriverState.SensorPreparationMotionToReady, StateManager.LastSystemState.AcquisitionParameters);
            // The real-time unit and the sensor are both asked to prepare from the same
            // acquisition parameters, and the state timer started by the base waits on both of
            // them.
            this.OnSignalToSensor(StmCommandToSensor.SensorPreparation, StateManager.LastSystemState.AcquisitionParameters);
        }

        /// <summary>
        /// Finalizes this state and calls exit processing activities.
        /// </summary>
        public override void FinalizeState()
        {
            // Base finalization runs first and the outgoing commands follow it, so they are sent
            // after the state has begun to exit.
            base.FinalizeState();

            // Always request the car to the top of the rails on a goto mtr
            this.OnSignalToControlModule(StmCommandToControlModule.GotoMTRBarcode);

            // Set only by handlers that leave for the safe or cancel state. Going to ready through
            // a sensor Ready or a real-time MotionPending leaves it false, so the sensor is not
            // told to close the jaw on that path.
            if (this.TMJInterruptRequired)
            {
                // Inform the sensor of the required shutdown process
                this.OnSignalToSensor(StmCommandToSensor.JawToClosedAndPower);
                // The sensor shutdown request is sent before the TMJ procedure starts on the
                // control module.
                this.OnSignalToControlModule(StmCommandToControlModule.StartTMJProcedure);
            }
        }

        /// <summary>
        /// Verifies that the system is in a correct state to accept the state change.
        /// </summary>
        /// <returns>True if the system can change state, false if the request must be ignored</returns>
        protected override bool VerifySystemCanChange()
        {
            // This check runs first so that a Closing state accepts the change whatever the sensor
            // and control module report.
            if (StmRealTimeState.Closing == this.StateManager.LastSystemState.RealTimeState)
            {
                // Ignore all other states as the Closing command has a higher priority and is already handling the state change.
                return true;
            }

            // These are the sensor states whose handlers below send the machine to the safe state.
            // The list has to stay in step with those handlers or a transition will be refused.
            if (this.StateManager.LastSystemState.SensorState == StmSensorState.Standby ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.ProceduralWarning ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.Error ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.ClampRecoveryPending ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.ClampRecoveryWarning)
            {
                // For certain sensor states the cancel command has higher priority than other commands and is already handling the state change.
                return true;
            }

            // Each state listed here must also have a case in the real-time handler. A state added
            // in only one of the two places will either be ignored or never be accepted.
            if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Standby ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SafeStatePending ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SafeStateWarning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TMJInterruptActive ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TMJInterruptProhibitedWarning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.BeamSensorWarning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.X2Warning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.X3Warning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RotationLimitWarning ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.PauseError ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ending ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ErrorWithSystemPower)
            {
                // For certain real time states the cancel command has higher priority than other commands and is already handling the state change.
                return true;
            }

            if (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.EmergencyStop)
            {
                // For certain control module states the cancel command has higher priority than other commands and is already handling the state change.
                return true;
            }

            // UserActionPending on its own is not enough here. Only the RequestMTRCompleted action
            // is accepted, which matches the nested switch in the control module handler.
            if ((this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.UserActionPending) &&
                (this.StateManager.LastSystemState.UserAction == StmUserAction.RequestMTRCompleted))
            {
                // The goto mtr command has higher priority than other commands and is already handling the state change.
                return true;
            }

            // All three conditions must hold together. Sensor Ready with a pending user action
            // covers an operator switching between prep and expose while motion is pending.
            if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionPending &&
                this.StateManager.LastSystemState.SensorState == StmSensorState.Ready &&
                this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.UserActionPending)
            {
                // The operator is switching between prep and expose
                return true;
            }
            // Returning false makes the change request be ignored.
            return false;
        }

        /// <summary>
        /// Handles state change upon new real time state information.
        /// </summary>
        /// <param name="args">The new real time event information</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            StmRealTimeState localRealTimeState = args.CurrentState;
            switch (localRealTimeState)
            {
                case StmRealTimeState.Closing:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2201, "StmRealTimeState is {0}", args.CurrentState);

                    // The final argument asks for verification before the transition. When
                    // verification fails the state stays put and no interrupt is flagged.
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.RealTime);
                    }

                    break;

                case StmRealTimeState.Standby:
                case StmRealTimeState.Ready:
                case StmRealTimeState.TMJInterruptActive:
                case StmRealTimeState.TMJInterruptProhibitedWarning:
                case StmRealTimeState.Ending:
                case StmRealTimeState.SafeStatePending:
                case StmRealTimeState.SafeStateWarning:
                case StmRealTimeState.BeamSensorWarning:
                case StmRealTimeState.X2Warning:
                case StmRealTimeState.X3Warning:
                case StmRealTimeState.RotationLimitWarning:
                case StmRealTimeState.PauseError:
                case StmRealTimeState.ErrorWithSystemPower:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2202, "StmRealTimeState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // Every state in this group is reported to the control module with the
                        // same override code before cancelling. The specific state only appears in
                        // the trace.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.AutoRecoverableOverride; 
                        this.OnSignalToControlModule(StmCommandToControlModule.ActiveMessageCode, this.CurrentDeviceParameters);
                        this.TMJInterruptRequired = true;

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmAcquisitionCancelMotionToReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.RealTime);
                    }

                    break;

                case StmRealTimeState.Error:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2203, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, 
                                                              args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // The error code from the real-time unit is forwarded, but no TMJ
                        // interrupt is flagged on this path, unlike the other cancel paths.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.Error;
                        this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.OnSignalToControlModule(StmCommandToControlModule.ActiveMessageCode, this.CurrentDeviceParameters);

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmAcquisitionCancelMotionToReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.RealTime);
                    }

                    break;

                case StmRealTimeState.EmergencyPowerDown:
                    // This case does not check verification, so the emergency power-down goes to
                    // the control module whether or not a change is allowed. The state itself does
                    // not change.
                    this.CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    this.OnSignalToControlModule(StmCommandToControlModule.EmergencyPowerDown, this.CurrentDeviceParameters);
                    this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);

                    break;

                case StmRealTimeState.MotionPending:
                    // A repeated MotionPending does not log again, but the commands below are
                    // still sent every time.
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2204, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    // The power-down command is sent before the ready transition is requested,
                    // which matches the comment below that says ready requires no high voltage.
                    this.CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime; 
                    this.OnSignalToControlModule(StmCommandToControlModule.EmergencyPowerDown, this.CurrentDeviceParameters);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // Without high voltage, it is safe to go to ready.
                        this.StateManager.ReplaceActiveState(StmAcquisitionReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.RealTime);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles state change upon new sensor state information.
        /// </summary>
        /// <param name="args">The new sensor event information</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            StmSensorState localSensorState = args.CurrentState;
            switch (localSensorState)
            {
                case StmSensorState.Standby:
                case StmSensorState.Error:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2210, "StmSensorState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Sensor);
                    }
                    
                    break;

                case StmSensorState.SensorPreparationInProgress:
                    // Preparation in progress is expected only as a continuation of the sensor's
                    // Ready, with which this state is entered, or of an earlier report. After any
                    // other state it is treated as an open-jaw procedural warning.
                    if (StmSensorState.SensorPreparationInProgress != this.StateManager.LastSystemState.SensorState &&
                        StmSensorState.Ready != this.StateManager.LastSystemState.SensorState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2213, "StmSensorState is {0}", args.CurrentState);

                        // ProceduralWarning is verified in place of the reported state, because
                        // that state is in the accepted list while SensorPreparationInProgress is
                        // not.
                        if (this.UpdateVerifySystem(StmSignal.Sensor, (int)StmSensorState.ProceduralWarning, 0, true))
                        {
                            this.CurrentDeviceParameters.SensorMessageCode = MessageCode.OpenedJaw;
                            this.OnSignalToControlModule(StmCommandToControlModule.ActiveSensorMessageCode, this.CurrentDeviceParameters);
                            this.TMJInterruptRequired = true;

                            // Request transition to next state
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Sensor);
                        }
                    }
                    else
                    {
                        // A first or repeated report is only recorded, without asking for a transition.
                        this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    }

                    break;

                case StmSensorState.SensorPrepared:
                    // SensorPrepared is acceptable only after preparation has started or as a
                    // repeat. Coming from any other previous state it is handled like an open jaw.
                    if (this.StateManager.LastSystemState.SensorState != StmSensorState.SensorPreparationInProgress &&
                        this.StateManager.LastSystemState.SensorState != StmSensorState.SensorPrepared)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2214, "StmSensorState is {0}", args.CurrentState);

                        if (this.UpdateVerifySystem(StmSignal.Sensor, (int)StmSensorState.ProceduralWarning, 0, true))
                        {
                            this.CurrentDeviceParameters.SensorMessageCode = MessageCode.OpenedJaw;
                            this.OnSignalToControlModule(StmCommandToControlModule.ActiveSensorMessageCode, this.CurrentDeviceParameters);
                            this.TMJInterruptRequired = true;

                            // Request transition to next state
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Sensor);
                        }
                    }
                    else
                    {
                        this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    }

                    break;

                case StmSensorState.Ready:
                    if (this.StateManager.LastSystemState.SensorState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2215, "StmSensorState is {0}", args.CurrentState);
                    }

                    // The preparation timeout is stopped before verification, so a refused
                    // transition leaves the state waiting with no timer running.
                    this.StartStateTimeout(-1);

                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmAcquisitionReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Sensor);
                    }

                    break;

                case StmSensorState.ClampRecoveryPending:
                case StmSensorState.ClampRecoveryWarning:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2216, "StmSensorState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        this.CurrentDeviceParameters.SensorMessageCode = MessageCode.OpenedJaw;
                        this.OnSignalToControlModule(StmCommandToControlModule.ActiveSensorMessageCode, this.CurrentDeviceParameters);
                        this.TMJInterruptRequired = true;

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Sensor);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles state change upon new control module state information.
        /// </summary>
        /// <param name="args">The new control module state event information</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            StmControlModuleState localControlModuleState = args.CurrentState;

            switch (localControlModuleState)
            {
                case StmControlModuleState.EmergencyStop:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2220, "StmControlModuleState is {0}", args.CurrentState);

                    // EmergencyStop is taken to the cancel state rather than the safe state, and
                    // it still flags the TMJ interrupt.
                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;

                        // Request transition to next state
                        this.StateManager.ReplaceActiveState(StmAcquisitionCancelMotionToReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.ControlModule);
                    }

                    break;

                case StmControlModuleState.UserActionPending:
                    StmUserAction localControlModuleAction = args.CurrentAction;
                    switch (localControlModuleAction)
                    {
                        case StmUserAction.RequestMTRCompleted:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2222, "CurrentAction is {0}", args.CurrentAction);

                            // The action is passed as the second value so that verification can
                            // match the UserActionPending and RequestMTRCompleted rule.
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                // Request transition to next state
                                this.StateManager.ReplaceActiveState(StmAcquisitionCancelMotionToReadyState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.ControlModule);
                            }

                            break;

                        default:
                            break;
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the state timer signal.
        /// </summary>
        /// <param name="args">State-dependent event argument for the state timer</param>
        protected override void OnStateTimer(object args)
        {
            // The timeout only acts if the system can change state. Otherwise the timer firing is
            // ignored and nothing is reported.
            if (this.VerifySystem())
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2230, "OnStateTimer is executing");

                // The length of the wait comes from the sensor preparation timeout in the
                // configuration, and the expiry is reported as an exposure sequence timeout.
                this.CurrentDeviceParameters.SensorMessageCode = MessageCode.ExposureSequenceTimeout;
                this.OnSignalToControlModule(StmCommandToControlModule.ActiveSensorMessageCode, this.CurrentDeviceParameters);
                this.TMJInterruptRequired = true;

                // Request transition to next state
                this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionMotionToReadyState.StateId, StmSignal.Own);
            }
        }
    }
}
