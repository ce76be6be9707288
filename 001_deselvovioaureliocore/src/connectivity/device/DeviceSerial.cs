/*
 * Drives a numbered COM port as a BaseDevice. The setters turn configuration strings such as
 * parity, stop bits and plus-joined handshake modes into System.IO.Ports values, and the getters
 * turn them back into strings. startDevice creates a SerialThread, which copies those settings
 * into a new SerialPort each time it opens the port. While the port can't be opened, the thread
 * retries every ten seconds; once it is open, every received byte goes, one at a time, to the
 * device's listeners. Sending runs on the caller's thread and writes single bytes through the same
 * SerialThread; stopDevice ends the worker, closes the port and discards the thread.
 */
using System;
using System.Threading;
using System.IO.Ports;


using log4net;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.logging;

namespace de.selvovio.aurelio.core.connectivity.device
{
    public class DeviceSerial : BaseDevice
    {
        static private ILog logger = LogManager.GetLogger(typeof(DeviceSerial));

        /// <summary>
        /// COM port number, which openPort prefixes with "COM", so the value 1 opens "COM1".
        /// </summary>
        private int port = 1;
        private int baudRate = 9600;
        private int dataBits = 8;
        private StopBits stopBits = System.IO.Ports.StopBits.One;
        /// <summary>
        /// Parity and handshake start at their enum default, None, until a setter changes them.
        /// </summary>
        private Parity parity;
        private Handshake handshake;
        /// <summary>
        /// Label used in log lines and returned by getID; setPort rewrites it to include the port
        /// number.
        /// </summary>
        private String id;
        /// <summary>
        /// Null before startDevice and after stopDevice; sendData checks for this before using it.
        /// </summary>
        private SerialThread serialThread;
        /// <summary>
        /// Set by a "dtr" token in setHandshake; openPort then switches DtrEnable on.
        /// </summary>
        private bool useDTR;

        public DeviceSerial()
        {
            this.id = "Serial()";
        }

        override public string getID()
        {
            return this.id;
        }

        override public void onEndBuffer()
        {
        }
        
        /// <summary>
        /// Logs and sends the byte only while a worker exists and its port is open; otherwise the
        /// byte is dropped without an error.
        /// </summary>
        override public void sendData(byte data)
        {
            if (serialThread == null)
            {
                return;
            }
            if (serialThread.isConnected())
            {
                logger.Info(InlineLogMessage.create(id + " SEND:", Chars.ToString(data)));
                serialThread.sendData(data);
            }
        }

        // almost obvious: device level destination switch is not supported for serial
        public override void setDestination(String dest)
        {
          // nothing
        }
        
        public override void startDevice(string senderID)
        {
            // A new worker is created for each start and carries the sender id so its log lines
            // can be tagged with it.
            serialThread = new SerialThread(this, senderID);
            serialThread.Start();
        }

        public override void stopDevice()
        {
            // requestStop blocks until the worker loop has ended and only then closes the port, so
            // the reference is cleared after the thread has finished.
            serialThread.requestStop();
            serialThread = null;
        }

        // serial port
        public void setPort(int port)
        {
            this.port = port;
            // For example, port 3 gives the id "Serial (3)". A worker that is already running
            // keeps the receive log prefix it built when it started.
            this.id = "Serial (" + this.port + ")";
        }

        public int getPort()
        {
            return this.port;
        }

        // Baudrate
        public void setBaudrate(int baudRate)
        {
            this.baudRate = baudRate;
        }

        public int getBaudRate()
        {
            return this.baudRate;
        }

        // DataBits
        public void setDataBits(int dataBits)
        {
            this.dataBits = dataBits;
        }

        public int getDataBits()
        {
            return this.dataBits;
        }

