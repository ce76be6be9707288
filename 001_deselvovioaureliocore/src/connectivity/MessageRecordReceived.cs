using System.Linq;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity
{
    /// <summary>
    /// This message is triggered when a record is received.
    /// If the record is an array, each of the contained records is placed separately using this message.
    /// This is achieved while reading the records from the input stream in the connection class.
    /// </summary>
    public class MessageRecordReceived : Message, RecordHandler
    {
        /// <summary>
        /// Received records get base 3000, between timer events (2000) and status reports (4000);
        /// the record priority is added on top.
        /// </summary>
        private const int MESSAGE_PRIORITY = 3000;

        private Record record;

        /// <summary>
        /// The record must not be null, since its priority is read before the body runs; a record
        /// of priority 5 gives 3005.
        /// </summary>
        public MessageRecordReceived(Record record) : base(MESSAGE_PRIORITY + record.getPriority())
        {
            this.record = record;
        }

        /// <summary>
	    /// Return the received record.
	    /// </summary>
	    /// <returns>the received record</returns>
        public Record getRecord()
        {
            return record;
        }

        /// <summary>
        /// Set the record received.
        /// </summary>
        /// <param name="record">the received record</param>
        /// <see>getRecord()</see>
        public void setRecord(Record record)
        {
            // Replacing the record does not change the message priority, which was fixed at
            // construction.
            this.record = record;
        }

        public Record Record
        {
            get { return getRecord(); }
            set { setRecord(value); }
        }
	
    }
}
