using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity
{
     /// <summary>
     /// This message contains the record to be forwarded to a new connection.
     /// </summary>
    public class MessageRecordToSend : Message, RecordHandler
    {
        /// <summary>
        /// Records to send get the lowest base of the message kinds, 1000, plus the record
        /// priority.
        /// </summary>
        private const int MESSAGE_PRIORITY = 1000;

        private Record record;
    
        /// <summary>
        /// A null record throws here because its priority is read during construction; priority 7
        /// gives 1007.
        /// </summary>
        public MessageRecordToSend(Record record) : base(MESSAGE_PRIORITY + record.getPriority())
        {
            this.record = record;
        }

        /// <summary>
	    /// Return the record to send.
	    /// </summary>
	    /// <returns>the record to send</returns>
        public Record getRecord()
        {
            return record;
        }

        /// <summary>
        /// Set the record to send.
        /// </summary>
        /// <param name="record">the record to send</param>
        /// <see>getRecord()</see>
        public void setRecord(Record record)
        {
            // The message priority stays at the value taken from the first record, even if this
            // record has a different priority.
            this.record = record;
        }

        public Record Record
        {
            get { return getRecord(); }
            set { setRecord(value); }
        }
	
    }
}
