using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using SolriDor.Panoramic.Rtc;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;
using SolriDor.Stubs;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The panoramic unit: the state machine (014) started as 013's InitializeComponents starts
    /// it, with the real-time link (012) talking UDP to the stand-in controller; the sensor and
    /// control-module sides are played by the test.
    /// </summary>
    [Collection("Panoramic")]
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
        private readonly Side<StmFromControlModuleEventArgs, StmToControlModuleEventArgs> cm = new Side<StmFromControlModuleEventArgs, StmToControlModuleEventArgs>(a => a.CurrentCommand);

        public PanoramicTests()
        {
            PanoramicConfiguration.InitializeDefaultConfiguration();
            PanoramicConfiguration.ReadConfiguration();
            // A second loopback address for the controller: the link binds the same port on all
            // addresses.
            PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress = "127.0.0.2";
            PanoramicConfiguration.PanCommProperties.RealTimePort = ++port;

            stm = new StmStateManager();
            rtc = new CommRealTimeManager();
            stm.SetCommunication<StmFromRealTimeEventArgs, StmToRealTimeEventArgs>(StmSignal.FromRealTime, rtc, rtc);
            stm.SetCommunication<StmFromSensorEventArgs, StmToSensorEventArgs>(StmSignal.FromSensor, sensor, sensor);
            stm.SetCommunication<StmFromControlModuleEventArgs, StmToControlModuleEventArgs>(StmSignal.FromControlModule, cm, cm);
            stm.StartStateMachine();
            rtc.RunManager();
            // The stand-in binds after the link (see RealTimeControllerStandIn).
            Stopwatch watch = Stopwatch.StartNew();
            while (controller == null)
            {
                try
                {
                    Thread.Sleep(100);
                    controller = new RealTimeControllerStandIn(new IPEndPoint(PanComm.IPRealTimeController, PanComm.RealTimePort));
                }
                catch (System.Net.Sockets.SocketException) when (watch.ElapsedMilliseconds < 5000)
                {
                }
            }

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
            controller.Dispose();
        }

        private void Sensor(StmSensorState state)
        {
            sensor.ToStm(new StmFromSensorEventArgs { CurrentState = state });
        }

        private void ControlModule(StmControlModuleState state, StmUserAction action = StmUserAction.Unknown)
        {
            cm.ToStm(new StmFromControlModuleEventArgs { CurrentState = state, CurrentAction = action });
        }

        /// <summary>
        /// Waits until the state machine has entered the state (since the last state waited
        /// for), repeating the side's report as the devices do.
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
                        return true;
                    }
                }

                report?.Invoke();
                Thread.Sleep(200);
            }

            return false;
        }

        private readonly List<StmDriverState> visited = new List<StmDriverState>();
        private int seen;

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

        private static bool WaitForCommand<T, F>(Side<T, F> side, object received) where T : EventAgrsLink<T>, new() where F : EventAgrsLink<F>, new()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 8000)
            {
                lock (side.Received)
                {
                    if (side.Received.Contains(received))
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
            ControlModule(StmControlModuleState.Init_Done);
            // The controller's idle makes the state machine open the sensor.
            Assert.True(WaitForCommand(sensor, StmCommandToSensor.Open), "sensor got " + string.Join(",", sensor.Received));
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup, () => Sensor(StmSensorState.Open)), Describe());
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
            Assert.True(WaitFor(StmDriverState.AcquisitionMotionToEntryExit,
                () => ControlModule(StmControlModuleState.Executing, StmUserAction.ExecuteAcquisition)), Describe());
            Sensor(StmSensorState.Ready);
            controller.ExposureSwitch = true;
            Assert.True(WaitFor(StmDriverState.AcquisitionMotionToReady), Describe());
            controller.ExposureSwitch = false;
            Assert.True(WaitFor(StmDriverState.AcquisitionReady), Describe());
            Assert.True(WaitFor(StmDriverState.Acquisition, () => Sensor(StmSensorState.Exposure_ADC)), Describe());
            // The controller ends the exposure; the sensor cools down.
            Assert.True(WaitForCommand(sensor, StmCommandToSensor.StopImaging), Describe());
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup, () => Sensor(StmSensorState.OnAirCooling)), Describe());
        }

        [Fact]
        public void ControllerErrorGoesToSafe()
        {
            ToAcquisitionSetup();
            controller.Error = true;
            Assert.True(WaitFor(StmDriverState.Safe), Describe());
            Assert.Equal(StmRealTimeState.RTC_STATE_XX_ERROR, stm.LastSystemState.RealTimeState);
        }
    }
}
