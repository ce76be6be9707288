/*
 * Builds a MessageProcessor for one BaseConnection from its MappingInformation and a
 * ServiceContainer that reaches the other services.
 */
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core{
    public interface MessageProcessorFactory{

        MessageProcessor createMessageProcessor(BaseConnection connection, MappingInformation mappingInformation, ServiceContainer serviceContainer);
    }
}
