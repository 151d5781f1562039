// Shared code of the stand-ins (stubs/): the sensor unit's command protocol, as the P500Unit
// (the 015 driver's 500 network unit) and SensorController (013's panoramic sensor controller)
// stand-ins answer it. Each reply is sent by connecting back to the request's IP:PORT with
// ID=/CMD=/LEN= lines and a body, written in chunks.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns.Shared
{
    internal sealed class SensorUnit
    {
        public readonly object Lock = new object();
        public readonly Dictionary<string, string> Parameters;
        private readonly int chunk;
        private readonly Func<long, byte[]> bitmap;
        private readonly Func<string, byte[]> unknownParameter;
        private int captureNumber;
        private byte[] lastImage;
        private bool exposureEnded;

        /// <param name="bitmap">The image of a capture in the given MODE.</param>
        /// <param name="unknownParameter">The answer to a GETPARAM of a parameter the unit does not have.</param>
        public SensorUnit(Dictionary<string, string> parameters, int chunk, Func<long, byte[]> bitmap, Func<string, byte[]> unknownParameter)
        {
            Parameters = parameters;
            this.chunk = chunk;
            this.bitmap = bitmap;
            this.unknownParameter = unknownParameter;
        }

        /// <summary>IDLE, WAITXRAY or PROCESSING; read it under the lock.</summary>
        public string State { get; private set; } = "IDLE";

        public void Handle(Dictionary<string, string> request, int exposureMs)
        {
            string id = request.ContainsKey("ID") ? request["ID"] : "";
            string name = request.ContainsKey("NAME") ? request["NAME"] : "";
            switch (request["CMD"])
            {
                case "STATUS":
                    lock (Lock) Reply(request, id, "STATUS", Text("STATE=" + State, "ERR=0: 0", "SENSOR=1"));
                    break;
                case "CLOSE":
                case "CANCELCAPTURE":
                case "RESET":
                    lock (Lock)
                    {
                        captureNumber++;
                        State = "IDLE";
                        Monitor.PulseAll(Lock);
                    }
                    Reply(request, id, "CLOSE", Text("STATE=IDLE", "ERR=0: 0"));
                    break;
                case "GETPARAM":
                    lock (Lock)
                    {
                        if (Parameters.ContainsKey(name))
                            Reply(request, id, "GETPARAM", Text("NAME=" + name, "VALUE=" + Parameters[name]));
                        else
                            Reply(request, id, "GETPARAM", unknownParameter(name));
                    }
                    break;
                case "SETPARAM":
                    lock (Lock) Parameters[name] = request.ContainsKey("VAL") ? request["VAL"] : "";
                    Reply(request, id, "SETPARAM", Text("NAME=" + name, "VALUE=" + Parameters[name]));
                    break;
                case "GET":
                    byte[] image;
                    lock (Lock)
                    {
                        // A GET during a capture ends its exposure (the X-ray is over) and is
                        // answered, once the capture has sent its image, with that image.
                        exposureEnded = true;
                        Monitor.PulseAll(Lock);
                        int capture = captureNumber;
                        while (State != "IDLE" && capture == captureNumber && Monitor.Wait(Lock, 10000))
                        {
                        }
                        image = lastImage;
                    }
                    Reply(request, id, "GET", image ?? Text("STATE=IDLE", "ERR=2: no image"));
                    break;
                case "CAPTURE":
                    int number;
                    lock (Lock)
                    {
                        number = ++captureNumber;
                        State = "WAITXRAY";
                        exposureEnded = false;
                        // The exposure: a CLOSE or RESET meanwhile cancels this capture; a GET ends it.
                        DateTime end = DateTime.UtcNow.AddMilliseconds(exposureMs);
                        while (number == captureNumber && !exposureEnded
                            && Monitor.Wait(Lock, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
                        {
                        }
                        if (number != captureNumber) return;
                        State = "PROCESSING";
                        lastImage = bitmap(request.ContainsKey("MODE") ? long.Parse(request["MODE"]) : 0);
                    }
                    Reply(request, id, "CAPTURE", lastImage);
                    lock (Lock)
                    {
                        if (number == captureNumber) State = "IDLE";
                        Monitor.PulseAll(Lock);
                    }
                    break;
                default:
                    Reply(request, id, request["CMD"], Text("STATE=" + State, "ERR=2: unknown command"));
                    break;
            }
        }

        /// <summary>A BMP of the size with its headers filled in; the pixels, from offset, are left to the caller.</summary>
        public static byte[] Bmp(int width, int height, int bits, int offset, int pixelsPerMeter, out int stride)
        {
            stride = (width * bits / 8 + 3) / 4 * 4;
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
            BitConverter.GetBytes(pixelsPerMeter).CopyTo(bmp, 38);
            BitConverter.GetBytes(pixelsPerMeter).CopyTo(bmp, 42);
            return bmp;
        }

        public static byte[] Text(params string[] lines)
        {
            return Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n");
        }

        /// <summary>Connects back to the request's listener and sends one reply, the body in chunks.</summary>
        private void Reply(Dictionary<string, string> request, string id, string command, byte[] body)
        {
            using (TcpClient client = new TcpClient(request["IP"], int.Parse(request["PORT"])))
            {
                NetworkStream stream = client.GetStream();
                byte[] header = Encoding.ASCII.GetBytes("ID=" + id + "\r\nCMD=" + command + "\r\nLEN=" + body.Length + "\r\n");
                stream.Write(header, 0, header.Length);
                for (int at = 0; at < body.Length; at += chunk)
                {
                    stream.Write(body, at, Math.Min(chunk, body.Length - at));
                    stream.Flush();
                }
            }
        }
    }
}
