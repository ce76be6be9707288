/*
 * Stores a named, ordered list of workflow steps and runs them as a pipeline. Each step receives
 * the object returned by the previous one, and the last result is returned. After every step the
 * run writes its progress into the WorkflowContext, and it stops early once the context reports
 * the workflow as cancelled.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;


using log4net;

namespace de.selvovio.aurelio.core.workflow
{
    /**
     * class for storing and executing workflows
     */
    public class Workflow
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Workflow));


        private string name;
        /// <summary>
        /// Starts empty. The constructor and setWorkflowSteps store the given list itself, so
        /// addWorkflowStep appends to that shared list.
        /// </summary>
        private IList<WorkflowStep> workflowSteps = new List<WorkflowStep>();

        public Workflow(string name, IList<WorkflowStep> list)
        {
            this.name = name;
            // A null list keeps the empty default, so execute and addWorkflowStep never work on
            // null because of this constructor.
            if (list != null)
            {
                workflowSteps = list;
            }
        }

        public Workflow()
        {
        }

        public void addWorkflowStep(WorkflowStep workflowStep)
        {
            workflowSteps.Add(workflowStep);
        }

        public virtual Object execute(Object _object_, WorkflowContext workflowContext)
        {
            // Read once per run, so the logging level is checked a single time.
            bool debugEnabled = logger.IsDebugEnabled;
            if (debugEnabled)
            {
                logger.Debug("Executing workflow " + name);
            }

            // With an empty step list the loop never runs, progress is never set, and the input
            // object is returned unchanged.
            int i = 0;
            foreach (WorkflowStep step in workflowSteps)
            {
                if (debugEnabled)
                {
                    logger.Debug("Executing workflow step " + step.GetType().Name);
                }

                // The step's return value replaces the working object for the next step.
                _object_ = step.execute(_object_, workflowContext);

                i++;
                // The cast to double avoids integer division. With 3 steps, progress is 33, 66 and
                // then 100.
                workflowContext.setPercentDone((int)((double)i / workflowSteps.Count * 100));

                // Checked after the progress update, so a cancelled run has already reported the
                // step that cancelled it, and that step's result is returned.
                if (workflowContext.isWorkflowCancelled())
                {
                    if (debugEnabled)
                    {
                        logger.Debug("Workflow cancelled by workflow step no. " + i + " of " + workflowSteps.Count);
                    }
                    break;
                }
            }

            if (debugEnabled)
            {
                logger.Debug("Completed workflow " + name);
            }

            return _object_;
        }

        public string getName()
        {
            return name;
        }

        public void setName(String name)
        {
            this.name = name;
        }


        public IList<WorkflowStep> getWorkflowSteps()
        {
            return workflowSteps;
        }

        public void setWorkflowSteps(IList<WorkflowStep> workflowSteps)
        {
            this.workflowSteps = workflowSteps;
        }

        public String Name
        {
            get { return getName(); }
            set { setName(value); }
        }

        public IList<WorkflowStep> WorkflowSteps
        {
            get { return getWorkflowSteps(); }
            set { setWorkflowSteps(value); }
        }
    }
}
