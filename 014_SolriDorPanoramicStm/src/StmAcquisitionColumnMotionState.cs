/*
 * Runs the acquisition phase in which the column axis moves. On entry it sends the acquisition
 * parameters to the real-time controller and tells the control module to wait for column motion.
 * It then reacts to real-time, sensor and control-module reports. Interrupts and unexpected
 * mid-acquisition real-time states move the state manager to the safe state, except that an
 * interrupt that arrives after the sensor reported a column stop returns to acquisition setup.
 * VerifySystemCanChange accepts exactly the inputs whose handlers call UpdateVerifySystem with
 * true, so the two lists must change together. A flag set before each switch to the safe state
 * makes FinalizeState send the TMJ interrupt commands on exit.
 */
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// StmAcquisitionColumnMotionState is used to model the column axis motion caused by an acquisition.
    /// </summary>
    public sealed class StmAcquisitionColumnMotionState : StmBaseState
    {
        #region Fields

        /// <summary>
        /// Set to true just before every ReplaceActiveState call that targets the safe state, and
        /// cleared in InitializeState. FinalizeState reads it to decide whether the TMJ interrupt
        /// commands go out.
        /// </summary>
        private bool TMJInterruptRequired;
        /// <summary>
        /// Parameter set sent with CheckSystemStatus to the control module. DeviceErrorCode is
        /// assigned only in the InterruptError case, so a value set there stays in place for later
        /// RealTime messages.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;
        #endregion

        #region Properties

        /// <summary>
        /// Identifier the state manager uses for this state. The handlers pass it as the second
        /// ReplaceActiveState argument, and InitializeState sends it to the real-time controller.
        /// </summary>
        public static StmDriverState StateId
        {
            get { return StmDriverState.AcquisitionColumnMotion; }
        }

        #endregion

        #region Constructors

        public StmAcquisitionColumnMotionState(StmStateManager stateManager)
            : base(stateManager)
        {
            // The parameter set is reset only here, at construction, and not on later entries, so
            // values written during an earlier entry carry over.
            CurrentDeviceParameters.Reset();
        }

        #endregion

        #region Functions

        public override void InitializeState()
        {
            // Cleared before anything else so that a flag left from an earlier pass through this
            // state cannot trigger TMJ commands on this exit.
            TMJInterruptRequired = false;
            base.InitializeState();

            // Tells the real-time controller which state is active and hands it the acquisition
            // parameters from the last system snapshot. Only after that is the control module told
            // to wait for column motion.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            OnSignalToControlModule(StmCommandToControlModule.WaitColumnMotion);
        }

        public override void FinalizeState()
        {
            // Base finalization runs first. Then the sensor gets the TMJ interrupt, and after it
            // the control module is told to clear it.
            base.FinalizeState();
            if (TMJInterruptRequired)
            {
                OnSignalToSensor(StmCommandToSensor.TMJInterrupt);
                OnSignalToControlModule(StmCommandToControlModule.ClearTMJInterrupt);
            }
        }

        /// <summary>
        /// Accepts the same set of inputs that the handlers below pass to UpdateVerifySystem with
        /// true: the fourteen real-time sequence states, the two interrupt states and the
        /// control-module TMJ interrupt. Everything else returns false.
        /// </summary>
        protected override bool VerifySystemCanChange()
        {
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.TransitionInterrruptNoError) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterWaitForCollImageRdy) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.CollProgNoCollImageRdy) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.WaitForCollImage) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.CollProgCollImageRdy) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitWaitForCollImageRdy) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterAcquisitionState) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitAcquisitionState) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterWaitForTbObjPosnCollimation) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterColumnMotion) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.WaitColumnMotion) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExitColumnMotion) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterWaitForTbObjPosnAxes) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.WaitForTbObjPosnAxes))
                return true;


            // Matches the only control-module case that can leave this state.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TMJInterrupt)
                return true;


            // Interrupts are accepted whatever the sensor reports; the real-time handler then
            // picks the setup or the safe state from the sensor state.
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.EnterInterrupt) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.InterruptError))
                return true;

            return false;
        }

        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                // An interrupt that ended without error is logged only as a warning and sends no
                // CheckSystemStatus, but it still leads to the safe state with the TMJ flag set.
                case StmRealTimeState.TransitionInterrruptNoError:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2101, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                    }
                    break;

                // States from the normal acquisition sequence are treated as errors while the
                // column is moving. Each is logged at error level, reported to the control module
                // with the RealTime message code, and followed by the safe state.
                case StmRealTimeState.EnterWaitForCollImageRdy:
                case StmRealTimeState.CollProgNoCollImageRdy:
                case StmRealTimeState.WaitForCollImage:
                case StmRealTimeState.CollProgCollImageRdy:
                case StmRealTimeState.ExitWaitForCollImageRdy:
                case StmRealTimeState.EnterAcquisitionState:
                case StmRealTimeState.ExitAcquisitionState:
                case StmRealTimeState.EnterWaitForTbObjPosnCollimation:
                case StmRealTimeState.EnterColumnMotion:
                case StmRealTimeState.WaitColumnMotion:
                case StmRealTimeState.ExitColumnMotion:
                case StmRealTimeState.EnterWaitForTbObjPosnAxes:
                case StmRealTimeState.WaitForTbObjPosnAxes:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2102, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTime;
                        OnSignalToControlModule(StmCommandToControlModule.CheckSystemStatus, CurrentDeviceParameters);
                        // The flag is set before ReplaceActiveState is called, so it is already
                        // true whenever FinalizeState next runs.
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                    }
                    break;

                // Forwards the device error code from the real-time report with message code None
                // instead of the RealTime code used for the sequence states.
                case StmRealTimeState.InterruptError:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2103, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.None;
                        CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        OnSignalToControlModule(StmCommandToControlModule.CheckSystemStatus, CurrentDeviceParameters);
                        // Example: InterruptError with SensorState S1ColumnStop sends
                        // CheckSystemStatus and switches to acquisition setup without setting the
                        // flag, so FinalizeState sends no TMJ commands. Any other sensor state
                        // leads to the safe state with the flag set.
                        if ((StateManager.LastSystemState.SensorState == StmSensorState.S1ColumnStop) ||
                            (StateManager.LastSystemState.SensorState == StmSensorState.S0ColumnStop))
                        {
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                        }
                        else
                        {
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                        }
                    }
                    break;

                // Makes the same setup-or-safe choice as InterruptError, but writes no trace entry
                // and sends no CheckSystemStatus message.
                case StmRealTimeState.EnterInterrupt:
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        if ((StateManager.LastSystemState.SensorState == StmSensorState.S1ColumnStop) ||
                            (StateManager.LastSystemState.SensorState == StmSensorState.S0ColumnStop))
                        {
                            StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                        }
                        else
                        {
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.RealTime);
                        }
                    }
                    break;

                // Passed to UpdateVerifySystem with false and the result ignored; no transition
                // follows from here.
                case StmRealTimeState.InitializeState:
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;

                default:
                    Debug.Assert(true, "Unhandled StmRealTimeState " + args.CurrentState.ToString());
                    break;
            }
        }

        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmSensorState.Invalid:
                case StmSensorState.PowerInitialize:
                case StmSensorState.Idle:
                case StmSensorState.ColumnMotion:
                    // Logs a warning only when the reported state differs from the stored
                    // LastSystemState.SensorState. All four states are then passed on with false
                    // and cause no transition.
                    if (StateManager.LastSystemState.SensorState != args.CurrentState)
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2110, "StmSensorState is {0}", args.CurrentState);
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    break;

                // Column stops are passed on without a trace entry. Their effect shows later, when
                // an interrupt handler reads LastSystemState.SensorState to choose the setup
                // state.
                case StmSensorState.S0ColumnStop:
                case StmSensorState.S1ColumnStop:
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    break;

                default:
                    Debug.Assert(true, "Unhandled StmSensorState " + args.CurrentState.ToString());
                    break;
            }
        }

        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                // A TMJ interrupt raised by the control module leads to the safe state with the
                // flag set. FinalizeState then sends the interrupt to the sensor and clears it on
                // the control module.
                case StmControlModuleState.TMJInterrupt:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2120, "StmControlModuleState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionColumnMotionState.StateId, StmSignal.ControlModule);
                    }
                    break;

                // Any other control-module state, including ones not named here, only gets this
                // error trace.
                case StmControlModuleState.SelfTest:
                case StmControlModuleState.SystemStatus:
                case StmControlModuleState.ContactSeq:
                case StmControlModuleState.ActionComplete:
                default:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2122, "StmControlModuleState is {0}", args.CurrentState);
                    break;

                // Both waiting states are passed on without a transition; WaitColumnMotion is the
                // state InitializeState asked for.
                case StmControlModuleState.WaitCassetteInsertion:
                case StmControlModuleState.WaitColumnMotion:
                    UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    break;
            }
        }

        /// <summary>
        /// Timer ticks have no effect in this state.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }

        #endregion
    }
}
