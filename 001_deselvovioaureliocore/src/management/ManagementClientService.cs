/*
 * Opens and closes sessions by id, fetches the next EventNotification per session, and runs a
 * named workflow, optionally waiting until done.
 */
using de.selvovio.aurelio.core.management.events;

namespace de.selvovio.aurelio.core.management{
    public interface ManagementClientService {

        string openSession();
        void closeSession(string sessionID);
        EventNotification getNextEvent(string sessionID);
        void executeWorkflow(string workflowName, object param, bool waitUntilDone);
    }
}
