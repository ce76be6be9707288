/*
 * Holds a name-keyed table of workflows and runs them through a configurable executor.
 * refreshWorkflows pulls workflows from the configured source into that table. Each
 * executeWorkflow call wraps the run in a new WorkflowContext that carries the manager's instance,
 * and returns that context to the caller as the run's state. The source, executor and instance are
 * injected through setters or the matching properties, and must be set before the methods that use
 * them. start and stop do nothing, and shutdown only forwards to the executor when one is set.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.workflow;
using log4net;

namespace de.selvovio.aurelio.core
{
    /**
     * API for accessing and executing workflows.
     */
    public class WorkflowManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(WorkflowManager));

        /// <summary>
        /// Keyed by workflow name, and refreshWorkflows writes into this map. setWorkflows replaces
        /// the whole map reference, so a caller that passes a map shares it with the manager.
        /// </summary>
        private IDictionary<String, Workflow> workflows = new Dictionary<String, Workflow>();
        private WorkflowSource workflowSource;
        private WorkflowExecutor workflowExecutor;
        private Instance instance;

        public void start()
        {
        }

        public void stop()
        {
        }

        public IDictionary<String, Workflow> getWorkflows()
        {
            return workflows;
        }

        public void setWorkflows(IDictionary<String, Workflow> workflows)
        {
            this.workflows = workflows;
        }

        public Workflow getWorkflow(String workflowName)
        {
            Workflow workflow;
            // An unknown name leaves workflow at its default, so the method returns null rather
            // than throwing.
            workflows.TryGetValue(workflowName, out workflow);
            return workflow;
        }


        public WorkflowSource getWorkflowSource()
        {
            return workflowSource;
        }

        public void setWorkflowSource(WorkflowSource workflowSource)
        {
            this.workflowSource = workflowSource;
        }

        public void refreshWorkflows()
        {
            logger.Debug("Configuring workflow manager");

            // With no source set, the call only logs and leaves the table unchanged.
            if (workflowSource != null)
            {
                IList<Workflow> availableWorkflows = workflowSource.getAvailableWorkflows();

                foreach (Workflow workflow in availableWorkflows)
                {
                    logger.Debug("Adding workflow " + workflow.getName());
                    // Indexer assignment adds new names and overwrites existing ones, so a later
                    // workflow with the same name replaces the earlier one. Workflows no longer
                    // offered by the source are never removed.
                    workflows[workflow.getName()] = workflow;
                }
            }
        }

        public WorkflowState executeWorkflow(Workflow workflow, Object _object_)
        {
            // The same context object handed to the executor is returned, so whatever the run
            // records in it is visible to the caller. The executor must have been set, or this
            // call fails with a null reference.
            WorkflowContext workflowContext = new WorkflowContext(getInstance(), workflow);

            getWorkflowExecutor().execute(workflow, _object_, workflowContext);
            return workflowContext;
        }

        public WorkflowState executeWorkflow(Workflow workflow, Object _object_, Object workflowTrigger, String actualWorkflowName)
        {
            // Same as the two-argument overload, except the context also stores the trigger object
            // and the actual workflow name.
            WorkflowContext workflowContext = new WorkflowContext(getInstance(), workflow, workflowTrigger, actualWorkflowName);

            getWorkflowExecutor().execute(workflow, _object_, workflowContext);
            return workflowContext;
        }

        public WorkflowExecutor getWorkflowExecutor()
        {
            return workflowExecutor;
        }

        public void setWorkflowExecutor(WorkflowExecutor workflowExecutor)
        {
            this.workflowExecutor = workflowExecutor;
        }

        public void setInstance(Instance instance)
        {
            this.instance = instance;
        }

        public Instance getInstance()
        {
            return instance;
        }

        public void shutdown()
        {
            stop();
            // Guarded because the executor may never have been set.
            if (workflowExecutor != null)
            {
                workflowExecutor.shutDown();
            }
        }

        public de.selvovio.aurelio.core.Instance Instance
        {
            get { return getInstance(); }
            set { setInstance(value); }
        }

        public WorkflowExecutor WorkflowExecutor
        {
            get { return getWorkflowExecutor(); }
            set { setWorkflowExecutor(value); }
        }

        public WorkflowSource WorkflowSource
        {
            get { return getWorkflowSource(); }
            set { setWorkflowSource(value); }
        }

        public IDictionary<string, Workflow> Workflows
        {
            get{return getWorkflows();}
            set { setWorkflows(value); }
        }
    }
}
