using System;
using Product500Command = SolriDor.Panoramic.SensorController.SCCommand;
using System.Net;

using System.Net.Sockets;
using System.Management;
using System.Net.NetworkInformation;


using System.Threading;
using System.Windows.Forms;
using SolriDor.Common;
using SolriDor.Filters;
using SolriDor.Panoramic.SensorController;

using System.Text;

namespace SolriDor.Product500
{
	/// <summary>
	/// Summary description for Product500Session.
	/// </summary>
	public class Product500Session : IP500Session, IP500Event, IDisposable
	{
		private TcpClient tcpClient = new TcpClient();
		private string ipRemote="192.168.100.190";
		private int ipRemotePort=104;
		private string ipLocal="";
		private int ipLocalPort=0;
		private bool disposed = false;
		private Thread MainListenThread;
		private TcpListener tcpListener = null;
		private string captureSessionID="";
		private object objectMsg=new object();
		private bool listenThreadStatus;
		
		/// <summary>
		/// The listener for inbound Tcp Connection
		/// </summary>
		public TcpListener TCPListener
		{
			get {return tcpListener;}
			set {tcpListener = value;}
		}
		
		private bool isP500SessionOpen;
		/// <summary>
		/// True if the session is in open state
		/// </summary>
		public bool IsP500SessionOpen
		{
			get {return isP500SessionOpen;}
			set {isP500SessionOpen = value;}
		}
		
 
		/// <summary>
		/// Direct IP address to Product500 board
		/// </summary>
		public string IPDirect
		{
			get {return "192.168.100.190";}
		}
		
		/// <summary>
		/// Direct port number toProduct500 board
		/// </summary>
		public int IPDirectPort
		{
			get {return 104;}
		}

		/// <summary>
		/// IP address of SDK server
		/// </summary>
		public string IPRemote
		{
			get {return ipRemote;}
			set {ipRemote = value;}
		}

		/// <summary>
		/// Product500 port number
		/// </summary>
		public int IPRemotePort
		{   
			get {return ipRemotePort;}
			set {ipRemotePort = value;}
		}

		/// <summary>
		/// IP address of SDK client
		/// </summary>
		public string IPLocal
		{
			get {return ipLocal;}
			set {ipLocal = value;}
		}

		/// <summary>
		/// SDK client port
		/// </summary>
		public int IPLocalPort
		{
			get 
			{
				// A port of 0 or 1234 is replaced by the port the listener actually bound, once a
				// listener exists.
				if (ipLocalPort == 0  || ipLocalPort == 1234)
				{
					if (TCPListener != null)
						ipLocalPort = ((IPEndPoint)TCPListener.LocalEndpoint).Port;
				}
				return ipLocalPort;
			}
			set {ipLocalPort = value;}
		}

		/// <summary>
		/// Capture Session ID
		/// </summary>
		public string CaptureSessionID
		{
			get {return captureSessionID;}
			set {captureSessionID = value;}
		}

		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="remote_ip">Remote IP</param>
		/// <param name="remote_port">Remote Port</param>
		public Product500Session(string remote_ip, int remote_port)
		{
			
			IPRemote = remote_ip;
			IPRemotePort = remote_port;
			// Only the direct board address gets a fixed local address. Otherwise IPLocal stays
			// empty until set or filled by Connect, and SessionStart fails on an empty IPLocal.
			if (IPRemote == IPDirect)
				IPLocal = "192.168.100.191";
 
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="remote_ip"></param>
		/// <param name="remote_port"></param>
		/// <param name="local_port"></param>
		public Product500Session(string remote_ip, int remote_port, int local_port)
		{
			
			IPRemote = remote_ip;
			IPRemotePort = remote_port;
			IPLocal = "192.168.100.191";
 			IPLocalPort = local_port;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="remote_ip"></param>
		/// <param name="remote_port"></param>
		/// <param name="local_ip"></param>
		/// <param name="local_port"></param>
		public Product500Session(string remote_ip, int remote_port, string local_ip, int local_port)
		{
			
			IPRemote = remote_ip;
			IPRemotePort = remote_port;
			IPLocal = local_ip;
			IPLocalPort = local_port;
		}
		~Product500Session()      
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Dispose the object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				// Runs on both paths, so finalization also joins the listener thread.
				SessionStop();
			}
			this.disposed = true;
		}

		/*================================================================================*/

