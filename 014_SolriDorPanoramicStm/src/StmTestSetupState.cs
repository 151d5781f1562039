/*
 * Runs the test setup step of a state machine driven by StmStateManager. On entry it sends the
 * stored acquisition parameters to the real-time side, disables the collimators and sends a zero
 * acquisition dosage. Each later real-time or control-module signal is checked against the last
 * recorded system state. Expected sequences forward rotor or acquisition parameters. Out-of-order
 * or interrupt states raise reports and, when UpdateVerifySystem returns true, replace this state
 * with the safe, column-motion, entry/exit or user-options state. Every handover to the safe state
 * sets a flag, so FinalizeState then sends a TMJInterrupt to the control module.
 */
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;
using SolriDor.Common;

namespace SolriDor.Panoramic.Stm
{
    public sealed class StmTestSetupState : StmBaseState
    {
        /// <summary>
        /// Set only on paths that then replace this state with StmSafeState, and cleared on each
        /// InitializeState. FinalizeState reads it to decide whether to mark the sensor status
        /// Unknown and send a TMJInterrupt after base finalization.
        /// </summary>
        private Boolean TMJInterruptRequired;
        /// <summary>
        /// One parameter block is reused for every command sent to the control module. Each handler
        /// sets only the fields its command needs. Values from earlier signals, such as a message
        /// code or a device error code, stay in the block until they are overwritten or until
        /// InitializeState resets it.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;

        public StmTestSetupState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Reset here so the block starts cleared even before the first InitializeState.
            CurrentDeviceParameters.Reset();
        }

        /// <summary>
        /// Passed as the replaced state in every ReplaceActiveState call below and as the source in
        /// OnSignalToRealTime.
        /// </summary>
        public static StmDriverState StateId { get { return StmDriverState.TestSetup; } }

        public override void InitializeState()
        {
            // Cleared on every entry so neither the flag nor any parameter left from an earlier
            // activation reaches the commands sent below.
            TMJInterruptRequired = false;
            CurrentDeviceParameters.Reset();

            base.InitializeState();

            // Sends the acquisition parameters already held on the manager's last system state.
            // The UserSegmentExtended handler later overwrites this object and sends it again the
            // same way.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            // The collimators are disabled first. The dosage is then written into the shared block
            // before SetAcquisitionDosage, because that command carries the whole block rather
            // than a single value.
            OnSignalToControlModule(StmCommandToControlModule.DisableCollimators);
            CurrentDeviceParameters.AcquisitionDosage = 0;  // Disable
            OnSignalToControlModule(StmCommandToControlModule.SetAcquisitionDosage, CurrentDeviceParameters);
        }

        public override void FinalizeState()
        {
            base.FinalizeState();

            // Runs after the base finalization and only when a safe-state handover set the flag.
            // The sensor status is marked Unknown before the interrupt command goes out.
            if (TMJInterruptRequired == true)
            {
                StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                OnSignalToControlModule(StmCommandToControlModule.TMJInterrupt);
            }
        }

        /// <summary>
        /// Returns true when the last recorded system state matches one accepted combination,
        /// otherwise false. The interrupt, completion and timeout real-time states pass regardless
        /// of the other fields, as do a control-module CriticalInterrupt and HeatStorage. Motion,
        /// segment and generator states pass only together with DisabledCollimators and a
        /// UserRestart or UserCancel action. For example, GeneratorReady with DisabledCollimators
        /// and UserCancel returns true, while the same state with UserDiscontinue returns false.
        /// </summary>
        protected override Boolean VerifySystemCanChange()
        {
            // Independent
            // Kill Immediately
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.RealTimeInterrupt ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExecutionCompleted ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.TMJInterrupt ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.RealTimeTimeout ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExecutionTimeout)
            {
                // Every check returns true on its own, so the order of the blocks does not change
                // the result; only the combinations matter.
                return (true);
            }

