/*
 * Lets one executable run as a Windows service, as a console program or on a background thread, or
 * control its own service registration, depending on the command line. Start() picks a
 * ServiceAction from the arguments and dispatches on it. The service and background paths run
 * execute() on a separate thread, while console mode runs it on the caller's thread. OnStop
 * interrupts that thread and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using log4net;

namespace de.selvovio.aurelio.core.windows.service {
	/// <summary>
	/// Basisklasse f端r die Ausf端hrung als Windows-Service und als Konsolenanwendung.
	/// </summary>
	public abstract class BaseService : ServiceBase {
		public enum ServiceAction {
			Service, Console, Start, Stop, Install, Remove, UIBackground
		}
		private static ILog logger = LogManager.GetLogger("BaseService");
		private Thread mainThread;
		protected ServiceAction serviceAction = ServiceAction.Service;
		public string Description { get; set; }

		public BaseService() {
			Assembly asm = Assembly.GetEntryAssembly();
			// Title and description come from the entry assembly's attributes; without a title,
			// the service name falls back to the concrete class name.
			AssemblyDescriptionAttribute assemblyDescription = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyDescriptionAttribute));
			AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));

			if (assemblyDescription != null) {
				this.Description = assemblyDescription.Description;
			}
			if (assemblyTitle != null) {
				this.ServiceName = assemblyTitle.Title;
			} else {
				this.ServiceName = this.GetType().Name;
			}
		}

		protected override void OnStart(string[] args) {
			logger.Info("service was requested to start");
			base.OnStart(args);

			// execute runs on its own thread, so OnStart returns to the service control manager
			// instead of blocking.
			mainThread = new Thread(new ThreadStart(execute));
			mainThread.Start();
		}

		protected override void OnStop() {
			logger.Info("service was requested to stop");
			base.OnStop();

			if (mainThread != null) {
				mainThread.Interrupt();
				// Waits in 10-second steps, each time asking the control manager for 11 more
				// seconds, until execute has returned.
				while (!mainThread.Join(10000)) {
					RequestAdditionalTime(11000);
				}
			}
		}

		public void Start(string[] args, ServiceAction defaultServiceAction) {
			// Service and UIBackground are reachable only through defaultServiceAction, since no
			// argument maps to them.
			serviceAction = defaultServiceAction;
			foreach (string arg in args) {
				// Arguments are lowercased, and one leading "--" and then one leading "-" are
				// stripped, so "--Console" and "console" mean the same; unknown arguments are
				// ignored and the last recognized one wins.
				string param = arg.ToLower();
				if (param.StartsWith("--")) {
					param = param.Substring(2);
				}
				if (param.StartsWith("-")) {
					param = param.Substring(1);
				}

				if (param.Equals("console")) {
					serviceAction = ServiceAction.Console;
				} else if (param.Equals("start")) {
					serviceAction = ServiceAction.Start;
				} else if (param.Equals("stop")) {
					serviceAction = ServiceAction.Stop;
				} else if (param.Equals("install")) {
					serviceAction = ServiceAction.Install;
				} else if (param.Equals("remove")) {
					serviceAction = ServiceAction.Remove;
				}
			}

			// decide if Ausf端hrung als Windows-Service oder Konsolenapplikation
			if (serviceAction == ServiceAction.Service) {
				Run(new ServiceBase[] { this });
			} else if (serviceAction == ServiceAction.Console) {
				logger.Info("console startup");
				execute();
			} else if (serviceAction == ServiceAction.UIBackground) {
				logger.Info("UI background startup");
				mainThread = new Thread(new ThreadStart(execute));
				// As a background thread it does not keep the process alive once the foreground
				// threads end.
				mainThread.IsBackground = true;
				mainThread.Start();
			} else if (serviceAction == ServiceAction.Start) {
				logger.Info("starting service");
				try {
					// Start, Stop and Remove address the installed service by ServiceName, and
					// their failures are only logged by message.
					ServiceController sc = new ServiceController(ServiceName);
					sc.Start();
				} catch (Exception e) {
					logger.Error(e.Message);
				}
			} else if (serviceAction == ServiceAction.Stop) {
				logger.Info("stopping service");
				try {
					ServiceController sc = new ServiceController(ServiceName);
					sc.Stop();
				} catch (Exception e) {
					logger.Error(e.Message);
				}
			} else if (serviceAction == ServiceAction.Install) {
				logger.Info("installing service");
				try {
					ServiceInstaller.Install(ServiceName, null, Description);
				} catch (Exception e) {
					logger.Error(e.Message);
				}
			} else if (serviceAction == ServiceAction.Remove) {
				logger.Info("uninstalling service");
				try {
					ServiceController sc = new ServiceController(ServiceName);
					// A service that is not stopped is stopped first, then uninstalled.
					if (sc.Status != ServiceControllerStatus.Stopped) {
						sc.Stop();
					}
					ServiceInstaller.Uninstall(ServiceName, null, Description);
				} catch (Exception e) {
					logger.Error(e.Message);
				}
			}
		}

		protected abstract void execute();
	}
}
