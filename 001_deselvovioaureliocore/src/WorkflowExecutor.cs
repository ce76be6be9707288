/*
 * Runs a Workflow on one object within a WorkflowContext; shutDown ends the executor.
 */
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core{
    public interface WorkflowExecutor{

        void execute(Workflow workflow, object _object_, WorkflowContext workflowContext);
        void shutDown();
    }
}
