/*
 * Resolves a name through the scope: evaluation returns the stored value, itself evaluated with
 * the preferred type, and assignment writes the value under the name.
 */
using System;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script {
    /*
     * Value that is denoted by a name
     */
    public class Identifier : Value {
        private string name;

        public Identifier(string name) {
            this.name = name;
        }

        public Identifier(string name, Location location) : base(location) {
            this.name = name;
        }

        public override Value evaluate(Scope scope, Context context, Type preferredReturnType) {
            Value val = scope.getValue(name, context);
            // Only a null lookup counts as unknown; a ValueInvalid returned by the scope, as
            // CombinedScope can return, is evaluated and passed on instead.
            if (val == null) {
                return new ValueInvalid(getLocation(), ValueInvalid.SEV_ERROR, "Unknown identifier {1}", new ValueString(name));
            }
            return val.evaluate(scope, context, preferredReturnType);
        }

        public override String ToString() {
            return name;
        }

        public override Value assignTo(Value val, Scope scope, Context context) {
            Value ret = scope.setValue(name, val, context);
            // A scope signals a failed write by returning null, as CombinedScope does when it
            // holds no scopes.
            if (ret == null) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Error in Assignment");
            }
            return ret;
        }
    }
}
