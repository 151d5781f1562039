// Stand-in for the panoramic unit's sensor controller, the network peer of 013's SC_Controller
// and SC_Session. Requests arrive one per TCP connection as CRLF lines (ID=, IP=, PORT=, CMD=,
// then NAME=/VAL= or MODE=); the session writes, reads once and closes, so each request is
// acknowledged at once and its reply is sent by connecting back to IP:PORT with ID=/CMD=/LEN=
// lines and a body (STATE=/ERR=, NAME=/VALUE=, or for CAPTURE and GET a 16-bit BMP with
// big-endian pixels, written in chunks). A CAPTURE waits for the X-ray (WAITXRAY) until a GET.
// A heartbeat (CMD=HEARTBEAT, ID= the serial number, STATE=/ERR=/SENSOR=/TIMESTAMP=) goes out
// over UDP every HeartbeatInterval ms to the session's heartbeat port (the unit's port): to the
// multicast group the unit uses, or, the loopback-safe setting, straight to the PC address of the
// last request (HeartbeatAddress = null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SolriDor.Filters;
using SolriDor.ProductPAN;
using StandIns.Shared;

namespace SolriDor.Stubs
{
    public class SensorControllerStandIn : IDisposable
    {
        /// <summary>Image width (columns), height (rows) and the columns of the dark gap between the sensor's halves.</summary>
        public const int Width = 1680, Height = 320, GapStart = 772, GapEnd = 838;

        /// <summary>The sensor's serial number (its heartbeat's ID).</summary>
        public const string SerialNumber = "PAN000001";

        private readonly TcpListener listener;
        private readonly Thread acceptor, heartbeat;
        private readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
        private readonly int port;
        private readonly SensorUnit unit;
        private volatile bool stopping;
        private IPAddress pc = IPAddress.Loopback;

        /// <summary>Multicast group of the heartbeat; null sends it to the PC's address.</summary>
        public IPAddress HeartbeatAddress { get; set; }

        public int HeartbeatInterval { get; set; } = 1000;

        /// <summary>Pixel value of the exposed area (the dark gap reads a quarter of it).</summary>
        public int Exposure { get; set; } = 12000;

        /// <summary>Commands received, in order.</summary>
        public readonly List<string> Commands = new List<string>();

        public SensorControllerStandIn(IPEndPoint local)
        {
            unit = new SensorUnit(new Dictionary<string, string>
            {
                { "PreviewZoom", "6" }, { "HardwareVersion", "1.0.0.1" }, { "SerialNumber", SerialNumber },
                { "ExposureThreshold", "0" }, { "XRayTimeout", "970" }, { "MaxIntegrationTime", "0" }
            }, 65536, Bitmap, name => SensorUnit.Text("NAME=" + name, "ERR=2: unknown parameter"));
            port = local.Port;
            listener = new TcpListener(local);
            listener.Start();
            acceptor = new Thread(Accept) { IsBackground = true, Name = "Sensor controller stand-in" };
            acceptor.Start();
            heartbeat = new Thread(Heartbeat) { IsBackground = true, Name = "Sensor controller stand-in heartbeat" };
            heartbeat.Start();
        }

        /// <summary>
        /// Writes this sensor's calibration into the folder (the data folder's Sensors/PAN) unless
        /// it holds one already, as a unit's calibration comes on its install media (023 installs
        /// CalFiles/Pan): its pixels answer alike, so each of the five calibration points corrects
        /// by 1. The file is 013's own (ProductPANDevice.SaveCalFile).
        /// </summary>
        public static void InstallCalibration(string folder)
        {
            if (File.Exists(Path.Combine(folder, "P" + SerialNumber + "_CAL.dat"))) return;
            GAIN_PROFILE even = new GAIN_PROFILE { targetgain = 60000, gaincorr = Enumerable.Repeat(1.0, Width).ToArray(), tileaverage = new[] { 1.0 } };
            new ProductPANDevice { SerialNumber = SerialNumber }.SaveCalFile(folder, SerialNumber, SensorUniqueID.PANORAMIC_SENSOR, new SENSOR_CAL
            {
                numcalpoints = 5, gapstart = GapStart, gapend = GapEnd, blemish = new double[1], gainprofile = new[] { even, even, even, even, even },
            });
        }

        public string Parameter(string name)
        {
            lock (unit.Lock) return unit.Parameters.ContainsKey(name) ? unit.Parameters[name] : null;
        }