            // Kill
            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.CriticalInterrupt)
            {
                return (true);
            }

            // Dependent
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionInit ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionSync ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SegmentInit ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SegmentExtended ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorMeasure ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorReady ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorCooldown) &&
                (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.DisabledCollimators &&
                StateManager.LastSystemState.UserAction == StmUserAction.UserRestart))
            {
                return (true);
            }

            // Kill
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.HeatStorage)
            {
                return (true);
            }

            // Dependent
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionInit ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionSync ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SegmentInit ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.SegmentExtended ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorMeasure ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorReady ||
                StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorCooldown) &&
                (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.DisabledCollimators &&
                StateManager.LastSystemState.UserAction == StmUserAction.UserCancel))
            {
                return (true);
            }

            // Dependent
            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionInit &&
                StateManager.LastSystemState.ControlModuleState == StmControlModuleState.DisabledCollimators &&
                StateManager.LastSystemState.UserAction == StmUserAction.UserDiscontinue)
            {
                // Unlike restart and cancel, discontinue is accepted only while the real-time side
                // is in MotionInit. For example, SegmentInit with DisabledCollimators and
                // UserDiscontinue falls through to false.
                return (true);
            }

            // Any other combination blocks the change, including a motion or segment state whose
            // collimators are not disabled.
            return (false);
        }

        /// <summary>
        /// Each case compares the incoming state with the last recorded real-time state. Cases that
        /// end in break reach the UpdateVerifySystem call after the switch. Cases that return skip
        /// it, having either made their own call or, for unlisted states, none. Throughout, the
        /// calls that may lead to ReplaceActiveState pass true as the last argument; the others
        /// pass false.
        /// </summary>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                // A real-time interrupt only logs a warning and, if UpdateVerifySystem returns
                // true, hands over to the safe state. Unlike the timeout cases, it sends no
                // report.
                case StmRealTimeState.RealTimeInterrupt:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2451, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, true) == true)
                        {
                            // Set before the handover, because FinalizeState is where the flag is
                            // read.
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                        return;
                    }
                // TMJ interrupt and both timeouts share one path. When UpdateVerifySystem returns
                // true, it reports a SystemMonitorError, sets the flag and replaces this state
                // with the safe state, in that order.
                case StmRealTimeState.TMJInterrupt:
                case StmRealTimeState.RealTimeTimeout:
                case StmRealTimeState.ExecutionTimeout:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2452, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, true) == true)
                        {
                            CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                            OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters);
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                        return;
                    }
                // Sends rotor parameters with no sequence check, using a zero exposure time and a
                // -1 cool-down. It then breaks, so the state is recorded after the switch.
                case StmRealTimeState.MotionSync:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2453, "StmRealTimeState is {0}", args.CurrentState);
                        CurrentDeviceParameters.ExposureTime = 0; // Column Move Only Exposure
                        CurrentDeviceParameters.CoolDownTime = -1;
                        OnSignalToControlModule(StmCommandToControlModule.SetRotorParameters, CurrentDeviceParameters);
                        break;
                    }
                // The branch depends on the last recorded real-time state. After MotionReady, for
                // example, the result is a GeneratorError report carrying the device error code.
                // After any other different state, such as GeneratorReady, the result is a
                // SystemMonitorError report. Only a repeated GeneratorCooldown copies the new
                // cool-down time and queries the rotor.
                case StmRealTimeState.GeneratorCooldown:
                    {
                        if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionReadyD2 ||
                            StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionReady ||
                            StateManager.LastSystemState.RealTimeState == StmRealTimeState.SegmentReady ||
                            StateManager.LastSystemState.RealTimeState == StmRealTimeState.MotionInit ||
                            StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposing ||
                            StateManager.LastSystemState.RealTimeState == StmRealTimeState.ExposureCompleted)
                        {
                            // The trace carries the system and subsystem error codes from the
                            // signal, which are not otherwise used here.
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2454, 
                                "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", 
                                args.CurrentState, args.CurrentParameters.SystemErrorCode, 
                                args.CurrentParameters.SubSystemErrorCode);
                           
                            // Neither error branch in this case changes state: the call passes
                            // false, and the handler returns after at most one report.
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, false) == true)
                            { 
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.GeneratorError;
                                // Only this branch fills DeviceErrorCode. The value then stays in
                                // the block for any later report until InitializeState resets it.
                                CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters); 
                            } 
                            return; 
                        }
                        else if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.GeneratorCooldown)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2455, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, false) == true)
                            { 
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters); 
                            } 
                            return;
                        }
                        else
                        {
                            // The cool-down time is carried with ExposureTime set to -1. This is
                            // the reverse of the SetRotorParameters paths, which fill ExposureTime
                            // and set CoolDownTime to -1.
                            CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                            CurrentDeviceParameters.ExposureTime = -1;
                            OnSignalToControlModule(StmCommandToControlModule.GetRotorParameters, CurrentDeviceParameters);
                        }
                        break;
                    }
                case StmRealTimeState.GeneratorReady:
                    {
                        // GeneratorReady is accepted only as a repeat of itself. Arriving from any
                        // other state, including GeneratorMeasure, produces a SystemMonitorError
                        // report without a state change.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.GeneratorReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2456, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, false) == true)
                            {
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters);
                            }
                            return;
                        }
                        else
                        {
                            CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                            CurrentDeviceParameters.ExposureTime = -1;
                            OnSignalToControlModule(StmCommandToControlModule.GetRotorParameters, CurrentDeviceParameters);
                        }
                        break;
                    }
                case StmRealTimeState.GeneratorMeasure:
                    {
                        // GeneratorMeasure is accepted after MotionSync or as a repeat. For
                        // example, MotionSync then GeneratorMeasure sends GetRotorParameters,
                        // while MotionInit then GeneratorMeasure only reports.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.GeneratorMeasure &&
                            StateManager.LastSystemState.RealTimeState != StmRealTimeState.MotionSync)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2457, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, false) == true)
                            {
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters);
                            }
                            return;
                        }
                        else
                        {
                            CurrentDeviceParameters.CoolDownTime = args.CurrentParameters.CoolDownTime;
                            CurrentDeviceParameters.ExposureTime = -1;
                            OnSignalToControlModule(StmCommandToControlModule.GetRotorParameters, CurrentDeviceParameters);
                        }
                        break;
                    }
                // This is the only real-time case that hands over to a state other than the safe
                // state. On a true result it moves to the column-motion test state without setting
                // the TMJ flag.
                case StmRealTimeState.HeatStorage:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2458, "StmRealTimeState is {0}", args.CurrentState);
                        if (UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, true) == true)
                        {
                            StateManager.ReplaceActiveState(StmTestColumnMotionState.StateId, StateId, StmSignal.RealTime);
                        }
                        return;
                    }
                // Passes the signal's exposure time through SetRotorParameters with no sequence
                // check. MotionInit is also the predecessor that most of the ready and exposing
                // checks below accept.
                case StmRealTimeState.MotionInit:
                    {
                        CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                        CurrentDeviceParameters.CoolDownTime = -1;
                        OnSignalToControlModule(StmCommandToControlModule.SetRotorParameters, CurrentDeviceParameters);
                        break;
                    }
                case StmRealTimeState.MotionReady:
                case StmRealTimeState.MotionReadyD2:
                    {
                        // Compares against args.CurrentState itself, so each ready state is
                        // accepted only after itself or MotionInit. MotionInit then MotionReadyD2
                        // passes, but MotionReady then MotionReadyD2 takes the error path.
                        if (StateManager.LastSystemState.RealTimeState != args.CurrentState &&
                            StateManager.LastSystemState.RealTimeState != StmRealTimeState.MotionInit)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2459, "StmRealTimeState is {0}", args.CurrentState);
                            // On a sequence error the code passed is ExecutionCompleted rather
                            // than the received state, with true as the last argument. A true
                            // result leads to a report, the flag and the safe state. The same
                            // pattern repeats in the segment and exposure cases below.
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)StmRealTimeState.ExecutionCompleted, 0, true) == true)
                            { 
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters); 
                                TMJInterruptRequired = true; 
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime); 
                            } 
                            return;
                        }
                        break;
                    }
                case StmRealTimeState.SegmentInit:
                case StmRealTimeState.SegmentExtended:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2490, "StmRealTimeState is {0}", args.CurrentState);
                        // Both segment states log, then forward the signal's exposure time the
                        // same way MotionInit does.
                        CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                        CurrentDeviceParameters.CoolDownTime = -1;
                        OnSignalToControlModule(StmCommandToControlModule.SetRotorParameters, CurrentDeviceParameters);
                        break;
                    }
                case StmRealTimeState.SegmentReady:
                    {
                        // SegmentReady is accepted after itself or MotionInit. For example,
                        // SegmentExtended then SegmentReady is treated as a sequence error.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.SegmentReady &&
                            StateManager.LastSystemState.RealTimeState != StmRealTimeState.MotionInit)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2491, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)StmRealTimeState.ExecutionCompleted, 0, true) == true)
                            {
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters);
                                TMJInterruptRequired = true;
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                            }
                            return;
                        }
                        break;
                    }
                case StmRealTimeState.Exposing:
                    {
                        // Exposing is accepted after itself or MotionInit. A ready or
                        // segment-ready state directly before it therefore takes the error path.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.Exposing &&
                            StateManager.LastSystemState.RealTimeState != StmRealTimeState.MotionInit)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2492, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)StmRealTimeState.ExecutionCompleted, 0, true) == true)
                            {
                                CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                                OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters);
                                TMJInterruptRequired = true;
                                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                            }
                            return;
                        }
                        break;
                    }
                case StmRealTimeState.ExposureCompleted:
                    {
                        // ExposureCompleted is accepted only after Exposing or itself; MotionInit
                        // is not enough here.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.ExposureCompleted &&
                            StateManager.LastSystemState.RealTimeState != StmRealTimeState.Exposing)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2493, "StmRealTimeState is {0}", args.CurrentState);
                            if (UpdateVerifySystem(StmSignal.RealTime, (Int32)StmRealTimeState.ExecutionCompleted, 0, true) == true)
                            { CurrentDeviceParameters.RealTimeMessageCode = MessageCode.SystemMonitorError;
                            OnSignalToControlModule(StmCommandToControlModule.GenerateReport, CurrentDeviceParameters); 
                            TMJInterruptRequired = true; 
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime); 
                            } 
                            return;
                        }
                        break;
                    }
                // Unlisted real-time states return before the final call, so UpdateVerifySystem
                // never sees them.
                default:
                    {
                        // Unhandled State
                        return;
                    }
            }

            // Reached only through break. That covers MotionSync, MotionInit, the two segment-init
            // states, the repeated generator states, and the ready, exposing and completed states
            // whose sequence check passed.
            UpdateVerifySystem(StmSignal.RealTime, (Int32)args.CurrentState, 0, false);
        }

        /// <summary>
        /// Sensor signals are ignored while this state is active.
        /// </summary>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        /// <summary>
        /// Follows the same break-or-return pattern as the real-time handler. CommandTimeout,
        /// Completed and unrecognised user actions under DisabledCollimators reach the final call;
        /// every other path returns.
        /// </summary>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmControlModuleState.CriticalInterrupt:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2470, "StmControlModuleState is {0}", args.CurrentState);
                        // A control-module critical interrupt goes straight to the safe state with
                        // the flag set and sends no report.
                        if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, 0, true) == true)
                        {
                            TMJInterruptRequired = true;
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                        }
                        return;
                    }
                case StmControlModuleState.CommandTimeout:
                case StmControlModuleState.Completed:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2471, "StmControlModuleState is {0}", args.CurrentState);
                        // A command timeout or completion is answered by disabling the collimators
                        // again, and the state is then recorded after the switch.
                        OnSignalToControlModule(StmCommandToControlModule.DisableCollimators);
                        break;
                    }
                case StmControlModuleState.DisabledCollimators:
                    {
                        // The discontinue, restart and cancel cases pass the action code to
                        // UpdateVerifySystem along with true. The other actions pass 0 and false,
                        // so they never hand over.
                        switch (args.CurrentAction)
                        {
                            case StmUserAction.UserDiscontinue:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2472, "CurrentAction is {0}", args.CurrentAction);
                                    // On a false result the message depends on the real-time
                                    // state: a generator state gives AcquisitionFailed and
                                    // anything else gives UserActionFailed.
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, (Int32)args.CurrentAction, true) == true)
                                    {
                                        // The signal's parameters replace the stored acquisition
                                        // parameters before the entry/exit state takes over.
                                        StateManager.LastSystemState.AcquisitionParameters = args.CurrentParameters;
                                        StateManager.ReplaceActiveState(StmTestMotionToEntryExitState.StateId, StateId, StmSignal.ControlModule);
                                    }
                                    else if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorMeasure ||
                                             StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorReady ||
                                             StateManager.LastSystemState.RealTimeState == StmRealTimeState.GeneratorCooldown)
                                    {
                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2473, "User Action Failure. StmRealTimeState is {0}", StateManager.LastSystemState.RealTimeState);
                                        CurrentDeviceParameters.UserMessageCode = MessageCode.AcquisitionFailed;
                                        OnSignalToControlModule(StmCommandToControlModule.GetUserReport, CurrentDeviceParameters);
                                    }
                                    else
                                    {
                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2474, "User Action Failure. StmRealTimeState is {0}", StateManager.LastSystemState.RealTimeState);
                                        CurrentDeviceParameters.UserMessageCode = MessageCode.UserActionFailed;
                                        OnSignalToControlModule(StmCommandToControlModule.GetUserReport, CurrentDeviceParameters);
                                    }
                                    return;
                                }
                            case StmUserAction.UserRestart:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2475, "CurrentAction is {0}", args.CurrentAction);
                                    // Restart hands over to the safe state with the flag set. It
                                    // reports nothing when UpdateVerifySystem returns false.
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, (Int32)args.CurrentAction, true) == true)
                                    {
                                        TMJInterruptRequired = true;
                                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                                    }
                                    return;
                                }
                            case StmUserAction.UserCancel:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2477, "CurrentAction is {0}", args.CurrentAction);
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, (Int32)args.CurrentAction, true) == true)
                                    {
                                        // The last real-time parameters are copied into the block,
                                        // and SetUserPerformOptions is sent before the
                                        // user-options state replaces this one.
                                        CurrentDeviceParameters.CurrentRealTimeParameters = StateManager.LastSystemState.RealTimeParameters;
                                        OnSignalToControlModule(StmCommandToControlModule.SetUserPerformOptions, CurrentDeviceParameters);
                                        StateManager.ReplaceActiveState(StmTestUserOptionsState.StateId, StateId, StmSignal.ControlModule);
                                    }
                                    else
                                    {
                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2478, "User Action Failure. StmRealTimeState is {0}", StateManager.LastSystemState.RealTimeState);
                                        CurrentDeviceParameters.UserMessageCode = MessageCode.UserActionFailed;
                                        OnSignalToControlModule(StmCommandToControlModule.GetUserReport, CurrentDeviceParameters);
                                    }
                                    return;
                                }
                            case StmUserAction.UserSegmentExtended:
                                {
                                    // On a true result the signal's parameters replace the stored
                                    // ones. They are then sent to the real-time side the same way
                                    // InitializeState sends them, while this state stays active.
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, 0, false) == true)
                                    {
                                        StateManager.LastSystemState.AcquisitionParameters = args.CurrentParameters;
                                        OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
                                    }
                                    return;
                                }
                            case StmUserAction.UserTimeOutExtended:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2479, "CurrentAction is {0}", args.CurrentAction);
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, 0, false) == true)
                                    {
                                        // Sends TMJInterrupt directly without setting the flag or
                                        // leaving this state, so FinalizeState will not send a
                                        // second one for this path.
                                        OnSignalToControlModule(StmCommandToControlModule.TMJInterrupt);
                                    }
                                    return;
                                }
                            case StmUserAction.UserCriticalError:
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2480, "CurrentAction is {0}", args.CurrentAction);
                                    if (UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, 0, false) == true)
                                    {
                                        // Raises a UserCriticalError report but keeps this state
                                        // active.
                                        CurrentDeviceParameters.UserMessageCode = MessageCode.UserCriticalError;
                                        OnSignalToControlModule(StmCommandToControlModule.GetUserReport, CurrentDeviceParameters);
                                    }
                                    return;
                                }
                            // An unrecognised action breaks out to the final UpdateVerifySystem
                            // call, whereas an unrecognised control-module state returns without
                            // one.
                            default:
                                {
                                    // Unhandled Action
                                    break;
                                }
                        }
                        break;
                    }
                default:
                    {
                        // Unhandled State
                        return;
                    }
            }

            // Records the control-module state with action 0 and false.
            UpdateVerifySystem(StmSignal.ControlModule, (Int32)args.CurrentState, 0, false);
        }

        /// <summary>
        /// This state never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }
    }
}
