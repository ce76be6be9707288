namespace de.selvovio.aurelio.core.connectivity{

	/// <summary>
	/// A RecordHandler is both, RecordSender and a RecordReceiver
	/// </summary>
	public interface RecordHandler{
		/// <summary>
		/// The record currently being handled.
		/// </summary>
		Record getRecord();
		void setRecord(Record record);
	}
}
