/*
 * Drives the acquisition step in which the motion to the entry/exit position is under way, and
 * decides from device signals where the state machine goes next. On entry it resets its two flags,
 * starts feedback monitoring on the Control Module and puts the Sensor on standby. The RealTime,
 * Sensor and Control Module handlers each log the signal, pass it to UpdateVerifySystem and, only
 * when that returns true, send a message code or command and ask the state manager to replace this
 * state with the safe, setup or motion-to-ready state. The two flags set by the handlers then
 * decide in FinalizeState whether monitoring is stopped and whether the Sensor and Control Module
 * are deactivated.
 */
namespace SolriDor.Panoramic.Stm
{
    using SolriDor.ProductPAN;

    /// <summary>Represents the StmAcquisitionMotionToEntryExitState object.</summary>
    public sealed class StmAcquisitionMotionToEntryExitState : StmBaseState
    {
        /// <summary>Indicates whether the RealTime signaled the move to the ready position.</summary>
        private bool RealTimeMoveToReadySignaled;

        /// <summary>Indicates whether the devices must be interrupted when the state ends.</summary>
        private bool TMJInterruptRequired;

        /// <summary>The device parameters sent to the Control Module.</summary>
        private StmDeviceParameters CurrentDeviceParameters;

         /// <summary>Gets the state identifier.</summary>
        public static StmDriverState StateId
        {
           get
            {
               // Handlers pass this identifier as the second argument to ReplaceActiveState,
               // naming this state as the one being replaced.
               return StmDriverState.AcquisitionMotionToEntryExit;
            }
        }

        #region STM module constructor

        /// <summary>Initializes a new instance of the <see cref="StmAcquisitionMotionToEntryExitState "/> class.</summary>
        /// <param name="stateManager">The reference of state manager.</param>
        public StmAcquisitionMotionToEntryExitState(StmStateManager stateManager)
           : base(stateManager)
        {
            // Reset runs only here, not in InitializeState; each handler instead assigns the
            // message code it sends just before sending the parameters.
            this.CurrentDeviceParameters.Reset();
        }

        #endregion

        #region StmBaseState member methods

        /// <summary>Provides the initializes before the state.</summary>
        public override void InitializeState()
        {
            // Both flags are cleared on every entry so that a value from an earlier activation
            // can't change what FinalizeState does for this one.
            this.RealTimeMoveToReadySignaled = false;
            this.TMJInterruptRequired = false;

            base.InitializeState();

            // Activate the FeedbackMonitor driver to start monitoring.
            this.OnSignalToControlModule(StmCommandToControlModule.ActivateFeedbackMonitor);

            // Put the Sensor on standby.
            this.OnSignalToSensor(StmCommandToSensor.Standby);
        }

        /// <summary>Provides the finalization after the state.</summary>
        public override void FinalizeState()
        {
            // The base finalization runs first, and the device commands that depend on this
            // state's flags follow it.
            base.FinalizeState();

            // Monitoring stays on only when the MoveToReadyStart transition to the motion-to-ready
            // state happened; every other way out of this state stops it here.
            if (!this.RealTimeMoveToReadySignaled)
            {
                // Deactivate the FeedbackMonitor driver to stop monitoring.
                this.OnSignalToControlModule(StmCommandToControlModule.DeactivateFeedbackMonitor);
            }

            // Only the handlers that request the safe state set this flag, so only that exit also
            // deactivates the Sensor and the Control Module; exits to the setup state leave both
            // devices as they are.
            if (this.TMJInterruptRequired)
            {
                // Deactivate the Sensor.
                this.OnSignalToSensor(StmCommandToSensor.Deactivate);

                // Deactivate the ControlModule.
                this.OnSignalToControlModule(StmCommandToControlModule.DeactivateControlModule);
            }
        }

