using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.workflow;
using labM.Tests.MappingModel;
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
        internal static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mapping");

        internal static Value List(params string[] values)
        {
            ValueList list = new ValueList();
            foreach (string v in values)
            {
                list.add(new ValueString(v), null);
            }
            return list;
        }

        internal static Record MakeRecord(string name, params (string field, Value value)[] fields)
        {
            Record record = new Record(name);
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
            mapping.load(new FileStream(Path.Combine(Data, file), FileMode.Open, FileAccess.Read));
            return mapping;
        }

        /// <summary>A device side for the test: records put in come out of the connection's
        /// message queue, records sent are kept.</summary>
        private class TestConnection : BaseConnection
        {
            public readonly BlockingCollection<Record> Sent = new BlockingCollection<Record>();
            public void receive(Record record) { outgoingMessages.put(new MessageRecordReceived(record)); }
            public override void sendRecord(Record record) { Sent.Add(record); }
            public override void startConnection() { }
            public override void stopConnection() { }
            public override bool isIdle() { return true; }
            public override bool IsIdle { get { return true; } }
        }

        private class CaptureStep : WorkflowStep
        {
            public readonly BlockingCollection<object> Seen = new BlockingCollection<object>();
            public object execute(object o, WorkflowContext workflowContext) { Seen.Add(o); return o; }
        }

        [Fact]
        public void RecordOfAGroupWithMappingReachesItsWorkflowAsObjectsAndObjectsGoOutThroughTheOutputMapping()
        {
            Instance instance = new Instance();
            instance.setWorkflowExecutor(new SimpleWorkflowExecutor());
            instance.setMappingService(new MappingService { ObjectReplacer = new DefaultObjectReplacer { ObjectResolver = new StandardObjectResolver() } });
            CaptureStep capture = new CaptureStep();
            WorkflowStepSendObject send = new WorkflowStepSendObject { Destination = "lab" };
            instance.getWorkflowManager().getWorkflows()["lab.result"] = new Workflow("lab.result", new List<WorkflowStep> { capture, send });
            instance.getWorkflowManager().getWorkflows()["lab.status"] = new Workflow("lab.status", new List<WorkflowStep> { capture });

            XmlSource source = new XmlSource { MappingDirectory = Data + Path.DirectorySeparatorChar };
            ConnectivityService connectivity = new ConnectivityService();
            connectivity.setConnectionSource(source);
            instance.setServices(new List<Service> { connectivity });
            connectivity.configure(instance);

            TestConnection connection = new TestConnection();
            connection.setSenderID("analyser1");
            ConnectionGroup group = new ConnectionGroup("lab");
            group.addConnection(connection);
            connection.setConnectionGroup(group);
            connectivity.addConnectionGroup("lab", group, null);
            try
            {
                connection.receive(MakeRecord("result", ("barcode", new ValueString("S-100")),
                    ("code", List("GLU", "NA")), ("value", List("5.4", "140"))));
                Assert.True(capture.Seen.TryTake(out object mapped, 20000));
                Sample sample = Assert.IsType<Sample>(Assert.Single((IList<object>)mapped));
                Assert.Equal("S-100", sample.Barcode);
                Assert.Equal(new[] { "GLU", "NA" }, sample.Results.Select(r => r.Code));
                Assert.Equal(new double?[] { 5.4, 140 }, sample.Results.Select(r => r.Value));
                Assert.All(sample.Results, r => Assert.Same(sample, r.Sample));

                Assert.True(connection.Sent.TryTake(out Record sent, 20000));
                Assert.Equal("S-100", ((ValueString)sent.getFields()["barcode"]).getVal());
                Assert.Equal(2, ((ValueList)sent.getFields()["test"]).getCount());

                Record status = MakeRecord("status", ("state", new ValueString("ready")));
                connection.receive(status);
                Assert.True(capture.Seen.TryTake(out object raw, 20000));
                Assert.Same(status, Assert.Single((IList<object>)raw));
            }
            finally
            {
                connectivity.requestStopAllConnections();
            }
        }
    }
}
