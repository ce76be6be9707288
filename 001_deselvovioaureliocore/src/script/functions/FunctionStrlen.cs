/*
 * Returns the number of characters in a string as a numeric value, counting UTF-16 code units as
 * .NET string Length does.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;

namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the strlen function
	/// </summary>
	public class FunctionStrlen :  Function
	{

		public FunctionStrlen():base("strlen",new  FunctionSignature("str",typeof(ValueString)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString v0 = (ValueString) args[0];
			return new ValueNumeric(v0.getVal().Length);
		}
	}
}
