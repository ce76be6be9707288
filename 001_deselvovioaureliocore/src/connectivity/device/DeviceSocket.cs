/*
 * Exposes a TCP socket as a device that either connects out to a host or listens for a single
 * incoming peer, and passes every received byte to listeners one at a time. startDevice starts a
 * SocketThread whose repeatUntilStop first makes sure a connection exists. In client mode it
 * resolves the host and tries each address until one connects; in server mode it listens on IPv4
 * and, where the OS supports it, on IPv6. It then waits on the pending asynchronous accept and
 * receive handles gathered in one selector list. sendData writes through that thread's client
 * socket on the caller's own thread. stopDevice closes every socket, which wakes the wait, and
 * drops the thread, so later sends are ignored.
 */
using log4net;
using de.selvovio.aurelio.core.logging;
using de.selvovio.aurelio.core.util;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using Thread = System.Threading.Thread;
namespace de.selvovio.aurelio.core.connectivity.device
{
	
	public class DeviceSocket:BaseDevice
	{
		public string HostAddress
		{
			get
			{
				return getHostAddress();
			}
			
			set
			{
				setHostAddress(value);
			}
			
		}
		public int Port
		{
			get
			{
				return getPort();
			}
			
			set
			{
				setPort(value);
			}
			
		}
		public bool IsSocketServer
		{
			get
			{
				return isSocketServer();
			}
			
			set
			{
				setSocketServer(value);
			}
			
		}
		public bool IsTcpNoDelay
		{
			get
			{
				return isTcpNoDelay();
			}
			
			set
			{
				setTcpNoDelay(value);
			}
			
		}
        public bool IsIgnoreDisconnect
		{
			get
			{
                return isIgnoreDisconnect();
			}
			
			set
			{
                setIgnoreDisconnect(value);
			}
			
		}
		/// <summary>
		/// Returns the "Socket(port)" text kept up to date by setPort.
		/// </summary>
		override public string ID
		{
			get
			{
				return getID();
			}
			
		}
		/// <summary>
		/// Write-only; setSocketOptions multiplies the value by 1000 before passing it to
		/// SetKeepAlive, and any value of zero or less skips that call.
		/// </summary>
		public int KeepAlive
		{
			set
			{
				setKeepAlive(value);
			}
			
		}
		/// <summary>
		/// The setter reaches setDestination, which does nothing for this device.
		/// </summary>
		override public string Destination
		{
			set
			{
				setDestination(value);
			}
			
		}
		private static ILog logger = LogManager.GetLogger(typeof(DeviceSocket));
		
		private String hostAddress = "";
		private bool tcpNoDelay = true;
		/// <summary>
		/// Rebuilt by setPort so that it always names the current port; it also prefixes the send
		/// and receive log lines.
		/// </summary>
		private string id;
		private int port;
		private bool socketServer;
		private SocketThread socketThread;
		private int keepAlive;
        private bool ignoreDisconnect;
		
		public DeviceSocket(String host, int port, bool socketServer)
		{
			setHostAddress(host);
			setPort(port);
			setSocketServer(socketServer);
			id = "Socket(" + port + ")";
		}
		
