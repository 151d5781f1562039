using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.Panoramic.Rtc;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;
using SolriDor.Stubs;

namespace SolriDor.Panoramic.WinCE
{
    static class Program
    {
        /// <summary>
        /// Runs the main form on a multithreaded-apartment thread; services that require STA may
        /// not work here.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // The panel's peers, created and started as 013's ProductPANDevice.InitializeComponents
            // does, with the unit's devices played by the stand-ins in stubs/ when the configured
            // addresses are this machine.
            PanoramicConfiguration.InitializeDefaultConfiguration();
            PanoramicConfiguration.ReadConfiguration();
            bool standalone = IPAddress.IsLoopback(PanComm.IPRealTimeController);
            if (standalone)
            {
                // The real-time link binds its port on every address, so the stand-in controller
                // answers on a second loopback address.
                PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress = "127.0.0.2";
            }

            StmStateManager stm = new StmStateManager();
            CommRealTimeManager rtcManager = new CommRealTimeManager();
            PanSensorStandIn scManager = new PanSensorStandIn(stm);
            CMManager cmManager = new CMManager();
            stm.SetCommunication<StmFromRealTimeEventArgs, StmToRealTimeEventArgs>(StmSignal.FromRealTime, rtcManager, rtcManager);
            stm.SetCommunication<StmFromSensorEventArgs, StmToSensorEventArgs>(StmSignal.FromSensor, scManager, scManager);
            stm.SetCommunication<StmFromControlModuleEventArgs, StmToControlModuleEventArgs>(StmSignal.FromControlModule, cmManager, cmManager);

            FormMain form = new FormMain();
            // The managers call the form back with BeginInvoke as soon as they run, which needs
            // the form's window handle.
            IntPtr handle = form.Handle;

            stm.StartStateMachine();
            rtcManager.RunManager();
            RealTimeControllerStandIn controller = null;
            ControlPanelStandIn panel = null;
            if (standalone)
            {
                // It waits for the link's bind, and is up before the state machine's first packet.
                controller = new RealTimeControllerStandIn(new IPEndPoint(PanComm.IPRealTimeController, PanComm.RealTimePort));
            }
            cmManager.RunManager();
            if (IPAddress.IsLoopback(PanComm.IPControlModule))
            {
                panel = new ControlPanelStandIn(new IPEndPoint(PanComm.IPControlModule, PanComm.ControlModulePort));
            }
            stm.RunStateMachine();

            Application.Run(form);

            // FormMain shuts the control-module manager down when it closes.
            ManualResetEvent done = new ManualResetEvent(false);
            stm.TerminateStateMachine(done);
            done.WaitOne(10000, false);
            done.Reset();
            rtcManager.TerminateManager(done);
            done.WaitOne(10000, false);
            if (panel != null) panel.Dispose();
            if (controller != null) controller.Dispose();
        }
    }
}
