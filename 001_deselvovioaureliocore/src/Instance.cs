/*
 * Bundles a workflow manager, a mapping service and an ordered list of services, and runs their
 * lifecycle together. start() refreshes and starts the workflow manager, then configures and
 * starts each service in list order. stop() stops the services in that same order, shuts the
 * workflow manager down and notifies listeners last. Both methods iterate whatever list is current
 * at that moment, so setServices belongs before start().
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.mapping;
using log4net;

namespace de.selvovio.aurelio.core {
	public class Instance : ServiceContainer {
		public interface InstanceListener {
			void onShutdown();
		}
		private static ILog logger = LogManager.GetLogger(typeof(Instance));

		private WorkflowManager workflowManager = new WorkflowManager();
		private MappingService mappingService = new MappingService();
		private IList<Service> services = new List<Service>();
		private IList<InstanceListener> instanceListeners = new List<InstanceListener>();

		public Instance() {
			logger.Info("Starting instance");
			// The manager gets its back-reference here, before anything is started.
			workflowManager.setInstance(this);
		}

		public virtual void start() {
			workflowManager.refreshWorkflows();
			workflowManager.start();

			foreach (Service service in services) {
				// Each service receives this instance before its own start(), so it can look up
				// the workflow manager or services earlier in the list, which are already running.
				service.configure(this);
				logger.Info("Starting Service " + service.getName());
				service.start();
			}
		}

		public WorkflowExecutor getWorkflowExecutor() {
			return workflowManager.getWorkflowExecutor();
		}

		public void setWorkflowExecutor(WorkflowExecutor workflowExecutor) {
			workflowManager.setWorkflowExecutor(workflowExecutor);
		}

		public virtual void stop() {
			foreach (Service service in services) {
				logger.Info("Stopping Service " + service.getName());
				service.stop();
			}

			workflowManager.shutdown();
			// Listeners are called only after all services and the workflow manager have stopped;
			// Main's onShutdown uses this callback to end its wait.
			foreach (InstanceListener li in instanceListeners) {
				li.onShutdown();
			}
		}

		public MappingService getMappingService() {
			return mappingService;
		}

		public void setMappingService(MappingService mappingService) {
			this.mappingService = mappingService;
		}

		public WorkflowSource getWorkflowSource() {
			return workflowManager.getWorkflowSource();
		}

		public void setWorkflowSource(WorkflowSource workflowSource) {
			workflowManager.setWorkflowSource(workflowSource);
		}

		public WorkflowManager getWorkflowManager() {
			return workflowManager;
		}

		public IList<Service> getServices() {
			// Returns the live list, not a copy, so changes to it affect later start() and stop()
			// calls.
			return services;
		}

		public void setServices(IList<Service> services) {
			this.services = services;
		}

		public Service getService(string name) {
			foreach (Service serv in services) {
				// The match is ordinal and case-insensitive, so "mail" finds a service named
				// "MAIL"; the first match in list order wins, and the result is null if none
				// matches.
				if (serv.getName().Equals(name, StringComparison.OrdinalIgnoreCase)) {
					return serv;
				}
			}
			return null;
		}

		/// <summary>
		/// Get the first service which implements the given interface.
		/// </summary>
		public Service getServiceThatImplements(Type clazz) {
			foreach (Service serv in services) {
				// IsAssignableFrom also accepts base classes, and it tests the service's runtime
				// type; the first fit in list order is returned.
				if (clazz.IsAssignableFrom(serv.GetType())) {
					return serv;
				}
			}
			return null;
		}

		public void addListener(InstanceListener instanceListener) {
			lock (instanceListeners) {
				instanceListeners.Add(instanceListener);
			}
		}

		public MappingService MappingService {
			get { return getMappingService(); }
			set { setMappingService(value); }
		}
		public IList<Service> Services {
			get { return getServices(); }
			set { setServices(value); }
		}
		public WorkflowExecutor WorkflowExecutor {
			get { return getWorkflowExecutor(); }
			set { setWorkflowExecutor(value); }
		}

		public WorkflowManager WorkflowManager {
			get { return getWorkflowManager(); }
		}

		public WorkflowSource WorkflowSource {
			get { return getWorkflowSource(); }
			set { setWorkflowSource(value); }
		}
	}
}