        // Parity: "none|even|odd|mark|space"
        public void setParity(String parity)
        {
            // Matching ignores case, so "EVEN" and "even" both select Even. An unrecognised value
            // is logged and leaves the field unchanged.
            if (parity.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                this.parity = System.IO.Ports.Parity.None;
            }
            else if (parity.Equals("even", StringComparison.OrdinalIgnoreCase))
            {
                this.parity = System.IO.Ports.Parity.Even;
            }
            else if (parity.Equals("odd", StringComparison.OrdinalIgnoreCase))
            {
                this.parity = System.IO.Ports.Parity.Odd;
            }
            else if (parity.Equals("mark", StringComparison.OrdinalIgnoreCase))
            {
                this.parity = System.IO.Ports.Parity.Mark;
            }
            else if (parity.Equals("space", StringComparison.OrdinalIgnoreCase))
            {
                this.parity = System.IO.Ports.Parity.Space;
            }
            else
            {
                logger.Error(new LocalizedErrorMessage("AU-DL-E006", "unknown parity-mode {0}, using \"none\"", parity));
            }
        }

        public String getParity()
        {
              // Maps the enum back to the same lowercase words that setParity accepts; it returns
              // null only for a value outside these five cases.
              if ( this.parity == System.IO.Ports.Parity.None)
              {
                  return "none";
              }
              if ( this.parity == System.IO.Ports.Parity.Even)
              {
                  return "even";
              }
              if ( this.parity == System.IO.Ports.Parity.Odd)
              {
                  return "odd";
              }
              if ( this.parity == System.IO.Ports.Parity.Mark)
              {
                  return "mark";
              }
              if ( this.parity == System.IO.Ports.Parity.Space)
              {
                  return "space";
              }
              return null;
        }

        // StopBits: "1|1.5|2|0"
        public void setStopBits(String stopBits)
        {
            // Uses an exact, case-sensitive match against the four spellings; anything else is
            // logged and leaves the current value in place.
            if (stopBits.Equals("1"))
            {
                this.stopBits = System.IO.Ports.StopBits.One;
            }
            else if (stopBits.Equals("1.5"))
            {
                this.stopBits = System.IO.Ports.StopBits.OnePointFive;
            }
            else if (stopBits.Equals("2"))
            {
                this.stopBits = System.IO.Ports.StopBits.Two;
            }
            else if (stopBits.Equals("0"))
            {
                this.stopBits = System.IO.Ports.StopBits.None;
            }
            else
            {
                logger.Error(new LocalizedErrorMessage("AU-DL-E007", "Unknown stopBit-mode {0}, using \"1\"", stopBits));
            }
        }

        public String getStopBits()
        {
              // Inverse of setStopBits, returning the same strings it accepts.
              if ( this.stopBits == System.IO.Ports.StopBits.One)
              {
                  return "1";
              }
              if ( this.stopBits == System.IO.Ports.StopBits.OnePointFive)
              {
                  return "1.5";
              }
              if ( this.stopBits == System.IO.Ports.StopBits.Two)
              {
                  return "2";
              }
              if ( this.stopBits == System.IO.Ports.StopBits.None)
              {
                  return "0";
              }
              return null;
        }

        // Handshake: "none|xonxoff|rtscts|dtr"
        public void setHandshake(String handshake)
        {
            // Modes are joined with '+', e.g. "rtscts+xonxoff+dtr". Each token is trimmed before
            // comparing, so the "xonxoff + rtscts" produced by getHandshake parses too.
            string[] handshakes = handshake.Split('+');

            // Each call starts from None, so the tokens build up a fresh value.
            this.handshake = System.IO.Ports.Handshake.None;

            foreach (string s in handshakes)
            {
                if (s.Trim().Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    this.handshake = System.IO.Ports.Handshake.None;
                    continue;
                }
                else if (s.Trim().Equals("xonxoff", StringComparison.OrdinalIgnoreCase))
                {
                    // Combines with a preceding rtscts: for "rtscts+xonxoff", the first token
                    // gives RequestToSend and this one turns it into RequestToSendXOnXOff.
                    this.handshake = this.handshake == System.IO.Ports.Handshake.RequestToSend ? System.IO.Ports.Handshake.RequestToSendXOnXOff : System.IO.Ports.Handshake.XOnXOff;
                    continue;
                }
                else if (s.Trim().Equals("rtscts", StringComparison.OrdinalIgnoreCase))
                {
                    // Mirror of the xonxoff case, so "xonxoff+rtscts" also ends as
                    // RequestToSendXOnXOff.
                    this.handshake = this.handshake == System.IO.Ports.Handshake.XOnXOff ? System.IO.Ports.Handshake.RequestToSendXOnXOff : System.IO.Ports.Handshake.RequestToSend;
                    continue;
                }
                else if (s.Trim().Equals("dtr", StringComparison.OrdinalIgnoreCase))
                {
                    // DTR is not a Handshake value, so it is kept in a separate flag that openPort
                    // reads.
                    this.useDTR = true;
                    continue;
                }
                // An unknown token resets the mode collected so far to None, but later tokens in
                // the same string still apply.
                logger.Error(new LocalizedErrorMessage("AU-DL-E005", "Unknown handshake-mode {0}, using \"none\"  ", handshake));
                this.handshake = System.IO.Ports.Handshake.None;
            }
        }

