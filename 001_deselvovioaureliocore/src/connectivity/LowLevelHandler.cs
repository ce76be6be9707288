/*
 * Counterpart set on a LowLevelProtocol: gives the Mode and the next Record to send, and takes
 * send status, received records and connect or disconnect events.
 */
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity{
    public interface LowLevelHandler{

        Mode getMode();
        Record getRecordToSend();
        void reportRecordStatus(Record record, RecordStatus sendStatus);
        void processReceivedRecord(Record record);
        Scope getScope();
        WaitableFlag getSendQueueFlag();

        void onConnect();
        void onDisconnect();
    }
}
