/*
 * Drives the X-ray service maintenance procedure as a stage machine. It reacts to real-time
 * states, control-module button actions and a one-shot exposure timer, and sends parameters to the
 * real-time side and message codes to the control module through the procedure manager.
 * CurProc_Button moves the zero stage to Started, and an armed real-time state then gives
 * RealTimeReady. StartStop_Button gives SubStarted, and the exposure, self-test and modulation-bar
 * buttons pick SubStarted1, SubStarted2 or SubStarted3. A ready real-time state in SubStarted1 or
 * SubStarted2 arms the timer and enters RealTimePending, and the next armed state stops it and
 * branches on the reported X-ray status. Fault, finish or stop signals end in Destroy.
 */
namespace SolriDor.Panoramic.Stm
{
    using System.Diagnostics;

    using SolriDor.ProductPAN;
    using System.Threading;
    using static SolriDor.ProductPAN.PanoramicConfiguration;

    /// <summary>
    /// The real-time, control-module and timer handlers all read and write CurrentStage and reuse
    /// the shared argument objects rtcArgs, rtcArgsRTC, cmArgs, cmArgsRTC and scArgs, so each
    /// signal is interpreted against the stage the previous signal left behind.
    /// </summary>
    public sealed class StmServiceXRayProcedure : StmBaseMaintenanceProcedure
    {
        /// <summary>
        /// Modulation level requested from the real-time side in the modulation-bar flow. It is set
        /// from an exposure report in SubStarted3 or from a MultiFun_Button value other than 0xff.
        /// It is narrowed to a byte with checked, so a value outside 0..255 throws
        /// OverflowException when sent.
        /// </summary>
        private int LastModulationLevel;
        /// <summary>
        /// Set by MultiFun_Button when it carries 0xff in RealTimeReady. The next exposure state in
        /// RealTimeReady clears it and moves to RealTimePending instead of comparing modulation
        /// levels.
        /// </summary>
        private bool SaveModulationLevel;
        /// <summary>
        /// Milliseconds for the one-shot procedure timer armed on entering RealTimePending, taken
        /// from the shared service-procedure properties when the instance is created.
        /// </summary>
        private int WaitExposureTimeout = StmServiceProceduresProperties.WaitExposureTimeout;
        private int ArmTimeout = 2000;

        /// <summary>
        /// Last X-ray status passed to the control module. Armed states in SubStarted or
        /// RealTimeReady send a message only when the incoming status differs, so repeated
        /// identical reports are forwarded once.
        /// </summary>
        private XRayCalibrationStatus LastXrayStatus = XRayCalibrationStatus.None;
        /// <summary>
        /// Overwritten with the reported state at the start of every real-time signal and holds
        /// RealTimeError until the first one arrives.
        /// </summary>
        private StmRealTimeState CurrentRTState = StmRealTimeState.RealTimeError;

        /// <summary>
        /// Only sets CurrentProcedure to Xray; no signal is sent while constructing.
        /// </summary>
        public StmServiceXRayProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
            this.CurrentProcedure = MaintenanceProcedure.Xray;
        }

