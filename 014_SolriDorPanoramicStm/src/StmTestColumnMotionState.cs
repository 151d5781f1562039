// STM State: TestColumnMotionState

// This state handles Column Motion Tests during Self-Check Mode

using System;
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{

    /// <summary>
    /// Drives the column motion test in self-check mode. On entry it starts the real-time test with
    /// the last acquisition parameters and puts the control module in self-check. Real-time and
    /// control-module faults go to the safe state and request a TMJ insertion on exit. A real-time
    /// Error or PostWatchdog returns to the test setup state. Sensor signals and the state timer
    /// are ignored.
    /// </summary>
    public sealed class StmTestColumnMotionState : StmBaseState
    {
        #region [ Constants, Class variables ]

        /// <summary>
        /// Set only by the handlers that move to the safe state. FinalizeState reads it to decide
        /// whether to mark the sensor status unknown and insert the TMJ jaw. InitializeState clears
        /// it, so a request from a previous visit does not carry over.
        /// </summary>
        private bool TMJInterruptRequired = false;

        /// <summary>
        /// Message parameters shared by the handlers and reset once in the constructor. Codes set
        /// by one handler stay set for later messages, including the DeviceErrorCode copied in the
        /// Error case.
        /// </summary>
        StmDeviceParameters CurrentDeviceParameters;

        #endregion

        #region [ Constructor ]

        public StmTestColumnMotionState(StmStateManager stateManager)
            : base(stateManager)
        {
            CurrentDeviceParameters.Reset();
        }

        #endregion

        #region [ Properties ]

        public static StmDriverState StateId
        {
            get { return StmDriverState.TestColumnMotion; }
        }

        #endregion

        #region [ IStmState Members ]
        public override void InitializeState()
        {
            TMJInterruptRequired = false; // assume unit does Not need TMJ insert before entering safe state

            base.InitializeState(); // start timer, etc.
            // The real-time module is given this state's own id as the sequence to run, with the
            // last recorded acquisition parameters.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);					// Set RealTime
            OnSignalToControlModule(StmCommandToControlModule.RunSelfCheck);	// Set Self-check mode.
        }

        public override void FinalizeState()
        {
            // The base finalization runs first, then the TMJ step runs only when a handler set the
            // flag. Exits to the test setup state leave it false and skip that step.
            base.FinalizeState();

            if (TMJInterruptRequired == true)       // insert TMJ it not already in place -- unit not passed through Rest state; 
            {
                StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);       // assume Sensor Assembly state unknownn
                OnSignalToControlModule(StmCommandToControlModule.TmjEntry);   // insert TMJ Jaw if required
            }
        }

        #endregion

        #region [ Overridden Base Methods ]

        /// <summary>
        /// Returns true when the last recorded system state matches any listed case. Unlike the
        /// retransmit state, Unknown, CommunicationFail, DuplicatedModule, LightFail and
        /// Mode1PowerFail count as real-time faults here. Cancel is not listed, and no sensor state
        /// is checked, which matches the empty sensor handler.
        /// </summary>
        protected override Boolean VerifySystemCanChange()
        {
            if (
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Watchdog) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Connected) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Unknown) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.CommunicationFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.DuplicatedModule) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.PowerError) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.FrontTiltFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.LightFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.LowPotPowerFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Mode1PowerFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Mode2PowerFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SenPowerFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.SenVelFail) ||
                    (StateManager.LastSystemState.RealTimeState == StmRealTimeState.StandbyFail)
               )
                return true;

            if
            (
                (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Watchdog)
            )
                return true;

            // PostWatchdog and Error are allowed too; their handlers go to test setup rather than
            // the safe state. RealTimeCommoFail appears in no list, and its handler only records
            // it.
            if (
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.PostWatchdog) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error)
               )
                return true;

            return false;
        }

        /// <summary>
        /// Watchdog and the fault group go to the safe state and set TMJInterruptRequired; the
        /// fault group also shows the see-log message. Error and PostWatchdog return to test setup
        /// without TMJ insertion. RealTimeCommoFail is only recorded, and other states are ignored.
        /// Each transition needs UpdateVerifySystem to return true.
        /// </summary>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.Watchdog:

                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.SSPTL_RT1, "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState)) // set system state
                    {
                        TMJInterruptRequired = true; // Assume unit cannot maintain Position Switch positions without TMJ Insertion
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.Connected:
                case StmRealTimeState.Unknown:
                case StmRealTimeState.CommunicationFail:
                case StmRealTimeState.DuplicatedModule:
                case StmRealTimeState.PowerError:
                case StmRealTimeState.FrontTiltFail:
                case StmRealTimeState.LightFail:
                case StmRealTimeState.LowPotPowerFail:
                case StmRealTimeState.Mode1PowerFail:
                case StmRealTimeState.Mode2PowerFail:
                case StmRealTimeState.SenPowerFail:
                case StmRealTimeState.SenVelFail:
                case StmRealTimeState.StandbyFail:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.SSPTL_RT2, "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        // Turn off the motion task of realtime
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealtimeErrorSeeLogFile;
                        OnSignalToControlModule(StmCommandToControlModule.SetMessage, CurrentDeviceParameters);

                        TMJInterruptRequired = true; // Assume unit cannot maintain Position Switch positions without TMJ Insertion
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.Error:
                    // Both system and subsystem error codes are traced, but only DeviceErrorCode
                    // is passed on in the message below.
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)StmTraceId.SSPTL_RT3, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        // Turn off the motion task of realtime
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.TestColumnMotionNotComplete;
                        // The reported DeviceErrorCode travels with the not-complete message.
                        // TMJInterruptRequired stays false here, so leaving for test setup skips
                        // the TMJ insertion.
                        CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        OnSignalToControlModule(StmCommandToControlModule.SetMessage, CurrentDeviceParameters);

                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.PostWatchdog:
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState))
                    {
                        StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.RealTimeCommoFail:
                    // Recorded with the result ignored, so RealTimeCommoFail triggers no message
                    // or transition in this state.
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sensor reports are ignored during the column motion test.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Only Watchdog leads to a transition; every other control-module state is traced or
            // recorded.
            switch (args.CurrentState)
            {
                case StmControlModuleState.Watchdog:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)StmTraceId.SSPTL_CM0, "StmControlModuleState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState)) // set system state
                    {
                        TMJInterruptRequired = true; // Assume unit cannot maintain Position Switch positions without TMJ Insertion
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                // The default label shares this section. Every state not listed elsewhere,
                // including Ready and MotorError, is traced as an error without being recorded.
                case StmControlModuleState.Ready:
                case StmControlModuleState.MotorError:
                default:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, (int)StmTraceId.SSPTL_CM2, "StmControlModuleState is {0}", args.CurrentState);
                    break;

                // TMJ motor and force-sensing errors are recorded with the result ignored, so they
                // are not traced and cause no state change.
                case StmControlModuleState.TmjMotorError:
                case StmControlModuleState.TmjForceSensingError:
                    {
                        // Indicate that the system is already in safe state
                        UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// A state timer expiry has no effect in this state.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }

        #endregion
    }
}
