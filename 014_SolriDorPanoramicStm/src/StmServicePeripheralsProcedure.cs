/*
 * Runs the peripheral service procedure as a small stage machine driven by control module and
 * real-time events. A Start action in stage None announces the procedure to the control module,
 * hands the maintenance parameters to the real-time side and moves to Started. A Stop action, a
 * control module Fault or a real-time Fail moves to Finished, sends reset maintenance parameters
 * to the real-time side and calls Destroy. Only the Fail path also reports a failure, with the
 * device error code, to the control module. While the stage is not Finished, a real-time Pending
 * state is forwarded to the control module; sensor events and the procedure timer are ignored.
 */
using System;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// This class implements peripheral part of the Service procedure
    /// </summary>
    public sealed class StmServicePeripheralsProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Stm Maintenance Procedure constructor
        /// </summary>
        /// <param name="procedureManager">Stm Maintenance Procedure manager</param>
        public StmServicePeripheralsProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            // Fixes the procedure kind that Start later copies into the maintenance parameters
            // sent to the control module and the real-time side.
            CurrentProcedure = MaintenanceProcedure.ServicePeripherals;
        }

        #region public Overriden Methods

        #region events
        /// <summary>
        /// Real Time event notifier
        /// </summary>
        /// <param name="args">Real Time event arguments</param>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                case StmRealTimeState.Fail:
                    {
                        // Every Fail event is logged, but the teardown below is skipped once the
                        // stage is Finished, so repeated Fail events are traced without being
                        // acted on twice.
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            29650,
                            "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                                new object[] { args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode });

                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            // Set before any signal is sent, so any later event reaching this
                            // instance sees Finished and does nothing.
                            CurrentStage = StmProcedureProgress.Finished;
                            // The real-time side receives the reset parameters held in rtcArgsRTC,
                            // not this procedure's own maintenance parameters.
                            rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.RealTime,
                                rtcArgsRTC);

                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureStatusFailure;
                            // The device error code reported to the control module comes straight
                            // from the failing real-time event.
                            cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgsRTC);

                            // Called last, after both signals have been sent.
                            this.Destroy();
                        }
                        break;
                    }
                case StmRealTimeState.Pending:
                    // Real Time state changes to Pending
                    // To support polling, Get CurrentProcedure state
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Overwrites whatever message code the cmArgsRTC field last carried before
                        // it is forwarded.
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.RealTimeStateChanged;
                        // Pass-through
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(
                          this,
                          StmSignal.ControlModule,
                          null,
                          null,
                          cmArgsRTC);
                    }

                    break;
                // Any other real-time state, such as Ready, is ignored by this procedure.
                default:
                    break;
            }

        }

        /// <summary>
        /// Sensor event notifier
        /// </summary>
        /// <param name="args">Sensor module event arguments</param>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        { 
            
        } 
        #endregion events

        #region state logic
        /// <summary>
        /// Control Module event notifier
        /// </summary>
        /// <param name="args">event arguments</param>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // Checked before the action switch, so a Fault ends the procedure whatever
            // CurrentAction holds. Unlike the real-time Fail path, no failure message is sent to
            // the control module here.
            if (args.CurrentState == StmControlModuleState.Fault)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {

                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();

                    ProcedureManager.OnProcedureSignal(
                       this,
                       StmSignal.RealTime,
                       rtcArgs);

                    this.Destroy();
                }
                return;
            }


            switch (args.CurrentAction)
            {
                case StmUserAction.Start:
                    {
                        // Start acts only from None, so a repeated Start while Started, or one
                        // after Finished, does nothing.
                        if (CurrentStage == StmProcedureProgress.None)
                        {
                            // Copy Enum MeasureType state in this procedure :)
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            // The control module message carries the same procedure kind that was
                            // just stored in CurrentMaintenanceParameters.
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceProcedureStarted;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.ControlModule,
                                null,
                                null,
                                cmArgs);

                            // The real-time side is given the procedure's own maintenance
                            // parameters, not a reset copy as in the teardown paths.
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(
                                this,
                                StmSignal.RealTime,
                                rtcArgs);

                            // Started is set only after both signals, so the stage records that
                            // the start messages have gone out.
                            CurrentStage = StmProcedureProgress.Started;
                        }
                        break;
                    }
                case StmUserAction.Stop:
                    {
                        StmStateManager.StmTraceSource.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            29670,
                            "CurrentAction is {0}",
                            new object[] { args.CurrentAction });

                        // Runs the same teardown as the Fault path, but only on an explicit Stop;
                        // a Stop after Finished is logged above and then ignored.
                        if (CurrentStage != StmProcedureProgress.Finished)
                        {
                            CurrentStage = StmProcedureProgress.Finished;
                            rtcArgs.CurrentMaintenanceParameters.Reset();
                            ProcedureManager.OnProcedureSignal(
                               this,
                               StmSignal.RealTime,
                               rtcArgs);
                            this.Destroy();
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        #endregion state logic

        #region Timer

        /// <summary>
        /// Procedure timer, not used by this procedure.
        /// </summary>
        /// <param name="args">Timer arguments</param>
        protected override void OnProcedureTimer(object args)
        {
        }
        #endregion Timer

        #endregion public Overriden Methods
    }
}
