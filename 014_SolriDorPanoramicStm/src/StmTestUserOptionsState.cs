/*
 * Runs the test-user-options step of a state machine that reacts to signals from a real-time unit,
 * a control module and a sensor. On entry it tells the real-time side which state is active and
 * sends the control module a start or an initialize command, chosen from the last real-time state.
 * The two signal handlers then either just record an incoming state with UpdateVerifySystem or,
 * when that call returns true, hand control to the safe, test-setup or maintenance state through
 * ReplaceActiveState. VerifySystemCanChange lists the state and action combinations under which a
 * change is allowed. Sensor signals and the state timer are ignored here.
 */
#region Usings
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;
#endregion

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmTestUserOptionsState : StmBaseState
    {
        #region Fields
        /// <summary>
        /// Shared by both signal handlers, which fill in RealTimeMessageCode or UserMessageCode
        /// before passing it to the control module. It is reset only in the constructor, so a code
        /// set by one handler is still present in the parameters that later handlers send.
        /// </summary>
        private ProductPAN.StmDeviceParameters CurrentDeviceParameters;
        #endregion
        
        #region Constructors
        #endregion

        #region Methods
        #region Public Methods
        #region Properties
        /// <summary>
        /// Passed to OnSignalToRealTime on entry and given as this state's own id, the second
        /// argument, in every ReplaceActiveState call.
        /// </summary>
        public static StmDriverState StateId
        {
            get { return StmDriverState.TestUserOptions; }
        }
        #endregion

        public StmTestUserOptionsState(StmStateManager stateManager)
            : base(stateManager)
        { 
            // Puts the parameters in a known state before any handler writes message codes into
            // them.
            CurrentDeviceParameters.Reset();
        }

        public override void InitializeState()
        {
            base.InitializeState();
            // The real-time side is told about this state, with the last acquisition parameters,
            // before the control module gets its command.
            OnSignalToRealTime(StateId, this.StateManager.LastSystemState.AcquisitionParameters);
            // If the real-time unit is already in ReadySafe or RequestRetractedWaitForButtonPress,
            // the control module is told to start at once. Any other last state gets the
            // initialize command instead.
            if 
                (
                    (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RequestRetractedWaitForButtonPress) ||
                    (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ReadySafe)
                )
            {
                OnSignalToControlModule(StmCommandToControlModule.StartTestUserOptions);                
            }
            else
            {
                OnSignalToControlModule(StmCommandToControlModule.InitializeTestUserOptions);
            }
            // The sensor status is set to Unknown on every entry, because this state handles no
            // sensor signals that could update it.
            StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);

        }

        #endregion
        
        #region Protected Methods
        /// <summary>
        /// Returns true when any of four conditions holds: the last real-time state is in the
        /// listed set, the control module reports TestUserOptionsComplete, it is executing
        /// Command15, or it is executing Command100 or CommandCue12V while the real-time state is
        /// ReadySafe. For example, RequestRetractedWaitForButtonPress with Command100 gives false,
        /// but ReadySafe with Command100 gives true.
        /// </summary>
        protected override bool VerifySystemCanChange()
        {
            // This set matches the real-time states that OnSignalFromRealTime passes with the
            // transition flag set. It includes Completed because the task-complete states are
            // reported under that value.
            if (
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Initializing) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Completed) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Idle) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestUserOptions) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.GlobalDicomServerStartupQueryFailure) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ClearExamInfo) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ReadyToLoadExam) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.LoadingExamInfoByAccession) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.LoadingExamInfoByID) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ProcessingLoadState) ||
                (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExamInfoDoesNotMatch)
                )
            {
                return true;
            }

            if (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TestUserOptionsComplete)
            {
                return true;
            }

            if ((this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ExecutingUserAction) &&
                (this.StateManager.LastSystemState.UserAction == StmUserAction.Command15))
            {
                return true;
            }

            // Command100 and CommandCue12V are allowed only from ReadySafe. Command15 above is
            // allowed from any real-time state.
            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ReadySafe) &&
                (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ExecutingUserAction) &&
                (
                    (this.StateManager.LastSystemState.UserAction == StmUserAction.Command100)
                    || (this.StateManager.LastSystemState.UserAction == StmUserAction.CommandCue12V)
                )
            )
            {
                return true;
            }            

            return false;
        }

        /// <summary>
        /// Real-time states that no case lists fall through the switch and are neither recorded nor
        /// acted on.
        /// </summary>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.Initializing:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2651, "StmRealTimeState is {0}", args.CurrentState);
                        // Initializing needs no terminate command to the control module; only the
                        // move to the safe state is requested.
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                case StmRealTimeState.Idle:
                case StmRealTimeState.TestUserOptions:
                case StmRealTimeState.GlobalDicomServerStartupQueryFailure:
                case StmRealTimeState.ClearExamInfo:
                case StmRealTimeState.ReadyToLoadExam:
                case StmRealTimeState.LoadingExamInfoByAccession:
                case StmRealTimeState.LoadingExamInfoByID:
                case StmRealTimeState.ProcessingLoadState:
                case StmRealTimeState.ExamInfoDoesNotMatch:
                    {
                        // Each of these states is unexpected while test user options run. If the
                        // change is accepted, the control module gets a terminate command carrying
                        // UnknownRealTimeState before this state is replaced by the safe state.
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2652, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = ProductPAN.MessageCode.UnknownRealTimeState;
                            OnSignalToControlModule(StmCommandToControlModule.TerminateTestUserOptions, CurrentDeviceParameters);
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;
                case StmRealTimeState.ReadySafe:
                case StmRealTimeState.RequestRetractedWaitForButtonPress:
                    {
                        // Repeated signals with the same state are still recorded but are traced
                        // only when the state changes, which keeps the trace log short.
                        if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2653, "StmRealTimeState is {0}", args.CurrentState);
                        }
                        // The false flag records the state without asking for a transition, so the
                        // return value is not used.
                        UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    }
                    break;
                case StmRealTimeState.SetupTaskComplete:
                case StmRealTimeState.TestTaskComplete:
                case StmRealTimeState.RepairTaskComplete:
                case StmRealTimeState.WorkListSetupTaskComplete:
                case StmRealTimeState.Cancelled:
                    {
                        // Only the first signal for one of these states ends the step. A repeat of
                        // the same state is just recorded, so the terminate command and the
                        // replacement are not issued twice.
                        if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2654, "StmRealTimeState is {0}", args.CurrentState);

                            // The state is passed as Completed rather than as its own value, so
                            // TestTaskComplete and Cancelled, for example, are recorded the same
                            // way.
                            if (UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Completed, 0, true))
                            {
                                CurrentDeviceParameters.RealTimeMessageCode = ProductPAN.MessageCode.UnknownRealTimeState;
                                OnSignalToControlModule(StmCommandToControlModule.TerminateTestUserOptions, CurrentDeviceParameters);
                                this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                            }
                        }
                        else
                        {
                            UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                        }
                    }
                    break;
            }
        }

        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        /// <summary>
        /// Control module states that no case lists fall through the switch and are ignored.
        /// </summary>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {

            switch (args.CurrentState)
            {
                case StmControlModuleState.TestUserOptionsComplete:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2670, "StmControlModuleState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                        {
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                        }
                    }
                    break;
                // The error is traced and recorded, but no transition or terminate command follows
                // here.
                case StmControlModuleState.ControlModuleErrorOccurred:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2671, "StmControlModuleState is {0}", args.CurrentState);
                        UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    }
                    break;
                case StmControlModuleState.ExecutingUserAction:
                    {
                        // The three actions that may cause a transition return from the method,
                        // which skips the generic recording at the end. Command106 and unlisted
                        // actions break out of this switch and reach it.
                        switch (args.CurrentAction)
                        {
                            case StmUserAction.Command15:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2672, "CurrentAction is {0}", args.CurrentAction);
                                    // Unlike most calls here, these pass the action as well as the
                                    // state, so the checker can match the action-specific
                                    // conditions.
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                                    {
                                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
                                    }
                                }
                                return;

                            case StmUserAction.Command100:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2674, "CurrentAction is {0}", args.CurrentAction);
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                                    {
                                        // A refused Command100 is not ignored. It is traced with
                                        // the current real-time state and reported to the control
                                        // module as a fatal user-action error.
                                        StateManager.ReplaceActiveState(StmMaintenanceState.StateId, StateId, StmSignal.ControlModule);
                                    }
                                    else
                                    {
                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2675, 
                                            "User Action Failure. StmRealTimeState is {0}", this.StateManager.LastSystemState.RealTimeState);
                                        CurrentDeviceParameters.UserMessageCode = ProductPAN.MessageCode.MD27_ExpectedNotSafedAndTestConfiguration;
                                        this.OnSignalToControlModule(StmCommandToControlModule.RequestUserActionFatalError, CurrentDeviceParameters);
                                    }
                                }
                                return;

                            case StmUserAction.CommandCue12V:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2630, "CurrentAction is {0}", args.CurrentAction);
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                                    {
                                        // The sensor command is sent only after the active state
                                        // has been replaced, and only when the change was
                                        // accepted.
                                        StateManager.ReplaceActiveState(StmMaintenanceState.StateId, StateId, StmSignal.ControlModule);

                                        this.OnSignalToSensor(StmCommandToSensor.Command19);
                                    }
                                    else
                                    {
                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2631, 
                                            "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                            this.StateManager.LastSystemState.RealTimeState, this.StateManager.LastSystemState.SensorState);
                                        // The failure path is the same as for Command100, with the
                                        // same message code, but the trace also includes the
                                        // sensor state.
                                        CurrentDeviceParameters.UserMessageCode = ProductPAN.MessageCode.MD27_ExpectedNotSafedAndTestConfiguration;
                                        this.OnSignalToControlModule(StmCommandToControlModule.RequestUserActionFatalError, CurrentDeviceParameters);
                                    }
                                }
                                return;

                            case StmUserAction.Command106:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2679, "CurrentAction is {0}", args.CurrentAction);
                                    // Command106 only forwards a command to the sensor. It causes
                                    // no state change and is then recorded by the generic call
                                    // below.
                                    this.OnSignalToSensor(StmCommandToSensor.Command20);
                                }
                                break;
                        }
                        // This records ExecutingUserAction with action 0 and no transition, for
                        // Command106 and for any action not listed above.
                        UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    }
                    break;
            }
        }
        #endregion

        #region Private Methods
        #endregion
        
        #endregion

        #region Events

        #endregion

        #region Event Handlers
        #endregion

           /// <summary>
           /// This state never arms its timer, so there is nothing to do when it fires.
           /// </summary>
           protected override void OnStateTimer(object args)
           {
           }
       }
}
