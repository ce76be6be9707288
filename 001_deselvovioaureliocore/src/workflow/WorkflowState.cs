/*
 * Handle to a workflow run: its State, percent done, result, a queue of StatusMessage items, and a
 * blocking wait.
 */
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.workflow{
    public interface WorkflowState {
        State getState();
        void waitUntilDone();
        object getResult();
        int getPercentDone();
        BlockingQueue<StatusMessage> getStatusMessages();
    }
}
