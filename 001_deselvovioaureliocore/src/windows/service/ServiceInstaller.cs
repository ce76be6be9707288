/*
 * Installs or uninstalls a Windows service from code. A transacted installer wraps one instance of
 * this class, which holds a process installer running as LocalSystem and a service installer set
 * to start automatically. The install context's command line defaults to an /assemblypath argument
 * that points at the entry assembly, which tells the installers which executable to register.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System.Reflection;

namespace de.selvovio.aurelio.core.windows.service {
	[RunInstaller(true)]
	public class ServiceInstaller : Installer {
		private ServiceInstaller(String ServiceName, String Description) {
			ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
			// Run the service under the local system account
			serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
			// LocalSystem needs no credentials, so both are cleared.
			serviceProcessInstaller.Username = null;
			serviceProcessInstaller.Password = null;
			System.ServiceProcess.ServiceInstaller serviceInstaller = new System.ServiceProcess.ServiceInstaller();
			serviceInstaller.StartType = ServiceStartMode.Automatic;
			serviceInstaller.Description = Description;
			serviceInstaller.ServiceName = ServiceName;
			Installers.Add(serviceProcessInstaller);
			Installers.Add(serviceInstaller);
		}

		public static void Install(String serviceName, String commandLine, String description) {
			Installer installer = getInstaller(serviceName, commandLine, description);

			// Install starts with an empty state dictionary; the transacted installer rolls back
			// all child installers if any step fails.
			installer.Install(new System.Collections.Hashtable());

		}
		public static void Uninstall(String serviceName, String commandLine, String description) {
			Installer installer = getInstaller(serviceName, commandLine, description);
			// A fresh installer with the same service name is built for the uninstall, and no
			// saved state is passed.
			installer.Uninstall(null);
		}
		private static Installer getInstaller(String serviceName, String commandLine, String description) {
			TransactedInstaller transactedInstaller = new TransactedInstaller();
			ServiceInstaller selfInstaller =
				new ServiceInstaller(serviceName, description);
			transactedInstaller.Installers.Add(selfInstaller);
			if (commandLine == null) {
				// E.g. with no command line and an entry assembly at C:\app\svc.exe, the argument
				// becomes "/assemblypath=C:\app\svc.exe".
				commandLine = String.Format("/assemblypath={0}", Assembly.GetEntryAssembly().Location);
			}
			String[] cmdline = { commandLine };
			InstallContext installContext =
				new InstallContext("", cmdline);

			transactedInstaller.Context = installContext;
			return transactedInstaller;
		}
	}
}
