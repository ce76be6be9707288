using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * This function just returns a value. It is needed for FunctionCallDynamic.
     */

    public class FunctionIdentity : Function {

        /// <summary>
        /// The registered name is "idendity" as spelled here; scripts must use that spelling.
        /// </summary>
        public FunctionIdentity() : base("idendity", new FunctionSignature("param", typeof(Value))) {}

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            // The argument is returned unevaluated, exactly as passed.
            return  args[0];
        }
    }

}
