using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Soap;
using System.Threading;
using System.Windows.Forms;
using SolriDor.Common;
using SolriDor.Filters;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;
using SolriDor.Stubs;

namespace SolriDor.ProductPAN.COMInterop.Server
{
    /// <summary>
    /// The PAN server's window: it opens the panoramic device (which brings up the state machine,
    /// the real-time link, the control-module manager, the panel UI and the sensor controller),
    /// lists the device's messages, hands them to the thin clients that connect on port 899
    /// (MelraviaLibrary's RDP client, SOAP DeviceMessages both ways), and on closing shows the
    /// exit screen while the device shuts its parts down. When the state machine asks for the
    /// sensor subsystem to terminate, the server closes and Program restarts it.
    /// </summary>
    public class PanServer : Form
    {
        /// <summary>Thin-client port (MelraviaLibrary.ClientListener connects to it).</summary>
        public const int ClientPort = 899;

        /// <summary>Set while the server runs; set (signalled) when it closes.</summary>
        public static EventWaitHandle ewh;

        private readonly ProductPANDevice device;
        private readonly ListBox messages = new ListBox();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly System.Windows.Forms.Timer restartTimer = new System.Windows.Forms.Timer();
        private TcpListener listener;
        private ExitScreen exitScreen;
        private readonly List<IDisposable> standIns = new List<IDisposable>();
        private RealTimeControllerStandIn controller;
        private ControlPanelStandIn panel;
        private UnitKeys unitKeys;

        public PanServer()
        {
            Text = "Pan Server";
            ClientSize = new System.Drawing.Size(480, 240);
            messages.Dock = DockStyle.Fill;
            messages.HorizontalScrollbar = true;
            Controls.Add(messages);

            ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
            PanoramicConfiguration.InitializeDefaultConfiguration();
            PanoramicConfiguration.ReadConfiguration();
            if (IPAddress.IsLoopback(PanComm.IPSensorControllerPan))
            {
                standIns.Add(new SensorControllerStandIn(new IPEndPoint(PanComm.IPSensorControllerPan, PanComm.SensorControllerPanPort)));
                SensorControllerStandIn.InstallCalibration(System.IO.Path.Combine(Rules.MelraviaDirectory, "Sensors", "PAN"));
            }
            if (IPAddress.IsLoopback(PanComm.IPRealTimeController))
            {
                PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress = "127.0.0.2";
            }

            device = new ProductPANDevice(this);
            device.DeviceMessageEvent += OnDeviceMessage;
            device.ShutdownHandler += OnShutdownProgress;

            restartTimer.Interval = 500;
            restartTimer.Tick += (s, e) => { if (ProductPANDevice.RestartRequired) { Program.RestartRequired = true; Close(); } };
            restartTimer.Tick += (s, e) => ShowUnitKeys();
        }

        /// <summary>The device this server runs.</summary>
        public ProductPANDevice Device
        {
            get { return device; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ProductPANDevice.RestartRequired = false;
            StartStandIns();
            Show(string.Format("Open: {0}", device.DeviceOpen()));
            StartControlPanel();
            try
            {
                listener = new TcpListener(IPAddress.Any, ClientPort);
                listener.Start();
                new Thread(AcceptClients) { IsBackground = true, Name = "PanServer clients" }.Start();
            }
            catch (SocketException ex)
            {
                Show("Thin-client port " + ClientPort + ": " + ex.Message);
            }
            restartTimer.Start();
        }

        /// <summary>
        /// Mono disables every open form while a dialog is modal, the panel's (011, on its own
        /// thread) included, and a disabled form ignores its close; the server's close is taken
        /// all the same.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_CLOSE = 0x0010;
            if (m.Msg == WM_CLOSE) Enabled = true;
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            restartTimer.Stop();
            if (unitKeys != null && unitKeys.IsHandleCreated) unitKeys.BeginInvoke(new MethodInvoker(unitKeys.Close));
            ewh.Set();
            if (listener != null) listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients) client.Close();
                clients.Clear();
            }
            exitScreen = new ExitScreen();
            exitScreen.Show();
            Application.DoEvents();
            device.DeviceClose();
            exitScreen.SetProgress("");
            Application.DoEvents();
            exitScreen.Close();
            device.DeviceMessageEvent -= OnDeviceMessage;
            foreach (IDisposable standIn in standIns) standIn.Dispose();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// The unit's devices that the configuration puts on this machine are played by the
        /// stand-ins in stubs/ (as 011's Program does for the panel UI alone). The real-time link
        /// binds its port on every address and does not share it, so the stand-in controller
        /// answers on 127.0.0.2 and binds (sharing) as soon as the link's socket is connected to
        /// it, mostly before the link's next packet (one each 200 ms; a packet to a port nobody
        /// holds makes the link bind again, and the stand-in then lets go until it has).
        /// </summary>
        private void StartStandIns()
        {
            if (IPAddress.IsLoopback(PanComm.IPRealTimeController))
            {
                IPEndPoint address = new IPEndPoint(PanComm.IPRealTimeController, PanComm.RealTimePort);
                new Thread(() =>
                {
                    try
                    {
                        Stopwatch waited = Stopwatch.StartNew();
                        while (!LinkBound(address) && waited.ElapsedMilliseconds < 20000) Thread.Yield();
                        controller = new RealTimeControllerStandIn(address);
                        lock (standIns) standIns.Add(controller);
                    }
                    catch (Exception ex)
                    {
                        // The server runs on without the controller's stand-in.
                        MelraviaTrace.TraceException("PanServer: real-time controller stand-in: ", ex);
                    }
                }) { IsBackground = true, Name = "Real-time controller stand-in start" }.Start();
            }
        }

