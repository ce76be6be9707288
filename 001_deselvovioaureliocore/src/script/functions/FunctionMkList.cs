/*
 * Script function mklist: calls the function once for each integer from 'from' to 'to', inclusive,
 * and collects the results in order.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Creates a list from a to b accoring to the given function. The function has to evaluate to an integer.
     */

    public class FunctionMkList : Function {

        public FunctionMkList() : base("mklist", new FunctionSignature("function", typeof(Function), "from", typeof(ValueNumeric), "to", typeof(ValueNumeric))) {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            Function func = (Function)args[0];
            ValueNumeric vFrom = (ValueNumeric)args[1];
            ValueNumeric vTo = (ValueNumeric)args[2];
            ValueCollection vc = new ValueList();
            // Both bounds are cut to long, so 1.7 becomes 1. If from is greater than to, the
            // result is an empty list.
            long from = (long)vFrom.getVal();
            long to = (long)vTo.getVal();

            IList<Value> a = new List<Value>();
            // Example: mklist(f, 1, 3) gives [f(1), f(2), f(3)]. The single-argument list is
            // reused on each pass, and results are added unchecked.
            for (long i = from; i <= to; i++) {
                a.Clear();
                ValueNumeric vI = new ValueNumeric(i);
                a.Add(vI);
                Value v = FunctionCall.functionApply(func, a, scope, context);
                vc.add(v);
            }
            return vc;
        }
    }

}
