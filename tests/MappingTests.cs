/*
 * Tests the core's mapping, XML import and export, and object look-up against the small model of
 * patients, samples and results. MappingTests needs no server: it builds records by hand with
 * MakeRecord and List and reads mapping, key, export and import files from the data/mapping folder
 * beside the test binaries. MappingDatabaseTests stores rows directly through NHibernate sessions
 * from Database.Factory and then looks them up through the core, wrapping each look-up between a
 * new OpenSession and closeSession. MappingBackendTests builds a whole instance from a copied etc
 * folder, which means changing the process's current directory. The first two classes share the
 * "mapping" collection, so xUnit does not run them in parallel with each other.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.exporter;
using de.selvovio.aurelio.core.importer;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.workflow;
using labM.Tests.MappingModel;
using NHibernate;
using Spring.Context.Support;
using Xunit;
using Record = de.selvovio.aurelio.core.connectivity.Record;

namespace labM.Tests
{
    /// <summary>
    /// Mapping, XML import and export, and object look-up through the core's own classes.
    /// </summary>
    [Collection("mapping")]
    public class MappingTests
    {
        /// <summary>
        /// Resolved from the base directory rather than the current directory, so
        /// MappingBackendTests can move the current directory without breaking the paths of the
        /// other tests.
        /// </summary>
        internal static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mapping");

        /// <summary>
        /// Builds a multi-valued field. List("GLU", "NA") gives a ValueList of two ValueString
        /// entries in that order, which the mapping tests use to make one record carry two results.
        /// </summary>
        internal static Value List(params string[] values)
        {
            ValueList list = new ValueList();
            foreach (string v in values)
            {
                list.add(new ValueString(v), null);
            }
            return list;
        }

        /// <summary>
        /// The record starts with an empty field dictionary, and each (field, value) pair is
        /// written in by name. A repeated field name overwrites the earlier value, because the
        /// write uses the indexer.
        /// </summary>
        internal static Record MakeRecord(string name, params (string field, Value value)[] fields)
        {
            Record record = new Record(name);
            // The loop below writes through getFields, so a dictionary has to be in place first.
            record.setFields(new Dictionary<string, Value>());
            foreach (var f in fields)
            {
                record.getFields()[f.field] = f.value;
            }
            return record;
        }

        internal static MappingInformation LoadMapping(string file)
        {
            MappingInformation mapping = new MappingInformation();
            // The file name is taken relative to Data, so only a bare name such as "lab.xml" is
            // passed in.
            mapping.load(new FileStream(Path.Combine(Data, file), FileMode.Open, FileAccess.Read));
            return mapping;
        }

        /// <summary>A device side for the test: records put in come out of the connection's
        /// message queue, records sent are kept. The one connection class of this assembly, which
        /// ConnectivityTests loads as a protocol assembly.</summary>
        internal class TestConnection : BaseConnection
        {
            public readonly BlockingCollection<Record> Sent = new BlockingCollection<Record>();
            /// <summary>
            /// A record pushed here travels into the core the same way a record from a real device
            /// would: as a MessageRecordReceived on the connection's outgoing queue.
            /// </summary>
            public void receive(Record record) { outgoingMessages.put(new MessageRecordReceived(record)); }
            /// <summary>
            /// Sent is a blocking collection, so the backend test can wait on it with a timeout
            /// until the output mapping has produced a record.
            /// </summary>
            public override void sendRecord(Record record) { Sent.Add(record); }
            public override void startConnection() { updateConnectionStatusTo(ConnectionStatus.STARTED); }
            public override void stopConnection() { updateConnectionStatusTo(ConnectionStatus.STOPPED); }
            /// <summary>
            /// Both idle checks report true, so the connection never appears busy.
            /// </summary>
            public override bool isIdle() { return true; }
            public override bool IsIdle { get { return true; } }
        }

        internal static XmlDocument LoadXml(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Data, file));
            return doc;
        }

        /// <summary>
        /// Each call returns a new importer. "labM.Tests" is the assembly that holds the model
        /// classes named in the import documents.
        /// </summary>
        internal static XmlImporter Importer()
        {
            return new XmlImporter { AssemblyName = "labM.Tests" };
        }

        [Fact]
        public void ImportDocumentBecomesLinkedObjectsAlsoInsideAWorkflow()
        {
            // The import file is expected to yield one sample, its patient and two results, which
            // is why the count checked below is 1 + 1 + 2 = 4.
            IList<object> objects = Importer().doImport(LoadXml("import.xml"));
            Sample sample = Assert.Single(objects.OfType<Sample>());
            Assert.Equal("S-200", sample.Barcode);
            Assert.Equal(new DateTime(2024, 3, 1, 8, 30, 0), sample.Taken);
            Assert.Equal("Doe", sample.Patient.Name);
            // The link has to hold in both directions: the patient's Samples list contains the
            // very same sample instance.
            Assert.Same(sample, Assert.Single(sample.Patient.Samples));
            Assert.Equal(new[] { "GLU", "NA" }, sample.Results.Select(r => r.Code));
            Assert.Equal(new double?[] { 5.4, 140 }, sample.Results.Select(r => r.Value));
            Assert.Equal(4, objects.Count);

            // The same import is repeated as a workflow step on a SimpleWorkflowExecutor. The
            // workflow's result is the importer's object list.
            Instance instance = new Instance();
            instance.setWorkflowExecutor(new SimpleWorkflowExecutor());
            Workflow workflow = new Workflow("import", new List<WorkflowStep> { new WorkflowStepImportXml { ImportService = Importer() } });
            WorkflowState state = instance.getWorkflowManager().executeWorkflow(workflow, LoadXml("import.xml"));
            IList<object> imported = (IList<object>)state.getResult();
            Assert.Equal(2, Assert.Single(imported.OfType<Sample>()).Results.Count);
        }

        [Fact]
        public void ExportedObjectsImportAsEqualObjects()
        {
            Sample sample = Assert.Single(Importer().doImport(LoadXml("import.xml")).OfType<Sample>());
            XmlExportDescriptorFactory factory = new XmlExportDescriptorFactory { ExportDescriptionFile = Path.Combine(Data, "exports.xml") };
            IList<Sample> roots = new List<Sample> { sample };
            // The descriptor chosen from exports.xml for these roots decides which properties are
            // written out. The list is passed as a non-generic ICollection.
            XmlDocument written = (XmlDocument)new XmlExporter().doExport((ICollection)roots, factory.getExportDescriptorFor(roots));

            Sample again = Assert.Single(Importer().doImport(written).OfType<Sample>());
            // Importing the exported document must build new objects with equal values, not hand
            // back the originals.
            Assert.NotSame(sample, again);
            Assert.Equal(sample.Barcode, again.Barcode);
            Assert.Equal(sample.Taken, again.Taken);
            Assert.Equal(sample.Patient.Name, again.Patient.Name);
            Assert.Equal(sample.Results.Select(r => (r.Code, r.Value)), again.Results.Select(r => (r.Code, r.Value)));
            // The exported document must keep the back-references, so that every result of the
            // re-imported sample points back to that sample.
            Assert.All(again.Results, r => Assert.Same(again, r.Sample));
        }

        private static IList<object> Map(string file, Record record)
        {
            // StandardObjectResolver needs no database. The mapping alone decides which objects
            // are created and how they are linked.
            MappingService mapping = new MappingService { ObjectReplacer = new DefaultObjectReplacer { ObjectResolver = new StandardObjectResolver() } };
            return mapping.mapToObjects(record.getFields(), record.getName(), LoadMapping(file), null);
        }

        [Fact]
        public void OptionalObjectIsMadeOnlyFromValuesAndDefaultsFillOnlyWhatIsLeftEmpty()
        {
            // The first record carries the patient and unit fields, so the optional patient is
            // created and linked both ways, and the given unit is kept.
            Sample with = (Sample)Assert.Single(Map("lab.xml", MakeRecord("result", ("barcode", new ValueString("S-1")),
                ("patient", new ValueString("Doe")), ("code", new ValueString("GLU")), ("unit", new ValueString("mg/dl")))));
            Assert.Equal("Doe", with.Patient.Name);
            Assert.Same(with, Assert.Single(with.Patient.Samples));
            Assert.Equal("mg/dl", Assert.Single(with.Results).Unit);

            // Without a patient value, no Patient object is expected. The unit left empty is
            // expected to be filled with "mmol/l" from the mapping's default.
            Sample without = (Sample)Assert.Single(Map("lab.xml", MakeRecord("result", ("barcode", new ValueString("S-2")), ("code", new ValueString("GLU")))));
            Assert.Null(without.Patient);
            Assert.Equal("mmol/l", Assert.Single(without.Results).Unit);
        }

        [Fact]
        public void DetailCreatesItsMissingParentUnlessCreatesParentIsFalse()
        {
            // The record carries only a barcode, yet a Patient with an empty Name is expected: it
            // is made to hold the sample.
            Patient made = (Patient)Assert.Single(Map("rules.xml", MakeRecord("patient", ("barcode", new ValueString("S-3")))));
            Assert.Null(made.Name);
            Assert.Equal("S-3", Assert.Single(made.Samples).Barcode);

            // The "patientonly" record of rules.xml is expected to produce no objects at all.
            Assert.Empty(Map("rules.xml", MakeRecord("patientonly", ("barcode", new ValueString("S-4")))));
        }

        [Fact]
        public void RecordMissingARequiredKeyFieldAbortsTheWorkflowBeforeItRuns()
        {
            // The resolver gets key definitions but no SessionFactory. The test expects the
            // missing key field to stop the run before any look-up happens.
            MappingService mapping = new MappingService { ObjectReplacer = new DefaultObjectReplacer {
                ObjectResolver = new HibernateObjectResolver { KeyManager = new KeyManager { KeyDefinitonsFile = Path.Combine(Data, "keys.xml") } } } };
            CaptureStep capture = new CaptureStep();
            Workflow workflow = new ConnectivityService.MappingWorkflow(new Workflow("lab.result", new List<WorkflowStep> { capture }), LoadMapping("lab.xml"), mapping);
            Record record = MakeRecord("result", ("code", new ValueString("GLU")));
            // The record has a code but no barcode. The abort must happen inside the mapping
            // wrapper, so the captured step never receives anything.
            WorkflowAbortedException aborted = Assert.Throws<WorkflowAbortedException>(() => workflow.execute(record, new WorkflowContext(null, workflow)));
            // The error code is searched in both the plain and the localized message, so it may
            // appear in either one.
            Assert.Contains("AU-OR-E003", aborted.Message + aborted.getLocalizedErrorMessage());
            Assert.Empty(capture.Items);
        }

        [Fact]
        public void RelationWrittenOnOneSideLinksBothSides()
        {
            XmlDocument doc = new XmlDocument();
            // Only the Result names its sample, through a ref to the id 's'. The test expects the
            // sample's Results list to be filled from that single side.
            doc.LoadXml("<root package='labM.Tests.MappingModel'><Sample id='s'><barcode>S-5</barcode></Sample>"
                + "<Result id='r'><code>K</code><sample><ref to='s'/></sample></Result></root>");
            Sample sample = Assert.Single(Importer().doImport(doc).OfType<Sample>());
            Assert.Equal("K", Assert.Single(sample.Results).Code);
        }

        [Fact]
        public void ImportDocumentWithAnUnknownPropertyOrADanglingReferenceIsRejected()
        {
            XmlDocument unknown = new XmlDocument();
            unknown.LoadXml("<root package='labM.Tests.MappingModel'><Sample id='s'><colour>red</colour></Sample></root>");
            // An element that names no property of the class must fail the import with a message
            // that names it.
            Assert.Contains("'colour' is not a property", Assert.ThrowsAny<Exception>(() => Importer().doImport(unknown)).Message);
            XmlDocument dangling = new XmlDocument();
            dangling.LoadXml("<root package='labM.Tests.MappingModel'><Result id='r'><sample><ref to='s'/></sample></Result></root>");
            // A ref to an id that no element in the document declares must fail the import as
            // well.
            Assert.Contains("non-existing object with id s", Assert.ThrowsAny<Exception>(() => Importer().doImport(dangling)).Message);
        }

        [Fact]
        public void MappingFileTheSchemaRejectsFailsToLoad()
        {
            Assert.NotEmpty(LoadMapping("lab.xml").getReceiveRecords());
            // invalid.xml is expected to throw while it loads, not later when it is used.
            Assert.ThrowsAny<Exception>(() => LoadMapping("invalid.xml"));
        }
    }

    /// <summary>
    /// Jobs that need the database: the PostgreSQL server named by LABM_TEST_PG.
    /// </summary>
    [Collection("mapping")]
    public class MappingDatabaseTests
    {
        private static KeyManager Keys()
        {
            return new KeyManager { KeyDefinitonsFile = Path.Combine(MappingTests.Data, "keys.xml") };
        }

        private static HibernateObjectResolver Resolver()
        {
            // Each call builds a new resolver with fresh key definitions, on the shared factory.
            return new HibernateObjectResolver { KeyManager = Keys(), SessionFactory = Database.Factory };
        }

        /// <summary>
        /// The sample is saved before its results because each Result refers to it. The Samples and
        /// Results bags are inverse in the mapping, so the sample_id column is written from the
        /// Result side. The transaction is committed before the session closes, and the returned
        /// objects carry their generated ids.
        /// </summary>
        private static Sample Store(string barcode, params string[] codes)
        {
            using (ISession session = Database.Factory.OpenSession())
            using (ITransaction tx = session.BeginTransaction())
            {
                // Results is created here so that the loop can add to it.
                Sample sample = new Sample { Barcode = barcode, Results = new List<Result>() };
                session.Save(sample);
                foreach (string code in codes)
                {
                    Result result = new Result { Code = code, Sample = sample };
                    sample.Results.Add(result);
                    session.Save(result);
                }
                tx.Commit();
                return sample;
            }
        }

        /// <summary>
        /// The query is read-only and has no transaction. Initialize loads each Results bag while
        /// the session is still open, because the samples are used after the using block closes it.
        /// </summary>
        private static IList<Sample> Stored(string barcode)
        {
            using (ISession session = Database.Factory.OpenSession())
            {
                IList<Sample> samples = session.CreateQuery("from Sample s where s.Barcode = :barcode")
                    .SetParameter("barcode", barcode).List<Sample>();
                foreach (Sample s in samples)
                {
                    NHibernateUtil.Initialize(s.Results);
                }
                return samples;
            }
        }

        [DatabaseFact]
        public void SecondIncomingObjectWithTheSameKeyIsReplacedByTheFirst()
        {
            MappingService mapping = new MappingService { ObjectReplacer = new DefaultObjectReplacer { ObjectResolver = Resolver() } };
            // Two barcodes and two codes make two incoming samples with the same key, S-400. The
            // test expects them to collapse into one sample that holds both results.
            Record record = MappingTests.MakeRecord("result", ("barcode", MappingTests.List("S-400", "S-400")),
                ("code", MappingTests.List("GLU", "NA")));
            // The session has to stay open for the whole mapping call, because the resolver looks
            // up keys through it. The finally block closes it even when an assertion fails.
            OpenSession open = new OpenSession(Database.Factory);
            try
            {
                IList<object> mapped = mapping.mapToObjects(record.getFields(), record.getName(), MappingTests.LoadMapping("lab.xml"), null);
                Sample sample = Assert.IsType<Sample>(Assert.Single(mapped));
                Assert.Equal(new[] { "GLU", "NA" }, sample.Results.Select(r => r.Code));
                Assert.All(sample.Results, r => Assert.Same(sample, r.Sample));
            }
            finally
            {
                open.closeSession();
            }
        }

        [DatabaseFact]
        public void StoredObjectIsFoundByTheKeyOfAnIncomingOne()
        {
            // Each database test uses its own barcodes. The schema is created only once per
            // process, so earlier rows stay in the tables and must not match.
            Sample stored = Store("S-500", "GLU");
            HibernateObjectResolver resolver = Resolver();
            Sample incoming = new Sample { Barcode = "S-500" };
            Result result = new Result { Code = "GLU", Sample = incoming };
            Sample unknown = new Sample { Barcode = "S-501" };
            OpenSession open = new OpenSession(Database.Factory);
            try
            {
                // The incoming sample is not saved, but it has the stored barcode, so the stored
                // row with the same SampleId is expected back.
                Sample found = Assert.IsType<Sample>(resolver.getExistingObject(incoming, resolver, incoming, null));
                Assert.Equal(stored.SampleId, found.SampleId);
                Result foundResult = Assert.IsType<Result>(resolver.getExistingObject(result, resolver, result, null));
                Assert.Equal(stored.Results[0].ResultId, foundResult.ResultId);
                // When no stored object matches the key, the very object passed in is expected
                // back.
                Assert.Same(unknown, resolver.getExistingObject(unknown, resolver, unknown, null));
            }
            finally
            {
                open.closeSession();
            }
        }

        [DatabaseFact]
        public void UniqueKeyMatchingTwoStoredObjectsIsAnError()
        {
            // Two rows with the same barcode make the key match twice. The look-up is expected to
            // fail with AU-OR-E002 rather than pick one of them.
            Store("S-700");
            Store("S-700");
            HibernateObjectResolver resolver = Resolver();
            Sample incoming = new Sample { Barcode = "S-700" };
            OpenSession open = new OpenSession(Database.Factory);
            try
            {
                LocalizedRuntimeException e = Assert.Throws<LocalizedRuntimeException>(() => resolver.getExistingObject(incoming, resolver, incoming, null));
                Assert.Contains("AU-OR-E002", e.ToString());
            }
            finally
            {
                open.closeSession();
            }
        }

        [DatabaseFact]
        public void WorkflowInATransactionCommitsOnSuccessAndRollsBackWhenAStepThrows()
        {
            Instance instance = new Instance();
            // Given a SessionFactory, the thread-pooled executor runs each workflow in a
            // transaction. That is why both workflows are started first and then waited for.
            instance.setWorkflowExecutor(new ThreadPooledWorkflowExecutor { SessionFactory = Database.Factory });
            XmlImporter importer = new XmlImporter { AssemblyName = "labM.Tests", SessionFactory = Database.Factory };
            Workflow good = new Workflow("good", new List<WorkflowStep> { new WorkflowStepImportXml { ImportService = importer } });
            // The import step runs before FailingStep, so the sample is written and then has to be
            // rolled back.
            Workflow bad = new Workflow("bad", new List<WorkflowStep> { new WorkflowStepImportXml { ImportService = importer }, new FailingStep() });

            WorkflowState done = instance.getWorkflowManager().executeWorkflow(good, Document("S-600"));
            WorkflowState failed = instance.getWorkflowManager().executeWorkflow(bad, Document("S-601"));
            done.waitUntilDone();
            failed.waitUntilDone();

            Assert.Equal(State.COMPLETE, done.getState());
            Assert.Equal(2, Assert.Single(Stored("S-600")).Results.Count);
            Assert.Equal(State.ROLLBACK, failed.getState());
            // The rollback must leave no sample with barcode S-601 stored.
            Assert.Empty(Stored("S-601"));
        }

        private static XmlDocument Document(string barcode)
        {
            XmlDocument doc = MappingTests.LoadXml("import.xml");
            // The text of import.xml is copied with S-200 replaced by the given barcode, and then
            // loaded back into the same document.
            doc.LoadXml(doc.OuterXml.Replace("S-200", barcode));
            return doc;
        }

        private class FailingStep : WorkflowStep
        {
            /// <summary>
            /// Throws on every call, to force the workflow's failure path.
            /// </summary>
            public object execute(object o, WorkflowContext workflowContext) { throw new InvalidOperationException("step failed"); }
        }
    }

    /// <summary>
    /// Job 1 from the backend's start: its shipped etc/spring.xml builds the instance in this
    /// process (where the test model is loaded), in a folder of its own that also holds the mapping
    /// of the group "lab" in etc/mapping/lab.xml.
    /// </summary>
    [Collection("global state")]
    public class MappingBackendTests
    {
        [Fact]
        public void RecordOfAGroupWithMappingReachesItsWorkflowAsObjectsAndObjectsGoOutThroughTheOutputMapping()
        {
            // A fresh folder per run, so that copied configuration never mixes with files from an
            // earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "labM-mapping-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "etc", "mapping"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etc")))
            {
                File.Copy(file, Path.Combine(folder, "etc", Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(MappingTests.Data, "lab.xml"), Path.Combine(folder, "etc", "mapping", "lab.xml"));
            // spring.xml and the mapping folder are found relative to the current directory, so
            // the directory has to be changed before the context is built.
            Environment.CurrentDirectory = folder;
            XmlApplicationContext context = new XmlApplicationContext("etc\\spring.xml");
            Instance instance = (Instance)context.GetObject("instance");
            try
            {
                CaptureStep capture = new CaptureStep();
                WorkflowStepSendObject send = new WorkflowStepSendObject { Destination = "lab" };
                // Both workflows are replaced by name. lab.result captures the mapped objects and
                // then sends them to the group "lab", which drives the output mapping.
                instance.getWorkflowManager().getWorkflows()["lab.result"] = new Workflow("lab.result", new List<WorkflowStep> { capture, send });
                instance.getWorkflowManager().getWorkflows()["lab.status"] = new Workflow("lab.status", new List<WorkflowStep> { capture });
                MappingTests.TestConnection connection = new MappingTests.TestConnection();
                connection.setSenderID("analyser1");
                ConnectionGroup group = new ConnectionGroup("lab");
                group.addConnection(connection);
                connection.setConnectionGroup(group);
                ((ConnectivityService)context.GetObject("connectivityService")).addConnectionGroup("lab", group, null);

                // Two codes and two values make one sample with two results, paired in order: GLU
                // with 5.4 and NA with 140.
                connection.receive(MappingTests.MakeRecord("result", ("barcode", new ValueString("S-100")),
                    ("code", MappingTests.List("GLU", "NA")), ("value", MappingTests.List("5.4", "140"))));
                // Mapping and the workflow run on other threads, so the test waits up to 20
                // seconds for each item.
                Assert.True(capture.Items.TryTake(out object mapped, 20000));
                Sample sample = Assert.IsType<Sample>(Assert.Single((IList<object>)mapped));
                Assert.Equal("S-100", sample.Barcode);
                Assert.Equal(new[] { "GLU", "NA" }, sample.Results.Select(r => r.Code));
                Assert.Equal(new double?[] { 5.4, 140 }, sample.Results.Select(r => r.Value));
                Assert.All(sample.Results, r => Assert.Same(sample, r.Sample));

                Assert.True(connection.Sent.TryTake(out Record sent, 20000));
                Assert.Equal("S-100", ((ValueString)sent.getFields()["barcode"]).getVal());
                // The output mapping is expected to turn the sample back into a record with the
                // barcode and a two-entry "test" list.
                Assert.Equal(2, ((ValueList)sent.getFields()["test"]).getCount());

                Record status = MappingTests.MakeRecord("status", ("state", new ValueString("ready")));
                connection.receive(status);
                Assert.True(capture.Items.TryTake(out object raw, 20000));
                // For the status workflow, the test expects the very same record object to arrive,
                // unmapped, as the only list item.
                Assert.Same(status, Assert.Single((IList<object>)raw));
            }
            finally
            {
                // Shut down in order: first the instance, then the context. The current directory
                // is set back before the folder is deleted, so that the process is no longer
                // working inside it.
                instance.stop();
                context.Dispose();
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Directory.Delete(folder, true);
            }
        }
    }
}
