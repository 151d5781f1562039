using System;
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
        /// <summary>
        /// Class to implement the Maintenance State of the STM State Machine. 
        /// </summary>
        public sealed class StmMaintenanceState : StmBaseState, IStmMaintenanceProcedureManager, IDisposable
        {
            /// <summary>
            /// Guards ProcedureAllowed between the start-procedure path and FinalizeState.
            /// </summary>
            private readonly object ProcedureAllowedLock = new object();

            /// <summary>
            /// Set true on entry and false on finalize; while false, start requests from the
            /// control module do not create a procedure.
            /// </summary>
            private bool ProcedureAllowed;

            private bool DevelopmentMode;

            /// <summary>
            /// Identifies the specific STM state, for external reference.
            /// </summary>
            public static StmDriverState StateId
            {
                get
                {
                    return StmDriverState.Maintenance;
                }
            }

            private StmDeviceParameters CurrentDeviceParameters;

            /// <summary>
            /// Stands in as CurrentProcedure whenever no maintenance procedure is running, so
            /// signals always have a target.
            /// </summary>
            private StmDefaultProcedure DefaultProcedure = new StmDefaultProcedure(null);

            /// <summary>
            /// Volatile because the signal handlers read it and EnterProcedure and ExitProcedure
            /// replace it. It always refers to either DefaultProcedure or the single running
            /// procedure.
            /// </summary>
            private volatile StmBaseMaintenanceProcedure CurrentProcedure;

            /// <summary>
            /// Constructor for the STM Maintenance State Class.
            /// </summary>
            /// <param name="stateManager">A reference to the State Engine owner of the STM State Classes.</param>
            /// <exception cref="ArgumentNullException">If the State Manager reference is set to null, this exception will be thrown.</exception>
            public StmMaintenanceState(StmStateManager stateManager)
                : base(stateManager)
            {
                this.CurrentDeviceParameters.Reset();
            }

            /// <summary>
            /// The state handler for the STM Maintenance State.
            /// Performs all tasks required of the state when first entered from another state.
            /// </summary>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            public override void InitializeState()
            {
                // Only the service levels "Development" and "FullDev" enable development mode,
                // which allows the development test states and an integrated start instead of a
                // limited start.
                if ((PanoramicConfiguration.PanServerProperties.ServiceLevel == "Development") ||
                   (PanoramicConfiguration.PanServerProperties.ServiceLevel == "FullDev"))
                {
                    this.DevelopmentMode = true;
                }
                else
                {
                    this.DevelopmentMode = false;
                }
                // The procedure and the allowed flag are reset before any signal is sent, so
                // replies to the signals below find the default procedure and new procedures
                // allowed.
                this.CurrentProcedure = this.DefaultProcedure;
                // The flag is written here without the lock; this is the only place it is set back
                // to true.
                this.ProcedureAllowed = true;

                base.InitializeState();

                //Request maintenance heartbeats from the Control Module
                OnSignalToControlModule(StmCommandToControlModule.HeartbeatMaintenance);

                //Signal the RealTimeController to start MAINTENANCE
                OnSignalToRealTime(StateId);

                //Signal the Sensor to start back in CONFIG MODE
                OnSignalToSensor(StmCommandToSensor.ConfigMode);

                // The start command is sent last, after heartbeats, real-time and sensor mode have
                // been requested.
                if (this.DevelopmentMode)
                {
                    OnSignalToControlModule(StmCommandToControlModule.IntegratedStart);
                }
                else
                {
                    OnSignalToControlModule(StmCommandToControlModule.LimitedStart);
                }
            }

            /// <summary>
            /// The state handler for the STM Maintenance State.
            /// Performs all tasks required of the state when switching to another state.
            /// </summary>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            public override void FinalizeState()
            {
                lock (this.ProcedureAllowedLock)
                {
                    this.ProcedureAllowed = false;
                }

                // The default procedure is kept for the lifetime of the state and released in
                // Dispose. Only a procedure created by EnterProcedure is destroyed here.
                if (this.CurrentProcedure != this.DefaultProcedure)
                {
                    CurrentProcedure.Destroy();
                }

                // The cached statuses are reset to Unknown so the next state does not act on
                // values reported during maintenance.
                base.StateManager.UpdateRealTimeStatus(StmRealTimeStatus.Unknown);
                base.StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
                base.StateManager.UpdateControlModuleStatus(StmControlModuleStatus.Unknown);
                base.FinalizeState();

                //Signal the Sensor to start back in STANDBY MODE
                OnSignalToSensor(StmCommandToSensor.StandbyMode);
            }

            /// <summary>
            /// Method used to restrict system changes.
            /// </summary>
            /// <returns>
            /// True if system changes are allowed; false if system changes are disallowed.
            /// </returns>
            protected override bool VerifySystemCanChange()
            {
                // Always false: system changes are restricted for as long as this state is active.
                return false;
            }

            /// <summary>
            /// Method used to handle Signal From Real Time.
            /// This method is called when signal from Real Time is received.
            /// </summary>
            /// <param name="args">EventArgs corresponding to the signal from Real Time.</param>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
            {
                switch (args.CurrentState)
                {
                    case StmRealTimeState.Fault:
                        // The fault is acted on only on the transition into Fault. A repeated
                        // Fault report while the last known state is already Fault is ignored, so
                        // the message is logged once and the state is replaced once.
                        if (StateManager.LastSystemState.RealTimeState != StmRealTimeState.Fault)
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2903, "StmRealTimeState is {0}", args.CurrentState);
                            if (VerifySystem())
                            {
                                this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTimeFault;

                                base.OnSignalToControlModule(StmCommandToControlModule.LogMessageToFile, this.CurrentDeviceParameters);

                                this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                            }
                        }
                        break;

                    #region HeartbeatResponse States

                    // These real-time states are not expected while in maintenance. Any of them is
                    // logged as a real-time fault and, if the system allows it, moves the unit to
                    // the Safe state.
                    case StmRealTimeState.Initialization:
                    case StmRealTimeState.Failsafe:
                    case StmRealTimeState.Ready:
                    case StmRealTimeState.Stopping:
                    case StmRealTimeState.ExposeWarmup:
                    case StmRealTimeState.Xray:
                    case StmRealTimeState.Data:
                    case StmRealTimeState.Motion:
                    case StmRealTimeState.OverheadHomeY:
                    case StmRealTimeState.OverheadHomeX:
                    case StmRealTimeState.OverheadHomeR:
                    case StmRealTimeState.CollimatorHomeX:
                    case StmRealTimeState.CollimatorHomeY:
                    case StmRealTimeState.MoveDown:
                    case StmRealTimeState.MoveUp:
                    case StmRealTimeState.Configuration:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2902, "StmRealTimeState is {0}", args.CurrentState);
                        if (VerifySystem())
                        {
                            this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTimeFault;

                            base.OnSignalToControlModule(StmCommandToControlModule.LogMessageToFile, this.CurrentDeviceParameters);

                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                        break;

                    #endregion HeartbeatResponse States

                    // A status error moves to the Safe state like a fault, but it is traced as a
                    // warning and no message code is written to the control module log.
                    case StmRealTimeState.StatusError:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2901, "StmRealTimeState is {0}", args.CurrentState);
                        if (VerifySystem())
                        {
                            this.StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
                        }
                        break;

                    // Only states not listed above reach this branch and are handed to the running
                    // procedure. The default procedure gets them when nothing is active.
                    default:
                        if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false))
                        {
                            try
                            {
                                // Exceptions from the procedure are logged and swallowed so that a
                                // failing procedure cannot break signal handling in this state.
                                // The procedure stays current.
                                this.CurrentProcedure.OnSignalFromRealTime(args);
                            }
                            catch
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2904, "Exception! StmRealTimeState is {0}", args.CurrentState);
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Method used to handle Signal From Sensor .
            /// This method is called when signal from Sensor is received.
            /// </summary>
            /// <param name="args">EventArgs corresponding to the signal from Sensor.</param>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
            {
                switch (args.CurrentState)
                {
                    case StmSensorState.ConfiguringFromFile:
                    case StmSensorState.ConfiguringFromPassedValues:
                        // The unexpected-sensor-state warning is logged only when
                        // UpdateSensorStatus returns true. The signal is still forwarded to the
                        // procedure below in either case.
                        if (StateManager.UpdateSensorStatus(StmSensorStatus.None))
                        {
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2910, "StmSensorState is {0}", args.CurrentState);
                            this.CurrentDeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorStateFailureUnexpected;
                            base.OnSignalToControlModule(StmCommandToControlModule.LogMaintenanceErrorToFile, this.CurrentDeviceParameters);
                        }
                        break;

                }

                // Every sensor signal reaches this point, including the configuring states handled
                // above, because the switch has no return.
                if (this.UpdateVerifySystem(StmSignal.Sensor, (int)args.CurrentState, 0, false))
                {
                    try
                    {
                        this.CurrentProcedure.OnSignalFromSensor(args);
                    }
                    catch
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2912, "Exception! StmSensorState is {0}", args.CurrentState);
                    }
                }
            }

            /// <summary>
            /// Method used to handle Signal From ControlModule.
            /// This method is called when signal from ControlModule is received.
            /// </summary>
            /// <param name="args">EventArgs corresponding to the signal from ControlModule.</param>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
            {
                switch (args.CurrentState)
                {
                    // Clock synchronisation while in maintenance is treated as unexpected and
                    // sends the unit to the Safe state.
                    case StmControlModuleState.ClockSyncronizing:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2920, "StmControlModuleState is {0}", args.CurrentState);
                        if (VerifySystem())
                        {
                            StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                        }
                        break;

                    case StmControlModuleState.StatusAcknowledge:
                        switch (args.CurrentAction)
                        {
                            case StmUserAction.Stop:
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2923, "CurrentAction is {0}", args.CurrentAction);
                                if (VerifySystem())
                                {
                                    StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
                                }
                                return;

                            case StmUserAction.StartProcedure:
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2924, "CurrentAction is {0}; Procedure is {1}", args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);
                                // Only one procedure may run at a time. While a non-default
                                // procedure is current, a new start request is refused and
                                // reported as a software failure.
                                if (this.CurrentProcedure != this.DefaultProcedure)
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2925, "User Action Failure. Running Current Procedure is {0}", this.CurrentProcedure);
                                    this.CurrentDeviceParameters.UserMessageCode = MessageCode.ActionSoftwareFailure;
                                    OnSignalToControlModule(StmCommandToControlModule.LogMessages, this.CurrentDeviceParameters);
                                    return;
                                }
                                else
                                {
                                    switch (args.CurrentMaintenanceParameters.CurrentProcedure)
                                    {
                                        case MaintenanceProcedure.DevelopmentLifeTest:
                                            // Development tests switch to their own state and
                                            // never run as procedures here. Outside development
                                            // mode the request is silently dropped, with no
                                            // failure message.
                                            if (DevelopmentMode && VerifySystem())
                                            {
                                                StateManager.ReplaceActiveState(StmDevelopmentLifeTestState.StateId, StateId, StmSignal.ControlModule);
                                            }
                                            return;

                                        case MaintenanceProcedure.DevelopmentShortTest:
                                            if (DevelopmentMode && VerifySystem())
                                            {
                                                StateManager.ReplaceActiveState(StmDevelopmentShortTestState.StateId, StateId, StmSignal.ControlModule);
                                            }
                                            return;

                                        default:
                                            lock (this.ProcedureAllowedLock)
                                            {
                                                // ProcedureAllowed is checked under the same lock
                                                // that FinalizeState takes to clear it. A start
                                                // request that races with leaving the state either
                                                // enters before the flag is cleared, so
                                                // FinalizeState then destroys that procedure, or is
                                                // dropped. When the flag is already false, nothing
                                                // is logged and control falls through to forward the
                                                // signal.
                                                if (this.ProcedureAllowed)
                                                {
                                                    if (!EnterProcedure(args.CurrentMaintenanceParameters.CurrentProcedure))
                                                    {
                                                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2926, "User Action Failure. Procedure is {0}", args.CurrentMaintenanceParameters.CurrentProcedure);
                                                        this.CurrentDeviceParameters.UserMessageCode = MessageCode.ActionSoftwareFailure;
                                                        OnSignalToControlModule(StmCommandToControlModule.LogMessages, this.CurrentDeviceParameters);
                                                        return;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;
                        }

                        // This point is reached only after a StartProcedure acknowledge that was
                        // accepted (or skipped because procedures were no longer allowed), or
                        // after an acknowledge with some other action. A Stop, a rejected start or
                        // a development test returns earlier and is not forwarded.
                        if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false))
                        {
                            try
                            {
                                this.CurrentProcedure.OnSignalFromControlModule(args);
                            }
                            catch
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2927, "Exception! StmControlModuleState is {0}", args.CurrentState);
                            }
                        }
                        break;

                    // Control module states other than the two handled above are only traced. They
                    // are not forwarded to the procedure.
                    default:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2928, "StmControlModuleState is {0}", args.CurrentState);
                        break;
                }
            }

            /// <summary>
            /// Method used to handle enter procedure as called from the host.
            /// This method is called when the host calls the enter procedure command.
            /// </summary>
            /// <param name="procedure">The requested procedure to enter.</param>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            /// <returns>
            /// True if the procedure was entered; false otherwise.
            /// </returns>
            public bool EnterProcedure(MaintenanceProcedure procedure)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2940, "Procedure is {0}; RealTimeState is {1}, SensorState is {2}", procedure, StateManager.LastSystemState.RealTimeState, StateManager.LastSystemState.SensorState);
                try
                {
                    // Every service procedure here needs the real-time controller to be in
                    // Overhead; in any other real-time state none of them is created and the
                    // method falls through to return false.
                    if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Overhead)
                    {
                        switch (procedure)
                        {
                            case MaintenanceProcedure.ServiceOverheadY:
                                this.CurrentProcedure = new StmServiceOverheadYProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceOverheadX:
                                this.CurrentProcedure = new StmServiceOverheadXProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceOverheadR:
                                this.CurrentProcedure = new StmServiceOverheadRProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceCollimatorX:
                                this.CurrentProcedure = new StmServiceCollimatorXProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceCollimatorY:
                                this.CurrentProcedure = new StmServiceCollimatorYProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceColumn:
                                this.CurrentProcedure = new StmServiceColumnProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceWands:
                                this.CurrentProcedure = new StmServiceWandsProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServicePeripherals:
                                this.CurrentProcedure = new StmServicePeripheralsProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceData:
                                this.CurrentProcedure = new StmServiceDataProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceSystem:
                                this.CurrentProcedure = new StmServiceSystemProcedure(this);
                                return true;

                            case MaintenanceProcedure.ServiceXRay:
                                this.CurrentProcedure = new StmServiceXRayProcedure(this);
                                return true;
                        }
                    }
                    // Sensor procedures need three things together: the sensor present, the
                    // real-time controller in Overhead, and the sensor configured from a file. The
                    // parameters handed to the procedure come from the last reported system state.
                    if ((StateManager.CurrentSensor == StmSensorStatus.Present) && 
                        (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Overhead) &&
                        (StateManager.LastSystemState.SensorState == StmSensorState.ConfiguredFromFile))
                    {
                        switch (procedure)
                        {
                            // These two procedures are recognised but never created here. They
                            // break out of the switch, so the request returns false and the caller
                            // logs a user action failure.
                            case MaintenanceProcedure.CalibrateOverheadYWithSensor:
                            case MaintenanceProcedure.StartAlignment:
                                break;

                            case MaintenanceProcedure.ServiceSensor:
                                this.CurrentProcedure = new StmServiceSensorProcedure(this, StateManager.LastSystemState.SensorParameters);
                                return true;

                            case MaintenanceProcedure.AlignSensor:
                                this.CurrentProcedure = new StmAlignSensorProcedure(this, StateManager.LastSystemState.SensorParameters);
                                return true;

                            case MaintenanceProcedure.CalibrateCollimatorXWithSensor:
                                this.CurrentProcedure = new StmCalibrateCollimatorXProcedure(this, this.StateManager.LastSystemState.SensorParameters);
                                return true;

                            case MaintenanceProcedure.CalibrateCollimatorYWithSensor:
                                this.CurrentProcedure = new StmCalibrateCollimatorYProcedure(this, this.StateManager.LastSystemState.SensorParameters);
                                return true;
                        }
                    }
                }
                catch
                {
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2941, "Exception! Procedure is {0}", procedure);
                }

                return false;
            }

            /// <summary>
            /// Method used to handle exiting a procedure performed in this State.
            /// This method is called when the current maintenance procedure is completed (success or failure).
            /// </summary>
            public void ExitProcedure()
            {
                // Called when a procedure completes, with success or failure. Later signals from
                // that procedure are then ignored by OnProcedureSignal.
                this.CurrentProcedure = this.DefaultProcedure;
            }

            /// <summary>
            /// Method used to handle Procedure Signals.
            /// This method is called when a procedure has completed an assigned signal communication protocol.
            /// </summary>
            /// <param name="procedure">The procedure issuing the signal.</param>
            /// <param name="signal">The signal originating from the procedure.</param>
            /// <param name="rtcArgs">The event args for real time signal, if applicable.</param>
            /// <param name="scArgs">The event args for sensor signal, if applicable.</param>
            /// <param name="cmArgs">The event args for control module signal, if applicable.</param>
            /// <exception cref="Exception">
            /// This state has no exceptions specifically defined. Any exceptions generated during processing 
            /// will be logged and passed upward.
            /// </exception>
            public void OnProcedureSignal(StmBaseMaintenanceProcedure procedure, StmSignal signal, StmToRealTimeEventArgs rtcArgs, StmToSensorEventArgs scArgs = null, StmToControlModuleEventArgs cmArgs = null)
            {
                // Signals from a procedure that is no longer current are dropped. After
                // ExitProcedure or a new procedure replacing it, a late signal from the old one
                // never reaches the hardware.
                if (this.CurrentProcedure == procedure)
                {
                    switch (signal)
                    {
                        // Only the event args matching the signal are read. The other two may be
                        // null for that call.
                        case StmSignal.RealTime:
                            OnSignalToRealTime(rtcArgs.CurrentState, rtcArgs.CurrentParameters, rtcArgs.CurrentMaintenanceParameters);
                            break;

                        case StmSignal.Sensor:
                            OnSignalToSensor(scArgs.CurrentCommand, scArgs.CurrentParameters, scArgs.CurrentMaintenanceParameters);
                            break;

                        case StmSignal.ControlModule:
                            OnSignalToControlModule(cmArgs.CurrentCommand, cmArgs.CurrentParameters, cmArgs.CurrentMaintenanceParameters);
                            break;
                    }
                }
            }

            #region IDisposable Members

            private bool disposed = false;

            protected override void Dispose(bool disposing)
            {
                if (disposed == false)
                {
                    try
                    {
                        if (disposing == true)
                        {
                            // Only the default procedure is disposed here.
                            this.DefaultProcedure.Dispose();
                        }

                        this.disposed = true;
                    }
                    finally
                    {
                        // The base is disposed even if disposing the default procedure throws.
                        // After the first call this does nothing, because disposed is set.
                        base.Dispose(disposing);
                    }
                }
            }

            #endregion

            /// <summary>
            /// This state never arms its timer, so there is nothing to do when it fires.
            /// </summary>
            protected override void OnStateTimer(object args)
            {
            }
        }

}
