namespace de.selvovio.aurelio.core.connectivity{

    /// <summary>
    /// The comments below pair each value with send or receive behaviour.
    /// </summary>
    public enum Mode{
        /** 
         * in send mode use received data as acknowledgement
         * must be ready immedately after the call to send returned
         */
        TALKING_TO_HOST,

        /**
         * in receive mode process raw data to messages
         * send acknowledgement after message assembled
         * complete send must be allowed after acknowlegment received
         */
        TALKING_TO_INSTRUMENT
    }
}
