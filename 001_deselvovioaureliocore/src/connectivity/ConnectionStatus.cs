namespace  de.selvovio.aurelio.core.connectivity
{
    /// <summary> Current status of the connection (if status interface is active)
    /// 
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Entry with no comment of its own; the others describe their states below.
        /// </summary>
        IGNORED,
        /// <summary> for testfiles etc. won't start at all</summary>
        DISABLED,
        /// <summary> intialization done</summary>
        STARTED,
        /// <summary> was running, disabled now</summary>
        STOPPED,
        /// <summary> device is connected</summary>
        CONNECTED,
        /// <summary> device is disconnected</summary>
        DISCONNECTED,
        /// <summary> something went wrong</summary>
        ERROR,
        /// <summary> configuration is not valid, won't start</summary>
        INVALID,
    }
}
