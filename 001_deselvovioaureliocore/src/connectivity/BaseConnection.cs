/*
 * Base for protocol connections. It holds one connection's identifiers, mode, status and polling
 * settings, plus a priority queue of outgoing messages that consumers drain with getMessage.
 * Status changes made through updateConnectionStatusTo put a MessageConnectionStatus on that
 * queue; setStatus changes the field without queuing anything. A per-connection script scope holds
 * the "talkingtohost" flag derived from the mode, and metadata is stored under lower-cased names.
 * The Pascal-case properties forward to the get/set methods, so overriding a virtual setter
 * changes both paths.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.connectivity
{
    public abstract class BaseConnection
    {
        /// <summary>
        /// IDs start as empty strings rather than null, so callers that lower-case the sender ID
        /// work before one is set.
        /// </summary>
        protected String connectionID = "";
        protected String senderID = "";
        protected String receiverID = "";
        protected String name;
        protected Mode mode;
        protected ConnectionStatus status;
        protected long replyTimeout = 1000*30;
        protected long minPoll;
        protected long maxPoll;
        protected IDictionary<string, string> metadata = new Dictionary<string, string>();
        /// <summary>
        /// Ordered by Message.PriorityComparator; 10 is only the initial capacity.
        /// </summary>
        protected readonly PriorityBlockingQueue<Message> outgoingMessages = new PriorityBlockingQueue<Message>(10, new Message.PriorityComparator());

        protected readonly Scope scope = new VariableScope();

        protected ConnectionGroup connectionGroup;
        private ProtocolLoader protocolLoader;

        public abstract void sendRecord(Record record);

        public String getConnectionID()
        {
            return connectionID;
        }

        public void setConnectionID(String connectionID)
        {
            this.connectionID = connectionID;
        }

        public String getSenderID()
        {
            return senderID;
        }

        public virtual void setSenderID(String senderID)
        {
            this.senderID = senderID;
        }

        public abstract void startConnection();

        public abstract void stopConnection();

        /// <summary>
        /// Delegates to take(); the Message property calls this too, so reading it removes a
        /// message from the queue.
        /// </summary>
        public Message getMessage()
        {
            return outgoingMessages.take();
        }

        public bool hasOutgoingMessage()
        {
            return outgoingMessages.Count != 0;
        }

        public Message getMessage(int timeout)
        {
            return outgoingMessages.poll(timeout);
        }

        public abstract bool isIdle();

        public long getReplyTimeout()
        {
            return replyTimeout;
        }

        public void setReplyTimeout(long replyTimeout)
        {
            this.replyTimeout = replyTimeout;
        }

        /// <summary>
        /// DISCONNECTED and ERROR also count as started, so a connection that lost its peer or
        /// failed still reports as running.
        /// </summary>
        public bool isStarted()
        {
            if (status == ConnectionStatus.STARTED ||
                status == ConnectionStatus.CONNECTED ||
                status == ConnectionStatus.DISCONNECTED ||
                status == ConnectionStatus.ERROR)
            {
                return true;
            }

            return false;
        }

        public ConnectionGroup getConnectionGroup()
        {
            return connectionGroup;
        }

        public void setConnectionGroup(ConnectionGroup connectionGroup)
        {
            this.connectionGroup = connectionGroup;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public String getName()
        {
            return name;
        }

        public Mode getMode()
        {
            return mode;
        }

        public void setMode(Mode mode)
        {
            this.mode = mode;
            // Recomputed on every setMode, so scripts reading the connection scope see the current
            // mode; no evaluation context is passed.
            scope.setValue("talkingtohost", new ValueBoolean(mode == Mode.TALKING_TO_HOST), null);
        }

        public ConnectionStatus getStatus()
        {
            return status;
        }

        public void setStatus(ConnectionStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// Only a real change is queued, so setting the same status twice yields one notification.
        /// DefaultMessageProcessor turns this message into the connection status workflow.
        /// </summary>
        protected void updateConnectionStatusTo(ConnectionStatus connectionStatus)
        {
            if (connectionStatus != status)
            {
                status = connectionStatus;
                outgoingMessages.Add(new MessageConnectionStatus(status, this));
            }
        }

        public bool isConnected()
        {
            return status == ConnectionStatus.CONNECTED;
        }

        public long getMinPoll()
        {
            return minPoll;
        }

        public void setMinPoll(long minPoll)
        {
            this.minPoll = minPoll;
        }

        public long getMaxPoll()
        {
            return maxPoll;
        }

        public void setMaxPoll(long maxPoll)
        {
            this.maxPoll = maxPoll;
        }

        public String getReceiverID()
        {
            return receiverID;
        }

        public virtual void setReceiverID(String receiverID)
        {
            this.receiverID = receiverID;
        }

        public Scope getScope()
        {
            return scope;
        }

        public ProtocolLoader getProtocolLoader()
        {
            return protocolLoader;
        }

        public void setProtocolLoader(ProtocolLoader protocolLoader)
        {
            this.protocolLoader = protocolLoader;
        }

        public void setMetadata(String metadataName, String metadataValue)
        {
            // Names are lower-cased on both write and read, so "Port" and "PORT" are the same
            // entry; getMetadata returns null for a missing name.
            metadata[metadataName.ToLower()] = metadataValue;
        }

        public String getMetadata(String metadataName)
        {
            String result = null;
            metadata.TryGetValue(metadataName.ToLower(), out result);
            return result;
        }

        public ConnectionGroup ConnectionGroup
        {
            get { return getConnectionGroup(); }
            set { setConnectionGroup(value); }
        }

        public string ConnectionID
        {
            get { return getConnectionID(); }
            set { setConnectionID(value); }
        }

        public bool IsConnected
        {
            get { return isConnected(); }
        }

        public bool IsStarted
        {
            get { return isStarted(); }
        }

        public abstract bool IsIdle
        {
            get;
        }

        public long MaxPoll
        {
            get { return getMaxPoll(); }
            set { setMaxPoll(value); }
        }

        public Message Message
        {
            get { return getMessage(); }
        }

        public long MinPoll
        {
            get { return getMinPoll(); }
            set { setMinPoll(value); }
        }

        public Mode Mode
        {
            get { return getMode(); }
            set { setMode(value); }
        }

        public string Name
        {
            get { return getName(); }
            set { setName(value); }
        }

        public ProtocolLoader ProtocolLoader
        {
            get { return getProtocolLoader(); }
            set { setProtocolLoader(value); }
        }

        public virtual string ReceiverID
        {
            get { return getReceiverID(); }
            set { setReceiverID(value); }
        }

        public long ReplyTimeout
        {
            get { return getReplyTimeout(); }
            set { setReplyTimeout(value); }
        }

        public Scope Scope
        {
            get { return getScope(); }
        }

        public virtual string SenderID
        {
            get { return getSenderID(); }
            set { setSenderID(value); }
        }

        public ConnectionStatus Status
        {
            get { return getStatus(); }
            set { setStatus(value); }
        }
    }
}
