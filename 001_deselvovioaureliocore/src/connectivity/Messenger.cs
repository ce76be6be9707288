using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity{
    /// <summary>
    /// A Messenger exists in two states:
    /// 
    /// 1.
    /// In the receive state it registers itself as a receiver at the lower level connection
    /// layer. In case a device detects incoming data the control flow is switched over to
    /// the messenger. 
    /// </summary>   
    public interface Messenger {

        /// <summary>
        /// Sends a record.
        /// </summary>
        void sendRecord(Record record);

        /// <summary>
        /// The overload without a timeout presumably waits with no limit, while the other takes a
        /// timeout.
        /// </summary>
        Message getMessage();

        Message getMessage(int timeout);
    }
}
