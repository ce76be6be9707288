/*
 * Returns the list of Workflow objects this source makes available.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core{
    public interface WorkflowSource{
        IList<Workflow> getAvailableWorkflows();
    }
}
