/*
 * Builds a ConditionalMessageProcessor from a configured table of condition texts. Each call
 * parses every condition string again with a ValueParser and stores it under its lower-cased key,
 * so keys that differ only in case collapse to the last one enumerated. The Conditions property
 * and the get/set pair share one field, which must be set before createMessageProcessor runs.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.parser;

namespace de.selvovio.aurelio.core
{
    public class ConditionalMessageProcessorFactory : MessageProcessorFactory
    {
        private IDictionary<String, String> conditions;

        public util.MessageProcessor createMessageProcessor(BaseConnection connection, 
                MappingInformation mappingInformation, ServiceContainer serviceContainer)
        {
            // A new dictionary per processor, filled with freshly parsed expressions.
            IDictionary<String, Value> conditionsParsed = new Dictionary<String, Value>();
            ValueParser parser = new ValueParser();
            foreach (KeyValuePair<String, String> stringStringEntry in conditions)
            {
                Value v = parser.parse(stringStringEntry.Value);
                conditionsParsed[ stringStringEntry.Key.ToLower()] = v;
            }
            return new ConditionalMessageProcessor(connection, mappingInformation, serviceContainer, conditionsParsed);
        }

        public IDictionary<String, String> getConditions()
        {
            return conditions;
        }

        public void setConditions(IDictionary<String, String> conditions)
        {
            this.conditions = conditions;
        }

        public IDictionary<string, string> Conditions
        {
            get { return getConditions(); }
            set { setConditions(value); }
        }
    }
}
