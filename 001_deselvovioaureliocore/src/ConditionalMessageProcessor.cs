/*
 * Filters a connection's messages before the default handling. Each message gets a lookup key made
 * from the connection group name and a message name. If a parsed condition is stored under that
 * key, it is evaluated against the message, and a false result drops the message. A true result,
 * or no condition, passes the message to the base processor's dispatch. The condition table is
 * given once at construction and only read after that.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;


namespace de.selvovio.aurelio.core
{
    public class ConditionalMessageProcessor : DefaultMessageProcessor
    {
        /// <summary>
        /// Parsed conditions, keyed by lower-case "group.messagename". The factory lower-cases its
        /// keys, so processMessage must lower-case its lookup key too.
        /// </summary>
        private IDictionary<String, Value> conditions;
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger("de.selvovio.aurelio.core.ConditionalMessageProcessor");

        public ConditionalMessageProcessor(BaseConnection connection, MappingInformation mappingInformation,
            ServiceContainer serviceContainer, IDictionary<String, Value> conditions) :
            base(connection, mappingInformation, serviceContainer)
        {
            this.conditions = conditions;
        }

        public override void processMessage(util.Message message)
        {
            String connectionGroup = connection.getConnectionGroup().getName();
            String messageName = getMessageName(message);
            // Example: group "Lab" and a received record named "Result" give "lab.result". A
            // status report in the same group gives "lab.recordstatusnotification".
            String conditionName = (connectionGroup + "." + messageName).ToLower();
            Value expression;
            // A missing key leaves expression null, which means the message is not filtered.
            conditions.TryGetValue(conditionName, out expression);
            if (expression != null)
            {
                Value result = evaluateExpression(expression, message);
                // Any result that is not true ends processing here, so no workflow runs for the
                // message.
                if (!result.isTrue())
                {
                    return;
                }
            }
            base.processMessage(message);
        }

        protected Value evaluateExpression(Value v, util.Message message)
        {
            VariableScope scope = new VariableScope();
            Context context = new Context();

            // Only one variable is set, chosen by message kind: "status", "connectionstatus" or
            // "recordname". Other messages see none of them.
            if (message is MessageReportRecordStatus)
            {
                MessageReportRecordStatus messageReportRecordStatus = (MessageReportRecordStatus) message;
                scope.setValue("status", new ValueString(messageReportRecordStatus.getStatus().ToString()), context);
            }
            else if (message is MessageConnectionStatus)
            {
                MessageConnectionStatus messageConnectionStatus = (MessageConnectionStatus) message;
                scope.setValue("connectionstatus",
                    new ValueString(messageConnectionStatus.getConnectionStatus().ToString()), context);
            }
            else if (message is MessageRecordReceived)
            {
                MessageRecordReceived messageRecordReceived = (MessageRecordReceived) message;
                scope.setValue("recordname", new ValueString(messageRecordReceived.getRecord().getName()), context);
            }
            Value value = v.evaluate(scope, context);
            logger.Debug("expression '" + v + "' evaluated to '" + value + "'");
            return value;
        }

        /// <summary>
        /// These names match the fixed notification names the base class uses for workflows. For
        /// records, the full record name is used, without the "answer"/"empty" stripping done for
        /// workflow lookup.
        /// </summary>
        protected String getMessageName(util.Message message)
        {
            String result;

            if (message is MessageRecordReceived)
            {
                MessageRecordReceived messageRecordReceived = (MessageRecordReceived) message;
                result = messageRecordReceived.getRecord().getName();
            }
            else if (message is MessageReportRecordStatus)
            {
                result = "recordstatusnotification";
            }
            else if (message is MessageConnectionStatus)
            {
                result = "connectionstatusnotification";
            }
            else
            {
                result = "Misc";
            }
            return result;
        }
    }
}
