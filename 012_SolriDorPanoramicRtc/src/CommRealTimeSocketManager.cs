/*
 * Keeps one UDP socket open to the real-time controller and moves fixed 16-byte datagrams between
 * it and the handlers that callers plug in. RunManager starts a connector thread and a listener
 * thread. The connector waits for a network interface, checks that the controller address can be
 * reached and then opens the socket, signalling SocketConnected when done. The listener waits on
 * that signal, passes each received buffer to SendFromSocket, starts a new connector on socket
 * errors and reports ErrorCode through the timeout handler. OnSend, Connect and Disconnect share
 * SocketLock, so a send never overlaps with replacing or closing the socket.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Rtc
{
    /// <summary>
    /// Socket Manager.
    /// </summary>
    public class CommRealTimeSocketManager : IDisposable
    {
        /// <summary>
        /// The RealTime Socket.
        /// </summary>
        private Socket RealTimeSocket;

        /// <summary>
        /// The SocketSend ThreadStart/EventHandler.
        /// </summary>
        private event CommRealTimeSocketEventType SendFromSocket;

        /// <summary>
        /// The SocketTimeout ThreadStart/EventHandler.
        /// </summary>
        private event CommRealTimeSocketTimeoutType SendSocketTimeout;

        /// <summary>
        /// Sets the SendFromSocketHandler
        /// </summary>
        public CommRealTimeSocketEventType SendFromSocketHandler { set { if (value != null) { SendFromSocket = value; } } }

        /// <summary>
        /// Gets the SendToSocketHandler
        /// </summary>
        public CommRealTimeSocketEventType SendToSocketHandler { get; private set; }

        /// <summary>
        /// Sets the SocketTimeoutHandler
        /// </summary>
        public CommRealTimeSocketTimeoutType SocketTimeoutHandler { set { if (value != null) { SendSocketTimeout = value; } } }

        /// <summary>
        /// Terminating Flag.
        /// </summary>
        private volatile bool IsTerminating;

        /// <summary>
        /// Up
        /// </summary>
        private ManualResetEvent SocketConnected = new ManualResetEvent(false);

        /// <summary>
        /// The Host.
        /// </summary>
        private IPEndPoint RemoteHost;

        /// <summary>
        /// The Host.
        /// </summary>
        private IPEndPoint LocalHost;

        /// <summary>
        /// The locking object.
        /// </summary>
        private readonly Object SocketLock = new Object();

        /// <summary>
        /// The Thread Listener.
        /// </summary>
        private Thread Listener;

        /// <summary>
        /// The Interval between recycles in milliseconds.
        /// </summary>
        private int recycleInterval;

        /// <summary>
        /// The maximum interval between Socket connections in milliseconds
        /// </summary>
        private int connectTimeout;

        /// <summary>
        /// Buffer
        /// </summary>
        private byte[] dataReceived = new byte[16];

        /// <summary>
        /// The Error Code
        /// </summary>
        public volatile RealTimeError ErrorCode;

        /// <summary>
        /// Initializes a new instance of the CommRealTimeSocketManager class.
        /// </summary>
        public CommRealTimeSocketManager()
        {
            // Outside code sends through this delegate, so every outgoing write goes through
            // OnSend and its lock rather than touching the socket directly.
            this.SendToSocketHandler = new CommRealTimeSocketEventType(this.OnSend);
            this.recycleInterval = PanoramicConfiguration.CommRealTimeSocketProperties.RecycleInterval;
            // Thread.Sleep throws for negatives other than -1 and sleeps forever for -1, so a
            // value such as -5 is traced and clamped to 0. The retry loops then run without any
            // delay.
            if (this.recycleInterval < 0)
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 201, "recycleInterval is {0}", this.recycleInterval);
                this.recycleInterval = 0;
            }

            this.connectTimeout = PanoramicConfiguration.CommRealTimeSocketProperties.ConnectTimeout;
            // A negative WaitOne timeout would either throw or wait forever, which would stop
            // timeout reports. Clamping to 1 means the listener reports a timeout every
            // millisecond until a connection exists.
            if (this.connectTimeout < 0)
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 202, "connectTimeout is {0}", this.connectTimeout);
                this.connectTimeout = 1;
            }

            // Both endpoints use the same port number: the socket binds it on any local address
            // and sends to the controller at that port.
            this.RemoteHost = new IPEndPoint(PanComm.IPRealTimeController, (int)PanComm.RealTimePort);
            this.LocalHost = new IPEndPoint(IPAddress.Any, (int)PanComm.RealTimePort);
        }

        /// <summary>
        /// Run the thread.
        /// </summary>
        public void RunManager()
        {
            try
            {
                // Both flags are reset here, so the manager can be started again after
                // TerminateManager.
                this.IsTerminating = false;
                this.ErrorCode = RealTimeError.Success;
                // The connector must start first, because StartConnector resets SocketConnected
                // before the listener begins waiting on it.
                this.StartConnector();
                this.StartListener();
            }
            catch
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Critical, 209, "No RTC socket connection possible");
                this.IsTerminating = true;
                this.ErrorCode = RealTimeError.SocketOperationError;
                // The failure is recorded in ErrorCode and the trace before the exception reaches
                // the caller.
                throw;
            }
        }

        /// <summary>
        /// Terminates the thread.
        /// </summary>
        public void TerminateManager()
        {
            this.IsTerminating = true;
            // Closing the socket unblocks a pending Receive in the listener, which then sees
            // IsTerminating and leaves its loop.
            this.Disconnect();
            // Wakes a listener blocked in WaitOne so it can see the terminating flag without
            // waiting out connectTimeout.
            this.SocketConnected.Set();
            try
            {
                // If the listener has not ended within the configured wait it is aborted. The
                // empty catch also absorbs the NullReferenceException raised when RunManager never
                // created a listener.
                if (!this.Listener.Join(PanoramicConfiguration.CommRealTimeProperties.TerminateWaitInterval))
                {
                    this.Listener.Abort();
                    CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 210, "RTC SocketListener thread aborted");
                }
            }
            catch
            {
                // no need to do anything
            }

            // Cleared so that a later RunManager starts a fresh listener thread.
            this.Listener = null;
        }

        /// <summary>
        /// Starts the connecting thread.
        /// </summary>
        private void StartConnector()
        {
            CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Start, 220, "RTC StartConnector");
            // Resetting makes the listener stop receiving and wait until this new connector
            // signals a fresh socket. Each call starts another background thread, which does not
            // keep the process alive.
            this.SocketConnected.Reset();

            Thread banshee = new Thread(new ThreadStart(this.RunConnector));
            banshee.Name = "CommRealTimeSocketConnector";
            banshee.IsBackground = true;
            banshee.Start();
        }

        /// <summary>
        /// Starts the listening thread.
        /// </summary>
        private void StartListener()
        {
            CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Start, 221, "RTC StartListener");

            this.Listener = new Thread(new ThreadStart(this.RunReceiver));
            this.Listener.Name = "CommRealTimeSocketListener";
            this.Listener.IsBackground = true;
            this.Listener.Start();
        }

        /// <summary>
        /// Run the connector thread.
        /// </summary>
        private void RunConnector()
        {
            // Any previous socket is closed before a new one is created, which also releases the
            // bound local port.
            this.Disconnect();

            uint ifIndex = 0u;
            // Retries every recycleInterval until an interface index is found. If terminating, it
            // returns without setting SocketConnected, so the listener never resumes.
            while (!PanComm.GetNetworkInterfaceIndex(ref ifIndex))
            {
                this.ErrorCode = RealTimeError.RealTimeControllerUnavailable;
                if (this.IsTerminating)
                {
                    return;
                }

                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 225, "GetNetworkInterfaceIndex failed");
                Thread.Sleep(this.recycleInterval);
            }

            // While the controller address fails the check, its ARP entry on the found interface
            // is deleted so the next check resolves it again.
            while (!PanComm.CheckAddressAccessibility(PanComm.IPRealTimeController, PanoramicConfiguration.CommRealTimeSocketProperties.CheckAddressCount))
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 226, "CheckAddressAccessibility failed");
                this.ErrorCode = RealTimeError.IPAddressConflict;
                if (this.IsTerminating)
                {
                    return;
                }

                PanComm.DeleteARPEntry(PanComm.IPRealTimeController, ifIndex);
                Thread.Sleep(this.recycleInterval);
            }

            // Connect builds a new socket on each attempt; failures are recorded as
            // ExhaustedResources and retried after recycleInterval.
            while (!this.Connect())
            {
                this.ErrorCode = RealTimeError.ExhaustedResources;
                if (this.IsTerminating)
                {
                    return;
                }

                Thread.Sleep(this.recycleInterval);
            }

            // Releases the listener to start receiving on the new socket.
            this.SocketConnected.Set();
        }

        /// <summary>
        /// The OnSend method.
        /// </summary>
        /// <param name="data">The output data.</param>
        private void OnSend(byte[] data)
        {
            // A null buffer is traced and dropped; an empty array is not rejected here and goes on
            // to Send.
            if (data == null)
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Error, 230, "RTC OnSend data is empty");
                return;
            }

            try
            {
                // The lock keeps Connect or Disconnect from replacing or closing the socket during
                // the send.
                lock (this.SocketLock)
                {
                    // With no connected socket the data is silently dropped, traced only at
                    // Verbose level.
                    if (this.RealTimeSocket == null || !this.RealTimeSocket.Connected)
                    {
                        CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, 231, "No RTC socket");
                        return;
                    }

                    this.RealTimeSocket.Send(data);
                }
            }
            catch
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 232, "RTC OnSend exception");
                // Send failures are not rethrown; they are visible only through ErrorCode and the
                // trace.
                this.ErrorCode = RealTimeError.IllegalSocketOperation;
            }
        }

        /// <summary>
        /// Run the socket receiving thread.
        /// </summary>
        private void RunReceiver()
        {
            // Each pass either receives one datagram or, if WaitOne times out, reports the current
            // ErrorCode.
            while (!this.IsTerminating)
            {
                    // wait for up
                if (this.SocketConnected.WaitOne(this.connectTimeout, false))
                {
                    try
                    {
                        // process input
                        if (this.RealTimeSocket == null)
                        {
                            continue;
                        }

                        // The same 16-byte buffer is reused and handed to the handler on every
                        // receive. It is cleared first so a shorter datagram leaves zeros after
                        // its end, because the byte count returned by Receive is ignored.
                        Array.Clear(this.dataReceived, 0, this.dataReceived.Length);
                        // Blocks for up to the configured ReceiveTimeout. A timeout raises
                        // SocketException with TimedOut, which goes to the reconnect path below.
                        this.RealTimeSocket.Receive(this.dataReceived);

                        // handle the event
                        if (this.SendFromSocket != null)
                        {
                            this.SendFromSocket(this.dataReceived);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Raised when Disconnect closed the socket during a receive; the loop
                        // continues and waits on SocketConnected again.
                        CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 240, "RTC Socket ObjectDisposedException");
                    }
                    catch (SocketException e)
                    {
                        // Interrupted comes from a blocking Receive cancelled by closing the
                        // socket, so no reconnect is started for it.
                        if (e.SocketErrorCode == SocketError.Interrupted)
                        {
                            // benign, just we had changed the socket
                            CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 241, "RTC Socket Interrupted");
                        }
                        else
                        {
                            try
                            {
                                // handle the socket error
                                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 242, "RTC Socket SocketException");
                                this.ErrorCode = RealTimeError.ConnectionLost;
                                // Starting a new connector resets SocketConnected, so the
                                // following iterations wait until the replacement socket is
                                // connected.
                                this.StartConnector();
                            }
                            catch
                            {
                                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Critical, 243, "No RTC socket connection possible");
                                this.ErrorCode = RealTimeError.SocketOperationError;
                                // If even a new connector thread cannot be started, the listener
                                // ends for good.
                                break;
                            }
                            finally
                            {
                                // Runs on both outcomes, so the handler learns of ConnectionLost
                                // or SocketOperationError, including just before the break.
                                if (this.SendSocketTimeout != null)
                                {
                                    this.SendSocketTimeout(this.ErrorCode);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // SocketConnected.WaitOne returns false when it times out
                    if (this.SendSocketTimeout != null)
                    {
                        // While no connection is up this fires once per connectTimeout; for
                        // example, 1000 ms gives one report per second.
                        this.SendSocketTimeout(this.ErrorCode);
                    }
                }
            }
        }

        /// <summary>
        /// Socket Connect.
        /// </summary>
        /// <returns>True if the socket is connected.</returns>
        private bool Connect()
        {
            try
            {
                lock (this.SocketLock)
                {
                    // Connecting a UDP socket only sets its default peer and limits the datagrams
                    // it receives to that peer.
                    this.RealTimeSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // ExclusiveAddressUse has to be set before Bind. If another socket already
                    // holds the port, Bind throws, Connect returns false and the connector
                    // retries.
                    this.RealTimeSocket.ExclusiveAddressUse = true;
                    this.RealTimeSocket.Blocking = true;
                    this.RealTimeSocket.DontFragment = true;
                    // This timeout bounds each Receive in RunReceiver; reaching it counts as a
                    // lost connection there.
                    this.RealTimeSocket.ReceiveTimeout = PanoramicConfiguration.CommRealTimeSocketProperties.ReceiveTimeout;
                    this.RealTimeSocket.ReceiveBufferSize = PanoramicConfiguration.CommRealTimeSocketProperties.ReceiveBufferSize;
                    this.RealTimeSocket.SendBufferSize = PanoramicConfiguration.CommRealTimeSocketProperties.SendBufferSize;
                    this.RealTimeSocket.Bind(this.LocalHost);
                    this.RealTimeSocket.Connect(this.RemoteHost);
                }

                return true;
            }
            catch
            {
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Warning, 250, "RTC SocketConnect failed");
                return false;
            }
        }

        /// <summary>
        /// Socket Disconnect.
        /// </summary>
        private void Disconnect()
        {
            lock (this.SocketLock)
            {
                if (this.RealTimeSocket != null)
                {
                    // The reference stays in place after Close; Connected is then false, so OnSend
                    // skips the socket.
                    this.RealTimeSocket.Close();
                }
            }
        }

        /// <summary>
        /// Disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The Dispose implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose helper.
        /// </summary>
        /// <param name="disposing">Dispose managed components.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only the reference is dropped here. Closing happens in Disconnect, so
                    // TerminateManager should run before Dispose.
                    this.RealTimeSocket = null;
                    this.SocketConnected.Close();
                    // After this, RunManager and TerminateManager would fail on the null event, so
                    // the instance cannot be reused.
                    this.SocketConnected = null;
                }

                this.disposed = true;
                CommRealTimeManager.CommRealTimeTraceSource.TraceEvent(TraceEventType.Verbose, 299, "RTC Socket Manager disposed");
            }
        }
    }
}
