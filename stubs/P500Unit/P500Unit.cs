// Stand-in for the 500 network unit: it speaks the 015 driver's TCP protocol on this machine.
// Requests arrive one per connection as CRLF lines (ID=, IP=, PORT=, CMD=, MODE=, NAME=, VAL=);
// each reply is sent by connecting back to IP:PORT with ID=/CMD=/LEN= and a body. A CAPTURE is
// answered, after the exposure time, by a 16-bit BMP (big-endian pixels) written in chunks.
// Usage: mono P500Unit.exe [address] [port] [exposure ms]   (defaults 127.0.0.1 104 1500)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace P500Unit
{
    public static class Program
    {
        const int Width = 462, Height = 684, PixelsPerMeter = 22727, Exposure = 16383;
        static readonly object unitLock = new object();
        static readonly Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "XRayTimeout", "20" }, { "HardwareVersion", "16909060" }, { "SerialNumber", "500000000001" },
            { "HostID", "P500Unit" }, { "HostIP", "127.0.0.1" }, { "NetMask", "255.255.255.0" }, { "Gateway", "127.0.0.1" }
        };
        static string state = "IDLE";
        static int captureNumber;
        static byte[] lastImage;

        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 104;
            int exposureMs = args.Length > 2 ? int.Parse(args[2]) : 1500;
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("P500Unit listening on {0}:{1}", address, port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client, exposureMs));
            }
        }

        static void Serve(TcpClient client, int exposureMs)
        {
            Dictionary<string, string> request = new Dictionary<string, string>();
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int equal = line.IndexOf('=');
                    if (equal > 0)
                        request[line.Substring(0, equal)] = line.Substring(equal + 1);
                }
            }
            // A connection without a request is the driver testing that the unit is there.
            if (!request.ContainsKey("CMD") || !request.ContainsKey("IP") || !request.ContainsKey("PORT"))
                return;
            Console.WriteLine("{0} {1}", request["CMD"], request.ContainsKey("NAME") ? request["NAME"] : "");
            try
            {
                Handle(request, exposureMs);
            }
            catch (Exception e)
            {
                Console.WriteLine("reply failed: " + e.Message);
            }
        }

        static void Handle(Dictionary<string, string> request, int exposureMs)
        {
            string id = request.ContainsKey("ID") ? request["ID"] : "";
            string name = request.ContainsKey("NAME") ? request["NAME"] : "";
            switch (request["CMD"])
            {
                case "STATUS":
                    lock (unitLock)
                        Reply(request, id, "STATUS", Text("STATE=" + state, "ERR=0: 0", "SENSOR=1"));
                    break;
                case "CLOSE":
                case "CANCELCAPTURE":
                case "RESET":
                    lock (unitLock)
                    {
                        captureNumber++;
                        state = "IDLE";
                    }
                    Reply(request, id, "CLOSE", Text("STATE=IDLE", "ERR=0: 0"));
                    break;
                case "GETPARAM":
                    lock (unitLock)
                    {
                        if (parameters.ContainsKey(name))
                            Reply(request, id, "GETPARAM", Text("NAME=" + name, "VALUE=" + parameters[name]));
                        else
                            Reply(request, id, "GETPARAM", Text("STATE=" + state, "ERR=2: unknown parameter " + name));
                    }
                    break;
                case "SETPARAM":
                    lock (unitLock)
                        parameters[name] = request.ContainsKey("VAL") ? request["VAL"] : "";
                    Reply(request, id, "SETPARAM", Text("NAME=" + name, "VALUE=" + parameters[name]));
                    break;
                case "GET":
                    byte[] image;
                    lock (unitLock)
                        image = lastImage;
                    Reply(request, id, "GET", image ?? Text("STATE=IDLE", "ERR=2: no image"));
                    break;
                case "CAPTURE":
                    int number;
                    lock (unitLock)
                    {
                        number = ++captureNumber;
                        state = "WAITXRAY";
                    }
                    // The exposure: a CLOSE or RESET meanwhile cancels this capture.
                    Thread.Sleep(exposureMs);
                    lock (unitLock)
                    {
                        if (number != captureNumber)
                            return;
                        state = "PROCESSING";
                        lastImage = Bitmap(request.ContainsKey("MODE") ? long.Parse(request["MODE"]) : 0);
                    }
                    Reply(request, id, "CAPTURE", lastImage);
                    lock (unitLock)
                    {
                        if (number == captureNumber)
                            state = "IDLE";
                    }
                    break;
                default:
                    Reply(request, id, request["CMD"], Text("STATE=" + state, "ERR=2: unknown command"));
                    break;
            }
        }

        static byte[] Text(params string[] lines)
        {
            return Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n");
        }

        /// <summary>
        /// A uniform exposure with a darker frame two pixels wide, as a BMP: 16 bits a pixel,
        /// big-endian, or 8 bits for MODE 0x20000000; MODE 0x40000000 is a half-size preview.
        /// </summary>
        static byte[] Bitmap(long mode)
        {
            bool gray8 = (mode & 0x20000000) != 0;
            int scale = (mode & 0x40000000) != 0 ? 2 : 1;
            int width = Width / scale, height = Height / scale, bits = gray8 ? 8 : 16;
            int stride = (width * bits / 8 + 3) / 4 * 4;
            int offset = 54 + (gray8 ? 1024 : 0);
            byte[] bmp = new byte[offset + stride * height];
            Encoding.ASCII.GetBytes("BM").CopyTo(bmp, 0);
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(offset).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)bits).CopyTo(bmp, 28);
            BitConverter.GetBytes(stride * height).CopyTo(bmp, 34);
            BitConverter.GetBytes(PixelsPerMeter / scale).CopyTo(bmp, 38);
            BitConverter.GetBytes(PixelsPerMeter / scale).CopyTo(bmp, 42);
            for (int i = 0; gray8 && i < 256; i++)
                bmp[54 + i * 4] = bmp[55 + i * 4] = bmp[56 + i * 4] = (byte)i;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    bool frame = x < 2 || y < 2 || x >= width - 2 || y >= height - 2;
                    int value = frame ? Exposure / 4 : Exposure;
                    int at = offset + y * stride + x * bits / 8;
                    if (gray8)
                        bmp[at] = (byte)(value >> 8);
                    else
                    {
                        bmp[at] = (byte)(value >> 8);
                        bmp[at + 1] = (byte)value;
                    }
                }
            return bmp;
        }

        /// <summary>Connects back to the driver's listener and sends one reply.</summary>
        static void Reply(Dictionary<string, string> request, string id, string command, byte[] body)
        {
            using (TcpClient client = new TcpClient(request["IP"], int.Parse(request["PORT"])))
            {
                NetworkStream stream = client.GetStream();
                byte[] header = Encoding.ASCII.GetBytes("ID=" + id + "\r\nCMD=" + command + "\r\nLEN=" + body.Length + "\r\n");
                stream.Write(header, 0, header.Length);
                for (int at = 0; at < body.Length; at += 50000)
                {
                    stream.Write(body, at, Math.Min(50000, body.Length - at));
                    stream.Flush();
                }
            }
        }
    }
}