		public DeviceSocket()
		{
			// port is still 0 at this point, so the ID reads "Socket(0)" until setPort runs.
			id = "Socket(" + port + ")";
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override String getID()
		{
			return id;
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  sendData(byte[] data)
		{
			// Before startDevice or after stopDevice, the data is dropped silently.
			if (socketThread == null)
			{
				return ;
			}
			socketThread.sendData(data);
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  sendData(byte data)
		{
			if (socketThread == null)
			{
				return ;
			}
			byte[] buffer = new byte[]{data};
			socketThread.sendData(buffer);
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  setDestination(String dest)
		{
			
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  startDevice(string senderID)
		{
			// Each call creates a new thread. senderID names the thread, and onStart also stores
			// it in the log4net MDC.
			socketThread = new SocketThread(this, senderID);
			socketThread.setName("SocketThread " + senderID);
			socketThread.Start();
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  stopDevice()
		{
			// requestStop can block for up to two seconds while it joins the thread.
			socketThread.requestStop();
			socketThread = null;
		}
		
		/// <summary> PUBLIC devices API</summary>
		public override void  onEndBuffer()
		{
		}
		
		public void  setKeepAlive(int keepAlive)
		{
			this.keepAlive = keepAlive;
		}
		
		public void  setHostAddress(String hostAddress)
		{
			this.hostAddress = hostAddress;
		}
		
		public String getHostAddress()
		{
			return hostAddress;
		}
		
		public int getPort()
		{
			return port;
		}
		
		public void  setPort(int port)
		{
			this.port = port;
			id = "Socket(" + port + ")";
		}
		
		public bool isSocketServer()
		{
			return socketServer;
		}
		
		public void  setSocketServer(bool socketServer)
		{
			this.socketServer = socketServer;
		}
		
		public bool isTcpNoDelay()
		{
			return tcpNoDelay;
		}
		
		public void  setTcpNoDelay(bool tcpNoDelay)
		{
			this.tcpNoDelay = tcpNoDelay;
		}
		
	    public bool isIgnoreDisconnect()
	    {
	        return ignoreDisconnect;
	    }
	    
	    public void  setIgnoreDisconnect(bool ignoreDisconnect)
		{
	        this.ignoreDisconnect = ignoreDisconnect;
		}
		
		private class SocketThread:StoppableThread
		{
			private void  InitBlock()
			{
				// One 1024-byte buffer is reused by every receive; each chunk is handed to
				// listeners before the next BeginReceive is issued on it.
				buffer = new byte[1024];
			}
			
			private DeviceSocket deviceSocket;
			
			private string logCategory;
			private string senderID;
			private IAsyncResult beginAcceptResultIPv4;
			private IAsyncResult beginAcceptResultIPv6;
			private IAsyncResult beginReadResult;
			private Socket serverSocketIPv4;
			private Socket serverSocketIPv6;
			private Socket clientSocket;
			/// <summary>
			/// Holds the wait handles of the pending accepts and the pending receive. WaitAny
			/// returns an index into this list, so entries are replaced in place to keep their
			/// positions.
			/// </summary>
			private List<WaitHandle> selector;
			/// <summary>
			/// Counts consecutive failed connect attempts since the last warning.
			/// </summary>
			private int count;
			private byte[] buffer;

            public SocketThread(DeviceSocket deviceSocket, string senderID)
			{
				InitBlock();
				this.deviceSocket = deviceSocket;
				this.senderID = senderID;
			}
			
            protected override void onStart()
			{
				if (senderID != null)
				{
					log4net.MDC.Set("senderid", senderID);
				}
				logger.Debug("Socket connection Thread started ");
				logCategory = deviceSocket.id + " RECV:";
				count = 0;
			}
			
            protected override void repeatUntilStop()
			{
				// Created lazily on the first pass and kept across passes, so pending handles
				// survive from one pass to the next.
				if (selector == null)
				{
					selector = new List<WaitHandle>(2);
				}
				
				// In client mode this reconnects whenever there is no client socket, for example
				// after closeClientSocket has set it to null.
				if (!deviceSocket.socketServer && clientSocket == null)
				{
					Exception socketException = null;
					try
					{
						logger.Info("Trying to establish socket connection to host '" + deviceSocket.hostAddress + "' on port " + deviceSocket.port);
						
						// The lookup can return several IPv4 and IPv6 addresses; they are tried in
						// order and the first successful Connect ends the loop.
						var past = Dns.GetHostAddresses(deviceSocket.hostAddress);
						Socket socket = null;
						foreach( var ipa in past)
						{
							try {
								socket = new Socket(ipa.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
								var ipEndPoint = new IPEndPoint(ipa, deviceSocket.port);
								socket.Connect(ipEndPoint);
								setSocketOptions(socket);
								//we have a socket and do not expect it to get any better
								break;
							} catch(Exception e)
							{
								// close the socket if it was created
								if (socket != null)
								{
									socket.Close();
								}
								// A failure caused by a stop request ends this pass without
								// logging or sleeping.
								if(stopRequested)
								{
									return;
								}
								socketException = e;
							}
						}
						
						// socket holds the last one created; a socket whose Connect failed was
						// closed above.
						if(socket.Connected)
						{							
							clientSocket = socket;
							count = 0;
							logger.Info("Socket-connection established to host " + deviceSocket.hostAddress + " on port " + deviceSocket.port);
							deviceSocket.callListenersOnConnect();
							
							//We only care about one host from now on, so stop dns lookups
							beginReadResult = clientSocket.BeginReceive(buffer, 0, buffer.Length , 0, null, null);
							// The receive handle is the only entry the selector has in client
							// mode, so WaitAny wakes on incoming data or on a read error.
							selector.Add(beginReadResult.AsyncWaitHandle);
						}
					}
					catch (Exception e)
					{
						// DNS failures and any other error outside the per-address attempts end up
						// here.
						clientSocket = null;
						socketException = e;
					}
					
					if (clientSocket == null)
					{
						// don't display errors if stop was requested
						if (!stopRequested)
						{
							logger.Debug("Socket connection failed: " + socketException.Message);

							// Example: at about one attempt per second, the 301st consecutive
							// failure pushes count to 301 and logs the warning, and count then
							// starts again from 0.
							if (++count > 300)
							{
								logger.Warn("Still could not establish socket connection to host '" + deviceSocket.hostAddress + "' on port " + deviceSocket.port);

								count = 0;
							}
							// Returning ends this pass; the connect is tried again only when
							// repeatUntilStop is next entered.
							Thread.Sleep(1000);
						}
						return;
					}
				}

                // The listeners are created once and rebuilt only after a failure has set
                // serverSocketIPv4 back to null.
                if (deviceSocket.socketServer && serverSocketIPv4 == null)
				{
					try
					{
                        logger.Debug("Creating IPv4 server socket on port " + deviceSocket.port);
						serverSocketIPv4 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        serverSocketIPv4.Bind(new IPEndPoint(System.Net.IPAddress.Any, deviceSocket.port));
						serverSocketIPv4.Listen(10);
						// No callback is given; completion is noticed only through this wait
						// handle in WaitAny.
						beginAcceptResultIPv4 = serverSocketIPv4.BeginAccept(null, null);
						selector.Add(beginAcceptResultIPv4.AsyncWaitHandle);

                        if (Socket.OSSupportsIPv6)
                        {
                            logger.Debug("Creating IPv6 server socket on port " + deviceSocket.port);
						    serverSocketIPv6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
						    // IPv6 only, as on Windows: a dual-stack socket (Linux' default) clashes with the IPv4 one on the port.
						    serverSocketIPv6.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                            serverSocketIPv6.Bind(new IPEndPoint(System.Net.IPAddress.IPv6Any, deviceSocket.port));
						    serverSocketIPv6.Listen(10);
						    beginAcceptResultIPv6 = serverSocketIPv6.BeginAccept(null, null);
						    selector.Add(beginAcceptResultIPv6.AsyncWaitHandle);                        
                        }
					}
					catch (ThreadInterruptedException)
					{
						return ;
					}
					catch (Exception e)
					{
						if (!stopRequested)
						{
							logger.Error(new LocalizedErrorMessage("AU-DS-E002", "Could not create server socket: {0}", e.Message));
							// A failure in either address family closes both listeners, so the
							// next attempt rebuilds them together.
							if (serverSocketIPv4 != null)
							{
								serverSocketIPv4.Close();
							    serverSocketIPv4 = null;
								if (beginAcceptResultIPv4 != null)
								{
									selector.Remove(beginAcceptResultIPv4.AsyncWaitHandle);
									beginAcceptResultIPv4 = null;
								}
							}
                            if (serverSocketIPv6 != null)
                            {
                                serverSocketIPv6.Close();
                                serverSocketIPv6 = null;
                            }
						}
					}
                    // Example: if binding the port fails, the pass sleeps 10 seconds and returns,
                    // and the next entry retries both listeners.
                    if (serverSocketIPv4 == null)
                    {
                        logger.Info("Waiting 10 seconds before trying a reconnect");
                        Thread.Sleep(10000);
                        return;
                    }
				}
				
				// at this point either a client socket is created, or a server socket is listening
				
				int index;
				
				WaitHandle waitable;
				// Blocks until one pending accept or receive completes. ToArray keeps the list
				// order, so index also addresses selector.
				index = WaitHandle.WaitAny( selector.ToArray() );
				waitable = selector[index];
				// check if an incoming request arrived
				if (beginAcceptResultIPv4 != null && beginAcceptResultIPv4.AsyncWaitHandle == waitable)
				{
					// close the current client socket if we have a new client connection request
					if (clientSocket != null)
					{
                        logger.Warn("closing current client due to new connection request");
						// The old client is replaced without a disconnect notification; listeners
						// only hear about the new connect below.
						clientSocket.Close();

                        // Removes the old client's pending receive so WaitAny no longer waits on
                        // it.
                        selector.Remove(beginReadResult.AsyncWaitHandle);
					}
					
					// accept the incoming connection
					Socket socket = serverSocketIPv4.EndAccept(beginAcceptResultIPv4);
					setSocketOptions(socket);
					clientSocket = socket;
					logger.Info("Server Socket on port " + deviceSocket.port + " accepted incoming connection from " + clientSocket.RemoteEndPoint.ToString());
					
					// set server socket to continue listening for the next invocation
					beginAcceptResultIPv4 = serverSocketIPv4.BeginAccept(null, serverSocketIPv4);
					// The new accept handle takes the slot of the completed one, so the other
					// entries keep their positions.
					selector[index] = beginAcceptResultIPv4.AsyncWaitHandle;
					
					// set client socket to read
					beginReadResult = clientSocket.BeginReceive(buffer, 0, buffer.Length , 0, null, null);
					// The receive handle is appended, so a server-mode selector holds the accept
					// handles followed by at most one read.
					selector.Add(beginReadResult.AsyncWaitHandle);
					
					deviceSocket.callListenersOnConnect();
				}
				else if (beginAcceptResultIPv6 != null && beginAcceptResultIPv6.AsyncWaitHandle == waitable)
				{
					// close the current client socket if we have a new client connection request
					if (clientSocket != null)
					{
                        logger.Warn("closing current client due to new connection request");
						clientSocket.Close();

						selector.Remove(beginReadResult.AsyncWaitHandle);
					}
					
					// accept the incoming connection
					Socket socket = serverSocketIPv6.EndAccept(beginAcceptResultIPv6);
					setSocketOptions(socket);
					clientSocket = socket;
					logger.Info("Server Socket on port " + deviceSocket.port + " accepted incoming connection from " + clientSocket.RemoteEndPoint.ToString());
					
					// set server socket to continue listening for the next invocation
					beginAcceptResultIPv6 = serverSocketIPv6.BeginAccept(null, serverSocketIPv6);
					selector[index] = beginAcceptResultIPv6.AsyncWaitHandle;
					
					// set client socket to read
					beginReadResult = clientSocket.BeginReceive(buffer, 0, buffer.Length , 0, null, null);
					selector.Add(beginReadResult.AsyncWaitHandle);
					
					// Same steps as the IPv4 branch, applied to the IPv6 listener.
					deviceSocket.callListenersOnConnect();
				}
				else if (beginReadResult != null && beginReadResult.AsyncWaitHandle == waitable)
				{
					// EndReceive returns the number of bytes read; 0 means the peer has closed the
					// stream.
					int packet_len = clientSocket.EndReceive(beginReadResult);
					if (packet_len == 0)
					{
						// Throwing sends an orderly close down the same error path as a failed
						// read.
						throw new Exception("Socket stream ended");
					}
					
				    
					logger.Info(InlineLogMessage.create(logCategory, Chars.ToString(buffer, 0, packet_len-1)));

					// Bytes go to listeners one by one and in order; a 3-byte packet produces
					// three calls.
					for(int j = 0; j < packet_len; ++j)
					{
						deviceSocket.callListenersOnReceiveData(buffer[j]);
					}
					
					beginReadResult = clientSocket.BeginReceive(buffer, 0, buffer.Length , 0, null, null);
					// The next read reuses the same selector slot as the one that completed.
					selector[index] = beginReadResult.AsyncWaitHandle;
				}
			}
			
			/// <summary>
			/// Listeners get a disconnect callback only when a socket was actually open; the
			/// pending read handle is always removed from the selector.
			/// </summary>
			private void  closeClientSocket()
			{
				if (clientSocket != null)
				{
					clientSocket.Close();
					deviceSocket.callListenersOnDisconnect();
				}
				clientSocket = null;
				if (beginReadResult != null)
				{
					selector.Remove(beginReadResult.AsyncWaitHandle);
				}
			}
			
			/// <summary>
			/// Applied both to sockets connected outward and to accepted ones.
			/// </summary>
			private void  setSocketOptions(Socket socket)
			{
				// use keep-alive if a value for it is specified in the configuration
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, deviceSocket.keepAlive);
                // Example: KeepAlive 30 passes a time of 30000 and an interval of 1000 to
                // SetKeepAlive.
                if (deviceSocket.keepAlive > 0)
                {
                    SocketExtensions.SetKeepAlive(socket, (ulong)deviceSocket.keepAlive * 1000, 1000);
                }

                // use NoDelay if wanted
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, deviceSocket.tcpNoDelay ? 1 : 0);
			}
			
			/// <summary>
			/// In normal operation the open client is closed, which notifies listeners, and the
			/// error is logged at Error level, or at Info when ignoreDisconnect is set. During a
			/// stop only an Info line is written.
			/// </summary>
			protected override void onException(Exception e)
			{
				if (!stopRequested)
				{
					if (clientSocket != null)
					{
						closeClientSocket();
					}
					LocalizedErrorMessage message = new LocalizedErrorMessage("AU-DS-E001", "Socket connection closed unexpectedly: {0}", e.Message);
				    
					if (!deviceSocket.ignoreDisconnect) 
					{
						logger.Error(message);
					} 
					else 
					{
						logger.Info(message);
					}
					return ;
				}
				logger.Info("Stopping. Closed socket on port " + deviceSocket.port);
			}
			
            protected override void onStop()
			{
			}
			
			/// <summary>
			/// Runs on the caller's thread, not the socket thread; with no connected client nothing
			/// is sent and nothing is reported.
			/// </summary>
			public void sendData(byte[] data)
			{
				try
				{
					if (clientSocket != null && clientSocket.Connected)
					{
						logger.Info(InlineLogMessage.create(deviceSocket.id + " SEND:", Chars.ToString(data)));
						clientSocket.Send(data);
					}
				}
				catch (Exception e)
				{
					// A failed send closes the client, which notifies listeners; the exception is
					// then rethrown to the caller.
					closeClientSocket();
					throw e;
				}
			}
			
			public override void  requestStop()
			{
				// The flag is set first so that errors caused by closing the sockets below are
				// treated as part of the stop, not as failures.
				stopRequested = true;
				if (clientSocket != null)
				{
					closeClientSocket();
				}
				if (serverSocketIPv4 != null)
				{
					serverSocketIPv4.Close();
					serverSocketIPv4 = null;
				}
                if (serverSocketIPv6 != null)
                {
                    serverSocketIPv6.Close();
                    serverSocketIPv6 = null;
                }
				// Closing the sockets wakes WaitAny. Mono aborts the process when Thread.Interrupt hits a
				// thread waiting in WaitAny, so the thread gets time to leave it before it is interrupted.
				Join(2000);
				base.requestStop();
			}
		}
	}

    /// <summary>
    /// Packs keep-alive settings into the 12-byte layout of the native tcp_keepalive structure and
    /// applies them through IOControl.
    /// </summary>
    public static class SocketExtensions
    {
        const int BytesPerLong = 4; // 32 / 8
        const int BitsPerByte = 8;

        public static void SetKeepAlive(Socket socket, ulong time, ulong interval)
        {
            /* the native structure
            struct tcp_keepalive {
            ULONG onoff;
            ULONG keepalivetime;
            ULONG keepaliveinterval;
            };
            */

            // marshal the equivalent of the native structure into a byte array
            var items = new ulong[] { (ulong)(time == 0 || interval == 0 ? 0 : 1), time, interval };
            // Three 4-byte fields make 12 bytes. The first field is 0 when either time or interval
            // is 0, and 1 otherwise.
            var inOptionValues = new byte[BytesPerLong * items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Each value is stored little-endian, keeping only its low 32 bits. Example: time
                // 30000 is 0x7530, which gives the bytes 30 75 00 00.
                inOptionValues[(i * BytesPerLong) + 3] = (byte)((items[i] >> ((BytesPerLong - 1) * BitsPerByte)) & 0xff);
                inOptionValues[(i * BytesPerLong) + 2] = (byte)((items[i] >> ((BytesPerLong - 2) * BitsPerByte)) & 0xff);
                inOptionValues[(i * BytesPerLong) + 1] = (byte)((items[i] >> ((BytesPerLong - 3) * BitsPerByte)) & 0xff);
                inOptionValues[(i * BytesPerLong) + 0] = (byte)((items[i] >> ((BytesPerLong - 4) * BitsPerByte)) & 0xff);
            }

            // call WSAIoctl via IOControl
            var outOptionValue = BitConverter.GetBytes(0);
            // Applies the packed structure; the 4-byte output buffer only receives the call's
            // result.
            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, outOptionValue);
        }
    }
}
