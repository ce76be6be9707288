/*
 * Reports whether an argument, once evaluated, counts as defined: only null and invalid values
 * count as undefined, so every other value, including false or zero, yields true.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// returns whether the parameter is defined (true) or not (false)
	/// </summary>
	public class FunctionDefined : Function
	{

		public FunctionDefined() : base("defined", new FunctionSignature("expr", null))
		{
		}
		
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			Value arg = args[0];
			Value expr = arg.evaluate (scope, context);
			return new ValueBoolean (isDefined (expr));
		}
		
		public static bool isDefined (Value x)
		{
			bool defined = true;
			if (x is ValueNull)
				defined = false;
			else
				defined = !(x is ValueInvalid);
			return defined;
		}
	}
}
