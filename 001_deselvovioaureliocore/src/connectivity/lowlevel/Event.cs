namespace de.selvovio.aurelio.core.connectivity.lowlevel{
    
    /// <summary>
    /// Inputs that drive the low-level protocol.
    /// </summary>
    public enum Event{
        NONE,
        DATA_TO_SEND,
        RECV_DATA,
        TIMEOUT,
        CONNECT,
        DISCONNECT,
        END_BUFFER,
        /// <summary> no event: the edge is taken at once</summary>
        UNDEFINED
    }
}
