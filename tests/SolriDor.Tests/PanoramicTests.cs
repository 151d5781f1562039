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
        }

        public void Dispose()
        {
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

        private bool WaitFor(StmDriverState state, int milliseconds = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (stm.LastSystemState.DriverState == state)
                {
                    return true;
                }

                Thread.Sleep(50);
            }

            return false;
        }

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

        [Fact]
        public void SafeGoesToAcquisitionSetupOnControllerReady()
        {
            Assert.True(WaitFor(StmDriverState.Safe));
            ControlModule(StmControlModuleState.Init_Done);
            // The controller's idle makes the state machine open the sensor.
            Assert.True(WaitForCommand(sensor, StmCommandToSensor.Open), "sensor got " + string.Join(",", sensor.Received) + " rt " + (int)stm.LastSystemState.RealTimeState + " saw " + controller.DriverState);
            Sensor(StmSensorState.Open);
            Assert.True(WaitFor(StmDriverState.AcquisitionSetup), "state " + stm.LastSystemState.DriverState + ", controller " + stm.LastSystemState.RealTimeState + ", stand-in saw " + controller.DriverState + " bad " + controller.BadCommands + " sensor " + stm.LastSystemState.SensorState + " cm " + stm.LastSystemState.ControlModuleState);
        }
    }
}
