/*
 * Runs the acquisition setup step of the STM state machine. On entry it sends the stored
 * acquisition parameters to the real-time subsystem, asks the control module for its state, and
 * sends a prepare command that carries the computed dosage. After that it reacts to signals from
 * the real-time subsystem, the sensor and the control module, and passes each one to
 * UpdateVerifySystem. When that call returns true, the handler either informs the user or hands
 * control to another state through StateManager.ReplaceActiveState. Error paths go to StmSafeState
 * and set a flag, which makes FinalizeState send ConfigureSafe to both the sensor and the control
 * module.
 */
using System;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
  	/// <summary>
  	/// Besides the flag and parameter set below, its decisions read StateManager.LastSystemState,
  	/// and some handlers here also write its AcquisitionParameters.
  	/// </summary>
  	public sealed class StmAcquisitionSetupState : StmBaseState
	{
        // static elements
        static public StmDriverState StateId
        {
            // Identifier passed as the source state to ReplaceActiveState and OnSignalToRealTime,
            // and used by other states to name this one without an instance.
            get { return StmDriverState.AcquisitionSetup; }
        }

        /// <summary>
        /// Set only on error paths, each time just before switching to StmSafeState; FinalizeState
        /// reads it to decide whether to send ConfigureSafe. Normal exits (Shutdown,
        /// ExecuteAcquisition, Restart, ChangeAcquisitionParameters, HaltImaging) leave it false.
        /// </summary>
        private bool TMJInterruptRequired;
        /// <summary>
        /// One outgoing parameter set reused for every command to the control module. Fields
        /// written by one handler stay set for later sends until InitializeState resets it, so for
        /// example a RealTimeMessageCode from an earlier warning is still present when a later
        /// InformUser is sent.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;

        // constructors
        public StmAcquisitionSetupState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Starts the parameter set from its reset values even before the state is first
            // initialized.
            CurrentDeviceParameters.Reset();
        }

        // overrides
        public override void InitializeState()
        {
            // Cleared on every entry so that a safe-configuration request from a previous visit is
            // not repeated when this visit ends.
            TMJInterruptRequired = false;
            // Drops message codes, timers and dosage left over from a previous visit before
            // anything is sent.
            CurrentDeviceParameters.Reset();

            // Base initialization runs after the local reset and before any outgoing signal.
            base.InitializeState();


            // Pushes the acquisition parameters stored in LastSystemState to the real-time
            // subsystem, tagged with this state's id.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            // signal a query to control module.
            OnSignalToControlModule(StmCommandToControlModule.RequestState);

            // The dosage is derived from the same stored parameters and must be filled in before
            // the prepare command below, because that command carries this parameter set.
            CurrentDeviceParameters.AcquisitionDosage = StateManager.LastSystemState.AcquisitionParameters.CalculateDosage();

            // ResendParameters repeats this send, dosage and prepare sequence later, but without
            // the RequestState query.
            OnSignalToControlModule(StmCommandToControlModule.PrepareForAcquisition, CurrentDeviceParameters);
        }

        public override void FinalizeState()
        {
            // Base finalization runs first, and the safe-configuration commands follow it.
            base.FinalizeState();

            // True only when this visit left through one of the error paths that switch to
            // StmSafeState.
            if (TMJInterruptRequired == true)
            {
                // The sensor is configured before the control module.
                OnSignalToSensor(StmCommandToSensor.ConfigureSafe);
                OnSignalToControlModule(StmCommandToControlModule.ConfigureSafe);
            }

        }

        /// <summary>
        /// Returns true when the combination of real-time state, sensor state, control-module state
        /// and user action recorded in LastSystemState allows a change. Any fault, startup, link or
        /// shutdown condition allows it outright; otherwise the control module must be Executing
        /// with a matching action. Example: real-time Ready, sensor StopAtCurrentStandardPosition,
        /// control module Executing and action ExecuteAcquisition pass only the last check and
        /// return true; the same values with real-time Exposure match nothing and return false.
        /// </summary>
        protected override bool VerifySystemCanChange()
        {
            // If in Error State or Down, then ok to proceed.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.ErrorState ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Down ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.InitialDriverState ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Up ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.CommunicationDown ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.CommunicationUp)
                return true;

            // Any sensor fault or interrupt allows the change, whatever the other subsystems
            // report.
            if (StateManager.LastSystemState.SensorState == StmSensorState.ErrorState ||
                StateManager.LastSystemState.SensorState == StmSensorState.SensorStateUnknown ||

       StateManager.LastSystemState.SensorState == StmSensorState.DeviceInteruptOccurred ||
       StateManager.LastSystemState.SensorState == StmSensorState.OverheatInteruptOccurred ||
       StateManager.LastSystemState.SensorState == StmSensorState.CollisionInteruptOccurred ||

       StateManager.LastSystemState.SensorState == StmSensorState.FatalCommunicationErrorOccurred
                )
                return true;

            // A control-module fault is enough on its own.
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ErrorState)
                return true;

            // Shutdown is accepted with any sensor or control-module state.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Shutdown)
                return true;

            // in ready or executing 
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.RampingUp ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Incomplete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Complete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposure ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.CoolDown ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Executing)
            {
                // and the user wants to restart
                if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Executing
                    && StateManager.LastSystemState.UserAction == StmUserAction.Restart)
                    return true;
            }

            // executing
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Executing)
            {
                // Halt and side-scan interrupt need only the control module Executing; the
                // real-time and sensor states are not checked here.
                if (StateManager.LastSystemState.UserAction == StmUserAction.HaltImaging
                    || StateManager.LastSystemState.UserAction == StmUserAction.InterruptOffSidescan)
                    return true;
            }

            // Changing the parameters also needs the sensor stopped at its standard position.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.RampingUp ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Incomplete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Complete ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposure ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.CoolDown ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Executing)
            {
                // and the user wants to change the acquisition parameters
                if (StateManager.LastSystemState.SensorState == StmSensorState.StopAtCurrentStandardPosition &&
                    StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Executing
                    && StateManager.LastSystemState.UserAction == StmUserAction.ChangeAcquisitionParameters)
                    return true;
            }

            // Starting an acquisition is the strictest case: real-time must be exactly Ready, not
            // any of the running states accepted above.
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready &&
                StateManager.LastSystemState.SensorState == StmSensorState.StopAtCurrentStandardPosition &&
                StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Executing &&
                StateManager.LastSystemState.UserAction == StmUserAction.ExecuteAcquisition)
                return true;


            // Any other combination, such as an action arriving while the control module is Off or
            // Standby, blocks the change.
            return false;
        }

        /// <summary>
        /// Maps each reported real-time state to a timer update, a user message or a state change.
        /// Cases that end in break fall through to the final UpdateVerifySystem call with the
        /// reported state. Cases that end in return make their own call, and the default makes
        /// none. The transition checks compare the incoming state with
        /// LastSystemState.RealTimeState as read before any UpdateVerifySystem call in this method.
        /// </summary>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.ErrorState:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2401, "StmRealTimeState is {0}", args.CurrentState);
                    // True is passed on every path that may leave this state, here and in the
                    // other handlers; paths that only inform the user or record a state pass
                    // false.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // Set before the switch, so the flag is already in place whenever
                        // FinalizeState runs.
                        TMJInterruptRequired = true;

                        // Hands control to StmSafeState and names this state and the real-time
                        // signal as the source.
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;

                // Startup and link reports during setup mean the real-time subsystem is not ready.
                // The user is told StmNotReady and the machine goes to the safe state, and these
                // cases are traced at Error level rather than Warning.
                case StmRealTimeState.InitialDriverState:
                case StmRealTimeState.Up:
                case StmRealTimeState.CommunicationDown:
                case StmRealTimeState.CommunicationUp:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2402, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        // This code stays in the parameter set after the send.
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;

                        OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);

                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;


                case StmRealTimeState.RampingUp:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2403, "StmRealTimeState is {0}", args.CurrentState);
                    // Ramp-up restarts the exposure timer at 0 with cool-down -1. Each timer case
                    // sends -1 for whichever timer it does not carry.
                    CurrentDeviceParameters.ExposureTime = 0;
                    CurrentDeviceParameters.CoolDownTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateTimers, CurrentDeviceParameters);

                    break;

                case StmRealTimeState.Executing:
                    // Executing reported right after Acquiring, Incompatible, Unknown, Ready or
                    // Communicating is reported as a subsystem communication error with the device
                    // error code, and the state is not left. Example: previous Ready and incoming
                    // Executing send SubsystemCommunicateError and return.
                    if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Acquiring
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Incompatible
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Unknown
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Communicating)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2404, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                            args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SubsystemCommunicateError;
                            CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;

                            OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        }
                        return;
                    }

                    // Otherwise Executing is accepted only as a repeat of Executing; any other
                    // predecessor, for example Exposure or CoolDown, sends StmNotReady and stays.
                    if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.Executing)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2405, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                            OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        }
                        return;
                    }

                    // An accepted Executing forwards the reported cool-down time and marks
                    // exposure as -1.
                    CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                    CurrentDeviceParameters.ExposureTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateCoolDownTimer, CurrentDeviceParameters);
                    break;

                case StmRealTimeState.CoolDown:

                    // CoolDown is accepted after CoolDown or Exposure. Entering it from any other
                    // state is treated as not ready.
                    if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.CoolDown
                        && StateManager.LastSystemState.RealTimeState != StmRealTimeState.Exposure)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2406, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                            OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        }
                        return;
                    }
                    // An accepted CoolDown updates the cool-down timer the same way as Executing.
                    CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                    CurrentDeviceParameters.ExposureTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateCoolDownTimer, CurrentDeviceParameters);
                    break;

                case StmRealTimeState.Exposure:
                    // Exposure is accepted only after Exposure or RampingUp; any other predecessor
                    // sends StmNotReady without leaving the state.
                    if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.Exposure
                        && StateManager.LastSystemState.RealTimeState != StmRealTimeState.RampingUp)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2407, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                            OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        }
                        return;
                    }

                    // During exposure the report's cool-down time is forwarded, not its exposure
                    // time.
                    CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                    CurrentDeviceParameters.ExposureTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateCoolDownTimer, CurrentDeviceParameters);
                    break;

                // Shutdown is the normal exit. No user message is sent, the flag stays false, and
                // control passes to StmAcquisitionColumnMotionState.
                case StmRealTimeState.Shutdown:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2408, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
                    {
                        StateManager.ReplaceActiveState(StmAcquisitionColumnMotionState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;


                case StmRealTimeState.Ready:
                    // Ready forwards the reported exposure time. Because this case breaks,
                    // UpdateVerifySystem then runs after the switch with Ready.
                    CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    CurrentDeviceParameters.CoolDownTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateTimers, CurrentDeviceParameters);
                    break;

                case StmRealTimeState.Incompatible:
                case StmRealTimeState.Acquiring:
                    // Incompatible and Acquiring are tolerated as repeats of themselves or after
                    // Ready, and fall through to the common update; any other predecessor is
                    // handled as a fault.
                    if (StateManager.LastSystemState.RealTimeState == args.CurrentState
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready)
                    {
                        break;
                    }
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2409, "StmRealTimeState is {0}", args.CurrentState);
                    // The fault is recorded as Down, not as the reported state, and leads to the
                    // safe state.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Down, 0, true))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                        OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;

                case StmRealTimeState.Incomplete:
                case StmRealTimeState.Complete:
                    // Incomplete and Complete are handled like Ready and forward the exposure
                    // time.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2440, "StmRealTimeState is {0}", args.CurrentState);
                    CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    CurrentDeviceParameters.CoolDownTime = -1;
                    OnSignalToControlModule(StmCommandToControlModule.UpdateTimers, CurrentDeviceParameters);
                    break;

                case StmRealTimeState.Unknown:
                    // Unknown follows the same rule as Acquiring: it is tolerated after Unknown or
                    // Ready, and otherwise recorded as Down and sent to the safe state.
                    if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Unknown
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready)
                    {
                        break;
                    }
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2441, "StmRealTimeState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Down, 0, true))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                        OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);

                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;

                case StmRealTimeState.Communicating:
                    // Communicating is tolerated when it repeats or follows Ready.
                    if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Communicating
                        || StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready)
                    {
                        break;
                    }
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2442, "StmRealTimeState is {0}", args.CurrentState);

                    // Same fault path as Unknown and Acquiring, recorded as Down.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.Down, 0, true))
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.StmNotReady;
                        OnSignalToControlModule(StmCommandToControlModule.InformUserRealTime, CurrentDeviceParameters);
                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    return;

                // Unlisted states are ignored without calling UpdateVerifySystem.
                default:
                    return;
            }
            // Reached only from cases that end in break: RampingUp, accepted Executing, CoolDown
            // or Exposure, Ready, tolerated Incompatible, Acquiring, Unknown or Communicating,
            // Incomplete and Complete.
            UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
        }

        /// <summary>
        /// Sensor faults and interrupts lead to the safe state, and the two motion states are only
        /// recorded. Any other sensor state is ignored without calling UpdateVerifySystem.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmSensorState.ErrorState:
                case StmSensorState.SensorStateUnknown:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2410, "StmSensorState is {0}", args.CurrentState);
                    // ErrorState and SensorStateUnknown switch states without informing the user;
                    // the interrupt cases below also send SensorNotReady.
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true) == true)
                    {
                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                case StmSensorState.DeviceInteruptOccurred:
                case StmSensorState.OverheatInteruptOccurred:
                case StmSensorState.CollisionInteruptOccurred:
                case StmSensorState.FatalCommunicationErrorOccurred:

                   StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2413, "StmSensorState is {0}", args.CurrentState);
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                    {
                        CurrentDeviceParameters.SensorMessageCode = MessageCode.SensorNotReady;
                        OnSignalToControlModule(StmCommandToControlModule.InformUserSensor, CurrentDeviceParameters);

                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                case StmSensorState.StopAtCurrentStandardPosition:
                case StmSensorState.ExecutingMotionControlProfile:
                    // Normal motion reports are recorded with false and never change the state.
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    break;
            }
        }

        /// <summary>
        /// Acts only on ErrorState, Off, Standby and Executing. For Executing, the reported user
        /// action selects the next state or the message shown to the user.
        /// </summary>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.ErrorState:

                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2420, "StmControlModuleState is {0}", args.CurrentState);
                    // A control-module fault goes to the safe state without a user message.
                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true) == true)
                    {
                        TMJInterruptRequired = true;

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                case StmControlModuleState.Off:
                case StmControlModuleState.Standby:

                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2421, "StmControlModuleState is {0}", args.CurrentState);
                    // Off or Standby triggers a new state query to the control module, and the
                    // state is recorded without leaving this one.
                    OnSignalToControlModule(StmCommandToControlModule.RequestState);
                    UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    break;

                case StmControlModuleState.Executing:

                    // ExecuteAcquisition, Restart, ChangeAcquisitionParameters, HaltImaging and
                    // InterruptOffSidescan pass the action with true and may leave the state.
                    // ResendParameters, Abort, Recalibrate and the default pass 0 with false and
                    // stay here.
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.ExecuteAcquisition:

                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2422, "CurrentAction is {0}", args.CurrentAction);

                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true) == true)
                            {
                                // these are the new settings ...
                                StateManager.LastSystemState.AcquisitionParameters = args.CurrentParameters;

                                // The parameters from the control module are stored before the
                                // switch and replace those sent on entry.
                                StateManager.ReplaceActiveState(StmAcquisitionMotionToEntryExitState.StateId, StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                // When the request is refused, the message depends on the
                                // real-time state: Exposure, CoolDown or Executing gives
                                // ProfileArgumentNotSupported, and anything else gives
                                // DeviceNotReadyForProtocol.
                                if(StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposure ||
                                StateManager.LastSystemState.RealTimeState == StmRealTimeState.CoolDown ||
                                StateManager.LastSystemState.RealTimeState == StmRealTimeState.Executing)
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2423, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                        StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                                    CurrentDeviceParameters.UserMessageCode = MessageCode.ProfileArgumentNotSupported;
                                    OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                                }
                                else
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2424, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                        StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                                    CurrentDeviceParameters.UserMessageCode = MessageCode.DeviceNotReadyForProtocol;
                                    OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                                }
                            }

                            break;

                        case StmUserAction.Restart:

                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2425, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true) == true)
                            {
                                // Restart goes back to StmTestSetupState.
                                StateManager.ReplaceActiveState(StmTestSetupState.StateId, StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2426, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                    StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                                CurrentDeviceParameters.UserMessageCode = MessageCode.DeviceNotReadyForProtocol;
                                OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                            }
                            break;

                        case StmUserAction.ChangeAcquisitionParameters:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2427, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true) == true)
                            {
                                // The latest real-time parameters are copied in so that the
                                // ChangeAcquisitionParams command carries them; control then
                                // passes to StmAcquisitionUserOptionsState.
                                CurrentDeviceParameters.CurrentRealTimeParameters = StateManager.LastSystemState.RealTimeParameters;
                                OnSignalToControlModule(StmCommandToControlModule.ChangeAcquisitionParams, CurrentDeviceParameters);

                                StateManager.ReplaceActiveState(StmAcquisitionUserOptionsState.StateId, StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2428, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                    StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                                CurrentDeviceParameters.UserMessageCode = MessageCode.DeviceNotReadyForProtocol;
                                OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                            }
                            break;

                        case StmUserAction.ResendParameters:

                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false) == true)
                            {
                                // The new parameters replace the stored ones, and the entry
                                // sequence is repeated: send them to real-time, recompute the
                                // dosage and prepare again.
                                StateManager.LastSystemState.AcquisitionParameters = args.CurrentParameters;
                                OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
                                // The dosage comes from args.CurrentParameters, the same
                                // parameters just stored in LastSystemState.
                                CurrentDeviceParameters.AcquisitionDosage = args.CurrentParameters.CalculateDosage();

                                OnSignalToControlModule(StmCommandToControlModule.PrepareForAcquisition, CurrentDeviceParameters);
                            }
                            break;

                        case StmUserAction.Abort:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2429, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false) == true)
                            {
                                // Abort sends the safe configuration directly but stays in this
                                // state and leaves TMJInterruptRequired unchanged, so
                                // FinalizeState repeats it only if an error path sets the flag
                                // later.
                                OnSignalToSensor(StmCommandToSensor.ConfigureSafe);
                                OnSignalToControlModule(StmCommandToControlModule.ConfigureSafe);
                            }
                            break;

                        case StmUserAction.Recalibrate:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2430, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false) == true)
                            {
                                // Recalibrate only shows the RotateAwayFromBite message; no
                                // command goes to the sensor.
                                CurrentDeviceParameters.UserMessageCode = MessageCode.RotateAwayFromBite;
                                OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                            }
                            break;

                        case StmUserAction.HaltImaging:
                        case StmUserAction.InterruptOffSidescan:

                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2440, "CurrentAction is {0}", args.CurrentAction);
                            if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true) == true)
                            {
                                // The halt command carries the current real-time parameters, and
                                // control then passes to StmMaintenanceState.
                                CurrentDeviceParameters.CurrentRealTimeParameters = StateManager.LastSystemState.RealTimeParameters;
                                OnSignalToControlModule(StmCommandToControlModule.HaltImaging, CurrentDeviceParameters);

                                StateManager.ReplaceActiveState(StmMaintenanceState.StateId, StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2440, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}",
                                    StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                                // A refused halt leaves the state unchanged and tells the user
                                // DeviceNotReadyForProtocol.
                                CurrentDeviceParameters.UserMessageCode = MessageCode.DeviceNotReadyForProtocol;
                                OnSignalToControlModule(StmCommandToControlModule.InformUser, CurrentDeviceParameters);
                            }
                            break;

                        default:
                            // Allow other valid user actions to occur except those we just detected and handled
                            UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                            break;
                    }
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
