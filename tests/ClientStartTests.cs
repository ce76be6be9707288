/*
 * Drives the labM client's main window in code, built the way Program builds it, with the client's
 * shipped etc/ files and a per-test copy of a test startup.xml. Each test checks both the controls
 * shown and what the importer reads back from the saved file. Helpers find controls by name and
 * invoke the protected handlers a person's click or pick would raise, then pump pending window
 * messages with Application.DoEvents so the pages settle. The constructor creates the temporary
 * folder and Dispose tears it down, together with the form and the static style sheet. Two tests
 * compare the backend's XmlSource reading of the shipped and re-saved startup files, and one
 * checks LoggingFilter against the settings.
 */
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

namespace labM.Tests
{
    /// <summary>
    /// The client as Program starts it, with the files it ships (etc/ of the client): the main
    /// window's first page and the connection page driven in code, the startup file read back.
    /// </summary>
    [Collection("client statics")]
    public class ClientStartTests : IDisposable
    {
        /// <summary>
        /// The client's etc/ is taken from its source folder under the repository root and resolved
        /// once for the class.
        /// </summary>
        private static readonly string clientEtc = Path.Combine(repoRoot(), "003_deselvovioaureliolabMclient", "etc");
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "labm-clientstart-" + Guid.NewGuid().ToString("N"));
        private readonly string startupFile;
        /// <summary>
        /// Set by open; Dispose only disposes it when a test opened a window.
        /// </summary>
        private Form form;

        public ClientStartTests()
        {
            Directory.CreateDirectory(tempDir);
            startupFile = Path.Combine(tempDir, "startup.xml");
            // Each test edits its own copy of the test startup file, so saves never touch the data
            // folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "client", "start", "startup.xml"), startupFile);
        }

        public void Dispose()
        {
            if (form != null)
            {
                form.Dispose();
            }
            // The style sheet is static; clearing it keeps one test's style from reaching the next
            // in the collection.
            StyleSheetManager.CurrentStyleSheet = null;
            Directory.Delete(tempDir, true);
        }

        private static string repoRoot()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the output folder until one holds labM.slnx.
            while (!File.Exists(Path.Combine(dir, "labM.slnx")))
            {
                // TrimEnd removes the trailing separator first, so the parent of /repo/bin/ is
                // /repo and not /repo/bin.
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            return dir;
        }

        private static ProtocolDictionary shippedProtocols()
        {
            // The protocol definitions the client ships, which saved uses to import the file
            // again.
            return Program.LoadProtocols(Path.Combine(clientEtc, "protocols"));
        }

        private void open(string startup, string protocolDirectory = null)
        {
            // Arguments are the startup file, the protocol folder, i18n.txt and style.xml. A
            // protocol folder passed in replaces the client's.
            form = Program.CreateMainForm(startup, protocolDirectory ?? Path.Combine(clientEtc, "protocols"),
                Path.Combine(clientEtc, "i18n.txt"), Path.Combine(clientEtc, "style.xml"));
            form.Show();
            // DoEvents handles the messages queued by Show, so the first page is in place before
            // the test looks.
            Application.DoEvents();
        }

        private Control currentPage
        {
            // The page shown is the only child of panelContent; Single throws when there are none
            // or several.
            get { return form.Controls.Find("panelContent", true).Single().Controls.Cast<Control>().Single(); }
        }

        private ConnectionConfigurationPage connectionPage
        {
            // The connection page sits inside a PageFunction; IsType fails the test when any other
            // page is shown.
            get { return (ConnectionConfigurationPage)Assert.IsType<PageFunction>(currentPage).Page; }
        }

        private ConnectionGroupViewer viewer(string groupName)
        {
            // Matches on the group's model name, such as instrument, not on the displayed label.
            return currentPage.Controls.OfType<ConnectionGroupViewer>().Single(v => v.ConnectionGroup.Name == groupName);
        }

        private static List<ConnectionViewer> cards(ConnectionGroupViewer viewer)
        {
            // Sorting by Top gives the cards in their on-screen order, top to bottom.
            return find<Panel>(viewer, "panelConnections").Controls.OfType<ConnectionViewer>().OrderBy(c => c.Top).ToList();
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants, and the name must occur exactly once below parent.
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
            // Setting SelectedIndex alone does not raise SelectionChangeCommitted, so the
            // protected OnSelectionChangeCommitted is invoked by reflection, as a person's pick
            // would.
            int index = Enumerable.Range(0, box.Items.Count).Single(i => box.GetItemText(box.Items[i]) == label);
            box.SelectedIndex = index;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        private static void click(LinkLabel link)
        {
            // Raises LinkClicked for the first link of the label, as a mouse click would.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            Application.DoEvents();
        }

        private void command(string label)
        {
            // Command buttons in panelCommands are found by caption, such as OK or Cancel.
            form.Controls.Find("panelCommands", true).Single().Controls.OfType<Button>().Single(b => b.Text == label).PerformClick();
            Application.DoEvents();
        }

        private string error(string controlName)
        {
            // The page's private ErrorProvider holds the validation messages; GetError returns an
            // empty string for a control without an error.
            ErrorProvider errors = (ErrorProvider)typeof(ConnectionConfigurationPage)
                .GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connectionPage);
            return errors.GetError(find<Control>(connectionPage, controlName));
        }

