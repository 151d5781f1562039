// Stand-in for the panoramic unit's touch panel, the WinCE device that connects over TCP to the
// control-module manager (010's CommCMNetworkManager). It connects to the manager's port, speaks
// its framing (a 4-byte little-endian length, then ASCII text), answers each "$Version=" heartbeat
// with its own protocol version and sends its own every two seconds (the manager sends none while
// it has other messages to send, and drops a link that is silent for 12 s), keeps every message it
// receives, and sends what it is given.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SolriDor.Stubs
{
    public class ControlPanelStandIn : IDisposable
    {
        /// <summary>The protocol version this panel speaks.</summary>
        public const string Version = "$Version=13";

        private readonly IPEndPoint manager;
        private readonly Thread receiver;
        private readonly List<string> received = new List<string>();
        private TcpClient client;
        private NetworkStream stream;
        private volatile bool stopping;
        private readonly Timer heartbeat;

        public ControlPanelStandIn(IPEndPoint manager)
        {
            this.manager = manager;
            receiver = new Thread(Receive) { IsBackground = true, Name = "ControlPanelStandIn" };
            receiver.Start();
            heartbeat = new Timer(state => Beat(), null, 2000, 2000);
        }

        private void Beat()
        {
            try
            {
                Send(Version);
            }
            catch (Exception)
            {
                // The link dropped; the receiver connects again.
            }
        }

        public bool Connected { get { return stream != null; } }

        /// <summary>Copy of the messages received so far, oldest first.</summary>
        public string[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        public void Send(string message)
        {
            byte[] text = Encoding.ASCII.GetBytes(message);
            byte[] frame = new byte[text.Length + 4];
            BitConverter.GetBytes(text.Length).CopyTo(frame, 0);
            text.CopyTo(frame, 4);
            lock (this)
            {
                if (stream != null)
                    stream.Write(frame, 0, frame.Length);
            }
        }

        private void Receive()
        {
            while (!stopping)
            {
                try
                {
                    if (stream == null)
                    {
                        client = new TcpClient();
                        client.Connect(manager);
                        client.NoDelay = true;
                        stream = client.GetStream();
                        Send(Version);
                    }

                    byte[] length = ReadExactly(4);
                    string message = Encoding.ASCII.GetString(ReadExactly(BitConverter.ToInt32(length, 0)));
                    lock (received) received.Add(message);
                    if (message.StartsWith("$Version="))
                        Send(Version);
                }
                catch (Exception) when (!stopping)
                {
                    // Not listening yet, or the manager dropped the link: connect again.
                    lock (this) { stream = null; }
                    if (client != null) client.Close();
                    Thread.Sleep(500);
                }
                catch (Exception)
                {
                }
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                done += read;
            }
            return buffer;
        }

        public void Dispose()
        {
            stopping = true;
            heartbeat.Dispose();
            if (client != null) client.Close();
            receiver.Join(2000);
        }
    }
}
