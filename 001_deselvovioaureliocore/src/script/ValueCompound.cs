/*
 * Runs a list of expressions in order in one scope and yields the last result; ToString renders
 * them as Begin a; b End and visit walks them in the same order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script {

    /*
     * Sequence of values evaluated in order
     */
    public class ValueCompound : Value {
        private readonly IList<Value> values = new List<Value>();

        public ValueCompound() {
        }

        public void add(Value val) {
            values.Add(val);
        }

        //
        // Return the result of the last expression in sequence.
        //
        public override Value evaluate(Scope scope, Context context, Type preferredReturnType) {
            // Each expression gets the same preferred type, not only the last. The first
            // ValueInvalid stops the sequence so later expressions never run; an empty compound
            // returns null.
            Value val = null;
            for (int i = 0; i < values.Count; i++) {
                val = values[i].evaluate(scope, context, preferredReturnType);
                if (val is ValueInvalid) {
                    return val;
                }
            }
            return val;
        }

        public override String ToString() {
            StringBuilder buffer = new StringBuilder("Begin ");
            for (int i = 0; i < values.Count; i++) {
                String val = values[i].ToString();
                buffer.Append(val);
                // Separators go between entries only, so an empty compound prints "Begin  End".
                if (i < values.Count - 1) {
                    buffer.Append("; ");
                }
            }
            buffer.Append(" End");
            return buffer.ToString();
        }

        public override void visit(Visitor visitor) {
            visitor.beginValue(this);
            foreach (Value v in values) {
                v.visit(visitor);
            }
            visitor.endValue(this);
        }

        /// <summary>
        /// Returns the internal list itself, so callers adding to it change what evaluate runs.
        /// </summary>
        public IList<Value> getValues() {
            return values;
        }

        public IList<Value> Values {
            get {
                return getValues();
            }
        }
    }
}
