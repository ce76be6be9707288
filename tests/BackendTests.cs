/*
 * Runs the backend as its own process in a throwaway copy of the test output folder and checks it
 * from outside: through its console, its TCP port, a SIGTERM and .NET Remoting. Two more tests
 * load its shipped Spring and log4net files inside the test process. BackendProcess copies the
 * files and rewrites the remoting port in its constructor. Start must come before WaitFor, Type,
 * Id or WaitForExit, and standard output and error feed one locked line list that WaitFor polls.
 * Dispose kills a process that still runs and deletes the copy, so every test wraps a
 * BackendProcess in using.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Xml;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.logging;
using de.selvovio.aurelio.core.management;
using de.selvovio.aurelio.core.management.events;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.workflow;
using log4net;
using log4net.Config;
using Spring.Context.Support;
using Xunit;
using Record = de.selvovio.aurelio.core.connectivity.Record;

namespace labM.Tests
{
    /// <summary>
    /// The backend as its users start it: labM.backend.exe (with its etc/ files and exe.config, on a
    /// free loopback port) in a temporary copy of its output folder, under mono or mono-service.
    /// </summary>
    internal sealed class BackendProcess : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each backend its own folder, so runs never share config,
        /// logs or lock files; Dispose deletes it recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "labM-backend-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Chosen by SocketPeer.FreePort and written into the copied exe.config, so clients reach
        /// this instance and no other.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// Output and error lines in arrival order. They are appended from the process's reader
        /// callbacks and read by Output on the test thread, so every access locks the list.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        /// <summary>
        /// Null until Start, which is why Dispose checks it before touching the process.
        /// </summary>
        private Process process;

        public BackendProcess()
        {
            // The test assembly's folder, which holds the built backend, its DLLs and its etc/
            // folder.
            string source = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "etc"));
            Directory.CreateDirectory(Path.Combine(Folder, "log"));
            foreach (string file in Directory.GetFiles(source))
            {
                // Contains rather than equality also matches labM.backend.exe.config, which the
                // port rewrite below loads from the copy.
                if (file.EndsWith(".dll") || file.Contains("labM.backend.exe"))
                {
                    File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
                }
            }
            // Only the top-level files of etc/ are copied. They land where relative etc/ paths
            // resolve once the process runs with Folder as working directory.
            foreach (string file in Directory.GetFiles(Path.Combine(source, "etc")))
            {
                File.Copy(file, Path.Combine(Folder, "etc", Path.GetFileName(file)));
            }
            Port = SocketPeer.FreePort();
            string config = Path.Combine(Folder, "labM.backend.exe.config");
            XmlDocument document = new XmlDocument();
            document.Load(config);
            // SelectSingleNode returns null when there is no TcpRemotingPort setting, and then
            // setting InnerText throws, ending the constructor.
            document.SelectSingleNode("//setting[@name='TcpRemotingPort']/value").InnerText = Port.ToString();
            document.Save(config);
        }

        public void Start(string fileName, string arguments)
        {
            // Redirecting the streams requires UseShellExecute false. Standard input is redirected
            // so Type can send console commands.
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // With MONO_IOMAP=all, Mono resolves paths without regard to case or separator, so
            // Windows-style paths such as etc\spring.xml still open on Linux.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = new Process { StartInfo = info };
            // A null Data marks the end of a stream and is skipped. Both streams feed the same
            // list, so Output interleaves them as they arrive.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); } };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); } };
            process.Start();
            // Asynchronous reading can only begin after Start. It also drains the pipes, so the
            // child never blocks on a full output buffer.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Process id for sending signals; valid only after Start.
        /// </summary>
        public int Id => process.Id;

        public string Output
        {
            // Joins a snapshot taken under the lock, so callers get consistent text while the
            // reader callbacks keep appending.
            get { lock (lines) { return string.Join("\n", lines); } }
        }

        public void WaitFor(string text, int seconds = 30)
        {
            // Polls every 50 ms; with the 30 s default that is roughly 600 checks before the
            // assertion fails and prints the whole output.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text))
            {
                Assert.True(DateTime.Now < end, "no \"" + text + "\" in the backend's output:\n" + Output);
                Thread.Sleep(50);
            }
        }

        public void Type(string line)
        {
            // Flushing at once matters because the backend reads its commands line by line; an
            // unflushed line could stay in the writer's buffer.
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void WaitForExit(int seconds = 30)
        {
            // The timed wait fails the test, with the output, when the process runs on. The
            // untimed second call also waits until the asynchronous readers have delivered the
            // last lines, which the timed overload does not.
            Assert.True(process.WaitForExit(seconds * 1000), "the backend did not end:\n" + Output);
            process.WaitForExit();
        }

        public void Dispose()
        {
            // Only a started process that is still running is killed, for example after a failed
            // assertion. The 10 s wait lets it release its files before the folder is deleted.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit(10000);
            }
            Directory.Delete(Folder, true);
        }
    }

    public class BackendProcessTests
    {
        [Fact]
        public void ConsoleStartOpensThePortAndExitStopsTheInstance()
        {
            using (BackendProcess backend = new BackendProcess())
            {
                // --console keeps the backend in the foreground, reading commands from standard
                // input.
                backend.Start("mono", "labM.backend.exe --console");
                backend.WaitFor("+++ started +++");
                Assert.Contains("Starting Service ConnectivityService", backend.Output);
                using (TcpClient client = new TcpClient())
                {
                    // A successful connect shows the port from the rewritten config is listening;
                    // the client closes again at once.
                    client.Connect(IPAddress.Loopback, backend.Port);
                }
                // exit stops the instance directly; the stop lines in the log show the
                // connectivity service was shut down on the way.
                backend.Type("exit");
                backend.WaitForExit();
                Assert.Contains("Stopping Service ConnectivityService", backend.Output);
                Assert.Contains("+++ stopped +++", backend.Output);
            }
        }

        [Fact]
        public void ConsoleRunsWorkflowsByNameAndTheShutdownWorkflowEndsTheProgram()
        {
            using (BackendProcess backend = new BackendProcess())
            {
                backend.Start("mono", "labM.backend.exe --console");
                backend.WaitFor("+++ started +++");
                // Other input is taken as a workflow name followed by arguments; the reply line
                // carries the returned value, here the argument sample.
                backend.Type("refreshconnections sample");
                backend.WaitFor("Workflow returned:sample");
                backend.Type("graphviz");
                backend.WaitFor("digraph G");
                backend.Type("nosuch");
                // An unknown name is reported and the console keeps reading.
                backend.WaitFor("no such workflow: nosuch");
                backend.Type("shutdown");
                // 60 s because the shutdown workflow has to stop the instance before the process
                // can end.
                backend.WaitForExit(60);
                Assert.Contains("+++ stopped +++", backend.Output);
            }
        }

        [Fact]
        public void MonoServiceStartsTheServiceAndSigtermStopsIt()
        {
            using (BackendProcess backend = new BackendProcess())
            {
                // --no-daemon keeps mono-service in the foreground so its output is captured. -l:
                // puts the lock file in the temporary folder, apart from other runs.
                backend.Start("mono-service", "--no-daemon -l:" + Path.Combine(backend.Folder, "service.lock") + " labM.backend.exe");
                backend.WaitFor("+++ started +++");
                Assert.Contains("service was requested to start", backend.Output);
                // Waiting for the kill command makes sure the signal has been sent before waiting
                // for the backend to end.
                Process.Start("kill", "-TERM " + backend.Id).WaitForExit();
                backend.WaitForExit();
                Assert.Contains("service was requested to stop", backend.Output);
                Assert.Contains("+++ stopped +++", backend.Output);
            }
        }

        [Fact]
        public void WithoutConsoleTheProgramRunsAsServiceAndServiceCommandsEnd()
        {
            using (BackendProcess backend = new BackendProcess())
            {
                // Not under a service manager: Mono's ServiceBase.Run answers and the program ends.
                backend.Start("mono", "labM.backend.exe");
                backend.WaitForExit();
                // The message ServiceBase.Run prints outside a service manager names mono-service,
                // and no instance is ever started.
                Assert.Contains("mono-service", backend.Output);
                Assert.DoesNotContain("started", backend.Output);
            }
            using (BackendProcess backend = new BackendProcess())
            {
                // --start reports that the service is starting but never starts an instance, and
                // the process ends.
                backend.Start("mono", "labM.backend.exe --start");
                backend.WaitForExit();
                Assert.Contains("starting service", backend.Output);
                Assert.DoesNotContain("+++ started +++", backend.Output);
            }
        }

        /// <summary>
        /// Guards the process-wide remoting channel registration. Tests may run in parallel, and
        /// registering a second channel named tcp throws.
        /// </summary>
        private static readonly object channelLock = new object();

        [Fact]
        public void ManagementSessionRunsAWorkflowAndReceivesItsErrorEvent()
        {
            lock (channelLock)
            {
                // Registers the client channel once per process; later runs find it under its
                // default name, tcp.
                if (ChannelServices.GetChannel("tcp") == null)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                }
            }
            using (BackendProcess backend = new BackendProcess())
            {
                backend.Start("mono", "labM.backend.exe --console");
                backend.WaitFor("+++ started +++");
                // Activator.GetObject only builds a proxy for the ManagementService URI on the
                // instance's port; the first method call goes over the wire.
                ManagementClientService management = (ManagementClientService)Activator.GetObject(
                    typeof(ManagementClientService), "tcp://127.0.0.1:" + backend.Port + "/ManagementService");
                // The returned session id is what getNextEvent and closeSession take.
                string session = management.openSession();
                // WorkflowStepGraphViz logs at error level.
                management.executeWorkflow("graphviz", null, true);
                // The first event of the session is expected to be that error-level log line,
                // carrying the graph text.
                EventNotification notification = management.getNextEvent(session);
                Assert.IsType<EventNotificationErrorMessage>(notification);
                Assert.Contains("digraph G", ((EventNotificationErrorMessage)notification).getMessage());
                management.closeSession(session);
                backend.Type("exit");
                backend.WaitForExit();
            }
        }
    }

    /// <summary>
    /// The backend's files used inside this process: the current directory, log4net and the
    /// ManagementService's logging bridge are global.
    /// </summary>
    [Collection("global state")]
    public class BackendInProcessTests
    {
        [Fact]
        public void ShippedSpringXmlBuildsTheInstanceWhoseSubstituteWorkflowReplacesFieldValues()
        {
            // Relative paths, etc\spring.xml among them, must resolve from the output folder;
            // other tests in the collection change the current directory as well.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            XmlApplicationContext context = new XmlApplicationContext("etc\\spring.xml");
            Instance instance = (Instance)context.GetObject("instance");
            try
            {
                Assert.NotNull(instance.getWorkflowManager().getWorkflow("shutdown"));
                // Spring hands the management service the same instance object that the context
                // returns under instance.
                Assert.Same(instance, ((ManagementService)context.GetObject("managementService")).getInstances()[0]);

                Record record = new Record("Result");
                // The substitute workflow is expected to turn value n.a. into ValueNull and to
                // leave unit and flag as given.
                record.setFields(new Dictionary<string, Value>
                {
                    { "value", new ValueString("n.a.") },
                    { "unit", new ValueString("mg/dl") },
                    { "flag", new ValueNumeric(1, null) },
                });
                Workflow workflow = instance.getWorkflowManager().getWorkflow("substitute");
                // The record is the workflow's only argument. waitUntilDone blocks until the run
                // has ended, so the fields are read only after its changes.
                WorkflowState state = instance.getWorkflowManager().executeWorkflow(workflow, new List<object> { record });
                state.waitUntilDone();

                Assert.IsType<ValueNull>(record.getFields()["value"]);
                Assert.Equal(new ValueString("mg/dl"), record.getFields()["unit"]);
                Assert.IsType<ValueNumeric>(record.getFields()["flag"]);
            }
            finally
            {
                // Stopping in finally keeps the instance's services from outliving a failed
                // assertion and reaching later tests in the collection.
                instance.stop();
                context.Dispose();
            }
        }

        [Fact]
        public void ShippedLog4netXmlWritesTheConsoleAndOneFilePerSenderId()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory("log");
            // A unique sender id yields a file name no earlier run can have left behind.
            string senderId = "LAB" + Guid.NewGuid().ToString("N");
            string senderFile = Path.Combine("log", senderId + ".log");
            TextWriter console = Console.Out;
            StringWriter consoleText = new StringWriter();
            try
            {
                // Console output is redirected before log4net is configured, so the console
                // appender's lines land in consoleText.
                Console.SetOut(consoleText);
                // Drops whatever configuration earlier tests left, so only the shipped file
                // applies.
                LogManager.ResetConfiguration();
                XmlConfigurator.Configure(new FileInfo("etc/log4net.xml"));
                ILog logger = LogManager.GetLogger("BackendInProcessTests");

                logger.Info("without sender " + senderId);
                // ThreadContext properties belong to one thread, so senderid applies only to this
                // thread's events; the main thread's line has to stay out of the sender file.
                Thread connectionThread = new Thread(() =>
                {
                    ThreadContext.Properties["senderid"] = senderId;
                    logger.Info("from the connection");
                    // Traffic, logged a byte at a time as the devices do, is merged into one line.
                    foreach (string part in new[] { "R", "|", "S1" })
                    {
                        // Three pieces with the same prefix are expected to end up as the single
                        // line file(1) RECV: R|S1.
                        logger.Info(InlineLogMessage.create("file(1) RECV:", part));
                    }
                });
                connectionThread.Start();
                connectionThread.Join();
                // Resetting closes the appenders, which finishes and releases the sender file
                // before it is read.
                LogManager.ResetConfiguration();

                Assert.Contains("without sender " + senderId, consoleText.ToString());
                Assert.Contains("from the connection", consoleText.ToString());
                Assert.Contains("file(1) RECV: R|S1", consoleText.ToString());
                string file = File.ReadAllText(senderFile);
                Assert.Contains("from the connection", file);
                Assert.Contains("file(1) RECV: R|S1", file);
                Assert.DoesNotContain("without sender", file);
                // Events without a senderid must not create a file named after the absent
                // property.
                Assert.False(File.Exists(Path.Combine("log", "(null).log")));
            }
            finally
            {
                // Restores the real console and removes the sender file even when an assertion
                // failed.
                Console.SetOut(console);
                File.Delete(senderFile);
            }
        }
    }
}
