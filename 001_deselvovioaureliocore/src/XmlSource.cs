/*
 * Reads connection and workflow definitions from a list of XML configuration files and turns them
 * into ConnectionInfo lists, configured connections and Workflow objects. Every public lookup
 * first calls loadFiles, which reloads only files whose write time is newer than the one recorded
 * at their last successful load, after dropping what that file contributed before. Elements are
 * cached by sender ID and by workflow name, with a reverse map from each element to its file.
 * makeNewConnection creates a connection through the first protocol loader that knows the protocol
 * name, and configureConnection applies an element's attributes, protocol, device and parameters
 * to an existing connection that is not started. Available workflows are the directly supplied
 * ones plus a fresh parse of every cached workflow element.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.connectivity.device;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;

using de.selvovio.aurelio.core.workflow;

using log4net;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core
{
    /**
     * A configuration source based on XML files.
     */
    public class XmlSource : ConnectionSource, WorkflowSource
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(XmlSource));

        /// <summary>
        /// Returns the embedded startup schema, which loadFile hands to XmlDocumentLoader together
        /// with each configuration file.
        /// </summary>
        public static Stream getStartupSchemaStream()
        {
            return typeof(XmlSource).Assembly.GetManifestResourceStream("de.selvovio.aurelio.resources.xsd.StartupSchema.xsd");
        }

        /// <summary>
        /// The list is processed in order on every loadFiles call. When two elements share a sender
        /// ID or workflow name, the one processed most recently replaces the other in the caches.
        /// </summary>
        private IList<string> configFiles = new List<string>(); // string = filename
        private IList<ProtocolLoader> protocolLoaders;
        /// <summary>
        /// getMappingInformation prepends this by plain string concatenation, so a non-empty value
        /// needs a trailing separator. The empty default makes mapping paths relative to the
        /// current directory.
        /// </summary>
        private string mappingDirectory = "";
        private string protocolDirectory = "";

        /// <summary>
        /// These caches stay in step. Every element stored in connectionElements or
        /// workflowElements also has an entry in elementFromFile naming its file's full path, and
        /// clearPreviousEntriesFromFile relies on that when it looks elements up with the indexer.
        /// </summary>
        private IDictionary<string, XmlElement> connectionElements = new Dictionary<string, XmlElement>();  // XmlElement = connectionElement, string = senderid
        private IDictionary<string, XmlElement> workflowElements = new Dictionary<string, XmlElement>();  // XmlElement = workflowElement, string = workflowname
        /// <summary>
        /// Keyed by FileInfo.FullName, so the same file listed under two relative spellings shares
        /// one timestamp.
        /// </summary>
        private IDictionary<string, DateTime> fileTimestamps = new Dictionary<string, DateTime>();  // string = filename, DateTime = timestamp
        private IDictionary<XmlElement, string> elementFromFile = new Dictionary<XmlElement, string>();

        private DeviceFactory deviceFactory = new DefaultDeviceFactory();
        private XmlDeviceConfigurator xmlDeviceConfigurator = new XmlDeviceConfigurator();
        /// <summary>
        /// Workflows supplied directly rather than through XML; getAvailableWorkflows lists them
        /// ahead of the parsed ones.
        /// </summary>
        private ICollection<Workflow> workflows = new List<Workflow>();

        public XmlSource() : base()
        {
            // The order matters because makeNewConnection asks loaders in list order and takes the
            // first non-null connection. DirectLinkProtocolLoader therefore gets the first chance
            // at every protocol name.
            protocolLoaders = new List<ProtocolLoader>();
            protocolLoaders.Add(new DirectLinkProtocolLoader());
            protocolLoaders.Add(new XmlFileProtocolLoader());
        }

        /** 
         * This method returns a list of all configured connections as defined in
         * the configuration files.
         */
        public virtual IList<ConnectionInfo> getConnections()
        {
            // Changed files are reloaded first so the result reflects the current files.
            loadFiles();
            ICollection<XmlElement> xmlElementList = connectionElements.Values;
            IList<ConnectionInfo> connectionList = new List<ConnectionInfo>();

            foreach (XmlElement connectionElement in xmlElementList)
            {
                // One ConnectionInfo is built per cached connection element, in dictionary order.
                ConnectionInfo connectionInfo = makeConnectionInfo(connectionElement);
                connectionList.Add(connectionInfo);
            }

            return connectionList;
        }

        /**
         * This method configures an existing connection based on the configuration 
         * files. It is necessary because received connection cannot be configured
         * via config files and TCP tunnels need to be configured because they cannot
         * be configured with connection scripts.
         */
        public void configureConnection(BaseConnection connection)
        {
            // Configuration rewrites status, mode and protocol, so a started connection is
            // refused; every other status is accepted.
            if (connection.getStatus() == ConnectionStatus.STARTED)
            {
                throw new Exception("Cannot configure a running connection");
            }

            loadFiles();
            XmlElement xmlElement;


            // The lookup key is the connection's sender ID, matching the senderid attribute stored
            // by processConnectionElements.
            connectionElements.TryGetValue(connection.getSenderID(), out xmlElement);

            if (xmlElement == null)
            {
                throw new Exception("Connection with senderID '" + connection.getSenderID() + "' does not exist in the config files");
            }

            // Attributes are applied first; invalid talkingto or status values throw here, before
            // any protocol is loaded.
            setConnectionProperties(connection, xmlElement);
            // Resolved before the protocol check, so a connection with several device children
            // fails with the device error first.
            XmlElement deviceElement = getActualDeviceElement(xmlElement);

            String protocolName = XmlTools.safeGetAttrib(xmlElement, "protocol", false);
            if (protocolName.Equals(""))
            {
                throw new Exception("Cannot configure connection " +
                    connection.getSenderID() + ". No protocol given");
            }


            // Only the device child's element name is passed on as the device type. For example,
            // <device><serial/></device> yields "serial". The value is null when there is no
            // usable device child.
            load(connection, protocolName, deviceElement == null ? null : deviceElement.Name);

            // Device configuration from the device element is applied only when the connection is
            // a Connection; other BaseConnection types skip this step.
            if (connection is Connection)
            {
                Device device = ((Connection)connection).getLowLevelProtocol().getDevice();
                xmlDeviceConfigurator.configure(device, deviceElement);
            }

            // Parameters are written into the connection's scope last, after the protocol has been
            // loaded.
            setConnectionParameter(connection, xmlElement);
        }

        /// <summary>
        /// Gives this source's directories to the connection's own protocol loader, not to the
        /// protocolLoaders list. A directory is filled in only where the loader has none, so a
        /// directory set on the loader itself is kept.
        /// </summary>
        private void load(BaseConnection connection, String protocolName, String deviceType)
        {
            ProtocolLoader protocolLoader = connection.getProtocolLoader();
            if (protocolLoader is XmlFileProtocolLoader)
            {
                XmlFileProtocolLoader xmlFileProtocolLoader = (XmlFileProtocolLoader)protocolLoader;
                if (xmlFileProtocolLoader.getProtocolDirectory() == null)
                {
                    xmlFileProtocolLoader.setProtocolDirectory(protocolDirectory);
                }
            }

            if (protocolLoader is DirectLinkProtocolLoader)
            {
                DirectLinkProtocolLoader directLinkProtocolLoader = (DirectLinkProtocolLoader)protocolLoader;
                if (directLinkProtocolLoader.getMappingDirectory() == null)
                {
                    directLinkProtocolLoader.setMappingDirectory(mappingDirectory);
                }
            }
            protocolLoader.load(connection, protocolName, deviceType);
        }

        /**
         * This method returns what seems to be the device element of a 
         * connection element. The device element is used to describe the
         * capabilities of the device the connection is to. A device element is 
         * not mandatory and thus might not exist. Thus the device element returned
         * can be null.
         */
        private XmlElement getActualDeviceElement(XmlElement connectionElement)
        {
            // SelectSingleNode("device") looks only at direct children named device and takes the
            // first one.
            XmlElement deviceElement = (XmlElement)connectionElement.SelectSingleNode("device");
            if (deviceElement == null || deviceElement.SelectNodes("./*").Count == 0)
            {
                return null;
            }

            if (deviceElement.SelectNodes("./*").Count == 1)
            {
                return (XmlElement)deviceElement.SelectNodes("./*")[0];
            }

            // Two or more child elements are ambiguous, so this is an error rather than a choice.
            throw new Exception("Cannot determine device. More than one device specified");
        }

        /**
         * This method configures an existing connection based on the connection scripts.
         */
        private void setConnectionProperties(BaseConnection connection, XmlElement connectionElement)
        {
            String connectionID = XmlTools.safeGetAttrib(connectionElement, "id", true);
            String status = XmlTools.safeGetAttrib(connectionElement, "status", true);
            String name = XmlTools.safeGetAttrib(connectionElement, "name", true);
            String talkingTo = XmlTools.safeGetAttrib(connectionElement, "talkingto", true);
            String receiverID = XmlTools.safeGetAttrib(connectionElement, "receiverid", true);
            // 30000 for the reply timeout and 0 for both poll cycle bounds are the fallback values
            // passed to safeGetIntegerAttrib.
            int replyTimeout = XmlTools.safeGetIntegerAttrib(connectionElement, "replytimeout", 30000);
            int min = XmlTools.safeGetIntegerAttrib(connectionElement, "minpollcycle", 0);
            int max = XmlTools.safeGetIntegerAttrib(connectionElement, "maxpollcycle", 0);

            // A connection without its own talkingto inherits the attribute from its parent
            // connectiongroup element.
            if (talkingTo.Equals(""))
            {
                XmlElement parent = (XmlElement)connectionElement.ParentNode;
                talkingTo = XmlTools.safeGetAttrib(parent, "talkingto", true);
            }
            
            Mode mode;

            if (talkingTo.Equals("host"))
            {
                mode = Mode.TALKING_TO_HOST;
            }
            else if (talkingTo.Equals("instrument"))
            {
                mode = Mode.TALKING_TO_INSTRUMENT;
            }
            else
            {
                // Any other value, including an empty one after the parent fallback, is rejected.
                throw new Exception("invalid property value '" + talkingTo
                    + "' for property talkingto");
            }

            // An empty status means STOPPED; "ignored" and "disabled" are the only other accepted
            // values.
            ConnectionStatus connectionStatus = ConnectionStatus.STOPPED;
            if (status.Equals("ignored"))
            {
                connectionStatus = ConnectionStatus.IGNORED;
            }
            else if (status.Equals("disabled"))
            {
                connectionStatus = ConnectionStatus.DISABLED;
            }
            else if (!status.Equals(""))
            {
                throw new Exception("Invalid property value '" + status + " for property status");
            }

            // Nothing is written to the connection until mode and status have both been validated,
            // so a bad value leaves the connection unchanged.
            connection.ConnectionID = connectionID;
            connection.setMinPoll(min);
            connection.setMaxPoll(max);
            connection.setReplyTimeout(replyTimeout);
            connection.setReceiverID(receiverID);
            connection.setName(name);
            connection.setMode(mode);
            connection.setStatus(connectionStatus);
        }

        private void setConnectionParameter(BaseConnection connection, XmlElement connectionElement)
        {
            // Each parameter element is handled on its own. A value that fails to parse is logged
            // and skipped, and the remaining parameters are still applied.
            foreach (XmlElement parameterElement in connectionElement.SelectNodes("parameter"))
            {
                String paramName = XmlTools.safeGetAttrib(parameterElement, "name", true);
                String paramValue = XmlTools.safeGetAttrib(parameterElement, "value", false);
                // The value attribute text goes through the script ValueParser, so it must be
                // written in that value syntax rather than as plain text.
                Scanner parameterScanner = new Scanner(new StringReader(paramValue));
                ValueParser valueParser = new ValueParser();
                Value paramValue1 = valueParser.parse(parameterScanner, "parameter");
                if (paramValue1 is ValueInvalid)
                {
                    logger.Error(new LocalizedErrorMessage("AU-XS-E001",
                            "Error evaluating parameter {0}: {1}", paramName, paramValue1));
                }
                else
                {
                    Context noContext = null;
                    connection.getScope().setValue(paramName, paramValue1, noContext);
                }

            }
        }

        /**
         * This method returns mapping information for a given connection.
         */
        public virtual MappingInformation getMappingInformation(BaseConnection connection)
        {
            ConnectionGroup connectionGroup = connection.getConnectionGroup();
            // The mapping file is named after the connection's group. For example,
            // mappingDirectory "maps/" and group "lab" give "maps/lab.xml".
            return getMappingInformation(getMappingDirectory() + connectionGroup.getName() + ".xml",
                false);
        }

        /// <summary>
        /// When returnNullOnException is false, a load failure is logged and the MappingInformation
        /// created before the attempt is still returned. Null comes back only when the flag is true
        /// and loading failed.
        /// </summary>
        public MappingInformation getMappingInformation(String fileName, bool returnNullOnException)
        {
            MappingInformation mappingInformation = new MappingInformation();
            try
            {
                // FileShare.Read lets other readers open the same file while this stream is open.
                FileStream inputStream = new FileStream(fileName, FileMode.Open, 
                    FileAccess.Read, FileShare.Read);
                mappingInformation.load(inputStream);
            }
            catch (Exception e)
            {
                logger.Error(new LocalizedErrorMessage("AU-XS-E004",
                        "Could not load mapping information from file {0}: {1}",
                        fileName, e));
                if (returnNullOnException)
                {
                    return null;
                }
            }

            return mappingInformation;
        }

        /**
         * This method loads, parses and caches all configuration files given in the
         * configFiles property. A file is only loaded and parsed if it was either not 
         * loaded at all before or it was changed since the last load.
         * <p>
         * Any exceptions in config files or loading and parsing are logged and the offending
         * file is skipped.
         */
        private void loadFiles()
        {

            logger.Debug("Processing config files");
            foreach (String configFileName in configFiles)
            {
                FileInfo configFile = new FileInfo(configFileName);
                DateTime lastProcessedTimestamp;
                // A file with no recorded time gets default(DateTime), which is earlier than any
                // real write time, so a newly listed file is always loaded.
                fileTimestamps.TryGetValue(configFile.FullName, out lastProcessedTimestamp);
                if (configFile.LastWriteTime > lastProcessedTimestamp)
                {
                    // Old entries from this file are dropped before parsing, so a file that now
                    // fails to load contributes nothing until it loads successfully again.
                    clearPreviousEntriesFromFile(configFile.FullName);
                    try
                    {
                        loadFile(configFile); // throws exception
                        // A new FileInfo is taken because FileInfo caches its properties; this
                        // reads the write time again after the load.
                        configFile = new FileInfo(configFileName);
                        // The time is stored only after a successful load. A failed file keeps its
                        // old time, so the next call retries it even if it has not changed.
                        fileTimestamps[configFile.FullName] = configFile.LastWriteTime;

                    }
                    catch (Exception e)
                    {
                        // A failure affects only this file, and the loop carries on with the next
                        // one.
                        logger.Error(new LocalizedErrorMessage("AU-XS-E002",
                                "Error loading congfiguration file {0}: {1}",
                                configFileName, e.Message));
                    }

                }
                else
                {
                    logger.Debug("Skipping config file " + configFileName + " because it was not changed since last processing");
                }
            }
        }

        protected virtual void loadFile(FileInfo file)
        {
            FileStream instream = new FileStream(file.FullName, FileMode.Open,
                    FileAccess.Read, FileShare.Read);
            // Loading goes through XmlDocumentLoader with the startup schema stream; any exception
            // it raises propagates to loadFiles.
            XmlDocument xmlDocument = XmlDocumentLoader.loadDocument(instream, getStartupSchemaStream());

            XmlElement rootElement = xmlDocument.DocumentElement; 
            // Only a root element named configuration is accepted; anything else throws, and
            // loadFiles logs the error and skips the file.
            if (rootElement == null || !rootElement.Name.Equals("configuration"))
            {
                throw new Exception("Invalid configuration file");
            }

            // Connections are registered before workflows, both under the file's full path so they
            // can be cleared on the next reload.
            processConnectionElements(rootElement, file.FullName);
            processWorkflowElements(rootElement, file.FullName);
        }

        private void clearPreviousEntriesFromFile(String configFile)
        {
            // Keys are copied into a list first, because removing from a Dictionary while
            // enumerating its Keys would invalidate the enumeration.
            IList<string> senderIDList = new List<String>(connectionElements.Keys);

            foreach (string senderID in senderIDList)
            {
                XmlElement connectionElement = connectionElements[senderID];
                String element = elementFromFile[connectionElement];
                // The comparison is against full paths, matching what the process methods stored
                // for this file.
                if (element.Equals(configFile))
                {
                    connectionElements.Remove(senderID);
                    elementFromFile.Remove(connectionElement);
                }
            }

            // The same sweep for workflow elements; here the loop variable holds workflow names.
            senderIDList = new List<String>(workflowElements.Keys);
            foreach (string senderID in senderIDList)
            {
                XmlElement workflowElement = workflowElements[senderID];
                String element = elementFromFile[workflowElement];
                if (element.Equals(configFile))
                {
                    workflowElements.Remove(senderID);
                    elementFromFile.Remove(workflowElement);
                }
            }

        }

        private void processWorkflowElements(XmlElement rootElement, string configFile)
        {
            foreach (XmlElement workflowElement in rootElement.SelectNodes("workflow"))
            {
                String name = XmlTools.safeGetAttrib(workflowElement, "name", true);
                elementFromFile[workflowElement] = configFile;

                // A second workflow with the same name, in this file or another, replaces the
                // first one here.
                workflowElements[name] = workflowElement;

            }
        }

        private void processConnectionElements(XmlElement rootElement, string configFile)
        {
            // Only connection elements nested in a connectiongroup under the root are registered.
            // makeConnectionInfo and setConnectionProperties read that parent for the group name
            // and the talkingto fallback.
            foreach (XmlElement element in rootElement.SelectNodes("connectiongroup"))
            {
                foreach (XmlElement connectionElement in element.SelectNodes("connection"))
                {
                    String senderID = XmlTools.safeGetAttrib(connectionElement, "senderid", false);
                    elementFromFile[connectionElement] = configFile;
                    // Sender IDs are the cache key, so a duplicate senderid replaces the earlier
                    // element.
                    connectionElements[senderID] = connectionElement;
                }
            }
        }

        /**
         * This method returns a list of all configured workflows as defined in
         * the configuration files.
         */
        public IList<Workflow> getAvailableWorkflows()
        {
            loadFiles();
            ICollection<XmlElement> workflowElements = this.workflowElements.Values;
            IList<Workflow> workflowList = new List<Workflow>();

            // Directly supplied workflows come first, then one newly parsed Workflow per cached
            // element. The XML workflows are rebuilt on every call, so each call returns new
            // objects.
            foreach (Workflow workflow in workflows)
            {
                workflowList.Add(workflow);
            }

            foreach (XmlElement workflowElement in workflowElements)
            {
                // A step class that cannot be loaded makes parseWorkflow throw, which ends this
                // whole call rather than skipping the one workflow.
                Workflow workflow = parseWorkflow(workflowElement);
                workflowList.Add(workflow);
            }

            return workflowList;
        }

        private ConnectionInfo makeConnectionInfo(XmlElement connectionElement)
        {
            // The parent is the enclosing connectiongroup, whose name attribute becomes the group
            // name.
            XmlElement parent = (XmlElement)connectionElement.ParentNode;
            String groupName = XmlTools.safeGetAttrib(parent, "name", true);
            String senderid = XmlTools.safeGetAttrib(connectionElement, "senderid", false);
            String connectionID = XmlTools.safeGetAttrib(connectionElement, "id", false);
            String name = XmlTools.safeGetAttrib(connectionElement, "name", false);
            IDictionary<string, string> metadata = new Dictionary<string, string>();
            foreach (XmlElement metadataElement in connectionElement.SelectNodes("metadata"))
            {
                String metadataName = XmlTools.safeGetAttrib(metadataElement, "name", true);
                String metadataValue = XmlTools.safeGetAttrib(metadataElement, "value", false);
                // Repeated metadata names keep the last value.
                metadata[metadataName] = metadataValue;
            }

            ConnectionInfo info = new ConnectionInfo(connectionID, groupName, name, senderid, metadata);
            return info;
        }

        public IList<string> getConfigFiles()
        {
            return configFiles;
        }

        public void setConfigFiles(IList<String> configFiles)
        {
            // The list is stored as given, so later changes the caller makes to it affect which
            // files loadFiles processes.
            this.configFiles = configFiles;
        }


        public String getMappingDirectory()
        {
            return mappingDirectory;
        }

        public void setMappingDirectory(String mappingDirectory)
        {
            this.mappingDirectory = mappingDirectory;
        }


        private Workflow parseWorkflow(XmlElement workflowElement)
        {
            String name = XmlTools.safeGetAttrib(workflowElement, "name", true);
            Workflow workflow = new Workflow();
            workflow.setName(name);
            // Steps are added in document order, which is the order Workflow.execute runs them.
            foreach (XmlElement stepElement in workflowElement.SelectNodes("step"))
            {
                WorkflowStep step = parseWorkflowStep(stepElement);
                if (step != null)
                {
                    workflow.addWorkflowStep(step);
                }
            }

            return workflow;
        }

        private WorkflowStep parseWorkflowStep(XmlElement stepElement)
        {
            String className = XmlTools.safeGetAttrib(stepElement, "class", false);

            try
            {
                // The class attribute must be resolvable by Type.GetType, which needs an
                // assembly-qualified name unless the type is in the calling assembly or the core
                // library. An unresolved name gives null, so CreateInstance throws and the catch
                // below handles it like any construction failure.
                Type _class = Type.GetType(className);
                WorkflowStep step = (WorkflowStep)Activator.CreateInstance(_class);
                return step;
            }
            catch (Exception e)
            {
                logger.Error(new LocalizedErrorMessage("AU-XS-E003",
                        "Could not load class \"{0}\": {1}", className, e));
                // The error is logged here and then rethrown to the caller.
                throw e;
            }
        }

        public ICollection<Workflow> getWorkflows()
        {
            return workflows;
        }

        public void setWorkflows(ICollection<Workflow> workflows)
        {
            this.workflows = workflows;
        }

        public IList<ProtocolLoader> getProtocolLoaders()
        {
            return protocolLoaders;
        }

        public void setProtocolLoaders(IList<ProtocolLoader> protocolLoaders)
        {
            this.protocolLoaders = protocolLoaders;
        }

        public ProtocolLoader ProtocolLoader
        {
            set
            {
                setProtocolLoader(value);
            }
        }

        /// <summary>
        /// Replaces the whole list with a new DirectLinkProtocolLoader followed by the given
        /// loader. Any earlier loaders are dropped, and direct links keep precedence.
        /// </summary>
        public void setProtocolLoader(ProtocolLoader protocolLoader)
        {
            protocolLoaders = new List<ProtocolLoader>();
            protocolLoaders.Add(new DirectLinkProtocolLoader());
            protocolLoaders.Add(protocolLoader);
        }

        public DeviceFactory getDeviceFactory()
        {
            return deviceFactory;
        }

        public void setDeviceFactory(DeviceFactory deviceFactory)
        {
            this.deviceFactory = deviceFactory;
        }

        public XmlDeviceConfigurator getXmlDeviceConfigurator()
        {
            return xmlDeviceConfigurator;
        }

        public void setXmlDeviceConfigurator(XmlDeviceConfigurator xmlDeviceConfigurator)
        {
            this.xmlDeviceConfigurator = xmlDeviceConfigurator;
        }


        public BaseConnection makeNewConnection(ConnectionInfo connectionInfo)
        {
            loadFiles();
            XmlElement xmlElement;
            // Only the sender ID is used to find the element; the connection ID and metadata are
            // taken from the ConnectionInfo itself.
            connectionElements.TryGetValue(connectionInfo.getSenderID(), out xmlElement);
            if (xmlElement == null)
            {
                throw new Exception("Connection with senderID '"
                        + connectionInfo.getSenderID() 
                        + "' does not exist in the config files");
            }

            String protocolName = XmlTools.safeGetAttrib(xmlElement, "protocol", false);

            if (protocolName.Equals(""))
            {
                throw new Exception("Cannot configure connection "
                        + connectionInfo.getSenderID() + ". No protocol given");
            }

            // Loaders are asked in list order and the first non-null connection wins. Beyond the
            // ID and metadata, the returned connection is not configured from the element here.
            foreach (ProtocolLoader protocolLoader in protocolLoaders)
            {
                BaseConnection baseConnection = protocolLoader.getConnection(protocolName);
                if (baseConnection != null)
                {
                    baseConnection.setConnectionID(connectionInfo.getConnectionID());
                    foreach (KeyValuePair<string, string> metadata in connectionInfo.getMetadata())
                    {
                        baseConnection.setMetadata(metadata.Key, metadata.Value);
                    }
                    return baseConnection;
                }
            }

            // Reached when no loader recognizes the protocol name, including when the list is
            // empty.
            throw new Exception("Cannot configure connection " + connectionInfo.getSenderID() + ". Protocol " + protocolName + " is unknown");
        }

        public string getProtocolDirectory()
        {
            return protocolDirectory;
        }

        public void setProtocolDirectory(string protocolDirectory)
        {
            this.protocolDirectory = protocolDirectory;
        }


        public IList<Workflow> AvailableWorkflows
        {
            // Each read reloads changed files and reparses every workflow element.
            get { return getAvailableWorkflows(); }
        }

        public IList<String> ConfigFiles
        {
            get { return getConfigFiles(); }
            set { setConfigFiles(value); }
        }

        public virtual IList<ConnectionInfo> Connections
        {
            get { return getConnections(); }
        }

        public DeviceFactory DeviceFactory
        {
            get { return getDeviceFactory(); }
            set { setDeviceFactory(value); }
        }

        public String MappingDirectory
        {
            get { return getMappingDirectory(); }
            set { setMappingDirectory(value); }
        }
        
        public String ProtocolDirectory
        {
            get { return getProtocolDirectory(); }
            set { setProtocolDirectory(value); }
        }

        public IList<ProtocolLoader> ProtocolLoaders
        {
            get { return getProtocolLoaders(); }
            set { setProtocolLoaders(value); }
        }

        public ICollection<Workflow> Workflows
        {
            get { return getWorkflows(); }
            set { setWorkflows(value); }
        }

        public XmlDeviceConfigurator XmlDeviceConfigurator
        {
            get { return getXmlDeviceConfigurator(); }
            set { setXmlDeviceConfigurator(value); }
        }

    }
}
