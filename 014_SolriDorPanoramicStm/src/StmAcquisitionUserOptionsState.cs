/*
 * Runs the acquisition user options step of a state machine by reacting to status signals from
 * three sources: the real-time side, the sensor and the control module. InitializeState signals
 * all three on entry, and each OnSignalFrom handler then records the incoming status through
 * UpdateVerifySystem. When that call is made with its last argument set to true and returns true,
 * the handler asks the shared state manager to replace this state: error statuses lead to the safe
 * state, and user cancel, save, retry and restore lead to other states. VerifySystemCanChange
 * lists the same status combinations that these handlers pass with true. Message codes and sensor
 * parameters travel to the control module in one device parameters value that persists across
 * calls.
 */
using System;
using SolriDor.Common;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// Acquisition User Options State
    /// </summary>
    public sealed class StmAcquisitionUserOptionsState : StmBaseState
    {
        /// <summary>
        /// Reset once in the constructor and then filled in piece by piece; nothing here resets it
        /// again, so a field set by one handler, such as the sensor parameters, is still present in
        /// every later send to the control module.
        /// </summary>
        private StmDeviceParameters CurrentDeviceParameters;

        /// <summary>
        /// Gets the State Id.
        /// </summary>
        /// <value>
        /// The state id.
        /// </value>
        public new static StmDriverState StateId
        {
            get
            {
                // Every ReplaceActiveState call below passes this id as its second argument, next
                // to the target state, and InitializeState passes it when signalling the real-time
                // side.
                return StmDriverState.AcquisitionUserOptions;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StmAcquisitionUserOptionsState" /> class.
        /// </summary>
        /// <param name="stateManager">Passed in state manager.</param>
        public StmAcquisitionUserOptionsState(StmStateManager stateManager)
            : base(stateManager)
        {
            // Clears the device parameters before any handler writes message codes or sensor
            // parameters into them.
            this.CurrentDeviceParameters.Reset();
        }

        #region ## Override

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public override void InitializeState()
        {
            // The base initialization runs before this state sends any of its own signals.
            base.InitializeState();
            // Sends this state's id to the real-time side together with the acquisition parameters
            // held in the manager's last system state.
            this.OnSignalToRealTime(StmAcquisitionUserOptionsState.StateId, this.StateManager.LastSystemState.AcquisitionParameters);
            // Asks the sensor to prepare for the user options step, before the control module is
            // told which options screen to show.
            this.OnSignalToSensor(StmCommandToSensor.InitializeDataAcquisitionUserOptions);

            // The command depends on the last recorded real-time state:
            // InitializeDataAcquisitionCtReady or InitializeDevice sends the plain command, and
            // anything else sends the Pano variant. For example, a last state of DeviceFailure
            // selects AcquisitionUserOptionsPano.
            if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.InitializeDataAcquisitionCtReady ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.InitializeDevice)
            {
                this.OnSignalToControlModule(StmCommandToControlModule.AcquisitionUserOptions);
            }
            else
            {
                this.OnSignalToControlModule(StmCommandToControlModule.AcquisitionUserOptionsPano);
            }
        }

        /// <summary>
        /// Verifies the system can change.
        /// </summary>
        /// <returns>true if the system can change state.</returns>
        protected override bool VerifySystemCanChange()
        {
            // If the RealTimeState is in one of these states, it can change
            if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.CommandNotImplementedForAppMode ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.CommandNotImplementedForCurrentState ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.NvramInvalidMode ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.NvramUpdateInProgress ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.NvramInvalidSerialNumber ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.DataAcquisitionFailureCtReady ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.DataAcquisitionFailureDxReady ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.InputNotInAcceptableRange ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.UserActionNotPerformed ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ImageReacquisitionFailure ||
                this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RestoreDefaultFailure)
            {
                // Every real-time error status that a handler below passes with true is in this
                // list, including CommandNotImplementedForCurrentState, which OnSignalFromRealTime
                // substitutes for unexpected states.
                return true;
            }

            // If the SensorState is in one of these states, it can change
            if (this.StateManager.LastSystemState.SensorState == StmSensorState.InvalidCommand ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.SensorMemoryIsInvalid ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.GetSensorStateFailure ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.GetSensorParametersFailure ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.SetSensorParametersFailure ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.AcquireImageDataFromSensorFailure)
            {
                // Contains each sensor failure status for which OnSignalFromSensor requests a move
                // to the safe state.
                return true;
            }

            // If the ControlModuleState is in one of these states, it can change
            if (this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.DataIsInvalid)
            {
                // DataIsNotValid is not in this check, and its handler records it without
                // requesting a change.
                return true;
            }

            // If the SensorState is GoodTransaction or BadTransaction and the ControlModuleState is ControlModuleIsReady and the UserAction is UserCancel
            if ((this.StateManager.LastSystemState.SensorState == StmSensorState.GoodTransaction ||
                this.StateManager.LastSystemState.SensorState == StmSensorState.BadTransaction) &&
                this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ControlModuleIsReady &&
                this.StateManager.LastSystemState.UserAction == StmUserAction.UserCancel)
            {
                // Cancel is accepted after a bad transaction as well as a good one. Retry below
                // accepts only a good one, so BadTransaction with UserRetry gets no match from
                // this rule or the next.
                return true;
            }

            // If the SensorState is GoodTransaction and the ControlModuleState is ControlModuleIsReady and the UserAction is UserRetry
            if (this.StateManager.LastSystemState.SensorState == StmSensorState.GoodTransaction &&
                this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ControlModuleIsReady &&
                this.StateManager.LastSystemState.UserAction == StmUserAction.UserRetry)
            {
                return true;
            }

            // If the RealTimeState is InitializeDevice and the SensorState is GoodTransaction and the ControlModuleState is ControlModuleIsReady and the UserAction 
            // is either UserSave or UserRestore
            if (this.StateManager.LastSystemState.RealTimeState == StmRealTimeState.InitializeDevice &&
                this.StateManager.LastSystemState.SensorState == StmSensorState.GoodTransaction &&
                this.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.ControlModuleIsReady &&
                (this.StateManager.LastSystemState.UserAction == StmUserAction.UserSave ||
                this.StateManager.LastSystemState.UserAction == StmUserAction.UserRestore))
            {
                // Save and restore are accepted only while the real-time side reports
                // InitializeDevice. With InitializeDataAcquisitionCtReady, GoodTransaction,
                // ControlModuleIsReady and UserSave, and no status from the error lists, every
                // check fails and the method returns false.
                return true;
            }

            // Any combination not matched above, such as SensorManualRestartRequired with any
            // action, keeps the system in this state.
            return false;
        }

        /// <summary>
        /// Called when [signal from real time].
        /// </summary>
        /// <param name="args">event arguments.</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Real-time states not named in any case fall to the default branch and are ignored
            // without being recorded.
            switch (args.CurrentState)
            {
                case StmRealTimeState.CommandNotImplementedForAppMode:
                    // Logged as a warning. Unlike the group below, no message code is sent to the
                    // control module before the move to the safe state.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2601, "StmRealTimeState is {0}", args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, (int)StmUserAction.NoAction, true))
                    {
                        // The move to the safe state happens only when UpdateVerifySystem returns
                        // true. Otherwise the status is recorded and this state stays active.
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.RealTime);
                    }

                    break;
                case StmRealTimeState.NvramInvalidMode:
                case StmRealTimeState.DataAcquisitionFailureCtReady:
                case StmRealTimeState.UserActionNotPerformed:
                case StmRealTimeState.ImageReacquisitionFailure:
                case StmRealTimeState.DataAcquisitionFailureDxReady:
                case StmRealTimeState.NvramUpdateInProgress:
                case StmRealTimeState.RestoreDefaultFailure:
                case StmRealTimeState.InputNotInAcceptableRange:
                case StmRealTimeState.NvramInvalidSerialNumber:
                    // These statuses are logged as errors. When the change is accepted, the
                    // control module is told about an invalid real-time command before the safe
                    // state replaces this one.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2602, "StmRealTimeState is {0}", args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, (int)StmUserAction.NoAction, true))
                    {
                        // Written into the persistent device parameters, so this code stays set in
                        // every later send to the control module.
                        this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.InvalidCommandFromRealTime;
                        this.OnSignalToControlModule(StmCommandToControlModule.RealTimeMessageCode, this.CurrentDeviceParameters);

                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.RealTime);
                    }

                    break;
                case StmRealTimeState.InitializeDevice:
                case StmRealTimeState.InitializeDataAcquisitionCtReady:
                    // The comparison with the last recorded state comes before UpdateVerifySystem
                    // is called, so the information trace is written only when the state differs
                    // from the previous one, not for repeated reports.
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        // For the first occurance, log the RealTimeState.
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2603, "StmRealTimeState is {0}", args.CurrentState);
                    }

                    // Passing false means the return value is not used for a transition. These
                    // expected states are only recorded.
                    this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                    break;
                case StmRealTimeState.InvalidCommandSupplied:
                case StmRealTimeState.SystemNotInitialized:
                case StmRealTimeState.SystemInitialized:
                case StmRealTimeState.SensorMemoryIsBeingUpdated:
                case StmRealTimeState.DeviceFailure:
                    // The first arrival of one of these states is reported as
                    // CommandNotImplementedForCurrentState, which is in VerifySystemCanChange's
                    // list, instead of the received value. For example, DeviceFailure arriving
                    // while the last state is InitializeDevice is logged, sent to the control
                    // module as an invalid real-time command, and leads to the safe state.
                    if (this.StateManager.LastSystemState.RealTimeState != args.CurrentState)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2604, "StmRealTimeState is {0}", args.CurrentState);
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)StmRealTimeState.CommandNotImplementedForCurrentState, (int)StmUserAction.NoAction, true))
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.InvalidCommandFromRealTime;
                            this.OnSignalToControlModule(StmCommandToControlModule.RealTimeMessageCode, this.CurrentDeviceParameters);

                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.RealTime);
                        }
                    }
                    else
                    {
                        // A repeat of the state that was last recorded is stored as received,
                        // without a message or a transition.
                        this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when [signal from sensor].
        /// </summary>
        /// <param name="args">event arguments.</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // Sensor states not listed fall to the default branch and are dropped without being
            // recorded.
            switch (args.CurrentState)
            {
                case StmSensorState.InvalidCommand:
                case StmSensorState.SensorMemoryIsInvalid:
                    // Logged as a warning, and the safe state is requested without sending a
                    // message code to the control module.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2610, "StmSensorState is {0}", args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, (int)StmUserAction.NoAction, true))
                    {
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.Sensor);
                    }

                    break;
                case StmSensorState.GetSensorStateFailure:
                case StmSensorState.GetSensorParametersFailure:
                case StmSensorState.SetSensorParametersFailure:
                case StmSensorState.AcquireImageDataFromSensorFailure:
                    // All four failure statuses share one error trace, and when the change is
                    // accepted they send the same InvalidCommandFromSensor code to the control
                    // module.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2616, "StmSensorState is {0}", args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, (int)StmUserAction.NoAction, true))
                    {
                        this.CurrentDeviceParameters.SensorMessageCode = MessageCode.InvalidCommandFromSensor;
                        this.OnSignalToControlModule(StmCommandToControlModule.SensorMessageCode, this.CurrentDeviceParameters);

                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.Sensor);
                    }

                    break;
                case StmSensorState.GetSensorParametersSuccess:
                    // The parameters are stored both in the manager's shared system state and in
                    // this state's device parameters, and then forwarded to the control module. No
                    // status is recorded and no transition follows.
                    this.StateManager.LastSystemState.SensorParameters = args.CurrentParameters;
                    this.CurrentDeviceParameters.CurrentSensorParameters = args.CurrentParameters;
                    this.OnSignalToControlModule(StmCommandToControlModule.DeviceParameters, this.CurrentDeviceParameters);
                    break;
                case StmSensorState.GoodTransaction:
                case StmSensorState.BadTransaction:
                case StmSensorState.SensorManualRestartRequired:
                    // Transaction results are only recorded here. They become relevant when a
                    // later user action from the control module is checked against the sensor
                    // state in VerifySystemCanChange.
                    this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when [signal from control module].
        /// </summary>
        /// <param name="args">event arguments.</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Control module states not handled here fall to the default branch and are ignored.
            switch (args.CurrentState)
            {
                // Invalid data is the only control module status that can lead to the safe state.
                case StmControlModuleState.DataIsInvalid:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2620, "StmControlModuleState is {0}", args.CurrentState);
                    if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)StmUserAction.NoAction, true))
                    {
                        this.StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.ControlModule);
                    }

                    break;
                case StmControlModuleState.DataIsNotValid:
                    // Although it is traced at error level, this status is recorded with false and
                    // never causes a transition.
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 2621, "StmControlModuleState is {0}", args.CurrentState);
                    this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                    break;
                case StmControlModuleState.UserFailure:
                    StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2628, "StmControlModuleState is {0}", args.CurrentState);
                    // Re-sends the plain user options command, not the choice between the plain
                    // and Pano variants that InitializeState makes, and then records the failure
                    // without changing state.
                    this.OnSignalToControlModule(StmCommandToControlModule.AcquisitionUserOptions);
                    this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                    break;
                case StmControlModuleState.ControlModuleIsReady:
                    // When the control module is ready, the user's action decides the next step.
                    // Cancel, save, retry and restore request a transition, and a rejected request
                    // sends InvalidUserResponse back while this state stays active.
                    switch (args.CurrentAction)
                    {
                        case StmUserAction.UserCancel:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2622, "CurrentAction is {0}", args.CurrentAction);
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                // A confirmed cancel returns to the acquisition setup state.
                                this.StateManager.ReplaceActiveState(StmAcquisitionSetupState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                // The trace includes the last real-time and sensor states, which
                                // are the values VerifySystemCanChange combines with the action.
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2623, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}", this.StateManager.LastSystemState.RealTimeState, this.StateManager.LastSystemState.SensorState);
                                this.CurrentDeviceParameters.UserMessageCode = MessageCode.InvalidUserResponse;
                                this.OnSignalToControlModule(StmCommandToControlModule.UserMessageCode, this.CurrentDeviceParameters);
                            }

                            break;
                        case StmUserAction.UserSave:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2624, "CurrentAction is {0}", args.CurrentAction);
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                // Save and restore both lead to the maintenance state. Restore
                                // also sends a command to the sensor.
                                this.StateManager.ReplaceActiveState(StmMaintenanceState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2625, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}", this.StateManager.LastSystemState.RealTimeState, this.StateManager.LastSystemState.SensorState);
                                this.CurrentDeviceParameters.UserMessageCode = MessageCode.InvalidUserResponse;
                                this.OnSignalToControlModule(StmCommandToControlModule.UserMessageCode, this.CurrentDeviceParameters);
                            }

                            break;
                        case StmUserAction.UserRetry:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2626, "CurrentAction is {0}", args.CurrentAction);
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                // A confirmed retry moves to the image retransmit state, which
                                // VerifySystemCanChange allows only after a good transaction.
                                this.StateManager.ReplaceActiveState(StmAcquisitionImageRetransmitState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.ControlModule);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2627, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}", this.StateManager.LastSystemState.RealTimeState, this.StateManager.LastSystemState.SensorState);
                                this.CurrentDeviceParameters.UserMessageCode = MessageCode.InvalidUserResponse;
                                this.OnSignalToControlModule(StmCommandToControlModule.UserMessageCode, this.CurrentDeviceParameters);
                            }

                            break;
                        case StmUserAction.UserGenerateDiagnosticInformation:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2629, "CurrentAction is {0}", args.CurrentAction);
                            // Asks the sensor for debugging information and stays in this state.
                            // The action is recorded as NoAction, not as the diagnostic request.
                            this.OnSignalToSensor(StmCommandToSensor.GetDebuggingInformation);
                            this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                            break;
                        case StmUserAction.UserRestore:
                            StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 2630, "CurrentAction is {0}", args.CurrentAction);
                            if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
                            {
                                // The maintenance state replaces this one before the
                                // RestoreDefault command is sent to the sensor, so the command
                                // goes out after the transition request.
                                this.StateManager.ReplaceActiveState(StmMaintenanceState.StateId, StmAcquisitionUserOptionsState.StateId, StmSignal.ControlModule);
                                this.OnSignalToSensor(StmCommandToSensor.RestoreDefault);
                            }
                            else
                            {
                                StmStateManager.StmTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 2631, "User Action Failure. StmRealTimeState is {0}, StmSensorState is {1}", this.StateManager.LastSystemState.RealTimeState, this.StateManager.LastSystemState.SensorState);
                                this.CurrentDeviceParameters.UserMessageCode = MessageCode.InvalidUserResponse;
                                this.OnSignalToControlModule(StmCommandToControlModule.UserMessageCode, this.CurrentDeviceParameters);
                            }

                            break;
                        default:
                            // Any other action while the control module is ready is recorded as
                            // NoAction and has no further effect.
                            this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)StmUserAction.NoAction, false);
                            break;
                    }

                    break;
                // Control module states other than the four handled above are not recorded.
                default:
                    break;
            }
        }

        #endregion ## Override

        /// <summary>
        /// This state never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnStateTimer(object args)
        {
        }
    }
}
