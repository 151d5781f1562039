/*
 * Runs the acquisition-ready step of the STM state machine. On entry it tells the real-time
 * controller this state's id and the last acquisition parameters, and it disables flag shifting on
 * the control module; on exit it enables flag shifting again. While active, it sends each relevant
 * real-time, sensor and control module event through UpdateVerifySystem. When that returns true,
 * it asks the state manager to replace this state with the safe, column-motion or acquisition
 * state. VerifySystemCanChange lists the same system conditions these handlers act on.
 * TMJInterruptRequired links the handlers to FinalizeState, which turns the TMJ interrupt back on
 * only for the exits that set it.
 */
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;
namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// ACQUISITION READY State Class
    /// </summary>
    sealed public class StmAcquisitionReadyState : StmBaseState
    {

        #region Local Member Variables

        /// <summary>
        /// Timeout for this state, read from configuration on every access rather than cached, so a
        /// changed configuration value applies the next time it is read.
        /// </summary>
        protected override int StateTimeDelay
        {
            get
            {
                return (PanoramicConfiguration.StmAcquisitionReadyStateProperties.StateTimeout);
            }
        }

        /// <summary>
        /// Set to true only by the door-open, grouped real-time error, sensor error and shutdown
        /// handlers just before they switch to the safe state. It stays false on the Error_Unknown,
        /// temperature, timer and terminate exits and on moves to the column-motion or acquisition
        /// state, so FinalizeState leaves the TMJ interrupt alone there.
        /// </summary>
        bool TMJInterruptRequired;
        /// <summary>
        /// One parameter block is reused for every message to the control module and is reset only
        /// in the constructor. Fields written by one handler, such as DeviceErrorCode from an
        /// unknown error or ExposureTime from a resend, therefore remain in later messages and
        /// across later entries into this state.
        /// </summary>
        StmDeviceParameters CurrentDeviceParameters;

        #endregion

        #region Constructor/Destructor

        ///<summary> 
        ///Product State Class Constructor for STM System
        ///</summary>
        ///<param name="stateManager"> StmStateManager instance </param>
        public StmAcquisitionReadyState(StmStateManager stateManager)
            : base(stateManager)
        {
            CurrentDeviceParameters.Reset();
        }

        #endregion

        #region Method/Functions

        /// <summary>
        /// A unique Identification for the STM "ACQUISITION READY " State. 
        /// </summary>
        public static StmDriverState StateId
        {
            get
            {
                return (StmDriverState.AcquisitionReady);
            }
        }

        /// <summary>
        /// Initialize Work needed when entering the "ACQUISITION READY" State.
        /// </summary>
        public override void InitializeState()
        {
            // Cleared on every entry so that a flag left over from an earlier visit cannot
            // re-enable the TMJ interrupt on a later exit that did not ask for it.
            TMJInterruptRequired = false;

            base.InitializeState();

            // Announces acquisition-ready to the real-time controller, using the acquisition
            // parameters from the state manager's last recorded system state.
            OnSignalToRealTime(StateId, StateManager.LastSystemState.AcquisitionParameters);
            // Flag shifting stays disabled while this state is active; FinalizeState enables it
            // again unconditionally.
            OnSignalToControlModule(StmCommandToControlModule.DisableFlagsShift);
        }

        /// <summary>
        /// Finalize Work when exiting the "ACQUISITION READY" State.
        /// </summary> 
        public override void FinalizeState()
        {
            base.FinalizeState();

            OnSignalToControlModule(StmCommandToControlModule.EnableFlagsShift);

            // Re-enabling happens in a fixed order: the sensor's TMJ interrupt first, then the
            // control module's TMJ interrupt check.
            if (TMJInterruptRequired == true)
            {
                OnSignalToSensor(StmCommandToSensor.EnableTmjInterrupt);
                OnSignalToControlModule(StmCommandToControlModule.EnableTmjInterruptCheck);
            }
        }

        ///<summary>
        /// Check whether system meets the conditions when changing current state to other state. 
        ///</summary>
        protected override bool VerifySystemCanChange()
        {
            // The 14 real-time error values here are exactly the error cases of
            // OnSignalFromRealTime: door open, the twelve grouped errors and Error_Unknown.
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_DoorOpen) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Normal) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Critical) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Unknown) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Activation_OverRun) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Activation_Terminate) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Filament_Open) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Filament_Overcurrent) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Over_Temperature) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Compensation) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_CompDevice_Residue) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_C_L_F_Open) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_ExposureTime_OverRun) ||
                (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Error_Termination_LKV_Overrun)
                )
            {
                return (true);
            }

            // The same six sensor errors as the two error groups in OnSignalFromSensor.
            if ((StateManager.LastSystemState.SensorState == StmSensorState.Error_2ndHV_OverCurrent) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Error_GND) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Error_LBL_On_withX_RayOn) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Error_Motion_Multi) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Error_Over_Heat) ||
                (StateManager.LastSystemState.SensorState == StmSensorState.Error_12V)
                )
            {
                return (true);
            }

            if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Shutdown)
            {
                return (true);
            }

            // A critical control module error counts only together with the temperature user
            // action, matching the check in OnSignalFromControlModule.
            if ((StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Error_Critical) &&
                (StateManager.LastSystemState.UserAction == StmUserAction.Error_Temperature))
            {
                return (true);
            }

            if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.StateChanged_Normal)
            {
                return (true);
            }

            // The idle reason needs all three sources to agree at once. Real-time State_Idle with
            // the sensor in any state other than Exposure_ADC, or with the control module not in
            // Error_Critical, falls through to false.
            if ((StateManager.LastSystemState.RealTimeState == StmRealTimeState.State_Idle) &&
                (StateManager.LastSystemState.SensorState == StmSensorState.Exposure_ADC) &&
                (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.Error_Critical))
            {
                return (true);
            }

            // Any other combination, for example ResendExposureTimeValue or Exposure_ADC on its
            // own, is not a reason to leave this state.
            return (false);
        }

        ///<param name="args">
        /// Contains the parameters of the Delegate Event
        ///</param>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            // Real-time states without a case here are ignored and never reach UpdateVerifySystem.
            switch (args.CurrentState)
            {
                case StmRealTimeState.Error_DoorOpen:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Warning, 2301,
                        "StmRealTimeState is {0}", args.CurrentState);

                    // The switch happens only when UpdateVerifySystem returns true. The flag is
                    // set before ReplaceActiveState so that it is already set if this state is
                    // finalized during the replacement.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true) == true)
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;


                case StmRealTimeState.Error_Normal:
                case StmRealTimeState.Error_Critical:
                case StmRealTimeState.Error_Activation_OverRun:
                case StmRealTimeState.Error_Activation_Terminate:
                case StmRealTimeState.Error_Filament_Open:
                case StmRealTimeState.Error_Filament_Overcurrent:
                case StmRealTimeState.Error_Over_Temperature:
                case StmRealTimeState.Error_Compensation:
                case StmRealTimeState.Error_Termination_LKV_Overrun:
                case StmRealTimeState.Error_ExposureTime_OverRun:
                case StmRealTimeState.Error_C_L_F_Open:
                case StmRealTimeState.Error_CompDevice_Residue:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Error, 2302,
                        "StmRealTimeState is {0}", args.CurrentState);

                    // The abort message goes to the control module before the switch to the safe
                    // state, while CurrentDeviceParameters already carries the new message code.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true) == true)
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.ExposureAbortedDueToSystemError;
                        OnSignalToControlModule(StmCommandToControlModule.DisplayRealTimeMessage, CurrentDeviceParameters);
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;


                case StmRealTimeState.Error_Unknown:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information, 2303,
                        "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    // Unlike the other error cases, this one copies the event's device error code
                    // into the message. It also leaves TMJInterruptRequired false, so this exit
                    // does not re-enable the TMJ interrupt.
                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true) == true)
                    {
                        CurrentDeviceParameters.RealTimeMessageCode = MessageCode.ExposureAbortedDueToUnknownErrorCode;
                        CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        OnSignalToControlModule(StmCommandToControlModule.DisplayRealTimeMessage, CurrentDeviceParameters);

                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.StateChanged_Normal:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information, 2305,
                        "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true) == true)
                    {
                        // The move-column command is issued to the sensor before the column-motion
                        // state replaces this one.
                        OnSignalToSensor(StmCommandToSensor.MoveColumnToFilmPosition);
                        StateManager.ReplaceActiveState(StmAcquisitionColumnMotionState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;

                case StmRealTimeState.ResendExposureTimeValue:
                    // Updates the exposure time to the control module for audible tone generation.
                    CurrentDeviceParameters.ExposureTime = args.CurrentParameters.ExposureTime;
                    // This is sent without consulting UpdateVerifySystem. The following
                    // UpdateVerifySystem call passes false and its result is ignored, so this
                    // event never changes the state.
                    OnSignalToControlModule(StmCommandToControlModule.UpdateExposureTime, CurrentDeviceParameters);

                    // Allows the remote server connection to remain open and if not continues to
                    // monitor the system status.
                    UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
                    break;

                case StmRealTimeState.State_Idle:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Information, 2306,
                        "StmRealTimeState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true) == true)
                    {
                        // VerifySystemCanChange accepts real-time idle as a reason to change only
                        // when the sensor reports Exposure_ADC and the control module reports
                        // Error_Critical at the same time.
                        StateManager.ReplaceActiveState(StmAcquisitionState.StateId, StateId, StmSignal.RealTime);
                    }
                    break;
            }
        }

        ///<param name="args">
        /// Contains the parameters of the Delegate Event
        ///</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // Sensor states other than these six errors and Exposure_ADC are ignored.
            switch (args.CurrentState)
            {
                case StmSensorState.Error_2ndHV_OverCurrent:
                case StmSensorState.Error_GND:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Warning, 2310,
                        "StmSensorState is {0}", args.CurrentState);

                    // These two sensor errors switch to the safe state without a control module
                    // message, but they request TMJ re-enabling on exit.
                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true) == true)
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                case StmSensorState.Error_LBL_On_withX_RayOn:
                case StmSensorState.Error_Motion_Multi:
                case StmSensorState.Error_Over_Heat:
                case StmSensorState.Error_12V:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Error, 2313,
                        "StmSensorState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true) == true)
                    {
                        // The other four sensor errors also display a sensor abort message before
                        // switching.
                        CurrentDeviceParameters.SensorMessageCode = MessageCode.ExposureAbortedDueToSensorError;
                        OnSignalToControlModule(StmCommandToControlModule.DisplaySensorMessage, CurrentDeviceParameters);
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Sensor);
                    }
                    break;

                case StmSensorState.Exposure_ADC:
                    // Allows the remote server connection to remain open and if not continues to
                    // monitor the system status.
                    UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                    break;
            }
        }

        /// <param name="args">
        /// Contains the parameters of the Delegate Event
        /// </param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Only Shutdown and the critical error with a temperature action are handled; all
            // other control module states are ignored.
            switch (args.CurrentState)
            {
                case StmControlModuleState.Shutdown:
                    StmStateManager.StmTraceSource.TraceEvent(
                        TraceEventType.Warning, 2320,
                        "StmControlModuleState is {0}", args.CurrentState);

                    if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true) == true)
                    {
                        TMJInterruptRequired = true;
                        StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                    }
                    break;

                case StmControlModuleState.Error_Critical:
                    // Error_Critical with any other user action is dropped without calling
                    // UpdateVerifySystem. With Error_Temperature, the action is passed as the
                    // third argument, where every other call in this class passes 0.
                    if (args.CurrentAction == StmUserAction.Error_Temperature)
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            TraceEventType.Information, 2322,
                            "CurrentAction is {0}", args.CurrentAction);

                        if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState,
                                               (int)args.CurrentAction, true) == true)
                        {
                            // This exit shows no message and leaves TMJInterruptRequired false.
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                        }
                    }
                    break;
            }
        }

        /// <param name="args">
        /// Contains the parameters of the Delegate Event
        /// </param>
        protected override void OnStateTimer(object args)
        {
            // When VerifySystem returns true, the user is shown the expired-wait message and the
            // state moves to safe with StmSignal.Own as the reason. TMJInterruptRequired is not
            // set, so this exit does not re-enable the interrupt.
            if (VerifySystem() == true)
            {
                StmStateManager.StmTraceSource.TraceEvent(
                    TraceEventType.Warning, 2330,
                    "OnStateTimer is executing");

                CurrentDeviceParameters.UserMessageCode = MessageCode.ExposureAbortedWaitTimeHasExpired;
                OnSignalToControlModule(StmCommandToControlModule.DisplayUserMessage, CurrentDeviceParameters);
                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Own);
            }
        }

        /// <param name="fromState">
        /// Source state id.
        /// </param>
        public override void OnTerminate(StmDriverState fromState)
        {
            // Same exit as the timer path but without a user message; fromState is not used.
            if (VerifySystem() == true)
            {
                StmStateManager.StmTraceSource.TraceEvent(
                    TraceEventType.Information, 2331,
                    "OnTerminate is executing");
                StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.Own);
            }
        }

        #endregion
    }
}
