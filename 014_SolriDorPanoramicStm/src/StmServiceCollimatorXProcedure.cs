namespace SolriDor.Panoramic.Stm
{
    using System;
    using System.Diagnostics;
    using SolriDor.Panoramic;
    using SolriDor.ProductPAN;

    /// <summary>
    /// Panoramic External Radiography
    /// STM State Machine Class
    /// </summary>
    public sealed class StmServiceCollimatorXProcedure : StmBaseMaintenanceProcedure
    {
        #region Constuctors and Destructor
        /// <summary>
        /// Initializes a new instance of the StmServiceCollimatorXProcedure class.
        /// </summary>
        /// <param name="procedureManager">Active procedure manager which is the link to all states</param>
        public StmServiceCollimatorXProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            // The procedure identity is fixed at construction and is copied into the maintenance
            // parameters on each request to the real-time unit.
            this.CurrentProcedure = MaintenanceProcedure.CollimatorCheck;
        }
        #endregion

        /// <summary>
        /// Handles the real time state signal.
        /// </summary>
        /// <param name="args">Event arguments that include the current device parameters</param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            StmRealTimeState localRealTimeState = args.CurrentState;

            switch (localRealTimeState)
            {
                case StmRealTimeState.MaintenanceShutdown:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29250, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", args.CurrentState, 
                                                              args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);

                    // A shutdown only acts once. The Finished check keeps a repeated shutdown from
                    // signalling again or from destroying the procedure twice.
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Set so that the procedure finalization isn't called again
                        this.CurrentStage = StmProcedureProgress.Finished;

                        // Let all states know (in case this one can't respond any longer)
                        this.rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        // The reset parameters are sent to the real-time unit before the GUI error
                        // message goes out and before the procedure is destroyed.
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgsRTC, null, null);

                        // Request a shutdown of the GUI
                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ProcedureErrorNonrecoverable;
                        // The device error from the real-time unit goes with the nonrecoverable
                        // message so the GUI can show what caused the shutdown.
                        this.cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsRTC);

                        this.Destroy();
                    }

                    break;

                case StmRealTimeState.MaintenancePending:

                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        // The request is only re-sent if the last warning left the stage pending.
                        // A MaintenancePending that is already ready does not re-send.
                        if (this.RealTimeStage == StmProcedureProgress.RealTimePending)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29251, "StmRealTimeState is {0}", args.CurrentState);

                            // Send another request for good measure as the RealTime could have lost it
                            this.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                            this.rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgsRTC, null, null);

                            // Substatus flag to indicate the processing is carrying on with the PendingCarriageMove and MaintenancePending states occurring
                            this.CurrentStage = StmProcedureProgress.SubSuccess;
                        }

                        // Ready is set after the re-send decision, so a
                        // RequestPerformMaintenanceProcedure from the GUI is accepted from this
                        // point on.
                        this.RealTimeStage = StmProcedureProgress.RealTimeReady;

                        // Inform the GUI of the latest state info
                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.PressLeftRightSequentially;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsRTC);
                    }

                    // This is reached only when the branch above set SubSuccess. Started lets a
                    // new left/right request be taken, as RequestPerformMaintenanceProcedure
                    // requires.
                    if (this.CurrentStage == StmProcedureProgress.SubSuccess)
                    {
                        // Start another procedure start so the procedure can run again
                        this.CurrentStage = StmProcedureProgress.Started;

                        // Prompt the left/right car move request
                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.PressLeftRight;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsRTC);
                    }

                    break;

                case StmRealTimeState.MaintenanceWarning:

                    // Only a sub-procedure that has been started reacts to the warning. In other
                    // unfinished stages the warning just marks the real-time unit as pending.
                    if (this.CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (this.RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29252, "StmRealTimeState is {0}", args.CurrentState);

                            // Send another request for good measure as the RealTime could have lost it
                            this.rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            // The pending marker is set on the stored parameters before they are
                            // re-sent, so the re-sent request is not identical to the original
                            // one.
                            this.rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgsRTC, null, null);
                        }

                        // Substatus flag to indicate the processing is carrying on with the PendingCarriageMove and MaintenancePending states occurring
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;

                        // Inform the GUI of the latest state info
                        this.cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.PressLeftRightSequentially;
                        this.cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgsRTC);
                    }
                    else if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.RealTimeStage = StmProcedureProgress.RealTimePending;
                    }

                    break;

                default:
                    // Any other real-time state makes the unit not ready, which blocks
                    // RequestPerformMaintenanceProcedure until MaintenancePending arrives again.
                    this.RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        /// <summary>
        /// Handles the sensor state signal.
        /// </summary>
        /// <param name="args">Event arguments that include the current device parameters</param>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        /// <summary>
        /// Handles the control module state signal.
        /// </summary>
        /// <param name="args">Event arguments that include the current device parameters</param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // ExitPending is checked before the action, so an exit is handled whatever action
            // comes with it.
            StmControlModuleState localCMState = args.CurrentState;

            // Check for finished first because it is possible for the procedure to have gone to
            // Finished while another state change is being processed.
            if (StmControlModuleState.ExitPending == localCMState)
            {
                // The GUI does not want to continue this maintenance procedure anymore
                if (this.CurrentStage != StmProcedureProgress.Finished)
                {
                    // Set so that the procedure finalization isn't called again
                    this.CurrentStage = StmProcedureProgress.Finished;

                    // The real-time unit is reset before destruction. The Finished guard makes any
                    // later exit or completion do nothing.
                    this.rtcArgs.CurrentMaintenanceParameters.Reset();
                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgs, null, null);
                    this.Destroy();
                }
            }
            else
            {
                StmUserAction localCMAction = args.CurrentAction;
                switch (localCMAction)
                {
                    case StmUserAction.MotionRequested:
                        // Request the RT and GUI take the next step in the process controlled by the SM
                        if (this.CurrentStage == StmProcedureProgress.Idle)
                        {
                            // This only runs from Idle, so a repeated MotionRequested after the
                            // start does not send a second request.
                            this.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                            this.cmArgs.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RequestServiceMaintenanceProcedure;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgs);

                            this.rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgs, null, null);

                            this.CurrentStage = StmProcedureProgress.Started;
                        }

                        break;

                    case StmUserAction.MotionCompleted:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29270, "CurrentAction is {0}", args.CurrentAction);

                        // The UI does not want to continue this maintenance procedure anymore
                        if (this.CurrentStage != StmProcedureProgress.Finished)
                        {
                            // Set so that the procedure finalization isn't called again
                            this.CurrentStage = StmProcedureProgress.Finished;

                            // The completion is handled like an exit. The GUI receives no message
                            // here and only the real-time unit is reset.
                            this.rtcArgs.CurrentMaintenanceParameters.Reset();
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgs, null, null);
                            this.Destroy();
                        }

                        break;

                    case StmUserAction.RequestPerformMaintenanceProcedure:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29271, "CurrentAction is {0}, CurrentProcedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);

                        // Only process the move request if awaiting the command
                        if (this.CurrentStage == StmProcedureProgress.Started && this.RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {
                            // Set up the maintenance parameters to use the CM action
                            this.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            // The procedure type is set on the parameters sent by the GUI, which
                            // overwrite the stored parameters. The sub-procedure is then read back
                            // from them.
                            this.CurrentMaintenanceParameters.SetParameterType(this.CurrentProcedure);
                            this.CurrentSubProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;

                            // Completion message to GUI
                            this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RequestServiceMaintenanceProcedure;
                            this.cmArgs.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgs);

                            // Next step is a move command
                            this.rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, this.rtcArgs, null, null);
                            // SubStarted blocks further move requests until a MaintenanceWarning
                            // and MaintenancePending cycle returns the stage to Started.
                            this.CurrentStage = StmProcedureProgress.SubStarted;
                        }
                        else
                        {
                            // A refused request is both logged and reported to the GUI as
                            // unavailable.
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29272, "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}", this.CurrentStage, this.RealTimeStage);

                            // A complete failure, no silent failures
                            this.cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureUnavailable;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, this.cmArgs);
                        }

                        break;

                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// Handles the procedure timeout signal.
        /// </summary>
        /// <param name="args">Event argument for the procedure timeout</param>
        protected override void OnProcedureTimer(object args)
        {
        }
    }
}
