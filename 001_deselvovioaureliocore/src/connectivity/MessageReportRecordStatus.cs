using System;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity
{
    /// <summary>
    /// This message is created following an attempt to send the record
    /// to the record destination. The message contains the record itself and
    /// the status (the success or failure) of the send operation.
    /// </summary>
    public class MessageReportRecordStatus : Message, RecordHandler
    {
        /// <summary>
        /// Status reports get the highest base, 4000, so a report for a priority-0 record (4000)
        /// outranks a received record of priority up to 999.
        /// </summary>
        private const int MESSAGE_PRIORITY = 4000;

        private RecordStatus status;
        private Record record;

        /// <summary>
        /// This is a utility method that examines the result and returns
        /// TRUE if the operation was successful and false otherwise.
        /// </summary>
        /// <param name="status">Is the outcome of the send operation</param>
        /// <returns>
        /// TRUE if the outcome was successful. FALSE if the status was different.
        /// </returns>
        public static bool isSuccess(RecordStatus status)
        {
            // Throws if status is null; every status other than SEND_SUCCESSFUL counts as a
            // failure.
            return status.Equals(RecordStatus.SEND_SUCCESSFUL);
        }

        /// <summary>
        /// Create a new status report for the given record at the given status.
        /// </summary>
        /// <param name="record">the record to report</param>
        /// <param name="status">the status of the record</param>
        public MessageReportRecordStatus(Record record, RecordStatus status)
            : base(MESSAGE_PRIORITY + record.getPriority())
        {
            this.record = record;
            // The status is stored as given and not checked against the record.
            this.status = status;
        }
	

        /// <summary>
	    /// Return the record that this message contains status information about.
	    /// </summary>
	    /// <returns>the record with its status</returns>
        public Record getRecord()
        {
            return record;
        }

        /// <summary>
        /// Set the record that will be associated with the status information contained
        /// in this message.
        /// </summary>
        /// <param name="record">the record to contain this status</param>
        public void setRecord(Record record)
        {
            // Changing the record here does not recompute the message priority taken from the
            // original record.
            this.record = record;
        }

        /// <summary>
        /// Returns the status of the record at the time when this message object was created.
        /// </summary>
        /// <returns>the status of the record that the message refers to</returns>
        public RecordStatus getStatus()
        {
            return status;
        }

        /// <summary>
        /// Set the status of the record that this message will contain as its status.
        /// </summary>
        /// <param name="status">the status of the record that the message refers to</param>
        public void setStatus(RecordStatus status)
        {
            // A later status change leaves the message priority as it was set at construction.
            this.status = status;
        }

        public Record Record
        {
            get { return getRecord(); }
            set { setRecord(value); }
        }

        public RecordStatus Status
        {
            get { return getStatus(); }
            set { setStatus(value); }
        }
    }
}
