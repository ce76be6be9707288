/*
 * Runs the application either as a Windows service or as a console loop. execute() settles the
 * working directory, loads logging, optionally checks the license and calls startup(). It then
 * blocks until it is interrupted by BaseService.OnStop or by onShutdown; console mode reads
 * workflow commands instead. Afterwards it stops the instance unless that already happened, calls
 * shutdown() and shuts log4net down last.
 */
using System;
using System.IO;
using System.Threading;
using de.selvovio.aurelio.core.license;
using de.selvovio.aurelio.core.windows.service;
using de.selvovio.aurelio.core.workflow;
using log4net;
using log4net.Config;
using System.Windows.Forms;

namespace de.selvovio.aurelio.core {
	public abstract class Main : BaseService, Instance.InstanceListener {
		private static readonly ILog logger = LogManager.GetLogger(typeof(Main));
		private Thread thread;
		private bool isInstanceShutdown;

		public string ServiceWorkingDirectory { get; set; }
		public string LicensePrefix { get; set; }

		public Main() {
			this.ServiceWorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

		public abstract Instance Instance { get; }

		protected override void execute() {
			if (!Environment.UserInteractive) {
				// Interactive runs keep the caller's directory, while services switch to
				// ServiceWorkingDirectory, which is the application base directory by default, so
				// etc/log4net.xml resolves from there.
				Environment.CurrentDirectory = this.ServiceWorkingDirectory;
			}

			if (Environment.CurrentDirectory.EndsWith("bin", StringComparison.InvariantCultureIgnoreCase)) {
				// From a bin folder it moves one level up, e.g. C:\app\bin becomes C:\app.
				Environment.CurrentDirectory = new DirectoryInfo(Environment.CurrentDirectory).Parent.FullName;
			}

			initializeLogging();
			if (!string.IsNullOrEmpty(LicensePrefix)) {
				performLicenseCheck();
			}
			startup();
			// thread is stored before this object registers as a listener, so onShutdown always
			// has a thread to interrupt.
			thread = Thread.CurrentThread;
			logger.Info("++++++++++++ started +++++++++++++");
			try {
				if (this.Instance != null) {
					this.Instance.addListener(this);
				}
				if (serviceAction == ServiceAction.Console) {
					processConsole();
				} else {
					// A thread joining itself waits until Thread.Interrupt, which surfaces as the
					// ThreadInterruptedException ignored below.
					Thread.CurrentThread.Join();
				}
			} catch (ThreadInterruptedException) {
				//ignore
			} catch (Exception ex) {
				onException(ex);
			}
			// isInstanceShutdown means the instance already ran stop(), which is what called
			// onShutdown, so stop() is not repeated.
			if (this.Instance != null && !isInstanceShutdown) {
				this.Instance.stop();
			}
			shutdown();
			logger.Info("++++++++++++ stopped +++++++++++++");
			LogManager.Shutdown();
		}

		private void performLicenseCheck() {
			LicenseInformation licenseInformation = LicenseManager.GetLicenseInformation(LicensePrefix);
			// A temporary license opens the dialog even when it is valid; any dialog result other
			// than OK exits the process with code 1.
			if (licenseInformation.LicenseStatus != LicenseStatus.VALID || licenseInformation.LicenseKind == LicenseKind.TEMPORARY_LICENSE) {
				var dialog = new aurelio_net_win.LicenseDialog();
				dialog.SerialNo = licenseInformation.SerialNumber;
				dialog.LocalMachineNo = licenseInformation.LocalMachineNumber;
				dialog.ExpectedLicensePrefix = LicensePrefix;
				DialogResult result = dialog.ShowDialog();
				if (result != DialogResult.OK) {
					Application.Exit();
					Environment.Exit(1);
				}
			}
		}

		protected virtual void startup() {
		}

		protected virtual void shutdown() {
		}

		protected virtual void initializeLogging() {
			LogManager.ResetConfiguration();
			XmlConfigurator.Configure(new FileInfo(@"etc/log4net.xml"));
		}

		private void processConsole() {
			logger.Info("Enter workflow name or exit to quit");
			string line;
			while ((line = Console.ReadLine()) != null) {
				if (line.Equals("exit", StringComparison.OrdinalIgnoreCase)) {
					break;
				}
				if (line.Equals("quit", StringComparison.OrdinalIgnoreCase)) {
					break;
				}
				// The first token names the workflow and the second, if present, becomes its
				// variable: "import data.csv" runs "import" with "data.csv", and further tokens
				// are ignored.
				string[] splitted = line.Split(' ');
				object variable = null;
				if (splitted.Length > 1) {
					variable = splitted[1];
				}
				Workflow wf = Instance.getWorkflowManager().getWorkflow(splitted[0]);
				if (wf != null) {
					WorkflowState ws = Instance.getWorkflowManager().executeWorkflow(wf, variable);
					ws.waitUntilDone();
					logger.Info("Workflow returned:" + ws.getResult());
				} else {
					logger.Error("no such workflow: " + line);
				}
			}
		}

		protected virtual void onException(Exception exception) {
			logger.Error(exception);
		}

		#region InstanceListener Members
		public void onShutdown() {
			isInstanceShutdown = true;
			thread.Interrupt();
		}
		#endregion
	}
}
