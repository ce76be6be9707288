/*
 * Callbacks saying that one connection, given by its ConnectionInfo, was updated or deleted, or
 * that all connections changed.
 */
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;

namespace de.selvovio.aurelio.core{
    public interface ConnectionSourceListener{

        void connectionUpdated(ConnectionInfo connectionInfo);
        void connectionDeleted(ConnectionInfo connectionInfo);
        void allConnectionsChanged();
    }
}
