namespace de.selvovio.aurelio.core.connectivity{

	/// <summary>
	/// Outcome of a record send, reported through reportRecordStatus.
	/// </summary>
	public enum RecordStatus{
		ACCEPT_FAILED,		// Low level send operation failed
		NOT_SUPPORTED,		// The lower connection doesn't support the record
		SEND_SUCCESSFUL,	// A record was send successfully
		SEND_FAILED,		// A record will not be send at all.
		TOO_LATE,		// Message was received too late
	}
}
