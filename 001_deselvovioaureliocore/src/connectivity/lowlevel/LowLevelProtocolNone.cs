/*
 * Runs a worker thread that waits up to 60 seconds at a time on the event sink for a send or
 * receive event and handles it on that thread. Incoming bytes are gathered until END_BUFFER,
 * decoded with the device's read charset and passed to the low level handler as one Record.
 * Outgoing records are encoded with the write charset, sent with retries, and their outcome is
 * reported. startLowLevelProtocol must run before stopLowLevelProtocol, which stops the device,
 * waits for the sink to drain, then stops the thread.
 */
using System;
using System.Diagnostics;
using System.Text;

using de.selvovio.aurelio.core.connectivity.lowlevel;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	/// <summary> An implementation of the LowLevelProtocol that just does nothing.
	/// Protocol None is used when the data is exchanged across another media such
	/// as a 3270-Datastream that is capable to transfer data without any modifications.
	/// </summary>
	public class LowLevelProtocolNone:BaseLowLevelProtocol
	{
		/// <summary>
		/// Total number of send attempts, not extra retries: with 3, sendData is tried at most
		/// three times. The setter rejects values below 1.
		/// </summary>
		private int retryCount = 3;
		/// <summary>
		/// Pause after each failed attempt except the last, so with 3 attempts and 5000 ms a record
		/// that always fails waits 10 seconds in all.
		/// </summary>
		private long retryTimeoutMillis = 5000;
		
		public LowLevelProtocolNone()
		{
		}
		
		public LowLevelProtocolNone(LowLevelHandler lowLevelHandler, Device device):base(lowLevelHandler, device)
		{
		}
		
		/// <summary>  Processes an asynchronous event.</summary>
		protected void processEvent(Event _event_)
		{
            if (_event_ == Event.RECV_DATA)
            {
                // Now, there can be arbitrary large buffer. Untill EOF => Read into 
                // memory, flush as "one" Record diregarding the specified size
                bool eof = false;
                // Holds the whole record in memory whatever its size, until the END_BUFFER event
                // arrives.
                DynamicRingBuffer read = new DynamicRingBuffer();

                while (!eof)
                {
                    // Read one record
                    _event_ = eventSink.waitForReceiveEvent(60000);
                    // waitForReceiveEvent ignores pending send data, so an outgoing record cannot
                    // interrupt a receive. Each RECV_DATA yields exactly one byte through getData.
                    if (_event_ == Event.RECV_DATA)
                    {
                        read.write(eventSink.getData());
                    }
                    else if (_event_ == Event.END_BUFFER)
                    {
                        // Got the EOF-Event => Pass the buffer to the LowLevelHandler so that it can
                        // be translated to the high-level-protocol
                        Record record = new Record();
                        record.setBuffer(StringUtil.getString(read.getByteArray(), device.getReadCharset()));
                        getLowLevelHandler().processReceivedRecord(record);
                        eof = true;
                    }
                    else
                    {
                        // A TIMEOUT after 60 seconds, CONNECT or DISCONNECT ends the loop here,
                        // and the bytes read so far are dropped without being passed to the
                        // handler.
                        logger.Warn("Unexpected event while receiving data " + _event_);
                        eof = true;
                    }
                }
            }
            else if (_event_ == Event.DATA_TO_SEND)
            {
                // Send with RETRY
                Record record = getRecordToSend();
                RecordStatus recordStatus;

                // The record status is reported to the handler on both success and failure.
                if (sendWithRetry(record))
                {
                    recordStatus = RecordStatus.SEND_SUCCESSFUL;
                }
                else
                {
                    recordStatus = RecordStatus.SEND_FAILED;
                }

                // Finished
                getLowLevelHandler().reportRecordStatus(record, recordStatus);
            }
            else if (_event_ == Event.TIMEOUT)
            {
                // Test if we're alive
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("LowLevelProtocolNone is alive");
                }
            }
            else if (_event_ == Event.CONNECT)
            {
                onConnect();
            }
            else if (_event_ == Event.DISCONNECT)
            {
                onDisconnect();
            }
            else
            {
                logger.Debug("Ignoring event " + _event_);
            }
		}
		
		// Sends the specified record and returns TRUE if sending succeeded 
		// after retryCount retries
		private bool sendWithRetry(Record record)
		{
            String buffer = record.getBuffer();

            if (logger.IsDebugEnabled)
            {
                logger.Debug("Passing buffer '" + buffer + "' to device");
            }

			int tries = 0;
			bool sendok = false;
			byte[] data = device.getWriteCharset().GetBytes(buffer);
			while (!sendok && tries < retryCount)
			{
				try
				{
                    device.sendData(data);
                    // An exception from either sendData or onEndBuffer counts as a failed attempt,
                    // and the next attempt resends all of the data.
                    device.onEndBuffer();
					sendok = true;
				}
				catch (Exception e)
				{
                    logger.Error("Error while sending data:" + e);
					sendok = false;
					tries++;
					
					if (tries < retryCount)
					{
						doSleep(retryTimeoutMillis);
					}
				}
			}
			return sendok;
		}

        private void doSleep(long millis)
        {
            try
            {
                // Interruption is swallowed, so it only shortens the pause and the retry loop
                // continues.
                System.Threading.Thread.Sleep((int)millis);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
        }
		
		#region LowLevelProtocol implementation
		private LowLevelThread lowLevelThread = null;
		
		public override void startLowLevelProtocol(string senderID)
		{
			// The device is started before the worker thread.
			device.startDevice(senderID);
			
			lowLevelThread = new LowLevelThread(this, senderID);
			lowLevelThread.Start();
		}
		public override void stopLowLevelProtocol()
		{
			device.stopDevice();
            // waitUntilEmpty polls every 10 ms until the sink holds no unread data or status
            // events, so the thread can handle data that was already received before it is asked
            // to stop.
            eventSink.waitUntilEmpty();
			
			lowLevelThread.requestStop();
			// Clearing the reference means stop needs a matching earlier start, or the call fails
			// on a null thread.
			lowLevelThread = null;
		}
		#endregion
		
		private class LowLevelThread : StoppableThread
		{
			private LowLevelProtocolNone lowLevelProtocolNone;
		    private string senderID;

			public LowLevelThread(LowLevelProtocolNone lowLevelProtocolNone, string senderID)
			{
				this.lowLevelProtocolNone = lowLevelProtocolNone;
                this.senderID = senderID;
			}

			protected override void repeatUntilStop()
			{
				// Every result, including TIMEOUT, goes to processEvent, where a timeout is only
				// logged at debug level.
				Event _event_ = lowLevelProtocolNone.eventSink.waitForSendOrReceiveEvent(60000);
				lowLevelProtocolNone.processEvent(_event_);
			}

            protected override void onStart()
            {
                if (senderID != null)
                {
                    // log4net's MDC is per thread, so it is set here on the worker thread itself,
                    // and its log lines then carry the sender id.
                    log4net.MDC.Set("senderid", senderID);
                }
                base.onStart();
            }
		}

		public long getRetryTimeoutMillis()
		{
			return retryTimeoutMillis;
		}
		
		public void  setRetryTimeoutMillis(long retryTimeoutMillis)
		{
			this.retryTimeoutMillis = retryTimeoutMillis;
		}
		
		public int getRetryCount()
		{
			return retryCount;
		}
		
		public void  setRetryCount(int retryCount)
		{
			if (retryCount < 1)
			{
				throw new System.Exception("retryCount must >= 1");
			}
			this.retryCount = retryCount;
		}

        public int RetryCount
        {
            get { return getRetryCount(); }
            set { setRetryCount(value); }
        }

        public long RetryTimeoutMillis
        {
            get { return getRetryTimeoutMillis(); }
            set { setRetryTimeoutMillis(value); }
        }
	}
}
