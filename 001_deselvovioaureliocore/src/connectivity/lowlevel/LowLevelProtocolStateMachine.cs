using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.connectivity.lowlevel;
using de.selvovio.aurelio.core.connectivity.lowlevel.functions;
using de.selvovio.aurelio.core.connectivity.lowlevel.datatypes;

namespace de.selvovio.aurelio.core.connectivity.lowlevel {
    /// <summary> State machine based implementation of a low level protocol.</summary>
    public class LowLevelProtocolStateMachine: BaseLowLevelProtocol {

        /// <summary>
        /// Null until one of the setChecksum overloads runs; initScope only binds "checksum" in the
        /// script scope when this is non-null, so setting it after start leaves the script without
        /// it.
        /// </summary>
        private ValueChecksum      checksum;
        private LowLevelThread     lowLevelThread;
        private State              firstState;
        /// <summary>
        /// One instance shared with the script scope: setCurrentRecvChar changes its value in
        /// place, so scripts that hold "data" see each new received char.
        /// </summary>
        private readonly ValueString currentRecvChar = new ValueString("");
        /// <summary>
        /// Replaced, not mutated, on every buffer change, so each replacement must be bound to
        /// "buffer" in the scope again.
        /// </summary>
        private ValueString          currentBuffer   = new ValueString("");
        private Record             recordToSend;

        public Value                   init;

        /// <summary> All states </summary>
        private readonly Dictionary<string, State> states = new Dictionary<string, State>();

        public LowLevelProtocolStateMachine() {
        }

        /// <summary> Initializes a new instance of class LowLevelProtocolStateMachine.</summary>
        public LowLevelProtocolStateMachine(LowLevelHandler lowLevelHandler, Device device) : base (lowLevelHandler, device) {
        }

        /// <summary>
        /// Builds the script scope for one run; called from startLowLevelProtocol after the thread
        /// is created and before it starts, so scripts never see an unbound name.
        /// </summary>
        private void initScope() {
            recordScope.setValue("nul",           new ValueString(Convert.ToString(Chars.NUL), null),null);
            recordScope.setValue("soh",           new ValueString(Convert.ToString(Chars.SOH), null),null);
            recordScope.setValue("stx",           new ValueString(Convert.ToString(Chars.STX), null),null);
            recordScope.setValue("etx",           new ValueString(Convert.ToString(Chars.ETX), null),null);
            recordScope.setValue("eot",           new ValueString(Convert.ToString(Chars.EOT), null),null);
            recordScope.setValue("enq",           new ValueString(Convert.ToString(Chars.ENQ), null),null);
            recordScope.setValue("ack",           new ValueString(Convert.ToString(Chars.ACK), null),null);
            recordScope.setValue("lf",            new ValueString(Convert.ToString(Chars.LF),  null),null);
            recordScope.setValue("cr",            new ValueString(Convert.ToString(Chars.CR),  null),null);
            recordScope.setValue("nak",           new ValueString(Convert.ToString(Chars.NAK), null),null);
            recordScope.setValue("etb",           new ValueString(Convert.ToString(Chars.ETB), null),null);

            // A fresh buffer per start, so content from a previous run is not carried over.
            currentBuffer = new ValueString("");
            recordScope.setValue("buffer",        currentBuffer,                     null);
            recordScope.setValue("append",        new FunctionAppend(this),          null);
            recordScope.setValue("checksumok",    new FunctionChecksumOk(this),      null);
            recordScope.setValue("clear",         new FunctionClearBuffer(this),     null);
            recordScope.setValue("crc16",         new FunctionCRC16(this),           null);
            recordScope.setValue("print",         new FunctionPrint(this),           null);
            recordScope.setValue("process",       new FunctionProcess(this),         null);
            recordScope.setValue("remove",        new FunctionRemove(this),          null);
            recordScope.setValue("send",          new FunctionSendData(this),        null);
            recordScope.setValue("setdestination",new FunctionSetDestination(this),  null);
            recordScope.setValue("sum",           new functions.FunctionSum(this),             null);
            recordScope.setValue("wait",          new FunctionWait(this),            null);
            recordScope.setValue("xsum",          new FunctionXSum(this),            null);
            recordScope.setValue("sendfailed",    new FunctionSendFailed(this),      null);
            recordScope.setValue("recordtype",    new ValueString(""),               null);

            if (checksum != null) {
                recordScope.setValue("checksum",    checksum,                        null);
            }

            // Seeds "data" with byte 32 (a space), so "data" is bound before any byte has been
            // received.
            setCurrentRecvChar(32);
        }

