/*
 * A workflow step that runs another workflow with the same input and context, and returns that
 * workflow's result.
 */
namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowStepRunWorkflow : WorkflowStep
    {
        /// <summary>
        /// Has no default, so it must be assigned before execute is called.
        /// </summary>
        private Workflow workflow;

        public object execute(object _object_, WorkflowContext workflowContext)
        {
            return workflow.execute(_object_, workflowContext);
        }

        public void setWorkflow(Workflow workflow)
        {
            this.workflow = workflow;
        }

        public Workflow getWorkflow()
        {
            return workflow;
        }

        public Workflow Workflow
        {
            get => getWorkflow();
            set => setWorkflow(value);
        }
    }
}
