/*
 * Tests for the client's protocol importer, startup import and export, device importer,
 * translations, connection defaults, stylesheet and configuration page, each checked against the
 * fixture files under the data/client folder. Each test gets a fresh instance. Its constructor
 * makes a new temporary folder, loads the translations into I18NDictionary.CurrentI18NDictionary
 * and clears the current stylesheet. Dispose clears the stylesheet again and deletes that folder.
 * Client code reads these statics, so every test starts from the same translations and with no
 * stylesheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.config.util;
using de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.UI.pages.config;
using de.selvovio.aurelio.labM.client.util;
using Xunit;

namespace labM.Tests
{
    /// <summary>
    /// The client's importers, its model rules and its configuration page. The client keeps its
    /// translations and stylesheet in statics, so these tests run one at a time.
    /// </summary>
    [Collection("client statics")]
    public class ClientTests : IDisposable
    {
        private static readonly string dataDir = Path.Combine(AppContext.BaseDirectory, "data", "client");
        /// <summary>
        /// xUnit creates a new instance per test, so every test gets its own folder; the "N" format
        /// gives the Guid as 32 hex digits without hyphens.
        /// </summary>
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "labm-client-" + Guid.NewGuid().ToString("N"));

        public ClientTests()
        {
            Directory.CreateDirectory(tempDir);
            // TranslatedList translates its labels through this dictionary, which is why the
            // configuration page test expects the German labels from i18n.txt.
            I18NDictionary.CurrentI18NDictionary = loadI18N(Path.Combine(dataDir, "i18n.txt"));
            // Cleared here and in Dispose, so the stylesheet loaded by the stylesheet test cannot
            // reach the page tests.
            StyleSheetManager.CurrentStyleSheet = null;
        }

        public void Dispose()
        {
            StyleSheetManager.CurrentStyleSheet = null;
            // The recursive delete also removes the files the tests wrote there, such as out.xml
            // and other.xml.
            Directory.Delete(tempDir, true);
        }

        private static I18NDictionary loadI18N(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                return I18NDictionary.Load(reader);
            }
        }

        /// <summary>
        /// Loads both fixture protocols, so models of either can be found by name.
        /// </summary>
        private static ProtocolDictionary loadProtocols()
        {
            ProtocolDictionary dictionary = new ProtocolDictionary();
            dictionary.Add(XMLProtocolImporter.import(Path.Combine(dataDir, "protocols", "labanalyzer.xml")));
            dictionary.Add(XMLProtocolImporter.import(Path.Combine(dataDir, "protocols", "hostlink.xml")));
            return dictionary;
        }

        /// <summary>
        /// Parses a snippet and returns its root element, the form DeviceImporter.load takes;
        /// single-quoted attributes are valid XML.
        /// </summary>
        private static XmlElement element(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        [Fact]
        public void ProtocolFileIsImported()
        {
            Protocol p = XMLProtocolImporter.import(Path.Combine(dataDir, "protocols", "labanalyzer.xml"));

            Assert.Equal("labanalyzer", p.Name);
            Assert.Equal("Lab Analyzer ASTM", p.Description);
            Assert.Equal("Example Instruments", p.Vendor);
            Assert.Equal("yes", p.Features["orders"]);
            Assert.Equal(new[] { "Analyzer A / Batch", "Analyzer B" }, p.Models.Select(m => m.Description));
            // Every model refers back to the protocol that holds it.
            Assert.All(p.Models, m => Assert.Same(p, m.Protocol));
            // FullDescription is the model's description followed by the vendor in parentheses.
            Assert.Equal("Analyzer A / Batch (Example Instruments)", p.Models[0].FullDescription);

            Assert.Equal(new[] { "replytimeout", "checksum", "trace" }, p.Parameters.Select(x => x.Name));
            Assert.Equal("30", p.Parameters[0].Value);
            Assert.Equal("Seconds to wait for a reply", p.Parameters[0].Documentation);
            // checksum is the only private parameter, which is why the configuration page test
            // finds just two editors.
            Assert.Equal(new[] { ProtocolParameterVisibility.PUBLIC, ProtocolParameterVisibility.PRIVATE, ProtocolParameterVisibility.PUBLIC },
                p.Parameters.Select(x => x.Visibility).ToArray());

            Assert.Equal(new[] { "serial", "socket", "file" }, p.SupportedDevices.Keys);
            ConnectionDeviceSerial serial = (ConnectionDeviceSerial)p.SupportedDevices["serial"];
            // These serial values are the defaults that the configuration page shows for a serial
            // device, for example port 2 shown as COM2.
            Assert.Equal("(Serial Port=2 BaudRate=9600 DataBits=8 Parity=none StopBits=1 Handshake=rtscts+dtr)", serial.ToString());
        }

        [Fact]
        public void ProtocolFileWithoutModelsOrDevicesIsStandaloneAndSupportsEveryDevice()
        {
            Protocol p = XMLProtocolImporter.import(Path.Combine(dataDir, "protocols", "hostlink.xml"));

            Assert.Equal("hostlink", p.Name);
            Model model = Assert.Single(p.Models);
            Assert.Equal("Host link", model.Description);
            // With no device elements the protocol offers all three kinds, in the order file,
            // socket, serial.
            Assert.Equal(new[] { "file", "socket", "serial" }, p.SupportedDevices.Keys);

            string other = Path.Combine(tempDir, "other.xml");
            File.WriteAllText(other, "<configuration/>");
            // Assert.Throws matches the exact type, so the importer has to throw a plain
            // Exception, not a subclass.
            Exception e = Assert.Throws<Exception>(() => XMLProtocolImporter.import(other));
            Assert.Contains("is not a protocol xml file", e.Message);
        }

        [Fact]
        public void ExportGivesMissingSenderIdsUniqueNamesAfterTheProtocol()
        {
            ProtocolDictionary protocols = loadProtocols();
            Configuration configuration = StartupXmlImporterExporter.import(Path.Combine(dataDir, "startup.xml"), protocols);
            // The second group already holds AN1 and AN2, as the re-import below shows.
            ConnectionGroup group = configuration.ConnectionGroups[1];
            Connection a = new Connection { Model = protocols.GetModelByName("Analyzer B", "labanalyzer") };
            Connection b = new Connection { Model = protocols.GetModelByName("Analyzer B", "labanalyzer") };
            group.Connections.Add(a);
            group.Connections.Add(b);
            // An empty sender id counts as missing, just like the unset one of b.
            a.SenderNo = "";

            StartupXmlImporterExporter.export(configuration, Path.Combine(tempDir, "out.xml"));

            // Export writes the generated ids back into the connections: the first gets the
            // protocol name, the next one the name with 1 appended.
            Assert.Equal("labanalyzer", a.SenderNo);
            Assert.Equal("labanalyzer1", b.SenderNo);
            Configuration again = StartupXmlImporterExporter.import(Path.Combine(tempDir, "out.xml"), protocols);
            Assert.Equal(new[] { "AN1", "AN2", "labanalyzer", "labanalyzer1" },
                again.ConnectionGroups[1].Connections.Select(c => c.SenderNo));
        }

        [Fact]
        public void ImportRejectsAFileThatIsNoConfiguration()
        {
            string file = Path.Combine(tempDir, "protocol.xml");
            File.WriteAllText(file, "<protocol/>");
            // An empty dictionary is enough, because the root element is rejected first.
            Exception e = Assert.Throws<Exception>(() => StartupXmlImporterExporter.import(file, new ProtocolDictionary()));
            Assert.Contains("is not a configuration XML file", e.Message);
        }

        [Fact]
        public void DeviceElementsAreImported()
        {
            ConnectionDeviceFile file = (ConnectionDeviceFile)DeviceImporter.load(element(
                "<file><writefile path='/out' name='o.txt'/><readfile path='/in'/><readfile name='b.txt'/></file>"));
            // FileLocation.ToString adds only the values that are set, through StringUtil.Append,
            // so readfile path='/in' gives "(ReadFile Path=/in)" with no Name.
            Assert.Equal("(file Write=(WriteFile Path=/out Name=o.txt) Read=(ReadFile Path=/in) Read=(ReadFile Name=b.txt))", file.ToString());

            ConnectionDeviceSocket socket = (ConnectionDeviceSocket)DeviceImporter.load(element("<socket port='18001' server='TRUE' ip='localhost'/>"));
            // The upper-case 'TRUE' is read as the boolean True.
            Assert.Equal("(Socket Port=18001 Server=True IP=localhost)", socket.ToString());

            ConnectionDeviceSerial serial = (ConnectionDeviceSerial)DeviceImporter.load(element(
                "<serial port='1' baudrate='115200' databits='8' parity='Odd' stopbits='1.5' handshake='XonXoff'/>"));
            // Parity and handshake come back lower-cased, and stopbits keeps its fraction.
            Assert.Equal("(Serial Port=1 BaudRate=115200 DataBits=8 Parity=odd StopBits=1.5 Handshake=xonxoff)", serial.ToString());

            // A missing attribute leaves the property null rather than giving a default.
            Assert.Null(((ConnectionDeviceSerial)DeviceImporter.load(element("<serial/>"))).Port);
            Assert.Throws<FormatException>(() => DeviceImporter.load(element("<socket port='x'/>")));
            Exception e = Assert.Throws<Exception>(() => DeviceImporter.load(element("<usb/>")));
            // An element that names no known device kind ends in this message.
            Assert.Equal("no valid device child found", e.Message);
        }

        [Fact]
        public void TranslationsAreLoaded()
        {
            I18NDictionary i18n = loadI18N(Path.Combine(dataDir, "i18n.txt"));

            // Lookups ignore case: "SERIAL" finds the entry of "serial".
            Assert.Equal("Seriell", i18n.getI18N("SERIAL"));
            Assert.Equal("Netzwerk", i18n.getI18N("socket"));
            // The argument takes the place of the placeholder in the translated text.
            Assert.Equal("Hallo Ana, a=b", i18n.getI18N("greeting", "Ana"));
            // An unknown key comes back as the key itself.
            Assert.Equal("unknown", i18n.getI18N("unknown"));
            // a line starting with '=' has no key and is skipped
            Assert.Equal("", i18n.getI18N(""));

            using (StreamReader twice = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("a=1\nA=2\n"))))
            {
                // Two keys that differ only in case are a duplicate and make Load throw.
                Assert.Throws<ArgumentException>(() => I18NDictionary.Load(twice));
            }
        }

        /// <summary>
        /// A device takes the protocol's device of its kind as defaults; another model replaces
        /// the device, whose defaults belonged to the old protocol.
        /// </summary>
        [Fact]
        public void DeviceTakesTheProtocolDefaultsUntilAnotherModelReplacesIt()
        {
            ProtocolDictionary protocols = loadProtocols();
            // Object initializers assign in the order written, so Model is already set when Device
            // is assigned and takes its defaults from that protocol.
            Connection connection = new Connection { Model = protocols.GetModelByName("Analyzer A / Batch", null), Device = new ConnectionDeviceSerial() };
            Assert.Same(connection.Protocol.SupportedDevices["serial"], connection.Device.DefaultValues);

            connection.Model = protocols.GetModelByName("Host link", null);
            // The new model belongs to a different protocol, so the old device and its defaults
            // are dropped.
            Assert.Null(connection.Device);
        }

        [Fact]
        public void StylesheetIsAppliedOverTheDesignerValues()
        {
            StyleSheetManager.CurrentStyleSheet = StyleSheet.Load(Path.Combine(dataDir, "style.xml"));
            using (PageNavigationView view = new PageNavigationView())
            {
                Control footerTop = view.Controls.Find("footerPanelTop", true).Single();
                Control commands = view.Controls.Find("panelCommands", true).Single();
                Assert.Equal(System.Drawing.Color.SteelBlue, footerTop.BackColor);
                Assert.Equal(new Padding(4), commands.Padding);
            }

            // Removing the second style takes away the one for footerPanelTop, so the next view
            // cannot style that panel and its constructor throws.
            StyleSheetManager.CurrentStyleSheet.Styles.RemoveAt(1);
            Exception e = Assert.Throws<Exception>(() => new PageNavigationView());
            Assert.Equal("style 'footerPanelTop' not defined", e.Message);
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants; Single throws unless exactly one control has the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The page as the client opens it: the device list offers the protocol's devices, the
        /// serial settings show the protocol's defaults, and OK stores only what differs.
        /// </summary>
        [Fact]
        public void ConfigurationPageEditsAConnection()
        {
            ProtocolDictionary protocols = loadProtocols();
            Connection connection = new Connection { Model = protocols.GetModelByName("Analyzer A / Batch", null), TalkingTo = Connection.ConnectionMode.Instrument };
            // The page runs in a shown form, with pending messages processed after navigation, as
            // it does in the client.
            using (Form form = new Form())
            {
                PageNavigationView navigation = new PageNavigationView { Dock = DockStyle.Fill };
                form.Controls.Add(navigation);
                form.Show();
                ConnectionConfigurationPage page = new ConnectionConfigurationPage();
                // Same parameter order as ConnectionGroupsPage passes: the connection, the
                // protocol dictionary and the group kind.
                Assert.True(navigation.NavigateTo(page, connection, protocols, "instrument"));
                Application.DoEvents();

                ComboBox models = find<ComboBox>(page, "selectProtocol");
                Assert.Equal(new[] { "Analyzer A / Batch (Example Instruments)", "Analyzer B (Example Instruments)" },
                    models.Items.Cast<TranslatedList<Model>.TranslatedListItem>().Select(i => i.Label));
                ComboBox devices = find<ComboBox>(page, "selectDevice");
                // Labels are the device kinds translated through i18n.txt, in the order of the
                // protocol's SupportedDevices.
                Assert.Equal(new[] { "Seriell", "Netzwerk", "Datei" },
                    devices.Items.Cast<TranslatedList<ConnectionDevice>.TranslatedListItem>().Select(i => i.Label));

                // Opening the page gave the connection a device of the first kind offered, serial.
                ConnectionDeviceSerial serial = Assert.IsType<ConnectionDeviceSerial>(connection.Device);
                Assert.Equal("COM2", find<ComboBox>(page, "selectSerialPort").Text);
                Assert.Equal("9600", find<ComboBox>(page, "selectSerialBaudRate").Text);
                CheckedListBox handshakes = find<CheckedListBox>(page, "multiselectSerialHandshake");
                // The protocol's handshake "rtscts+dtr" shows as two checked items; the items
                // return their Label from ToString.
                Assert.Equal(new[] { "rtscts", "dtr" }, handshakes.CheckedItems.Cast<object>().Select(i => i.ToString()));

                List<ProtocolParameterEditor> editors = find<Panel>(page, "panel7").Controls.OfType<ProtocolParameterEditor>().ToList();
                Assert.Equal(2, editors.Count);
                // The reply timeout editor is found by its default value of 30.
                TextBox timeout = editors.Select(ed => find<TextBox>(ed, "editValue")).Single(t => t.Text == "30");
                timeout.Text = "45";

                Button ok = navigation.Controls.Find("panelCommands", true).Single().Controls.OfType<Button>().Single();
                Assert.Equal("OK", ok.Text);
                ok.PerformClick();

                // Parameters still at their defaults are not stored, so only the changed timeout
                // remains.
                ProtocolParameter stored = Assert.Single(connection.Parameters);
                Assert.Equal("replytimeout=45", stored.Name + "=" + stored.Value);
                // No serial setting differs from the protocol's defaults, so ToString shows none.
                Assert.Equal("(Serial)", serial.ToString());

                // "none" excludes every other handshake mode
                handshakes.SetItemChecked(0, true);
                ok.PerformClick();
                // The device object is kept, and only its handshake changes.
                Assert.Equal("none", serial.Handshake);
                Assert.Same(serial, connection.Device);

                Label plain = new Label();
                // A plain control that is not a Page can be navigated to as well and is placed
                // into the view.
                Assert.True(navigation.NavigateTo(plain));
                Assert.NotNull(plain.Parent);
                form.Close();
            }
        }
    }
}
