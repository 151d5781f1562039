using System;
using System.Diagnostics;

using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// Represents the state in which the STM device is placed when the state machine receives an acquitision
    /// cancellation by the camera.
    /// </summary>
    public sealed class StmAcquisitionCancelMotionToReadyState : StmBaseState
    {
        #region StmBaseState Overrides

        /// <summary>
        /// Gets the sensor capture timeout value that is used by this state. This value is obtained from the device
        /// configuration.
        /// </summary>
        protected override int StateTimeDelay
        {
            // The wait is bounded by the sensor capture timeout from configuration, so a sensor
            // that never reports again still ends in the timer path.
            get { return StmAcquisitionCancelMotionToReadyStateProperties.SensorCaptureTimeout; }
        }

        #endregion

        /// <summary>
        /// Gets the identifier of the StmAcquisitionCancelMotionToReadyState.
        /// </summary>
        public static StmDriverState StateId
        {
            get { return StmDriverState.AcquisitionCancelMotionToReady; }
        }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of StmAcquisitionCancelMotionToReadyState class.
        /// </summary>
        /// <param name="stateManager">A refernce to the State Manager instance.</param>
        public StmAcquisitionCancelMotionToReadyState(StmStateManager stateManager)
            : base(stateManager)
        {
        }
        #endregion

        #region StmBaseState Members

        /// <summary>
        /// Performs state initialization.
        /// </summary>
        public override void InitializeState()
        {
            // Base initialization runs first so the state is fully set up before any real-time or
            // sensor replies can arrive.
            base.InitializeState();

            // request an update of the Real-Time Status
            OnSignalToRealTime(StmDriverState.MoveToPrepare, StateManager.LastSystemState.AcquisitionParameters);

            // request an update of the Sensor Status
            OnSignalToControlModule(StmCommandToControlModule.None);
        }

        /// <summary>
        /// Performs state finalization.
        /// </summary>
        public override void FinalizeState()
        {
            // reset the Real-Time status for the next cycle
            StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Unknown);

            base.FinalizeState();
        }

        #region State - VerifySystemCanChange
        /// <summary>
        /// Verifies whether the system must change it's state.
        /// </summary>
        /// <returns><b>True</b> if the system must move to a different state; <b>False</b> otherwise.</returns>
        protected override bool VerifySystemCanChange()
        {
            // Any sensor state not listed below, including SystemError, keeps the system in this
            // state.
            bool ret = false;

            // verify whether the system should leave this state
            switch (StateManager.LastSystemState.SensorState)
            {
                case StmSensorState.Idle:
                case StmSensorState.MovingToPrepare:
                case StmSensorState.Prepared:
                case StmSensorState.Exposed:
                case StmSensorState.Ready:
                case StmSensorState.Pending:
                case StmSensorState.Completed:
                ret = true;
                break;
            }

            return ret;
        }
        #endregion

        #region States - OnSignalFromRealTime
        /// <summary>
        /// Handles events coming from the Real-Time subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Real-Time subsystem.</param>
        /// <remarks>This function does not process any events from the Real-Time subsystem.</remarks>
        protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
        }
        #endregion

        #region States - OnSignalFromSensor
        /// <summary>
        /// Handles events coming from the Sensor subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Sensor.</param>
        protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // Every operational sensor state ends the cancellation the same way; only SystemError
            // is handled apart.
            switch (args.CurrentState)
            {
                // during the operation
                case StmSensorState.Idle:
                case StmSensorState.MovingToPrepare:
                case StmSensorState.Prepared:
                case StmSensorState.Exposed:
                case StmSensorState.Ready:
                case StmSensorState.Pending:
                case StmSensorState.Completed:
                // in a notification state
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmSensorStateMessage, "StmSensorState is {0}", args.CurrentState);
                // Passing -1 stops the state timeout, so the timer cannot also move to the safe
                // state once a sensor report is being confirmed.
                StartStateTimeout(-1);
                // request confirmation of the last Sensor State
                if (UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, true))
                {
                    // The safe state replaces this one only after the reported sensor state has
                    // been confirmed.
                    StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionCancelMotionToReadyState.StateId, StmSignal.Sensor);
                }
                break;

                // in a failure state
                case StmSensorState.SystemError:
                // request confirmation of the FAIL state
                UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false);
                // A failure is recorded for confirmation but causes no move from here; the state
                // timeout or another handler must act on it.
                break;
            }
        }
        #endregion

        #region States - OnSignalFromControlModule
        /// <summary>
        /// Handles events coming from the Control Module subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Control Module.</param>
        protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // States not listed below are ignored while the cancellation is in progress.
            switch (args.CurrentState)
            {
                // operational Control Module U/Is
                case StmControlModuleState.U9_Startup:
                {
                    // request an update of the Smartread Status
                    OnSignalToControlModule(StmCommandToControlModule.None);
                    // Startup is recorded without a confirmation request, so it cannot by itself
                    // trigger a state change.
                    UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                    break;
                }

                // collected Control Module U/Is while in operational and other states
                case StmControlModuleState.U12_Off:
                case StmControlModuleState.Connecting:
                {
                    // Off and Connecting are expected around a cancel and are deliberately left
                    // without any action.
                    break;
                }

                // notification Control Module U/Is

                // request confirmation of the last Control Module state
                case StmControlModuleState.UserError:
                case StmControlModuleState.Convert:
                // User errors and conversions are only recorded; they lead to no move from this
                // state.
                UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
                break;
            }
        }
        #endregion

        #region States - OnWorkTimer
        /// <summary>
        /// Handles expiration of a State Timer timeout.
        /// </summary>
        /// <param name="args">The object argument containing information about the state of the State Timer.</param>
        protected override void OnStateTimer(Object args)
        {
            // The safe state is entered on timeout only when verification passes; otherwise the
            // state remains and waits.
            if (VerifySystem())
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)LogEvent.OnStateTimerMessage, "OnStateTimer is executing");

                // The sensor status is cleared before leaving, so the next state does not act on a
                // stale sensor report.
                StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                // The transition is attributed to this state's own timer rather than to a
                // subsystem signal.
                StateManager.ReplaceActiveState(StmSafeState.StateId, StmAcquisitionCancelMotionToReadyState.StateId, StmSignal.Own);
            }
        }
        #endregion

        #endregion
    }
}
