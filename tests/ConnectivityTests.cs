/*
 * End-to-end tests of the connectivity backend. Each test builds a ConnectivityRig from a copy of
 * the shipped etc/ folder and its own startup.xml, and registers workflows that end in a
 * CaptureStep. It then drives a connection from outside: a SocketPeer playing the instrument on
 * loopback, files written to or read from the temp folder, a pty pair, or commands sent through
 * ConnectivityService.processCommand. Whatever the backend hands a workflow lands in the
 * CaptureStep's blocking collection, where the test waits for it with a timeout. Start changes the
 * process-wide current directory, so the tests share one xUnit collection and run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.workflow;
using Xunit;
using Record = de.selvovio.aurelio.core.connectivity.Record;

namespace labM.Tests
{
    /// <summary>
    /// Collects what reaches a workflow, so a test can wait for it.
    /// </summary>
    public class CaptureStep : WorkflowStep
    {
        /// <summary>
        /// Unbounded, and filled in arrival order; Take and a test's own TryTake remove items, so
        /// each captured object can be consumed only once.
        /// </summary>
        public readonly BlockingCollection<object> Items = new BlockingCollection<object>();

        public object execute(object _object_, WorkflowContext workflowContext)
        {
            // The object is returned unchanged, so a capture step placed before other steps would
            // not alter what they receive.
            Items.Add(_object_);
            return _object_;
        }

        public object Take(int millis = 10000)
        {
            object item;
            // Blocks up to millis (default 10 s); on timeout the assertion fails the test rather
            // than returning null.
            Assert.True(Items.TryTake(out item, millis), "nothing reached the workflow in time");
            return item;
        }

        /// <summary>The record a received-record workflow gets (wrapped in the mapped list).</summary>
        public Record TakeRecord(int millis = 10000)
        {
            object item = Take(millis);
            // A received-record workflow gets the mapped list, and only its first element is
            // checked; anything that is not a list must itself be a Record, or Assert.IsType
            // fails.
            if (item is IList<object> list)
            {
                item = list[0];
            }
            return Assert.IsType<Record>(item);
        }
    }

    /// <summary>
    /// The backend's objects as its shipped etc/spring.xml joins them (Instance, XmlSource with the
    /// shipped protocol and translation folders, ConnectivityService with the backend's
    /// MessageProcessorFactory), on a copy of the shipped etc/ folder in a temp folder whose
    /// etc/startup.xml is the test's.
    /// </summary>
    public sealed class ConnectivityRig : IDisposable
    {
        /// <summary>
        /// Unique per rig: "labm-conn-" plus the 32 hex digits of a new GUID, so rigs never share
        /// files.
        /// </summary>
        public readonly string Dir;
        public XmlSource Source;
        public ConnectivityService Service;
        public Instance Instance;
        public MessageProcessorFactory Factory;
        /// <summary>
        /// Built in Start; Dispose disposes it only when Instance was set, i.e. when Start got as
        /// far as reading the objects.
        /// </summary>
        private Spring.Context.Support.XmlApplicationContext context;

        public ConnectivityRig()
        {
            Dir = Path.Combine(Path.GetTempPath(), "labm-conn-" + Guid.NewGuid().ToString("N"));
            string etc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc");
            foreach (string file in Directory.GetFiles(etc, "*", SearchOption.AllDirectories))
            {
                // Keeps the path relative to etc, e.g. ".../etc/protocols/x.xml" loses the etc
                // prefix and its separator, giving "protocols/x.xml", copied to
                // Dir/etc/protocols/x.xml.
                string copy = Path.Combine(Dir, "etc", file.Substring(etc.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Writes etc/startup.xml ({dir} stands for the temp folder), builds the objects from
        /// etc/spring.xml (which starts the instance) and adds the workflows.
        /// </summary>
        public ConnectivityRig Start(string startupXml, params Workflow[] workflows)
        {
            // {dir} lets file devices in the test configuration watch the rig's own temp folder.
            File.WriteAllText(PathOf("etc/startup.xml"), startupXml.Replace("{dir}", Dir));
            // The instance is started here rather than by its init-method, after the test's workflows are in.
            string spring = PathOf("etc/spring.xml");
            // Only the copy in Dir is rewritten; the shipped spring.xml next to the test binaries
            // is left as is.
            File.WriteAllText(spring, File.ReadAllText(spring).Replace(" init-method=\"start\"", ""));
            // The context is loaded by the relative path etc\spring.xml, so the current folder
            // must be Dir; this is process-wide state.
            Environment.CurrentDirectory = Dir;
            context = new Spring.Context.Support.XmlApplicationContext("etc\\spring.xml");
            Instance = (Instance)context.GetObject("instance");
            Source = (XmlSource)context.GetObject("xmlSource");
            Service = (ConnectivityService)context.GetObject("connectivityService");
            // Workflows must be registered before Instance.start, otherwise records arriving right
            // after start would find no workflow by that name.
            foreach (Workflow workflow in workflows)
            {
                Source.Workflows.Add(workflow);
            }
            // A factory only takes effect if the test set it before calling Start, as the
            // conditional-processor test does.
            if (Factory != null)
            {
                Service.MessageProcessorFactory = Factory;
            }
            Instance.start();
            // Returning the rig lets construction and Start be chained inside one using statement.
            return this;
        }

        public static Workflow Flow(string name, params WorkflowStep[] steps)
        {
            // The name is what the backend routes by; the tests use record names such as "result"
            // or "order" and notification names such as "file1.connectionstatusnotification".
            return new Workflow(name, steps.ToList());
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        public static void WaitFor(Func<bool> condition, int millis = 10000)
        {
            // Polls every 50 ms; a condition already true returns at once without sleeping, and
            // one still false at the deadline fails the test.
            DateTime end = DateTime.Now.AddMilliseconds(millis);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // Stopping happens in try so that the temp folder is still deleted in finally if stop
            // or dispose throws.
            try
            {
                if (Instance != null)
                {
                    Instance.stop();
                    context.Dispose();
                }
            }
            finally
            {
                // An IOException, e.g. from a file still held open, is ignored so cleanup never
                // masks the test's own result.
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }
    }


    /// <summary>
    /// The instrument side of a socket connection on loopback: connects to the backend's port,
    /// sends and reads raw bytes, and frames ASTM the way E1381 says.
    /// </summary>
    public sealed class SocketPeer : IDisposable
    {
        /// <summary>
        /// ASCII control codes used by E1381 framing: STX 2, ETX 3, EOT 4, ENQ 5, ACK 6, LF 10, CR
        /// 13, NAK 21.
        /// </summary>
        public const byte STX = 2, ETX = 3, EOT = 4, ENQ = 5, ACK = 6, LF = 10, CR = 13, NAK = 21;
        private readonly System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
        private readonly System.Net.Sockets.NetworkStream stream;

        public static int FreePort()
        {
            // Port 0 makes the OS choose a free loopback port; the listener is stopped right away
            // so the backend can bind that port.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public SocketPeer(int port)
        {
            // Retries every 100 ms for up to 15 s, because the backend's server socket may not be
            // listening yet just after Start.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (true)
            {
                try
                {
                    client.Connect(System.Net.IPAddress.Loopback, port);
                    break;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    Assert.True(DateTime.Now < end, "backend does not listen on port " + port);
                    Thread.Sleep(100);
                }
            }
            stream = client.GetStream();
            // With a 10 s read timeout, a read waiting on a silent backend throws an IOException
            // instead of hanging the test.
            stream.ReadTimeout = 10000;
        }

        public void Send(params byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        public void Send(string text)
        {
            Send(System.Text.Encoding.ASCII.GetBytes(text));
        }

        public int Read()
        {
            // Returns -1 once the backend has closed the connection.
            return stream.ReadByte();
        }

        /// <summary>STX FN text ETX CS CR LF; the checksum is the sum from FN through ETX, mod 256, in hex.</summary>
        public static byte[] Frame(int frameNo, string text, bool wrongChecksum = false)
        {
            // Example: Frame(1, "A") sums '1' (49) + 'A' (65) + ETX (3) = 117 = 0x75, giving STX
            // "1A" ETX "75" CR LF; wrongChecksum makes it "76".
            List<byte> frame = new List<byte> { STX };
            // Only the last digit of the frame number is sent, as frameNo % 8, so frame 9 goes out
            // as "1".
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes((frameNo % 8) + text));
            frame.Add(ETX);
            // Skip(1) leaves STX out of the sum.
            int sum = frame.Skip(1).Sum(b => (int)b) + (wrongChecksum ? 1 : 0);
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes((sum & 0xFF).ToString("X2")));
            frame.Add(CR);
            frame.Add(LF);
            return frame.ToArray();
        }

        /// <summary>Reads what the backend sends up to and with the given end byte.</summary>
        public string ReadUntil(byte end)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            int c;
            // The end byte is consumed but not returned; -1 means the connection closed before it
            // came.
            while ((c = Read()) != end)
            {
                Assert.NotEqual(-1, c);
                text.Append((char)c);
            }
            return text.ToString();
        }

        /// <summary>Reads one ASTM message sent by the backend (after its ENQ), ACKing each frame; returns the text.</summary>
        public string ReceiveAstm()
        {
            // The backend must open with ENQ; the peer grants the line with ACK before frames
            // follow.
            Assert.Equal(ENQ, Read());
            Send(ACK);
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            int c;
            while ((c = Read()) != EOT)
            {
                Assert.Equal(STX, c);
                Read(); // frame number
                // A frame's text ends at ETX or at byte 23 (ETB in ASCII, the end of an
                // intermediate frame), so a message split over frames is joined back into one
                // string.
                while ((c = Read()) != ETX && c != 23)
                {
                    text.Append((char)c);
                }
                // The two checksum characters are skipped, not checked; records keep their own CR,
                // so the returned text still separates them.
                Read(); Read(); Read(); Read(); // checksum, CR, LF
                Send(ACK);
            }
            // The result is the concatenated record text of all frames, read until the backend
            // sends EOT.
            return text.ToString();
        }

        public void Dispose()
        {
            // Closing the client ends the connection, so the backend sees the instrument go away.
            client.Close();
        }
    }

    /// <summary>
    /// Every class in the "global state" collection runs one at a time, since Start sets
    /// Environment.CurrentDirectory.
    /// </summary>
    [Collection("global state")]
    public class ConnectivityTests
    {
        static ConnectivityTests()
        {
            // Console logging via log4net is turned on only when LABM_TEST_LOG is set.
            if (Environment.GetEnvironmentVariable("LABM_TEST_LOG") != null)
            {
                log4net.Config.BasicConfigurator.Configure();
            }
        }

        internal static string Text(Record record, string field)
        {
            // Fails with an InvalidCastException if the field holds a Value other than
            // ValueString, e.g. the list values of a multi-result record.
            return ((ValueString)record.getFields()[field]).getVal();
        }

        internal static string SocketStartup(string protocol, int port, string extra = "")
        {
            // One group "analyzers" talking to an instrument with a single server-socket
            // connection AN1; extra is pasted raw into the connection element as attributes, e.g.
            // minpollcycle and maxpollcycle.
            return @"<configuration>
  <connectiongroup name=""analyzers"" talkingto=""instrument"">
    <connection senderid=""AN1"" name=""Analyzer"" protocol=""" + protocol + @""" " + extra + @">
      <device><socket port=""" + port + @""" server=""true"" /></device>
    </connection>
  </connectiongroup>
</configuration>";
        }

        [Fact]
        public void AstmPeerIsAckedNakedOnBadChecksumAndRecordReachesWorkflowTranslated()
        {
            // Shows that one ASTM message with two results becomes one "result" record whose test
            // and value fields are lists, with codes translated (GLU to glucose, NA to sodium) by
            // the shipped translation.
            CaptureStep capture = new CaptureStep();
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(SocketStartup("astm", port), ConnectivityRig.Flow("result", capture)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                peer.Send(SocketPeer.ENQ);
                Assert.Equal(SocketPeer.ACK, peer.Read());
                string[] lines = { "H|\\^&|||ANALYZER\r", "P|1|PAT7\r", "O|1|S100\r", "R|1|GLU|5.5|mmol/L\r", "R|2|NA|140|mmol/L\r", "L|1|N\r" };
                // A bad checksum on the first frame must be NAKed; the loop below then resends it
                // with the same frame number 1, followed by frames 2 to 6.
                peer.Send(SocketPeer.Frame(1, lines[0], wrongChecksum: true));
                Assert.Equal(SocketPeer.NAK, peer.Read());
                for (int i = 0; i < lines.Length; i++)
                {
                    peer.Send(SocketPeer.Frame(i + 1, lines[i]));
                    Assert.Equal(SocketPeer.ACK, peer.Read());
                }
                // EOT ends the transfer; only then is the record expected in the workflow.
                peer.Send(SocketPeer.EOT);

                Record record = capture.TakeRecord();
                Assert.Equal("result", record.getName());
                Assert.Equal("S100", Text(record, "sampleid"));
                Assert.Equal("{\"glucose\",\"sodium\"}", record.getFields()["test"].ToString());
                Assert.Equal("{\"5.5\",\"140\"}", record.getFields()["value"].ToString());
            }
        }

        [Fact]
        public void StateMachineFramesAreCheckedAndAnswered()
        {
            // The stxetx protocol checks each frame's checksum, answers NAK or ACK, and maps a
            // good frame to a record.
            CaptureStep capture = new CaptureStep();
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(SocketStartup("stxetx", port), ConnectivityRig.Flow("result", capture)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                peer.Send(Stx("S7|NA|139", wrongChecksum: true));
                Assert.Equal(SocketPeer.NAK, peer.Read());
                peer.Send(Stx("S7|NA|139"));
                Assert.Equal(SocketPeer.ACK, peer.Read());

                Record record = capture.TakeRecord();
                Assert.Equal("S7", Text(record, "sampleid"));
                Assert.Equal("139", Text(record, "value"));
            }
        }

        private static byte[] Stx(string text, bool wrongChecksum = false)
        {
            // Example: "S7|NA|139" sums to 686; with ETX that is 689, and 689 & 0xFF = 177 = "B1";
            // wrongChecksum gives "B2". Unlike SocketPeer.Frame there is no frame number and no CR
            // LF.
            int sum = text.Sum(c => (int)c) + SocketPeer.ETX + (wrongChecksum ? 1 : 0);
            return System.Text.Encoding.ASCII.GetBytes("\u0002" + text + "\u0003" + (sum & 0xFF).ToString("X2"));
        }

        [Fact]
        public void DirectLinkLinesBecomeRecordsAndSubscriptionFiltersWhatIsSent()
        {
            // Received records go to the "order" workflow by their recordtype, and send results
            // are reported to "dl1.recordstatusnotification".
            CaptureStep received = new CaptureStep();
            CaptureStep status = new CaptureStep();
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(@"<configuration>
  <connectiongroup name=""lis"" talkingto=""host"">
    <connection senderid=""DL1"" name=""DirectLink"" protocol=""directlink"">
      <parameter name=""subscriberecord"" value=""'result'"" />
      <device><socket port=""" + port + @""" server=""true"" /></device>
    </connection>
  </connectiongroup>
</configuration>", ConnectivityRig.Flow("order", received), ConnectivityRig.Flow("dl1.recordstatusnotification", status)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                // The peer sends key=value lines; a form feed (\f, byte 12) ends the record.
                peer.Send("recordtype=order\nsampleid=S1\ntest=GLU\n\f");
                Record order = received.TakeRecord();
                Assert.Equal("S1", Text(order, "sampleid"));

                // The connection must report connected before commands are sent to it.
                ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("DL1").isConnected());
                rig.Service.processCommand("SendObjectToConnection", Fields("order", "sampleid", "S2"), "DL1");
                // The subscription only admits 'result', so sending an order yields a
                // NOT_SUPPORTED status and nothing on the wire.
                Assert.Equal(RecordStatus.NOT_SUPPORTED, ((MessageReportRecordStatus)status.Take()).getStatus());
                rig.Service.processCommand("SendObjectToConnection", Fields("result", "sampleid", "S1"), "DL1");
                // 12 is the form feed that ends an outgoing record; the sent text uses the key
                // "recordType" and quotes values.
                string sent = peer.ReadUntil(12);
                Assert.StartsWith("recordType=result\n", sent);
                Assert.Contains("sampleid=\"S1\"\n", sent);
                Assert.Equal(RecordStatus.SEND_SUCCESSFUL, ((MessageReportRecordStatus)status.Take()).getStatus());
            }
        }

        private static Record Fields(string name, params string[] nameValues)
        {
            // Fields takes alternating names and values, e.g. Fields("order", "sampleid", "S2")
            // gives order{sampleid="S2"}; an odd count throws IndexOutOfRangeException on the
            // missing value.
            Record record = new Record(name);
            record.setFields(new Dictionary<string, Value>());
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                record.getFields()[nameValues[i]] = new ValueString(nameValues[i + 1]);
            }
            return record;
        }

        /// <summary>
        /// Two connections in group "lab": FILE1 polls the rig folder every 100 ms, and AN1 is an
        /// ASTM server socket whose {port} each test fills in.
        /// </summary>
        private const string FileAndAstm = @"<configuration>
  <connectiongroup name=""lab"" talkingto=""instrument"">
    <connection senderid=""FILE1"" name=""File device"" protocol=""labfile"">
      <device><file path=""{dir}"" pollinterval=""100"" /></device>
    </connection>
    <connection senderid=""AN1"" name=""Analyzer"" protocol=""astm"">
      <device><socket port=""{port}"" server=""true"" /></device>
    </connection>
  </connectiongroup>
</configuration>";

        [Fact]
        public void WorkflowSendsOrderFramedAsAstmAndStatusComesBack()
        {
            // Traces a file record through a workflow to the socket: o.res on FILE1 becomes an
            // "order" record, the send step passes it to AN1, and AN1's status comes back to its
            // notification workflow.
            CaptureStep status = new CaptureStep();
            WorkflowStepSendObject send = new WorkflowStepSendObject();
            send.Destination = "AN1";
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(FileAndAstm.Replace("{port}", port.ToString()),
                ConnectivityRig.Flow("order", send), ConnectivityRig.Flow("an1.recordstatusnotification", status)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                // The instrument must be connected before the file is written, or there is no one
                // to send the order to.
                ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("AN1").isConnected());
                File.WriteAllText(rig.PathOf("o.res"), "O|S200|glucose\n");
                // Outbound translation turns glucose back into GLU, and the backend adds the H and
                // L records around the order.
                Assert.Equal("H|\\^&\rO|1|S200|GLU\rL|1|N\r", peer.ReceiveAstm());
                MessageReportRecordStatus reported = (MessageReportRecordStatus)status.Take();
                Assert.Equal(RecordStatus.SEND_SUCCESSFUL, reported.getStatus());
                Assert.Equal("order", reported.getRecord().getName());
            }
        }

        [Fact]
        public void SendObjectToConnectionCommandWritesTheWriteFile()
        {
            // No workflows are registered here; the command alone must make FILE1 write the order
            // to orders.out in the rig folder.
            using (ConnectivityRig rig = new ConnectivityRig().Start(FileAndAstm.Replace("{port}", SocketPeer.FreePort().ToString())))
            {
                ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("FILE1").isConnected());
                rig.Service.processCommand("SendObjectToConnection", Fields("order", "sampleid", "S3", "test", "NA"), "FILE1");
                // Waits for non-empty content as well as existence, since the file may be created
                // before it is written.
                ConnectivityRig.WaitFor(() => File.Exists(rig.PathOf("orders.out")) && File.ReadAllText(rig.PathOf("orders.out")).Length > 0);
                Assert.Equal("O|S3|NA\n", File.ReadAllText(rig.PathOf("orders.out")));
            }
        }

        [Fact]
        public void FailedWriteReleasesTheLockFileSoTheNextOrderIsWritten()
        {
            // Adds a writefile element appending to orders.out with a lock pattern "*.lck", which
            // the test expects to produce orders.lck.
            using (ConnectivityRig rig = new ConnectivityRig().Start(FileAndAstm.Replace("{port}", SocketPeer.FreePort().ToString())
                .Replace(@"pollinterval=""100"" />", @"pollinterval=""100""><writefile name=""orders.out"" writemode=""append"" lockfile=""*.lck"" /></file>")))
            {
                ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("FILE1").isConnected());
                // A folder named orders.out makes the first write fail.
                Directory.CreateDirectory(rig.PathOf("orders.out"));
                rig.Service.processCommand("SendObjectToConnection", Fields("order", "sampleid", "S3", "test", "NA"), "FILE1");
                // Gives the failed attempt time to finish before the blocking folder is removed.
                Thread.Sleep(1500);
                Directory.Delete(rig.PathOf("orders.out"));
                rig.Service.processCommand("SendObjectToConnection", Fields("order", "sampleid", "S4", "test", "NA"), "FILE1");
                ConnectivityRig.WaitFor(() => File.Exists(rig.PathOf("orders.out")) && File.ReadAllText(rig.PathOf("orders.out")).Contains("O|S4|NA\n"));
                // The second order being written, and the lock file being absent, show the failed
                // write left no lock behind.
                Assert.False(File.Exists(rig.PathOf("orders.lck")));
            }
        }

        [Fact]
        public void StatusChangesRunNotificationAndCommandsQueryStopAndStartConnections()
        {
            CaptureStep status = new CaptureStep();
            // A FILE1 status workflow receives every status change of that connection, in order.
            using (ConnectivityRig rig = new ConnectivityRig().Start(FileAndAstm.Replace("{port}", SocketPeer.FreePort().ToString()),
                ConnectivityRig.Flow("file1.connectionstatusnotification", status)))
            {
                // At start the connection reports STARTED and then CONNECTED.
                Assert.Equal(ConnectionStatus.STARTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                Assert.Equal(ConnectionStatus.CONNECTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());

                System.Xml.XmlDocument answer = (System.Xml.XmlDocument)rig.Service.processCommand("queryConnections");
                Assert.Equal(2, answer.SelectNodes("connectiongroups/connectiongroup[@name='lab']/connection").Count);
                // The answer lists the device name in lower case ("file device"), though the
                // configuration has "File device".
                Assert.NotNull(answer.SelectSingleNode("//connection[@senderid='FILE1' and @name='file device']"));

                // Stopping reports DISCONNECTED and then STOPPED.
                rig.Service.processCommand("stopConnection", "FILE1");
                Assert.Equal(ConnectionStatus.DISCONNECTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                Assert.Equal(ConnectionStatus.STOPPED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                File.WriteAllText(rig.PathOf("late.res"), "R|S9|NA|140\n");
                Thread.Sleep(500);
                // late.res still exists after 500 ms because a stopped file device does not poll.
                Assert.True(File.Exists(rig.PathOf("late.res")));

                System.Xml.XmlDocument done = (System.Xml.XmlDocument)rig.Service.processCommand("startConnection", "FILE1");
                // startConnection answers with a document whose root element is "done".
                Assert.Equal("done", done.DocumentElement.Name);
                Assert.Equal(ConnectionStatus.STARTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                Assert.Equal(ConnectionStatus.CONNECTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                // Once restarted, the device picks up the file that waited while it was stopped.
                ConnectivityRig.WaitFor(() => !File.Exists(rig.PathOf("late.res")));
            }
        }

        [Fact]
        public void RefreshConnectionsWorkflowRereadsTheStartupFileAndStartsNewConnections()
        {
            CaptureStep capture = new CaptureStep();
            using (ConnectivityRig rig = new ConnectivityRig().Start(SocketStartup("astm", SocketPeer.FreePort()), ConnectivityRig.Flow("result", capture)))
            {
                string startup = rig.PathOf("etc/startup.xml");
                Directory.CreateDirectory(rig.PathOf("in"));
                // Adds a second group with FILE2 after the only closing group tag that
                // SocketStartup writes.
                File.WriteAllText(startup, File.ReadAllText(startup).Replace("</connectiongroup>", @"</connectiongroup>
  <connectiongroup name=""files"" talkingto=""instrument"">
    <connection senderid=""FILE2"" name=""Second file device"" protocol=""labfile"">
      <device><file path=""" + rig.PathOf("in") + @""" pollinterval=""100"" /></device>
    </connection>
  </connectiongroup>"));
                // Sets a write time different from the one the file had when the rig loaded it.
                File.SetLastWriteTime(startup, DateTime.Now.AddSeconds(5));
                // FILE2 must not exist before the refresh, so its later presence comes from the
                // re-read.
                Assert.Null(rig.Service.getConnectionBySenderID("FILE2"));

                Workflow refresh = rig.Instance.getWorkflowManager().getWorkflow("refreshconnections");
                // The shipped "refreshconnections" workflow runs with null input, and the test
                // waits for it to finish.
                rig.Instance.getWorkflowManager().executeWorkflow(refresh, null).waitUntilDone();

                Assert.True(rig.Service.getConnectionBySenderID("FILE2").isStarted());
                // The existing AN1 connection must still be started after the refresh.
                Assert.True(rig.Service.getConnectionBySenderID("AN1").isStarted());
                File.WriteAllText(Path.Combine(rig.PathOf("in"), "b.res"), "R|S5|GLU|4.1\n");
                Assert.Equal("S5", Text(capture.TakeRecord(), "sampleid"));
            }
        }

        [Fact]
        public void ConditionalProcessorDropsMessagesNotMeetingTheCondition()
        {
            CaptureStep status = new CaptureStep();
            using (ConnectivityRig rig = new ConnectivityRig())
            {
                ConditionalMessageProcessorFactory factory = new ConditionalMessageProcessorFactory();
                // The condition is keyed by "Lab.ConnectionStatusNotification" and lets only
                // messages with connectionstatus 'CONNECTED' through.
                factory.Conditions = new Dictionary<string, string> { { "Lab.ConnectionStatusNotification", "connectionstatus = 'CONNECTED'" } };
                // The factory is set before Start, because Start hands it to the service only
                // then.
                rig.Factory = factory;
                rig.Start(FileAndAstm.Replace("{port}", SocketPeer.FreePort().ToString()),
                    ConnectivityRig.Flow("file1.connectionstatusnotification", status));

                // STARTED is dropped, so the first status the workflow sees is CONNECTED.
                Assert.Equal(ConnectionStatus.CONNECTED, ((MessageConnectionStatus)status.Take()).getConnectionStatus());
                rig.Service.processCommand("stopConnection", "FILE1");
                object dropped;
                // DISCONNECTED and STOPPED are dropped too, so nothing may arrive within 1 s.
                Assert.False(status.Items.TryTake(out dropped, 1000));
            }
        }

        [Fact]
        public void StartupRecordGoesOutOnConnectAndPollRecordEveryCycle()
        {
            CaptureStep status = new CaptureStep();
            int port = SocketPeer.FreePort();
            // The stxpoll connection is told to poll no faster than every 100 ms and no slower
            // than every 300 ms.
            using (ConnectivityRig rig = new ConnectivityRig().Start(SocketStartup("stxpoll", port, @"minpollcycle=""100"" maxpollcycle=""300"""),
                ConnectivityRig.Flow("status", status)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                // On connect the backend first sends a HELLO frame; the two reads that follow skip
                // its two checksum characters.
                Assert.Equal("\u0002HELLO", peer.ReadUntil(SocketPeer.ETX));
                peer.Read(); peer.Read();
                peer.Send(SocketPeer.ACK);
                DateTime first = DateTime.Now;
                // Two STATUS? polls are read and ACKed; both must come after the HELLO was
                // acknowledged.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal("\u0002STATUS?", peer.ReadUntil(SocketPeer.ETX));
                    peer.Read(); peer.Read();
                    peer.Send(SocketPeer.ACK);
                }
                // At least 250 ms must pass from the HELLO's ACK to the end of the second poll.
                Assert.True(DateTime.Now - first >= TimeSpan.FromMilliseconds(250), "second poll came before maxpollcycle");
                // An unsolicited STATUS|READY frame becomes a "status" record whose statustext
                // field is READY.
                peer.Send(Stx("STATUS|READY"));
                Assert.Equal("READY", Text(status.TakeRecord(), "statustext"));
            }
        }

        [SerialFact]
        public void SerialDeviceReceivesAstmFromTheOtherEndOfAPtyPair()
        {
            CaptureStep capture = new CaptureStep();
            // Random().Next(100, 999) gives 100 to 998, which names the pty link COM<port> in the
            // rig folder.
            int port = new Random().Next(100, 999);
            using (ConnectivityRig rig = new ConnectivityRig())
            using (System.Diagnostics.Process socat = System.Diagnostics.Process.Start("socat",
                "pty,raw,echo=0,link=" + rig.PathOf("COM" + port) + " pty,raw,echo=0,link=" + rig.PathOf("peer")))
            {
                // Mono's SerialPort opens the name DeviceSerial builds ("COM" + port) as a path, relative to the
                // current folder, which is the backend's folder.
                string comLink = rig.PathOf("COM" + port);
                try
                {
                    // socat creates the two pty links asynchronously, so the test waits for both
                    // before starting the rig.
                    ConnectivityRig.WaitFor(() => File.Exists(comLink) && File.Exists(rig.PathOf("peer")));
                    rig.Start(@"<configuration>
  <connectiongroup name=""analyzers"" talkingto=""instrument"">
    <connection senderid=""SER1"" name=""Serial analyzer"" protocol=""astm"">
      <device><serial port=""" + port + @""" baudrate=""9600"" /></device>
    </connection>
  </connectiongroup>
</configuration>", ConnectivityRig.Flow("result", capture));
                    ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("SER1").isConnected());
                    using (System.IO.Ports.SerialPort peer = new System.IO.Ports.SerialPort(rig.PathOf("peer"), 9600))
                    {
                        peer.ReadTimeout = 10000;
                        peer.Open();
                        // The test plays the instrument through the other end of the pty, using
                        // the same ASTM framing as the socket test.
                        peer.Write(new[] { SocketPeer.ENQ }, 0, 1);
                        Assert.Equal(SocketPeer.ACK, peer.ReadByte());
                        string[] lines = { "H|\\^&\r", "P|1|PAT9\r", "O|1|S300\r", "R|1|NA|141|mmol/L\r", "L|1|N\r" };
                        for (int i = 0; i < lines.Length; i++)
                        {
                            byte[] frame = SocketPeer.Frame(i + 1, lines[i]);
                            peer.Write(frame, 0, frame.Length);
                            Assert.Equal(SocketPeer.ACK, peer.ReadByte());
                        }
                        peer.Write(new[] { SocketPeer.EOT }, 0, 1);
                        Record record = capture.TakeRecord();
                        Assert.Equal("S300", Text(record, "sampleid"));
                        // A single result comes through as plain text fields, so Text can read
                        // test as "sodium".
                        Assert.Equal("sodium", Text(record, "test"));
                    }
                }
                finally
                {
                    // socat is killed and the COM link deleted even when the test fails.
                    socat.Kill();
                    File.Delete(comLink);
                }
            }
        }

        [Fact]
        public void ProtocolAssemblyInTheProtocolFolderGivesTheConnectionItsClass()
        {
            using (ConnectivityRig rig = new ConnectivityRig())
            {
                // The protocol attribute names the dll copied into etc/protocols, and the
                // connection is expected to be MappingTests.TestConnection from that assembly.
                File.Copy(typeof(MappingTests).Assembly.Location, rig.PathOf("etc/protocols/labM.Tests.dll"));
                rig.Start(SocketStartup("labM.Tests.dll", SocketPeer.FreePort()));
                BaseConnection connection = rig.Service.getConnectionBySenderID("AN1");
                Assert.IsType<MappingTests.TestConnection>(connection);
                Assert.True(connection.isStarted());
            }
        }

        [Fact]
        public void FileDroppedInWatchedFolderBecomesRecordAndIsRemoved()
        {
            CaptureStep capture = new CaptureStep();
            using (ConnectivityRig rig = new ConnectivityRig())
            {
                // Only one file device watches the rig folder, with results going to the "result"
                // workflow.
                rig.Start(@"<configuration>
  <connectiongroup name=""files"" talkingto=""instrument"">
    <connection senderid=""FILE1"" name=""File device"" protocol=""labfile"">
      <device><file path=""{dir}"" pollinterval=""100"" /></device>
    </connection>
  </connectiongroup>
</configuration>", ConnectivityRig.Flow("result", capture));

                File.WriteAllText(rig.PathOf("a.res"), "R|S100|GLU|5.5\n");
                Record record = capture.TakeRecord();
                Assert.Equal("result", record.getName());
                Assert.Equal("S100", Text(record, "sampleid"));
                Assert.Equal("5.5", Text(record, "value"));
                // A consumed file is deleted from the watched folder.
                ConnectivityRig.WaitFor(() => !File.Exists(rig.PathOf("a.res")));

                // After the service is stopped and started again, a new file must still be picked
                // up.
                rig.Service.stop();
                rig.Service.start();
                File.WriteAllText(rig.PathOf("b.res"), "R|S101|GLU|6.1\n");
                Assert.Equal("S101", Text(capture.TakeRecord(), "sampleid"));
            }
        }
    }

    /// <summary>
    /// A test of the serial device over a pty pair: needs socat, and the modem-line stand-in
    /// (stubs/ptyserial) preloaded, since Mono's SerialPort.Open sets modem lines that a pty lacks.
    /// </summary>
    public sealed class SerialFactAttribute : FactAttribute
    {
        public SerialFactAttribute()
        {
            // A missing LD_PRELOAD counts as empty, so the test is skipped.
            string preload = Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "";
            // The test runs only when /usr/bin/socat exists and LD_PRELOAD names libmodemlines.so;
            // otherwise Skip is set and xUnit reports the reason.
            if (!File.Exists("/usr/bin/socat") || !preload.Contains("libmodemlines.so"))
            {
                Skip = "needs socat and LD_PRELOAD=stubs/ptyserial/libmodemlines.so (see README)";
            }
        }
    }
}
