/*
 * Runs the management side of the backend. Clients open a session with openSession and then poll
 * getNextEvent for notifications, while fireEventNotification pushes each notification into the
 * queue of every session. The constructor registers the new object as the static current service
 * and hooks a LoggingBridge onto the log4net root logger, so every Error-level event that reaches
 * the root becomes an error notification for all sessions. executeWorkflow starts a named workflow
 * on every registered instance that has it. The session map is shared between these calls and is
 * only touched under syncRoot.
 */
using System;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;
using de.selvovio.aurelio.core.management.events;
using log4net;
using log4net.Repository.Hierarchy;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.management
{
    public class ManagementService : MarshalByRefObject, ManagementClientService, de.selvovio.aurelio.core.management.events.EventNotificationService
    {
        /// <summary>
        /// Holds the most recently constructed service, because each constructor call overwrites
        /// it; it stays null until one is created.
        /// </summary>
        private static ManagementService currentManagementService = null;
        private static ILog logger = LogManager.GetLogger(typeof(ManagementService));

        public static ManagementService getCurrentManagementService()
        {
            return currentManagementService;
        }
        public static void setCurrentManagementService(ManagementService currentManagementService)
        {
            ManagementService.currentManagementService = currentManagementService;
        }
        /// <summary>
        /// The appender created for this service; it keeps a back reference so logged errors reach
        /// this object's sessions.
        /// </summary>
        private ManagementService.LoggingBridge loggingBridge;
        private IList<Instance> instances = new List<Instance>();
        private object syncRoot = new object();
        /// <summary>
        /// Maps each session ID handed out by openSession to that session's event queue; guarded by
        /// syncRoot.
        /// </summary>
        private IDictionary<string, ClientSession> clientSessions = new Dictionary<string, ClientSession>();

        public ManagementService()
        {
            setCurrentManagementService(this);
            loggingBridge = new ManagementService.LoggingBridge(this);
            Hierarchy hierarchy = (Hierarchy)LogManager.GetLoggerRepository();
            // From here on, Error-level events logged through log4net are turned into
            // notifications by LoggingBridge.Append.
            hierarchy.Root.AddAppender(loggingBridge);
        }

        /// <summary>
        /// Published over remoting for the backend's whole run: no lease ends it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public IList<Instance> getInstances()
        {
            return instances;
        }

        public void setInstances(IList<Instance> instances)
        {
            this.instances = instances;
        }

        public string openSession()
        {
            // The fresh GUID string is the only handle a client gets; it must pass it back to
            // getNextEvent and closeSession.
            string sessionID = Guid.NewGuid().ToString();
            logger.Debug("new client session " + sessionID);
            ClientSession clientSession = new ClientSession(sessionID);
            lock (syncRoot)
            {
                clientSessions[sessionID] = clientSession;
            }
            return sessionID;
        }
        public void closeSession(string sessionID)
        {
            lock (syncRoot)
            {
                logger.Debug("closed client session " + sessionID);
                clientSessions.Remove(sessionID);
            }
        }

        /// <summary>
        /// Runs the workflow on each instance whose workflow manager returns it, in list order;
        /// with waitUntilDone each run finishes before the next instance starts. i counts the
        /// instances that had the workflow. When none did, the AU-MX-E001 error is logged, and
        /// LoggingBridge also forwards it to the clients.
        /// </summary>
        public void executeWorkflow(string workflowName, object param, bool waitUntilDone)
        {
            int i = 0;
            foreach (Instance instance in getInstances())
            {
                de.selvovio.aurelio.core.workflow.Workflow workflow = instance.getWorkflowManager().getWorkflow(workflowName);
                if (workflow != null)
                {
                    de.selvovio.aurelio.core.workflow.WorkflowState workflowState = instance.getWorkflowManager().executeWorkflow(workflow, param);
                    if (waitUntilDone)
                    {
                        try
                        {
                            // An interrupted wait ends the wait for this instance only; the loop
                            // still goes on to the next instance.
                            workflowState.waitUntilDone();
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                            // swallowed
                        }
                    }
                    i++;
                }
            }
            if (i == 0)
            {
                logger.Error(new LocalizedErrorMessage("AU-MX-E001", "no such workflow {0}", new object[] { workflowName }));
            }
        }

        /// <summary>
        /// The session is looked up under the lock, but the wait for an event happens outside it,
        /// so a blocked poll does not hold syncRoot and stall fireEventNotification or other
        /// clients. An unknown or already closed ID logs AU-MX-E002 and returns null.
        /// </summary>
        public EventNotification getNextEvent(string sessionID)
        {
            ClientSession clientSession;
            // Read under syncRoot, since other threads may add or remove sessions.
            lock (syncRoot)
            {
                clientSessions.TryGetValue(sessionID, out clientSession);
            }
            if (clientSession == null)
            {
                logger.Error(new LocalizedErrorMessage("AU-MX-E002", "no such session {0}", new object[] { sessionID }));
                return null;
            }
            return clientSession.getNextEvent();
        }

        /// <summary>
        /// Delivers one notification to every session whose queue is within its limit; sessions
        /// found over the limit receive nothing and are removed. They are collected first and
        /// closed after the loop, because removing from the dictionary while enumerating it would
        /// throw. closeSession takes syncRoot again, which a C# lock allows on the thread that
        /// already holds it.
        /// </summary>
        public void fireEventNotification(EventNotification eventNotification)
        {
            lock (syncRoot)
            {
                IList<ClientSession> deadOnes = new List<ClientSession>();
                foreach (KeyValuePair<string, ClientSession> entry in clientSessions)
                {
                    ClientSession clientSession = entry.Value;
                    if (!clientSession.isAlive())
                    {
                        deadOnes.Add(clientSession);
                        continue;
                    }
                    clientSession.onEventNotification(eventNotification);
                }
                foreach (ClientSession it in deadOnes)
                {
                    closeSession(it.getSessionID());
                }
            }
        }

        public IList<Instance> Instances
        {
            get
            {
                return getInstances();
            }
            set
            {
                this.setInstances(value);
            }
        }

        /// <summary>
        /// Per-client event buffer. Events pile up until the client polls, so a client that stops
        /// polling shows up as a queue growing past 100 entries.
        /// </summary>
        private class ClientSession
        {
            private string sessionID;
            private BlockingQueue<EventNotification> eventNotifications = new LinkedBlockingQueue<EventNotification>();

            public ClientSession(string sessionID)
            {
                this.sessionID = sessionID;
            }

            public string getSessionID()
            {
                return sessionID;
            }

            public EventNotification getNextEvent()
            {
                EventNotification eventNotification;
                try
                {
                    // Waits with a timeout of 5000 rather than blocking indefinitely; an interrupt
                    // during the wait yields null.
                    eventNotification = eventNotifications.poll(5000);
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    return null;
                }
                return eventNotification;
            }

            public void onEventNotification(EventNotification eventNotification)
            {
                eventNotifications.Add(eventNotification);
            }

            public bool isAlive()
            {
                // Example: with 101 undelivered events the session counts as dead, and the next
                // fireEventNotification removes it; with 100 it still counts as alive.
                if (eventNotifications.Count > 100)
                {
                    return false;
                }
                return true;
            }

            public bool IsAlive
            {
                get
                {
                    return this.isAlive();
                }
            }

            public EventNotification NextEvent
            {
                get
                {
                    return this.getNextEvent();
                }
            }

            public string SessionID
            {
                get
                {
                    return this.getSessionID();
                }
            }
        }

        private class LoggingBridge : log4net.Appender.AppenderSkeleton
        {
            private ManagementService managementService;

            public LoggingBridge(ManagementService managementService)
            {
                this.managementService = managementService;
            }

            protected override void Append(log4net.Core.LoggingEvent loggingEvent)
            {
                // Only events whose level equals Error are forwarded; Warn, Fatal and all other
                // levels are dropped here.
                if (!loggingEvent.Level.Equals(log4net.Core.Level.Error))
                {
                    return;
                }

                // A LocalizedErrorMessage keeps its ID, text and parameters; any other message
                // goes out with a null ID, its ToString text and no parameters.
                if (loggingEvent.MessageObject is LocalizedErrorMessage)
                {
                    LocalizedErrorMessage localizedErrorMessage = (LocalizedErrorMessage)loggingEvent.MessageObject;
                    managementService.fireEventNotification(new EventNotificationErrorMessage(localizedErrorMessage.getID(), localizedErrorMessage.getMessage(), localizedErrorMessage.getParameters()));
                    return;
                }
                managementService.fireEventNotification(new EventNotificationErrorMessage(null, loggingEvent.MessageObject.ToString(), new object[0]));
            }

            protected override void OnClose() { }
        }

    }
}
