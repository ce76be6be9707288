/*
 * Default IWorkflowRunnerFactory that passes every argument unchanged to the WorkflowRunner
 * constructor, so another implementation of the interface can take its place.
 */
using NHibernate;

namespace de.selvovio.aurelio.core.workflow {
	public class DefaultWorkflowRunnerFactory : IWorkflowRunnerFactory {
		#region IWorkflowRunnerFactory Members

		public WorkflowRunner createWorkflowRunner(Workflow workflow, object _object_, WorkflowContext workflowContext, bool createTransaction, ISessionFactory sessionFactory) {
			return new WorkflowRunner(workflow, _object_, workflowContext, createTransaction, sessionFactory);
		}
		#endregion
	}
}
