/*
 * Tracks one workflow execution and shares it between the thread running it and the threads
 * watching it. The state starts as WAITING, becomes EXECUTING through beginExecute, and ends as
 * COMPLETE or ROLLBACK through endExecute or rollbackExecute. Each of these steps appends a
 * StatusMessage to a queue that observers can drain. waitUntilDone blocks on syncObject until a
 * finishing call pulses it, after which getResult returns the output or the rollback exception.
 * The context also holds runnables for after commit or rollback, and a cancellation flag that the
 * runner reads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using de.selvovio.compatibility;
using de.selvovio.compatibility.collections;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;

using log4net;

namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowContext : Context, WorkflowState
    {
        static readonly ILog logger = LogManager.GetLogger(typeof(WorkflowContext));

        Instance instance;
        Workflow workflow;
        object trigger;
        string workflowName;

        /// <summary>
        /// Volatile, so a thread reading getState sees transitions made on the executing thread
        /// without taking syncObject.
        /// </summary>
        volatile State state;
        object result;
        int percentDone;
        /// <summary>
        /// Set by cancelWorfklow. WorkflowRunner reads it to roll back the transaction and to skip
        /// the post-commit runners.
        /// </summary>
        bool cancelled = false;

        object syncObject = new object();
        /// <summary>
        /// The lifecycle adds "W" at construction, "S" on start, then "E" or "R" at the end.
        /// addStatusMessage lets the workflow add its own entries in between.
        /// </summary>
        LinkedBlockingQueue<StatusMessage> statusMessages = new LinkedBlockingQueue<StatusMessage>();

        /// <summary>
        /// Runners are kept in registration order and run only when executePostCommitRunners or
        /// executePostRollbackRunners is called.
        /// </summary>
        IList<Runnable> afterCommitExecute = new List<Runnable>();
        IList<Runnable> afterRollbackExecute = new List<Runnable>();

        /// <summary>
        /// trigger stays null, and workflowName is taken from the workflow, or is "" when workflow
        /// is null.
        /// </summary>
        public WorkflowContext(Instance instance, Workflow workflow)
        {
            this.trigger = null;
            if (workflow != null)
            {
                this.workflowName = workflow.getName();
            }
            else
            {
                this.workflowName = "";
            }
            this.workflow = workflow;
            this.instance = instance;

            init();
        }

        public WorkflowContext(Instance instance, Workflow workflow, Object workflowTrigger, String workflowName)
        {
            this.trigger = workflowTrigger;
            this.workflowName = workflowName;
            this.workflow = workflow;
            this.instance = instance;

            init();
        }

        private void init()
        {
            this.state = State.WAITING;
            StatusMessage statusMessage = new StatusMessage(state, "W", "Waiting");
            statusMessages.offer(statusMessage);
        }

        public Instance getInstance()
        {
            return instance;
        }

        public State getState()
        {
            return state;
        }

        /// <summary>
        /// Returns only after endExecute or rollbackExecute, the only methods that pulse
        /// syncObject. The loop checks the state again after every wake-up, so a spurious wake-up,
        /// or a state still WAITING or EXECUTING, sends the caller back to waiting.
        /// </summary>
        public void waitUntilDone()
        {
            lock (syncObject)
            {
                while (state == State.WAITING || state == State.EXECUTING)
                {
                    Monitor.Wait(syncObject);
                }
            }
        }

        /// <summary>
        /// After ROLLBACK, the result is the Exception passed to rollbackExecute, not a workflow
        /// output.
        /// </summary>
        public Object getResult()
        {
            if (state != State.COMPLETE && state != State.ROLLBACK)
                throw new Exception("Workflow not yet done");
            return this.result;
        }

        public void setResult(Object result)
        {
            this.result = result;
        }

        /// <summary>
        /// Changes the state only: it adds no status message and wakes no waiter.
        /// </summary>
        public void setState(State state)
        {
            this.state = state;
        }

        public void beginExecute()
        {
            state = State.EXECUTING;
            StatusMessage statusMessage = new StatusMessage(state, "S", "Start executing worklfow");
            statusMessages.offer(statusMessage);
        }

        /// <summary>
        /// The result is written before the volatile state write, so a thread that reads COMPLETE
        /// also sees the result. The pulse comes after the state change, so woken waiters leave
        /// their wait loop.
        /// </summary>
        public void endExecute(object result)
        {
            this.result = result;
            state = State.COMPLETE;

            StatusMessage statusMessage = new StatusMessage(state, "E", "Completed worklfow");
            statusMessages.offer(statusMessage);

            lock (syncObject)
            {
                Monitor.PulseAll(syncObject);
            }
        }

        /// <summary>
        /// Mirrors endExecute, but stores the exception as the result.
        /// </summary>
        public void rollbackExecute(Exception reason)
        {
            this.result = reason;
            state = State.ROLLBACK;
            StatusMessage statusMessage = new StatusMessage(state, "R", "workflow rolled back");
            statusMessages.offer(statusMessage);

            lock (syncObject)
            {
                Monitor.PulseAll(syncObject);
            }
        }

        public int getPercentDone()
        {
            return percentDone;
        }

        /// <summary>
        /// No range check is made; the value is stored as given.
        /// </summary>
        public void setPercentDone(int percentage)
        {
            this.percentDone = percentage;
        }

        public void addStatusMessage(StatusMessage statusMessage)
        {
            statusMessages.offer(statusMessage);
        }

        public BlockingQueue<StatusMessage> getStatusMessages()
        {
            return statusMessages;
        }

        public Workflow getWorkflow()
        {
            return this.workflow;
        }

        public Object getTrigger()
        {
            return this.trigger;
        }

        public String getWorkflowName()
        {
            return workflowName;
        }

        public void cancelWorfklow()
        {
            cancelled = true;
        }

        public Boolean isWorkflowCancelled()
        {
            return cancelled;
        }

        public void addPostCommitRunner(Runnable runnable)
        {
            afterCommitExecute.Add(runnable);
        }

        public void addPostRollbackRunner(Runnable runnable)
        {
            afterRollbackExecute.Add(runnable);
        }

        /// <summary>
        /// Runs each runner in registration order. An exception is logged and the remaining runners
        /// still run, so a failing runner never stops the others or reaches the caller.
        /// </summary>
        public void executePostCommitRunners()
        {
            foreach (Runnable runnable in afterCommitExecute)
            {
                try
                {
                    runnable.run();
                }
                catch (Exception e)
                {
                    logger.Error(new LocalizedErrorMessage("DM-EW-E001", "Error executing Post-commit-runner: {0}", e));
                }
            }
        }

        public void executePostRollbackRunners()
        {
            foreach (Runnable runnable in afterRollbackExecute)
            {
                try
                {
                    runnable.run();
                }
                catch (Exception e)
                {
                    logger.Error(new LocalizedErrorMessage("DM-EW-E001", "Error executing Post-commit-runner: {0}", e));
                }
            }
        }

        public Instance Instance => getInstance();
        public bool IsWorkflowCancelled => isWorkflowCancelled();
        public int PercentDone
        {
            get => getPercentDone();
            set => setPercentDone(value);
        }
        public object Result
        {
            get => getResult();
            set => setResult(value);
        }
        public State State
        {
            get => getState();
            set => setState(value);
        }
        public BlockingQueue<StatusMessage> StatusMessages => getStatusMessages();
        public object Trigger => getTrigger();
        public Workflow Workflow => getWorkflow();
        public string WorkflowName => getWorkflowName();
    }
}
