using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity
{
    /// <summary>
    /// A message containing a <code>Record</code> when the execution mode
    /// is set so that the <code>Record</code>
    /// is the timer parameter.
    /// The message will be created when the timer expires.
    /// </summary>
    public class MessageTimerEvent : Message, RecordHandler {
        /// <summary>
        /// Timer events use base 2000, ranking above records to send and below received records and
        /// status reports.
        /// </summary>
        private const int MESSAGE_PRIORITY = 2000;

        // timer can be used as the RecordHandler when the timer parameter is the record
        private Timer<Record> timer;
    
        /// <summary>
        /// Both the timer and its parameter must be non-null, since the parameter's priority sets
        /// the message priority; a record of priority 3 gives 2003.
        /// </summary>
        public MessageTimerEvent(Timer<Record> timer) : base(MESSAGE_PRIORITY + timer.getParam().getPriority())
        {
            this.timer = timer;
        }
	
        /// <summary>
	    /// Return the timer that send the message.
	    /// </summary>
	    /// <returns>the timer that send the message</returns>
        public Timer<Record> getTimer()
        {
            return timer;
        }
	
        /// <summary>
	    /// Parent interface method for RecordHandler. The timer is used as 
	    /// a RecordHandler when the timer parameter is he record.
	    /// </summary>
	    /// <returns>the record used as the parameter to the timer</returns>
        public Record getRecord()
        {
            // The record is read from the timer on each call, so a later setParam on the same
            // timer changes what this returns.
            return timer.getParam();
        }
	
        /// <summary>
        /// Parent interface method for RecordHandler. The timer is used as 
        /// a RecordHandler when the timer parameter is he record.
        /// </summary>
        /// <param name="record">the record parameter</param>
        public void setRecord(Record record)
        {
            // This writes into the shared timer itself, so anything else holding this timer sees
            // the new record; the message priority stays unchanged.
            timer.setParam(record);
        }

        public Record Record
        {
            get { return getRecord(); }
            set { setRecord(value); }
        }

        public Timer<Record> Timer
        {
            get { return getTimer(); }
        }

    }
}
