using System;
using System.Threading;

using System.Collections.Generic;
using de.selvovio.aurelio.core.util;

using log4net;

using Thread = System.Threading.Thread;
namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	/// <summary> The link between Devices and LowLevelProtocols.
	/// 
	/// <p>
	/// This component decouples producer (the Device) and consumer (the LowLevelProtocol)
	/// using the Producer-Consumer pattern.
	/// 
	/// The data queues transparently between two Threads (the actual thread that collects
	/// the received data in the LowLevelProtocol and the Thread that feeds data to the
	/// device in the Device class) An important aspect is - that the two threads run
	/// Synchronous as long as the device isn't too fast.
	/// 
	/// <ul>
	/// <li>The Device's producer thread adds data to the {@link #readBuffer} using a
	/// separate method.
	/// <li>The LowLevelProtocols's consumer thread uses a public method from this class
	/// to wait for the availability of data in the {@link #readBuffer}.
	/// </ul>
	/// </p>
	/// </summary>
	/// <seealso cref="EventSink"/>
	/// <seealso cref="DeviceHandler"/>
	public class EventSink:DeviceHandler, de.selvovio.aurelio.core.util.WaitableFlagListener
	{

        /// <summary>  This is read-only to the outside. Other objects can only either peek or read
        /// from the buffer.
        /// </summary>
        private DynamicRingBuffer currentReadBuffer = null;

        /// <summary>  Used internally to remember the currently added buffer (like the
        /// <tt>current</tt> in a linked list
        /// 
        /// </summary>
        private DynamicRingBuffer currentWriteBuffer = null;
        private readonly Queue<DeviceEvent> events = new Queue<DeviceEvent>();
        private bool sendQueueFlagState = false;

        /// <summary>  Synchronization object, used to protect the data buffers that are being filled
        /// by the producer thread and accessed by this class
        /// </summary>
        private readonly object syncObject = new object();

        public EventSink()
        {
        }

        /// <summary>  Helper method, returns a timestamp in milliseconds</summary>
        /// <returns>
        /// The current time in milliseconds
        /// </returns>
        private static long now()
        {
            // DateTime ticks are 100 ns, so dividing by 10000 yields milliseconds.
            return DateTime.UtcNow.Ticks / 10000;
        }

        /// <summary>  Waits for a maximum of milliSeconds for the next available data from the
        /// device.
        /// 
        /// </summary>
        /// <param name="milliSeconds">Maximum time to wait in milliseconds.
        /// </param>
        /// <returns> The next event, or TIMEOUT if no event was available in the specified
        /// time-frame.
        /// </returns>
        public Event waitForReceiveEvent(long milliSeconds)
        {
            return waitForEvent(false, milliSeconds);
        }

        /// <summary>  Waits for a maximum of milliSeconds for the next available event (either a
        /// data to send or a data to receive event
        ///.
        /// 
        /// </summary>
        /// <param name="milliSeconds">Maximum time to wait in milliseconds.
        /// </param>
        /// <returns> The next event, or TIMEOUT if no event was available in the specified
        /// time-frame.
        /// </returns>
        public Event waitForSendOrReceiveEvent(long milliSeconds)
        {
            return waitForEvent(true, milliSeconds);
        }

        /// <summary>  Waits for a maximum of milliSeconds for the next available event
        /// .
        /// 
        /// </summary>
        /// <param name="milliSeconds">Maximum time to wait in milliseconds.
        /// </param>
        /// <returns> The next event, or TIMEOUT if no event was available in the specified
        /// time-frame.
        /// </returns>
        public Event waitForEvent(bool includeSendEvents, long milliSeconds)
        {
            // The deadline is measured from entry, so spurious wakeups and repeated checks never
            // extend the total wait beyond milliSeconds.
            long start = now();
            bool loop = false;

            lock (syncObject)
            {
                while (!loop)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Eventsink: checking Events");
                    }
                    // Data left in the buffer being read is served before any queued status event,
                    // keeping byte order ahead of END_BUFFER or DISCONNECT.
                    if (currentReadBuffer != null && currentReadBuffer.available() > 0)
                    {
                        // Data available in the buffer we are currently reading
                        // directly return it
                        return Event.RECV_DATA;
                    }

                    DeviceEvent deviceEvent = null;

                    if (events.Count > 0)
                    {
                        deviceEvent = events.Peek();
                    }

                    if (deviceEvent != null)
                    {
                        // A status event is removed as soon as it is returned; buffer events stay
                        // queued until drained and followed by another event.
                        if (deviceEvent.isStatusEvent())
                        {
                            // Special-case EOF-Events: If a EOF is in the buffer, return this
                            // immediately
                            events.Dequeue();
                            return deviceEvent.getStatusEvent();
                        }
                        else
                        {
                            // Data in the packet received
                            DynamicRingBuffer db = deviceEvent.getBuffer();
                            if (db.available() > 0)
                            {
                                // Data still available
                                currentReadBuffer = db;
                                return Event.RECV_DATA;
                            }
                            else
                            {
                                // It's empty
                                if (events.Count >= 2)
                                {
                                    // The device has created another buffer => there can't be
                                    // any more data in this one
                                    // Remove it, try again
                                    currentReadBuffer = null;
                                    events.Dequeue();
                                    continue;
                                }
                            }
                        }
                    }

                    // Received data and status events take priority over pending sends.
                    if (includeSendEvents && sendQueueFlagState)
                    {
                        return Event.DATA_TO_SEND;
                    }

                    long waitingTimeout = start - now() + milliSeconds;
                    if (waitingTimeout <= 0)
                    {
                        // Timeout...
                        loop = true;
                    }
                    else
                    {
                        // Wait
                        Monitor.Wait(syncObject, (int)waitingTimeout);
                    }
                }
            }

            return Event.TIMEOUT;
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(EventSink));

        private void addStatusEvent(Event e)
        {
            lock (syncObject)
            {
                // Clearing currentWriteBuffer forces the next byte into a new buffer queued after
                // this status event, preserving order.
                DeviceEvent de = new DeviceEvent(e);
                events.Enqueue(de);
                currentWriteBuffer = null;
                Monitor.Pulse(syncObject);
            }
        }

        private void notifySyncObject()
        {
            lock (syncObject)
            {
                Monitor.Pulse(syncObject);
            }
        }

        public byte getData()
        {
            // Valid only after waitForEvent returned RECV_DATA; currentReadBuffer is read outside
            // the lock.
            return currentReadBuffer.read();
        }

        public void onConnect()
        {
            addStatusEvent(Event.CONNECT);
        }

        public void onDisconnect()
        {
            addStatusEvent(Event.DISCONNECT);
        }

        public void onReceiveData(byte data)
        {
            // currentWriteBuffer is touched outside the lock, so onReceiveData, onEndBuffer and
            // status events must come from one producer thread.
            if (currentWriteBuffer == null)
            {
                currentWriteBuffer = new DynamicRingBuffer();
                DeviceEvent e = new DeviceEvent(currentWriteBuffer);
                lock (syncObject)
                {
                    events.Enqueue(e);
                }
            }
            currentWriteBuffer.write(data);
            notifySyncObject();
        }

        public void onEndBuffer()
        {
            addStatusEvent(Event.END_BUFFER);
            notifySyncObject();
        }

        public void onFlagChanged(bool newFlagState)
        {
            // Waiters are woken so a blocked waitForSendOrReceiveEvent can return DATA_TO_SEND.
            sendQueueFlagState = newFlagState;
            notifySyncObject();
        }

        private bool hasPendingEvents()
        {
            lock (syncObject)
            {
                // Two or more queued events always count as pending, even if the first buffer is
                // empty; a single empty buffer does not.
                if (events.Count > 1)
                {
                    return true;
                }
                if (events.Count == 1)
                {
                    DeviceEvent de = events.Peek();
                    if (de.isStatusEvent())
                    {
                        return true;
                    }
                    if (de.getBuffer().available() > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void waitUntilEmpty()
        {
            // Polls every 10 ms with no limit, so it returns only once the consumer has drained
            // all events.
            while (hasPendingEvents())
            {
                try
                {
                    Thread.Sleep(10);
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                }
            }
        }

        public byte Data
        {
            get { return getData(); }
        }

        /// <summary>Helper objects for the Event queue</summary>
        private class DeviceEvent
        {
            private DynamicRingBuffer buffer;
            private Event statusEvent;

            public DeviceEvent(Event e)
            {
                this.statusEvent = e;
                this.buffer = null;
            }

            public DeviceEvent(DynamicRingBuffer buffer)
            {
                this.statusEvent = Event.NONE;
                this.buffer = buffer;
            }

            public bool isStatusEvent()
            {
                return this.buffer == null;
            }

            public DynamicRingBuffer getBuffer()
            {
                return buffer;
            }

            public Event getStatusEvent()
            {
                return statusEvent;
            }

            public DynamicRingBuffer Buffer
            {
                get { return getBuffer(); }
            }


            public bool IsStatusEvent
            {
                get { return isStatusEvent(); }
            }

            public Event StatusEvent
            {
                get { return getStatusEvent(); }
            }
        }
	}
}
