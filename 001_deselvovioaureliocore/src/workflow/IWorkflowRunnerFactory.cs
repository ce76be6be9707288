/*
 * Creates a WorkflowRunner for a Workflow and an input object, optionally inside a transaction on
 * the given NHibernate ISessionFactory.
 */
using System;
using NHibernate;

namespace de.selvovio.aurelio.core.workflow{
    
    public interface IWorkflowRunnerFactory{
        
        WorkflowRunner createWorkflowRunner(Workflow workflow, Object _object_, WorkflowContext workflowContext, bool createTransaction, ISessionFactory sessionFactory);
    }
}