        private Connection saved(string senderId)
        {
            // Imports the saved file with the client's protocols; null when no connection has that
            // sender number.
            Configuration configuration = StartupXmlImporterExporter.import(startupFile, shippedProtocols());
            return configuration.ConnectionGroups.SelectMany(g => g.Connections).SingleOrDefault(c => c.SenderNo == senderId);
        }

        /// <summary>
        /// The client pointed at the backend's own files shows the backend's groups and
        /// connections with vendor, model and device.
        /// </summary>
        [Fact]
        public void MainWindowShowsTheGroupsAndConnectionsOfTheBackendsStartupFile()
        {
            // The backend's etc/ as copied to the output folder; the startup file is copied again
            // so the window works on the copy.
            string backendEtc = Path.Combine(AppContext.BaseDirectory, "etc");
            string shipped = Path.Combine(tempDir, "shipped.xml");
            File.Copy(Path.Combine(backendEtc, "startup.xml"), shipped);
            // The backend's protocol folder replaces the client's here.
            open(shipped, Path.Combine(backendEtc, "protocols"));

            List<ConnectionGroupViewer> viewers = currentPage.Controls.OfType<ConnectionGroupViewer>().OrderBy(v => v.Top).ToList();
            Assert.Equal(new[] { "Instruments", "Host" }, viewers.Select(v => text(v, "labelConnectionGroupName")));
            // One entry per card, vendor|protocol|device, by group and then from top to bottom.
            Assert.Equal(new[] { "Example Instruments|ASTM analyzer|Serial COM1", "Example Instruments|Polled instrument|Network Port 4004",
                    "Example Instruments|Frame analyzer|Network Port 4002", "Example Instruments|ASTM analyzer|Network Port 4001",
                    "labM|Order and result files|File writes data\\files reads data\\files ", "labM|LIS over DirectLink|Network Port 4003" },
                viewers.SelectMany(cards).Select(c => text(c, "labelVendor") + "|" + text(c, "labelProtocol") + "|" + text(c, "labelDevice")));

            // on the first page the window may close
            form.Close();
            // Close disposes a modeless form; disposing it again in Dispose does no harm.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AddedConnectionAppearsAndIsSaved()
        {
            open(startupFile);
            // The add button of the instrument group opens an empty connection page.
            find<Button>(viewer("instrument"), "buttonAddConnection").PerformClick();

            ConnectionConfigurationPage page = connectionPage;
            choose(find<ComboBox>(page, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            choose(find<ComboBox>(page, "selectDevice"), "Serial");
            choose(find<ComboBox>(page, "selectSerialPort"), "COM3");
            // The protocol's parameter value is entered with its quotes and saved as
            // receiver='LAB2'.
            find<TextBox>(find<ProtocolParameterEditor>(page, "ProtocolParameterEditor"), "editValue").Text = "'LAB2'";
            // OK validates, saves the startup file and returns to the groups page.
            command("OK");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            // Sorted so card order does not matter: the two devices of the test file plus the new
            // COM3.
            Assert.Equal(new[] { "Network Port 18001", "Serial COM2", "Serial COM3" },
                cards(viewer("instrument")).Select(c => text(c, "labelDevice")).OrderBy(d => d));
            Connection added = saved("astm");
            // The serial device is written as (Serial Port=3) for COM3, and the connection keeps
            // the group's talking-to value Instrument.
            Assert.Equal("instrument|Chemistry analyzer|astm|Instrument|(Serial Port=3)|receiver='LAB2'",
                added.ConnectionGroup.Name + "|" + added.Name + "|" + added.Protocol.Name + "|" + added.TalkingTo + "|" + added.Device + "|"
                + string.Join(",", added.Parameters.Select(p => p.Name + "=" + p.Value)));
        }

        [Fact]
        public void EditedDeviceSettingsAreSaved()
        {
            open(startupFile);
            // The edit link on the CHEM1 card, the one shown as Network Port 18001.
            click(find<LinkLabel>(cards(viewer("instrument")).Single(c => text(c, "labelDevice") == "Network Port 18001"), "linkEdit"));

            ConnectionConfigurationPage page = connectionPage;
            // The port box is editable, so its Text is set directly, without a pick.
            find<ComboBox>(page, "editSocketPort").Text = "18003";
            // Client mode is saved as Server=False in the device.
            choose(find<ComboBox>(page, "selectSocketMode"), "Client (the backend connects)");
            find<TextBox>(page, "editSocketIP").Text = "localhost";
            command("OK");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            Connection edited = saved("CHEM1");
            // The parameters stay as they were in the file; only the socket settings change.
            Assert.Equal("(Socket Port=18003 Server=False IP=localhost)|receiver='LABLIS'",
                edited.Device + "|" + string.Join(",", edited.Parameters.Select(p => p.Name + "=" + p.Value)));
        }

        [Fact]
        public void DeletedConnectionIsGoneFromWindowAndFile()
        {
            open(startupFile);
            // The delete link removes the card and saves the file without going through the
            // connection page.
            click(find<LinkLabel>(cards(viewer("instrument")).Single(c => text(c, "labelDevice") == "Serial COM2"), "linkDelete"));

            Assert.Equal(new[] { "Network Port 18001" }, cards(viewer("instrument")).Select(c => text(c, "labelDevice")));
            Assert.Null(saved("HEMA1"));
            // Only the deleted HEMA1 is gone; the other connection stays in the file.
            Assert.NotNull(saved("CHEM1"));
        }

        [Fact]
        public void CancelledNewConnectionChangesNothing()
        {
            open(startupFile);
            // Comparing bytes proves the file was not rewritten at all, not merely rewritten with
            // the same content.
            byte[] before = File.ReadAllBytes(startupFile);
            find<Button>(viewer("instrument"), "buttonAddConnection").PerformClick();
            choose(find<ComboBox>(connectionPage, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            find<ComboBox>(connectionPage, "editSocketPort").Text = "18009";
            command("Cancel");

            Assert.IsType<ConnectionGroupsPage>(currentPage);
            // The group still shows its two original cards.
            Assert.Equal(2, cards(viewer("instrument")).Count);
            Assert.Equal(before, File.ReadAllBytes(startupFile));
        }

        /// <summary>
        /// The client edits the backend's own files: its importers read the backend's shipped
        /// startup file with the backend's protocol files, its exporter saves it, and the backend's
        /// XmlSource reads the saved file with the same connections, protocols, devices and
        /// parameters as the shipped one.
        /// </summary>
        [Fact]
        public void BackendsShippedStartupFileIsReadAndSavedByTheClientAndReadBackByTheBackend()
        {
            string backendEtc = Path.Combine(AppContext.BaseDirectory, "etc");
            ProtocolDictionary protocols = Program.LoadProtocols(Path.Combine(backendEtc, "protocols"));
            Configuration configuration = StartupXmlImporterExporter.import(Path.Combine(backendEtc, "startup.xml"), protocols);
            // Sender number and protocol name for each connection, in import order.
            Assert.Equal(new[] { "FILE1 labfile", "AN1 astm", "SM1 stxetx", "POLL1 stxpoll", "SER1 astm", "DL1 directlink" },
                configuration.ConnectionGroups.SelectMany(g => g.Connections).Select(c => c.SenderNo + " " + c.Protocol.Name));
            // The client's exporter writes the imported configuration into the temporary startup
            // file.
            StartupXmlImporterExporter.export(configuration, startupFile);

            string shipped = backendConnections(Path.Combine(backendEtc, "startup.xml"), backendEtc);
            // Expected lines for the file connection and the DirectLink one, as the backend reads
            // the shipped file.
            Assert.Contains("instrument|FILE1|Order and result files|Connection LowLevelProtocolNone|DeviceFile data\\files data\\files|TALKING_TO_INSTRUMENT|\n", shipped);
            Assert.Contains("host|DL1|LIS over DirectLink|Connection LowLevelProtocolDirectLink|DeviceSocket 4003 True|TALKING_TO_HOST|\"result\"\n", shipped);
            // The backend reads the file saved by the client exactly as it reads the shipped one.
            Assert.Equal(shipped, backendConnections(startupFile, backendEtc));
        }

        /// <summary>
        /// Reads a startup file as the backend does, creating and configuring every connection, and
        /// writes one line each: group, sender id, name, connection type and, for connections with
        /// a device, the low-level protocol and device settings, then mode and the subscriberecord
        /// scope value. Because the whole result is compared as text, any differing setting shows
        /// up.
        /// </summary>
        private static string backendConnections(string startupFile, string backendEtc)
        {
            XmlSource source = new XmlSource();
            source.ConfigFiles = new List<string> { startupFile };
            source.ProtocolDirectory = Path.Combine(backendEtc, "protocols");
            // absolute, since other tests change the current folder
            source.ProtocolLoader = new XmlFileProtocolLoader { TranslationDirectory = Path.Combine(backendEtc, "translations") };
            string result = "";
            foreach (ConnectionInfo info in source.getConnections())
            {
                BaseConnection connection = source.makeNewConnection(info);
                connection.setSenderID(info.getSenderID());
                source.configureConnection(connection);
                result += info.getGroupName() + "|" + info.getSenderID() + "|" + info.getName() + "|" + connection.GetType().Name;
                if (connection is de.selvovio.aurelio.core.connectivity.Connection withDevice)
                {
                    object device = withDevice.getLowLevelProtocol().getDevice();
                    // A socket prints its port and server flag, a serial line its port and baud
                    // rate, and any other device is read as a file device with its first read
                    // pattern and its write pattern.
                    result += " " + withDevice.getLowLevelProtocol().GetType().Name + "|" + device.GetType().Name + " " + (device is DeviceSocket socket
                        ? socket.getPort() + " " + socket.isSocketServer() : device is DeviceSerial serial ? serial.getPort() + " " + serial.getBaudRate()
                        : ((DeviceFile)device).getFilesToRead()[0].getFilePathPattern() + " " + ((DeviceFile)device).getWriteFile().getFilePathPattern());
                }
                // A missing scope value concatenates as empty, so FILE1's line ends in a bare |.
                result += "|" + connection.getMode() + "|" + connection.getScope().getValue("subscriberecord", null) + "\n";
            }
            return result;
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

            // With nothing chosen, OK stays on the page and marks only the protocol.
            command("OK");
            Assert.Equal("Choose a protocol", error("selectProtocol"));

            // the Line analyzer's socket has neither port nor mode from the protocol
            choose(find<ComboBox>(page, "selectProtocol"), "Line analyzer (labM)");
            choose(find<ComboBox>(page, "selectDevice"), "Network");
            command("OK");
            // Choosing a protocol clears its error; port and mode are still marked.
            Assert.Equal(new[] { "", "Enter a port", "Choose a mode" }, new[] { error("selectProtocol"), error("editSocketPort"), error("selectSocketMode") });

            // the ASTM socket is a server by the protocol
            choose(find<ComboBox>(page, "selectProtocol"), "Chemistry analyzer (Example Instruments)");
            command("OK");
            // The protocol sets the mode, so only the port error remains.
            Assert.Equal(new[] { "Enter a port", "" }, new[] { error("editSocketPort"), error("selectSocketMode") });

            // Switching to a serial line makes its port the required field.
            choose(find<ComboBox>(page, "selectDevice"), "Serial");
            command("OK");
            Assert.Equal("Choose a serial port", error("selectSerialPort"));

            // The same page object is still shown and the file is untouched after every failed OK.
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
            // The host group holds one connection: no footer and no delete link, since deleting
            // would take it below MinConnections and the host takes no second one.
            Assert.False(find<Panel>(host, "footerPanel").Visible);
            Assert.False(find<LinkLabel>(cards(host).Single(), "linkDelete").Visible);
            // The instrument group is above the minimum, so each of its cards can be deleted and
            // no hint to add one shows.
            Assert.All(cards(viewer("instrument")), c => Assert.True(find<LinkLabel>(c, "linkDelete").Visible));
            Assert.False(find<Panel>(viewer("instrument"), "panelAddConnectionRecommended").Visible);

            host.ConnectionGroup.Connections.Clear();
            // Assigning the same group again makes the viewer rebuild from the emptied model.
            host.ConnectionGroup = host.ConnectionGroup;
            Assert.True(find<Panel>(host, "footerPanel").Visible);
            Assert.True(find<Panel>(host, "panelAddConnectionRecommended").Visible);

            ConnectionGroupViewer instruments = viewer("instrument");
            instruments.ConnectionGroup.Connections.RemoveAt(1);
            instruments.ConnectionGroup = instruments.ConnectionGroup;
            // Down to one instrument, the last card's delete link hides.
            Assert.False(find<LinkLabel>(cards(instruments).Single(), "linkDelete").Visible);
        }

        /// <summary>
        /// A subtype of a listed notification type, used to show that only exact types pass.
        /// </summary>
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
            // A single shared filter configured from the settings, which is why the class runs in
            // the client statics collection.
            LoggingFilter filter = LoggingFilter.GetInstance();

            Assert.True(filter.ShouldProcessEventNotification(new EventNotificationConnectionStatus("c", "STARTED")));
            Assert.True(filter.ShouldProcessEventNotification(new EventNotificationErrorMessage("E1", "failed")));
            Assert.False(filter.ShouldProcessEventNotification(new EventNotificationMessage("M1", "info")));
            Assert.False(filter.ShouldProcessEventNotification(new SubStatus()));
            // Null is rejected rather than throwing.
            Assert.False(filter.ShouldProcessEventNotification(null));
        }
    }
}