        // return handshake as plus-separated String
        public String getHandshake()
        {
            // Builds the string in the form setHandshake reads. RequestToSend with DTR gives
            // "rtscts+dtr", DTR alone gives "dtr", and "none" is returned only when nothing
            // applies.
            string s = "";
            if (this.handshake == System.IO.Ports.Handshake.XOnXOff)
            {
                s = "xonxoff";
            }
            else if (this.handshake == System.IO.Ports.Handshake.RequestToSend)
            {
                s = "rtscts";
            }
            else if (this.handshake == System.IO.Ports.Handshake.RequestToSendXOnXOff)
            {
                s = "xonxoff + rtscts";
            }
            if (this.useDTR)
            {
                s = s + (s.Length > 0 ? "+" : "") + "dtr";
            }
            if (s.Equals(""))
            {
                s = "none";
            }
            return s;
        }
        
        #region serial-Thread
        /// <summary>
        /// Worker that owns the SerialPort: it connects, reads and reconnects inside the
        /// StoppableThread loop, while sendData and requestStop are called from other threads.
        /// </summary>
        class SerialThread : StoppableThread
        {
            private DeviceSerial deviceSerial;
            private SerialPort serialPort;
            /// <summary>
            /// Receive log prefix, fixed from the device id when the thread starts.
            /// </summary>
            private string logCategory;
            // for logging clarification
            private string senderID;

            public SerialThread(DeviceSerial deviceSerial, string senderID)
            {
                this.deviceSerial = deviceSerial;
                this.senderID = senderID;
            }

            protected override void onStart()
            {
                if(senderID != null) {
                    // Set on the worker thread itself, so the log entries this thread writes carry
                    // the sender id under the senderid key.
                    log4net.MDC.Set("senderid", senderID);
                } 
                logger.Debug("Serial connection Thread started ");
                this.logCategory = this.deviceSerial.id + " RECV:";
            }

            protected override void repeatUntilStop()
            {
                if (stopRequested)
                {
                    return;
                }
                if (!this.isConnected())
                {
                    try
                    {
                        this.openPort();
                    }
                    catch (Exception e)
                    {
                        logger.Error(new LocalizedErrorMessage("AU-DL-E002", "Unable to open serial port {0}: {1}", this.deviceSerial.port, e.Message));
                    }
                    finally
                    {
                        // retry in 10 secs if not connected
                        if (!this.isConnected())
                        {
                            // Interrupting the thread from requestStop ends this sleep early, and
                            // the run loop ignores the resulting interrupt once a stop is
                            // requested.
                            System.Threading.Thread.Sleep(10000);
                        }
                    }
                }
                else
                {
                    // A fresh 1024-byte buffer is used for each pass; a single read returns
                    // however many bytes have arrived, up to that size.
                    byte[] buffer = new byte[1024];
                    IAsyncResult ia = this.serialPort.BaseStream.BeginRead(buffer, 0, buffer.Length, null, null);
                    // WaitOne without a timeout blocks until data arrives or the thread is
                    // interrupted, which is how a stop request ends a pending read.
                    if (ia.AsyncWaitHandle.WaitOne())
                    {
                        int bytesRead = this.serialPort.BaseStream.EndRead(ia);
                        logger.Info(InlineLogMessage.create(logCategory, Chars.ToString(buffer, 0, bytesRead - 1)));
                        for (int i = 0; i < bytesRead; i++)
                        {
                            // Bytes reach the listeners one at a time, in the order received, on
                            // this worker thread.
                            this.deviceSerial.callListenersOnReceiveData(buffer[i]);
                        }
                    }
                }
            }