        /// <summary> Adds state to the LowLevelProtocol</summary>
        public void addState(State state) {
            //look if this is the first state added
            if (states.Count == 0) {
                // The first state added becomes the idle state the thread starts from and falls
                // back to; addState order therefore matters.
                firstState = state;
            }

            // A duplicate name replaces the earlier state; if that was the first state, firstState
            // still points at the replaced object.
            states[state.getName()] = state;
        }

        /// <summary> Creates a new checksum with the specified formula object and format. </summary>
        /// <param name="format">the format of the checksum: "integer", "hexadecimal" or
        /// "xsum"
        /// </param>
        public void setChecksum(Value formula, string format) {
            checksum = new ValueChecksum(this, formula, format);
        }

        /// <summary> Saves the buffer of the specified record as current buffer, so its content is available
        /// in function blocks which may access the buffer (with method
        /// getCurrentBuffer()). 
        /// </summary>
        /// <param name="record">the record to send, or null to clear the buffer
        /// </param>
        /// <seealso cref="getCurrentBuffer"/>
        public void setCurrentBuffer(Record record) {
            // Remembered so a later success or failure report refers to this record; null clears
            // it, and nothing is reported then.
            recordToSend = record;

            if (record != null) {
                // Encoded with the device's write charset and kept as one char per byte, so script
                // checksums and lengths work on the bytes actually sent.
                currentBuffer = new ValueString(platformToDevice(record.getBuffer(), device.getWriteCharset()));
            }
            else {
                currentBuffer = new ValueString("");
            }
            // Rebinding is needed because currentBuffer is a new object, and the scope still holds
            // the old one.
            recordScope.setValue("buffer", currentBuffer, null);
        }

        /// <summary> Returns the current buffer, so this buffer is available in function blocks
        /// which may access the buffer. The buffer is a value of type ValueString.
        /// </summary>
        /// <returns> the current buffer
        /// </returns>
        /// <seealso cref="setCurrentBuffer"/>
        public ValueString getCurrentBuffer() {
            return currentBuffer;
        }


        public void clearCurrentBuffer() {
            this.setCurrentBuffer(null);
        }

        public void setCurrentRecvChar(byte b) {
            currentRecvChar.setVal(Convert.ToChar(b) + "");
            recordScope.setValue("data", currentRecvChar,null);
        }
        public ValueString getCurrentRecvChar() {
            return currentRecvChar;
        }

        // Kann von Statemachine und StatemachineProtocol benutzt werden
        public void processBuffer(ValueString buffer) {
            // An empty buffer is dropped, so no empty record is ever passed on.
            if (buffer.getVal().Length > 0) {
                Record record = new Record();
                if (logger.IsDebugEnabled) {
                    logger.Debug("Low level passing received buffer to connection ('" + buffer.getVal() + "')");
                }

                // Reverses platformToDevice: chars are narrowed to bytes and decoded with the read
                // charset.
                string platformBuffer = deviceToPlatform(buffer.getVal(), device.getReadCharset());
                record.setBuffer(platformBuffer);

                getLowLevelHandler().processReceivedRecord(record);
            }
        }

        /// <summary>
        /// Each char is cast to a byte, keeping only its low 8 bits; this assumes the string holds
        /// one byte per char.
        /// </summary>
        private static string deviceToPlatform(string s, Encoding charset) {
            char[] chars = s.ToCharArray();
            byte[] bytes = new byte[chars.Length];
            for (int i = 0; i<chars.Length; i++) {
                bytes[i] = (byte) chars[i];
            }

            return StringUtil.getString(bytes, charset);
        }

        /// <summary>
        /// Maps each encoded byte to the char with the same code (0-255), e.g. a two-byte UTF-8
        /// sequence becomes two chars.
        /// </summary>
        private static string platformToDevice(string s, Encoding charset) {
            byte[] bytes = charset.GetBytes(s);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i<bytes.Length; i++) {
                sb.Append((char) bytes[i]);
            }
            return sb.ToString();
        }


        /// <summary>
        /// The device starts first, then the thread is created, then the scope; the thread is only
        /// started once both exist.
        /// </summary>
        public override void startLowLevelProtocol(string senderID) {
            device.startDevice(senderID);

            lowLevelThread = new LowLevelThread(this, firstState, senderID);
            initScope();

            //start the lowlevelprotocol thread
            lowLevelThread.Start();
        }

        public override void stopLowLevelProtocol() {
            // The device stops before the queue is drained, so no new events arrive; queued
            // record_sent events reach the connection before the thread is stopped.
            device.stopDevice();
            //Warte bis alle Equeueten Events (insbesondere record_sent)
            //an die Verbindung (d.h. GenericConnectionThread) durchgereicht sind.
            eventSink.waitUntilEmpty();
            lowLevelThread.requestStop();
            // A second stop without a new start fails here, because the thread is already null.
            lowLevelThread = null;
        }

