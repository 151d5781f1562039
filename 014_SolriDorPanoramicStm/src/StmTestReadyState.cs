/*
 * Runs the test-ready step of the panoramic state machine: on entry it reports the state to the
 * real-time side and starts heartbeat monitoring, then it reacts to real-time and control-module
 * signals by replacing the active state. Initialization, sensor and TMJ signals lead to the safe
 * state and set a flag that FinalizeState reads on exit to mark the sensor status unknown and
 * query the SLE state. Error, shutdown-request, exit-button and timer paths go to the test setup
 * state, mostly after sending an advisory built in one shared device-parameters field. Each
 * signal-driven transition is gated by UpdateVerifySystem, and VerifySystemCanChange lists the
 * signal states that count as reasons to leave.
 */
using System.Diagnostics;
using SolriDor.ProductPAN;



namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// State Machine state.
    /// </summary>
    public sealed class StmTestReadyState : StmBaseState
    {
        ///<summary>
        /// Initializes a new instance of the <see cref="StmTestReadyState"/> class.
        ///</summary>
        ///<param name="stateManager"></param>
        public StmTestReadyState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Starts the shared parameters from their reset values; nothing here resets them
            // again, so fields are only overwritten one by one and a later message still carries
            // values left by earlier ones.
            currentDeviceParameters.Reset();
        }

        /// <summary>
        /// Set on every path that moves to the safe state (real-time Initialized, the sensor and
        /// self-test states, the TMJ event) and read by FinalizeState.
        /// </summary>
        bool TMJInterruptRequired;
        /// <summary>
        /// A single parameter object reused for every advisory, exposure-time and user message this
        /// state sends to the control module.
        /// </summary>
        StmDeviceParameters currentDeviceParameters;

        /// <summary>
        /// Gets the state id of the state.
        /// </summary>
        public static StmDriverState StateId
        {
            get
            {
                return StmDriverState.TestReady;
            }
        }

        /// <summary>
        /// Timeout of the state.
        /// </summary>
        protected override  int StateTimeDelay
        {
            // Read from configuration on each access rather than cached.
            get { return PanoramicConfiguration.StmTestReadyStateProperties.StateTimeout; }
        }

        /// <summary>
        /// Performs any initialization for this applicaiton state.
        /// </summary>
        public override void InitializeState()
        {
            // Cleared on each entry so the flag reflects only the exit path taken during this
            // visit.
            TMJInterruptRequired = false;
            base.InitializeState();
            // Tells the real-time side the machine is now in TestReady, passing the acquisition
            // parameters of the last recorded system state.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            // Heartbeat monitoring is started here and resumed in FinalizeState on every exit.
            OnSignalToControlModule(StmCommandToControlModule.StartheartbeatMonitoring);

        }

        /// <summary>
        /// Provides final actions before leaving the state.
        /// </summary>
        public override void FinalizeState()
        {
            base.FinalizeState();
            OnSignalToControlModule(StmCommandToControlModule.ResumeHeartbeatMonitoring);
            // Only exits toward the safe state set the flag; the sensor status is then marked
            // unknown and the control module is asked for the SLE state so it is learned afresh.
            if (TMJInterruptRequired)
            {
                StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                OnSignalToControlModule(StmCommandToControlModule.QuerySleState);
            }
        }


        ///<summary>
        /// Verifies whether the system can change from this state.
        ///</summary>
        ///<returns></returns>
        protected override bool VerifySystemCanChange()
        {
            // Returns true when the last recorded system state holds one of the signals this state
            // acts on with a transition. This first group of twelve real-time states is exactly
            // the set routed to the safe state in OnSignalFromRealTime.
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.Initialized) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTest) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SleInitializing) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestComleteSensorRefresh) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SensorUpdate) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestCompleteSensorMissing) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestCompleteSensorSleInitializing) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestCompleteSensorUpdate) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestCompleteSensorFlushing) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfetestCompleteSensorExpired) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SelfTestCompleteSensorReady) ||
               (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SensorErrorResetRequired)
               )
            {
                return true;
            }

            // The TMJ event that OnSignalFromControlModule routes to the safe state.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TmjEvent)
            {
                return true;
            }

            // Error reset and shutdown request, both sent to test setup by the real-time handler.
            if(StateManager.LastSystemState.RealTimeState == StmRealTimeState.ErrorbuttonResetRequired ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ShutdownRequired)
            {
                return true;
            }

            // The exit button counts only together with the verify-system-switch action, matching
            // the inner check in the control-module handler.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ExitButton &&
                StateManager.LastSystemState.UserAction == StmUserAction.VerifySystemSwitch)
            {
                return true;
            }

            if(StateManager.LastSystemState.RealTimeState == StmRealTimeState.ShutdownInitiated)
            {
                return true;
            }
            // A reset-button press with sensor ready counts only while the last control-module
            // state is ExitButton; the real-time handler does not test the control-module state
            // itself.
            if(StateManager.LastSystemState.RealTimeState == StmRealTimeState.ResetButtonPressedSensorReady && StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ExitButton)
            {
                return true;
            }

            // Any other combination, RadiationApplication included, returns false.
            return false;
        }

        /// <summary>
        /// Handle any external signals
        /// </summary>
        /// <param name="args">Additional arguments</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Each branch logs, then calls UpdateVerifySystem with the signal source and state
            // code; only when it returns true is an advisory sent and the active state replaced,
            // naming this state as the one being left.
            switch (args.CurrentState)
            {
                case StmRealTimeState.Initialized:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2351, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // Set before ReplaceActiveState so it is already in place if FinalizeState
                        // runs as part of that switch; unlike the sensor cases below, no advisory
                        // is sent for Initialized.
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
                case StmRealTimeState.SleInitializing:
                case StmRealTimeState.SensorUpdate:
                case StmRealTimeState.SelfetestCompleteSensorExpired:
                case StmRealTimeState.SelfTestCompleteSensorMissing:
                case StmRealTimeState.SelfTestCompleteSensorSleInitializing:
                case StmRealTimeState.SelfTestCompleteSensorUpdate:
                case StmRealTimeState.SelfTestCompleteSensorFlushing:
                case StmRealTimeState.SelfTestCompleteSensorReady:
                case StmRealTimeState.SensorErrorResetRequired:
                case StmRealTimeState.SelfTestComleteSensorRefresh:
                case StmRealTimeState.SelfTest:
                    // Sensor and self-test states are logged as errors and tell the user about a
                    // sensor issue before moving to the safe state.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2352, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        currentDeviceParameters.RealTimeMessageCode = MessageCode.MessageSensorIssue;
                        OnSignalToControlModule(StmCommandToControlModule.UpdateUserAdvisories, currentDeviceParameters);
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.ErrorbuttonResetRequired:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2353, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        currentDeviceParameters.RealTimeMessageCode = MessageCode.DetectorFaultHaltSystem;
                        // The device error code from the real-time side is copied in so the halt
                        // advisory carries it; it also stays in the shared parameters for later
                        // messages.
                        currentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        OnSignalToControlModule(StmCommandToControlModule.UpdateUserAdvisories, currentDeviceParameters);
                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.ShutdownRequired:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2354, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // Like the error case this leads to test setup, but no new error code is
                        // copied, so any code stored earlier is still in the parameters sent.
                        currentDeviceParameters.RealTimeMessageCode = MessageCode.SensorResetFROMReady;
                        OnSignalToControlModule(StmCommandToControlModule.UpdateUserAdvisories, currentDeviceParameters);
                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
                case StmRealTimeState.ShutdownInitiated:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2355, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // An already initiated shutdown moves to column motion with no advisory.
                        StateManager.ReplaceActiveState(StmTestColumnMotionState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
                case StmRealTimeState.RadiationApplication:
                    // The exposure time is forwarded at once, and UpdateVerifySystem is called
                    // with false and its result ignored, so radiation never causes a transition
                    // from here.
                    currentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateExposureTime, currentDeviceParameters);
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;
                case StmRealTimeState.ResetButtonPressedSensorReady:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2356, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // VerifySystemCanChange accepts this signal only when the control-module
                        // state is ExitButton.
                        StateManager.ReplaceActiveState(StmTestState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
            }
        }
        /// <summary>
        /// Handle any external signals.
        /// </summary>
        /// <param name="args">Event Arguments.</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {}

        /// <summary>
        /// Handle any external signals
        /// </summary>
        /// <param name="args">Additional arguments</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Control-module states other than TmjEvent and ExitButton are ignored.
            switch (args.CurrentState)
            {
                case StmControlModuleState.TmjEvent:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2370, "StmControlModuleState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        // Same flag rule as the real-time safe-state path, so FinalizeState marks
                        // the sensor unknown and requeries the SLE state.
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;
                case StmControlModuleState.ExitButton:
                    // An exit button with any other action is dropped without logging.
                    if (args.CurrentAction == StmUserAction.VerifySystemSwitch)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2372, "CurrentAction is {0}", args.CurrentAction);
                        // Here the user action is passed as the second code, unlike the other
                        // calls, which pass zero.
                        if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                        {
                            StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handle any timer.
        /// </summary>
        /// <param name="args">Parameters associated with the event.</param>
        protected override void OnStateTimer(object args)
        {
            // Uses VerifySystem rather than UpdateVerifySystem; when it passes, the user is told
            // the system is resetting and the machine returns to test setup, marked as its own
            // signal rather than an external one.
            if(VerifySystem())
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2380, "OnStateTimer is executing");
                currentDeviceParameters.UserMessageCode = MessageCode.SystemResetting;
                OnSignalToControlModule(StmCommandToControlModule.InformUser, currentDeviceParameters);
                StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.Own);
            }
        }

    }
}
