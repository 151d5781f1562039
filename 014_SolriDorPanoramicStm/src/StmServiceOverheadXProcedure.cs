/*
 * Runs the Service Overhead X maintenance procedure as a stage machine driven by control-module
 * actions and real-time reports. MaintenanceMode starts the procedure. UserAccept, which is
 * allowed only when the real-time side is ready, starts a sub-step. OverHeadXSense marks the
 * real-time side pending, and a later OverheadXSenseOK reports the result and returns the stage to
 * Started with a StartCalOverheadX message. Messages raised by real-time reports travel in
 * rtcArgsRTC and cmArgsRTC; those raised by user actions travel in rtcArgs and cmArgs.
 * OverHeadXSenseError, ActionComplete or ExitSystemMaintenanceMode finishes the procedure: it
 * resets the real-time parameters and calls Destroy, once only because of the Finished check.
 */
using System;
using System.Linq;
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// StmServiceOverheadXProcedure is used to model the Service Overhead X procedure in the device.
    /// </summary>
    public sealed class StmServiceOverheadXProcedure : StmBaseMaintenanceProcedure
    {
        #region Constructors

        public StmServiceOverheadXProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            // Sets which procedure this object reports. It is copied into the maintenance
            // parameters when the procedure starts and when the real-time side first reports
            // ready.
            CurrentProcedure = MaintenanceProcedure.ServiceOverheadX;
        }

        #endregion

        #region Functions

        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            switch (args.CurrentState)
            {
                // A sense error ends the procedure. The real-time side gets reset parameters, the
                // control module gets ServiceDeviceError with the device error code, and then
                // Destroy runs. The Finished check keeps a repeated error from sending all of this
                // twice.
                case StmRealTimeState.OverHeadXSenseError:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29100, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
                        args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);

                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ServiceDeviceError;
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, 
                            null, null, cmArgsRTC);

                        Destroy();
                    }
                    break;
                case StmRealTimeState.OverheadXSenseOK:
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        // Only the first OK after a pending phase sends the parameters to the
                        // real-time side and marks the sub-step successful. Later OKs only repeat
                        // the ServiceRealTimeReady message to the control module.
                        if (RealTimeStage == StmProcedureProgress.RealTimePending)
                        {           // Just transitioned from Pending to Ready 
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29101, "StmRealTimeState is {0}", args.CurrentState);
                            CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC,
                                null, null);
                            CurrentStage = StmProcedureProgress.SubSuccess;
                        }
                        // Readiness is recorded even when nothing was pending, because UserAccept
                        // checks for it.
                        RealTimeStage = StmProcedureProgress.RealTimeReady;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ServiceRealTimeReady;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null,
                            null, cmArgsRTC);
                    }
                    // Example: with stage SubStarted and real time Pending, an OK sends the
                    // parameters to real time, sets SubSuccess and sends ServiceRealTimeReady.
                    // Here the stage then drops back to Started and StartCalOverheadX is sent, so
                    // the user can accept again.
                    if (CurrentStage == StmProcedureProgress.SubSuccess)
                    {                           // If the user started this procedure and we are done then proceed with the next step
                        CurrentStage = StmProcedureProgress.Started;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.StartCalOverheadX;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, 
                            null, null, cmArgsRTC);                        
                    }
                    break;
                // Only a user-started sub-step tells real time the parameters are pending, and
                // only on the edge from Ready to Pending. In any other unfinished stage only
                // RealTimeStage becomes Pending. That blocks UserAccept and makes the next OK take
                // the pending branch, ending with StartCalOverheadX.
                case StmRealTimeState.OverHeadXSense:
                    if (CurrentStage == StmProcedureProgress.SubStarted)
                    {
                        if (RealTimeStage == StmProcedureProgress.RealTimeReady)
                        {                           // Just transitioned from Ready to Pending 
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29102, "StmRealTimeState is {0}", args.CurrentState);
                            rtcArgsRTC.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC,
                                null, null);
                        }
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ServiceRealTimeReady;
                        cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule,
                                null, null, cmArgsRTC);
                    }
                    else if (CurrentStage != StmProcedureProgress.Finished)
                    {                           // User did not start this procedure but we may need
                                                // to wait to complete the request.
                        RealTimeStage = StmProcedureProgress.RealTimePending;
                    }
                    break;
                default:
                    // Any other real-time state marks the real-time side not ready, so UserAccept
                    // is refused until an OverheadXSenseOK arrives.
                    RealTimeStage = StmProcedureProgress.RealTimeNotReady;
                    break;
            }
        }

        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
            // Nothing required from sensor for maintenance procedures to finish.
        }

        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            // ActionComplete is checked before the action switch and returns early, so a user
            // action carried in the same message is not handled.
            if (args.CurrentState == StmControlModuleState.ActionComplete)
            {
                if (CurrentStage != StmProcedureProgress.Finished)
                {
                    CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                    Destroy();
                }
                return;
            }
            switch (args.CurrentAction)
            {
                case StmUserAction.MaintenanceMode:
                    // Starts only from NotStarted. The control module gets Initialize with this
                    // procedure and the real-time side gets the parameters before the stage moves
                    // to Started.
                    if (CurrentStage == StmProcedureProgress.NotStarted)
                    {
                        CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Initialize;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, 
                            null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, 
                            null, null);

                        CurrentStage = StmProcedureProgress.Started;
                    }
                    break;
                // Finishes the procedure in the same way ActionComplete does.
                case StmUserAction.ExitSystemMaintenanceMode:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29120, "CurrentAction is {0}", args.CurrentAction);
                    if (CurrentStage != StmProcedureProgress.Finished)
                    {
                        CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        Destroy();
                    }
                    break;
                case StmUserAction.UserAccept:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29121, "CurrentAction is {0}, CurrentProcedure is {1}", 
                        args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure);
                    // Accepted only in stage Started with real time Ready. For example, after
                    // OverHeadXSense has left RealTimeStage Pending, UserAccept is refused with
                    // ServiceActionInvalid.
                    if ((CurrentStage == StmProcedureProgress.Started) &&
                        (RealTimeStage == StmProcedureProgress.RealTimeReady))
                    {
                        // Takes the user's parameters and sets their type from this procedure.
                        // CurrentSubProcedure is read only after SetParameterType has run.
                        CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                        CurrentMaintenanceParameters.SetParameterType(CurrentProcedure);
                        CurrentSubProcedure = CurrentMaintenanceParameters.CurrentProcedure;

                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Initialize;
                        cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, 
                            null, null, cmArgs);

                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);

                        // SubStarted is the stage that lets the next OverHeadXSense send the
                        // pending parameters to real time.
                        CurrentStage = StmProcedureProgress.SubStarted;
                    }
                    else
                    {
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29122, "User Action Failure. CurrentStage is {0}, RealTimeStage is {1}",
                            CurrentStage, RealTimeStage);
                        cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.ServiceActionInvalid;
                        ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                    }
                    break;
                // Other user actions are ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// Timer ticks have no effect on this procedure.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
        }

        #endregion
    }
}
