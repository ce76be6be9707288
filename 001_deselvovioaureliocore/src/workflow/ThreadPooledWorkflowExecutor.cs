using System;
using System.Threading;
using log4net;
using NHibernate;
using NHibernate.Transform;

namespace de.selvovio.aurelio.core.workflow
{
    /// A simple workflow executor. It uses the .NET thread pool to execute a workflow.
    /// This class does not provide any "smart" means to influence the scheduling or the amount of threads in the pool.
    public class ThreadPooledWorkflowExecutor : WorkflowExecutor
    {
        /// <summary>
        /// Runs each workflow on the shared .NET thread pool and counts active workflows so that
        /// shutdown can wait for them.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(typeof(ThreadPooledWorkflowExecutor));

        protected ISessionFactory sessionFactory;

        protected IWorkflowRunnerFactory workflowRunnerFactory = new DefaultWorkflowRunnerFactory();

        /// Used to wait until all active threads have finished their work.
        private readonly ManualResetEvent idle = new ManualResetEvent(true);
        private readonly object lockObject = new object();
        private int activeWorkflows;

        /// Creates a new workflow executor that runs its workflows on the shared thread pool.
        public ThreadPooledWorkflowExecutor()
        {
        }

        /// Creates a new workflow executor that runs its workflows on the shared thread pool.
        /// <param name="numberOfThreads">not used; the shared thread pool manages the number of threads.</param>
        public ThreadPooledWorkflowExecutor(int numberOfThreads)
        {
        }

        public void execute(Workflow workflow, Object _object_, WorkflowContext workflowContext)
        {
            // A session factory, when set, tells the runner to use a session; the runner is built
            // on the calling thread.
            WorkflowRunner runner = workflowRunnerFactory.createWorkflowRunner(workflow, _object_, workflowContext, sessionFactory != null, sessionFactory);
            lock (lockObject)
            {
                // Reset and increment happen under one lock together with the decrement, so the
                // event cannot be set while the count is above zero.
                idle.Reset();
                activeWorkflows++;
            }
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(runWorkflowRunner), runner);
            }
            catch (Exception)
            {
                // we havn't been able to submit the workflow, so calling two times dispose will not call it again
                lock (lockObject)
                {
                    // The work item was never queued, so its finally block will never run; the
                    // count is undone here instead.
                    activeWorkflows--;
                    if (activeWorkflows == 0)
                    {
                        idle.Set();
                    }
                }
                throw;
            }
        }

        private void runWorkflowRunner(object workflowRunner)
        {
            try
            {
                ((WorkflowRunner)workflowRunner).run();
            }
            finally
            {
                // The count drops in finally, so a workflow that throws still counts as finished.
                lock (lockObject)
                {
                    activeWorkflows--;
                    if (activeWorkflows == 0)
                    {
                        idle.Set();
                    }
                }
            }
        }

        public void shutDown()
        {
            logger.Info("ThreadPooledWorkflowExecutor waiting for running workflows to complete");
            // Hack: ThreadPools can't wait until all running threads have finished, therefore we count them manually.
            if (!idle.WaitOne(10000))
            {
                // The count is read outside the lock, so it may already be out of date.
                logger.Warn("There are still " + activeWorkflows + " unfinished workflows that do not seem to complete. Forcing shutdown");
            }
            logger.Info("ThreadPooledWorkflowExecutor finished shutting down");

        }

        //< pure java style methods

        public ISessionFactory SessionFactory
        {
            set
            {
                setSessionFactory(value);
            }
        }

        public IWorkflowRunnerFactory WorkflowRunnerFactory
        {
            get
            {
                return getWorkflowRunnerFactory();
            }

            set
            {
                setWorkflowRunnerFactory(value);
            }
        }

        //> pure java style methods

        public void setSessionFactory(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public IWorkflowRunnerFactory getWorkflowRunnerFactory()
        {
            return workflowRunnerFactory;
        }

        public void setWorkflowRunnerFactory(IWorkflowRunnerFactory workflowRunnerFactory)
        {
            this.workflowRunnerFactory = workflowRunnerFactory;
        }
    }
}
