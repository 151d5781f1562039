using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using SolriDor.Common;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.Panoramic.Rtc;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;
using SolriDor.Production;
using SolriDor.Stubs;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The panoramic unit: the state machine (014) started as 013's InitializeComponents starts
    /// it, with the real-time link (012) talking UDP to the stand-in controller and the
    /// control-module manager (010), whose panel handlers the test sets as 011's FormMain does;
    /// the sensor side is played by the test.
    /// </summary>
    [Collection("MelraviaData")]
    public class PanoramicTests : IDisposable
    {
        /// <summary>Plays one side (sensor or control module) of the state machine.</summary>
        private class Side<T, F> : IStmCommunicableToStm<T>, IStmCommunicableFromStm<F>
            where T : EventAgrsLink<T>, new() where F : EventAgrsLink<F>, new()
        {
            public StmSignalInType<T> ToStm;
            /// <summary>What was received; the state machine reuses its argument objects.</summary>
            public readonly List<object> Received = new List<object>();
            private readonly Func<F, object> copy;
            public Side(Func<F, object> copy) { this.copy = copy; }
            public StmSignalInType<T> SignalToStmHandler { set { ToStm = value; } }
            public StmSignalOutType<F> SignalFromStmHandler { get { return args => { lock (Received) Received.Add(copy(args)); }; } }
        }

        private static int port = 42000 + Process.GetCurrentProcess().Id % 1000 * 10;
        private RealTimeControllerStandIn controller;
        private readonly StmStateManager stm;
        private readonly CommRealTimeManager rtc;
        private readonly Side<StmFromSensorEventArgs, StmToSensorEventArgs> sensor = new Side<StmFromSensorEventArgs, StmToSensorEventArgs>(a => a.CurrentCommand);
        private readonly CMManager cm;
        /// <summary>Commands the panel handler got from the control-module manager.</summary>
        private readonly List<object> panel = new List<object>();

        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "melravia-pan-" + Guid.NewGuid().ToString("N"));

        public PanoramicTests()
        {
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, dataDirectory);
            Directory.CreateDirectory(dataDirectory);
            PanoramicConfiguration.InitializeDefaultConfiguration();
            PanoramicConfiguration.ReadConfiguration();
            // A second loopback address for the controller: the link binds the same port on all
            // addresses.
            PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress = "127.0.0.2";
            PanoramicConfiguration.PanCommProperties.RealTimePort = ++port;

            stm = new StmStateManager();
            rtc = new CommRealTimeManager();
            PanoramicConfiguration.PanCommProperties.ControlModulePort = port;
            cm = new CMManager();
            cm.StmMessageReceivedHandler = (sender, args) =>
            {
                lock (panel)
                {
                    panel.Add(args.CurrentCommand);
                    panel.Add(args.CurrentParameters.MaintenanceMessageCode);
                }
            };
            cm.MessageReceivedHandler = (sender, args) => { };
            cm.HeartbeatEventHandler = status => { };
            stm.SetCommunication<StmFromRealTimeEventArgs, StmToRealTimeEventArgs>(StmSignal.FromRealTime, rtc, rtc);
            stm.SetCommunication<StmFromSensorEventArgs, StmToSensorEventArgs>(StmSignal.FromSensor, sensor, sensor);
            stm.SetCommunication<StmFromControlModuleEventArgs, StmToControlModuleEventArgs>(StmSignal.FromControlModule, cm, cm);
            stm.StartStateMachine();
            rtc.RunManager();
            cm.RunManager();
            controller = PanelFixture.StartController(5000);

            stm.RunStateMachine();
            new Thread(Watch) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            stopWatching = true;
            ManualResetEvent done = new ManualResetEvent(false);
            stm.TerminateStateMachine(done);
            done.WaitOne(10000, false);
            done.Reset();
            rtc.TerminateManager(done);
            done.WaitOne(10000, false);
            done.Reset();
            cm.TerminateManager(done);
            done.WaitOne(10000, false);
            controller.Dispose();
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            Directory.Delete(dataDirectory, true);
        }

        private void Sensor(StmSensorState state)
        {
            sensor.ToStm(new StmFromSensorEventArgs { CurrentState = state });
        }


        /// <summary>
        /// Waits until the state machine has entered the state (since the last state waited
        /// for), repeating the side's report as the devices do. A state that passes quickly is
        /// seen by the controller, which gets each state's driver state.
        /// </summary>
        private bool WaitFor(StmDriverState state, Action report = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 8000)
            {
                lock (visited)
                {
                    int index = visited.IndexOf(state, seen);
                    if (index >= 0)
                    {
                        seen = index + 1;
                    }

                    lock (controller.DriverStates)
                    {
                        int sent = controller.DriverStates.IndexOf(state, sentSeen);
                        if (sent >= 0)
                        {
                            sentSeen = sent + 1;
                        }

                        if (index >= 0 || sent >= 0)
                        {
                            return true;
                        }
                    }
                }

                report?.Invoke();
                Thread.Sleep(200);
            }

            return false;
        }

        private static bool Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 8000)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }

        private readonly List<StmDriverState> visited = new List<StmDriverState>();
        private int seen;
        private int sentSeen;

        /// <summary>Notes each state the machine enters.</summary>
        private void Watch()
        {
            StmDriverState last = (StmDriverState)0xEE;
            while (!stopWatching)
            {
                StmDriverState current = stm.LastSystemState.DriverState;
                if (current != last)
                {
                    lock (visited)
                    {
                        visited.Add(current);
                    }

                    last = current;
                }

                Thread.Sleep(5);
            }
        }

        private volatile bool stopWatching;

        private static bool WaitForCommand(List<object> received, object command)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 8000)
            {
                lock (received)
                {
                    if (received.Contains(command))
                    {
                        return true;
                    }
                }

                Thread.Sleep(50);
            }

            return false;
        }

        /// <summary>Safe to acquisition setup: the controller's idle, then ready.</summary>
        private void ToAcquisitionSetup()
        {
            Assert.True(WaitFor(StmDriverState.Safe));
            // The panel reports its connection (011's name for the state machine's Init_Done).
            cm.OnSignalToStm(StmControlModuleState.CmInitializedConnected);
            // The controller's idle makes the state machine open the sensor.
            Assert.True(WaitForCommand(sensor.Received, StmCommandToSensor.Open), "sensor got " + string.Join(",", sensor.Received));
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup, () => Sensor(StmSensorState.Open)), Describe());
            // Safe's sensor message reached the panel handler under 011's name.
            Assert.True(WaitForCommand(panel, StmCommandToControlModule.StmPanSensorMessage));
        }

        private string Describe()
        {
            return "state " + stm.LastSystemState.DriverState + ", controller " + (int)stm.LastSystemState.RealTimeState
                + " after " + string.Join(",", visited) + ", sensor " + stm.LastSystemState.SensorState + ", control module " + stm.LastSystemState.ControlModuleState + ", stand-in saw " + controller.DriverState;
        }

        [Fact]
        public void AcquisitionRunsFromSafeToSetup()
        {
            ToAcquisitionSetup();
            // The user starts the acquisition on the panel; the controller moves to the patient.
            Sensor(StmSensorState.StopAtCurrentStandardPosition);
            // The panel's action is delivered once: the user presses when the unit shows ready.
            Assert.True(Until(() => stm.LastSystemState.SensorState == StmSensorState.StopAtCurrentStandardPosition
                && stm.LastSystemState.RealTimeState == StmRealTimeState.Ready), Describe());
            // The user starts the acquisition on the panel (011's names).
            cm.OnSignalToStm(StmControlModuleState.CmStartupSoftDone);
            cm.OnSignalToStm(StmUserAction.RFIStart);
            Assert.True(WaitFor(StmDriverState.AcquisitionMotionToEntryExit), Describe());
            Sensor(StmSensorState.Ready);
            controller.ExposureSwitch = true;
            Assert.True(WaitFor(StmDriverState.AcquisitionMotionToReady), Describe());
            controller.ExposureSwitch = false;
            Assert.True(WaitFor(StmDriverState.AcquisitionReady), Describe());
            Assert.True(WaitFor(StmDriverState.Acquisition, () => Sensor(StmSensorState.Exposure_ADC)), Describe());
            // The controller ends the exposure; the sensor cools down.
            Assert.True(WaitForCommand(sensor.Received, StmCommandToSensor.StopImaging), Describe());
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup, () => Sensor(StmSensorState.OnAirCooling)), Describe());
        }

        [Fact]
        public void SensorPreparingInMotionToReadyIsNotTakenForAnOpenJaw()
        {
            StmStateManager machine = new StmStateManager();
            var states = (Dictionary<StmDriverState, StmBaseState>)typeof(StmStateManager).GetField("StateTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(machine);
            // The motion to entry/exit hands over with the sensor ready.
            machine.LastSystemState.SensorState = StmSensorState.Ready;
            machine.LastSystemState.DriverState = StmDriverState.AcquisitionMotionToReady;
            states[StmDriverState.AcquisitionMotionToReady].InitializeState();
            try
            {
                // The sensor answers the preparation request: in progress, then prepared.
                states[StmDriverState.AcquisitionMotionToReady].SignalHandlerFromSensor(new StmFromSensorEventArgs { CurrentState = StmSensorState.SensorPreparationInProgress });
                states[StmDriverState.AcquisitionMotionToReady].SignalHandlerFromSensor(new StmFromSensorEventArgs { CurrentState = StmSensorState.SensorPrepared });
                Assert.Equal(StmDriverState.AcquisitionMotionToReady, machine.LastSystemState.DriverState);
                Assert.Equal(StmSensorState.SensorPrepared, machine.LastSystemState.SensorState);
            }
            finally
            {
                states[machine.LastSystemState.DriverState].FinalizeState();
            }
        }

        [Fact]
        public void PanelParameterChangeGoesToControllerAndIsAnswered()
        {
            ToAcquisitionSetup();
            // Acquisition setup tells the panel to leave its start-up (011's name).
            Assert.True(WaitForCommand(panel, StmCommandToControlModule.StmSoftStartupDone), Describe());
            // The panel, showing its acquisition controls, sets segments, mA and kV (011's names).
            cm.OnSignalToStm(StmControlModuleState.CmStartupSoftDone);
            cm.OnSignalToStm(new SegmentationMap { LeftMost_Segment = true, Left_Segment = true, Center_Segment = true, Right_Segment = true, RightMost_Segment = true });
            cm.OnSignalToStm(StmControlModuleUpdateType.Miliampere, 10);
            cm.OnSignalToStm(StmControlModuleUpdateType.KilovoltagePeak, 84);
            lock (panel) panel.Clear();
            cm.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
            Assert.True(Until(() => { byte[] sent = controller.LastCommand; return sent[2] == 84 && sent[3] == 10 && sent[4] == 0x1F; }), Describe());
            // The state machine answers with the new parameters' dosage (the panel's estimated dose).
            Assert.True(WaitForCommand(panel, StmCommandToControlModule.StmExposureDosage), Describe());
        }

        [Fact]
        public void PanelOptionsOpenAndCloseThroughStateMachine()
        {
            ToAcquisitionSetup();
            Sensor(StmSensorState.StopAtCurrentStandardPosition);
            Assert.True(Until(() => stm.LastSystemState.SensorState == StmSensorState.StopAtCurrentStandardPosition
                && stm.LastSystemState.RealTimeState == StmRealTimeState.Ready), Describe());
            // The panel's Options button while its acquisition controls are shown (011's names).
            cm.OnSignalToStm(StmControlModuleState.CmStartupSoftDone);
            cm.OnSignalToStm(StmUserAction.OptionsMode);
            Assert.True(WaitFor(StmDriverState.AcquisitionUserOptions), Describe());
            Assert.True(WaitForCommand(panel, StmCommandToControlModule.StmLimitModeOff), Describe());
            // The sensor answers the options' initialization; the panel shows its options, then closes them.
            Sensor(StmSensorState.GoodTransaction);
            Assert.True(Until(() => stm.LastSystemState.SensorState == StmSensorState.GoodTransaction), Describe());
            cm.OnSignalToStm(StmControlModuleState.CmInitializedSoftDone);
            cm.OnSignalToStm(StmUserAction.SetupExit);
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup), Describe());
        }

        [Fact]
        public void ControllerErrorGoesToSafe()
        {
            ToAcquisitionSetup();
            controller.Error = true;
            Assert.True(WaitFor(StmDriverState.Safe), Describe());
            Assert.Equal(StmRealTimeState.RTC_STATE_XX_ERROR, stm.LastSystemState.RealTimeState);
        }

        /// <summary>Acquisition setup to maintenance, as the user opens it.</summary>
        private void ToMaintenance()
        {
            ToAcquisitionSetup();
            // With the generator not ready to expose, the user opens maintenance.
            controller.GeneratorReady = false;
            // Two answers carry it to the state machine before the user acts.
            for (int i = 0; i < 2; i++)
            {
                byte[] last = controller.LastCommand;
                Assert.True(Until(() => controller.LastCommand != last), Describe());
            }
            cm.OnSignalToStm(StmControlModuleState.CmStartupSoftDone);
            cm.OnSignalToStm(StmUserAction.PressMaintenance);
            Assert.True(WaitFor(StmDriverState.Maintenance), Describe());
        }

        [Fact]
        public void MaintenanceProcedureRunsToItsEnd()
        {
            ToMaintenance();

            // The service screen starts the wands procedure; the controller reports it ready.
            cm.OnSignalToStm(MaintenanceProcedure.ServiceWands);
            cm.OnSignalToStm(StmControlModuleState.Maintenance);
            cm.OnSignalToStm(StmUserAction.StartMaintenanceProcedure);
            Assert.True(WaitForCommand(panel, MaintenanceMessageCode.WandsReady), Describe());
            Assert.Equal(MaintenanceProcedure.ServiceWands, controller.Procedure);

            // The step moves the wands: pending, acknowledged, ready again; the scan may start.
            cm.OnSignalToStm(StmUserAction.Completed);
            // The procedure confirms the step to the panel once more before the controller moves.
            Assert.True(Until(() => { lock (panel) return panel.Count(c => c.Equals(MaintenanceMessageCode.MaintenanceReady)) >= 2; }), Describe());
            controller.Moving = true;
            Assert.True(WaitForCommand(panel, MaintenanceMessageCode.StartWandsScan), Describe());
            Assert.False(controller.Moving);

            // The scan ends the procedure and resets the controller's procedure.
            cm.OnSignalToStm(StmUserAction.PerformScan);
            Assert.True(Until(() => controller.Procedure == MaintenanceProcedure.None), Describe());
        }

        [Fact]
        public void DevelopmentServiceLevelOpensTheLifeTestThatSwitchesTheParallelPort()
        {
            PanoramicConfiguration.PanServerProperties.ServiceLevel = "Development";
            ToMaintenance();
            // A key left pressed on the port: the life test starts by letting every key go.
            ushort port = PanoramicConfiguration.PanoramicAutomationProperties.ParallelPortDataAddress;
            ParallelPortIO.Output(port, PanoramicConfiguration.PanoramicAutomationProperties.ExposureSwitchOn);
            cm.OnSignalToStm(MaintenanceProcedure.LifeCycleTestOpenEnded);
            cm.OnSignalToStm(StmControlModuleState.StatusAcknowledge);
            cm.OnSignalToStm(StmUserAction.StartProcedure);
            Assert.True(WaitFor(StmDriverState.DevelopmentLifeTest), Describe());
            Assert.True(Until(() => ParallelPortIO.Input(port) == PanoramicConfiguration.PanoramicAutomationProperties.AllOff));
            // The controller's report from maintenance does not end the life test.
            Thread.Sleep(1000);
            Assert.Equal(StmDriverState.DevelopmentLifeTest, stm.LastSystemState.DriverState);
        }

        [Fact]
        public void ControlModuleVersionIsCheckedOnConnection()
        {
            List<CommCMStatus> statuses = new List<CommCMStatus>();
            cm.HeartbeatEventHandler = status => { lock (statuses) statuses.Add(status); };
            using (System.Net.Sockets.TcpClient module = new System.Net.Sockets.TcpClient())
            {
                module.Connect(IPAddress.Loopback, PanComm.ControlModulePort);
                Assert.True(Until(() => { lock (statuses) return statuses.Contains(CommCMStatus.ConnectedToCM); }));
                // Frames are a little-endian length and the ASCII text.
                byte[] text = System.Text.Encoding.ASCII.GetBytes("$Version=13");
                module.GetStream().Write(BitConverter.GetBytes(text.Length), 0, 4);
                module.GetStream().Write(text, 0, text.Length);
                // The panel's name for a compatible module.
                Assert.True(Until(() => { lock (statuses) return statuses.Contains(CommCMStatus.Connected); }));
            }
        }

        [Fact]
        public void CodecDropsBadPacketsAndRefusesOtherProtocols()
        {
            List<Tuple<StmRealTimeState, RealTimeError, int>> decoded = new List<Tuple<StmRealTimeState, RealTimeError, int>>();
            rtc.DebugRtcEvent += (sender, args) =>
            {
                lock (decoded) decoded.Add(Tuple.Create(args.CurrentState, args.CurrentParameters.DeviceErrorCode, controller.CorruptAnswers));
            };
            Func<RealTimeError, Tuple<StmRealTimeState, RealTimeError, int>> badData = error =>
            {
                lock (decoded) return decoded.Find(d => d.Item1 == StmRealTimeState.RTC_STATE_BAD_DATA && d.Item2 == error);
            };
            Assert.True(Until(() => controller.DriverStates.Count > 0));

            // Packets that do not sum to zero are dropped until MaxBadSignalCount of them came in
            // a row; then the state machine gets BAD_DATA.
            controller.CorruptChecksums = true;
            Assert.True(Until(() => badData(RealTimeError.RealTimeBadDataError) != null));
            Assert.True(badData(RealTimeError.RealTimeBadDataError).Item3 >= PanoramicConfiguration.CommRealTimeProperties.MaxBadSignalCount);
            controller.CorruptChecksums = false;
            int good;
            lock (decoded) good = decoded.Count;
            Assert.True(Until(() => { lock (decoded) return decoded.Skip(good).Any(d => d.Item1 == StmRealTimeState.SW_READY); }));

            // A version packet with another protocol turns into BAD_DATA.
            controller.AnsweredProtocolVersion = RealTimeControllerStandIn.ProtocolVersion + 1;
            controller.SendVersion();
            Assert.True(Until(() => badData(RealTimeError.RealTimeAIBoardProtocolError) != null));
        }

        [Fact]
        public void PanelSettingsWithoutLanguageAreSavedAgain()
        {
            string file = Path.Combine(dataDirectory, "Vantage", "VantageTouch.config");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<ModuleConfiguration><General SlidingControls=\"True\" DisplayDosage=\"True\"/></ModuleConfiguration>");
            VantageTouchConfig.Load();
            File.Delete(file);
            VantageTouchConfig.Save();
            Assert.True(File.Exists(file), "not saved");
            Assert.Contains("Language=\"en-US\"", File.ReadAllText(file));
        }

        [Fact]
        public void ScanRateReadsTheSameUnderACommaCulture()
        {
            File.WriteAllText(Path.Combine(dataDirectory, "Panoramic.device"),
                "<Panoramic><Maintenance><CollimatorCalibrationProperties ScanRate=\"26.5\" TDIRate=\"312.5\"/></Maintenance></Panoramic>");
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                PanoramicConfiguration.ReadConfiguration();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(26.5M, PanoramicConfiguration.CollimatorCalibrationProperties.ScanRate);
            Assert.Equal(312.5M, PanoramicConfiguration.CollimatorCalibrationProperties.TDIRate);
        }

        /// <summary>Takes the procedure's signals as the maintenance state does.</summary>
        private class ProcedureManager : IStmMaintenanceProcedureManager
        {
            public volatile bool Exited;
            public bool EnterProcedure(MaintenanceProcedure procedure) { return true; }
            public void ExitProcedure() { Exited = true; }
            /// <summary>The messages to the control module, in order.</summary>
            public readonly List<MaintenanceMessageCode> Messages = new List<MaintenanceMessageCode>();
            public void OnProcedureSignal(StmBaseMaintenanceProcedure procedure, StmSignal signal, StmToRealTimeEventArgs rtcArgs, StmToSensorEventArgs scArgs = null, StmToControlModuleEventArgs cmArgs = null) { if (cmArgs != null) Messages.Add(cmArgs.CurrentParameters.MaintenanceMessageCode); }
        }

        [Fact]
        public void XRayExposureWithoutResultEndsWhenItsWaitRunsOut()
        {
            PanoramicConfiguration.StmServiceProceduresProperties.WaitExposureTimeout = 500;
            ProcedureManager manager = new ProcedureManager();
            StmServiceXRayProcedure procedure = new StmServiceXRayProcedure(manager);
            // The service screen starts the procedure, the controller arms, the user starts an
            // exposure and the controller reports it ready: the exposure is pending.
            procedure.OnSignalFromControlModule(new StmFromControlModuleEventArgs { CurrentAction = StmUserAction.CurProc_Button });
            procedure.OnSignalFromRealTime(new StmFromRealTimeEventArgs { CurrentState = StmRealTimeState.ArmedState });
            procedure.OnSignalFromControlModule(new StmFromControlModuleEventArgs { CurrentAction = StmUserAction.StartStop_Button });
            procedure.OnSignalFromControlModule(new StmFromControlModuleEventArgs { CurrentAction = StmUserAction.CurXray_Button });
            procedure.OnSignalFromRealTime(new StmFromRealTimeEventArgs { CurrentState = StmRealTimeState.RealTimeReadyState });
            // The controller never reports a result: the wait ends the procedure.
            Assert.True(Until(() => manager.Exited));
        }

        [Fact]
        public void SensorAlignmentLeavesXRaysEnabledWhileTheControllerWaitsForTheExposure()
        {
            ProcedureManager manager = new ProcedureManager();
            StmAlignSensorProcedure procedure = new StmAlignSensorProcedure(manager, new SensorParameters());
            // The procedure starts, the controller and the sensor are ready, the user runs the alignment.
            procedure.OnSignalFromControlModule(new StmFromControlModuleEventArgs { CurrentAction = StmUserAction.StartMaintenance });
            procedure.OnSignalFromRealTime(new StmFromRealTimeEventArgs { CurrentState = StmRealTimeState.ReceivedExposureTransition });
            procedure.OnSignalFromSensor(new StmFromSensorEventArgs { CurrentState = StmSensorState.Ready });
            procedure.OnSignalFromControlModule(new StmFromControlModuleEventArgs { CurrentAction = StmUserAction.PerformMaintenance });
            manager.Messages.Clear();
            // The controller waits for the exposure: X-rays are enabled and stay so.
            procedure.OnSignalFromRealTime(new StmFromRealTimeEventArgs { CurrentState = StmRealTimeState.WaitingForExposureTransition });
            Assert.Equal(MaintenanceMessageCode.EnableXRays, manager.Messages.First());
            Assert.Equal(MaintenanceMessageCode.EnableXRays, manager.Messages.Last());
        }
    }
}