        private void Accept()
        {
            while (!stopping)
            {
                try
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
                catch (Exception)
                {
                    if (stopping) return;
                }
            }
        }

        private void Serve(TcpClient client)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            using (client)
            {
                NetworkStream stream = client.GetStream();
                client.ReceiveTimeout = 300;
                StringBuilder text = new StringBuilder();
                byte[] buffer = new byte[1024];
                try
                {
                    // Reads until the request's last line (CMD=, then its NAME=/VAL=/MODE= lines).
                    while (!Complete(text.ToString()))
                    {
                        int read = stream.Read(buffer, 0, buffer.Length);
                        if (read <= 0) break;
                        text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                }
                catch (IOException)
                {
                }
                foreach (string line in text.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equal = line.IndexOf('=');
                    if (equal > 0) request[line.Substring(0, equal)] = line.Substring(equal + 1);
                }
                // A connection without a request is the session testing that the unit is there.
                if (!request.ContainsKey("CMD") || !request.ContainsKey("IP") || !request.ContainsKey("PORT")) return;
                byte[] ack = Encoding.ASCII.GetBytes("OK\r\n");
                try { stream.Write(ack, 0, ack.Length); } catch (IOException) { }
            }
            lock (unit.Lock)
            {
                Commands.Add(request["CMD"] + (request.ContainsKey("NAME") ? " " + request["NAME"] : ""));
                IPAddress address;
                if (IPAddress.TryParse(request["IP"], out address)) pc = address;
            }
            try
            {
                // A CAPTURE arms the sensor: it waits for the X-ray until the GET at the
                // exposure's end, or until its XRayTimeout (seconds, set by the PC) runs out.
                unit.Handle(request, int.Parse(Parameter("XRayTimeout")) * 1000);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Sensor controller stand-in: reply failed: " + e.Message);
            }
        }

        private static bool Complete(string text)
        {
            int cmd = text.IndexOf("CMD=", StringComparison.Ordinal);
            if (cmd < 0) return false;
            string rest = text.Substring(cmd);
            string command = rest.Split('\r', '\n')[0].Substring(4);
            int lines = command == "SETPARAM" ? 3 : command == "GETPARAM" || command == "GET" || command == "CAPTURE" ? 2 : 1;
            int ends = 0;
            for (int at = rest.IndexOf('\n'); at >= 0; at = rest.IndexOf('\n', at + 1)) ends++;
            return ends >= lines;
        }

        /// <summary>
        /// The exposure as a 16-bit BMP (big-endian pixels, rows top-down): a left-to-right ramp
        /// of the exposure level, a quarter of it in the gap columns; MODE 0 (no power) is dark.
        /// The pixels start at 1078 (a palette's room after the header): the session takes the
        /// first 256 bytes of a reply at once and reads the rest of the image header after them.
        /// </summary>
        private byte[] Bitmap(long mode)
        {
            int offset = 1078;
            byte[] bmp = SensorUnit.Bmp(Width, Height, 16, offset, 10416, out int stride);
            int level = mode == 0 ? Exposure / 40 : Exposure;
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int value = level / 2 + level * x / (2 * Width);
                    if (x >= GapStart && x <= GapEnd) value /= 4;
                    int at = offset + y * stride + x * 2;
                    bmp[at] = (byte)(value >> 8);
                    bmp[at + 1] = (byte)value;
                }
            return bmp;
        }

        private void Heartbeat()
        {
            while (!stopping)
            {
                try
                {
                    string body;
                    IPAddress to;
                    lock (unit.Lock)
                    {
                        body = "STATE=" + unit.State + "\r\nERR=0: 0\r\nSENSOR=1\r\nTIMESTAMP=" + DateTime.Now.Ticks + "\r\n";
                        to = HeartbeatAddress ?? pc;
                        body = "ID=" + unit.Parameters["SerialNumber"] + "\r\nCMD=HEARTBEAT\r\nLEN=" + body.Length + "\r\n" + body;
                    }
                    byte[] datagram = Encoding.ASCII.GetBytes(body);
                    udp.Send(datagram, datagram.Length, new IPEndPoint(to, port));
                }
                catch (Exception)
                {
                }
                Thread.Sleep(HeartbeatInterval);
            }
        }

        public void Dispose()
        {
            stopping = true;
            listener.Stop();
            udp.Close();
        }
    }
}
