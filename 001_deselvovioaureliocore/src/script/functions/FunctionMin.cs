/*
 * Script function min: walks the list once and keeps the element that FunctionRelation.compare
 * reports as less. An empty list, or any pair that cannot be compared, yields an invalid value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Computes the minimum of a List.
     */

    public class FunctionMin : Function {

        public FunctionMin() : base("min", new FunctionSignature("list", typeof(ValueCollection))) {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            ValueCollection l = (ValueCollection)args[0];
            IEnumerator<ValueCollectionItem> itr = l.GetEnumerator();
            if (!itr.MoveNext()) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Min: List is empty");
            }
            // A one-element list returns that element without any comparison.
            Value min = itr.Current.getValue();
            while (itr.MoveNext()) {
                ValueCollectionItem item = itr.Current;
                Value nextV = item.getValue();
                const int LESS_THAN = 5;
                // Elements are compared as they stand, with scope and context passed on. A result
                // of -99 or 0 is treated as not comparable and stops the scan.
                int cmpRes = FunctionRelation.compare(nextV, LESS_THAN, min, scope, context);
                if (cmpRes == -99 || cmpRes == 0) {
                    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Min: List contains non-comparable elements {1} and {2} ", min, nextV);
                }
                // Only a positive result replaces the current minimum.
                if (cmpRes > 0) min = nextV;
            }
            return min;
        }
    }
}
