/*
 * Routes each message from one connection to a workflow. Received records go to a workflow chosen
 * by the record's base name and wrapped for mapping. Record status reports and connection status
 * changes go to fixed notification workflows, and any other message is only logged as an error.
 * Workflow lookup falls back through six names, from sender-specific down to the global "*". The
 * connection, mapping information and service container are set once in the constructor and used
 * by every step. Each step is virtual so subclasses can replace it.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core
{
    public class DefaultMessageProcessor : MessageProcessor
    {
        protected BaseConnection connection;
        protected MappingInformation mappingInformation;
        protected ServiceContainer serviceContainer;

        public DefaultMessageProcessor(BaseConnection connection, MappingInformation mappingInformation,
            ServiceContainer serviceContainer)
        {
            this.connection = connection;
            this.mappingInformation = mappingInformation;
            this.serviceContainer = serviceContainer;
        }

        /// <summary>
        /// Messages of none of the three known kinds end in processMiscMessage, which only logs.
        /// </summary>
        public virtual void processMessage(Message message)
        {

            if (message is MessageRecordReceived)
            {
                processRecordReceivedMessage((MessageRecordReceived) message);
            }
            else if (message is MessageReportRecordStatus)
            {
                processStatusMessage((MessageReportRecordStatus) message);
            }
            else if (message is MessageConnectionStatus)
            {
                processConnectionStatusMessage((MessageConnectionStatus) message);
            }
            else
            {
                processMiscMessage(message);
            }
        }

        protected virtual void logRecord(Record record)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("ConnectionClient received record from connection:");
                foreach (KeyValuePair<string, script.Value> entry in record.getFields())
                {
                    logger.Debug(entry.Key + " = " + entry.Value);
                }
            }
        }

        protected virtual void processRecordReceivedMessage(MessageRecordReceived message)
        {
            Record record = message.getRecord();
            logRecord(record);
            Workflow mappingWorkflow = getMappingWorkflow(record);
            // Null means none of the six candidate names matched, so the record is logged as an
            // error and dropped.
            if (mappingWorkflow != null)
            {
                String actualWorkflowname = getActualWorkflowname(mappingWorkflow, record);
                // The record is passed both as the workflow's message and as the trigger's
                // received record.
                executeWorkflow(mappingWorkflow, record, actualWorkflowname, record);
            }
            else
            {
                handleWorkflowNotFound(record);
            }
        }

        /// <summary>
        /// Gives a wildcard workflow a concrete run name. A match on "lab.*" with base name
        /// "Result" runs as "lab.Result"; names without "*" are unchanged.
        /// </summary>
        private String getActualWorkflowname(Workflow workflow, Record receivedRecord)
        {
            return workflow.getName().Replace("*", getBaseName(receivedRecord));
        }

        protected virtual void handleWorkflowNotFound(Record receivedRecord)
        {
            logger.Error(new LocalizedErrorMessage(
                "AU-CM-E003",
                "Could not find workflow {0} for received record. Ignoring record",
                receivedRecord.getName()));
        }

        protected virtual void processConnectionStatusMessage(MessageConnectionStatus message)
        {
            logger.Info("Connection " + connection.getSenderID() + " is now in status " + message.getConnectionStatus());
            // Status notifications run with no received record, and are skipped when no workflow
            // exists under any fallback name.
            executeWorkflow(getWorkflow(connection, "connectionstatusnotification"), message,
                "connectionStatusNotification", null);
        }

        protected virtual void processMiscMessage(Message message)
        {
            logger.Error(new LocalizedErrorMessage(
                "AU-CM-E004",
                "MessageProcessor got unknown message {0} from connection {1}",
                message, connection.getName()));
        }

        protected virtual void processStatusMessage(MessageReportRecordStatus message)
        {
            executeWorkflow(getWorkflow(connection, "recordstatusnotification"), message, "recordStatusNotification",
                null);
        }

        protected virtual Workflow getMappingWorkflow(Record record)
        {
            Workflow wf = getWorkflow(record);
            if (wf != null)
            {
                // The found workflow is wrapped in a MappingWorkflow together with this
                // processor's mapping information and the container's mapping service.
                return new ConnectivityService.MappingWorkflow(wf, mappingInformation,
                    serviceContainer.getMappingService());
            }
            return null;
        }

        protected virtual Workflow getMappingWorkflow(String wfName)
        {
            Workflow wf = getWorkflow(wfName);
            if (wf != null)
            {
                return new ConnectivityService.MappingWorkflow(wf, mappingInformation,
                    serviceContainer.getMappingService());
            }
            return null;
        }

        protected virtual Workflow getWorkflow(Record record)
        {
            string baseName = getBaseName(record);
            return getWorkflow(connection, baseName);
        }


        /// <summary>
        /// Tries "sender.name", "group.name", "name", "sender.*", "group.*" and "*" in that order
        /// and returns the first found. Sender and group are lower-cased, but workflowName is used
        /// as given. Example: sender "LIS1", group "Lab", name "Result" tries "lis1.Result",
        /// "lab.Result", "Result", "lis1.*", "lab.*", "*".
        /// </summary>
        protected virtual Workflow getWorkflow(BaseConnection triggerConnection, String workflowName)
        {
            String senderIDDotWfName = triggerConnection.getSenderID().ToLower();
            String groupnameDotWfName = triggerConnection.getConnectionGroup().getName().ToLower();

            Workflow workflow = getWorkflow(senderIDDotWfName + "." + workflowName);
            if (workflow != null)
            {
                return workflow;
            }
            workflow = getWorkflow(groupnameDotWfName + "." + workflowName);
            if (workflow != null)
            {
                return workflow;
            }
            workflow = getWorkflow(workflowName);
            if (workflow != null)
            {
                return workflow;
            }
            workflow = getWorkflow(senderIDDotWfName + ".*");
            if (workflow != null)
            {
                return workflow;
            }
            workflow = getWorkflow(groupnameDotWfName + ".*");
            if (workflow != null)
            {
                return workflow;
            }
            workflow = getWorkflow("*");
            if (workflow != null)
            {
                return workflow;
            }
            return null;
        }

        /// <summary>
        /// Strips a leading "answer" or "empty" (case-sensitive, checked in that order). So
        /// "answerResult" and "emptyResult" both become "Result", while "answeremptyX" only loses
        /// "answer".
        /// </summary>
        private String getBaseName(Record record)
        {
            string recordName = record.getName();
            if (recordName.StartsWith("answer"))
            {
                return recordName.Substring("answer".Length);
            }
            if (recordName.StartsWith("empty"))
            {
                return recordName.Substring("empty".Length);
            }
            return recordName;
        }

        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger("de.selvovio.aurelio.core.DefaultMessageProcessor");

        /// <summary>
        /// A null return is what the fallback chain above treats as not found.
        /// </summary>
        protected virtual Workflow getWorkflow(String workflowName)
        {
            return serviceContainer.getWorkflowManager().getWorkflow(workflowName);
        }

        protected virtual WorkflowState executeWorkflow(Workflow workflow, Object message,
            String actualWorkflowName, Record receivedRecord)
        {
            // A notification without a configured workflow (none of the six names found) is not run.
            if (workflow == null)
            {
                return null;
            }
            return serviceContainer.getWorkflowManager().executeWorkflow(workflow, message,
                new WorkflowTriggerConnectivity(connection, receivedRecord), actualWorkflowName);
        }
    }
}
