using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.connectivity.device;
using de.selvovio.aurelio.core.management.events;
using de.selvovio.aurelio.labM.client;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.config.util;
using de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.logging;
using de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.UI.pages.config;
using Xunit;
using Connection = de.selvovio.aurelio.labM.client.config.model.Connection;
using ConnectionGroup = de.selvovio.aurelio.labM.client.config.model.ConnectionGroup;

namespace labM.Tests
{
    /// <summary>
    /// The client as Program starts it, with the files it ships (etc/ of the client): the main
    /// window's first page and the connection page driven in code, the startup file read back.
    /// </summary>
    [Collection("client statics")]
    public class ClientStartTests : IDisposable
    {
        private static readonly string clientEtc = Path.Combine(repoRoot(), "003_deselvovioaureliolabMclient", "etc");
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "labm-clientstart-" + Guid.NewGuid().ToString("N"));
        private readonly string startupFile;
        private Form form;

        public ClientStartTests()
        {
            Directory.CreateDirectory(tempDir);
            startupFile = Path.Combine(tempDir, "startup.xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "client", "start", "startup.xml"), startupFile);
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Dispose();
            }
            StyleSheetManager.CurrentStyleSheet = null;
            Directory.Delete(tempDir, true);
        }

        private static string repoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "labM.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            return dir;
        }

        private static ProtocolDictionary shippedProtocols()
        {
            return Program.LoadProtocols(Path.Combine(clientEtc, "protocols"));
        }

        private void open(string startup)
        {
            form = Program.CreateMainForm(startup, Path.Combine(clientEtc, "protocols"),
                Path.Combine(clientEtc, "i18n.txt"), Path.Combine(clientEtc, "style.xml"));
            form.Show();
            Application.DoEvents();
        }

        private Control currentPage
        {
            get { return form.Controls.Find("panelContent", true).Single().Controls.Cast<Control>().Single(); }
        }

        private ConnectionConfigurationPage connectionPage
        {
            get { return (ConnectionConfigurationPage)Assert.IsType<PageFunction>(currentPage).Page; }
        }

        private ConnectionGroupViewer viewer(string groupName)
        {
            return currentPage.Controls.OfType<ConnectionGroupViewer>().Single(v => v.ConnectionGroup.Name == groupName);
        }

        private static List<ConnectionViewer> cards(ConnectionGroupViewer viewer)
        {
            return find<Panel>(viewer, "panelConnections").Controls.OfType<ConnectionViewer>().OrderBy(c => c.Top).ToList();
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static string text(Control parent, string name)
        {
            return find<Control>(parent, name).Text;
        }

        /// <summary>
        /// What a person's pick in a list does: selects the entry shown as label and commits it.
        /// </summary>
        private static void choose(ComboBox box, string label)
        {
            int index = Enumerable.Range(0, box.Items.Count).Single(i => box.GetItemText(box.Items[i]) == label);
            box.SelectedIndex = index;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        private static void click(LinkLabel link)
        {
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            Application.DoEvents();
        }

        private void command(string label)
        {
            form.Controls.Find("panelCommands", true).Single().Controls.OfType<Button>().Single(b => b.Text == label).PerformClick();
            Application.DoEvents();
        }

        private string error(string controlName)
        {
            ErrorProvider errors = (ErrorProvider)typeof(ConnectionConfigurationPage)
                .GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connectionPage);
            return errors.GetError(find<Control>(connectionPage, controlName));
        }

        private Connection saved(string senderId)
        {
            Configuration configuration = StartupXmlImporterExporter.import(startupFile, shippedProtocols());
            return configuration.ConnectionGroups.SelectMany(g => g.Connections).SingleOrDefault(c => c.SenderNo == senderId);
        }

        [Fact]
        public void MainWindowShowsTheGroupsAndConnectionsOfTheShippedStartupFile()
        {
            string shipped = Path.Combine(tempDir, "shipped.xml");
            File.Copy(Path.Combine(clientEtc, "startup.xml"), shipped);
            open(shipped);

            List<ConnectionGroupViewer> viewers = currentPage.Controls.OfType<ConnectionGroupViewer>().OrderBy(v => v.Top).ToList();
            Assert.Equal(new[] { "Host", "Instruments" }, viewers.Select(v => text(v, "labelConnectionGroupName")));
            Assert.Equal(new[] { "labM|LIS line link|File writes host/out reads host/in ", "Example Instruments|Chemistry analyzer|Network Port 18001" },
                viewers.SelectMany(cards).Select(c => text(c, "labelVendor") + "|" + text(c, "labelProtocol") + "|" + text(c, "labelDevice")));

            // on the first page the window may close
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AddedConnectionAppearsAndIsSaved()
        {
            open(startupFile);
            find<Button>(viewer("instrument"), "buttonAddConnection").PerformClick();

            ConnectionConfigurationPage page = connectionPage;
            choose(find<ComboBox>(page, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            choose(find<ComboBox>(page, "selectDevice"), "Serial");
            choose(find<ComboBox>(page, "selectSerialPort"), "COM3");
            find<TextBox>(find<ProtocolParameterEditor>(page, "ProtocolParameterEditor"), "editValue").Text = "'LAB2'";
            command("OK");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            Assert.Equal(new[] { "Network Port 18001", "Serial COM2", "Serial COM3" },
                cards(viewer("instrument")).Select(c => text(c, "labelDevice")).OrderBy(d => d));
            Connection added = saved("astm");
            Assert.Equal("instrument|Chemistry analyzer|astm|Instrument|(Serial Port=3)|receiver='LAB2'",
                added.ConnectionGroup.Name + "|" + added.Name + "|" + added.Protocol.Name + "|" + added.TalkingTo + "|" + added.Device + "|"
                + string.Join(",", added.Parameters.Select(p => p.Name + "=" + p.Value)));
        }

        [Fact]
        public void EditedDeviceSettingsAreSaved()
        {
            open(startupFile);
            click(find<LinkLabel>(cards(viewer("instrument")).Single(c => text(c, "labelDevice") == "Network Port 18001"), "linkEdit"));

            ConnectionConfigurationPage page = connectionPage;
            find<ComboBox>(page, "editSocketPort").Text = "18003";
            choose(find<ComboBox>(page, "selectSocketMode"), "Client (the backend connects)");
            find<TextBox>(page, "editSocketIP").Text = "localhost";
            command("OK");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            Connection edited = saved("CHEM1");
            Assert.Equal("(Socket Port=18003 Server=False IP=localhost)|receiver='LABLIS'",
                edited.Device + "|" + string.Join(",", edited.Parameters.Select(p => p.Name + "=" + p.Value)));
        }

        [Fact]
        public void DeletedConnectionIsGoneFromWindowAndFile()
        {
            open(startupFile);
            click(find<LinkLabel>(cards(viewer("instrument")).Single(c => text(c, "labelDevice") == "Serial COM2"), "linkDelete"));

            Assert.Equal(new[] { "Network Port 18001" }, cards(viewer("instrument")).Select(c => text(c, "labelDevice")));
            Assert.Null(saved("HEMA1"));
            Assert.NotNull(saved("CHEM1"));
        }

        [Fact]
        public void CancelledNewConnectionChangesNothing()
        {
            open(startupFile);
            byte[] before = File.ReadAllBytes(startupFile);
            find<Button>(viewer("instrument"), "buttonAddConnection").PerformClick();
            choose(find<ComboBox>(connectionPage, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            find<ComboBox>(connectionPage, "editSocketPort").Text = "18009";
            command("Cancel");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            Assert.Equal(2, cards(viewer("instrument")).Count);
            Assert.Equal(before, File.ReadAllBytes(startupFile));
        }

        /// <summary>
        /// What the client saves is read by the backend's XmlSource (against the core's
        /// StartupSchema; a file that fails it gives no connections) and configures the backend's
        /// connections with the protocol files the client ships.
        /// </summary>
        [Fact]
        public void SavedStartupFileConfiguresTheBackendsConnections()
        {
            ProtocolDictionary protocols = shippedProtocols();
            Configuration configuration = StartupXmlImporterExporter.import(Path.Combine(clientEtc, "startup.xml"), protocols);
            ConnectionGroup instruments = configuration.ConnectionGroups[1];
            Connection serial = new Connection { Model = protocols.GetModelByName("Hematology analyzer / Batch", null), TalkingTo = Connection.ConnectionMode.Instrument };
            serial.Device = new ConnectionDeviceSerial { Port = 4, Handshake = "rtscts" };
            serial.Parameters = new List<ProtocolParameter> { new ProtocolParameter("receiver", "'HEMA'") };
            instruments.Connections.Add(serial);
            Connection file = new Connection { Model = protocols.GetModelByName("Line analyzer", null), TalkingTo = Connection.ConnectionMode.Instrument };
            file.Device = new ConnectionDeviceFile { WriteFile = new WriteFile { Path = tempDir } };
            instruments.Connections.Add(file);
            StartupXmlImporterExporter.export(configuration, startupFile);

            XmlSource source = new XmlSource();
            source.ConfigFiles = new List<string> { startupFile };
            source.ProtocolDirectory = Path.Combine(clientEtc, "protocols");
            Dictionary<string, BaseDevice> devices = new Dictionary<string, BaseDevice>();
            foreach (ConnectionInfo info in source.getConnections())
            {
                BaseConnection connection = source.makeNewConnection(info);
                connection.setSenderID(info.getSenderID());
                source.configureConnection(connection);
                devices[info.getSenderID()] = (BaseDevice)((de.selvovio.aurelio.core.connectivity.Connection)connection).getLowLevelProtocol().getDevice();
            }

            Assert.Equal(new[] { "CHEM1", "LIS", "astm", "lines" }, devices.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(18001, ((DeviceSocket)devices["CHEM1"]).getPort());
            Assert.True(((DeviceSocket)devices["CHEM1"]).isSocketServer());
            DeviceSerial serialDevice = (DeviceSerial)devices["astm"];
            Assert.Equal(new object[] { 4, 9600, "rtscts" }, new object[] { serialDevice.getPort(), serialDevice.getBaudRate(), serialDevice.getHandshake() });
            Assert.IsType<DeviceFile>(devices["LIS"]);
            Assert.IsType<DeviceFile>(devices["lines"]);
        }

        /// <summary>
        /// OK leaves the page only when the required fields are filled: the protocol, a socket's
        /// port and mode, a serial line's port. Each missing one is marked.
        /// </summary>
        [Fact]
        public void ConnectionPageMarksMissingRequiredFieldsAndStays()
        {
            open(startupFile);
            byte[] before = File.ReadAllBytes(startupFile);
            find<Button>(viewer("instrument"), "buttonAddConnection").PerformClick();
            ConnectionConfigurationPage page = connectionPage;

            command("OK");
            Assert.Equal("Choose a protocol", error("selectProtocol"));

            // the Line analyzer's socket has neither port nor mode from the protocol
            choose(find<ComboBox>(page, "selectProtocol"), "Line analyzer (labM)");
            choose(find<ComboBox>(page, "selectDevice"), "Network");
            command("OK");
            Assert.Equal(new[] { "", "Enter a port", "Choose a mode" }, new[] { error("selectProtocol"), error("editSocketPort"), error("selectSocketMode") });

            // the ASTM socket is a server by the protocol
            choose(find<ComboBox>(page, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            command("OK");
            Assert.Equal(new[] { "Enter a port", "" }, new[] { error("editSocketPort"), error("selectSocketMode") });

            choose(find<ComboBox>(page, "selectDevice"), "Serial");
            command("OK");
            Assert.Equal("Choose a serial port", error("selectSerialPort"));

            Assert.Same(page, connectionPage);
            Assert.Equal(before, File.ReadAllBytes(startupFile));
        }

        /// <summary>
        /// The settings' limits: a connection can be deleted only above MinConnections (1), a
        /// group below it shows the hint to add one, and the host group takes no second one.
        /// </summary>
        [Fact]
        public void GroupViewerFollowsTheConnectionLimitsOfTheSettings()
        {
            open(startupFile);
            ConnectionGroupViewer host = viewer("host");
            Assert.False(find<Panel>(host, "footerPanel").Visible);
            Assert.False(find<LinkLabel>(cards(host).Single(), "linkDelete").Visible);
            Assert.All(cards(viewer("instrument")), c => Assert.True(find<LinkLabel>(c, "linkDelete").Visible));
            Assert.False(find<Panel>(viewer("instrument"), "panelAddConnectionRecommended").Visible);

            host.ConnectionGroup.Connections.Clear();
            host.ConnectionGroup = host.ConnectionGroup;
            Assert.True(find<Panel>(host, "footerPanel").Visible);
            Assert.True(find<Panel>(host, "panelAddConnectionRecommended").Visible);

            ConnectionGroupViewer instruments = viewer("instrument");
            instruments.ConnectionGroup.Connections.RemoveAt(1);
            instruments.ConnectionGroup = instruments.ConnectionGroup;
            Assert.False(find<LinkLabel>(cards(instruments).Single(), "linkDelete").Visible);
        }

        private class SubStatus : EventNotificationConnectionStatus
        {
            public SubStatus() : base("c", "STARTED") { }
        }

        /// <summary>
        /// The settings list the short type names of the notifications shown: exactly those
        /// types, not their base or sub types.
        /// </summary>
        [Fact]
        public void LoggingFilterPassesTheNotificationTypesOfTheSettings()
        {
            LoggingFilter filter = LoggingFilter.GetInstance();

            Assert.True(filter.ShouldProcessEventNotification(new EventNotificationConnectionStatus("c", "STARTED")));
            Assert.True(filter.ShouldProcessEventNotification(new EventNotificationErrorMessage("E1", "failed")));
            Assert.False(filter.ShouldProcessEventNotification(new EventNotificationMessage("M1", "info")));
            Assert.False(filter.ShouldProcessEventNotification(new SubStatus()));
            Assert.False(filter.ShouldProcessEventNotification(null));
        }
    }
}
