/*
 * Script function "count" returns how many elements a collection holds, and treats any argument
 * that is not a collection as one value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.function
{
    public class FunctionCount : Function
    {

        public FunctionCount()
            : base("count", new FunctionSignature("any", typeof(Value)))
        {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            Value val = args[0];

            // A scalar counts as one, so count(5) yields 1; a collection reports getCount().
            int count = 1; ;
            if (val is ValueCollection)
            {
                count = ((ValueCollection)val).getCount();
            }
            return new ValueNumeric(count);
        }

    }
}
