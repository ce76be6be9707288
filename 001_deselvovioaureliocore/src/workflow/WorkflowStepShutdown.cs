/*
 * Workflow step that calls stop on the workflow context's instance and returns null without using
 * the object it is given.
 */
namespace de.selvovio.aurelio.core.workflow
{
	class WorkflowStepShutdown : WorkflowStep
	{
		#region WorkflowStep Members

		public object execute( object _object_, WorkflowContext workflowContext )
		{
			workflowContext.getInstance().stop();
			return null;
		}

		#endregion
	}
}