        /// <summary>
        /// Provides the system capability to determine if the specified state can accept an event and become
        /// the active state.
        /// </summary>
        /// <returns>
        /// Returns true if the state is ready to accept the event. Otherwise, the method returns false.
        /// </returns>
        protected override bool VerifySystemCanChange()
        {
            // From Realtime.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Disabled ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SampleDataStart ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SampleDataStop ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExistsWater ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitingBlocked ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitingBlockedFinished ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitingComplete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitingCompleteError ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitingStop)
            {
                // These RealTime states match the cases in OnSignalFromRealTime that log the
                // signal and move to the safe or setup state.
                return true;
            }

            // From Sensor.
            if (StateManager.LastSystemState.SensorState == StmSensorState.Disabled ||
                StateManager.LastSystemState.SensorState == StmSensorState.SystemError ||
                StateManager.LastSystemState.SensorState == StmSensorState.ExposureStarted1 ||
                StateManager.LastSystemState.SensorState == StmSensorState.ExposureStarted2 ||
                StateManager.LastSystemState.SensorState == StmSensorState.ExposureComplete ||
                StateManager.LastSystemState.SensorState == StmSensorState.ExposureStop)
            {
                // These Sensor states are the failure and unexpected-exposure states that
                // OnSignalFromSensor turns into a transition.
                return true;
            }

            // From Control Module.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Disabled)
            {
                return true;
            }

            // From Realtime, Sensor or Control Module.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExposureCompleteError ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.HardwareError)
            {
                return true;
            }

            if (StateManager.LastSystemState.SensorState == StmSensorState.ExposureError)
            {
                return true;
            }

            // Check more with the Entry move to Ready.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EntryMoveToReadyStart ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.EntryMoveToReadyStop ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.EntryMoveToReadyBackAndForthStart)
            {
                if (StateManager.LastSystemState.SensorState == StmSensorState.Ready &&
                    StateManager.LastSystemState.ControlModuleState == StmControlModuleState.UserActionReceived &&
                    StateManager.LastSystemState.UserAction == StmUserAction.ExitCommand)
                {
                    return true;
                }
            }

            // Check more with the Opening Stabilize.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.OpeningStabilizeStart ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.OpeningStabilizeStop)
            {
                return true;
            }

            // Check more with the move to Ready.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.MoveToReadyStart &&
                StateManager.LastSystemState.SensorState == StmSensorState.Ready &&
                StateManager.LastSystemState.ControlModuleState == StmControlModuleState.UserActionReceived)
            {
                return true;
            }

            // Default deny.
            return false;
        }

        #endregion

        #region Signal handling implementation

