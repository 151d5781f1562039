/*
 * Acts as the listening TCP end for the control module and moves length-prefixed ASCII text over
 * the connection in both directions. Startup opens a listener on the control-module port on all
 * local addresses and starts a background thread. That thread switches between accepting a
 * connection (ListenToModule) and reading frames (ReceiveMessage), and hands each complete frame
 * to MessageReceivedEvent as a string. SendMessage writes the same framing from the caller's
 * thread. Any send or receive failure sets LocalStatus back to WaitToConnectToCM; the receiving
 * thread then reports the change through ConnectionEvent and waits for a new connection.
 */
#region Using directives

using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using SolriDor.ProductPAN;

#endregion

namespace SolriDor.Panoramic.ControlModuleManager
{
  /// <summary>
  /// The delegate to handle the connection event.
  /// </summary>
  public delegate void ConnectionEventType(CommCMStatus status);
  /// <summary>
  /// The delegate to handle the message received event.
  /// </summary>
  public delegate void MessageReceivedType(String message);

  public class CommCMNetworkManager
  {
    /// <summary>
    /// fire when Connection State changes.
    /// </summary>
    public event ConnectionEventType ConnectionEvent;
    /// <summary>
    /// fire when getting a command message.
    /// </summary>
    public event MessageReceivedType MessageReceivedEvent;

    /// <summary>
    /// Serializes status writes from the sending and receiving threads with the compare-and-report
    /// step at the end of the receive loop.
    /// </summary>
    private readonly object StatusLock = new Object();

    /// <summary>
    /// Size of the length prefix; BitConverter.GetBytes on an int always yields four bytes.
    /// </summary>
    private static int LengthBufferLength = 4;
    /// <summary>
    /// These sizes are static, so a size grown by SendMessage or ReceiveMessage is recorded for the
    /// whole class, and instances created afterwards start with arrays of that size.
    /// </summary>
    private static int SendingBufferLength = 4096;
    private static int ReceivingBufferLength = 20480;

    private ArrayList SocketList = new ArrayList(5);

    /// <summary>
    /// LocalStatus is the current state; LastStatus is the last state reported through
    /// ConnectionEvent and starts at the enum's default value.
    /// </summary>
    private volatile CommCMStatus LocalStatus;
    private volatile CommCMStatus LastStatus;

    private byte[] LengthBuffer = new byte[LengthBufferLength];
    private byte[] SendingBuffer = new byte[SendingBufferLength];
    private byte[] ReceivingBuffer = new byte[ReceivingBufferLength];

    private TcpListener ModuleConnectionListener = null;
    private TcpClient ConnectionClient = null;
    private NetworkStream CurrentIOStream = null;

    private Thread ReceivingThread = null;

    private int terminateWaitInterval = 7000; //(Ms) the time waited to terminate ReceivingThread.
    private int connectWaitInterval = 1000; //(Ms) the time waited before trying to connect to the remote host.
    private int receiveWaitInterval = 2000000; //(微秒) the time waited before trying to receive data.
    private int connectMaxCount = 10; //maximum number of attempts when connecting to the host.
    private int selectMaxFailureCount = 6; //当select函数返回0时,计数累加,当计数值超过该常量时,抛出异常.

    private IPEndPoint RemoteHost;
    private IPEndPoint LocalHost;

    /// <summary>
    /// Constructor, set up the remote and local endpoints.
    /// </summary>
    public CommCMNetworkManager()
    {
      this.RemoteHost = new IPEndPoint(PanComm.IPControlModule, (int)PanComm.ControlModulePort);
      this.LocalHost = new IPEndPoint(IPAddress.Any, (int)PanComm.ControlModulePort);
    }

    /// <summary>
    /// Checked by the receive loop, the accept loop and both read loops, so Shutdown can stop them
    /// between steps.
    /// </summary>
    private volatile bool IsTerminating = false;
    /// <summary>
    /// Starup the communication.
    /// </summary>
    public void Startup()
    {
      // Both handlers are invoked on the receiving thread without null checks, so each must be
      // subscribed before Startup.
      if (this.ConnectionEvent == null)
      {
        throw new InvalidOperationException("ConnectionEvent is not set!");
      }

      if (this.MessageReceivedEvent == null)
      {
        throw new InvalidOperationException("MessageReceivedEvent is not set!");
      }

      this.IsTerminating = false;

      // This side accepts the module's connection rather than connecting out; the listener binds
      // every local address on the control-module port.
      this.ModuleConnectionListener = new TcpListener(this.LocalHost);
      this.ModuleConnectionListener.Start();

      this.ReceivingThread = new Thread(ReceiveMessage);
      this.ReceivingThread.Name="CommControlModuleReceivingThread";
      this.ReceivingThread.IsBackground=true;
      this.ReceivingThread.Start();
    }

