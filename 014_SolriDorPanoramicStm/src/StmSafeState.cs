/*
 * Runs the Safe state of the panoramic state machine. On entry it tells the real-time unit the
 * state and acquisition parameters, commands the sensor to close and the control module to
 * initialize, and then reacts to status signals from those three devices. Each handler traces
 * state changes, updates the device status held by StmStateManager, posts messages to the control
 * module and asks UpdateVerifySystem whether the system may leave Safe. When that check passes,
 * the active state becomes acquisition setup if the sensor is Open, or test setup if it is Down.
 * Repeated transitional or error reports from the sensor lead to Close retries and finally a
 * malfunction.
 */
namespace SolriDor.Panoramic.Stm
{
    using System.Diagnostics;
    using SolriDor.ProductPAN;

    /// <summary>
    /// Objects in this class are designed to address the specifics of Safe state.
    /// </summary>
    public sealed class StmSafeState : StmBaseState
    {
        /// <summary>
        /// Counts sensor reports in Error, Closing, Warming, Opening or Cooling since the last
        /// reset. It is cleared by Open, Down, InitializeState and each time it passes
        /// sensorMaxIncorrectStates.
        /// </summary>
        private int sensorIncorrectStatesCounter;

        /// <summary>
        /// Threshold read from configuration in the constructor. A Close retry happens only when
        /// sensorIncorrectStatesCounter goes strictly above it.
        /// </summary>
        private int sensorMaxIncorrectStates;

        /// <summary>
        /// Number of Close retries sent to the sensor. Only Open, Down and InitializeState clear
        /// it, so retries add up across bursts of bad reports.
        /// </summary>
        private int sensorCloseCounter;

        /// <summary>
        /// Retry limit from SensorMaxResetAttempts. Once sensorCloseCounter goes above it, the
        /// sensor is marked Malfunction instead of being closed again.
        /// </summary>
        private int sensorMaxFixAttempts;

        /// <summary>
        /// Starts false on each entry to the state and becomes true on the first IDLE from real
        /// time. It makes the sensor Open command go out once per entry, and it gates ClearMessage
        /// before a state change.
        /// </summary>
        private bool RealTimeInitializingSignaled;

        /// <summary>
        /// Holds the message codes and device error code that are sent to the control module.
        /// Fields set for one message stay in place for later messages, because the value is reset
        /// only in the constructor.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;

        /// <summary>
        /// Gets StateId.
        /// </summary>
        public static StmDriverState StateId
        {
            // Passed as the source state to ReplaceActiveState and to the real-time unit in
            // InitializeState.
            get { return StmDriverState.Safe; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the StmSafeState class.
        /// </summary>
        /// <param name="stateManager">StateManager instance.</param>
        public StmSafeState(StmStateManager stateManager) :
            base(stateManager)
        {
            // Clears the message fields before any handler fills them. The two limits below come
            // from configuration once, when the state is built, not on each entry.
            this.CurrentDeviceParameters.Reset();
            this.sensorMaxFixAttempts = PanoramicConfiguration.StmSafeStateProperties.SensorMaxResetAttempts;
            this.sensorMaxIncorrectStates = PanoramicConfiguration.StmSafeStateProperties.SensorMaxIncorrectStates;
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// does various initializations when implemented by derrived class.
        /// </summary>
        public override void InitializeState()
        {
            // Counters and the IDLE flag are cleared before base.InitializeState and before the
            // commands below are sent. This way, replies to these commands are counted from zero
            // on every entry into Safe.
            sensorIncorrectStatesCounter = 0;
            sensorCloseCounter = 0;
            RealTimeInitializingSignaled = false;
            base.InitializeState();
            // Sends the state id and the last acquisition parameters to real time, and then
            // commands the sensor to Close and the control module to Init. The sensor is opened
            // later, on the first IDLE from real time.
            this.OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            this.OnSignalToSensor(StmCommandToSensor.Close);
            this.OnSignalToControlModule(StmCommandToControlModule.Init);
        }

        /// <summary>
        /// Determines if all slave modules are in the state required, when implemented by derived class.
        /// </summary>
        /// <returns>True if operation is verified accomplished, otherwise false.</returns>
        protected override bool VerifySystemCanChange()
        {
            // First case: all three devices are Present, real time reports one of six settled
            // states, the sensor is Open and the control module is Init_Done. This is the path
            // toward acquisition setup.
            if ((this.StateManager.CurrentRealTime == StmRealTimeStatus.Present) &&
                (this.StateManager.CurrentSensor == StmSensorStatus.Present) &&
                (this.StateManager.CurrentControlModule == StmControlModuleStatus.Present))
            {
                // These are the same six real-time states after which the signal handlers below
                // try a state change: the four error states, STANDBY and SW_READY.
                if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.RF_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SAFETY_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SOFTWARE_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.STANDBY) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SW_READY) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.TUBE_VOLTAGE_ERR))

                {
                    if ((StateManager.LastSystemState.SensorState == StmSensorState.Open) &&
                         (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Init_Done))
                    {
                        return true;
                    }
                }
            }