        /// <summary>
        /// Dispatches on the reported real-time state first and on the current stage second. A
        /// stage with no case under a given state ignores that signal.
        /// </summary>
        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        {
            CurrentRTState = args.CurrentState;
            switch (args.CurrentState)
            {
                case StmRealTimeState.FaultState:
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 0x1d, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", new object[] { args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode });
                    // The Finished guard makes fault handling run once; later fault signals only
                    // reach the trace call.
                    if (this.CurrentStage != StmProcedureProgress.Finished)
                    {
                        this.CurrentStage = StmProcedureProgress.Finished;
                        // Reset parameters go to the real-time side. The control-module arguments
                        // then receive EntryPoint13 and the fault's device error code before the
                        // procedure is destroyed.
                        rtcArgsRTC.CurrentMaintenanceParameters.Reset();
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                        cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint13;
                        cmArgsRTC.CurrentParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
                        this.Destroy();
                    }
                    break;
                // The armed state is the main progress signal, and what it does depends entirely
                // on the stage.
                case StmRealTimeState.ArmedState:
                    switch (this.CurrentStage)
                    {
                        // First armed report after CurProc_Button: marks the real-time side ready
                        // and passes its X-ray parameters to the control module. The return has
                        // the same effect as a break here.
                        case StmProcedureProgress.Started:
                            this.CurrentStage = StmProcedureProgress.RealTimeReady;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint14;
                            cmArgsRTC.CurrentMaintenanceParameters.XRayParameters = args.CurrentMaintenanceParameters.XRayParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            return;

                        // While a sub-procedure runs, only status changes are forwarded; for
                        // example, three consecutive Acquired reports produce one EntryPoint14
                        // message.
                        case StmProcedureProgress.SubStarted:
                            if (this.LastXrayStatus != args.CurrentMaintenanceParameters.XRayParameters.Status)
                            {
                                this.LastXrayStatus = args.CurrentMaintenanceParameters.XRayParameters.Status;
                                cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint14;
                                this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            }
                            break;

                        // After an Acquired or Passed result, the parameters switch to the
                        // modulation-bar type and the stage goes back to SubStarted so another
                        // sub-procedure button is accepted. The message code is stored on
                        // cmArgsRTC but not sent in this case.
                        case StmProcedureProgress.SubSuccess:
                            this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.XModulationBar;
                            this.CurrentMaintenanceParameters.SetParameterType(MaintenanceProcedure.XModulationBar);
                            this.CurrentStage = StmProcedureProgress.SubStarted;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Signal_Parameters_Received;
                            break;

                        // After a SumFailed or BackgroundFailed result, the stage falls back to
                        // Started, so the next armed signal re-enters RealTimeReady through the
                        // Started case.
                        case StmProcedureProgress.SubFailure:
                            this.CurrentStage = StmProcedureProgress.Started;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM4;
                            break;

                        // Finished only stores the latest parameters with a cleared message code;
                        // nothing is sent.
                        case StmProcedureProgress.Finished:
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.None;
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            break;

                        // Modulation-bar sub-procedure: sends default-type parameters carrying the
                        // selected voltage and current to the real-time side. The stage stays
                        // SubStarted3 until an exposure state arrives.
                        case StmProcedureProgress.SubStarted3:
                            this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.XModulationBar;
                            this.CurrentMaintenanceParameters.SetParameterType(MaintenanceProcedure.Default);
                            rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            rtcArgs.CurrentMaintenanceParameters.SelectedCurrent = this.CurrentMaintenanceParameters.SelectedCurrent;
                            rtcArgs.CurrentMaintenanceParameters.SelectedVoltage = this.CurrentMaintenanceParameters.SelectedVoltage;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            break;

                        // Ready without a running sub-procedure: keeps the latest parameters and
                        // sends EntryPoint25 with the main procedure only when the X-ray status
                        // changed.
                        case StmProcedureProgress.RealTimeReady:
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            if (this.LastXrayStatus != args.CurrentMaintenanceParameters.XRayParameters.Status)
                            {
                                this.LastXrayStatus = args.CurrentMaintenanceParameters.XRayParameters.Status;
                                cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint25;
                                cmArgsRTC.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                                this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            }
                            break;

                        // The pending exposure has an answer. Change(-1, -1) disables the timeout
                        // armed on entering RealTimePending. The parameters are then marked
                        // NonModificable and sent back before branching on the result.
                        case StmProcedureProgress.RealTimePending:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "StmRealTimeState is {0}", new object[] { args.CurrentState });
                            this.ProcedureTimer.Change(-1, -1);
                            this.CurrentMaintenanceParameters.CurrentProcedure = this.CurrentProcedure;
                            this.CurrentMaintenanceParameters.CurrentProcedureStatus.StatusType = MaintenanceParameterType.NonModificable;
                            rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);
                            // The chosen stage decides what the next armed signal does. SubSuccess
                            // switches to the modulation-bar type, SubFailure falls back to
                            // Started, and Finished only records parameters.
                            switch (args.CurrentMaintenanceParameters.XRayParameters.Status)
                            {
                                case XRayCalibrationStatus.Acquired:
                                case XRayCalibrationStatus.Passed:
                                    CurrentStage = StmProcedureProgress.SubSuccess;
                                    cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint14;
                                    cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                                    break;

                                case XRayCalibrationStatus.Failed:
                                    CurrentStage = StmProcedureProgress.Finished;
                                    cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.Signal_Parameters_Received;
                                    cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                                    break;

                                case XRayCalibrationStatus.SumFailed:
                                case XRayCalibrationStatus.BackgroundFailed:
                                    CurrentStage = StmProcedureProgress.SubFailure;
                                    cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM4;
                                    cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                                    break;

                                // Unlisted statuses, including None, return to SubStarted without
                                // notifying the control module.
                                default:
                                    this.CurrentStage = StmProcedureProgress.SubStarted;
                                    break;
                            }
                            break;
                    }
                    break;

