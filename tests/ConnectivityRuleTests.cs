/*
 * Exercises the connectivity layer two ways. Two tests start a ConnectivityRig with the shipped
 * astm socket setup and play the instrument through a SocketPeer, checking frame order, repeated
 * frames, checksums and NAK retries on the wire. The rest configure HighLevelProtocolFreeForm from
 * shipped or inline XML and call matchRecord or writeRecord directly, or drive the direct-link
 * parser, translations and the file loader. Output from the rig reaches a test through a
 * CaptureStep bound to a flow name. The "global state" collection makes xUnit run these tests one
 * at a time with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.connectivity.highlevel;
using de.selvovio.aurelio.core.connectivity.highlevel.directlink;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.connectivity.highlevel.translation;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using Xunit;
using Record = de.selvovio.aurelio.core.connectivity.Record;

namespace labM.Tests
{
    /// <summary>
    /// The rules the connectivity jobs rest on: ASTM frame numbers, checksums and NAK on both sides,
    /// the freeform parse of repeated parts, and translations.
    /// </summary>
    [Collection("global state")]
    public class ConnectivityRuleTests
    {
        [Fact]
        public void AstmRepeatedFrameIsAckedButKeptOnceAndFrameOutOfSequenceDropsTheMessage()
        {
            // Receives whatever the rig routes to the "result" flow, so the test can see how many
            // records a session produced.
            CaptureStep capture = new CaptureStep();
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(ConnectivityTests.SocketStartup("astm", port), ConnectivityRig.Flow("result", capture)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                peer.Send(SocketPeer.ENQ);
                Assert.Equal(SocketPeer.ACK, peer.Read());
                // Frame 1 is valid and acked, but the next frame jumps to number 3 where 2 was
                // due, so this whole first message must be thrown away.
                peer.Send(SocketPeer.Frame(1, "H|\\^&\r"));
                Assert.Equal(SocketPeer.ACK, peer.Read());
                peer.Send(SocketPeer.Frame(3, "P|1|LOST\r"));
                peer.Send(SocketPeer.EOT);

                // A new ENQ opens a second session on the same connection, which shows the dropped
                // message left the receiver ready to accept a fresh one.
                peer.Send(SocketPeer.ENQ);
                Assert.Equal(SocketPeer.ACK, peer.Read());
                string[] lines = { "H|\\^&\r", "P|1|PAT1\r", "O|1|S1\r", "R|1|GLU|5|mmol/L\r", "L|1|N\r" };
                for (int i = 0; i < lines.Length; i++)
                {
                    peer.Send(SocketPeer.Frame(i + 1, lines[i]));
                    Assert.Equal(SocketPeer.ACK, peer.Read());
                    // For i == 1 the patient line goes out a second time with the same frame
                    // number 2; the receiver acks it again but must not add it to the message
                    // twice.
                    if (i == 1)
                    {
                        peer.Send(SocketPeer.Frame(i + 1, lines[i]));
                        Assert.Equal(SocketPeer.ACK, peer.Read());
                    }
                }
                peer.Send(SocketPeer.EOT);

                // Only the second session yields a record, and its patient and sample come from
                // the repeated frame and the frame after it.
                Record record = capture.TakeRecord();
                Assert.Equal("PAT1", ConnectivityTests.Text(record, "patientid"));
                Assert.Equal("S1", ConnectivityTests.Text(record, "sampleid"));
                object none;
                // Nothing else may arrive within 500 ms: neither a record from the dropped first
                // message nor a duplicate from the repeated frame.
                Assert.False(capture.Items.TryTake(out none, 500));
            }
        }

        [Fact]
        public void AstmFrameNakedByThePeerIsSentAgainAndTooManyNaksFailTheRecord()
        {
            CaptureStep status = new CaptureStep();
            int port = SocketPeer.FreePort();
            using (ConnectivityRig rig = new ConnectivityRig().Start(ConnectivityTests.SocketStartup("astm", port), ConnectivityRig.Flow("an1.recordstatusnotification", status)))
            using (SocketPeer peer = new SocketPeer(port))
            {
                // Sending before AN1 is connected would give the command no link to write to, so
                // the test waits first.
                ConnectivityRig.WaitFor(() => rig.Service.getConnectionBySenderID("AN1").isConnected());
                Record order = new Record("order");
                order.setFields(new Dictionary<string, Value> { { "sampleid", new ValueString("S8") }, { "test", new ValueString("sodium") } });
                // The order is pushed out through AN1, which makes the service the sender: it
                // opens with ENQ and waits for the peer's ACK before sending frame 1.
                rig.Service.processCommand("SendObjectToConnection", order, "AN1");

                Assert.Equal(SocketPeer.ENQ, peer.Read());
                peer.Send(SocketPeer.ACK);
                string first = peer.ReadUntil(SocketPeer.LF);
                // Everything but the last three characters must be STX, frame number 1, the header
                // record, CR and ETX.
                Assert.Equal("\u00021H|\\^&\r\u0003", first.Substring(0, first.Length - 3));
                int sum = 0;
                // The checksum covers the characters after STX up to and including ETX; the sum is
                // cut to its low byte and written as two upper-case hex digits, so a sum of 0x1A3
                // becomes "A3" followed by CR.
                foreach (char c in first.Substring(1, first.Length - 4)) sum += c;
                Assert.Equal((sum & 0xFF).ToString("X2") + "\r", first.Substring(first.Length - 3));
                // retrycount="3" in astm.xml: the frame goes out once and then three more times
                peer.Send(SocketPeer.NAK);
                // Each retry must repeat the first frame exactly, number and checksum included;
                // the NAK after the third retry uses up the retry count.
                for (int retry = 0; retry < 3; retry++)
                {
                    Assert.Equal(first, peer.ReadUntil(SocketPeer.LF));
                    peer.Send(SocketPeer.NAK);
                }
                // Having given up, the sender closes the session with EOT and reports the record
                // as SEND_FAILED on the status flow.
                Assert.Equal(SocketPeer.EOT, peer.Read());
                MessageReportRecordStatus reported = (MessageReportRecordStatus)status.Take();
                Assert.Equal(RecordStatus.SEND_FAILED, reported.getStatus());
            }
        }

        /// <summary>
        /// Builds a freeform high-level protocol from the highlevel element of a protocol file in
        /// the test binary folder, with a fresh variable scope, so tests parse with the same rules
        /// that are shipped.
        /// </summary>
        private static HighLevelProtocolFreeForm ShippedHighLevel(string protocol)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc", "protocols", protocol + ".xml"));
            HighLevelProtocolFreeForm highLevel = new HighLevelProtocolFreeForm(new VariableScope());
            new XmlHighLevelProtocolConfigurator().configure(highLevel, (XmlElement)document.DocumentElement.SelectSingleNode("highlevel"));
            return highLevel;
        }

        /// <summary>
        /// The record has no name and carries only raw text, which matchRecord has to recognise as
        /// one of the configured messages.
        /// </summary>
        private static Record Buffer(string text)
        {
            Record record = new Record();
            record.setBuffer(text);
            return record;
        }

        [Fact]
        public void FreeformRepeatedPartsBecomeListsAndAMissingRequiredRepeatFailsTheMatch()
        {
            HighLevelProtocolFreeForm highLevel = ShippedHighLevel("astm");

            // Three R parts turn repeated fields into lists in input order, while unit, equal in
            // all three, comes back as one plain string.
            Record record = highLevel.matchRecord(Buffer("H|x\rP|1|P1\rO|1|S1\rR|1|GLU|5|mmol/L\rR|2|NA|140|mmol/L\rR|3|K|4|mmol/L\rL|1|N\r"));
            Assert.Equal("result", record.getName());
            Assert.Equal("{\"GLU\",\"NA\",\"K\"}", record.getFields()["test"].ToString());
            Assert.Equal("{\"1\",\"2\",\"3\"}", record.getFields()["resultseq"].ToString());
            Assert.Equal("mmol/L", ((ValueString)record.getFields()["unit"]).getVal());

            // A single R part gives a plain value, not a list of one.
            Record single = highLevel.matchRecord(Buffer("H|x\rP|1|P1\rO|1|S1\rR|1|GLU|5|mmol/L\rL|1|N\r"));
            Assert.Equal("GLU", ((ValueString)single.getFields()["test"]).getVal());

            // With no R part the match fails, so the result part must occur at least once; a
            // foreign part in place of O also fails the match.
            Assert.Null(highLevel.matchRecord(Buffer("H|x\rP|1|P1\rO|1|S1\rL|1|N\r")));
            Assert.Null(highLevel.matchRecord(Buffer("H|x\rP|1|P1\rX|1|S1\rR|1|GLU|5|mmol/L\rL|1|N\r")));
        }

        [Fact]
        public void FreeformUnboundedRepeatOfACalculatedPartStopsAtItsMinimum()
        {
            XmlDocument document = new XmlDocument();
            // Part c takes no input and gets its value from the calculation, and minrepeat without
            // a maximum leaves the repeat open-ended.
            document.LoadXml("<highlevel><message name='m' acceptextradata='true'><messagepart name='a' length='1' />"
                + "<messagepart name='c' calculate=\"'X'\" minrepeat='1' /><messagepart name='rest' /></message></highlevel>");
            HighLevelProtocolFreeForm highLevel = new HighLevelProtocolFreeForm(new VariableScope());
            new XmlHighLevelProtocolConfigurator().configure(highLevel, document.DocumentElement);
            // The match runs on its own task with a five-second limit, so a repeat that never ends
            // fails the test instead of hanging it.
            Task<Record> match = Task.Run(() => highLevel.matchRecord(Buffer("abc")));
            Assert.True(match.Wait(5000));
            // Part a takes "a", c stops after its one required pass, and rest gets the "bc" that
            // is left.
            Assert.Equal("\"X\"", match.Result.getFields()["c"].ToString());
            Assert.Equal("\"bc\"", match.Result.getFields()["rest"].ToString());
        }

        [Fact]
        public void FreeformWritePadsAnEmptyDateToItsFormatAndFormatsNumbers()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<highlevel><message name='result'><messagepart name='sampleid' length='4' />"
                + "<messagepart name='taken' datetime=\"'YYYYMMDD;'\" /><messagepart name='flag' length='1' contents=\"'#'\" />"
                + "<messagepart name='value' delimited=\"'\\n'\"><translate type='numeric' floatdigits='0' /></messagepart></message></highlevel>");
            HighLevelProtocolFreeForm highLevel = new HighLevelProtocolFreeForm(new VariableScope());
            new XmlHighLevelProtocolConfigurator().configure(highLevel, document.DocumentElement);
            Func<string, string> write = value =>
            {
                Record record = new Record("result");
                record.setFields(new Dictionary<string, Value> { { "sampleid", new ValueString("S100") }, { "value", new ValueString(value) } });
                return highLevel.writeRecord(record)[0].getBuffer();
            };
            // The missing date becomes eight spaces, the width of YYYYMMDD, flag writes its fixed
            // '#', and 12.4 rounds to 12 with no decimals.
            Assert.Equal("S100        #12\n", write("12.4"));
            // Rounding up to 10000000000 adds a digit and goes past the 32-bit integer range, yet
            // the number is still written whole.
            Assert.Equal("S100        #10000000000\n", write("9999999999.6"));
            // Text that does not parse as a number is written unchanged.
            Assert.Equal("S100        #1E+\n", write("1E+"));
        }

        [Fact]
        public void DirectLinkStringKeepsAnEscapedQuoteAndBackslash()
        {
            // The quoted value holds an escaped quote and an escaped backslash, and each must come
            // back as a single character.
            Record record = new HighLevelProtocolDirectLink().matchRecord(Buffer("recordtype=order\nsampleid=\"S\\\"1\\\\x\"\n"));
            Assert.Equal("S\"1\\x", ((ValueString)record.getFields()["sampleid"]).getVal());
        }

        [Fact]
        public void FullTranslationMapsExactValuesBothWaysAndWildcardTakesAnyValue()
        {
            TranslationFull full = new TranslationFull("glucose", "GLU");
            StringBuilder value = new StringBuilder("GLU");
            // A return of -1 marks a value that was translated in place; 0 marks one left as it
            // was.
            Assert.Equal(-1, full.translateExternToIntern(value, null));
            Assert.Equal("glucose", value.ToString());
            Assert.Equal(-1, full.translateInternToExtern(value, null));
            Assert.Equal("GLU", value.ToString());
            StringBuilder other = new StringBuilder("NA");
            Assert.Equal(0, full.translateExternToIntern(other, null));
            Assert.Equal("NA", other.ToString());

            // With the wildcard as external value, any input maps to "unknown", but on the way out
            // "unknown" is not translated and stays as it is.
            TranslationFull any = new TranslationFull("unknown", TranslationFull.Wildcard);
            Assert.Equal(-1, any.translateExternToIntern(other, null));
            Assert.Equal("unknown", other.ToString());
            Assert.Equal(0, any.translateInternToExtern(other, null));
            Assert.Equal("unknown", other.ToString());
        }

        [Fact]
        public void TranslationFilesAreKeyedByLowerCaseFileNameAndAnInvalidFileIsSkipped()
        {
            // A fresh folder for each run keeps translation files from other runs out of the
            // loader's way.
            string dir = Path.Combine(Path.GetTempPath(), "labm-tr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "astm"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "astm", "Unit.XML"),
                    "<translations><translation type=\"full\" intern=\"mmol/l\" extern=\"mmol/L\" /><translation type=\"part\" intern=\"l\" extern=\"L\" /></translations>");
                // This entry has no type and no extern value; the test expects the whole file to
                // be skipped, not loaded in part.
                File.WriteAllText(Path.Combine(dir, "astm", "test.xml"), "<translations><translation intern=\"glucose\" /></translations>");
                XmlFileProtocolLoader loader = new XmlFileProtocolLoader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc", "protocols"), dir);
                Connection connection = (Connection)loader.getConnection("astm");
                // The mode is set before load, which reads the protocol and translation files for
                // this connection.
                connection.setMode(Mode.TALKING_TO_INSTRUMENT);
                loader.load(connection, "astm", "socket");

                HighLevelProtocolFreeForm highLevel = (HighLevelProtocolFreeForm)connection.getHighLevelProtocol();
                IList<Translation> unit = highLevel.getTranslations("unit");
                // Unit.XML is found under the key "unit", with its entries kept in file order: the
                // full one first, then the partial one.
                Assert.Equal(2, unit.Count);
                Assert.IsType<TranslationFull>(unit[0]);
                Assert.IsType<TranslationPartial>(unit[1]);
                Assert.Null(highLevel.getTranslations("test"));
                Record record = highLevel.matchRecord(Buffer("H|x\rP|1|P1\rO|1|S1\rR|1|GLU|5|mmol/L\rL|1|N\r"));
                // Incoming "mmol/L" becomes "mmol/l" through the full translation, while the test
                // code keeps its raw value because no translations for it were loaded.
                Assert.Equal("mmol/l", ((ValueString)record.getFields()["unit"]).getVal());
                Assert.Equal("GLU", ((ValueString)record.getFields()["test"]).getVal());
            }
            finally
            {
                // The temp folder is deleted with everything in it, even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
