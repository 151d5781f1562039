/*
 * Handles the state in which a test motion is stopped and the system is brought back toward ready.
 * On entry, the state clears its interrupt flag and commands the real-time side to stop the beam
 * using the last acquisition parameters. Real-time and control-module signals then choose the next
 * state. The normal path is a final exposure step, which leads to the test-ready state; a user's
 * test-motion action or a real-time error leads back to test setup. Faults and motion or exposure
 * states that arrive while the beam is being stopped lead to the safe state. Those paths set
 * TMJInterruptRequired, so that on exit FinalizeState also marks the sensor status unknown and
 * asks the control module to reset the system fault.
 */
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmTestMotionToReadyState : StmBaseState
    {
        /// <summary>
        /// This flag is set only on paths that lead to the safe state and is read in FinalizeState.
        /// InitializeState clears it, so each entry starts without the extra cleanup.
        /// </summary>
        private bool TMJInterruptRequired;
        /// <summary>
        /// Holds the message code, device error code and exposure time that are sent with commands
        /// to the control module.
        /// </summary>
        private ProductPAN.StmDeviceParameters CurrentDeviceParameters;

        /// <summary>
        /// Hides the base StateId, so that ReplaceActiveState calls in this class name this state
        /// as the one being replaced.
        /// </summary>
        public static new StmDriverState StateId { get { return StmDriverState.TestMotionToReady; } }

        public StmTestMotionToReadyState(StmStateManager stateManager) : base(stateManager)
        {
            CurrentDeviceParameters.Reset();
        }

        public override void InitializeState()
        {
            TMJInterruptRequired = false;
            base.InitializeState();
            // The beam stop is requested on every entry to this state.
            OnSignalToRealTime(StmRealTimeCommand.PerformStopBeam, StateManager.LastSystemState.AcquisitionParameters);
        }

        public override void FinalizeState()
        {
            base.FinalizeState();
            // The control module is always told to cancel. The sensor-status reset and the fault
            // reset follow only after an interrupt.
            OnSignalToControlModule(StmCommandToControlModule.Cancel);
            if (TMJInterruptRequired)
            {
                StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                OnSignalToControlModule(StmCommandToControlModule.ResetSystemFault);
            }
        }

        /// <summary>
        /// The accepted conditions match the transitions handled below. They cover any fault or
        /// in-progress motion or exposure state, a critical control-module error, a real-time
        /// error, a TestMotionPerformed action while the control module waits for an event, and a
        /// final exposure step, but only while the control module is also waiting for an event.
        /// </summary>
        protected override bool VerifySystemCanChange()
        {
            if (StateManager.LastSystemState.RealTimeState ==
                StmRealTimeState.SystemFault || StateManager.LastSystemState.RealTimeState == StmRealTimeState.RayOn ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.AcquisitionStarted || StateManager.LastSystemState.RealTimeState == StmRealTimeState.SensorXrayPending ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SensorXrayEndPending || StateManager.LastSystemState.RealTimeState == StmRealTimeState.PanPending || StateManager.LastSystemState.RealTimeState == StmRealTimeState.PanComplete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.TestMotionPending || StateManager.LastSystemState.RealTimeState == StmRealTimeState.WarmingOnPending ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Warming || StateManager.LastSystemState.RealTimeState == StmRealTimeState.WarmingCompletePending ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotorMovePending || StateManager.LastSystemState.RealTimeState == StmRealTimeState.StopBeamPending ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotorControlPending)
            {
                return true;
            }
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.CriticalError)
            {
                return true;
            }
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error)
            {
                return true;
            }
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.WaitingForEvent &&
                StateManager.LastSystemState.UserAction == StmUserAction.TestMotionPerformed)
            {
                return true;
            }
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExposureStepEndComplete &&
                StateManager.LastSystemState.ControlModuleState == StmControlModuleState.WaitingForEvent)
            {
                return true;
            }
            return false;
        }

        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.SystemFault:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2251, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                // Each of these states means motion or exposure is still active while the beam
                // should be stopping. The control module is given the test-motion message before
                // the switch to the safe state.
                case StmRealTimeState.TestMotionPending:
                case StmRealTimeState.PanPending:
                case StmRealTimeState.RayOn:
                case StmRealTimeState.AcquisitionStarted:
                case StmRealTimeState.PanComplete:
                case StmRealTimeState.SensorXrayEndPending:
                case StmRealTimeState.SensorXrayPending:
                case StmRealTimeState.WarmingOnPending:
                case StmRealTimeState.Warming:
                case StmRealTimeState.WarmingCompletePending:
                case StmRealTimeState.MotorMovePending:
                case StmRealTimeState.StopBeamPending:
                case StmRealTimeState.MotorControlPending:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2252, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = ProductPAN.MessageCode.PanoramicTestMotion;
                        OnSignalToControlModule(StmCommandToControlModule.SetMessageCode, CurrentDeviceParameters);
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                // An error returns to test setup with the device error code attached. This path
                // does not set the interrupt flag, so FinalizeState performs no fault reset.
                case StmRealTimeState.Error:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2253, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                                                              args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = ProductPAN.MessageCode.PanoramicExecutionFault;
                        CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        OnSignalToControlModule(StmCommandToControlModule.SetMessageCode, CurrentDeviceParameters);
                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                // An intermediate exposure step only increments the exposure count and does not
                // change state. Its UpdateVerifySystem call passes two extra arguments, and the
                // result is ignored.
                case StmRealTimeState.ExposureStepComplete:
                    CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    OnSignalToControlModule(StmCommandToControlModule.IncrementExposure, CurrentDeviceParameters);
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;

                case StmRealTimeState.ExposureStepEndComplete:
                    // The trace is skipped when the last recorded real-time state already equals
                    // this one, so a repeated end-of-step signal is logged only once.
                    if (StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2254, "StmRealTimeState is {0}", args.CurrentState);
                    }
                    CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    // The final step's exposure time is counted before the transition, so the
                    // control module's total includes it.
                    OnSignalToControlModule(StmCommandToControlModule.IncrementExposure, CurrentDeviceParameters);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        StateManager.ReplaceActiveState(StmTestReadyState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sensor signals play no part in this state.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.CriticalError:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2270, "StmControlModuleState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                // While the control module waits for an event, only the TestMotionPerformed action
                // is acted on, and it returns to test setup. All other actions are ignored.
                case StmControlModuleState.WaitingForEvent:
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.TestMotionPerformed:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2272, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction))
                            {
                                StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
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
        /// No timer-driven behaviour is defined for this state.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }
    }

}