            // Second case: the sensor status is None rather than Present, which is what the Down
            // handler sets. The sensor must then report Down, which leads toward test setup.
            if ((this.StateManager.CurrentRealTime == StmRealTimeStatus.Present) &&
                (this.StateManager.CurrentSensor == StmSensorStatus.None) &&
                (this.StateManager.CurrentControlModule == StmControlModuleStatus.Present))
            {
                if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.RF_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SAFETY_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SOFTWARE_ERR) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.STANDBY) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SW_READY) ||
                     (StateManager.LastSystemState.RealTimeState == StmRealTimeState.TUBE_VOLTAGE_ERR))

                {
                    if ((StateManager.LastSystemState.SensorState == StmSensorState.Down) &&
                         (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Init_Done))
                    {
                        return true;
                    }
                }
            }

            // Any other combination, including any Unknown or Malfunction status, keeps the system
            // in Safe.
            return false;
        }

        /// <summary>
        /// Handles signals from real time.
        /// </summary>
        /// <param name="args">Event data.</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Cases that end in break fall through to the four-argument UpdateVerifySystem at the
            // end. Cases that end in return skip it, because they have already called
            // UpdateVerifySystem themselves or, in the default case, report nothing.
            switch (args.CurrentState)
            {
                case StmRealTimeState.IDLE:
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2802, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    // The first IDLE after entry opens the sensor, which was closed in
                    // InitializeState. Later IDLE signals do not send Open again.
                    if (!this.RealTimeInitializingSignaled)
                    {
                        this.RealTimeInitializingSignaled = true;
                        this.OnSignalToSensor(StmCommandToSensor.Open);
                    }

                    // With no error, the real-time status is set to Unknown and not Present, so
                    // IDLE alone never meets VerifySystemCanChange. The error message below is
                    // sent only when UpdateRealTimeStatus(Malfunction) returns true.
                    if (args.CurrentParameters.DeviceErrorCode == RealTimeError.NoError)
                    {
                        StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Unknown);
                    }
                    else if (StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Malfunction))
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 
                            2803, 
                            "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                            args.CurrentState,
                            args.CurrentParameters.SystemErrorCode,
                            args.CurrentParameters.SubSystemErrorCode);
                        // Fills the shared parameters with a real-time error code and the reported
                        // device error, then sends them to the control module for display.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.REAL_TIME_ERROR;
                        this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.OnSignalToControlModule(StmCommandToControlModule.SetRealTimeMessage, 
                            this.CurrentDeviceParameters);

                    }

                    break;

                case StmRealTimeState.SW_READY:
                    // The real-time parameters are stored only when SW_READY differs from the
                    // recorded last state, so repeated SW_READY signals keep the first snapshot.
                    if (this.StateManager.LastSystemState.RealTimeState != StmRealTimeState.SW_READY)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2804, "StmRealTimeState is {0}", args.CurrentState);
                        this.StateManager.LastSystemState.RealTimeParameters = args.CurrentParameters.CurrentRealTimeParameters;
                    }

                    this.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Present);
                    // Only when the two-argument check passes does the state change. The message
                    // shown by the control module is cleared only if IDLE was seen in this entry,
                    // and the next state is chosen from the last sensor state. If the sensor is
                    // neither Open nor Down, nothing changes.
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        if (this.RealTimeInitializingSignaled)
                        {
                            this.OnSignalToControlModule(StmCommandToControlModule.ClearMessage);
                        }

                        if (this.StateManager.LastSystemState.SensorState == StmSensorState.Open)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                        else if (this.StateManager.LastSystemState.SensorState == StmSensorState.Down)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }

                    return;

                // Real-time error states follow the same transition path as SW_READY, but they do
                // not clear the control module message or store parameters.
                case StmRealTimeState.SOFTWARE_ERR:
                case StmRealTimeState.RF_ERR:
                case StmRealTimeState.SAFETY_ERR:
                case StmRealTimeState.TUBE_VOLTAGE_ERR:
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2805, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    this.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Present);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        if (this.StateManager.LastSystemState.SensorState == StmSensorState.Open)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                        else if (this.StateManager.LastSystemState.SensorState == StmSensorState.Down)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }

                    return;

                case StmRealTimeState.STANDBY:
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2807, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Present);
                    // A STANDBY that follows an AEC or X-ray state is treated as an interruption
                    // and not as a settled state. It is traced with error codes, it may post a
                    // REAL_TIME_ERROR message, and it returns without trying a state change.
                    if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.AEC_ACQ_DONE) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.AEC_ABORTED) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.XRAYS_OFF) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.INTEG_XRAYS_ON) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.AEC_READY) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.AEC_ACQ_STARTED) ||
                        (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.AEC_PULSEPRODED))
                    {
                        {
                            StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information,
                            2808,
                            "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                            args.CurrentState,
                            args.CurrentParameters.SystemErrorCode,
                            args.CurrentParameters.SubSystemErrorCode);

                            // The four-argument form with 0 and false is the same call that the
                            // handlers make at their end for plain recording. Here its result
                            // decides whether the error message is sent.
                            if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                            {
                                this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.REAL_TIME_ERROR;
                                this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                                this.OnSignalToControlModule(StmCommandToControlModule.SetRealTimeMessage,
                                    this.CurrentDeviceParameters);
                            }

                            return;
                        }
                    }

                    // A STANDBY after any other state counts as settled and uses the same Open or
                    // Down transition as SW_READY.
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        if (this.StateManager.LastSystemState.SensorState == StmSensorState.Open)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                        else if (this.StateManager.LastSystemState.SensorState == StmSensorState.Down)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                        }
                    }

                    return;

                // Acquisition, X-ray, RESET and GENERATOR states are only traced. They reach the
                // final UpdateVerifySystem without changing any device status.
                case StmRealTimeState.AEC_READY:
                case StmRealTimeState.AEC_ACQ_DONE:
                case StmRealTimeState.AEC_ABORTED:
                case StmRealTimeState.INTEG_XRAYS_ON:
                case StmRealTimeState.XRAYS_OFF:
                case StmRealTimeState.AEC_ACQ_STARTED:
                case StmRealTimeState.AEC_PULSEPRODED:
                case StmRealTimeState.RESET:
                case StmRealTimeState.GENERATOR:
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2809, "StmRealTimeState is {0}", args.CurrentState);
                    }
                    
                    break;

                case StmRealTimeState.APP_NOT_RUNNING:
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2801, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    // APP_NOT_RUNNING sets the real-time status to None. A REAL_TIME_TIMEOUT
                    // message is sent only when UpdateRealTimeStatus returns true.
                    if (this.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.None))
                    {
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.REAL_TIME_TIMEOUT;
                        this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.OnSignalToControlModule(StmCommandToControlModule.SetRealTimeMessage, 
                            this.CurrentDeviceParameters);
                    }

                    break;

                default:
                    // An unlisted state sets the status to Unknown and returns before the final
                    // UpdateVerifySystem.
                    this.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Unknown);
                    return;
            }

            // Calls the base implementation directly, while the control module handler calls
            // UpdateVerifySystem through this.
            base.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
        }

        /// <summary>
        /// Handles signals from Sensor.
        /// </summary>
        /// <param name="args">Event data.</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmSensorState.Down:
                    if (this.StateManager.LastSystemState.SensorState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2811, "StmSensorState is {0}", args.CurrentState);
                    }
                    
                    // A stable Down or Open report ends any run of bad reports, so both counters
                    // go back to zero and the next fault starts a fresh retry sequence.
                    this.sensorIncorrectStatesCounter = 0;
                    this.sensorCloseCounter = 0;

                    // Down maps to the None status, which is what the second case of
                    // VerifySystemCanChange requires. SENSOR_ERROR is posted only when
                    // UpdateSensorStatus returns true.
                    if (this.StateManager.UpdateSensorStatus(StmSensorStatus.None))
                    {
                        this.CurrentDeviceParameters.SensorMessageCode = MessageCode.SENSOR_ERROR;
                        this.OnSignalToControlModule(StmCommandToControlModule.SetSensorMessage, 
                            this.CurrentDeviceParameters);
                    }

                    break;

                case StmSensorState.Open:  // Make sure "current sensor" is reading Present 
                    if (this.StateManager.LastSystemState.SensorState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2812, "StmSensorState is {0}", args.CurrentState);
                    }

                    this.sensorIncorrectStatesCounter = 0;
                    this.sensorCloseCounter = 0;

                    // Open maps to the Present status. SENSOR_WARMUP_START is posted only when
                    // UpdateSensorStatus returns true.
                    if (StateManager.UpdateSensorStatus(StmSensorStatus.Present))
                    {
                        this.CurrentDeviceParameters.SensorMessageCode = MessageCode.SENSOR_WARMUP_START;
                        this.OnSignalToControlModule(StmCommandToControlModule.SetSensorMessage, 
                            this.CurrentDeviceParameters);
                    }

                    break;

                case StmSensorState.Error:
                case StmSensorState.Closing:
                case StmSensorState.Warming:
                case StmSensorState.Opening:
                case StmSensorState.Cooling:  // Inc Sensor Incorrect_Error_Counter and if it is > then a Threshold send Sensor Close
                    if (this.StateManager.LastSystemState.SensorState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2813, "StmSensorState is {0}", args.CurrentState);
                    }

                    // After the sensor is marked Malfunction, bad reports are no longer counted,
                    // so no more Close retries are sent.
                    if (this.StateManager.CurrentSensor != StmSensorStatus.Malfunction) 
                    {
                        this.sensorIncorrectStatesCounter++;
                        // Worked example with a limit of 3 incorrect states and 2 fix attempts:
                        // the 4th bad report sends Close and resets the count. The 8th sends a
                        // second Close. On the 12th, sensorCloseCounter reaches 3, which is more
                        // than 2, so the sensor is marked Malfunction and SENSOR_MALFUNCTION is
                        // posted. A limit of 0 triggers this on every bad report.
                        if (this.sensorIncorrectStatesCounter > this.sensorMaxIncorrectStates)  
                        {
                            this.sensorCloseCounter++;
                            if (this.sensorCloseCounter > this.sensorMaxFixAttempts)  
                            {
                                StmStateManager.StmTraceSource.TraceEvent(
                                    TraceEventType.Warning, 2815, "Malfunction! StmSensorState is {0}", args.CurrentState);
                                this.StateManager.UpdateSensorStatus(StmSensorStatus.Malfunction);
                                this.CurrentDeviceParameters.SensorMessageCode = MessageCode.SENSOR_MALFUNCTION;
                                this.OnSignalToControlModule(StmCommandToControlModule.SetSensorMessage, 
                                    this.CurrentDeviceParameters);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(
                                    TraceEventType.Information, 2816, "Signal <Close> to Sensor. StmSensorState is {0}", args.CurrentState);
                                this.OnSignalToSensor(StmCommandToSensor.Close);
                            }

                            // The count restarts after every threshold crossing, whether it led to
                            // a retry or to a malfunction.
                            this.sensorIncorrectStatesCounter = 0;
                        }
                    }

                    break;

                default:
                    // An unlisted sensor state sets the status to Unknown and returns without the
                    // final UpdateVerifySystem.
                    this.StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                    return;
            }

            // Records the sensor state through the base implementation without trying a state
            // change. This handler never calls ReplaceActiveState itself.
            base.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
        }

        /// <summary>
        /// Handles signals from the control module.
        /// </summary>
        /// <param name="args">Event data.</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.Startup:
                    if (this.StateManager.LastSystemState.ControlModuleState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Warning, 2820, "StmControlModuleState is {0}", args.CurrentState);
                    }

                    // A Startup report sets the control module status to None, which fails
                    // VerifySystemCanChange until Init_Done arrives.
                    StateManager.UpdateControlModuleStatus(StmControlModuleStatus.None);
                    break;

                case StmControlModuleState.Init_Done:
                    if (this.StateManager.LastSystemState.ControlModuleState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2821, "StmControlModuleState is {0}", args.CurrentState);
                    }

                    // When UpdateControlModuleStatus(Present) returns true, the real-time and
                    // sensor statuses are set back to Unknown. Those devices must then report
                    // again before VerifySystemCanChange can pass.
                    if (this.StateManager.UpdateControlModuleStatus(StmControlModuleStatus.Present))
                    {
                        this.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Unknown);
                        this.StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                    }

                    // The acquisition parameters from the control module are stored only when the
                    // four-argument UpdateVerifySystem returns true. InitializeState sends these
                    // stored parameters to real time on the next entry.
                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false))
                    {
                        StateManager.LastSystemState.AcquisitionParameters = args.CurrentParameters;
                    }

                    // The two-argument check decides the state change, the same way as in the
                    // real-time handler. The source signal passed is ControlModule.
                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState))
                    {
                        if (this.RealTimeInitializingSignaled)
                        {
                            this.OnSignalToControlModule(StmCommandToControlModule.ClearMessage);
                        }

                        if (this.StateManager.LastSystemState.SensorState == StmSensorState.Open)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmAcquisitionSetupState.StateId, StateId, StmSignal.ControlModule);
                        }
                        else if (this.StateManager.LastSystemState.SensorState == StmSensorState.Down)
                        {
                            this.StateManager.ReplaceActiveState(
                                StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
                        }
                    }

                    return;

                // Any other known control module state gets a new Init command. This repeats on
                // every such report until Init_Done arrives.
                case StmControlModuleState.Boot:
                case StmControlModuleState.Running:
                case StmControlModuleState.Init_Error:
                case StmControlModuleState.Init_Idle:
                case StmControlModuleState.Init:
                    if (this.StateManager.LastSystemState.ControlModuleState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Warning, 2823, "StmControlModuleState is {0}", args.CurrentState);
                    }

                    this.OnSignalToControlModule(StmCommandToControlModule.Init);
                    break;

                default:
                    // An unlisted control module state sets the status to Unknown and returns
                    // without the final UpdateVerifySystem.
                    this.StateManager.UpdateControlModuleStatus(StmControlModuleStatus.Unknown);
                    return;
            }

            // Records the control module state without trying a state change.
            this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
        }

        /// <summary>
        /// Called when StateTimer times out.
        /// </summary>
        /// <param name="args">State object.</param>
        protected override void OnStateTimer(object args)
        {
        }

        #endregion Protected Methods
    }
}
