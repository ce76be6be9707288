using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

using log4net;

using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core {
    using ConnectionGroup = de.selvovio.aurelio.core.connectivity.ConnectionGroup;
    using Connection = de.selvovio.aurelio.core.connectivity.Connection;
    using BaseConnection = de.selvovio.aurelio.core.connectivity.BaseConnection;
    using Record = de.selvovio.aurelio.core.connectivity.Record;
    using MessageReportRecordStatus = de.selvovio.aurelio.core.connectivity.MessageReportRecordStatus;
    using MessageConnectionStatus = de.selvovio.aurelio.core.connectivity.MessageConnectionStatus;
    using ConnectionStatus = de.selvovio.aurelio.core.connectivity.ConnectionStatus;
    using Message = de.selvovio.aurelio.core.util.Message;
    using MessageProcessor = de.selvovio.aurelio.core.util.MessageProcessor;
    using LocalizedRuntimeException = de.selvovio.aurelio.core.util.LocalizedRuntimeException;
    using StoppableThread = de.selvovio.aurelio.core.util.StoppableThread;
    using MappingFilterFactory = de.selvovio.aurelio.core.mapping.MappingFilterFactory;
    using MappingFilter = de.selvovio.aurelio.core.mapping.MappingFilter;
    using MappingInformation = de.selvovio.aurelio.core.mapping.MappingInformation;
    using WorkflowContext = de.selvovio.aurelio.core.workflow.WorkflowContext;
    
    /// <summary>
    /// Main service for communication with the outside world.
    /// This service manages all configured connections, including starting and stopping and periodic cleanup.
    /// </summary>
    public class ConnectivityService : Service, ConnectionSourceListener {

        private static readonly ILog logger = LogManager.GetLogger(typeof(ConnectivityService));
        private const string defaultServiceName = "ConnectivityService";


        public ConnectivityService() {
        }
        
        /// <summary>
        /// A DefaultMessageProcessorFactory is created by default. It can be replaced by calling
        /// setMessageProcessorFactory.
        /// </summary>
        private class DefaultMessageProcessorFactory : MessageProcessorFactory {
            public MessageProcessor createMessageProcessor(BaseConnection connection, MappingInformation mappingInformation,
                    ServiceContainer serviceContainer) {
                return new DefaultMessageProcessor(connection, mappingInformation, serviceContainer);
            }
        }

        /// <summary>
        /// Encapsulates a connection, the thread that processes incoming messages from the connection,
        /// and a reference to the (Outbound)MessageProcessor.
        /// 
        /// Strictly speaking, the ConnectionClient is made up of two parts.
        /// The inner class ConnectionClientThread is the thread that processes incoming messages
        /// from the connection and calls the MessageProcessor, which is created outside of
        /// ConnectionClientThread.
        /// </summary>
        private class ConnectionClient {

            private BaseConnection connection;
            private MessageProcessor messageProcessor;

            // created by start, destroyed requestStop
            private ConnectionClientThread connectionClientThread;


            public ConnectionClient(BaseConnection connection, MessageProcessor messageProcessor) {
                this.connection = connection;
                this.messageProcessor = messageProcessor;
            }

            /// <summary>
            /// Spawns the thread and starts it.
            /// </summary>
            public void start() {
                connectionClientThread = new ConnectionClientThread(this);
                connectionClientThread.setName("ConnectionClient " + connection.getSenderID());
                connectionClientThread.Start();
            }

            /// <summary>
            /// Requests the thread to stop as soon as possible.
            /// </summary>
            public void requestStop() {
                // Call only after start; otherwise the thread field is null. Clearing it makes a
                // second requestStop throw rather than stop a thread twice.
                connectionClientThread.requestStop();
                connectionClientThread = null;
            }
            
            public BaseConnection getConnection() {
                return connection;
            }

            public BaseConnection Connection {
                get {
                    return getConnection();
                }
            }
            
            public MessageProcessor getMessageProcessor() {
                return messageProcessor;
            }
            
            public MessageProcessor MessageProcessor {
                get {
                    return getMessageProcessor();
                }
            }

            /// <summary>
            /// The thread that processes incoming messages that occurred on the connection.
            /// </summary>
            private class ConnectionClientThread : StoppableThread {
                private ConnectionClient connectionClient;

                public ConnectionClientThread(ConnectionClient connectionClient) {
                    this.connectionClient = connectionClient;
                }

                protected override void onStart() {
                    logger.Debug("Starting connection client for connection " + connectionClient.getConnection().getName());
                }

                /// <summary>
                /// Gets a message from the connection (blocking) and processes it.
                /// </summary>
                protected override void repeatUntilStop() {
                    // Blocks until the connection has a message; the thread's stop flag is checked
                    // only between messages.
                    Message message = connectionClient.getConnection().getMessage();
                    connectionClient.getMessageProcessor().processMessage(message);
                }

                /// <summary>
                /// Processes all incoming messages which happened before the connection was stopped.
                /// </summary>
                protected override void onStop() {
                    // Drains what is still queued after a stop request. An interrupt skips only
                    // the current message, and the loop keeps going while the connection reports
                    // more.
                    while (connectionClient.getConnection().hasOutgoingMessage()) {
                        try {
                            Message message = connectionClient.getConnection().getMessage();
                            connectionClient.getMessageProcessor().processMessage(message);
                        } catch (ThreadInterruptedException e) {
                            logger.Debug("Interrupted while stopping (" + e + ")");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All registered ConnectionGroups, keyed by their name.
        /// 
        /// This list may be updated by ConnectionSources.
        /// </summary>
        private readonly IDictionary<string, ConnectionGroup> connectionGroups = new Dictionary<string, ConnectionGroup>();

        /// <summary>
        /// All ConnectionClients, keyed by their connection.
        /// 
        /// This list may be updated by ConnectionSources.
        /// </summary>
        private readonly IDictionary<BaseConnection, ConnectionClient> connectionClients = new Dictionary<BaseConnection, ConnectionClient>();

        /// <summary>
        /// The MessageProcessorFactory that is used to obtain a MessageProcessor for
        /// new ConnectionClients. May be replaced by the user.
        /// </summary>
        private MessageProcessorFactory messageProcessorFactory = new DefaultMessageProcessorFactory();

        /// <summary>
        /// Sends the object to the connection as a (nested) Map, assigning top-level objects
        /// to recordName.
        /// </summary>
        /// <param name="_object_">which may or may not be an instance of Record.</param>
        /// <param name="destination">may be a Connection, ConnectionGroup, or comma separated sender IDs.</param>
        /// <param name="recordName"></param>
        public void sendObjectToConnection(object _object_, object destination, string recordName, MappingFilterFactory mappingFilterFactory) {
            this.sendObjectToConnection(_object_, destination, recordName, mappingFilterFactory, null);
        }

        /// <summary>
        /// Sends the object to the connection as a (nested) Map, assigning top-level objects
        /// to recordName. 
        /// </summary>
        /// <param name="_object_">which may or may not be an instance of Record.</param>
        /// <param name="destination">may be a Connection, ConnectionGroup, or comma separated sender IDs.</param>
        /// <param name="recordName"></param>
        public void sendObjectToConnection(object _object_, object destination, string recordName,
                MappingFilterFactory mappingFilterFactory, Record triggerRecord) {
            // The whole fan-out runs under one lock, so the set of destinations cannot change
            // between resolving them and sending to each.
            lock(connectionClients) {
                IList<BaseConnection> connectionDestinations = getConnections(destination);

                // for each connection, generate a tuple <object, connection>
                foreach (BaseConnection connection in connectionDestinations) {
                    MappingFilter mappingFilter = null;
                    if(mappingFilterFactory != null) {
                        // The filter is looked up per destination, so the same object can be
                        // mapped differently for each sender ID.
                        mappingFilter = mappingFilterFactory.getFilterFor(connection.getSenderID(), recordName, _object_);
                    } 
                    sendObjectToOneConnection(_object_, connection, recordName, mappingFilter, triggerRecord);
                }
            }
        }

        /// <summary>
        /// Send the object to the connection.
        /// </summary>
        /// <param name="_object_">which may or may not be a Record</param>
        /// <param name="connection">the connection to use for sending</param>
        private void sendObjectToOneConnection(object _object_, BaseConnection connection,
                string recordName, MappingFilter mappingFilter, Record originalRecord) {
            Record record;

            lock(connectionClients) {
	            // An object that is already a Record is sent as it is, with no mapping filter
	            // applied and its reply-to record left untouched.
	            if (_object_ is Record) {
		            record = (Record) _object_;
	            } else if (_object_ is MessageReportRecordStatus) {
		            // this is not a raw Record, we wrap it in a Record for the mapping service
		            MessageReportRecordStatus recordStatus = (MessageReportRecordStatus) _object_;
		            record = new Record();
		            record.setName("RecordStatusNotification");
		            record.setFields(new Dictionary<string,de.selvovio.aurelio.core.script.Value>());
		            // The fields are copied into a new dictionary, so adding "status" below never
		            // changes the field map of the record inside the notice.
		            foreach(KeyValuePair<string, de.selvovio.aurelio.core.script.Value> entry in recordStatus.getRecord().getFields()) {
			            record.getFields().Add(entry.Key, entry.Value);
		            }
					// The indexer overwrites any "status" field copied from the wrapped record, so
					// the notice's status always wins over a field of the same name.
					record.getFields()["status"] = new de.selvovio.aurelio.core.script.datatypes.ValueString(recordStatus.getStatus().ToString());
	            } else if(_object_ is MessageConnectionStatus) {
		            // this is not a raw Record, we wrap it in a Record for the mapping service
		            MessageConnectionStatus connectionStatus = (MessageConnectionStatus) _object_;
		            record = new Record();
                    record.setName("ConnectionStatusNotification");
                    record.setFields(new Dictionary<string,de.selvovio.aurelio.core.script.Value>());
                    // Status and sender ID are stored as strings, so the mapping side sees only
                    // the text form of the enum value.
                    record.getFields()["status"] = new de.selvovio.aurelio.core.script.datatypes.ValueString(connectionStatus.getConnectionStatus().ToString());	
                    record.getFields()["connection"] = new de.selvovio.aurelio.core.script.datatypes.ValueString(connectionStatus.getConnection().getSenderID());
	            } else {
		            IDictionary<string, de.selvovio.aurelio.core.script.Value> fieldsMap;
		            // A null object still produces a record, with an empty field map but with the
		            // given record name, so a notice with no payload reaches the connection.
		            if (_object_ != null) {
                        fieldsMap = this.makeFieldsMap(connection, recordName, _object_, mappingFilter);
		            } else {
			            fieldsMap = new Dictionary<string, de.selvovio.aurelio.core.script.Value>();
		            }

		            // additional implementation-specific objects like event status are not yet supported by the mapping service
		            record = new Record();
		            record.setName(recordName);
		            record.setFields(fieldsMap);

		            // this is where the record transport info of send communications are set
		            if (originalRecord != null && originalRecord.getReplyToRecord() != null) {
			            record.setReplyToRecord(originalRecord.getReplyToRecord());
		            } else {
			            // this is the place where the trigger record info for the send record is set
			            record.setReplyToRecord(originalRecord);
		            }
	            }

	            if (logger.IsDebugEnabled)
	            {
		            logger.Debug("passing record " + record.getName() + " to Connection " + connection.getName());
	            }

	            // The record is sent while the lock on connectionClients is held, so a slow
	            // sendRecord blocks every other method of this service that takes the same lock.
	            connection.sendRecord(record);
            }
        }

        public IDictionary<string, de.selvovio.aurelio.core.script.Value> makeFieldsMap(BaseConnection connection, string recordName,
                object rootObject, MappingFilter mappingFilter) {
	        // Requires connectionSource to be set; unlike makeConnectionClient, this method does
	        // not check it for null.
	        MappingInformation mappingInformation = getMappingInformation(connection);
	        IDictionary<string, de.selvovio.aurelio.core.script.Value> fieldsMap = getInstance().getMappingService()
			        .objectsToMap(rootObject, recordName, mappingInformation, mappingFilter);

	        return fieldsMap;
        }

        /// <summary>
        /// Sends a copy of the record to each of the given connections.
        /// </summary>
        public void sendRecordToConnection(Record record, params Connection[] destination) {
            Record clone;
            lock(connectionClients) {
                // Each destination gets its own copy, so a connection that changes the record it
                // receives cannot affect what the next connection gets.
                foreach( Connection connection in destination ) {
			        // if there are more than one destination we need to make sure the record is only written once in the pipeline

			        // create a copy of the record
			        clone = new Record(record);

			        if (logger.IsDebugEnabled)
			        {
				        logger.Debug("passing record " + record.getName()
						        + " to Connection " + connection.getName());
			        }

			        connection.sendRecord(clone);
		        }
            }
        }

        /// <summary>
        /// Returns a <code>IList</code> containing the Connections which can be identified by the given object.
        /// </summary>
        /// <param name="o">object identifying one or more Connections. This can be either an instance of
        /// Connection or a String containing the SenderID of one or more connections (comma-separated).</param>
        public IList<BaseConnection> getConnections(object o) {
            IList<BaseConnection> connections;
            lock(connectionClients) {
                connections = new List<BaseConnection>();
                if (o is Connection) {
                    Connection c = (Connection) o;
                    connections.Add(c);
                } else if (o is ConnectionGroup) {
                    ConnectionGroup cg = (ConnectionGroup) o;
                    // For a group the group's own list is returned, not a copy, so a caller that
                    // adds to or removes from the result changes the group.
                    connections = cg.getConnections();
                } else if (o is de.selvovio.aurelio.core.connectivity.WorkflowTriggerConnectivity) {
                    de.selvovio.aurelio.core.connectivity.WorkflowTriggerConnectivity wtc = (de.selvovio.aurelio.core.connectivity.WorkflowTriggerConnectivity) o;
                    connections.Add(wtc.getConnection());
                } else if (o is String) {
                    string s = (String) o;
                    // A string such as "a, b" gives the names "a" and "b" after trimming. Names
                    // that match neither a group nor a connection are skipped without an error, so
                    // a misspelt name just yields fewer destinations.
                    string[] nameTokens = s.Split(',');
                    foreach (string name in nameTokens) {
                        string cleaned = name.Trim();

                        // check if it's a conngroup first
                        ConnectionGroup connGroup;
                        // Group names are looked up first and are case-sensitive, while the
                        // connection lookup that follows ignores case. A group and a connection
                        // with the same name always resolve to the group.
                        connectionGroups.TryGetValue(cleaned, out connGroup);
                        if (connGroup != null) {
                            foreach (BaseConnection groupConnection in connGroup.getConnections()) {
                                // A connection named both directly and through its group is added
                                // twice and would receive the record twice.
                                connections.Add(groupConnection);
                            }
                        } else {
                        // it must be a connection
                            BaseConnection connection = getConnectionBySenderID(cleaned);
                            if (connection != null) {
                                connections.Add(connection);
                            }
                        }
                    }
                }
            }
            // Any other type of object, including null, gives an empty list, so sending to it does
            // nothing.
            return connections;
        }

        /// <summary>
        /// Register the given ConnectionGroup (if it is not already registered) and start
        /// all of its connections.
        /// </summary>
        /// <param name="name">the name under which to register the connection</param>
        /// <param name="connectionGroup">the group to register</param>
        /// <param name="mapi">if not null, inject this as the mapping information
        /// (overriding per-connection mapping information)</param>
        public void addConnectionGroup(string name, ConnectionGroup connectionGroup, MappingInformation mapi) {
            lock (connectionClients) {
                // Registering under an existing name replaces that group in the map. Clients
                // already running for the old group's connections are not stopped here.
                connectionGroups[name] = connectionGroup;
                foreach (BaseConnection connection in connectionGroup.getConnections()) {
                    if (mapi != null) {
                        mappingOverrides[connection] = mapi;
                    }
                    ConnectionClient connectionClient = makeConnectionClient(connection);
                    connectionClient.start();
                    // A connection that already had a client gets a new client started for it, and
                    // the old client stays running but is no longer in the map.
                    connectionClients[connection] = connectionClient;
                }
            }
        }

        public BaseConnection getConnectionBySenderID(string s) {
            lock (connectionClients) {
                foreach (ConnectionGroup cg in connectionGroups.Values) {
                    foreach (BaseConnection c in cg.getConnections()) {
                        // Sender IDs are compared without regard to case, and the first match
                        // across all groups wins, so equal sender IDs in two groups hide the later
                        // one.
                        if (c.getSenderID().Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            return c;
                        }
                    }
                }
                // Callers must check for null; processCommand turns it into an "Unknown
                // connection" exception.
                return null;
            }
        }

        /// <summary>
        /// Start all connections.
        /// </summary>
        public void startAllConnections() {
            lock (connectionClients) {
                foreach (ConnectionGroup cg in connectionGroups.Values) {
                    foreach (BaseConnection c in cg.getConnections()) {
                        startConnection(c, false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Request all connections to stop.
        /// </summary>
        /// <remarks>Connections will not stop instantly.</remarks>
        public void requestStopAllConnections() {
            lock (connectionClients) {
                foreach (ConnectionGroup cg in connectionGroups.Values) {
                    foreach (BaseConnection c in cg.getConnections()) {
                        stopConnection(c);
                    }
                }
            }
        }

        /// <summary>
        /// Start the connection, unless it is disabled.
        /// </summary>
        /// <param name="force">start the connection, even if it's disabled.</param>
        public void startConnection(BaseConnection connection, bool force) {
            lock (connectionClients) {
                try {
                    // Starting a connection that is already started is only logged, so
                    // startAllConnections can be called again without restarting live connections.
                    if (connection.isStarted()) {
                        logger.Info("Cannot start connection '" + connection.getSenderID() + "' because it is already started");
                        return;
                    }
                    // The connection is reconfigured before its status is checked, so an updated
                    // configuration can move it into or out of DISABLED or INVALID before the
                    // decision is made.
                    connectionSource.configureConnection(connection);
                    if (force || (connection.getStatus() != ConnectionStatus.DISABLED && connection.getStatus() != ConnectionStatus.INVALID)) {
                        logger.Info("Starting connection " + connection.getSenderID());
                        connection.startConnection();
                    }
                } catch (LocalizedRuntimeException aure) {
                    logger.Error(aure);
                } catch (Exception e) {
                    logger.Error(new de.selvovio.aurelio.core.util.LocalizedErrorMessage("AU-CM-E001", "Error while starting connection {0}: {1}", 
                                                                             connection.getName(), e.Message));
                }
            }
        }

        /// <summary>
        /// Stop the connection.
        /// </summary>
        public void stopConnection(BaseConnection connection) {
            lock (connectionClients) {
                try {
                    // Only started connections are stopped, so requestStopAllConnections can run
                    // over every group without failing on connections that were never started.
                    if (connection.isStarted()) {
                        logger.Info("Stopping connection " + connection.getSenderID());
                        connection.stopConnection();
                    } else {
                        logger.Info("Cannot stop connection because it is in status " + connection.getStatus());
                    }
                } catch (Exception e) {
                    logger.Error(new de.selvovio.aurelio.core.util.LocalizedErrorMessage("AU-CM-E002", "Error while stopping connection {0}: {1}", 
                                                                             connection.getName(), e));
                }
            }
        }

        /// <summary>
        /// Get all connection groups.
        /// </summary>
        public IDictionary<string, ConnectionGroup> getConnectionGroups() {
            // The live dictionary is returned; changes made by callers bypass the lock on
            // connectionClients.
            return connectionGroups;
        }

        string name = defaultServiceName;
        public void setName(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return getName();
            }
            set
            {
                setName(value);
            }
        }

        ServiceContainer instance;
        public void setInstance(ServiceContainer instance)
        {
            if (instance == null)
            {
                // Null is rejected here, but configure assigns the container directly without this
                // check.
                throw new Exception("Instance must not be null");
            }
            this.instance = instance;
        }

        public ServiceContainer getInstance()
        {
            return instance;
        }

        public ServiceContainer Instance
        {
            get
            {
                return getInstance();
            }
            set
            {
                setInstance(value);
            }
        }

        public void start() {
            lock (connectionClients) {
                foreach (ConnectionGroup cg in connectionGroups.Values) {
                    foreach (BaseConnection c in cg.getConnections()) {
                        if (!connectionClients.ContainsKey(c)) {
                            ConnectionClient cc = makeConnectionClient(c);
                            cc.start();
                            connectionClients[c] = cc;
                        }
                    }
                }
            }
            startAllConnections();
        }

        public void stop() {
            // Connections are stopped first, then their client threads are told to stop, so each
            // thread's onStop can still drain what the connection produced before it stopped.
            lock(connectionClients) {
                requestStopAllConnections();
                foreach (ConnectionClient cc in connectionClients.Values) {
                    cc.requestStop();
                }
                // Groups stay registered after the clients are cleared, so start can create new
                // clients for them and start their connections again.
                connectionClients.Clear();
            }
        }

        public void configure(ServiceContainer instance) {
            this.instance = instance;
            this.refreshConnections();
        }

        private ConnectionSource connectionSource;
        public ConnectionSource getConnectionSource() {
            return connectionSource;
        }

        public void setConnectionSource(ConnectionSource connectionSource) {
            this.connectionSource = connectionSource;
            // Only a dynamic source reports changes one at a time through connectionUpdated,
            // connectionDeleted and allConnectionsChanged. Other sources change things only
            // through refreshConnections.
            if (connectionSource is DynamicConnectionSource) {
                ((DynamicConnectionSource) connectionSource).addConnectionSourceListener(this);
            }
        }

        public ConnectionSource ConnectionSource
        {
            get
            {
                return getConnectionSource();
            }
            set
            {
                setConnectionSource(value);
            }
        }

        /// <summary>
        /// Refreshes all connections.
        /// 
        /// This is called when the connection sources changes all connections
        /// at once, perhaps complete replacing them. Existing connections which
        /// have not changed are not changed.
        /// </summary>
        public void refreshConnections() {
            lock (connectionClients) {
                // we need to keep track of all connections which are no longer there and are still active
                ISetCollection<BaseConnection> inactiveConnections = new HashSetCollection<BaseConnection>();
                foreach (ConnectionClient connectionClient in connectionClients.Values) {
                    BaseConnection conn1 = connectionClient.getConnection();
                    if (!conn1.isStarted()) {
                        // only look at non-active connections since we mustn't stop already started connections
                        inactiveConnections.Add(conn1);
                    }
                }
                
                IList<ConnectionInfo> connectionList = connectionSource.getConnections();
                
                foreach (ConnectionInfo connectionInfo in connectionList) {
	                // Existing connections are matched by group name and by sender ID with a
	                // case-sensitive comparison, unlike getConnectionBySenderID. A changed group
	                // name or a change of case therefore makes a new connection.
	                BaseConnection connection = this.getConnection(connectionInfo.getGroupName(), connectionInfo.getSenderID());

	                // if the connection does not exist we create it
	                if (connection == null) {
		                connection = connectionSource.makeNewConnection(connectionInfo);

		                connection.setSenderID(connectionInfo.getSenderID());
		                connection.setName(connectionInfo.getName());

		                // This creates the group if it is missing, so a group only has to be named
		                // by the source to exist.
		                ConnectionGroup connectionGroup = getConnectionGroup(connectionInfo.getGroupName());
		                connection.setConnectionGroup(connectionGroup);
		                connectionGroup.addConnection(connection);

		                ConnectionClient newConnectionClient = makeConnectionClient(connection);
		                // The client thread starts here, but the connection itself is not started;
		                // callers such as allConnectionsChanged start it afterwards.
		                newConnectionClient.start();
		                connectionClients[connection] = newConnectionClient;
	                } else {
		                // An existing connection keeps its current client and settings. Changes to
		                // its info are picked up only through connectionUpdated or when it is next
		                // configured on start.
		                inactiveConnections.Remove(connection);                	
	                }
                }

                foreach (BaseConnection inactiveConnection in inactiveConnections) {
                    // all connections left in inactiveConnections should be removed
                    removeConnectionClient(inactiveConnection);
                }
            }
        }

        /// <summary>
        /// Remove all connections from the fields connectionClients and ConnectionGroups which are equal to the
        /// given inactiveConnection 
        /// </summary>
        /// <param name="inactiveConnection"></param>
        private void removeConnectionClient(BaseConnection inactiveConnection) {
            // remove it from the connectionGroups since we create a new connection the groups will use a reference to the new connection
            // ('equal' but not the same)
            foreach (ConnectionClient conClient in this.connectionClients.Values) {
                if (inactiveConnection.Equals(conClient.getConnection())) {
                    conClient.requestStop();
                    // The key used is the client's own connection, which can be a different object
                    // that compares equal to the given one.
                    this.connectionClients.Remove(conClient.getConnection());

                    ConnectionGroup connectionGroup = inactiveConnection.getConnectionGroup();
                    connectionGroup.getConnections().Remove(inactiveConnection);
                    // A group left with no connections is dropped from connectionGroups, so the
                    // next refresh creates a fresh group under the same name.
                    if (connectionGroup.getConnections().Count == 0) {
                        this.connectionGroups.Remove(connectionGroup.getName());
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Mapping information given to addConnectionGroup, keyed by connection. It overrides the
        /// source's mapping for incoming and outgoing records, also after a stop and start.
        /// </summary>
        private readonly IDictionary<BaseConnection, MappingInformation> mappingOverrides = new Dictionary<BaseConnection, MappingInformation>();

        private MappingInformation getMappingInformation(BaseConnection connection) {
            MappingInformation mappingInformation;
            if (!mappingOverrides.TryGetValue(connection, out mappingInformation) && this.connectionSource != null) {
                mappingInformation = this.connectionSource.getMappingInformation(connection);
            }
            return mappingInformation;
        }

        private ConnectionClient makeConnectionClient(BaseConnection connection) {
            // With no source set and no override, the processor gets null mapping information.
            MappingInformation mappingInformation = getMappingInformation(connection);
            MessageProcessor messageProcessor = messageProcessorFactory.createMessageProcessor(connection, mappingInformation, instance);
            return new ConnectionClient(connection, messageProcessor);
        }

        private BaseConnection getConnection(string groupName, string senderID) {
            lock (connectionClients) {
		        ConnectionGroup connectionGroup;
                connectionGroups.TryGetValue(groupName, out connectionGroup);
		        if (connectionGroup != null) {
			        foreach (BaseConnection connection in connectionGroup.getConnections()) {
				        // Case-sensitive, unlike getConnectionBySenderID.
				        if (connection.getSenderID().Equals(senderID)) {
					        return connection;
				        }
			        }
		        }
		        return null;
            }
        }

        /// <summary>
        /// Returns existing connection group with the given name or a new connection group is created if none exists.
        /// </summary>
        /// <param name="connectionGroupName"></param>
        private ConnectionGroup getConnectionGroup(string connectionGroupName) {
            lock (connectionClients) {
	            ConnectionGroup connectionGroup;
                connectionGroups.TryGetValue(connectionGroupName, out connectionGroup);
	            if (connectionGroup == null) {
		            connectionGroup = new ConnectionGroup(connectionGroupName);
		            this.connectionGroups[connectionGroupName] = connectionGroup;
	            }
	            return connectionGroup;
            }
        }

        public string getName()
        {
            return name;
        }


        /// <summary>
        /// Processes the given commands.
        /// 
        /// Supported commands: SendObjectToConnection, queryConnections, startConnection, stopConnection
        /// </summary>
        public object processCommand(string command, params object[]parameter)
        {
	        if(command.Equals("SendObjectToConnection", StringComparison.OrdinalIgnoreCase)) {
                // Exactly two parameters are needed: the object, and a destination whose ToString
                // is used as the comma-separated list of names, so groups and connection objects
                // are turned into text first.
                if(parameter.Length != 2) {
                    throw new Exception("Wrong number of parameters in call to" + command);
                }
                object _object_ = parameter[0];
                string destination = parameter[1].ToString();
                sendObjectToConnection(_object_, destination, null, null, null);
                return null;
	        } else if (command.Equals("queryConnections", StringComparison.OrdinalIgnoreCase)) {
		        XmlDocument document = de.selvovio.aurelio.core.util.xml.XmlTools.createDocument();
		        XmlElement connectionGroupsElement = de.selvovio.aurelio.core.util.xml.XmlTools.addElement(document, "connectiongroups");
		        // The groups are read without taking the lock, so a refresh running at the same
		        // time can change the collections while this loop enumerates them.
		        foreach (ConnectionGroup connectionGroup in connectionGroups.Values) {
			        XmlElement connectionGroupElement = de.selvovio.aurelio.core.util.xml.XmlTools.addElement(connectionGroupsElement, "connectiongroup");
			        de.selvovio.aurelio.core.util.xml.XmlTools.addAttribute(connectionGroupElement, "name", connectionGroup.getName());
			        foreach (BaseConnection connection in connectionGroup.getConnections()) {
				        XmlElement connectionElement = de.selvovio.aurelio.core.util.xml.XmlTools.addElement(connectionGroupElement, "connection");
				        de.selvovio.aurelio.core.util.xml.XmlTools.addAttribute(connectionElement, "name", connection.getName());
				        de.selvovio.aurelio.core.util.xml.XmlTools.addAttribute(connectionElement, "senderid", connection.getSenderID());
				        de.selvovio.aurelio.core.util.xml.XmlTools.addAttribute(connectionElement, "receiverid", connection.getReceiverID());
			        }
		        }
		        return document;
	        } else if (command.Equals("startConnection", StringComparison.OrdinalIgnoreCase)
			        || command.Equals("stopConnection", StringComparison.OrdinalIgnoreCase)) {
		        if (parameter == null || parameter.Length != 1) {
			        throw new Exception("Wrong number of parameters for command 'startConnection'");
		        }

		        string senderid = "";
		        // The sender ID can come from the "senderid" key of a property map. If that key is
		        // missing, TryGetValue sets it to null and the lookup below then throws on a null
		        // sender ID.
		        if (parameter[0] is IDictionary<string, string>) {
			        IDictionary<string, string> messagePropertyMap = (IDictionary<string, string>) parameter[0];
			        messagePropertyMap.TryGetValue("senderid", out senderid);
		        } else {
			        senderid = parameter[0].ToString();
		        }

		        BaseConnection connection = getConnectionBySenderID(senderid);
		        if (connection == null) {
			        throw new Exception("Unknown connection '" + senderid + "'");
		        }

		        if (command.Equals("startConnection", StringComparison.OrdinalIgnoreCase)) {
			        // This calls the connection directly, skipping the already-started check, the
			        // configuration step and the DISABLED/INVALID check that startConnection
			        // applies.
			        connection.startConnection();
		        } else {
			        connection.stopConnection();
		        }

		        XmlDocument resultDocument = de.selvovio.aurelio.core.util.xml.XmlTools.createDocument();
		        de.selvovio.aurelio.core.util.xml.XmlTools.addElement(resultDocument, "done");
		        return resultDocument;
	        } else {
		        throw new Exception("Command '" + command + "' is not supported by this service");
	        }
        }

        public MessageProcessorFactory getMessageProcessorFactory() {
            return messageProcessorFactory;
        }

        public void setMessageProcessorFactory(MessageProcessorFactory messageProcessorFactory) {
            this.messageProcessorFactory = messageProcessorFactory;
        }

        public MessageProcessorFactory MessageProcessorFactory {
            get {
                return getMessageProcessorFactory();
            }
            set {
                setMessageProcessorFactory(value);
            }
        }

        public IDictionary<string, ConnectionGroup> ConnectionGroups {
            get {
                return getConnectionGroups();
            }
        }

        public void connectionUpdated(ConnectionInfo connectionInfo) {
            lock(connectionClients) {
                BaseConnection connection = getConnection(connectionInfo.getGroupName(), connectionInfo.getSenderID());
                if(connection != null) {
                    // The stop and start go through the checked methods, so a connection that the
                    // update made disabled or invalid stays stopped.
                    logger.Info("Connection '" + connection.getSenderID() + "' was modified. Restarting connection to");
                    // stop and start the connection
                    stopConnection(connection);
                    startConnection(connection, false);
                }
            }
        }

        public void connectionDeleted(ConnectionInfo connectionInfo) {
            lock(connectionClients) {
                BaseConnection connection = getConnection(connectionInfo.getGroupName(), connectionInfo.getSenderID());
                if(connection != null) {
                    logger.Info("Connection '" + connection.getSenderID() + "' was removed. Stopping connection");
                    stopConnection(connection);
                    // The connection is stopped before its client is removed, so the client's
                    // onStop can still drain the messages that are left.
                    this.removeConnectionClient(connection);
                }
            }
        }

        public void allConnectionsChanged() {
            lock (connectionClients) {
                // Everything is stopped first so that refreshConnections, which keeps started
                // connections, treats every connection as inactive and removes the ones the source
                // no longer lists. Then everything that is left is started again.
                requestStopAllConnections();
                refreshConnections();
                startAllConnections();
            }
        }
		
		public class MappingWorkflow : de.selvovio.aurelio.core.workflow.Workflow {
			private de.selvovio.aurelio.core.workflow.Workflow wrappedWorkflow;
			private de.selvovio.aurelio.core.mapping.MappingInformation mappingInformation;
			private de.selvovio.aurelio.core.mapping.MappingService mappingService;

            public MappingWorkflow(de.selvovio.aurelio.core.workflow.Workflow wrappedWorkflow, de.selvovio.aurelio.core.mapping.MappingInformation mappingInformation,
					de.selvovio.aurelio.core.mapping.MappingService ms) : base(wrappedWorkflow.getName(), null) {
				this.wrappedWorkflow = wrappedWorkflow;
				this.mappingInformation = mappingInformation;
				this.mappingService = ms;
			}

			public override object execute(object o, WorkflowContext workflowContext) {
				// Throws InvalidCastException if the input is not a Record.
				Record record = (Record) o;
				IList<object> mappedRecords;
                try {
                    // The record's fields are mapped into objects for the wrapped workflow. When
                    // the mapping gives nothing, the raw record is passed on instead, so the
                    // workflow never receives an empty list.
                    mappedRecords = mappingService.mapToObjects(record.getFields(), record.getName(), mappingInformation, workflowContext);
                    if(mappedRecords.Count == 0) {
                        mappedRecords.Add(record);
                    }
				} catch (de.selvovio.aurelio.core.util.LocalizedRuntimeException localizedException) {
					// A mapping failure becomes a workflow abort carrying the same localized
					// message, and the wrapped workflow is never run.
					throw new de.selvovio.aurelio.core.util.WorkflowAbortedException(localizedException.getLocalizedErrorMessage());
				}
				return wrappedWorkflow.execute(mappedRecords, workflowContext);
			}
		}

    }
}
