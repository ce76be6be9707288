/*
 * Runs a simple framed protocol over a device. A background thread waits for send or receive
 * events from the event sink and hands each one to processEvent. Incoming bytes are collected
 * until a form feed or end-of-buffer event and then passed upward as one Record. Outgoing records
 * get a trailing form feed and line feed, are retried a limited number of times on failure, and
 * their outcome is reported to the low-level handler. stopLowLevelProtocol uses the thread that
 * startLowLevelProtocol creates, so start has to run first.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	using System;
	using System.Threading;
	using Chars = de.selvovio.aurelio.core.util.Chars;
	using System.Text;
	using DynamicRingBuffer = de.selvovio.aurelio.core.util.DynamicRingBuffer;
	using StoppableThread = de.selvovio.aurelio.core.util.StoppableThread;
	using StringUtil = de.selvovio.aurelio.core.util.StringUtil;
	
	/// <summary> LowLevelProtocolDirectLink
	/// </summary>
	public class LowLevelProtocolDirectLink:BaseLowLevelProtocol
	{
		/// <summary>
		/// Counts total attempts, not extra retries. With 3, a record is tried at most three times,
		/// with a 5000 ms pause after each of the first two failures.
		/// </summary>
		private int retryCount = 3;
		private long retryTimeoutMillis = 5000L;
		private LowLevelThread lowLevelThread = null;
		
		/// <summary> Start a LowLevelProtocol</summary>
		/// <param name="senderID">The senderID of the record which started the protocol/connection.</param>
		public override void  startLowLevelProtocol(System.String senderID)
		{
			device.startDevice(senderID);
			
			lowLevelThread = new LowLevelThread(this, senderID);
			lowLevelThread.Start();
		}
		
		/// <summary> Stops the Thread and closes all Resources</summary>
		/// <returns> void
		/// </returns>
		public override void  stopLowLevelProtocol()
		{
			// The device is stopped and the sink's waitUntilEmpty is called before the thread is
			// asked to stop; the reference is then dropped.
			device.stopDevice();
			
			eventSink.waitUntilEmpty();
			lowLevelThread.requestStop();
			lowLevelThread = null;
		}
		
		/// <summary> Called when a received record is complete</summary>
		private void  onEnd(DynamicRingBuffer drBuffer)
		{
			// An empty buffer produces no record.
			if (drBuffer.available() == 0)
			{
				return ;
			}
			Record record = new Record();
			// The collected bytes are decoded with the device's read charset.
			record.setBuffer(StringUtil.getString(drBuffer.getByteArray(), device.getReadCharset()));
			getLowLevelHandler().processReceivedRecord(record);
		}
		
		/// <summary> is called each time an event occurs</summary>
		protected void  processEvent(Event _event_)
		{
			if (_event_ == Event.RECV_DATA)
			{
				bool endFound = false;
				DynamicRingBuffer drBuffer = new DynamicRingBuffer();
				// Reads one byte per receive event; each wait is bounded by 60000 ms.
				while (endFound == false)
				{
					_event_ = eventSink.waitForReceiveEvent(60000);
					if (_event_ == Event.RECV_DATA)
					{
						byte data = eventSink.getData();
						// A form feed ends the record.
						if (data == Chars.FF)
						{
							onEnd(drBuffer);
							endFound = true;
						}
						else
						{
							// A CR or LF before any byte has been collected ends the read without
							// a record, so such a byte arriving right after a terminator is
							// discarded. CR and LF inside data are kept.
							if (drBuffer.available() == 0)
							{
								if (data == Chars.CR || data == Chars.LF)
								{
									endFound = true;
									continue;
								}
							}
							drBuffer.write(data);
						}
					}
					else if (_event_ == Event.END_BUFFER)
					{
						onEnd(drBuffer);
						endFound = true;
					}
					else
					{
						// Any other event ends the read and drops whatever was collected.
						logger.Warn("Unexpected event while receiving data " + _event_);
						endFound = true;
					}
				}
			}
			else if (_event_ == Event.DATA_TO_SEND)
			{
				Record recordToSend = getRecordToSend();
				RecordStatus recordStatus;
				
				// The outcome is reported to the handler either way, as SEND_SUCCESSFUL or
				// SEND_FAILED.
				if (sendWithRetry(recordToSend))
				{
					recordStatus = RecordStatus.SEND_SUCCESSFUL;
				}
				else
				{
					recordStatus = RecordStatus.SEND_FAILED;
				}
				getLowLevelHandler().reportRecordStatus(recordToSend, recordStatus);
			}
			else if (_event_ == Event.TIMEOUT)
			{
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
		
		private bool sendWithRetry(Record record)
		{
			// The record buffer "ABC" becomes "ABC" followed by form feed and line feed, then is
			// encoded once with the write charset and reused for every attempt.
			System.String serialized = record.getBuffer() + Chars.FF + Chars.LF;
			if (logger.IsDebugEnabled)
			{
				logger.Debug("Passing buffer '" + serialized + "' to device");
			}
			
			
			int count = 0;
			bool success = false;
			byte[] buffer = device.getWriteCharset().GetBytes(serialized);
			while (!success && count < retryCount)
			{
				try
				{
					device.sendData(buffer);
					device.onEndBuffer();
					// An attempt counts as successful only when both sendData and onEndBuffer
					// return without throwing.
					success = true;
				}
				catch (System.Exception e)
				{
					logger.Error("Error while sending data:" + e);
					success = false;
					count++;
					
					if (count < retryCount)
					{
						doSleep(retryTimeoutMillis);
					}
				}
			}
			return success;
		}
		
		/// <summary>
		/// If interrupted, the pause ends early without error and the next attempt follows.
		/// </summary>
		private void  doSleep(long millis)
		{
			try
			{
				System.Threading.Thread.Sleep((int) millis);
			}
			catch (ThreadInterruptedException)
			{
				// Continue without any action
			}
		}
		
		private class LowLevelThread:StoppableThread
		{
			public LowLevelThread(LowLevelProtocolDirectLink lowLevelDirectLink, System.String senderID)
			{
				this.lowLevelProtocolDirectLink = lowLevelDirectLink;
				this.senderID = senderID;
			}
			
			/// <summary>
			/// Called repeatedly by StoppableThread until a stop is requested. Each pass waits up
			/// to 60000 ms for a send or receive event and processes whatever is returned.
			/// </summary>
			protected override void  repeatUntilStop()
			{
				Event _event_ = lowLevelProtocolDirectLink.eventSink.waitForSendOrReceiveEvent(60000);
				lowLevelProtocolDirectLink.processEvent(_event_);
			}
			
			protected override void  onStart()
			{
				// Puts the sender ID into the log4net MDC for this thread, so its log lines carry
				// it.
				if (senderID != null)
				{
					log4net.MDC.Set("senderid", senderID);
				}
				base.onStart();
			}
			
			private LowLevelProtocolDirectLink lowLevelProtocolDirectLink;
			private System.String senderID;
		}
	}
}
