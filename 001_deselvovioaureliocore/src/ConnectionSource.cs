/*
 * Lists ConnectionInfo entries, builds a BaseConnection from one, and configures a BaseConnection
 * or returns its MappingInformation.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;

namespace de.selvovio.aurelio.core{
    public interface ConnectionSource{

        IList<ConnectionInfo> getConnections();
        void configureConnection(BaseConnection connection);
        MappingInformation getMappingInformation(BaseConnection connection);
        BaseConnection makeNewConnection(ConnectionInfo connectionInfo);
    }
}