        // Wenn Datensatz gesendet, alle Funktionen des Reports aufrufen
        // wird im Skript aus einer Funktion heraus aufgerufen
        public void reportCurrentRecordAsSentSuccessful() {
            // Called by script functions once the device confirms the record.
            reportCurrentRecordAsSent(RecordStatus.SEND_SUCCESSFUL);
        }
        public void reportCurrentRecordAsSentFailed() {
            reportCurrentRecordAsSent(RecordStatus.SEND_FAILED);
        }
        /// <summary>
        /// Reports at most once per record: recordToSend is cleared, so a repeated call or a call
        /// with no pending record does nothing.
        /// </summary>
        private void reportCurrentRecordAsSent(RecordStatus recordStatus) {
            if (recordToSend != null) {
                getLowLevelHandler().reportRecordStatus(recordToSend, recordStatus);
                recordToSend = null;
                recordScope.setRecord(null);
            }
        }

        /// <summary> Sets the checksum object.
        /// </summary>
        public void setChecksum(ValueChecksum checksum) {
            this.checksum = checksum;
        }

        /// <summary> Returns the checksum object.</summary>
        /// <returns> the checksum object
        /// </returns>
        /// <seealso cref="setChecksum(ValueChecksum)">
        /// </seealso>
        public ValueChecksum getChecksum() {
            return checksum;
        }

        /// <summary> Returns the lowLevelThread attribute</summary>
        private LowLevelThread getLowLevelThread() {
            return lowLevelThread;
        }

        /// <summary> Returns the name/state pairs as a Dictionary</summary>
        /// <returns> <code>Dictionary</code> with the name/state pairs
        /// </returns>
        public Dictionary<string, State> getStates() {
            return states;
        }

        /* ---------------------------------------------------------------------
        * Inner Classes
        * ---------------------------------------------------------------------*/
        /// <summary> Inner class for the state machine thread</summary>
        protected class LowLevelThread : StoppableThread {
            private State previousState = null;
            private State currentState  = null;
            private State idleState     = null;
            private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;
            private string senderID = null;

            /// <summary> Creates the state machine thread (inner class of class
            /// LowLevelProtocolStateMachine) 
            /// 
            /// </summary>
            /// <param name="idleState">
            /// </param>
            /// <param name="senderID">the sender id
            /// </param>
            public LowLevelThread(LowLevelProtocolStateMachine lowLevelProtocolStateMachine, State idleState, string senderID) {
                this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
                this.idleState = idleState;
                this.senderID = senderID;
            }

            protected override void onException(Exception e) {
                logger.Error(new LocalizedErrorMessage("AC-LL-E001", "Caught unexcpeted Exception: {0}", e));
            }

            /// <summary> Method which is called when thread has been started</summary>
            protected override void onStart() {
                if (senderID != null) {
                    log4net.MDC.Set("senderid", senderID);
                }
                logger.Info("LowLevelProtocolStateMachine started");
            }

            /// <summary> Method which is called when thread has been stopped</summary>
            protected override void onStop() {
                logger.Info("LowLevelProtocolStateMachine stopped");
            }

            /// <summary>
            /// One pass advances one transition; the thread base class calls it repeatedly until
            /// stop is requested.
            /// </summary>
            protected override void repeatUntilStop() {
                if (currentState == null) {
                    logger.Debug("Initializing state to '" + idleState.getName() + "'");
                    currentState = idleState;
                }

                try {
                    // getNext may block (wait function), so an interrupt from requestStop surfaces
                    // here.
                    currentState = currentState.getNext();
                } catch (Exception e) {
                    // das ist nur wegen .NET-Version
                    if (e is ThreadInterruptedException) {return;} // Wird von sleep (wait) ausgeloest.
                    logger.Error(new LocalizedErrorMessage("AC-LL-E001", "Caught unexcpeted Exception: {0}", e));
                    // Any other failure is treated like a missing transition and returns the
                    // machine to idle below.
                    currentState = null;
                }

                if (currentState == null) {
                    logger.Debug("No next state found, resetting to '" + idleState.getName() + "'");
                    //wenn kein nächster Status gefunden wird (weil keine Transition suteffend), dann wartet 
                    //die StateMaschine darauf, dass wieder ein Recors versendet wird
                    //d.h. es wird der Record mit RecordStatus.SEND_FAILED an die Verbindung gemeldet
                    lowLevelProtocolStateMachine.reportCurrentRecordAsSentFailed();
                    currentState = idleState;
                }

                if (previousState != currentState) {
                    logger.Debug("StateMachine is now in state '" + currentState.getName() + "'");
                    previousState = currentState;
                }
            }

            protected State getCurrentState() {
                return currentState;
            }
        }

    }

}
