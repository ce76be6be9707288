/*
 * Gives the WorkflowManager, the MappingService, and Service objects either by name or as a list.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.mapping;

namespace de.selvovio.aurelio.core{
    public interface ServiceContainer{

        WorkflowManager getWorkflowManager();
        MappingService getMappingService();
        Service getService(string serviceName);
        IList<Service> getServices();
    }
}
