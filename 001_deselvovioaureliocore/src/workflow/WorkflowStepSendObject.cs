/*
 * A workflow step that sends its input through the instance's ConnectivityService, making one send
 * per element when the input is a collection. It only works inside a workflow started by a
 * connectivity trigger. The trigger's record and record name are passed with each send, together
 * with the configured MappingFilterFactory. The input is returned unchanged.
 */
using System;
using System.Collections;
using log4net;

using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.connectivity;

namespace de.selvovio.aurelio.core.workflow
{
    public class WorkflowStepSendObject : WorkflowStep
    {
        private static ILog logger = LogManager.GetLogger(typeof(WorkflowStepSendObject));

        /// <summary>
        /// Looked up from the Instance on the first execute and kept in this field for later calls.
        /// </summary>
        private ConnectivityService connectivityService;

        private string destination = "";

        private MappingFilterFactory mappingFilterFactory;

        public WorkflowStepSendObject() { }

        public object execute(object _object_, WorkflowContext workflowContext)
        {
            // Fails before any lookup or send when the workflow was not started by a
            // WorkflowTriggerConnectivity.
            if (!(workflowContext.getTrigger() is WorkflowTriggerConnectivity))
                throw new Exception("cannot send object without connectivity trigger");

            WorkflowTriggerConnectivity triggerConnectivity = (WorkflowTriggerConnectivity)workflowContext.getTrigger();
            // Resolved through the overridable getDestination hook; the base version returns the
            // configured destination.
            object realDestination = getDestination(_object_, workflowContext);

            if (connectivityService == null)
            {
                Instance instance = workflowContext.getInstance();
                connectivityService = (ConnectivityService)instance.getServiceThatImplements(typeof(ConnectivityService));
                // Throws when the instance offers no service implementing ConnectivityService, so
                // nothing is sent.
                if (connectivityService == null)
                {
                    throw new Exception("No ConnectivityService available. Cannot send object");
                }
            }

            if (_object_ is ICollection)
            {
                ICollection coll = (ICollection)_object_;
                foreach (object o in coll)
                {
                    logger.Debug("Sending objects to connection/connectiongroup " + destination);
                    // When the trigger carries no record, both the record name and the record are
                    // passed as null.
                    connectivityService.sendObjectToConnection(o, realDestination, triggerConnectivity.getRecord() != null ? triggerConnectivity.getRecord().getName() : null, mappingFilterFactory, triggerConnectivity.getRecord());
                }
            }
            else
            {
                logger.Debug("Sending objects to connection/connectiongroup " + destination);
                connectivityService.sendObjectToConnection(_object_, realDestination, triggerConnectivity.getRecord() != null ? triggerConnectivity.getRecord().getName() : null, mappingFilterFactory, triggerConnectivity.getRecord());
            }

            return _object_;
        }

        /// <summary>
        /// A subclass can compute the target from the object or the context; the base version
        /// ignores both.
        /// </summary>
        protected virtual string getDestination(Object _object_, WorkflowContext workflowContext)
        {
            return destination;
        }

        public string getDestination()
        {
            return destination;
        }

        public void setDestination(string destination)
        {
            this.destination = destination;
        }

        public MappingFilterFactory getMappingFilterFactory()
        {
            return mappingFilterFactory;
        }

        public void setMappingFilterFactory(MappingFilterFactory mappingFilterFactory)
        {
            this.mappingFilterFactory = mappingFilterFactory;
        }

        public string Destination
        {
            get => getDestination();
            set => setDestination(value);
        }

        public MappingFilterFactory MappingFilterFactory
        {
            get => getMappingFilterFactory();
            set => setMappingFilterFactory(value);
        }
    }
}
