/*
 * Chains several scopes into one: reads ask each scope in the order it was added and take the
 * first usable answer, while writes go only to the first scope. The two-argument constructor puts
 * the default scope ahead of the alternate one, so the default wins on reads and takes every
 * write; addScope appends further fallbacks.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script {
    public class CombinedScope : Scope {
        protected IList<Scope> scopes;

        public CombinedScope(Scope defaultScope, Scope alternateScope) {
            scopes = new List<Scope>();
            scopes.Add(defaultScope);
            scopes.Add(alternateScope);
        }

        public CombinedScope() {
            scopes = new List<Scope>();
        }

        /// <summary>
        /// Returns the first result that is neither null nor ValueInvalid; if no scope has one, the
        /// last scope's answer (null or a ValueInvalid) is returned, and with no scopes it is null.
        /// </summary>
        public Value getValue(string name, Context context) {
            Value v = null;
            foreach (var scope in scopes) {
                v = scope.getValue(name, context);
                if (v != null && !(v is ValueInvalid)) {
                    return v;
                }
            }
            return v;
        }

        public Value setValue(string name, Value val, Context context) {
            // Writes never fall through to later scopes; with an empty list null is returned.
            if (scopes.Count > 0) {
                return scopes[0].setValue(name, val, context);
            }
            else {
                return null;
            }
        }

        public Value getValue(Value index, Context context) {
            Value v = null;
            foreach (var scope in scopes) {
                v = scope.getValue(index, context);
                if (v != null && !(v is ValueInvalid)) {
                    return v;
                }
            }
            return v;
        }

        public Value setValue(Value index, Value val, Context context) {
            if (scopes.Count > 0) {
                return scopes[0].setValue(index, val, context);
            }
            else {
                return null;
            }
        }

        public void addScope(Scope scope) {
            scopes.Add(scope);
        }

    }
}
