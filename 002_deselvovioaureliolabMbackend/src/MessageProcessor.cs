using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;

namespace de.selvovio.aurelio.labM.backend
{
    /// <summary>
    /// The backend's processor for the messages of one connection; the routing of records and
    /// status messages to workflows is the core's DefaultMessageProcessor.
    /// </summary>
    public class MessageProcessor : DefaultMessageProcessor
    {
        public MessageProcessor(BaseConnection connection, MappingInformation mappingInformation, ServiceContainer serviceContainer)
            : base(connection, mappingInformation, serviceContainer)
        {
        }
    }
}
