/*
 * Script function either returns the evaluated first argument when FunctionDefined.isDefined
 * accepts it, otherwise the evaluated second argument.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script.functions {
	public class FunctionEither : Function {

		public FunctionEither() : base("either", new FunctionSignature("expr", null, "expr2", null)) {
		}
		#region Function Members

		public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope, Context context) {
			Value firstArg = args[0];
			Value secondArg = args[1];
			Value v1 = firstArg.evaluate(scope, context);
			if (FunctionDefined.isDefined(v1)) {
				return v1;
			}
			// The second argument is evaluated only when the first is not defined, so its side
			// effects happen only in that case.
			return secondArg.evaluate(scope, context);
		}
		#endregion
	}
}
