/*
 * Runs a network session with a sensor controller: each outgoing command opens its own short TCP
 * connection to the remote endpoint, and replies come back on a local TCP listener.
 * MainListenHandler accepts each reply connection and queues it to a thread-pool worker,
 * ReceivedMessageHandler. That worker parses a three-line text header, then reads either a
 * fixed-length body or an image streamed in blocks with progress events. A second thread,
 * HeartbitListenHandler, joins a UDP multicast group and turns each heartbeat datagram into a
 * message. Everything received, and every send failure, surfaces through InComingMessageEvent.
 * SessionStart starts both threads, and SessionStop, also reached through Dispose, flags them to
 * end and aborts any still running after five seconds.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using SolriDor.Filters;
using SolriDor.Common;
using SolriDor.ProductPAN;
using SolriDor.Panoramic.Stm;


namespace SolriDor.Panoramic.SensorController
{
	#region P500Session
	/// <summary>
	/// Holds the endpoints, the two listener threads and their stop flags, and the capture session
	/// id that later Get, close and cancel requests reuse.
	/// </summary>
	public class SC_Session : SolriDor.Panoramic.SensorController.IP500Session
	{
		#region Dispose
		private bool disposed = false;

        /// <summary>
        /// Stops the listener threads through Dispose(true), then suppresses finalization.
        /// </summary>
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
 
		// Protected implementation of Dispose pattern. 
		protected void Dispose(bool disposing)
		{
            // The disposed flag makes SessionStop run at most once per instance, however often
            // Dispose is called.
            if (!disposed)
            {
                // Free other state (managed objects).
                SessionStop();

            }
			disposed = true;
		}
		#endregion 
        
		#region Private Variables

        /// <summary>
        /// Serializes raising InComingMessageEvent between the heartbeat thread and thread-pool
        /// workers, so handlers are not entered by two of them at once.
        /// </summary>
        private object EventHandlerLock = new object();

        /// <summary>
        /// Stop flags polled by the two listener loops; SessionStop sets them and SessionStart
        /// clears them.
        /// </summary>
        private bool closeheartbit = false;
        private bool closemainlistener = false;
		private Thread MainListenThread = null;
		private Thread HeartbitListenThread = null;

        /// <summary>
        /// Created and started by MainListenHandler, and set back to null when that loop exits or
        /// when SessionStop aborts it.
        /// </summary>
        private System.Net.Sockets.TcpListener tcpListener = null;
        public System.Net.Sockets.TcpListener TCPListener
        {
            get { return tcpListener; }
            set { this.tcpListener = value; }
        }
        
		/// <summary>
		/// Created by HeartbitListenHandler; SessionStop closes it only when that thread fails to
		/// end within five seconds.
		/// </summary>
		private Socket hbSocket = null;
        public Socket HBSocket
        {
            get { return hbSocket; }
			set { this.hbSocket = value; }
        }

		private bool isP500SessionOpen = false;
        public bool IsSCSessionOpen
        {
            get { return isP500SessionOpen; }
            set { this.isP500SessionOpen = value; }
        }

		/// <summary>
		/// Applied per command connection in SendToSC, in milliseconds: a write must finish in 200
		/// ms and the acknowledgement read in 4 s.
		/// </summary>
		private int ToSensorSendTimeout = 200; //milliseconds
		private int ToSensorReceiveTimeout = 4000; //milliseconds

        /// <summary>
        /// Defaults that the constructors overwrite; the multicast group is joined by the heartbeat
        /// listener.
        /// </summary>
        private string ipRemote = "203.0.113.115";
        private int ipRemotePort = 104;
        private string ipMulticastGroup = "239.76.76.67";
		private string ipLocal = "";
		private int ipLocalPort = 0;
		/// <summary>
		/// Fixed endpoint for a direct link; the IPEndPoint constructor compares the remote address
		/// against it to pick a fixed local address.
		/// </summary>
		public string IPDirect
		{
			get { return "192.168.100.190"; }
		}
		public int IPDirectPort
		{
			get { return 104; }
		}
		public string IPRemote
		{
			get { return ipRemote; }
			set { ipRemote = value; }
		}
		public int IPRemotePort
		{
			get { return ipRemotePort; }
			set { ipRemotePort = value; }
		}
		public string IPMulticastGroup
		{
			get { return ipMulticastGroup; }
			set { ipMulticastGroup = value; }
		}
		public string IPLocal
		{
			get { return ipLocal; }
			set { ipLocal = value; }
		}
        public int IPLocalPort
        {
            get 
            {
                // A port of 0 or 1234 is replaced by the listener's actual bound port, so reading
                // this property needs MainListenHandler to have created TCPListener first.
                // MainListenHandler binds port 0 in the 1234 case, letting the OS choose an
                // ephemeral port that is then read back here.
                if ( ipLocalPort == 0 || ipLocalPort == 1234 )
                {
                    ipLocalPort = ((IPEndPoint)TCPListener.LocalEndpoint).Port;
                }
                return ipLocalPort; 
            }
            set { ipLocalPort = value; }
        }

		/// <summary>
		/// Set by Capture to the capture request's message id; CancelCapture, SendDeviceClose and
		/// Get send it back to the device.
		/// </summary>
		private string captureSessionID = SC_Message.EMPTY_MSG;
		public string CaptureSessionID
		{
			get { return captureSessionID; }
			set { captureSessionID = value; }
		}

		/// <summary>
		/// Used only by Connect, which replaces it on every call.
		/// </summary>
		private TcpClient tcpClient = new TcpClient();
		/// <summary>
		/// Held for the whole of ReceivedMessageHandler, so queued reply connections are decoded
		/// one at a time even though each runs on a pool thread.
		/// </summary>
		private object objectMsg = new object();

		#endregion //end of Private Variables Section

		#region Constructor
		/// <summary>
		/// With a non-direct address, IPLocal keeps its initial value until Connect records the
		/// local address. Connect must therefore run before SessionStart, because both listeners
		/// parse IPLocal.
		/// </summary>
		public SC_Session( IPEndPoint remoteEndpoint )
		{
			IPRemote = remoteEndpoint.Address.ToString();
            IPRemotePort = remoteEndpoint.Port;
            
            // The direct-link peer reaches this machine through a fixed local address, so that
            // address is assigned instead of being discovered.
            if (IPRemote == IPDirect)
            {
                IPLocal = "192.168.100.191";
            }
            else
            {
                // For network connections, let the local port be dynamically determined.  This will not work for direct connections because
                // the hard coded local ip address/port is how the peripheral discovers/connects to the local machine. Hence why it is set
                // above in the IPDirect check.
                IPLocal = this.IPLocal;
            }
            
        }

        /// <summary>
        /// Uses the direct-link local address with a caller-chosen local port for the listener.
        /// </summary>
        public SC_Session(string remote_ip, int remote_port, int local_port)
        {
            IPRemote = remote_ip;
            IPRemotePort = remote_port;
            IPLocal = "192.168.100.191";
            IPLocalPort = local_port;
        }

        /// <summary>
        /// Sets every endpoint explicitly, so no Connect call is needed before SessionStart.
        /// </summary>
        public SC_Session(string remote_ip, int remote_port, string local_ip, int local_port)
		{
			IPRemote = remote_ip;
			IPRemotePort = remote_port;
			IPLocal = local_ip;
            IPLocalPort = local_port;
		}
		#endregion //end of Constructor

		#region Private Method
		/// <summary>
		/// Opens a throwaway TCP connection to the remote endpoint only to learn which local
		/// address the OS routes through, stores it in ipLocal, and closes it. SUCCESS means the
		/// remote accepted the connection.
		/// </summary>
		public CommandResult Connect()
		{
			tcpClient = new TcpClient();
			try
			{
				tcpClient.Connect( IPRemote, IPRemotePort );
			}
			catch ( SocketException )
			{
				tcpClient.Close();
				return CommandResult.FAILED;
			}
			if ( tcpClient.Connected )
			{
                if (tcpClient.Connected)
                {
                    // The local endpoint of a connected socket is the interface address that later
                    // binds the TCP and UDP listeners.
                    ipLocal = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.ToString();
                }
                else
                {
                    return CommandResult.FAILED;
                }
                tcpClient.Close();
				return CommandResult.SUCCESS; ;
			}

            tcpClient.Close();
			return CommandResult.FAILED;
		}

		/// <summary>
		/// Parses the ID, CMD and LEN lines in that fixed order. It returns the index just past the
		/// third delimiter, which is where the body starts, or -1 on any error. For example, with a
		/// two-character LINEEND and the LEN line ending at index 30, the result is 32.
		/// </summary>
		private int GetHeaderInfo( string header, ref string msgId, ref string cmdId, ref int dataLen )
		{
			string line;
			int end, start;

			// The header argument can hold body bytes after the three lines; only the text up to
			// the third delimiter is examined.
			if ( header.Length <= 0 )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderEmpty, "Session.GetHeaderInfo: empty header [{0}]", "");
				return -1;
			}

			///////////////////////////
			// first line is ID
			///////////////////////////
			start = 0;
			end = header.IndexOf( P500MessageDelimiter.LINEEND, start );
			// end <= start rejects both a missing delimiter (-1) and an empty line.
			if ( end <= start )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderNoIdLine, "Session.GetHeaderInfo: invalid header, no ID line [{0}]", "");
				return -1;
			}

			line = header.Substring( start, end - start );
			if ( !line.StartsWith( P500ResponseHeader.ID ) )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderIdNotFirst, "Session.GetHeaderInfo: invalid header, ID is not the 1st line [{0}]", "");
				return -1;
			}
			// The prefix is removed and whitespace trimmed, so the id keeps only the value after
			// the field name.
			msgId = line.Substring( P500ResponseHeader.ID.Length ).Trim();

			///////////////////////////
			// second line is CMD
			///////////////////////////
			start = end + P500MessageDelimiter.LINEEND.Length;
			end = header.IndexOf( P500MessageDelimiter.LINEEND, start );
			if ( end <= start )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderNoCmdLine, "Session.GetHeaderInfo: invalid header, no CMD line [{0}]", "");
				return -1;
			}
			line = header.Substring( start, end - start );
			if ( !line.StartsWith( P500ResponseHeader.CMD ) )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderCmdNotSecond, "Session.GetHeaderInfo: invalid header, CMD is not the 1st line [{0}]", "");
				return -1;
			}
			cmdId = line.Substring( P500ResponseHeader.CMD.Length ).Trim();

			///////////////////////////
			// third line is LEN
			///////////////////////////
			start = end + P500MessageDelimiter.LINEEND.Length;
			end = header.IndexOf( P500MessageDelimiter.LINEEND, start );
			if ( end <= start )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderNoLenLine, "Session.GetHeaderInfo: invalid header, no LEN line [{0}]", "");
				return -1;
			}

			line = header.Substring( start, end - start );
			if ( !line.StartsWith( P500ResponseHeader.LEN ) )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderLenNotThird, "Session.GetHeaderInfo: invalid header, LEN is not the 1st line [{0}]", "");
				return -1;
			}

			// A LEN value that is not an integer makes Convert.ToInt32 throw; both callers catch
			// that inside their own handlers.
			int len = Convert.ToInt32( line.Substring( P500ResponseHeader.LEN.Length ).Trim() );
			if ( len < 0 )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionHeaderNoLenLine, "Session.GetHeaderInfo: invalid header, negative LEN [{0}]", "");
				return -1;
			}
			dataLen = len;

			// Skips the third delimiter so the caller's offset points at the first body byte.
			return end + P500MessageDelimiter.LINEEND.Length;
		}

		/// <summary>
		/// Decodes one reply connection accepted by MainListenHandler and always closes that
		/// socket. CAPTURE and GET replies stream an image into the message body and raise progress
		/// events per block. Other commands are read whole into a byte array sized by LEN.
		/// </summary>
		private void ReceivedMessageHandler( object socket )
		{
			// Pool threads do not inherit the library culture set on the listener threads, so it
			// is applied here.
			Thread.CurrentThread.CurrentUICulture = Rules.LibraryCulture;

			lock ( objectMsg )
			{
				string msgId = null;
				string cmdId = null;
				int datalen = 0;

				int end = -1;
				int start = 0;

				int size = 0;
                int totalsize = 0;
				
                byte[] datapart = null;
                byte[] buffer = new byte[256];
				
				string strbuffer = null;
				
				SC_ResponseMessage response = null; 

				Socket sk = (Socket)socket;

				try
				{
                    // decode the message by 3 \n or \r\n delimiters
					totalsize = 0;
					// Seeds size as non-zero so the receive loop runs at least once; a later zero
					// means the peer closed the connection.
					size = 1;

					msgId = null;
					cmdId = null;
					datalen = 0;

					// Reads into the 256-byte buffer until the three header delimiters are found,
					// the buffer fills, or the peer closes. A header that does not fit in 256
					// bytes therefore never parses.
					while ( totalsize < buffer.Length && size > 0 )
					{
						size = sk.Receive( buffer, totalsize, buffer.Length - totalsize, SocketFlags.None );
						totalsize += size;

						// The whole buffer is re-decoded after each receive, so delimiters split
						// across two reads are still found.
						strbuffer = Encoding.ASCII.GetString( buffer, 0, totalsize );

						// find the 3rd delimiter
						end = strbuffer.IndexOf( P500MessageDelimiter.LINEEND );
						if ( end > 0 && end < totalsize )
						{
							end = strbuffer.IndexOf( P500MessageDelimiter.LINEEND, end + 1 );
							if ( end > 0 && end < totalsize )
							{
								end = strbuffer.IndexOf( P500MessageDelimiter.LINEEND, end + 1 );
								if ( end > 0 && GetHeaderInfo( strbuffer, ref msgId, ref cmdId, ref datalen ) == 1 )
								{
									//all msgId, cmdId, datalen, end have been found.
									// now create a SC_Message for these info.
									break;
								}
							}
						}
					}

					// A missing id or command, or a zero LEN, drops the connection without an
					// event. The finally block still closes the socket.
					if ( msgId == null || cmdId == null || datalen == 0 )
					{
						ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionSocketError, "RecvWorkerHandler: incorrect header with header lines", "");
						return;
					}

					// Converts the position of the third delimiter into a header byte count, then
					// leaves in size the count of body bytes already read. For example, 100 bytes
					// received with a 40-byte header gives totalsize 40 and size 60.
					end += P500MessageDelimiter.LINEEND.Length;
					size = totalsize;
					totalsize = Encoding.ASCII.GetByteCount( strbuffer.Substring( 0, end ) );
					size -= totalsize;

					response = new SC_ResponseMessage( msgId, cmdId, datalen );

					// CAPTURE and GET carry image data that is streamed in blocks; every other
					// command has a fixed-length body read in full here.
					if ( cmdId != SCCommand.CAPTURE && cmdId != SCCommand.GET )
					{
						// Copies the body bytes already read, capped at LEN, then keeps receiving
						// until LEN bytes arrive or the peer closes. The count actually read is
						// what is passed to AddMsgBody.
						datapart = new byte[datalen];
						if ( datapart.Length < size )
							size = datapart.Length;
						Array.Copy( buffer, totalsize, datapart, 0, size );

						totalsize = size;
						size = 1;
						while ( totalsize < datapart.Length && 0 < size )
						{
							size = sk.Receive( datapart, totalsize, datapart.Length - totalsize, SocketFlags.None );
							totalsize += size;
						}

						response.AddMsgBody( datapart, totalsize, 0 );
					}
					else
					{
						// The image path marks the message correct up front and reuses one
						// event-args object for every progress event.
						response.MsgCorrect = true;

						InComingMessageEventArgs evntargs = new InComingMessageEventArgs( response );

						// Body bytes that arrived with the header, capped at LEN, go into the
						// message first and count as already decoded.
						if ( datalen < size )
							size = datalen;
						evntargs.rspMsg.AddMsgBody( buffer, size, totalsize );

						int alreadydecoded = size;
						byte bpp = 0;
						ushort cols = 0;
						ushort rows = 0;
						uint headerLength = 0;

						// The fields below are read at offsets up to 28 from the first body byte,
						// so those 29 bytes must already sit inside the 256-byte header buffer.
						if ( totalsize < 0 || totalsize + 29 > buffer.Length )
						{
							throw new System.Exception( "Image header incomplete" );
						}

						// Reads from the start of the image body: the byte at offset 28 as bits
						// per pixel, 32-bit values at 18 and 22 truncated to 16-bit column and row
						// counts, and a 32-bit header length at 10.
						unsafe
						{
							fixed ( byte* p = &buffer[totalsize] )
							{
								bpp = *( p + 28 );
								cols = ( ushort )( *( uint* )( p + 18 ) );
								rows = ( ushort )( *( uint* )( p + 22 ) );
								headerLength = *( uint* )( p + 10 );
							}// end of fixed
						}

						if ( headerLength > 4000 )
						{
							throw new System.Exception( "Header length invalid" );
						}
						// Row size in 4-byte units, rounded up. For example, 641 columns at 8 bits
						// is 641 bytes, (641 + 3) / 4 = 161 units, which is 644 bytes per row.
						// bytestoread is then rows times that.
						ushort aw = ( ushort )( ( ( cols * bpp ) / 8 + 3 ) / 4 );

						int tt = 0;
						int bytestoread = rows * aw * 4;
						evntargs.rspMsg.ProgressChunk = 0;

						totalsize = alreadydecoded;

						int blocksize = 0;
						int maxtransfuntit = 0;

						// Both bit depths set one block per event and split the pixel bytes into
						// PreviewBlockWidth blocks.
						if ( bpp == 16 )
						{
							maxtransfuntit = 1;
							blocksize = bytestoread / PanoramicConfiguration.CommControlModuleProperties.PreviewBlockWidth;
						}
						else
						{
							maxtransfuntit = 1;
							blocksize = bytestoread / PanoramicConfiguration.CommControlModuleProperties.PreviewBlockWidth;
						}

						// Reads the rest of the image header, up to headerLength, right after the
						// bytes already decoded. Only the pixel bytes counted in bytestoread are
						// read after this.
						size = sk.Receive( evntargs.rspMsg.MsgBody, totalsize, (int)headerLength - totalsize, SocketFlags.None );
						totalsize += size;
						while ( bytestoread > 0 )
						{
							// The last block is shrunk to whatever remains, so the loop never asks
							// for more than the image size.
							blocksize = Math.Min( blocksize, bytestoread );

							int buffunit = blocksize;

							// Counts empty receives. It starts at 20, drops by one on each
							// zero-length read, and is reset to 5 by any data, so a stalled stream
							// gives up after 5 to 20 empty reads, each followed by a 20 ms sleep.
							int error = 20;

							while ( buffunit > 0 && error > 0 && bytestoread > 0 )
							{
								size = sk.Receive( evntargs.rspMsg.MsgBody, totalsize, buffunit, SocketFlags.None );
								buffunit -= size;
								bytestoread -= size;

								totalsize += size;

								// A zero-byte TCP receive means the peer closed its side, so
								// further reads also return zero until the counter runs out.
								if ( size == 0 )
								{
									error--;
								}
								else
									error = 5;

								Thread.Sleep( 20 );
							}

							if ( error == 0 )
								break;

							tt++;

							// With maxtransfuntit at 1, an event fires after every block.
							// Completed stays false until bytestoread reaches 0, and ProgressChunk
							// counts the events raised so far.
							if ( tt == maxtransfuntit || bytestoread == 0 )
							{
								evntargs.rspMsg.ProgressChunk += 1;

								if ( bytestoread > 0 )
									evntargs.rspMsg.Completed = false;
								else
									evntargs.rspMsg.Completed = true;


								lock ( EventHandlerLock )
								{
									InComingMessageEvent( this, evntargs );
								}
								tt = 0;
							}
						} //end of while

						// Releases the reused event args once the image has been streamed or the
						// transfer was abandoned.
						evntargs.Dispose();
					}
				}
				catch ( SocketException e )
				{
					ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionSocketError, "RecvWorkerHandler: receiving socket timeout: {0}", e.Message);
					return;
				}
				catch ( System.Security.SecurityException e )
				{
					ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionSecurityError, "RecvWorkerHandler: receving socket SecurityException: {0}", e.Message);
					return;
				}
				catch ( Exception e )
				{
					ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionInternalError, "RecvWorkerHander: receiving socket got FATAL error: {0}", e.Message);
					return;
				}
				finally
				{
					// Runs on every exit path, including the early returns, so each accepted
					// socket is closed exactly once.
					sk.Close();
				}

                // Reached only when no exception occurred; a response that reports Completed
                // raises one more event with fresh event args.
                if (response.Completed)
                {
                    InComingMessageEventArgs evntargs = new InComingMessageEventArgs(response);

                    lock (EventHandlerLock)
                    {
                        InComingMessageEvent(this, evntargs);
                    }
                }
			}//end of lock objectMsg
		}

		/// <summary>
		/// Runs on its own thread until closeheartbit is set. It reuses a single event-args object
		/// whose body buffer grows to the largest LEN seen, and stamps each message with local
		/// ticks.
		/// </summary>
		public void HeartbitListenHandler()
		{
            byte[] dtr = new byte[1024];
			string dts;

			int msgLen = 0;
			int xmlLength = 0;
            
			string msgId = null;
			string cmdId = null;
			int dataLen = 0;

			try
			{
				InComingMessageEventArgs args = new InComingMessageEventArgs();
				args.rspMsg.MsgBody = new byte[1024];

				// The UDP socket binds to IPLocal but uses IPRemotePort as the local port, then
				// joins IPMulticastGroup on that interface.
				HBSocket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );

				HBSocket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, true );
				// A multicast TTL of 0 keeps anything sent from this socket on the local host.
				HBSocket.SetSocketOption( SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0 );

				IPAddress lipa = IPAddress.Parse( IPLocal );
				IPEndPoint lep = new IPEndPoint( lipa, IPRemotePort );   // use IPRemotePort as local port for UDP recv.

				HBSocket.Bind( lep );
				IPAddress mip = IPAddress.Parse( IPMulticastGroup );
				HBSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(mip, lipa));
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.HeartbeatListenerStarted, "HBListener socket init", "");

				//////////////////////////////////////////////////
				while ( !closeheartbit )
				{
					try
					{
                        ////////////////////////
                        /// It seems that the two members in the multisata, 239.76.76.67:1093 & 239.76.76.68:1093, can not be received
                        /// by the same socket. They have different src and dst IP. Have to set new socket to handle that!!!
                        /// also need different MulticastGroup IP address.
                        ////////////////////////
						msgLen = HBSocket.Receive( dtr );
						// Receive blocks, so closeheartbit is only checked between datagrams;
						// SessionStop relies on its join timeout and abort when none arrive.
						if ( msgLen > 0 )
						{
							dts = Encoding.ASCII.GetString( dtr, 0, msgLen );
							// The datagram text is parsed with the same three-line header rules as
							// TCP replies; a non-positive result skips the datagram silently.
							xmlLength = GetHeaderInfo( dts, ref msgId, ref cmdId, ref dataLen );
							if ( xmlLength > 0 )
							{
								// When header plus LEN exceeds the 1024-byte buffer, one more
								// datagram is read for the remainder and appended to the text.
								if ( xmlLength + dataLen > dtr.Length )
								{
									// not completed message, get the last part
									byte[] append = new byte[xmlLength + dataLen - dtr.Length];
									msgLen = HBSocket.Receive( append );
									dts += Encoding.ASCII.GetString( append, 0, msgLen );
								}

								args.rspMsg.MessageId = msgId;
								args.rspMsg.Command = cmdId;

								args.rspMsg.DataLength = dataLen;
								args.rspMsg.MsgLength = 0;

								// The body buffer only grows, so a later, shorter message reuses
								// the larger array.
								if ( dataLen > args.rspMsg.MsgBody.Length )
								{
									args.rspMsg.MsgBody = new byte[dataLen];
								}

								// mark the xmlpart into the packet data, which is needed by other parts of the PDL.
								args.rspMsg.AddMsgBody( Encoding.ASCII.GetBytes( dts.ToCharArray() ), dataLen, xmlLength );

								// Local receive time in ticks, taken after parsing and before the
								// event is raised.
								DateTime t = System.DateTime.Now;
								args.rspMsg.LocalTimestamp = t.Ticks;

								args.rspMsg.Completed = true;
								
								// Shares EventHandlerLock with the TCP workers so heartbeat and
								// reply events are never delivered at the same time.
								lock ( EventHandlerLock )
								{
									InComingMessageEvent( this, args );
								}
							}
						}
					}
					catch ( Exception e )
					{
						ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.HeartbeatUnhandledException, "PANSession.HeartbitListenHandler read eception: {0}", e.Message);
					}
				}

				// The socket is shut down and closed only after a clean exit from the loop; an
				// abort from SessionStop leaves that to SessionStop itself.
				HBSocket.Shutdown( SocketShutdown.Receive );
				HBSocket.Close();
			}
			catch ( Exception e )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.HeartbeatException, "PANSession.HeartbitListener exception{0}", e.Message);
			}
		}

		/// <summary>
		/// Owns TCPListener. It accepts reply connections and hands each one to the thread pool
		/// without reading from it itself.
		/// </summary>
		public void MainListenHandler()
		{
			try
			{
                // A stored port of 1234 is bound as port 0, so the OS picks a free port;
                // IPLocalPort reads the real port back from the listener.
                TCPListener = new TcpListener(new IPEndPoint(IPAddress.Parse(IPLocal), ( ipLocalPort == 1234 ) ? 0 : ipLocalPort));

				TCPListener.Start();

                Socket mySocketd = TCPListener.Server;
                mySocketd.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption( true, 3 ) );
                mySocketd.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true );
                mySocketd.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true );
				mySocketd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, true);

				Socket socket = null;

				while ( !closemainlistener )
				{
                    // Poll waits up to 5 seconds (the argument is in microseconds), so
                    // closemainlistener is rechecked at least that often and SessionStop's
                    // 5-second join can usually succeed.
                    if (mySocketd.Poll(5 * 1000000 , SelectMode.SelectRead)) // wait 5 seconds
					{
                        socket = TCPListener.AcceptSocket();

						// A false return means the work item was not queued; the accepted socket
						// is then only traced, not read or closed here.
						if ( !ThreadPool.QueueUserWorkItem( new WaitCallback( ReceivedMessageHandler ), socket ) )
						{
							ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionClosed, "P500Session.MainListenHandler: ThreadPool is busy...", "");
						}
					}
				}

				TCPListener.Stop();
				TCPListener = null;
			}
			catch ( Exception e )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionClosedExcecptionThrown, "P500Session.MainListenHandler Exception: {0}", e.Message);
				// Any listener failure, such as an unparsable IPLocal or a port already in use, is
				// reported to subscribers as a FATAL message.
				SendErrorToPDL( "", SCCommand.FATAL );
			}
		}

        /// <summary>
        /// Raises InComingMessageEvent with an error response flagged MsgCorrect = false. FATAL
        /// keeps its own command, and anything else becomes INTERNAL with text naming the command
        /// and message id.
        /// </summary>
        public void SendErrorToPDL(string msgId, string cmd)
        {
            SC_ResponseMessage response = null;
            
            if ( cmd == SCCommand.FATAL )
            {
                response = new SC_ResponseMessage( msgId, SCCommand.FATAL, 0 );
                response.Error = "SDK FATAL Error.";
            }
            else
            {
                response = new SC_ResponseMessage( msgId, SCCommand.INTERNAL, 0 );
			    StringBuilder errortext = new StringBuilder();
                errortext.AppendFormat("Send command \"{0}\" with msgId \"{1}\" FAILED", cmd, msgId);

			    response.Error = errortext.ToString();
            }

			response.MsgCorrect = false;

			InComingMessageEventArgs args = new InComingMessageEventArgs(response);

			InComingMessageEvent(this, args);
        }
		#endregion //end of Private Method
        
		#region Public Method
		/// <summary>
		/// Opens a new TCP connection per request, writes the ASCII command, and reads one
		/// acknowledgement into the same buffer. SUCCESS only means no exception occurred; the
		/// reply itself arrives later through MainListenHandler.
		/// </summary>
		public CommandResult SendToSC( SC_RequestMessage reqMsg )
        {
			string buffer;

            // A request whose command buffer cannot be built is reported as FAILED without any
            // connection attempt.
            reqMsg.GetCommandBuffer( out buffer );
			if ( buffer==null )
				return CommandResult.FAILED;

			TcpClient tcpClient = null;
			NetworkStream tcpStream = null;

			CommandResult ret = CommandResult.NONE;

			try
			{
				byte[] bufferBytes = Encoding.ASCII.GetBytes( buffer );

				tcpClient = new TcpClient( IPRemote, IPRemotePort );

				Socket sk = tcpClient.Client;
				sk.NoDelay = true;
				sk.SendTimeout = ToSensorSendTimeout;
				sk.ReceiveTimeout = ToSensorReceiveTimeout;
                sk.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

				tcpStream = tcpClient.GetStream();
				
				// 操作上必須將傳送與接收的動作分開，否則會有問題。
				tcpStream.Write( bufferBytes, 0, bufferBytes.Length );
				// The acknowledgement overwrites the request bytes and is not inspected; a read
				// that times out throws and yields FAILED.
				tcpStream.Read( bufferBytes, 0, bufferBytes.Length );

				ret = CommandResult.SUCCESS;
			}
			catch ( Exception e )
			{
				MelraviaTrace.TraceError( "Session.SendToSensor: got exeception: " + e.Message.ToString() );

				ret = CommandResult.FAILED;
			}
			finally
			{
				// The stream is closed before the client whether the send succeeded or threw, so
				// every request releases its connection.
				if ( tcpClient != null )
				{
					if ( tcpStream != null )
					{
						tcpStream.Flush();
						tcpStream.Close();
						tcpStream = null;
					}
					tcpClient.Close();
					tcpClient = null;
				}
			}

            return ret;
        }

		/// <summary>
		/// Clears both stop flags before starting the threads, so a session stopped earlier can be
		/// started again. A failure to start either thread returns FAILED, though a thread already
		/// started keeps running.
		/// </summary>
		public CommandResult SessionStart()
		{
            
			try
			{
				closeheartbit = false;
				closemainlistener = false;
                
				MainListenThread = new Thread(new ThreadStart( this.MainListenHandler ) );
				MainListenThread.Name = "ProductPAN Listener";
				MainListenThread.Priority = ThreadPriority.Normal;
				MainListenThread.CurrentUICulture = Rules.LibraryCulture;
				MainListenThread.Start();
				
				HeartbitListenThread = new Thread( new ThreadStart( this.HeartbitListenHandler ) );
				HeartbitListenThread.Name = "ProductPAN HB Listener";
				HeartbitListenThread.Priority = ThreadPriority.Normal;
				HeartbitListenThread.CurrentUICulture = Rules.LibraryCulture;
				HeartbitListenThread.Start();
                
			}
			catch ( Exception e )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionOpenFailed, "PANSession.SessionStart: FAILED due to execption: {0}", e.Message);
				return CommandResult.FAILED;
			}
			return CommandResult.SUCCESS;
		}

		/// <summary>
		/// Stops the heartbeat thread first, then the main listener. Each gets five seconds to
		/// notice its flag before it is aborted and its socket or listener is released here.
		/// </summary>
		public void SessionStop()
		{
			try
			{
                closeheartbit = true;
                if (HeartbitListenThread != null)
				{
					if ( !HeartbitListenThread.Join( 5000 ) )
					{
                        HeartbitListenThread.Abort();
						
                        HBSocket.Shutdown( SocketShutdown.Receive );
                        HBSocket.Close();
                    }
				}

				closemainlistener = true;
				if ( MainListenThread != null )
                {
                    if (!MainListenThread.Join(5000))
                    {
                        MainListenThread.Abort();

                        TCPListener.Stop();
                        TCPListener = null;
                    }
				}
			}
			catch ( Exception e )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent( TraceEventType.Information, (int)MelraviaEventId.SessionCCExceptionThrown, "Session.SessionStop Exception: {0}", e.Message );
			}
		}

		/// <summary>
		/// Sends one ping and, while it fails, up to 3 more, so at most 4 echo requests are sent.
		/// SUCCESS as soon as any reply succeeds; a final failure or any exception returns FAILED.
		/// </summary>
		public CommandResult Ping( int timeout )
		{
			CommandResult ret = CommandResult.SUCCESS;
			try
			{
				int retryCnt = 3;
				int pingTime = timeout;

				int cnt = 0;
				Ping myPing = new Ping();
                PingReply reply = myPing.Send(ipRemote, timeout);
                while (cnt < retryCnt)
                {
                    if (reply.Status == IPStatus.Success)
                    {
                        break;
                    }
                    else
                    {
                        MelraviaTrace.TraceWarning( "Session.Ping: ping {0} failed due to {1}.", cnt, reply.ToString() );
                        cnt++;
                        reply = myPing.Send(ipRemote, pingTime);
						if ( reply.Status == IPStatus.Success )
						{
							break;
						}
                    }
                }

				if ( reply.Status != IPStatus.Success )
				{
					MelraviaTrace.TraceError( "Session.Ping: Sensor is unreachable." );
					ret = CommandResult.FAILED;
				}

			}
			catch ( Exception e )
			{
				ProductPANDevice.PanDeviceTraceSource.TraceEvent(TraceEventType.Information, (int)MelraviaEventId.SessionPingFailed, "Session.Ping: exception: {0}", e.Message);
				ret = CommandResult.FAILED;
			}

			return ret;
		}

		public void Status( ref string msgId )
		{
			SCRequestStatusMessage reqMsg = new SCRequestStatusMessage( this.IPLocal, this.IPLocalPort );
			// The id is handed back before sending, so the caller can match the reply or the error
			// event that follows.
			msgId = reqMsg.MessageId;
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL( msgId, SCCommand.STATUS );
			}
		}

		// the CAPTURE session may be not opened (CF device not attached), 
		// then no need to send CLOSE command and no CLOSE CCB.
		// we still send command
		public void CancelCapture()
		{
			// Sends CLOSE with the stored capture id even if no capture was started; only a send
			// failure raises an error event.
			SCRequestCloseMessage closemsg = new SCRequestCloseMessage( this.captureSessionID, IPLocal, IPLocalPort );
			if ( SendToSC( closemsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL(captureSessionID, "Cancel Capture");
			}
		}

        // the CAPTURE session may be not opened (CF device not attached), 
        // then no need to send CLOSE command and no CLOSE CCB.
        public void CancelCapture( string msgId )
        {
            // Skips the CLOSE when the caller has no capture id, and only logs a warning.
            if ( msgId != "" && msgId != null )
            {
                SCRequestCloseMessage closemsg = new SCRequestCloseMessage(msgId, IPLocal, IPLocalPort);
                if (SendToSC(closemsg) == CommandResult.FAILED)
                {
                    SendErrorToPDL(msgId, "Cancel Capture");
                }
            }
            else
            {
				MelraviaTrace.TraceWarning( "SC_Session.CancelCapture: No need to send CLOSE because the CAPTURE session hasn't been opened." );
            }
        }

		/// <summary>
		/// Closes the capture session recorded by the last Capture call.
		/// </summary>
		public void SendDeviceClose()
		{
			SCRequestCloseMessage reqMsg = new SCRequestCloseMessage( this.captureSessionID, IPLocal, IPLocalPort );
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL( this.captureSessionID, SCCommand.CLOSE );
			}
		}
        public void SendDeviceClose(string msgId)
        {
            SCRequestCloseMessage reqMsg = new SCRequestCloseMessage(msgId, this.IPLocal, this.IPLocalPort);
            if ( SendToSC( reqMsg ) == CommandResult.FAILED )
            {
                SendErrorToPDL(msgId, SCCommand.CLOSE);
            }
        }

		/// <summary>
		/// RESET carries no message id, so a send failure is reported with an empty id.
		/// </summary>
		public void SendDeviceReset()
		{
			SCRequestResetMessage reqMsg = new SCRequestResetMessage( this.IPLocal, this.IPLocalPort );
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL( "", SCCommand.RESET );
			}
		}

		// Capture flow
		public void Capture( SolriDor.Filters.ImageMode picMode, ref string msgId )
		{
			SCRequestCaptureMessage reqMsg = new SCRequestCaptureMessage( this.IPLocal, this.IPLocalPort, picMode );
			// The capture request's id becomes the session id that Get, SendDeviceClose and
			// CancelCapture send back to the device.
			captureSessionID = reqMsg.MessageId;
			msgId = captureSessionID;
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL(msgId, SCCommand.CAPTURE);
			}
		}
		public void CaptureTo( SolriDor.Filters.ImageMode picMode, string serverName, int serverPort )
		{
		}

		/// <summary>
		/// Requests image data for the stored capture session; the data arrives on the listener as
		/// a GET reply streamed in blocks.
		/// </summary>
		public void Get( SolriDor.Filters.ImageMode picMode )
		{
			SCRequestGetMessage reqMsg = new SCRequestGetMessage( this.CaptureSessionID, IPLocal, IPLocalPort, picMode );
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL(CaptureSessionID, SCCommand.GET);
			}
		}
        public void Get(string msgId, SolriDor.Filters.ImageMode picMode)
        {
			// The request still uses CaptureSessionID; msgId only labels the error event when
			// sending fails.
			SCRequestGetMessage reqMsg = new SCRequestGetMessage( this.CaptureSessionID, IPLocal, IPLocalPort, picMode );
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
            {
                SendErrorToPDL(msgId, SCCommand.GET);
            }
        }
		public void GetTo( SolriDor.Filters.ImageMode picMode, string serverName, int serverPort )
		{
		}

		/// <summary>
		/// A name alone builds a read request reported as GETPARAM on failure, while the overload
		/// with a value builds a write reported as SETPARAM.
		/// </summary>
		public void SendMessageToDevice( string paramName, ref string msgId )
		{
			CreateDeviceMessage reqMsg = new CreateDeviceMessage(IPLocal, IPLocalPort, paramName);
			msgId = reqMsg.MessageId;
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL(msgId, SCCommand.GETPARAM);
			}
		}

		public void SendMessageToDevice( string paramName, string paramValue, ref string msgId )
		{
			CreateDeviceMessage reqMsg = new CreateDeviceMessage(IPLocal, IPLocalPort, paramName, paramValue);
			msgId = reqMsg.MessageId;
			if ( SendToSC( reqMsg ) == CommandResult.FAILED )
			{
				SendErrorToPDL(msgId, SCCommand.SETPARAM);
			}
		}

		/// <summary>
		/// Raised from pool workers, the heartbeat thread and the command methods, with no null
		/// check. A handler must therefore be attached before SessionStart or any send.
		/// </summary>
		public event InComingMessageHandler InComingMessageEvent;
		#endregion // end of Public Method
	}
	#endregion //end of P500Session
}
