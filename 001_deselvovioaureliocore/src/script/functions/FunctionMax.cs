/*
 * Script function max: walks the list once and keeps the element that FunctionRelation.compare
 * reports as greater. An empty list, or any pair that cannot be compared, yields an invalid value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Computes the maximum of a list.
     */

    public class FunctionMax : Function {

        public FunctionMax() : base("max", new FunctionSignature("list", typeof(ValueCollection))) {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            ValueCollection l = (ValueCollection)args[0];
            IEnumerator<ValueCollectionItem> itr = l.GetEnumerator();
            if (!itr.MoveNext()) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Max: List is empty");
            }
            // A one-element list returns that element without any comparison.
            Value max = itr.Current.getValue();
            while (itr.MoveNext()) {
                ValueCollectionItem item = itr.Current;
                Value nextV = item.getValue();
                const int GREATER_THAN = 6;
                // Elements are compared as they stand, with scope and context passed on. A result
                // of -99 or 0 is treated as not comparable and stops the scan.
                int cmpRes = FunctionRelation.compare(nextV, GREATER_THAN, max, scope, context);
                if (cmpRes == -99 || cmpRes == 0) {
                    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Max: List contains non-comparable elements {1} and {2} ", max, nextV);
                }
                // Only a positive result replaces the current maximum.
                if (cmpRes > 0) max = nextV;
            }
            return max;
        }
    }
}
