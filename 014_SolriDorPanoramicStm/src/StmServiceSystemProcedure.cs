using System;
using System.Diagnostics;

using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
	/// <summary>
	/// Implements the System Service maintenance procedure.
	/// </summary>
	public sealed class StmServiceSystemProcedure : StmBaseMaintenanceProcedure
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of StmServiceSystemProcedure class.
        /// </summary>
        /// <param name="procedureManager">A reference to the Procedure Manager</param>
        public StmServiceSystemProcedure(IStmMaintenanceProcedureManager procedureManager) : base(procedureManager)
        {
			// set the procedure name
			CurrentProcedure = MaintenanceProcedure.ServiceSystem;
        }
        #endregion

        #region Procedure Operation

        #region RealTime Signals
        /// <summary>
        /// Handles events coming from the Real-Time subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Real-Time subsystem.</param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
			// Real-time states outside Off, ReadyMaintenance and MaintenanceDone only mark the
			// controller not ready, and do not change the procedure stage.
			switch (args.CurrentState)
			{
				// the device is in a failure state
				case StmRealTimeState.Off:
				{
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmRealTimeStateMessage, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

					// the real-time subsystem will no longer reply - force the completion of the procedure
					if (CurrentStage != StmProcedureProgress.Finished)
					{
					    // Finished is set before the signals go out so that a re-entrant call into
					    // this procedure sees it as already ended and skips this block.
					    CurrentStage = StmProcedureProgress.Finished;
						rtcArgsRTC.CurrentMaintenanceParameters.Reset();
					    // The controller first gets reset parameters, then the control module gets
					    // the device error code carried with the Off report.
					    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
						cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.DeviceError;
						cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
						ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);

					    // stop the procedure
					    Destroy();
					}
				}
				break;

				// the real-time subsystem is ready to perform the service procedure
				case StmRealTimeState.ReadyMaintenance:
				{
					// A finished procedure ignores further ready reports apart from the SubSuccess
					// check below, which cannot match once the stage is Finished.
					if (CurrentStage != StmProcedureProgress.Finished)
					{
						// request a procedure restart from the real-time subsystem
						if (RealTimeStage == StmProcedureProgress.RealTimePending)
						{
						    // A ready report that follows MaintenanceDone restarts the procedure
						    // on the controller, and moves the stage to SubSuccess so that it
						    // becomes Started just below.
						    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmRealTimeStateReadyMessage, "StmRealTimeState is {0}", args.CurrentState);

						    CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
						    rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
						    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
						    CurrentStage = StmProcedureProgress.SubSuccess;
						}
						// Every ready report marks the controller ready, which a ManualControl
						// request requires before it is allowed.
						RealTimeStage = StmProcedureProgress.RealTimeReady;

						// update the System Manager about the current procedure status
						cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ProcedureReady;
						cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
						ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
					}

					// the state machine sent a request to begin the procedure and is now waiting for a Task Session Complete
					if (CurrentStage == StmProcedureProgress.SubSuccess)
					{
						// Reached on the same ready report that caused the restart above, so the
						// operator sees Active right after ProcedureReady.
						CurrentStage = StmProcedureProgress.Started;

						// update the System Manager that the procedure is underway
						cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Active;
						ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
					}
				}
				break;

				// the real-time subsystem is ready to re-perform the service procedure
				case StmRealTimeState.MaintenanceDone:
				{
					// Only a running sub-procedure answers Done with a pending request, and only
					// when the controller was last ready; a second Done while pending sends
					// nothing.
					if (CurrentStage == StmProcedureProgress.SubStarted)
					{
						// request a procedure restart from the real-time subsystem
						if (RealTimeStage == StmProcedureProgress.RealTimeReady)
						{
							StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmRealTimeStateDoneMessage, "StmRealTimeState is {0}", args.CurrentState);

							rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
							// The shared parameters object is marked pending before being sent, so
							// CurrentMaintenanceParameters carries the pending mark as well.
							rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
							ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
						}
						RealTimeStage = StmProcedureProgress.RealTimePending;

						// update the System Manager about the current procedure status
						cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ProcedureReady;
						cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
						ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
					}

					// After any Done the controller counts as pending until the next
					// ReadyMaintenance, which blocks ManualControl in the meantime.
					if (CurrentStage != StmProcedureProgress.Finished)
						RealTimeStage = StmProcedureProgress.RealTimePending;
				}
				break;

				// the real-time subsystem is neither in the results not operational state
				default:
					// Any other controller state blocks sub-procedures until a new ready report
					// arrives.
					RealTimeStage = StmProcedureProgress.RealTimeNotReady;
				break;
			}
        }
        #endregion

        #region Sensor Signals
        /// <summary>
        /// Handles events coming from the Sensor subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Sensor subsystem.</param>
        /// <remarks>The service procedure takes no actions in response to sensor state signals.</remarks>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }
        #endregion

        #region Control Module Signals
        /// <summary>
        /// Handles events coming from the Control Module subsystem.
        /// </summary>
        /// <param name="args">The event arguments containing information sent by the Control Module subsystem.</param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
			// the Control Module is in a shutdown state
			if (args.CurrentState == StmControlModuleState.U12_Off)
			{
				// forcibly end the operation
				if (CurrentStage != StmProcedureProgress.Finished)
				{
					// Control module shutdown ends the procedure at once; the user action in the
					// same event is then never read.
					CurrentStage = StmProcedureProgress.Finished;
					rtcArgs.CurrentMaintenanceParameters.Reset();
				    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

					// stop the procedure
					Destroy();
				}
				return;
			}

			switch (args.CurrentAction)
			{
				// begin the procedure
				case StmUserAction.InSync:
				{
                    // A start is accepted only from Idle; repeated start requests later are
                    // ignored without a reply.
                    if (CurrentStage == StmProcedureProgress.Idle)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Initialization;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        // The operator is told Initialization before the controller gets the
                        // request.
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                        // Stage becomes Started without waiting for the controller; ManualControl
                        // still waits for the ready report.
                        CurrentStage = StmProcedureProgress.Started;
                    }
				}
				break;

                // run a service sub-procedure
                case StmUserAction.ManualControl:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmUserActionManualMessage, "CurrentAction is {0}, CurrentProcedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);

                        // A sub-procedure runs only when started and with the controller ready;
                        // any other case, including a sub-procedure already running, is answered
                        // Denied.
                        if (CurrentStage == StmProcedureProgress.Started &&
                            RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            // The operator's parameters replace the procedure's own, then take
                            // this procedure's parameter type before being forwarded.
                            CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                            CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                            // update the System Manager about the current procedure status
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Initialization;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);

                            // notify the real-time subsystem about proceeding with this procedure
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                            // SubStarted makes the next MaintenanceDone report send the pending
                            // request.
                            CurrentStage = StmProcedureProgress.SubStarted;
                        }
                        else
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, (int)LogEvent.StmUserActionMessage, "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}", CurrentStage, RealTimeStage);

                            // notify the client that this action cannot be performed at the moment
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Denied;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                        }
                    }
                    break;

				// end the procedure
				case StmUserAction.AutoControl:
				{
				    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, (int)LogEvent.StmUserActionEndMessage, "CurrentAction is {0}", args.CurrentAction);

				    // Ending is idempotent: after Finished, further end requests only get logged.
				    if (CurrentStage != StmProcedureProgress.Finished)
				    {
						CurrentStage = StmProcedureProgress.Finished;
						rtcArgs.CurrentMaintenanceParameters.Reset();
						ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
				        Destroy();
				    }
				}
				break;
			}
        }
        #endregion

        #endregion

        /// <summary>
        /// This procedure never arms its timer, so there is nothing to do when it fires.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
        }
    }
}
