using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// The aurelio function '.'
	/// </summary>
	/// <remarks>
	/// evaluates (or sets, in the case of assignTo) an expression x.y where
	/// x and y are expressions. For example,
	/// <tt>list.first</tt> returns the first entry of the given list. (or denotes it
	/// in the case of assignments).
	/// </remarks>
	public class FunctionDot : Function
	{
		public FunctionDot ()
			: base (null, new FunctionSignature ("a", typeof (Value), "b", null))
		{
		}

		public override Value apply (IList<Value> args, Scope scope, Context context)
		{
			Value x = args[0];
			Value y = args[1];
			// Only the left side is evaluated here; the right side is then evaluated against the
			// left value's scope layered over the caller's scope, which makes member lookups
			// resolve first.
			Value n = x.evaluate (scope, context);
			if (n is ValueInvalid)
				return n;
			
			// The cast assumes every valid left-hand value is also a Scope.
			CombinedScope cs = new CombinedScope ((Scope) n, scope);
			return y.evaluate (cs, context);
		}

		public override string ToString (IList<Value> args)
		{
			Value x = args[0];
			Value y = args[1];
			return x.ToString () + "." + y.ToString ();
		}

		public override Value assignTo (IList<Value> args, Value src, Scope scope,
		                                Context context)
		{
			Value x = args[0];
			Value y = args[1];
			Value n = x.evaluate (scope, context);
			if (n is ValueInvalid)
				return n;
			// For assignment the right side names the target inside n, so src is written into the
			// left value rather than into the caller's scope.
			return y.assignTo (src, n, context);
		}
	}
}
