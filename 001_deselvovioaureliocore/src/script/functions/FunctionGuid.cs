/*
 * Script function guid: takes no arguments and returns a newly generated GUID, in its default
 * string form, as a script string.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    public class FunctionGuid : Function {

        public FunctionGuid() : base("guid", new FunctionSignature()) { }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            return new ValueString(Guid.NewGuid().ToString());
        }

    }

}