        /// <summary>
        /// True once a socket sends to the controller's address and port (Linux's socket table:
        /// the remote address's bytes in reverse order, then the port).
        /// </summary>
        private static bool LinkBound(IPEndPoint controller)
        {
            byte[] address = controller.Address.GetAddressBytes();
            Array.Reverse(address);
            try
            {
                return System.IO.File.ReadAllText("/proc/net/udp").Contains(" " + BitConverter.ToString(address).Replace("-", "") + ":" + controller.Port.ToString("X4") + " ");
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void StartControlPanel()
        {
            if (IPAddress.IsLoopback(PanComm.IPControlModule))
            {
                panel = new ControlPanelStandIn(new IPEndPoint(PanComm.IPControlModule, PanComm.ControlModulePort));
                standIns.Add(panel);
            }
        }

        /// <summary>
        /// The keys at the unit that the stand-ins play (READY of its touch panel, which the
        /// touch-panel stand-in sends to the control-module manager, and the exposure switch), in
        /// a window shown once the panel UI is up (Mono disables the windows that are open when a
        /// dialog opens, and the panel UI runs as one), on the panel UI's thread: X11 calls from
        /// the server's thread meanwhile can block both (see the README).
        /// </summary>
        private void ShowUnitKeys()
        {
            Form panelUi = device.GetCMEmulator();
            if (unitKeys != null || controller == null || panel == null || panelUi == null || !panelUi.Visible) return;
            unitKeys = new UnitKeys(controller, () => panel.Send(ModuleCommand.StmUserAction + StmUserAction.PressRFI));
            panelUi.BeginInvoke(new MethodInvoker(unitKeys.Show));
        }

        private void OnDeviceMessage(object sender, DeviceMessageArgs args)
        {
            DeviceMessage message = args.SrvMessage;
            if (message == null) return;
            // The sensor's heartbeat (one a second) goes to the clients, not to the list.
            if (message.Command != "HEARTBEAT") Show(string.Format("{0} {1} {2} {3}{4}", message.Command, message.Status, message.ParamName, message.Text,
                message.IsImage && message.PdsImage != null && message.PdsImage.FilterImage != null
                    ? string.Format(" image {0}x{1}", message.PdsImage.FilterImage.Size.W, message.PdsImage.FilterImage.Size.H) : ""));
            lock (clients)
            {
                SoapFormatter formatter = new SoapFormatter();
                foreach (TcpClient client in clients.ToArray())
                {
                    try
                    {
                        formatter.Serialize(client.GetStream(), message);
                    }
                    catch (Exception ex)
                    {
                        MelraviaTrace.TraceWarning("PanServer: client dropped: " + ex.Message);
                        client.Close();
                        clients.Remove(client);
                    }
                }
            }
        }

        private void OnShutdownProgress(string progress)
        {
            if (exitScreen != null && exitScreen.IsHandleCreated) exitScreen.SetProgress(progress);
        }

        private void Show(string text)
        {
            // Newest first, in view without a scroll: Mono's scroll waits for an X event that the
            // panel's UI thread can take (see the README).
            if (!IsHandleCreated)
            {
                messages.Items.Insert(0, text);
                return;
            }
            BeginInvoke(new MethodInvoker(() => messages.Items.Insert(0, text)));
        }

        private void AcceptClients()
        {
            while (!ewh.WaitOne(0))
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (clients) clients.Add(client);
                // An imaging client is there: the state machine may arm the sensor.
                device.IsPanConnected = true;
                new Thread(() => ServeClient(client)) { IsBackground = true, Name = "PanServer client" }.Start();
            }
        }

        /// <summary>
        /// Carries out a thin client's requests (Open, Close, Acquire, CancelAcquisition,
        /// Configure) on the device; the device's answers go back through OnDeviceMessage.
        /// </summary>
        private void ServeClient(TcpClient client)
        {
            SoapFormatter formatter = new SoapFormatter();
            formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            formatter.Binder = new MelraviaLibrary.DeviceMessageBinder();
            try
            {
                NetworkStream stream = client.GetStream();
                while (!ewh.WaitOne(0))
                {
                    DeviceMessage request = (DeviceMessage)SoapEnvelope.Deserialize(formatter, stream);
                    Show("Client: " + request.Command);
                    switch (request.Command)
                    {
                        case "Open":
                            device.DeviceOpen();
                            break;
                        case "Acquire":
                            device.DeviceCapture(ImageMode.Raw);
                            break;
                        case "CancelAcquisition":
                            device.DeviceCaptureCancel();
                            break;
                        case "Configure":
                            BeginInvoke(new MethodInvoker(() => device.DeviceConfigure(this)));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("PanServer: client closed: " + ex.Message);
            }
            lock (clients)
            {
                clients.Remove(client);
                device.IsPanConnected = clients.Count > 0;
            }
            client.Close();
        }
    }
}