            // exception handling
            protected override void onException(Exception e)
            {
                // Closing the port here fires the disconnect listeners and makes the next loop
                // pass try to reopen the port.
                logger.Error(new ErrorMessage("AU-DSER-E001", "Unexpected exception:'" , e));
                if (this.isConnected())
                {
                    this.closePort();
                }
            }

            public void sendData(byte data)
            {
                if (this.isConnected())
                {
                    // Writes on the caller's thread, not on the worker's.
                    this.serialPort.Write(new byte[] { data }, 0, 1);
                }
            }

            public bool isConnected()
            {
                // Both checks matter because serialPort is null before the first open and after
                // closePort.
                return this.serialPort != null && this.serialPort.IsOpen;
            }

            private void openPort()
            {

                // Settings are read from the device at each open, so changes made while connected
                // take effect after the next reconnect.
                this.serialPort = new SerialPort("COM" + this.deviceSerial.port);
                serialPort.Parity = this.deviceSerial.parity;
                serialPort.Handshake = this.deviceSerial.handshake;
                serialPort.StopBits = this.deviceSerial.stopBits;
                serialPort.DataBits = this.deviceSerial.dataBits;
                serialPort.BaudRate = this.deviceSerial.baudRate;

                if (this.deviceSerial.useDTR)
                {
                    // DtrEnable is only switched on here and never set back to false.
                    serialPort.DtrEnable = true;
                }
                serialPort.Open();
                // Connect listeners fire only after a successful open. Otherwise closePort
                // releases the port and fires the disconnect listeners, and the exception passes
                // control to the catch in repeatUntilStop.
                if (serialPort.IsOpen)
                {
                    this.deviceSerial.callListenersOnConnect();
                }
                else
                {
                    this.closePort();
                    throw new Exception("Unable to open serial port " + this.deviceSerial.port);
                }
            }

            //stop thread

            public override void requestStop()
            {
                // The base call waits for the loop to end first, so closePort then runs on the
                // caller's thread once the worker no longer touches the port.
                base.requestStop();
                this.closePort();
            }

            private void closePort()
            {
                // Makes closing repeatable, so a second call fires no extra disconnect event.
                if (this.serialPort == null)
                {
                    return;
                }
                this.serialPort.Close();
                this.serialPort = null;
                this.deviceSerial.callListenersOnDisconnect();
            }
        }
        #endregion

        /// <summary>
        /// BaudRate only reads and Baudrate only writes; both go through the same field.
        /// </summary>
        public int BaudRate
        {
            get { return getBaudRate(); }
        }
        public int Baudrate
        {
            set { setBaudrate(value); }
        }
        public int DataBits
        {
            get { return getDataBits(); }
            set { setDataBits(value); }
        }
        /// <summary>
        /// Setting this has no effect, because setDestination ignores the value.
        /// </summary>
        public override string Destination
        {
            set { setDestination(value); }
        }
        public string Handshake
        {
            get { return getHandshake(); }
            set { setHandshake(value); }
        }
        public override string ID
        {
            get { return getID(); }
        }
        public string Parity
        {
            get { return getParity(); }
            set { setParity(value); }
        }
        public int Port
        {
            get { return getPort(); }
            set { setPort(value); }
        }
        public string StopBits
        {
            get { return getStopBits(); }
            set { setStopBits(value); }
        }
    }
}
