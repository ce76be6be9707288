/*
 * Extends ConnectionSource with registering and unregistering ConnectionSourceListener objects,
 * which take the update, delete and all-changed callbacks.
 */
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;

namespace de.selvovio.aurelio.core{
    public interface DynamicConnectionSource : ConnectionSource{

        void addConnectionSourceListener(ConnectionSourceListener connectionSourceListener);
        void removeConnectionSourceListener(ConnectionSourceListener connectionSourceListener);
    }
}
