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
using StandIns.Shared;

namespace P500Unit
{
    public static class Program
    {
        const int Width = 462, Height = 684, PixelsPerMeter = 22727, Exposure = 16383;
        static readonly SensorUnit unit = new SensorUnit(new Dictionary<string, string>
        {
            { "XRayTimeout", "20" }, { "HardwareVersion", "16909060" }, { "SerialNumber", "500000000001" },
            { "HostID", "P500Unit" }, { "HostIP", "127.0.0.1" }, { "NetMask", "255.255.255.0" }, { "Gateway", "127.0.0.1" }
        }, 50000, Bitmap, name => SensorUnit.Text("STATE=" + unit.State, "ERR=2: unknown parameter " + name));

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
                unit.Handle(request, exposureMs);
            }
            catch (Exception e)
            {
                Console.WriteLine("reply failed: " + e.Message);
            }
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
            int offset = 54 + (gray8 ? 1024 : 0);
            byte[] bmp = SensorUnit.Bmp(width, height, bits, offset, PixelsPerMeter / scale, out int stride);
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
    }
}
