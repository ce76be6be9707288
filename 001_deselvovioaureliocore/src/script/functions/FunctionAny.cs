/*
 * Implements the script function any(list, threshold) by returning a ValueQuantifiedCollection
 * with the ANY operation. The threshold stays unevaluated here; if it later evaluates to null, one
 * match is enough.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionAny : Function
    {
        public FunctionAny()
            : base("any", new FunctionSignature(
                                            new FunctionArgumentDescriptor("list", typeof(Value)),
                                            new FunctionArgumentDescriptor("threshold", typeof(ValueNumeric), true)
                                        ))
        {
        }


        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            Value v1 = args[0];
            Value v2 = args[1];
            ValueCollection valueList;
            if (v1 is ValueCollection)
            {
                valueList = (ValueCollection)v1;
            }
            else
            {
                // A single non-collection argument becomes a one-element list, so any(x) behaves
                // like any of [x].
                valueList = new ValueList();
                valueList.add(v1, null);
            }
            return new ValueQuantifiedCollection(valueList, QuantifierOperation.ANY, v2);
        }
    }
}
