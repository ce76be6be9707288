/*
 * Calls a Function object fixed at construction, so no lookup happens at evaluation and
 * getFunction always returns the same instance; the base ToString therefore prints it through
 * Function.ToString(args).
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script {
    /*
     * Value resulting fom a call to a function
     */
    public class FunctionCallStatic : FunctionCall {
        private Function function;

        public FunctionCallStatic(Function function, IList<Value> args, Location location,
                                        bool evaluateOnce)
            : base(args, location, evaluateOnce) {
            this.function = function;
        }

        public FunctionCallStatic(Function function, IList<Value> args, Location location)
            : base(args, location, false) {
            this.function = function;
        }

        /// <summary>
        /// Convenience form for one-argument calls; the argument is wrapped in a new single-entry
        /// list.
        /// </summary>
        public FunctionCallStatic(Function function, Value arg, Location location)
            : base(asArgumentList(arg), location, false) {
            this.function = function;
        }

        private static IList<Value> asArgumentList(Value arg) {
            IList<Value> list = new List<Value>();
            list.Add(arg);
            return list;
        }

        protected override Value getFunction(Scope pScope, Context pContext) {
            return function;
        }

        public override void visit(Visitor visitor) {
            // Visits the function, then each argument in order, between beginValue and endValue.
            visitor.beginValue(this);
            function.visit(visitor);
            foreach (Value v in args) {
                v.visit(visitor);
            }
            visitor.endValue(this);
        }

    }
}
