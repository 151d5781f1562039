/*
 * Handles the test-mode step in which the real-time side is asked to move to position and the
 * control module to acquire the entry/exit position. After that request it reacts to state reports
 * from both sides. Each report is recorded through UpdateVerifySystem, and ReplaceActiveState runs
 * only when that call returns true. Fault reports lead to the safe state, and system errors and
 * finished motions lead back to test setup. An accepted completed move leads on to the test
 * motion-to-ready state. Two flags set along the way decide what FinalizeState sends to the
 * control module when the state is left.
 */
using System.IO.Ports;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using SolriDor.Common;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmTestMotionToEntryExitState: StmBaseState
    {
        /// <summary>
        /// The id is static so other states can name this state in ReplaceActiveState calls without
        /// an instance. This class also passes it as the state being left.
        /// </summary>
        public static StmDriverState StateId
        {
            get
            {
                return StmDriverState.TestMotionToEntryExit;
            }
        }

        public StmTestMotionToEntryExitState(StmStateManager stateManager)
            : base(stateManager)
        {
            // The device parameters are reset once per instance here; InitializeState does not
            // reset them again.
            CurrentDeviceParameters.Reset();
        }

        /// <summary>
        /// This flag is set only when a completed move is accepted and the motion-to-ready state
        /// follows. While it is false, FinalizeState asks the control module for
        /// ExecuteReadyNewPosition.
        /// </summary>
        private bool RealTimeMoveToReadySignaled;

        /// <summary>
        /// This flag is set on every path into the safe state. FinalizeState then marks the sensor
        /// status Unknown and sends SignalTMJInterrupt.
        /// </summary>
        private bool TMJInterruptRequired;

        /// <summary>
        /// These parameters hold the message code, and after a system error the device error code,
        /// that are sent with SendMessage to the control module.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;

        public override void InitializeState()
        {
            // Both flags are cleared on each entry, so a value from an earlier visit cannot change
            // what FinalizeState sends.
            this.RealTimeMoveToReadySignaled = false;

            this.TMJInterruptRequired = false;

            base.InitializeState();

            // The move request reuses the acquisition parameters kept in the shared last system
            // state.
            this.OnSignalToRealTime(StmDriverState.TestMoveToPosition, this.StateManager.LastSystemState.AcquisitionParameters);
            this.OnSignalToControlModule(StmCommandToControlModule.ExecuteAcquireEntryExitPosition);
        }

        public override void FinalizeState()
        {
            base.FinalizeState();

            // Any exit without an accepted completed move ends here, which includes exits to the
            // safe state and to test setup.
            if (!this.RealTimeMoveToReadySignaled)
            {
                this.OnSignalToControlModule(StmCommandToControlModule.ExecuteReadyNewPosition);
            }

            // On a safe-state exit, the sensor status is set to Unknown before the interrupt is
            // signalled. Both steps come after ExecuteReadyNewPosition, which is also sent on that
            // path because the completed-move flag is still false.
            if (this.TMJInterruptRequired)
            {
                this.StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);

                this.OnSignalToControlModule(StmCommandToControlModule.SignalTMJInterrupt);
            }
        }

        /// <summary>
        /// Returns true when the last recorded system state allows a change from this state.
        /// Waiting, error and service-mode real-time states (Starting included), the system-error
        /// states and a control-module Error qualify regardless of the other side. The
        /// move-in-progress states qualify only with the control module at Front and no user
        /// action. For example, TestMoveToPositionStarted with the control module in Motion matches
        /// no group and yields false.
        /// </summary>
        protected override bool VerifySystemCanChange()
        {
            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Starting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ServiceModeCompleting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Waiting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ServiceModeStarting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ServiceModeCompleted)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ServiceModeWaiting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SystemErrorCompleting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SystemErrorWaiting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ServiceModeError))
            {
                return (true);
            }

            if (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Error)
            {
                return (true);
            }

            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SystemError)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SystemErrorCompleted))
            {
                return (true);
            }

            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMoveToPositionStarted)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMoveToPositionCompleting)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMotionToEntryExitCompleting))
            {
                if ((this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Front)
                    && (this.StateManager.LastSystemState.UserAction == StmUserAction.None))
                {
                    return (true);
                }
            }

            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMotionToReady)
                || (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMotionToEntryExit))
            {
                return (true);
            }

            // Unlike the group above, a completed move needs the control module at Front but does
            // not also require UserAction None.
            if ((this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMoveToPositionCompleted)
                && (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Front))
            {
                return (true);
            }

            return false;
        }

        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Branches that transition call UpdateVerifySystem with true and move on only if it
            // returns true. Branches that pass false never transition.
            switch (args.CurrentState)
            {
                case StmRealTimeState.Starting:

                    // Starting leads to the safe state like the error group below, but it sends no
                    // message to the control module and is traced only as a warning.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 3251, @"StmRealTimeState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.Error:
                case StmRealTimeState.Waiting:
                case StmRealTimeState.ServiceModeStarting:
                case StmRealTimeState.ServiceModeCompleted:
                case StmRealTimeState.ServiceModeWaiting:
                case StmRealTimeState.SystemErrorCompleting:
                case StmRealTimeState.SystemErrorWaiting:
                case StmRealTimeState.ServiceModeError:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 3252, @"StmRealTimeState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // The message is sent before the state is replaced. The interrupt flag
                        // makes FinalizeState signal TMJInterrupt on the way out.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.DsiUnexpectedRtFailure;

                        this.OnSignalToControlModule(StmCommandToControlModule.SendMessage, CurrentDeviceParameters);

                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.SystemError:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 3253,
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    // A system error returns to test setup instead of the safe state, so no TMJ
                    // interrupt is raised. The device error code from the report is forwarded in
                    // the message.
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.DsiUnexpectedRtMessage;
                        this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;

                        this.OnSignalToControlModule(StmCommandToControlModule.SendMessage, CurrentDeviceParameters);

                        this.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.TestMoveToPositionStarted:

                    // A Started report straight after MotionInit, the state test setup hands over
                    // in, or repeating is only recorded; a Started after any other state is out of
                    // order and is verified as ServiceModeCompleting so the safe-state path is
                    // accepted.
                    if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMoveToPositionStarted
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionInit)
                    {
                        this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 3254, @"StmRealTimeState is {0}", args.CurrentState);

                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.ServiceModeCompleting, 0, true))
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.DsiUnexpectedRtFailure;

                            this.OnSignalToControlModule(StmCommandToControlModule.SendMessage, CurrentDeviceParameters);

                            this.TMJInterruptRequired = true;
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;

                case StmRealTimeState.TestMoveToPositionCompleted:

                    // A completed move is accepted only when the last recorded real-time state is
                    // Started. For example, MotionInit followed directly by Completed is verified
                    // as ServiceModeCompleting and goes to the safe state.
                    if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.TestMoveToPositionStarted)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 3256, @"StmRealTimeState is {0}", args.CurrentState);

                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.ServiceModeCompleting, 0, true))
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.DsiUnexpectedRtFailure;

                            this.OnSignalToControlModule(StmCommandToControlModule.SendMessage, CurrentDeviceParameters);

                            this.TMJInterruptRequired = true;
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    else
                    {
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                        {
                            // The flag is set so that FinalizeState skips ExecuteReadyNewPosition.
                            // The reported segment delay time is stored in the shared last system
                            // state, which outlives this state.
                            this.RealTimeMoveToReadySignaled = true;
                            StateManager.LastSystemState.AcquisitionParameters.SegmentDelayTime = args.CurrentParameters.SegmentDelayTime;

                            this.StateManager.ReplaceActiveState(StmTestMotionToReadyState.StateId, StateId, StmSignal.RealTime);
                        }
                    }
                    break;

                case StmRealTimeState.SystemErrorCompleted:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 3255,
                        @"StmRealTimeState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // After a completed system error, the control module gets the message and
                        // an ExecuteReadyTransverse command before control returns to test setup.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.DsiVoidXraysToServices;

                        this.OnSignalToControlModule(StmCommandToControlModule.SendMessage, CurrentDeviceParameters);

                        this.OnSignalToControlModule(StmCommandToControlModule.ExecuteReadyTransverse);

                        this.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                // Each motion report is acknowledged to the control module with its own command,
                // and control then returns to test setup.
                case StmRealTimeState.TestMotionToReady:

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.OnSignalToControlModule(StmCommandToControlModule.ExecuteAcknowledgeMotion);

                        this.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.TestMotionToEntryExit:

                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        this.OnSignalToControlModule(StmCommandToControlModule.ExecuteAcknowledgeEntryExit);

                        this.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                // Intermediate progress is only recorded, and no transition follows.
                case StmRealTimeState.TestMoveToPositionCompleting:
                case StmRealTimeState.TestMotionToEntryExitCompleting:

                    this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;

                // Other reports are ignored here, MotionInit among them; MotionInit matters only
                // as the predecessor checked when Started arrives.
                default:
                    break;
            }
        }

        /// <summary>
        /// Sensor reports have no effect in this state.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                // A control-module error leads to the safe state with the TMJ interrupt, just like
                // the real-time error group.
                case StmControlModuleState.Error:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 3270, @"StmControlModuleState is {0}", args.CurrentState);

                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        this.TMJInterruptRequired = true;
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                case StmControlModuleState.Front:

                    // At Front, only the no-action case returns to test setup; any other user
                    // action is ignored.
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.None:

                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 3272, @"CurrentAction is {0}", args.CurrentAction);

                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                this.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
                            }
                            break;

                        default:
                            break;
                    }
                    break;

                // A Motion report from the control module is only traced as an error and triggers
                // no transition.
                case StmControlModuleState.Motion:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 3271, @"StmControlModuleState is {0}", args.CurrentState);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// This state never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }
    }
}
