/*
 * Runs each workflow synchronously on the calling thread through a WorkflowRunner without a
 * session factory, so shutDown has nothing to wait for.
 */
using System;

namespace de.selvovio.aurelio.core.workflow
{
    public class SimpleWorkflowExecutor : WorkflowExecutor
    {
        public void execute(Workflow workflow, Object _object_, WorkflowContext workflowContext)
        {
            WorkflowRunner runner = new WorkflowRunner(workflow, _object_, workflowContext, false, null);
            runner.run();
        }

        public void shutDown() { }
    }
}
