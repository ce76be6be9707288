/*
 * Script function random: draws an integer by scaling RandomUtil.NextDouble by the truncated
 * argument.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.compatibility;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Create a random integer between 0 and num-1
     */

    public class FunctionRandom : Function {


        public FunctionRandom() : base("random", new FunctionSignature("num", typeof(ValueNumeric))) { }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            ValueNumeric param = (ValueNumeric)args[0];
            long nr = (long)param.getVal();
            // The argument is cut to long first, so 0.5 becomes 0 and is rejected. Example:
            // random(6.9) draws with nr = 6.
            if (nr < 1) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "random: number must be >= 1");
            }
            // The product is cut toward zero to give the integer result.
            long l = (long)(RandomUtil.NextDouble() * nr);
            return new ValueNumeric(l);
        }
    }
}
