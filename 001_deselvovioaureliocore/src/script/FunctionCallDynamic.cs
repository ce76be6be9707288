/*
 * Calls whatever value an expression produces: the callee expression is evaluated anew each time
 * getFunction runs, so it may differ between calls unless evaluateOnce caches the result.
 */
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script {

    /*
     * Value resulting fom a call to a function
     */
    public class FunctionCallDynamic : FunctionCall {
        private Value function;

        public FunctionCallDynamic(Value function, IList<Value> args, Location location, 
                                        bool evaluateOnce)
            : base(args, location, evaluateOnce) {
            this.function = function;
        }

        public FunctionCallDynamic(Value function, IList<Value> args, Location location)
            : base(args, location, false) {
            this.function = function;
        }

        protected override Value getFunction(Scope pScope, Context pContext) {
            return function.evaluate(pScope, pContext);
        }

        /// <summary>
        /// Prints the function expression followed by the arguments in parentheses, without the
        /// outer parentheses the base ToString adds for Function callees and without resolving the
        /// callee.
        /// </summary>
        public override string ToString() {
            StringBuilder buffer = new StringBuilder(function.ToString());
            buffer.Append("(");
            IEnumerator<Value> e = args.GetEnumerator();
            bool more = e.MoveNext();
            while (more) {
                Value item = e.Current;
                more = e.MoveNext();
                buffer.Append(item.ToString());
                if (more) {
                    buffer.Append(",");
                }
            }
            buffer.Append(")");
            return buffer.ToString();
        }

        public override void visit(Visitor visitor) {
            // Visits in source order: the function expression, then each argument, bracketed by
            // beginValue and endValue.
            visitor.beginValue(this);
            function.visit(visitor);
            foreach (Value v in args) {
                v.visit(visitor);
            }
            visitor.endValue(this);
        }
    }
}
