/*
 * Computes the standard deviation of a list as the square root of the variance function's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;



namespace  de.selvovio.aurelio.core.script.functions
{

	/// <summary>
	/// implements the stddev function
	/// </summary>
	public class FunctionStdDev :  Function
	{
		public FunctionStdDev():base("stddev",new  FunctionSignature("list",typeof(ValueCollection)))
		{
		}
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection) args[0];

			IList<Value> vs = new List<Value>();
			vs.Add(list);
			Function f = new FunctionVariance();
			Value val = FunctionCall.functionApply(f, vs, scope, context);
			// Anything other than a number, such as an invalid value from the variance, is passed
			// back unchanged.
			if (!typeof(ValueNumeric).IsAssignableFrom(val.GetType()))
			{
				return val;
			}
			ValueNumeric numeric = (ValueNumeric) val;
			return new ValueNumeric(System.Math.Sqrt(numeric.getVal()));
		}
	}
}