                // The ready state triggers the exposure or self-test that the sub-procedure
                // buttons selected.
                case StmRealTimeState.RealTimeReadyState:
                    switch (this.CurrentStage)
                    {
                        // Order matters: notify EntryPoint11, send the parameters marked pending,
                        // arm the timer, then enter RealTimePending and report EntryPoint14. If no
                        // armed state arrives within WaitExposureTimeout, OnProcedureTimer fires
                        // while the stage is still pending.
                        case StmProcedureProgress.SubStarted1:
                        case StmProcedureProgress.SubStarted2:
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "StmRealTimeState is {0}", new object[] { args.CurrentState });
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint11;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            rtcArgsRTC.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            rtcArgsRTC.CurrentMaintenanceParameters.SetPending();
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgsRTC, null, null);

                            // Timeout.Infinite as the period makes the timer fire once.
                            this.ProcedureTimer.Change(WaitExposureTimeout, Timeout.Infinite);

                            this.CurrentStage = StmProcedureProgress.RealTimePending;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint14;
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            break;

                        // Repeated ready reports while pending only forward the latest parameters
                        // with EntryPoint14.
                        case StmProcedureProgress.RealTimePending:
                            cmArgsRTC.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            cmArgsRTC.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.EntryPoint14;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgsRTC);
                            break;
                    }
                    break;

                // Exposure states drive the modulation-bar loop, keeping the real-time side on
                // LastModulationLevel.
                case StmRealTimeState.ExposureState:
                    switch (this.CurrentStage)
                    {
                        // First exposure report in the modulation-bar flow: the reported level
                        // becomes LastModulationLevel, modulation-bar parameters are sent, and the
                        // stage moves to RealTimeReady. The checked cast throws OverflowException
                        // for a level outside 0..255.
                        case StmProcedureProgress.SubStarted3:
                            this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.XModulationBar;
                            rtcArgs.CurrentMaintenanceParameters.SelectedModulationLevel = checked((byte)args.CurrentMaintenanceParameters.XRayParameters.ModulationLevel);
                            LastModulationLevel = args.CurrentMaintenanceParameters.XRayParameters.ModulationLevel;
                            this.CurrentMaintenanceParameters.SetParameterType(MaintenanceProcedure.XModulationBar);
                            rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            this.CurrentStage = StmProcedureProgress.RealTimeReady;
                            break;

                        // While pending, each exposure report re-sends the parameters marked
                        // pending with the stored level.
                        case StmProcedureProgress.RealTimePending:
                            this.CurrentMaintenanceParameters.SetPending();
                            rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            rtcArgs.CurrentMaintenanceParameters.SelectedModulationLevel = checked((byte)LastModulationLevel);
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            break;

                        // A set SaveModulationLevel wins: it is cleared and the stage becomes
                        // RealTimePending. Otherwise the stored level is re-sent only when the
                        // reported one differs; for example, a reported 40 with a stored 35 sends
                        // 35 again, and a reported 35 sends nothing.
                        case StmProcedureProgress.RealTimeReady:
                            if (SaveModulationLevel)
                            {
                                SaveModulationLevel = false;
                                this.CurrentStage = StmProcedureProgress.RealTimePending;
                            }
                            else if (LastModulationLevel != args.CurrentMaintenanceParameters.XRayParameters.ModulationLevel)
                            {
                                rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                                rtcArgs.CurrentMaintenanceParameters.SelectedModulationLevel = checked((byte)LastModulationLevel);
                                this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sensor signals are ignored by this procedure.
        /// </summary>
        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        /// <summary>
        /// The procedure-finished state is checked before any button action. DoneStop_Button and
        /// HighVoltage_Button act in any stage; the other buttons act only in specific stages and
        /// are otherwise ignored.
        /// </summary>
        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
            if (args.CurrentState == StmControlModuleState.ProcedureFinished)
            {
                // Guarded like the fault path, so a second finish signal does nothing. The sensor
                // also receives a Reset command here before Destroy.
                if (this.CurrentStage != StmProcedureProgress.Finished)
                {
                    this.CurrentStage = StmProcedureProgress.Finished;
                    rtcArgs.CurrentMaintenanceParameters.Reset();
                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                    scArgs.CurrentCommand = StmCommandToSensor.Reset;
                    this.ProcedureManager.OnProcedureSignal(this, StmSignal.Sensor, null, scArgs, null);
                    this.Destroy();
                }
            }
            else
            {
                switch (args.CurrentAction)
                {
                    case StmUserAction.CurProc_Button:
                        // Compares with the enum's zero value, so the procedure starts only from
                        // that initial stage, and presses after Started are ignored.
                        if (this.CurrentStage == 0)
                        {
                            this.CurrentMaintenanceParameters.CurrentProcedure = CurrentProcedure;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM1;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            CurrentStage = StmProcedureProgress.Started;
                        }
                        break;

                    // Stops from any stage: parameters are reset on the real-time side, then
                    // Destroy.
                    case StmUserAction.DoneStop_Button:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "CurrentAction is {0}", new object[] { args.CurrentAction });
                        this.CurrentStage = StmProcedureProgress.Finished;
                        rtcArgs.CurrentMaintenanceParameters.Reset();
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        this.Destroy();
                        break;

                    case StmUserAction.StartStop_Button:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "CurrentAction is {0}, CurrentProcedure is {1}", new object[] { args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure });
                        // Accepted only after the real-time side reported armed following the
                        // start. The control module's parameters replace the local ones, and their
                        // procedure is kept in CurrentSubProcedure for later MultiFun_Button
                        // presses.
                        if (this.CurrentStage == StmProcedureProgress.RealTimeReady)
                        {
                            this.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            this.CurrentMaintenanceParameters.SetParameterType(this.CurrentProcedure);
                            CurrentSubProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            rtcArgs.CurrentMaintenanceParameters = this.CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            this.CurrentStage = StmProcedureProgress.SubStarted;
                        }
                        break;

                    case StmUserAction.CurXray_Button:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "CurrentAction is {0}, CurrentProcedure is {1}", new object[] { args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure });
                        // The exposure, self-test and modulation-bar buttons all require
                        // SubStarted. The first two then wait for a ready real-time state, and the
                        // third waits for armed and exposure states.
                        if (this.CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.XrayExposure;
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM9;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.XrayExposure;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                            CurrentSubProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            this.CurrentStage = StmProcedureProgress.SubStarted1;
                        }
                        break;

                    case StmUserAction.CurSelfTest_Button:
                        if (this.CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.FocalSpotSelfTest;
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM10;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.FocalSpotSelfTest;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                            CurrentSubProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            this.CurrentStage = StmProcedureProgress.SubStarted2;
                        }
                        break;

                    // Unlike the other two sub-procedure buttons, nothing is sent to the real-time
                    // side here; the SubStarted3 armed case does that.
                    case StmUserAction.CurXModBar_Button:
                        if (this.CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM11;
                            cmArgs.CurrentMaintenanceParameters.CurrentProcedure = CurrentMaintenanceParameters.CurrentProcedure;
                            CurrentSubProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                            this.CurrentStage = StmProcedureProgress.SubStarted3;
                        }
                        break;

                    case StmUserAction.MultiFun_Button:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "CurrentAction is {0}, CurrentProcedure is {1}", new object[] { args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure });
                        // In SubStarted, the control module's parameters are adopted, typed for
                        // the last sub-procedure, and forwarded to the real-time side.
                        if (this.CurrentStage == StmProcedureProgress.SubStarted)
                        {
                            this.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                            this.CurrentMaintenanceParameters.SetParameterType(CurrentSubProcedure);
                            rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                            this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        }
                        // The block above leaves the stage unchanged, so only one of the two
                        // blocks can run for a single press.
                        if (this.CurrentStage == StmProcedureProgress.RealTimeReady)
                        {
                            // 0xff is not stored as a level; it sets SaveModulationLevel instead.
                            // Any other value, for example 20, becomes LastModulationLevel and is
                            // sent on the next exposure report whose level differs.
                            if (args.CurrentMaintenanceParameters.SelectedModulationLevel == 0xff)
                            {
                                SaveModulationLevel = true;
                            }
                            else
                            {
                                LastModulationLevel = args.CurrentMaintenanceParameters.SelectedModulationLevel;
                            }
                        }
                        break;

                    // Restarts from any stage: back to Started with Xray as the procedure, the
                    // default parameter type, and voltage and current set to zero before sending
                    // to the real-time side.
                    case StmUserAction.HighVoltage_Button:
                        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29, "CurrentAction is {0}, CurrentProcedure is {1}", new object[] { args.CurrentAction, args.CurrentMaintenanceParameters.CurrentProcedure });
                        this.CurrentMaintenanceParameters.CurrentProcedure = MaintenanceProcedure.Xray;
                        CurrentProcedure = this.CurrentMaintenanceParameters.CurrentProcedure;
                        this.CurrentStage = StmProcedureProgress.Started;
                        this.CurrentMaintenanceParameters.SetParameterType(MaintenanceProcedure.Default);
                        this.CurrentMaintenanceParameters.SelectedVoltage = 0;
                        this.CurrentMaintenanceParameters.SelectedCurrent = 0;
                        rtcArgs.CurrentMaintenanceParameters = CurrentMaintenanceParameters;
                        this.ProcedureManager.OnProcedureSignal(this, StmSignal.RealTime, rtcArgs, null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Exposure timeout. It acts only if the stage is still RealTimePending, meaning no armed
        /// state disabled the timer in time. The stage returns to SubStarted, SignalToCM9 goes to
        /// the control module, and the procedure is destroyed.
        /// </summary>
        protected override void OnProcedureTimer(object args)
        {
            if (CurrentStage == StmProcedureProgress.RealTimePending)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 29, "OnProcedureTimer expired");
                CurrentStage = StmProcedureProgress.SubStarted;
                cmArgs.CurrentParameters.MaintenanceMessageCode = MaintenanceMessageCode.SignalToCM9;
                ProcedureManager.OnProcedureSignal(this, StmSignal.ControlModule, null, null, cmArgs);
                Destroy();
            }
        }
    }
}
