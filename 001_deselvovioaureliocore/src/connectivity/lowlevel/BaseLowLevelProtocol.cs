/*
 * Base for low-level protocols that sits between an IO device and a low-level handler. Assigning
 * the handler adopts the handler's send-queue flag, registers the event sink as that flag's
 * listener, and parents the record scope to the handler's scope. Assigning a device points the
 * device's handler at the same event sink and its scope at the same record scope. IO connection
 * callbacks update the connected flag and are forwarded to the handler, and each record fetched
 * for sending is stored in the record scope; subclasses supply start and stop.
 */
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	public abstract class BaseLowLevelProtocol : LowLevelProtocol
	{
		protected LowLevelHandler lowLevelHandler;
		protected Device device;
		private WaitableFlag sendQueueFlag;
		protected bool connected;

		/// <summary>
		/// One sink and one scope per instance, created before either constructor body runs, so
		/// setDevice and setLowLevelHandler can wire them at any time.
		/// </summary>
		protected readonly EventSink eventSink = new EventSink();
		protected readonly RecordScope recordScope = new RecordScope();
		protected static readonly ILog logger = LogManager.GetLogger(typeof (BaseLowLevelProtocol));

		public BaseLowLevelProtocol(LowLevelHandler lowLevelHandler, Device device2)
		{
			// The handler is set before the device; setLowLevelHandler dereferences its argument,
			// so a null handler throws here.
			setLowLevelHandler(lowLevelHandler);
			setDevice(device2);
		}

		public BaseLowLevelProtocol()
		{
		}

		public abstract void startLowLevelProtocol(string senderID);

		public abstract void stopLowLevelProtocol();

		public LowLevelHandler getLowLevelHandler()
		{
			return lowLevelHandler;
		}

		public Device getDevice()
		{
			return device;
		}

		public bool isConnected()
		{
			return connected;
		}

		public EventSink getEventSink()
		{
			return eventSink;
		}

		public void setDevice(Device device)
		{
			this.device = device;
			// A null device is stored without any wiring, which simply clears the field.
			if (device != null)
			{
				this.device.setDeviceHandler(eventSink);
				this.device.setScope(recordScope);
			}
		}

		public WaitableFlag getSendQueueFlag()
		{
			return sendQueueFlag;
		}

		public void setSendQueueFlag(WaitableFlag sendQueueFlag)
		{
			this.sendQueueFlag = sendQueueFlag;
			// Registering the sink makes flag changes arrive at the same sink the device reports
			// to.
			this.sendQueueFlag.addWaitableFlagListener(eventSink);
		}

		public void setLowLevelHandler(LowLevelHandler lowLevelHandler)
		{
			this.lowLevelHandler = lowLevelHandler;
			setSendQueueFlag(lowLevelHandler.getSendQueueFlag());
			recordScope.setParentScope(lowLevelHandler.getScope());
		}

		/** Called by IO, when connection has been established
		 * @see de.selvovio.aurelio.core.connectivity.lowlevel.LowLevelProtocol#onConnect()
		 */
		public void onConnect()
		{
			// Set before notifying the handler, so the handler already reads isConnected as true.
			connected = true;
			lowLevelHandler.onConnect();
		}

		/** Called by IO, when disconnected
		 * @see de.selvovio.aurelio.core.connectivity.lowlevel.LowLevelProtocol#onDisconnect()
		 */
		public void onDisconnect()
		{
			connected = false;
			lowLevelHandler.onDisconnect();
		}

		/**
		 * @return Returns the recordToSend.
		 */
		public Record getRecordToSend()
		{
			Record record = lowLevelHandler.getRecordToSend();
			// Stored in the record scope so that scripts evaluated there see the record being
			// sent; whatever the handler returns is passed on, null included.
			recordScope.setRecord(record);
			return record;
		}

		/**
		 * @return the recordScope
		 */
		public RecordScope getRecordScope()
		{
			return recordScope;
		}

		public Device Device
		{
			get { return getDevice(); }
			set { setDevice(value); }
		}

		public EventSink EventSink
		{
			get { return getEventSink(); }
		}

		public bool IsConnected
		{
			get { return isConnected(); }
		}

		public LowLevelHandler LowLevelHandler
		{
			get { return getLowLevelHandler(); }
			set { setLowLevelHandler(value); }
		}

		public RecordScope RecordScope
		{
			get { return getRecordScope(); }
		}

		public Record RecordToSend
		{
			get { return getRecordToSend(); }
		}

		public WaitableFlag SendQueueFlag
		{
			get { return getSendQueueFlag(); }
			set { setSendQueueFlag(value); }
		}
	}
}
