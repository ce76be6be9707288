/*
 * Script function sum(data), which adds up the character codes of a string and returns the total
 * as a numeric value; "AB" gives 65 + 66 = 131, and an empty string gives 0.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionSum:Function
	{
		public FunctionSum(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("sum", new FunctionSignature(
				"data", typeof(ValueString)))
		{ 
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			long sum = 0;
			char[] chars = ((ValueString) args[0]).getVal().ToCharArray();
			foreach (char charValue in chars)
			{
				sum += charValue;				
			}
			return new ValueNumeric(sum);
		}
	}
}
