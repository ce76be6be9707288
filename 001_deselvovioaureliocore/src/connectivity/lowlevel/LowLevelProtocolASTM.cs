/*
 * Runs the ASTM low-level link protocol for a device on its own thread. A nested state machine
 * waits on the event sink. It answers an incoming <ENQ> by receiving framed data, and it turns a
 * pending record into <ENQ>, numbered frames and a closing <EOT>. The outer class holds the
 * settings the thread reads as it runs: timeouts, delays, frame length, ETB mode, and checksum and
 * frame-number handling, exposed as getter and setter pairs mirrored by properties. Received text
 * goes up through processReceivedRecord, and send outcomes go out through reportRecordStatus.
 */
using System;
using System.Text;
using System.Threading;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.connectivity.lowlevel;
using de.selvovio.aurelio.core.connectivity.highlevel;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	public class LowLevelProtocolASTM: BaseLowLevelProtocol
	{
		protected LowLevelThread lowLevelThread;
		
		/// <summary>
		/// Indexed by (int) AstmState for debug logging, so its eleven entries must stay in the
		/// same order as the enum's eleven members.
		/// </summary>
		private static readonly string[] AstmStateDescription = new string[] { "idle", "data to send", "waiting", "next frame setup", "frame ready", "Wait for <ACK>", "wait STX,EOT", "wait framecounter", "wait frameno. delimiter", "wait ETX,ETB", "wait checksum" };

		
		/// <summary> 
		/// State of the ASTM state machine
		/// </summary>
		private enum AstmState
		{
			IDLE,
			DATA_TO_SEND,
			WAITING,
			NEXT_FRAME_SETUP,
			FRAME_READY,
			WAIT_ACK,
			WAIT_STX_EOT,
			WAIT_FRAMECOUNTER,
			WAIT_FRAMENODELIM,
			WAIT_ETX_ETB,
			WAIT_CHECKSUM,
			
		}

		/// <summary>
		/// Chooses when a frame ends in &lt;ETB&gt; rather than &lt;ETX&gt;: WRAP_ONLY only when a
		/// record is split across frames, ALL_BUT_LAST for every frame except the message's final
		/// one, NEVER always &lt;ETX&gt;.
		/// </summary>
		public enum EtbMode: int
		{
			WRAP_ONLY,
			ALL_BUT_LAST,
			NEVER
		}
		
		/// <summary>
		/// When set, record-ending &lt;CR&gt;s are left out of sent frames and put back by the
		/// receiver after frames, so frame endings carry the record boundaries.
		/// </summary>
		private bool implicitFrameDelim = false;
		/// <summary>
		/// Sent right after the frame digit and counted in the checksum; an empty string makes the
		/// receiver skip the WAIT_FRAMENODELIM step.
		/// </summary>
		private string frameNoDelim = ""; 			// String with characters to be used as delimiter between frameNo and text
		private EtbMode useETB = EtbMode.WRAP_ONLY;
		/// <summary>
		/// In non-compact mode this is an upper bound on text bytes per frame, since a frame may
		/// end early at a &lt;CR&gt;; the send buffer reserves ten more bytes for framing.
		/// </summary>
		private int frameLength = 240;				// Length of a fixed length ASTM frame
		private int sendTimer = 30000;				// No of milliseconds to be used for send and receive timeouts
		private int receiveTimer = 30000;			// No of milliseconds to be used for send and receive timeouts
		private int delayAck;						// No of milliseconds to delay sending an ACK
		private int delayENQ;						// No of milliseconds to delay sending an ENQ
		private int delayEOT;						// No of milliseconds to delay sending an EOT
		/// <summary>
		/// A frame is sent once plus up to this many retries: with 3, the fourth failure of one
		/// frame sends &lt;EOT&gt; and reports SEND_FAILED.
		/// </summary>
		private int maxRetryCount = 3;
		private bool ignoreFrameNo;					// Should frame numbering be ignored?
		private bool useEOTonTimeout = false;		// Should an EOT be sent if an ENQ response timeout happens?
		private bool ignoreChecksum;				// Indicates whether a checksum should be ignored
		private bool compactASTM = false;			// Do not use <CR> between frames 
		/// <summary>
		/// When true, an &lt;ENQ&gt; received while waiting for the answer to our own &lt;ENQ&gt;
		/// makes this side give up sending and receive at once, instead of backing off.
		/// </summary>
		private bool ackContention = false;			

		public LowLevelProtocolASTM(LowLevelHandler lowLevelHandler, Device device) : base(lowLevelHandler, device)
		{
		}
		

		public LowLevelProtocolASTM() : base()
		{
		}

		
		/// <summary>
		/// Writes one control character after sleeping for the delay that matches its kind;
		/// &lt;ACK&gt; and &lt;NAK&gt; share delayAck, and any other character is sent at once.
		/// Whole frames bypass this method and get no delay.
		/// </summary>
		private void  sendData(char c)
		{
			if ((c == Chars.ACK || c == Chars.NAK) && delayAck > 0)
			{
				
				System.Threading.Thread.Sleep(delayAck);
			}
			else if ((c == Chars.EOT) && delayEOT > 0)
			{
				
				System.Threading.Thread.Sleep(delayEOT);
			}
			else if ((c == Chars.ENQ) && delayENQ > 0)
			{
				
				System.Threading.Thread.Sleep(delayENQ);
			}
			
			device.sendData((byte) c);
		}
		
		/// <summary>
		/// Starts the device, then creates and starts the state-machine thread named after
		/// senderID; onStart also puts senderID into the thread's log context.
		/// </summary>
		public override void  startLowLevelProtocol(String senderID)
		{
			device.startDevice(senderID);
			lowLevelThread = new LowLevelThread(this, senderID);
			lowLevelThread.setName("LowLevelASTM " + senderID);
			lowLevelThread.Start();
		}
		
		
		/// <summary>
		/// Call only after startLowLevelProtocol and once per start, because lowLevelThread is null
		/// otherwise. It stops the device and waits on the event sink before asking the thread to
		/// stop.
		/// </summary>
		public override void  stopLowLevelProtocol()
		{
			device.stopDevice();
			eventSink.waitUntilEmpty();
			lowLevelThread.requestStop();
			lowLevelThread = null;
		}
		
		public void  setSendTimer(int sendTimer)
		{
			this.sendTimer = sendTimer;
		}
		
		public void  setReceiveTimer(int receiveTimer)
		{
			this.receiveTimer = receiveTimer;
		}
		
		
		public System.String getFrameNoDelim()
		{
			return frameNoDelim;
		}
		
		public void  setFrameNoDelim(System.String frameNoDelim)
		{
			this.frameNoDelim = frameNoDelim;
		}
		
		public EtbMode getUseETB()
		{
			return this.useETB;
		}
		
		public void setUseETB(EtbMode useETB)
		{
			this.useETB = useETB;
		}
		
		public int getFrameLength()
		{
			return this.frameLength;
		}
		
		public void  setFrameLength(int frameLength)
		{
			this.frameLength = frameLength;
		}
		
		public int getDelayACK()
		{
			return this.delayAck;
		}
		
		public void  setDelayACK(int delayAck)
		{
			this.delayAck = delayAck;
		}
		
		public int getDelayENQ()
		{
			return this.delayENQ;
		}
		
		public void  setDelayENQ(int delayENQ)
		{
			this.delayENQ = delayENQ;
		}
		
		public int getDelayEOT()
		{
			return this.delayEOT;
		}
		
		public void  setDelayEOT(int delayEOT)
		{
			this.delayEOT = delayEOT;
		}
		
		public int getMaxRetryCount()
		{
			return this.maxRetryCount;
		}
		
		public void  setMaxRetryCount(int maxRetryCount)
		{
			this.maxRetryCount = maxRetryCount;
		}
		
		public bool isIgnoreFrameNo()
		{
			return this.ignoreFrameNo;
		}
		
		public void  setIgnoreFrameNo(bool ignoreFrameNo)
		{
			this.ignoreFrameNo = ignoreFrameNo;
		}
		
		public bool isUseEOTonTimeout()
		{
			return this.useEOTonTimeout;
		}
		
		public void  setUseEOTonTimeout(bool useEOTonTimeout)
		{
			this.useEOTonTimeout = useEOTonTimeout;
		}
		
		public bool isIgnoreChecksum()
		{
			return ignoreChecksum;
		}
		
		public void  setIgnoreChecksum(bool ignoreCheck)
		{
			this.ignoreChecksum = ignoreCheck;
		}
		
		public bool isCompactASTM()
		{
			return compactASTM;
		}
		
		public void  setCompactASTM(bool compactASTM)
		{
			this.compactASTM = compactASTM;
		}
		
		public bool isAckContention()
		{
			return ackContention;
		}
		
		public void  setAckContention(bool ackContention)
		{
			this.ackContention = ackContention;
		}

		public int getSendTimer()
		{
			return sendTimer;
		}
		
		public int getReceiveTimer()
		{
			return receiveTimer;
		}
		
		public bool getImplicitFrameDelim()
		{
			return implicitFrameDelim;
		}

		public void setImplicitFrameDelim(bool implicitFrameDelim)
		{
			this.implicitFrameDelim = implicitFrameDelim;
		}

		/// <summary>
		/// These properties wrap the getter and setter pairs above, so both forms read and write
		/// the same fields.
		/// </summary>
		public int DelayACK
		{
			get { return getDelayACK(); }
			set { setDelayACK(value); }
		}
		public int DelayENQ
		{
			get { return getDelayENQ(); }
			set { setDelayENQ(value); }
		}
		public int DelayEOT
		{
			get { return getDelayEOT(); }
			set { setDelayEOT(value); }
		}
		public int FrameLength
		{
			get { return getFrameLength(); }
			set { setFrameLength(value); }
		}
		public string FrameNoDelim
		{
			get { return getFrameNoDelim(); }
			set { setFrameNoDelim(value); }
		}
		public bool IsAckContention
		{
			get { return isAckContention(); }
			set { setAckContention(value); }
		}
		public bool IsCompactASTM
		{
			get { return isCompactASTM(); }
			set { setCompactASTM(value); }
		}
		public bool IsIgnoreChecksum
		{
			get { return isIgnoreChecksum(); }
			set { setIgnoreChecksum(value); }
		}
		public bool IsIgnoreFrameNo
		{
			get { return isIgnoreFrameNo(); }
			set { setIgnoreFrameNo(value); }
		}
		public bool IsImplicitFrameDelim
		{
			get { return getImplicitFrameDelim(); }
			set { setImplicitFrameDelim(value); }
		}
		public bool IsUseEOTonTimeout
		{
			get { return isUseEOTonTimeout(); }
			set { setUseEOTonTimeout(value); }
		}
		public int MaxRetryCount
		{
			get { return getMaxRetryCount(); }
			set { setMaxRetryCount(value); }
		}
		public int ReceiveTimer
		{
			get { return getReceiveTimer(); }
			set { setReceiveTimer(value); }
		}
		public int SendTimer
		{
			get { return getSendTimer(); }
			set { setSendTimer(value); }
		}
		public EtbMode UseETB
		{
			get { return getUseETB(); }
			set { setUseETB(value); }
		}
		#region Nested type: LowLevelThread

		/// <summary>
		/// In this thread, state only ever takes IDLE, DATA_TO_SEND or WAITING; sendMessage and
		/// receiveMessage keep their frame-level states in local variables until they return.
		/// </summary>
		protected class LowLevelThread : StoppableThread
		{
			private LowLevelProtocolASTM lowLevelProtocolASTM;
			private string senderID;
			private AstmState state;
			/// <summary>
			/// Starts out different from state, which defaults to IDLE, so the first step logs the
			/// IDLE state.
			/// </summary>
			private AstmState previousState = AstmState.DATA_TO_SEND;
			private int c;
			private Event _event_;
			/// <summary>
			/// The record taken for the current send session; IDLE clears it, and onException uses
			/// it to report SEND_FAILED.
			/// </summary>
			private Record currentRecordToSend;
			
			public LowLevelThread(LowLevelProtocolASTM lowLevelProtocolASTM, String senderID)
			{
				this.lowLevelProtocolASTM = lowLevelProtocolASTM;
				this.senderID = senderID;
			}

			/// <summary>
			/// An exception escaping a step fails the record in flight, if there is one, and drops
			/// back to IDLE so the next step waits for fresh events.
			/// </summary>
			protected override void onException(Exception e)
			{
				logger.Error(new LocalizedErrorMessage("AU-AS-E001", "Caught unexcpeted Exception: {0}", e));
				
				if (currentRecordToSend != null)
				{
					lowLevelProtocolASTM.getLowLevelHandler().reportRecordStatus(currentRecordToSend, RecordStatus.SEND_FAILED);
					currentRecordToSend = null;
				}
				state = AstmState.IDLE;
			}
			
			protected override void onStart()
			{
				if (senderID != null)
				{
					MDC.Set("senderid", senderID);
				}
				logger.Info("Low level protocol ASTM started");
			}
			
			protected override void onStop()
			{
				state = AstmState.IDLE;
				logger.Info("Low level protocol ASTM stopped");
			}
			
			/// <summary>
			/// Performs one step of the outer machine per call. Example: a pending record moves
			/// from IDLE to DATA_TO_SEND (taking the record), then to WAITING after &lt;ENQ&gt; is
			/// sent, then through sendMessage on &lt;ACK&gt;, and back to IDLE.
			/// </summary>
			protected override void repeatUntilStop()
			{
				if (state != previousState)
				{
					if (logger.IsDebugEnabled)
					{
						logger.Debug("ASTM state machine is now in state '" + AstmStateDescription[(int) state] + "'");
					}
					previousState = state;
				}
				
				switch (state)
				{
					case AstmState.IDLE: 
						currentRecordToSend = null;
						// Waits up to 60 seconds; a timeout only logs a debug liveness message,
						// and the next step waits again.
						_event_ = lowLevelProtocolASTM.eventSink.waitForSendOrReceiveEvent(60000);
						switch (_event_)
						{
							case Event.RECV_DATA: 
								c = lowLevelProtocolASTM.eventSink.getData();
								// Only <ENQ> starts a receive session from idle; any other byte is
								// logged and dropped.
								if (c == Chars.ENQ)
								{
									receiveMessage();
								}
								else
								{
									logger.Error(new LocalizedErrorMessage("AU-AS-E002", "Ignoring received character {0}", Chars.ToString(c)));
								}
								break;
							
							case Event.DATA_TO_SEND: 
								// The record is fetched here, before <ENQ> is sent, and kept until
								// the session ends.
								currentRecordToSend = lowLevelProtocolASTM.getRecordToSend();
								state = AstmState.DATA_TO_SEND;
								break;
							
							case Event.CONNECT: 
								lowLevelProtocolASTM.onConnect();
								break;
							
							case Event.DISCONNECT: 
								lowLevelProtocolASTM.onDisconnect();
								break;
							
							case Event.TIMEOUT: 
								if (logger.IsDebugEnabled)
								{
									logger.Debug("LowLevelProtocolASTM is alive");
								}
								break;
							
							default: 
								break;
						}
						
						break;
					
					case AstmState.DATA_TO_SEND: 
						lowLevelProtocolASTM.sendData(Chars.ENQ);
						state = AstmState.WAITING;
						break;
					
					case AstmState.WAITING: 
						// Waits sendTimer milliseconds for the peer's reply to our <ENQ>.
						_event_ = lowLevelProtocolASTM.eventSink.waitForReceiveEvent(lowLevelProtocolASTM.sendTimer);
						switch (_event_)
						{
							case Event.RECV_DATA: 
								c = lowLevelProtocolASTM.eventSink.getData();
								if (c == Chars.ACK)
								{
									sendMessage();
									state = AstmState.IDLE;
								}
								else if (c == Chars.ENQ && lowLevelProtocolASTM.ackContention)
								{
									// Ouch - looks like both devices try to be master. Ignore our own attempt and let the other one win
									receiveMessage();
									state = AstmState.IDLE;
								}
								else if (c == Chars.ENQ || c == Chars.NAK)
								{
									// Resolve contention. Wait a little bit longer to give other side a chance to win
									
									bool talkingToHost = lowLevelProtocolASTM.lowLevelHandler.getMode() == Mode.TALKING_TO_HOST;
									
									// First try to be master, or be a passive slave if there was no initial contention.
									// In this case wait just for a short period of time before switching to slave 
									// to detect possible contention being still outstanding. If no timeout occurs 
									// just give the other side a chance to talk first.
									// 
									// If there still was contention wait for another long period of time to give
									// the other system a change to send its <ENQ>
									
									int waitPeriod = talkingToHost ? 1000 : 20000;
									
									if (logger.IsDebugEnabled)
									{
										logger.Info("Contention detected. Waiting for " + waitPeriod + " milliseconds before sending next <ENQ>");
									}
									
									// Example: when talking to a host this side waits 1 second,
									// otherwise 20 seconds. An <ENQ> in that window is received,
									// and a connect or disconnect is handled; in every case the
									// machine then returns to IDLE without sending the fetched
									// record in this session.
									_event_ = lowLevelProtocolASTM.eventSink.waitForReceiveEvent(waitPeriod);
									if (_event_ == Event.RECV_DATA)
									{
										c = lowLevelProtocolASTM.eventSink.getData();
										if (c == Chars.ENQ)
										{
											receiveMessage();
										}
										else
										{
											logger.Error(new LocalizedErrorMessage("AU-AS-E003", "Ignoring received character {0}", Chars.ToString(c)));
										}
									}
									else if (_event_ == Event.CONNECT)
									{
										lowLevelProtocolASTM.onConnect();
									}
									else if (_event_ == Event.DISCONNECT)
									{
										lowLevelProtocolASTM.onDisconnect();
									}
									state = AstmState.IDLE;
								}
								break;
							
							case Event.TIMEOUT: 
								logger.Error(new LocalizedErrorMessage("AU-AS-E015", "Timeout while waiting for answer to <ENQ>"));
								// On a timeout it optionally sends <EOT> to close the attempt,
								// then returns to IDLE.
								if (lowLevelProtocolASTM.useEOTonTimeout)
								{
									lowLevelProtocolASTM.sendData(Chars.EOT);
								}
								state = AstmState.IDLE;
								break;
								
							case Event.DISCONNECT:
								// A disconnect before <ACK> fails the fetched record, and only
								// then is the disconnect handled.
								lowLevelProtocolASTM.getLowLevelHandler().reportRecordStatus(currentRecordToSend, RecordStatus.SEND_FAILED);
								lowLevelProtocolASTM.onDisconnect();
								state = AstmState.IDLE;
								break;
								
							case Event.CONNECT:
								lowLevelProtocolASTM.onConnect();
								state = AstmState.IDLE;
								break;
								
							default:
								break;
						}
						break;
				}
			}
			
			/// <summary>
			/// Sends currentRecordToSend as numbered frames after the peer has acknowledged
			/// &lt;ENQ&gt;. The record text is encoded with the write charset and cut into frames,
			/// and each frame is resent until it is acknowledged or the retries run out. The
			/// session ends with &lt;EOT&gt;. The method returns on success, failure, connect,
			/// disconnect or a stop request.
			/// </summary>
			protected void  sendMessage()
			{
				AstmState newState = AstmState.NEXT_FRAME_SETUP;
				AstmState oldState = AstmState.IDLE;
				int c;
				
				Record record = currentRecordToSend;
				// A missing or empty record still closes the session that the <ACK> opened, by
				// sending <EOT>; no status is reported for it.
				if (record == null || record.getBuffer() == null || record.getBuffer().Equals(""))
				{
					logger.Error(new LocalizedErrorMessage("AU-AS-E004", "Internal error. getRecordToSend returned no or empty record"));
					lowLevelProtocolASTM.sendData(Chars.EOT);
					return ;
				}
				
				// inBuffer holds the whole encoded record and is consumed frame by frame.
				DynamicRingBuffer inBuffer = new DynamicRingBuffer(lowLevelProtocolASTM.device.getWriteCharset().GetBytes(record.getBuffer()));
				DynamicRingBuffer outBuffer = new DynamicRingBuffer(lowLevelProtocolASTM.frameLength + 10, 100);
				// Allocate spare space for STX,ETX,ETB,Checksum,CR,LF,...
				
				int frameno = 1;
				// Counts resends of the current frame and is reset whenever a frame is
				// acknowledged.
				int retryCount = 0;
				while (!stopRequested)
				{
					if (newState != oldState)
					{
						if (logger.IsDebugEnabled)
						{
							logger.Debug("ASTM state machine is now in state '" + AstmStateDescription[(int) newState] + "'");
						}
						oldState = newState;
					}
					switch (newState)
					{
						case AstmState.NEXT_FRAME_SETUP: 
							// An empty input buffer means every frame was acknowledged; <EOT> ends
							// the session and the record is reported as sent.
							if (inBuffer.available() == 0)
							{
								// No data left - transmission successfully completed
								lowLevelProtocolASTM.sendData(Chars.EOT);
								lowLevelProtocolASTM.getLowLevelHandler().reportRecordStatus(record, RecordStatus.SEND_SUCCESSFUL);
								return ;
							}
							else
							{
								bool partialFrame = false;
								outBuffer.clear();
								// Frame layout is <STX>, one frame digit, frameNoDelim, text,
								// <ETB> or <ETX>, two hex checksum characters, then <CR><LF>;
								// frame 1 with an empty delimiter starts with <STX>'1'.
								outBuffer.write((byte) Chars.STX);
								// Frame header
								outBuffer.write((byte) (frameno + Chars.ZERO));
								outBuffer.write(lowLevelProtocolASTM.getDevice().getWriteCharset().GetBytes(lowLevelProtocolASTM.frameNoDelim));
								// Frame text (not crossing frame boundary)
								int frameLength = lowLevelProtocolASTM.frameLength;
								var chars = new byte[]{};
								if (lowLevelProtocolASTM.compactASTM)
								{
									// Frame must have the correct length
									chars = inBuffer.read(frameLength);
								}
								else
								{
									// Frame may end at <CR> character
									chars = inBuffer.read(frameLength, (byte) Chars.CR);
									// A frame whose last byte is not <CR> holds only part of a
									// record, which continues in the next frame. Example: with
									// frameLength 240 and a 300-byte record that has no <CR>
									// before its end, the first frame carries 240 bytes and is
									// partial, and the second carries the remaining 60 and is
									// complete.
									if (chars[chars.Length - 1] != Chars.CR)
									{
										partialFrame = true;
									}
									// Implicit frame delim mode - if we have a CR in the buffer, it is an implicit frame delimiter
									if (lowLevelProtocolASTM.implicitFrameDelim && chars[chars.Length - 1] == Chars.CR)
									{
										// In implicit mode the CR that ends a record is not sent.
										// The receiving side puts a CR back after each frame ending
										// in ETX, or after every frame with useetb allbutlast (see
										// the WAIT_CHECKSUM step).
										byte[] charsNoDelim = new byte[chars.Length - 1];
										Array.Copy(chars, 0, charsNoDelim, 0, chars.Length - 1);
										chars = charsNoDelim;
									}
								}
								outBuffer.write(chars);
								
								// Computed after the read, so it is true when this frame takes the
								// last of the input.
								bool lastFrame = inBuffer.available() == 0;
								
								// <ETX> or <ETB> tag
								if (lowLevelProtocolASTM.useETB == EtbMode.WRAP_ONLY && partialFrame || lowLevelProtocolASTM.useETB == LowLevelProtocolASTM.EtbMode.ALL_BUT_LAST && !lastFrame)
								{
									// && binds tighter than ||, so <ETB> goes on a partial frame
									// in WRAP_ONLY mode or on any non-final frame in ALL_BUT_LAST
									// mode. NEVER, and compact frames in WRAP_ONLY (which are
									// never partial), always get <ETX>.
									outBuffer.write((byte) Chars.ETB);
								}
								else
								{
									outBuffer.write((byte) Chars.ETX);
								}
								// Checksum
								int calcChecksum = 0;
								// The checksum sums every byte after <STX> up to and including
								// <ETB> or <ETX>, so the frame digit and the delimiter count; only
								// its low 8 bits are encoded.
								byte[] frameDataBA = outBuffer.getByteArray();
								for (int i = 1; i < frameDataBA.Length; i++)
								{
									calcChecksum += frameDataBA[i];
								}
								outBuffer.write(lowLevelProtocolASTM.getDevice()
									.getWriteCharset().GetBytes(encodeChecksum(calcChecksum)));
								// <CR><LF>
								outBuffer.write((byte)Chars.CR);;
								outBuffer.write((byte) Chars.LF);
								
								newState = AstmState.FRAME_READY;
								break;
							}
						
						case AstmState.FRAME_READY: 
							// Checked before each transmission, so a frame goes out at most
							// maxRetryCount + 1 times before the session is aborted with <EOT>.
							if (retryCount > lowLevelProtocolASTM.maxRetryCount)
							{
								lowLevelProtocolASTM.sendData(Chars.EOT);
								logger.Error(new LocalizedErrorMessage("AU-AS-E006", "Retry-count exceeded - Buffer could not be transmitted. Switching back to idle"));
								lowLevelProtocolASTM.getLowLevelHandler().reportRecordStatus(record, RecordStatus.SEND_FAILED);
								return ;
							}
							
							// Send the frame
							lowLevelProtocolASTM.device.sendData(outBuffer.getByteArray());
							newState = AstmState.WAIT_ACK;
							break;
						
						case AstmState.WAIT_ACK: 
							Event evnt = lowLevelProtocolASTM.eventSink.waitForReceiveEvent(lowLevelProtocolASTM.sendTimer);
							switch (evnt)
							{
								case Event.RECV_DATA: 
									c = lowLevelProtocolASTM.eventSink.getData();
									// A received <EOT> is handled like <ACK>: the frame counts as
									// delivered and sending continues.
									if (c == Chars.ACK || c == Chars.EOT)
									{
										if (c == Chars.EOT)
										{
											logger.Warn("Received request to cancel sending.  Request ignored - continuing to send");
										}
										// Frame numbers run 1 to 7 and then wrap to 0: after frame
										// 7, (7 + 1) % 8 gives 0.
										frameno = (frameno + 1) % 8;
										retryCount = 0;
										newState = AstmState.NEXT_FRAME_SETUP;
									}
									else
									{
										// Any other reply, such as <NAK>, resends the same frame
										// bytes still held in outBuffer.
										retryCount++;
										newState = AstmState.FRAME_READY;
										logger.Error(new LocalizedErrorMessage("AU-AS-E007", "Expected <ACK> but received {0}. Resending frame (Retry #{1} of {2})", Chars.ToString(c), retryCount, lowLevelProtocolASTM.maxRetryCount));
									}
									break;
								
								// A connect event ends the session without reporting any status
								// for the record.
								case Event.CONNECT: 
									lowLevelProtocolASTM.onConnect();
									return ;
								
								case Event.DISCONNECT:
										lowLevelProtocolASTM.getLowLevelHandler().reportRecordStatus(record, RecordStatus.SEND_FAILED);
										lowLevelProtocolASTM.onDisconnect();
										return ;
								
								case Event.TIMEOUT: 
									retryCount++;
									newState = AstmState.FRAME_READY;
									logger.Error(new LocalizedErrorMessage("AU-AS-E008", "Timeout waiting for <ACK>. Resending frame (Retry #{0} of {1})", retryCount, lowLevelProtocolASTM.maxRetryCount));
									break;
								
								default: 
									break;
							}
							
							break;
					}
				}
			}
			
			/// <summary>
			/// Encodes the low byte of the sum as two uppercase hex digits, high nibble first.
			/// Example: a sum of 0x1A3 (419) keeps 0xA3 and yields "A3".
			/// </summary>
			private static String encodeChecksum(int checksum)
			{
				int lsb = (checksum & 0xF0) >> 4;
				int msb = checksum & 0x0F;
				return (lsb.ToString("X") + msb.ToString("X")).ToUpperInvariant();
			}

			/// <summary>
			/// Handles one incoming session after the peer's &lt;ENQ&gt;. It acknowledges the
			/// &lt;ENQ&gt;, parses frames byte by byte and appends the text of accepted frames to
			/// completeData, until &lt;EOT&gt; hands the collected text up as one Record. A
			/// timeout, connect, disconnect, out-of-sequence frame number or stop request ends the
			/// session without forwarding anything.
			/// </summary>
			private void  receiveMessage()
			{
				lowLevelProtocolASTM.sendData(Chars.ACK);
				AstmState newState = AstmState.WAIT_STX_EOT;
				AstmState oldState = AstmState.IDLE;
				byte c = 0;
				DynamicRingBuffer completeData = new DynamicRingBuffer();
				DynamicRingBuffer frameData = null;
				String checksum = "";
				bool ignoreFrame = false;
				bool intermediateFrame = false;
				
				int calcChecksum = 0;
				// Starts at 0, so the first frame is expected to carry number 1, matching the
				// sender.
				int lastReceivedFrameNo = 0;
				int frameNoDelimIndex = 0;
				
				while (!stopRequested)
				{
					if (newState != oldState)
					{
						logger.Debug("ASTM state machine is now in state '" + AstmStateDescription[(int) newState] + "'");
						oldState = newState;
					}
					
					// Each byte is awaited for up to receiveTimer milliseconds; a timeout abandons
					// the partial message.
					Event evnt = lowLevelProtocolASTM.eventSink.waitForReceiveEvent(lowLevelProtocolASTM.receiveTimer);
					
					switch (evnt)
					{
						case Event.CONNECT: 
							lowLevelProtocolASTM.onConnect();
							return ;
							
						case Event.DISCONNECT: 
							lowLevelProtocolASTM.onDisconnect();
							return ;
							
						case Event.TIMEOUT: 
							logger.Error(new LocalizedErrorMessage("AU-AS-E009", "Timeout waiting for data. Switching back to idle"));
							return ;
						
						case Event.RECV_DATA: 
							c = lowLevelProtocolASTM.eventSink.getData();
							break;
						
						default: 
							break;
					}
					
					// <EOT> is checked before the frame state, so it ends the session at any
					// point, even inside a frame, and forwards whatever frames were already
					// accepted.
					if (c == Chars.EOT)
					{
						// Forward received message to the high level protocol
						
						if (completeData.available() > 0)
						{
							// Only non-empty data becomes a Record, and its text is decoded with
							// the read charset.
							Record record = new Record();
							if (logger.IsDebugEnabled)
							{
								logger.Debug("Low level passing received buffer to connection ('" + completeData.ToString() + "')");
							}
							record.setBuffer(StringUtil.getString(completeData.getByteArray(),	lowLevelProtocolASTM.getDevice().getReadCharset()));
							lowLevelProtocolASTM.getLowLevelHandler().processReceivedRecord(record);
						}
						return ;
					}
					
					switch (newState)
					{
						case AstmState.WAIT_STX_EOT: 
							if (c != Chars.STX)
							{
								logger.Error(new LocalizedErrorMessage("AU-AS-E010", "Excpected <STX> but received {0}", Chars.ToString(c)));
							}
							// Skip stx or ignore unknown character
							newState = AstmState.WAIT_FRAMECOUNTER;
							// The checksum restarts with each frame and covers everything after
							// <STX>.
							calcChecksum = 0;
							break;
						
						case AstmState.WAIT_FRAMECOUNTER: 
							int rxFrameCount = (c - Chars.ZERO);
							calcChecksum += (c & 0xFF);
							// Accepts the next number in sequence, or any number when
							// ignoreFrameNo is set; after frame 7 the expected number is 0.
							if (lowLevelProtocolASTM.ignoreFrameNo || rxFrameCount == (lastReceivedFrameNo + 1) % 8)
							{
								ignoreFrame = false;
							}
							else if (rxFrameCount == lastReceivedFrameNo)
							{
								// This may happen in the case of double frame transmits due to contention or lost ACKs
								logger.Warn("ASTM: Ignoring repeated frame no. " + rxFrameCount);
								// A repeated frame is still checksummed and acknowledged, but its
								// text is not stored and the expected number does not advance.
								ignoreFrame = true;
							}
							else
							{
								logger.Error(new LocalizedErrorMessage("AU-AS-E011", "Frame-counter: expected {0} but received {1}", (lastReceivedFrameNo + 1) % 8, (c - Chars.ZERO)));
								// Any other number abandons the whole message without
								// acknowledging the frame.
								return ;
							}
							// Check for frame no delimiter
							if (!lowLevelProtocolASTM.frameNoDelim.Equals(""))
							{
								newState = AstmState.WAIT_FRAMENODELIM;
								frameNoDelimIndex = 0;
							}
							else
							{
								newState = AstmState.WAIT_ETX_ETB;
							} 
							frameData = new DynamicRingBuffer();
							break;
						
						case AstmState.WAIT_FRAMENODELIM: 
							// A mismatched delimiter character is only logged; parsing and the
							// checksum carry on.
							if (c != lowLevelProtocolASTM.frameNoDelim[frameNoDelimIndex])
							{
								logger.Error(new LocalizedErrorMessage("AU-AS-E012", "ASTM: Unexpected character ''{0}'' received. Expected ''{1}''", Chars.ToString(c), lowLevelProtocolASTM.frameNoDelim[frameNoDelimIndex]));
							}
							calcChecksum += (c & 0xFF);
							frameNoDelimIndex++;
							if (frameNoDelimIndex >= lowLevelProtocolASTM.frameNoDelim.Length)
							{
								newState = AstmState.WAIT_ETX_ETB;
							}
							break;
						
						case AstmState.WAIT_ETX_ETB: 
							if (c == Chars.ETB || c == Chars.ETX)
							{
								calcChecksum += (c & 0xFF);
								// <ETB> marks an intermediate frame; the bytes that follow are the
								// checksum characters.
								intermediateFrame = c == Chars.ETB;
								checksum = "";
								newState = AstmState.WAIT_CHECKSUM;
							}
							else
							{
								if (!ignoreFrame)
								{
									frameData.write(c);
								}
								calcChecksum += (c & 0xFF);
							}
							break;
						
						case AstmState.WAIT_CHECKSUM: 
							// <LF> ends the frame. A <CR> is skipped, and all other bytes build
							// the received checksum, which is compared as uppercase hex text.
							if (c == Chars.LF)
							{
								if (lowLevelProtocolASTM.ignoreChecksum || encodeChecksum(calcChecksum).Equals(checksum))
								{
									completeData.write(frameData);
									// In implicit mode a <CR> is restored after each <ETX> frame,
									// or after every frame when ALL_BUT_LAST is set, matching how
									// the sender stripped them.
									if (lowLevelProtocolASTM.implicitFrameDelim && (!intermediateFrame || lowLevelProtocolASTM.useETB == EtbMode.ALL_BUT_LAST))
									{
										completeData.write((byte) Chars.CR);
									}
									lowLevelProtocolASTM.sendData(Chars.ACK);
									if (!ignoreFrame)
									{
										lastReceivedFrameNo = (lastReceivedFrameNo + 1) % 8;
									}
								}
								else
								{
									// Request retransmit
									lowLevelProtocolASTM.sendData(Chars.NAK);
									// <NAK> asks for the same frame again; its text is discarded
									// and lastReceivedFrameNo is unchanged, so the resent frame
									// still carries the expected number.
									logger.Error(new LocalizedErrorMessage("AU-AS-E013", "Checksum error,  expected {0}, but received {1}", encodeChecksum(calcChecksum), checksum));
								}
								
								newState = AstmState.WAIT_STX_EOT;
							}
							else if (c != Chars.CR)
							{
								checksum = checksum + (char) c;
								// More than two checksum characters drops this frame without <ACK>
								// or <NAK>, and parsing waits for the next <STX>.
								if (checksum.Length > 2)
								{
									logger.Error(new LocalizedErrorMessage("AU-AS-E014", "ASTM: Received checksum has more than 2 characters"));
									newState = AstmState.WAIT_STX_EOT;
								}
							}
							break;
					}
				}
			}
		}

		#endregion
	}
}