        /// <summary>Provides the processing to handle the signal on the RealTime events.</summary>
        /// <param name="args">The argument.</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // RealTime states that aren't listed fall through the switch and are ignored without
            // logging or any transition.
            switch (args.CurrentState)
            {
                case StmRealTimeState.Disabled:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning, 
                        3201, 
                        "StmRealTimeState is {0}", 
                        args.CurrentState);
                    // The transition happens only when UpdateVerifySystem returns true; a disabled
                    // RealTime goes straight to the safe state and sends no message code.
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // The flag is set before the replacement request, so FinalizeState sees it
                        // whenever it runs after this point and deactivates the devices.
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                // Sampling, water and exiting states are unexpected in this state: each is logged
                // at Error level, the tube head is told the exposure was canceled, and the machine
                // goes to the safe state.
                case StmRealTimeState.SampleDataStart:
                case StmRealTimeState.SampleDataStop:
                case StmRealTimeState.ExistsWater:
                case StmRealTimeState.ExitingBlocked:
                case StmRealTimeState.ExitingBlockedFinished:
                case StmRealTimeState.ExitingComplete:
                case StmRealTimeState.ExitingCompleteError:
                case StmRealTimeState.ExitingStop:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        3202, 
                        "StmRealTimeState is {0}", 
                        args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // The code is written into the shared parameters first, because
                        // SendTubeHeadMessageCode takes the whole parameter set and reads
                        // RealTimeMessageCode from it.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.TubeheadNotReadyExposureCanceled;
                        this.OnSignalToControlModule(
                            StmCommandToControlModule.SendTubeHeadMessageCode, this.CurrentDeviceParameters);

                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                // A completed exposure with an error returns to the setup state without the
                // interrupt flag, so FinalizeState stops monitoring but doesn't deactivate the
                // Sensor or Control Module.
                case StmRealTimeState.ExposureCompleteError:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Information, 
                        3203, 
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", 
                        args.CurrentState, 
                        args.CurrentParameters.SystemErrorCode, 
                        args.CurrentParameters.SubSystemErrorCode);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.TubeheadErrorExposureCanceled;
                        // The device error code from the RealTime parameters is copied alongside
                        // the message code, so the Control Module receives both in one send.
                        this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.OnSignalToControlModule(
                            StmCommandToControlModule.SendTubeHeadMessageCode, this.CurrentDeviceParameters);
                        this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                // A repeated EntryMoveToReadyStart is only recorded; the comparison uses
                // LastSystemState before this signal is passed to UpdateVerifySystem, so it reads
                // the previously recorded RealTime state.
                case StmRealTimeState.EntryMoveToReadyStart:
                    if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.EntryMoveToReadyStart)
                    {
                        // The final argument is false here and the result is discarded, so this
                        // call never triggers a transition.
                        this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Error, 
                            3204, 
                            "StmRealTimeState is {0}", 
                            args.CurrentState);
                        // The out-of-order start is recorded as StmRealTimeState.Error rather than
                        // as the state that arrived, so verification is done against an error.
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Error, 0, true))
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.TubeheadNotReadyExposureCanceled;
                            this.OnSignalToControlModule(
                                StmCommandToControlModule.SendTubeHeadMessageCode, this.CurrentDeviceParameters);

                            this.TMJInterruptRequired = true;
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    
                    break;
                // A hardware error sends a software-error message, then deactivates the device via
                // DeactivatePan01, and goes to setup; the interrupt flag stays false, so
                // FinalizeState still doesn't deactivate the Sensor or Control Module.
                case StmRealTimeState.HardwareError:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Information, 
                        3205, 
                        "StmRealTimeState is {0}", 
                        args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SoftwareErrorExposureCanceled;
                        this.OnSignalToControlModule(
                            StmCommandToControlModule.SendTubeHeadMessageCode, this.CurrentDeviceParameters);
                        this.OnSignalToControlModule(StmCommandToControlModule.DeactivatePan01);
                        this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                // Starting the opening stabilize opens the integrated blade and leaves for the
                // setup state; the stop case below mirrors it by stopping the blade.
                case StmRealTimeState.OpeningStabilizeStart:
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.OnSignalToControlModule(
                            StmCommandToControlModule.OpenIntegratedBladeUsingOpeningStabilize);
                        this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                case StmRealTimeState.OpeningStabilizeStop:
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.OnSignalToControlModule(StmCommandToControlModule.StopIntegratedBlade);
                        this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.RealTime);
                    }

                    break;
                // MoveToReadyStart is accepted only when the previous RealTime state was
                // EntryMoveToReadyStart. For example, previous EntryMoveToReadyStart leads to the
                // motion-to-ready state, while previous OpeningStabilizeStop is logged, reported
                // as Error and leads to the safe state.
                case StmRealTimeState.MoveToReadyStart:
                    if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.EntryMoveToReadyStart)
                    {
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // Setting this flag keeps the FeedbackMonitor running in
                            // FinalizeState, so monitoring continues into the motion-to-ready
                            // state.
                            this.RealTimeMoveToReadySignaled = true;
                            // The segment delay is stored in the state manager's shared
                            // acquisition parameters before the replacement request, so it is
                            // already there for the next state.
                            this.StateManager.LastSystemState.AcquisitionParameters.SegmentDelayTime =
                                args.CurrentParameters.SegmentDelayTime;
                            this.StateManager.ReplaceActiveState(
                                StmAcquisitionMotionToReadyState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Error, 
                            3206, 
                            "StmRealTimeState is {0}", 
                            args.CurrentState);
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Error, 0, true))
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.TubeheadNotReadyExposureCanceled;
                            this.OnSignalToControlModule(
                                StmCommandToControlModule.SendTubeHeadMessageCode, this.CurrentDeviceParameters);

                            this.TMJInterruptRequired = true;
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }

                    break;
                // These progress states are only recorded, with the result discarded, and don't
                // move the state machine.
                case StmRealTimeState.EntryMoveToReadyStop:
                case StmRealTimeState.EntryMoveToReadyBackAndForthStart:
                    this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;
            }
        }

        /// <summary>Provides the processing to handle the signal on the Sensor events.</summary>
        /// <param name="args">The argument.</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // Sensor states that aren't listed are ignored.
            switch (args.CurrentState)
            {
                // A disabled Sensor or a Sensor system error goes to the safe state with the
                // interrupt flag set and no message code.
                case StmSensorState.Disabled:
                case StmSensorState.SystemError:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning, 
                        3210, 
                        "StmSensorState is {0}", 
                        args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }

                    break;
                case StmSensorState.ExposureError:
                    // Only the three listed exposure errors are handled; any other error for this
                    // state is ignored without logging.
                    switch (args.CurrentError)
                    {
                        case StmSensorError.ExposureErrorCollimationFieldLampBurnoutError:
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information, 
                                3215, 
                                "StmSensorState is {0}. CurrentError is {1}", 
                                args.CurrentState, 
                                args.CurrentError);
                            // A lamp burnout isn't passed to UpdateVerifySystem and doesn't change
                            // the state; it only tells the RealTime to stop the opening stabilize,
                            // using the current shared acquisition parameters.
                            this.OnSignalToRealTime(
                                StmDriverState.AcquisitionOpeningStabilizeStop, 
                                this.StateManager.LastSystemState.AcquisitionParameters);
                            break;
                        case StmSensorError.ExposureErrorCassetteSizeChanged:
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information, 
                                3211, 
                                "StmSensorState is {0}. CurrentError is {1}", 
                                args.CurrentState, 
                                args.CurrentError);
                            // A cassette size change sends its message code through the common
                            // channel and returns to setup without setting the interrupt flag.
                            if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                            {
                                // Sensor problems fill SensorMessageCode and use
                                // SendCommonPanAndRealTimeMessageCode, whereas RealTime problems
                                // fill RealTimeMessageCode and use SendTubeHeadMessageCode.
                                this.CurrentDeviceParameters.SensorMessageCode = MessageCode.UnableToDetectSizeOfCasette;
                                this.OnSignalToControlModule(
                                    StmCommandToControlModule.SendCommonPanAndRealTimeMessageCode, this.CurrentDeviceParameters);
                                this.StateManager.ReplaceActiveState(
                                    StmAcquisitionSetupState.StateId, StateId, StmSignal.Sensor);
                            }

                            break;
                        case StmSensorError.ExposureErrorExposureInterrupted:
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information, 
                                3212, 
                                "StmSensorState is {0}. CurrentError is {1}", 
                                args.CurrentState, 
                                args.CurrentError);
                            // An interrupted exposure is handled the same way as the cassette case
                            // but reports the exposure as canceled by a Sensor error.
                            if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                            {
                                this.CurrentDeviceParameters.SensorMessageCode = MessageCode.SensorErrorExposureCanceled;
                                this.OnSignalToControlModule(
                                    StmCommandToControlModule.SendCommonPanAndRealTimeMessageCode, this.CurrentDeviceParameters);
                                this.StateManager.ReplaceActiveState(
                                    StmAcquisitionSetupState.StateId, StateId, StmSignal.Sensor);
                            }

                            break;
                    }

                    break;
                // Any exposure activity reported while the motion to entry/exit is running is
                // logged at Error level, reported as an interrupted exposure, and sends the
                // machine to the safe state with the interrupt flag set.
                case StmSensorState.ExposureStarted1:
                case StmSensorState.ExposureStarted2:
                case StmSensorState.ExposureComplete:
                case StmSensorState.ExposureStop:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        3214, 
                        "StmSensorState is {0}", 
                        args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        this.CurrentDeviceParameters.SensorMessageCode = MessageCode.OcclusionInterruptedExposure;
                        this.OnSignalToControlModule(
                            StmCommandToControlModule.SendCommonPanAndRealTimeMessageCode, this.CurrentDeviceParameters);
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }

                    break;
                case StmSensorState.Ready:
                    // A Ready Sensor is only recorded; this is the Sensor state that
                    // VerifySystemCanChange requires for the move-to-ready and exit checks.
                    this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);

                    break;
            }
        }

        /// <summary>Provides the processing to handle the signal on the Control Module events.</summary>
        /// <param name="args">The argument.</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Control Module states other than the three listed are ignored.
            switch (args.CurrentState)
            {
                case StmControlModuleState.Disabled:
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Warning, 
                        3220, 
                        "StmControlModuleState is {0}", 
                        args.CurrentState);
                    // A disabled Control Module goes to the safe state with the interrupt flag
                    // set, so FinalizeState also sends DeactivateControlModule.
                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }

                    break;
                case StmControlModuleState.EntryReady:
                    // EntryReady is only logged at Error level and causes no transition.
                    StmStateManager.StmTraceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        3221, 
                        "StmControlModuleState is {0}", 
                        args.CurrentState);

                    break;
                case StmControlModuleState.UserActionReceived:
                    // Only the exit command is acted on; any other user action received in this
                    // state is ignored.
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.ExitCommand:
                            StmStateManager.StmTraceSource.TraceEvent(
                                System.Diagnostics.TraceEventType.Information, 
                                3222, 
                                "CurrentAction is {0}", 
                                args.CurrentAction);
                            // The user action goes to UpdateVerifySystem as the third argument,
                            // which every other call passes as 0; the exit returns to setup
                            // without the interrupt flag.
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StateId, StmSignal.ControlModule);
                            }

                            break;
                    }

                    break;
            }
        }

        #endregion

        /// <summary>
        /// This state never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }
    }
}
