/*
 * One workflow step: takes an object and a WorkflowContext and returns a result.
 */
using System;


namespace de.selvovio.aurelio.core.workflow {
    public interface WorkflowStep {
        object execute(Object _object_, WorkflowContext workflowContext);
    }
}
