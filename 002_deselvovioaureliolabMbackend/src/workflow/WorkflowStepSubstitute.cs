using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.labM.backend.workflow
{
    partial class WorkflowStepSubstitute
    {
        /// <summary>
        /// Every field whose value reads as Find takes ReplaceWith; a string value is compared
        /// without its quotes.
        /// </summary>
        private void Substitute(IDictionary<string, Value> fields)
        {
            foreach (string name in new List<string>(fields.Keys))
            {
                Value value = fields[name];
                if (value == null)
                {
                    continue;
                }
                String text = value is ValueString ? ((ValueString)value).getVal() : value.ToString();
                if (text.Equals(Find))
                {
                    fields[name] = ReplaceWith;
                }
            }
        }
    }
}
