/*
 * Runs one workflow as a Runnable and reports the outcome on its WorkflowContext. The run happens
 * inside a database transaction, inside an open session without a transaction, or with neither.
 * run tags the log context with a sequential id and marks the context as executing, then runs the
 * workflow. On success it runs the post-commit runners (unless the workflow was cancelled) and
 * completes the context. On an exception it runs the post-rollback runners and rolls the context
 * back, with the exception as its result. Each stage is a virtual hook a subclass can override.
 */
using System;
using de.selvovio.compatibility;
using NHibernate;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowRunner : Runnable
    {
        /// <summary>
        /// Shared by every runner in the process. IDCOUNTERLOCK makes getNextID hand out each
        /// number once, even across threads.
        /// </summary>
        private static long IDCOUNTER = 1;
        private static object IDCOUNTERLOCK = new object();

        protected static readonly ILog logger = LogManager.GetLogger(typeof(WorkflowRunner));

        protected Workflow workflow;

        protected Object _object_;

        protected WorkflowContext workflowContext;

        protected bool createTransaction;

        protected ISessionFactory sessionFactory;

        /// <summary>
        /// Pads to at least four digits: the first call returns "0001" and the twelfth "0012". From
        /// 10000 on, the number simply grows to five or more digits.
        /// </summary>
        private String getNextID()
        {
            lock (IDCOUNTERLOCK)
            {
                String res = IDCOUNTER.ToString("0000");
                IDCOUNTER++;
                return res;
            }
        }

        /// <summary>
        /// Fails at construction when a transaction is requested without a session factory, since
        /// runInTransaction opens its session from that factory.
        /// </summary>
        public WorkflowRunner(Workflow workflow, Object _object_, WorkflowContext workflowContext, bool createTransaction, ISessionFactory sessionFactory)
        {
            this.workflow = workflow;
            this._object_ = _object_;
            this.workflowContext = workflowContext;
            this.createTransaction = createTransaction;
            this.sessionFactory = sessionFactory;

            if (this.createTransaction) 
            {
                if (sessionFactory == null) 
                {
                    throw new Exception("When createInTransaction is 'true' then sessionFactory must not be null");
                }
            }
        }

        protected virtual void beforeStart()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("WorkflowExecutor starting workflow " + workflow.getName() + " in thread " + System.Threading.Thread.CurrentThread.Name);
            }

            workflowContext.beginExecute();
        }

        public virtual void run()
        {
            // The id goes into the log4net MDC under "workflowid", so log lines written on this
            // thread during the run can show it.
            log4net.MDC.Set("workflowid", getNextID());
            long startTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            try
            {
                beforeStart();

                Object result = null;

                // A transaction takes precedence. A session factory without createTransaction only
                // opens a session, and with neither the workflow runs directly.
                if (createTransaction)
                {
                    result = runInTransaction();
                }
                else if (sessionFactory != null)
                {
                    result = runInSession();
                }
                else
                {
                    result = workflow.execute(_object_, workflowContext);
                }
                // onSuccess runs inside the try, so an exception thrown from it is also handed to
                // onException.
                onSuccess(result);

            }
            catch (Exception e)
            {
                onException(e);
            }

            afterFinish(startTime);
        }

        protected virtual void afterFinish(long startTime)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("WorkflowRunner completed workflow " + workflow.getName() + " in thread " + System.Threading.Thread.CurrentThread.Name + "(ThreadID: " + System.Threading.Thread.CurrentThread.ManagedThreadId + ") after " + (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond - startTime) + " msecs");
            }
        }

        /// <summary>
        /// A cancelled workflow skips its post-commit runners but still ends as COMPLETE with its
        /// result. endExecute comes last, so waiters wake only after the runners have finished.
        /// </summary>
        protected virtual void onSuccess(Object result)
        {
            if (!workflowContext.isWorkflowCancelled())
            {
                workflowContext.executePostCommitRunners();
            }

            workflowContext.endExecute(result);
        }

        /// <summary>
        /// The post-rollback runners finish before rollbackExecute wakes the waiters, and the
        /// context's result becomes the exception.
        /// </summary>
        protected virtual void onException(Exception e)
        {
            logger.Error(new LocalizedErrorMessage("AU-WF-E002", "Rolling back transaction because of an exception in workflow {0}: {1}", workflow.getName(), e));
            workflowContext.executePostRollbackRunners();
            workflowContext.rollbackExecute(e);
        }
        /// <summary>
        /// The session is closed whether or not the workflow throws.
        /// </summary>
        protected virtual Object runInSession()
        {
            OpenSession openSession = new OpenSession(sessionFactory);

            try
            {
                Object result = workflow.execute(_object_, workflowContext);

                return result;
            }
            finally
            {
                openSession.closeSession();
            }
        }
        /// <summary>
        /// A cancelled workflow has its transaction rolled back, but its result is still returned,
        /// and run treats that as success. Otherwise, pending changes are flushed and then
        /// committed.
        /// </summary>
        protected virtual Object runInTransaction()
        {
            Object result = null;

            OpenSession openSession = new OpenSession(sessionFactory);

            ITransaction transaction = null;
            try
            {
                transaction = openSession.getSession().BeginTransaction();

                result = workflow.execute(_object_, workflowContext);

                if (workflowContext.isWorkflowCancelled())
                {
                    transaction.Rollback();
                }
                else
                {
                    openSession.getSession().Flush();

                    transaction.Commit();
                }
            }
            catch (Exception e)
            {
                // Only a transaction that is still active is rolled back. The exception then goes
                // back to run, which passes it to onException.
                if (transaction != null && transaction.IsActive)
                {
                    transaction.Rollback();
                }

                throw e;
            }
            finally
            {
                // The session is cleared, the transaction disposed and the session closed on every
                // path, including after a commit.
                openSession.getSession().Clear();

                if (transaction != null)
                {
                    transaction.Dispose();
                }

                openSession.closeSession();
            }

            return result;
        }
    }
}
