/*
 * Script function xsum(data), which XORs the character codes of a string together and returns the
 * result as a numeric value; "AB" gives 65 ^ 66 = 3, and an empty string gives 0.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionXSum:Function
	{
		public FunctionXSum(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("xsum", new FunctionSignature(
				"data", typeof(ValueString)))
		{ 
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			long sum = 0;
			char[] chars = ((ValueString) args[0]).getVal().ToCharArray();
			foreach (char charValue in chars)
			{
				sum = sum ^ charValue;				
			}
			return new ValueNumeric(sum);
		}
	}
}