    /// <summary>
    /// Shutdown the communication.
    /// </summary>
    public void Shutdown()
    {
      this.IsTerminating = true;

      try
      {
        // Waits up to terminateWaitInterval (7 s) for the loop to notice IsTerminating, then
        // aborts the thread.
        if (!this.ReceivingThread.Join(this.terminateWaitInterval)) this.ReceivingThread.Abort();
      }
      catch { }

      this.ReceivingThread = null;

      try
      {
        if (this.CurrentIOStream != null) this.CurrentIOStream.Close();
      }
      catch { }

      this.CurrentIOStream = null;

      try
      {
        if (this.ConnectionClient != null) this.ConnectionClient.Close();
      }
      catch { }

      this.ConnectionClient = null;

      try
      {
        if (this.ModuleConnectionListener != null) this.ModuleConnectionListener.Stop();
      }
      catch { }

      this.ModuleConnectionListener = null;

      // Only ConnectionEvent is cleared, so a later Startup throws unless a handler is subscribed
      // again.
      this.ConnectionEvent = null;
    }

    private void ListenToModule()
    {
      // Polls Pending up to connectMaxCount (10) times, one second apart, so a call with no client
      // returns after about ten seconds and ReceiveMessage calls it again.
      this.LocalStatus = CommCMStatus.WaitToConnectToCM;

      for (int i = 0; !this.IsTerminating && i < this.connectMaxCount; i++)
      {
        if (this.ModuleConnectionListener.Pending())
        {
          try
          {
            if (this.CurrentIOStream != null) this.CurrentIOStream.Close();
            if (this.ConnectionClient != null) this.ConnectionClient.Close();
          }
          catch { }

          // A failed accept sleeps and uses up one of the ten attempts.
          try
          {
            this.ConnectionClient = this.ModuleConnectionListener.AcceptTcpClient();
            this.ConnectionClient.NoDelay = true;
            this.CurrentIOStream = this.ConnectionClient.GetStream();
            this.LocalStatus = CommCMStatus.ConnectedToCM;
          }
          catch
          { Thread.Sleep(connectWaitInterval); continue; }
          break;
        }
        Thread.Sleep(connectWaitInterval);
      }
    }

    /// <summary>
    /// Send a String message to the control module.
    /// </summary>
    public void SendMessage(String message)
    {
      int length;

      try
      {
        // When no connection is up, the message is dropped without an error.
        if (this.LocalStatus == CommCMStatus.ConnectedToCM)
        {
          length = Encoding.ASCII.GetByteCount(message);

          // Example: a 5000-character message needs 5004 bytes, more than 4096, so the buffer is
          // reallocated to 5004 bytes and stays that size.
          if (length + CommCMNetworkManager.LengthBufferLength > CommCMNetworkManager.SendingBufferLength)
          {
            this.SendingBuffer = new byte[length + CommCMNetworkManager.LengthBufferLength];
            CommCMNetworkManager.SendingBufferLength = length + CommCMNetworkManager.LengthBufferLength;
          }

          BitConverter.GetBytes(length).CopyTo(this.SendingBuffer, 0);
          Encoding.ASCII.GetBytes(message, 0, length, this.SendingBuffer, CommCMNetworkManager.LengthBufferLength);
          // Any failure here drops the status to WaitToConnectToCM; the receiving thread then
          // reports it and returns to accepting.
          this.CurrentIOStream.Write(this.SendingBuffer, 0, length + CommCMNetworkManager.LengthBufferLength);
        }
      }
      catch
      { lock (this.StatusLock) { this.LocalStatus = CommCMStatus.WaitToConnectToCM; } }
    }