		private int GetHeaderInfo(string header, ref string msgId, ref string cmdId, ref int dataLen)
		{
			// Expects exactly three lines in order: ID, CMD, LEN, each ended by LINEEND. Returns
			// the offset just after the third line end, or -1. A non-numeric length throws
			// FormatException to the caller.
			string tok=null;
			int offset0=0;
			int offset1=0;
			
			if (header.Length <= 0)
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: empty header [{0}]", header);
				return -1;
			}

			offset0 = 0;
			offset1 = header.IndexOf(P500MessageDelimiter.LINEEND, offset0);
			// offset1 <= offset0 also rejects an empty line, not only a missing line end.
			if (offset1 <= offset0)
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, no ID line [{0}]", header);
				return -1;
			}
			tok = header.Substring(offset0, offset1-offset0);
			if (!tok.StartsWith(P500ResponseHeader.ID))
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, ID is not the 1st line [{0}]", header);
				return -1;
			}
			msgId = tok.Substring(P500ResponseHeader.ID.Length).Trim();
			// Find next line
			offset0 = offset1 + P500MessageDelimiter.LINEEND.Length;

			// Command
			offset1 = header.IndexOf(P500MessageDelimiter.LINEEND, offset0);
			if (offset1 <= offset0)
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, no CMD line [{0}]", header);
				return -1;
			}
			tok = header.Substring(offset0, offset1-offset0);
			if (!tok.StartsWith(P500ResponseHeader.CMD))
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, CMD is not the 1st line [{0}]", header);
				return -1;
			}
			cmdId = tok.Substring(P500ResponseHeader.CMD.Length).Trim();
			// Find next line
			offset0 = offset1 + P500MessageDelimiter.LINEEND.Length;

			// Data length
			offset1 = header.IndexOf(P500MessageDelimiter.LINEEND, offset0);
			if (offset1 <= offset0)
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, no LEN line [{0}]", header);
				return -1;
			}
			tok = header.Substring(offset0, offset1-offset0);
			if (!tok.StartsWith(P500ResponseHeader.LEN))
			{
				MelraviaTrace.TraceError("Session.GetHeaderInfo: invalid header, LEN is not the 1st line [{0}]", header);
				return -1;
			}
			dataLen = Convert.ToInt32(tok.Substring(P500ResponseHeader.LEN.Length).Trim());
			
			// Find next line
			offset0 = offset1 + P500MessageDelimiter.LINEEND.Length;

			return offset0;
		}

		/// <summary>
		/// Runs on a pool thread for one accepted connection. The lock means only one inbound
		/// message is parsed at a time. Every InComingMessageEvent raised here runs on this pool
		/// thread while the lock is held, so subscribers must marshal to the UI thread themselves.
		/// </summary>
		private void ReceivedMessageHandler(Object socket)
		{
			Thread.CurrentThread.CurrentUICulture = Rules.LibraryCulture;
			
			//acquire the lock on the synchronize object.
			lock (objectMsg)
			{
				string msgId=null;
				string cmdId=null;
				int bodyLen=0;
				int dataIdx=-1;
				int cnt=0;
				int recvLen=0;
				byte[] msgBody=null, buffer=new byte[256];
				string recv=null;
				Product500ResponseMessage respMsg=null;
				Socket recvSocket =(Socket)socket;
				
				try
				{
					recvLen = 0;
					cnt = 1;
					msgId = cmdId = null;
					bodyLen = 0;
					// The header is read into the 256-byte buffer. The loop ends when the buffer
					// is full, when the peer closes (Receive returns 0), or when three line ends
					// are seen and GetHeaderInfo accepts them.
					while(recvLen < buffer.Length && cnt > 0)
					{
						cnt = recvSocket.Receive(buffer, recvLen, buffer.Length-recvLen, SocketFlags.None);
						recvLen += cnt;

						recv = Encoding.ASCII.GetString(buffer, 0, recvLen);
						dataIdx = recv.IndexOf(P500MessageDelimiter.LINEEND);
						
						// must contins at least 3 lineends since there is no progress info with a CAPTURE response
						// E.G: 
						// id: 0000123456
						// cmd: CAPTURE
						// len: 284
						if (dataIdx > 0  && dataIdx < recvLen)
						{
	                        dataIdx = recv.IndexOf(P500MessageDelimiter.LINEEND, dataIdx+1);
	                        if (dataIdx > 0  && dataIdx < recvLen)
	                        {
	                           dataIdx = recv.IndexOf(P500MessageDelimiter.LINEEND, dataIdx+1);
	                           if (dataIdx > 0 && (GetHeaderInfo(recv, ref msgId, ref cmdId, ref bodyLen) > 0))
		                          break;
						    }
						}
					}
	                 // Reaching here without a parsed header, or with a zero body length, drops
	                 // the connection. The finally block still closes the socket.
	                 if (msgId == null || cmdId == null || bodyLen == 0)
					{
	                    MelraviaTrace.TraceError("RecvWorkerHandler: incorrect header with header lines");
	                    return;
	                }

					// dataIdx pointed at the third line end. Stepping past it gives the first body
					// position.
					dataIdx = dataIdx+P500MessageDelimiter.LINEEND.Length;

					// Get data from throught connection
					cnt = recvLen;
					// With ASCII one char is one byte, so this is the header's byte size. After
					// the next line, cnt is how many body bytes already arrived with the header.
					// For example, 200 bytes received with a 60-byte header leaves 140.
					recvLen = System.Text.Encoding.ASCII.GetByteCount(recv.Substring(0, dataIdx));
					cnt -= recvLen;

					respMsg = new Product500ResponseMessage(msgId, cmdId, bodyLen);
					// Small bodies are read whole into an array of exactly bodyLen bytes. Larger
					// ones go through the chunked path below.
					if (bodyLen <= 243)
					{
						msgBody = new byte[bodyLen];
						
			  
						// Bytes past the declared length are discarded.
						if (msgBody != null && msgBody.Length < cnt)
							cnt = msgBody.Length;

						Array.Copy(buffer, recvLen, msgBody, 0, cnt);
						recvLen = cnt;
						cnt = 1;
						// Stops when the body is full or the peer closes. A short body is still
						// handed on, with only the received count.
						for( ; recvLen < msgBody.Length && 0 < cnt ; recvLen += cnt)
						{
							cnt = recvSocket.Receive(msgBody, recvLen, msgBody.Length-recvLen, SocketFlags.None);       
						}
						// The second argument is the byte count and the third is the start offset
						// in the array.
						respMsg.AddMsgBody(msgBody, recvLen, 0);
					}
					//----------------
					// big data block
					//----------------
					else
					{
						// notify the main window that we at least receive the message header
						respMsg.MsgCorrect = true;
						// Subscribers get the message once the header alone is in, before any body
						// data.
						if (InComingMessageEvent != null)
						{
							InComingMessageEventArgs incomingEvent = new InComingMessageEventArgs(respMsg);
							InComingMessageEvent(this, incomingEvent);
						}

						msgBody = new byte[50000];
						if (cnt > bodyLen)  // need to cut it from the receiving data
							cnt = bodyLen;
						// Body bytes that arrived with the header start at offset recvLen, right
						// after the header.
						respMsg.AddMsgBody(buffer, cnt, recvLen);
						// Notify the subscriber that we get the header
						// client can ignore these message if it doesn't care about a
						// continuous data stream.
						if (!respMsg.Completed)
						{
							if (InComingMessageEvent != null)
							{
								InComingMessageEventArgs incomingEvent = new InComingMessageEventArgs(respMsg);
								InComingMessageEvent(this, incomingEvent);
							}
							recvLen = 0;		// Next data chunk start from beginning
						}

						// Receive the rest of body in another big chunk
						recvLen = 0;		// Next data chunk start from beginning
						cnt = 1;
						int oldmilestone=0;
						// Body data is gathered in 50000-byte chunks. Each full chunk is passed to
						// respMsg and the buffer is reused from the start. The loop ends on
						// completion or when the peer closes.
						for( ; recvLen < msgBody.Length && ( 0 < cnt && !respMsg.Completed); ) 
						{
							cnt	= recvSocket.Receive(msgBody, recvLen, msgBody.Length-recvLen, SocketFlags.None);       

							recvLen += cnt;
							if (recvLen >= msgBody.Length && !respMsg.Completed)
							{
								respMsg.AddMsgBody(msgBody, recvLen, 0);
								recvLen = 0;		// Next data chunk start from beginning
							}

							// A progress event fires only when respMsg.ProgressChunk increases,
							// not on every Receive.
							if (oldmilestone < respMsg.ProgressChunk)
							{
								oldmilestone = respMsg.ProgressChunk;
								if (InComingMessageEvent != null)
								{
									InComingMessageEventArgs incomingEvent = new InComingMessageEventArgs(respMsg);
									InComingMessageEvent(this, incomingEvent);
								}
							}
						}

	                    // Hands over whatever partial chunk is left, which may be zero bytes.
	                    respMsg.AddMsgBody(msgBody, recvLen, 0);

					}
				}
				catch (SocketException se)
				{
					MelraviaTrace.TraceError("RecvWorkerHandler: receiving socket timeout: {0}", se);
					return;
				}
				catch (System.Security.SecurityException exs)
				{
					MelraviaTrace.TraceError("RecvWorkerHandler: receving socket SecurityException: {0}", exs);
					return;
				}
				catch (Exception ex1)
				{
					MelraviaTrace.TraceError("RecvWorkerHander: receiving socket got FATAL error: {0}", ex1);
					return;
				}
				finally
				{
					recvSocket.Close();
				}
				// fire a notification only after we have got a complete message
				if (respMsg.Completed && InComingMessageEvent != null)
				{
					// Reached only when the try block ran to its end, so respMsg is set.
					// Incomplete messages fire no final event here.
					InComingMessageEventArgs incomingEvent = new InComingMessageEventArgs(respMsg);
					
					if (InComingMessageEvent != null)
						InComingMessageEvent(this, incomingEvent);
				}
			}  //release the lock`
		}

		/// <summary>
		///  Event Handler
		///  
		/// </summary>
		public void MainListenHandler()
		{
			try
			{
				Socket tmpSocket = TCPListener.Server;
				
				//允许立即释放端口，关闭时清空套接字里的数据，类似TIME_WAIT
				tmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 3));
				//允许在套接字上使用本地地址，发送或者接收广播包
				tmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				// 保证在被动的TCP连接关闭后，等待FIN ACK超时后会发送保持连接的数据包(keep alive packets),检查对端是否存
				tmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
				//广播包发送超时
				tmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, true);
				
				Socket newSocket=null;

				while(listenThreadStatus)
				{ 
					// The poll waits 5,000,000 microseconds (5 s). The loop therefore rechecks
					// listenThreadStatus at least every 5 s, and SessionStop's Join can wait that
					// long.
					if (tmpSocket.Poll(5000000, SelectMode.SelectRead)) 
					{//判断套接字上是否有数据要处??
						// Each accepted socket is owned by ReceivedMessageHandler from here on,
						// and that handler closes it.
						newSocket = TCPListener.AcceptSocket();                 //返回新的连接
						if (!ThreadPool.QueueUserWorkItem(new WaitCallback(ReceivedMessageHandler), newSocket))
						{
							MelraviaTrace.TraceWarning("P500Session.MainListenHandler: ThreadPool is busy...");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure ends listening for good and reports FATAL with an empty message id.
				if (TCPListener != null)
					TCPListener.Stop();
				MelraviaTrace.TraceError("P500Session.MainListenHandler Exception: " + ex.Message.ToString());
				SendErrorToPDL("", Product500Command.FATAL);
			}
		}

		/// <summary>
		/// Send a fatal error message to PDL if received some fatal error
		/// </summary>
		/// <param name="msgId">Session ID</param>
		/// <param name="cmd">the previous command</param>
		public void SendErrorToPDL(string msgId, string cmd)
		{			
			Product500ResponseMessage respMsg=null;
			// FATAL carries a fixed text. Any other command is reported as INTERNAL with the
			// command and id in the text.
			if (cmd == Product500Command.FATAL)
			{
				respMsg = new Product500ResponseMessage(msgId, Product500Command.FATAL, 0);
				respMsg.Error = "SDK FATAL Error.";
			}
			else
			{
				respMsg = new Product500ResponseMessage(msgId, Product500Command.INTERNAL, 0);
				StringBuilder errmsg = new StringBuilder();
				errmsg.AppendFormat("Send command \"{0}\" with msgId \"{1}\" FAILED", cmd, msgId);
				respMsg.Error = errmsg.ToString();
			}
			
			// no need to attach any data
			respMsg.MsgCorrect = false;
			
			// Raised synchronously on the caller's thread, which can be the listener thread.
			if (InComingMessageEvent != null)
			{
				InComingMessageEventArgs incomingEvent = new InComingMessageEventArgs(respMsg);
				InComingMessageEvent(this, incomingEvent);
			}
		}

		/// <summary>
	    /// Send the command to device
		/// </summary>
		/// <param name="reqMsg">Command stream</param>
		/// <returns>If succeed</returns>
		public CommandResult SendToP500(Product500RequestMessage reqMsg)
		{
			string captureSession=null;
			// The request renders its wire text into captureSession. Null means nothing to send,
			// so no connection is opened.
			reqMsg.GetCommandBuffer(ref captureSession);
			if (captureSession == null)
				return CommandResult.FAILED;
			TcpClient client=null;
			NetworkStream netStream = null;
			byte[] message = null;
			CommandResult status = CommandResult.SUCCESS;
			Socket sock = null;
			try
			{
				int nlen = Encoding.ASCII.GetByteCount(captureSession);
				message = Encoding.ASCII.GetBytes(captureSession);
	            
				// Every command uses a new connection. Replies come back through the listener, not
				// on this socket.
				client = new TcpClient(IPRemote, IPRemotePort);
					
					sock = client.Client;
					sock.NoDelay = true;
					// The 200 ms send timeout plus the 3 s linger bound how long Write and Close
					// can block.
					sock.SendTimeout = 200;//set the send timeout for 200 MS
					//允许立即释放端口，关闭时清空套接字里的数据，类似TIME_WAIT
					sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 3));
					//允许在套接字上使用本地地址，发送或者接收广播包
					sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    
					netStream = client.GetStream();
					netStream.Write(message, 0, message.Length);
					netStream.Flush();
					netStream.Close(2000);
					// Nulling the stream keeps the catch block from closing it a second time.
					netStream = null;
			}
			catch (Exception e)
			{
				MelraviaTrace.TraceError("Session.SendToProduct500: got exeception: " + e.Message.ToString());
				if (netStream != null)
					netStream.Close();
				status = CommandResult.FAILED;
			}
			finally
			{
				if(client != null)
				{
					client.Close();
				}
			}

			// FAILED means only that sending threw. It says nothing about the device's reply.
			return status;
		}
	
		/// <summary>
		/// Start the sdk session
		/// </summary>
		/// <returns>True if succeed</returns>
		public CommandResult SessionStart()
		{
			try
			{
				listenThreadStatus = true;
				// Binds to the field, not the property, so a port of 0 lets the OS choose.
				// IPLocalPort then reports the chosen port.
				IPEndPoint ep = new IPEndPoint(IPAddress.Parse(IPLocal), ipLocalPort);
				TCPListener = new TcpListener(ep);
				TCPListener.Start();
				MainListenThread = new Thread(new ThreadStart(this.MainListenHandler));
				MainListenThread.Name ="Product500 Listener";
				MainListenThread.Priority = ThreadPriority.Normal;
				MainListenThread.CurrentUICulture = Rules.LibraryCulture;
				MainListenThread.Start(); 
			}
			catch (Exception e)
			{
				MelraviaTrace.TraceError("Network Card Invalid Address: " + e.Message.ToString());
				return CommandResult.FAILED;
			}
			return CommandResult.SUCCESS;
		}

		/// <summary>
		/// Stop the SDK session
		/// </summary>
		public void SessionStop()
		{
			try
			{
				// The listener sees this flag on its next poll. Join can block up to the 5 s poll
				// interval.
				listenThreadStatus = false;
				if (MainListenThread != null)
				{
					MainListenThread.Join();
					MainListenThread = null;
				}
 			}
			catch (Exception ee)
			{
				MelraviaTrace.TraceError("Session.SessionStop Exception: " + ee.ToString());
			}
			finally
			{
				TCPListener = null;
				MainListenThread = null;
			}
		}

		
		/// <summary>
		/// test if it has been connected
		/// </summary>
		/// <returns>If connected</returns>
		public CommandResult Connect()
		{
			tcpClient = new TcpClient();
			// Connects only to learn which local address reaches the device, and stores it in
			// ipLocal. A failed connect throws instead of returning FAILED.
			tcpClient.Connect(IPRemote, IPRemotePort);

			if( tcpClient.Connected)
			{
				if( tcpClient.Connected )
				{
					ipLocal = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
				}
				else
				{
					return CommandResult.FAILED;
				}
				tcpClient.Close();
				return CommandResult.SUCCESS;
			}

			tcpClient.Close(); 
			return CommandResult.FAILED;
		}

		/// <summary>
		/// Test if it can reach to device 
		/// </summary>
		/// <returns>If the device is reachable</returns>
		public CommandResult Ping()
		{
			CommandResult returnValue = CommandResult.SUCCESS;
			try
			{
				int nums=3;
				int pingTimeOut=100;
				int cnt=0;

				Ping pingSender = new Ping ();
				// The first ping uses Ping's default timeout. Up to three retries follow at 100 ms
				// each, so four attempts in total.
				PingReply reply = pingSender.Send(ipRemote);
				while (cnt < nums)
				{
					if (reply.Status == IPStatus.Success)
					{
						break;
					}
					MelraviaTrace.TraceWarning("Session.Ping: ping {0} failed due to {1}.", cnt, reply.ToString());
					cnt++;
					reply = pingSender.Send(ipRemote, pingTimeOut);
					if (reply.Status == IPStatus.Success)
					{
						break;
					}
				}
				if (reply.Status != IPStatus.Success)
				{
					MelraviaTrace.TraceError("Session.Ping: Product500 is unreachable.");
					returnValue = CommandResult.FAILED;
				}
			}
			catch (Exception e)
			{
				MelraviaTrace.TraceError("Session.Ping: exception: ", e);
				returnValue = CommandResult.FAILED;
			}
			return returnValue;
		}

		/// <summary>
		/// Test if it can reach to device 
		/// </summary>
		/// <param name="remoteip">the ip address on ScanAWayDevice</param>
		/// <param name="pingTimeout">time out</param>
		/// <returns></returns>
		public static CommandResult Ping(string remoteip, int pingTimeout)
		{
			CommandResult returnValue = CommandResult.SUCCESS;
			try
			{
				int nums=2;
				int cnt=0;

				Ping pingSender = new Ping ();
				// One ping at the default timeout, then up to two retries at pingTimeout.
				PingReply reply = pingSender.Send(remoteip);
				while (cnt < nums)
				{
					if (reply.Status == IPStatus.Success)
					{
						break;
					}
					MelraviaTrace.TraceWarning("Session.Ping: ping {0} failed due to {1}.", cnt, reply.ToString());
					cnt++;
					reply = pingSender.Send(remoteip, pingTimeout);
					if (reply.Status == IPStatus.Success)
					{
						break;
					}
				}
				if (reply.Status != IPStatus.Success)
				{
					MelraviaTrace.TraceError("Session.Ping: Product500 is unreachable.");
					returnValue = CommandResult.FAILED;
				}
			}
			catch (Exception e)
			{
				MelraviaTrace.TraceError("Session.Ping: exception: ", e);
				returnValue = CommandResult.FAILED;
			}
			return returnValue;
		}

        /// <summary>
		/// Use this method to reachable devices
		/// </summary>
		/// <param name="msgId">Session ID</param>
		public void Status(ref string msgId)
		{
			P500RequestStatusMessage reqMsg = new P500RequestStatusMessage(IPLocal, IPLocalPort);
            
			// The id is set before sending, so the caller can match it against a later reply or
			// error event.
			msgId = reqMsg.MessageId;

			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.STATUS);
			}

		}

		/// <summary>
		/// use this method to cancel a capture operation
		/// </summary>
		public void CancelCapture()
		{
			P500RequestCloseMessage reqMsg = new P500RequestCloseMessage(captureSessionID, IPLocal, IPLocalPort);
           
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(captureSessionID, "Cancel Capture");
			}
		}

	    /// <summary>
	    /// Cancel a capture operation
	    /// </summary>
	    /// <param name="msgId"></param>
		public void CancelCapture(string msgId)
		{
			// Null or empty means no capture was opened, so no CLOSE is sent.
			if (msgId != "" && msgId != null)
			{
				P500RequestCloseMessage reqMsg = new P500RequestCloseMessage(msgId, IPLocal, IPLocalPort);
				if (SendToP500(reqMsg) == CommandResult.FAILED)
				{
					SendErrorToPDL(msgId, "Cancel Capture");
				}
			}
			else
			{
				MelraviaTrace.TraceWarning("Product500Session.CancelCapture: No need to send CLOSE because the CAPTURE session hasn't been opened.");
			}
		}
      
		/// <summary>
		/// Send device close to IP500
		/// </summary>
		public void SendDeviceClose()
		{
			P500RequestCloseMessage reqMsg = new P500RequestCloseMessage(captureSessionID, IPLocal, IPLocalPort);
    
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(captureSessionID, Product500Command.CLOSE);
			}
		}

		/// <summary>
		/// Send device close to IP500 by given message ID
		/// </summary>
		/// <param name="msgId">Message id</param>
		public void SendDeviceClose(string msgId)
		{
			P500RequestCloseMessage reqMsg = new P500RequestCloseMessage(msgId, IPLocal, IPLocalPort);
     
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.CLOSE);
			}
		}

		/// <summary>
		/// Send the device reset command to IP500
		/// </summary>
		public void SendDeviceReset()
		{
			P500RequestResetMessage reqMsg = new P500RequestResetMessage(IPLocal, IPLocalPort);
  
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL("", Product500Command.RESET);
			}
		}
	  
		/// <summary>
		/// Instruct the device to capture a fresh image
		/// </summary>
		/// <param name="picMode">Contains the information about the image</param>
		/// <param name="msgId">Session ID</param>
		 
		public void Capture(ImageMode picMode, ref string msgId)
		{
			P500RequestCaptureMessage reqMsg = new P500RequestCaptureMessage(IPLocal,  
				IPLocalPort, picMode);
            
			// Stored so that CancelCapture(), SendDeviceClose() and Get(ImageMode) address this
			// capture.
			captureSessionID = reqMsg.MessageId;
			msgId = captureSessionID;
			
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.CAPTURE);
			}
		}

		/// <summary>
		/// Instruct the device to capture a fresh binarized image & send this image to server
		/// </summary>
		/// <param name="picMode"></param>
		/// <param name="serverName">IP address or DNS server name</param>
		/// <param name="serverPort"></param>
		 
		public void CaptureTo(ImageMode picMode, string serverName, int serverPort)
		{

		}

		/// <summary>
		/// Instruct the device to send the last captured image
		/// </summary>
		/// <param name="picMode"></param>
		 
		public void Get(ImageMode picMode)
		{
			P500RequestGetMessage reqMsg = new P500RequestGetMessage(captureSessionID, IPLocal, 
				IPLocalPort, picMode);
 
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(captureSessionID, Product500Command.GET);
			}
		}

		/// <summary>
		/// Instruct the device to send the last captured image
		/// </summary>
		/// <param name="msgId"></param>
		/// <param name="picMode"></param>
		 
		public void Get(string msgId, ImageMode picMode)
		{
			P500RequestGetMessage reqMsg = new P500RequestGetMessage(msgId, IPLocal, 
				IPLocalPort, picMode);
 
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.GET);
			}
		}

		/// <summary>
		/// Instruct the device to send the last captured binarized image to given server
		/// </summary>
		/// <param name="picMode"></param>
		/// <param name="serverName">IP address or DNS server name</param>
		/// <param name="serverPort"></param>
		public void GetTo(ImageMode picMode, string serverName, int serverPort)
		{
		 
		}

		/// <summary>
		/// Sends getParam message to device
		/// </summary>
		/// <param name="paramName">Parameter name</param>
		/// <param name="msgId">Session ID</param>
		 
		public void SendMessageToDevice(string paramName, ref string msgId)
		{
			CreateDeviceMessage reqMsg = new CreateDeviceMessage(IPLocal, IPLocalPort, paramName);
			msgId = reqMsg.MessageId;
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.GETPARAM);
			}
		}
		
		/// <summary>
		/// Send setParam message to device
		/// </summary>
		/// <param name="paramName">Parameter name</param>
		/// <param name="paramValue">parameter value</param>
		/// <param name="msgId">Session ID</param>
		 
		public void SendMessageToDevice(string paramName, string paramValue, ref string msgId)
		{
			CreateDeviceMessage reqMsg = new CreateDeviceMessage(IPLocal, IPLocalPort, paramName, paramValue);
 
			msgId = reqMsg.MessageId;
			if (SendToP500(reqMsg) == CommandResult.FAILED)
			{
				SendErrorToPDL(msgId, Product500Command.SETPARAM);
			}
 
		}

		/// <summary>
		/// Event for incomming message
		/// </summary>
		public event InComingMessageHandler InComingMessageEvent;

	}
}