    /// <summary>
    /// receiving thread.
    /// </summary>
    private void ReceiveMessage()
    {
      // Counts consecutive Select timeouts on an open connection.
      int cursor = 0;

      while (!this.IsTerminating)
      {
        if (this.LocalStatus == CommCMStatus.ConnectedToCM)
        {
          try
          {
            //Always listening whether any data is available.
            this.SocketList.Clear();
            this.SocketList.Add(this.ConnectionClient.Client);
            // Select removes the socket from the list if nothing becomes readable within
            // receiveWaitInterval, which is 2 s.
            Socket.Select(this.SocketList, null, null, receiveWaitInterval);
            if (this.SocketList.Count == 0)//timeout
            {
              cursor++;
              // The seventh consecutive 2 s timeout (14 s of silence) throws and resets the
              // connection, although the message text computes 6 × 2,000,000 / 1,000,000 = 12 s.
              if (cursor > selectMaxFailureCount)
              {
                cursor = 0;
                throw new TimeoutException(String.Format("Select Failure Timeout of {0} s", selectMaxFailureCount * receiveWaitInterval / 1000000));
              }
              continue;
            }

            cursor = 0;

            //Reading Length
            int ReceivedBytes = 0;
            while (!this.IsTerminating && ReceivedBytes < CommCMNetworkManager.LengthBufferLength)
            {
              int read = this.CurrentIOStream.Read(this.LengthBuffer, ReceivedBytes, CommCMNetworkManager.LengthBufferLength - ReceivedBytes);
              // Zero bytes means the peer closed; the connection is treated as failed and the
              // partial frame is discarded.
              if (read == 0) throw new InvalidOperationException("Connection closed by peer"); //disconnected.
              ReceivedBytes += read;
            }
            if (ReceivedBytes != CommCMNetworkManager.LengthBufferLength) continue;

            //Reading String Data
            int length = BitConverter.ToInt32(this.LengthBuffer, 0);
            // The length is read in BitConverter's host byte order, as SendMessage writes it; a
            // negative value resets the connection.
            if (length < 0)
            {
              throw new InvalidOperationException(String.Format("Invalid message length {0}", length));
            }

            //The buffer grows only as far as data has actually arrived.
            ReceivedBytes = 0;
            while (!this.IsTerminating && ReceivedBytes < length)
            {
              // Example: for length 50000 and a 20480-byte buffer, the buffer becomes 40960 bytes
              // when full, then min(50000, 81920) = 50000; bytes already received are copied each
              // time.
              if (ReceivedBytes >= this.ReceivingBuffer.Length)
              {
                int grown = (int)Math.Min((long)length, Math.Max(1L, 2L * this.ReceivingBuffer.Length));
                byte[] larger = new byte[grown];
                Buffer.BlockCopy(this.ReceivingBuffer, 0, larger, 0, ReceivedBytes);
                this.ReceivingBuffer = larger;
                CommCMNetworkManager.ReceivingBufferLength = grown;
              }
              // Never requests more than the rest of this frame, so the next frame's prefix stays
              // in the stream.
              int read = this.CurrentIOStream.Read(this.ReceivingBuffer, ReceivedBytes, Math.Min(length, this.ReceivingBuffer.Length) - ReceivedBytes);
              // On peer close the partial body fails the length check below and is dropped, and
              // the status is left unchanged.
              if (read == 0) break; //disconnected.
              ReceivedBytes += read;
            }
            if (ReceivedBytes != length) continue;

            //Assemble Message.
            try
            {
              // A zero length yields an empty string, which is still delivered.
              String messageString = Encoding.ASCII.GetString(this.ReceivingBuffer, 0, length);
              // Exceptions from the handler are swallowed so they don't reset the connection.
              this.MessageReceivedEvent(messageString);
            }
            catch
            { continue; }
            // Skips the status report below, which runs only after a failure or after
            // ListenToModule returns.
            continue;
          }
          catch
          { lock (this.StatusLock) { this.LocalStatus = CommCMStatus.WaitToConnectToCM; } }
        }
        else
        {
          /*try to make a listener connection.*/
          this.ListenToModule();
        }

        // Fires ConnectionEvent once per change, on the receiving thread, while StatusLock is
        // held.
        lock (this.StatusLock)
        {
          if (this.LocalStatus != this.LastStatus)
          {
            this.LastStatus = this.LocalStatus;
            this.ConnectionEvent(this.LocalStatus);
          }
        }
      }
    }
  }
}
