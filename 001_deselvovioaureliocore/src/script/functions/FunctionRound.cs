/*
 * Rounds a number to the given count of decimal places, with halves going away from zero.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the round function
	/// </summary>
	public class FunctionRound :  Function
	{
		public FunctionRound():base("round",new  FunctionSignature("number",typeof(ValueNumeric),"precision",typeof(ValueNumeric)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueNumeric v = (ValueNumeric) args[0];
			ValueNumeric p = (ValueNumeric) args[1];

			int precise = (int) p.getVal();
			double d = v.getVal() * System.Math.Pow(10, precise);
			double rounded = (long) d;
			double decimals = d - rounded;
			// The fraction left after truncating decides the direction: 2.5 leaves 0.5 and rounds
			// up to 3, -2.5 leaves -0.5 and rounds down to -3, and -2.4 leaves -0.4 and rounds up
			// to -2.
			if (decimals <= - 0.5 || (decimals > 0 && decimals < 0.5))
			{
				d = System.Math.Floor(d);
			}
			else
			{
				d = System.Math.Ceiling(d);
			}
			d /= System.Math.Pow(10, precise);
		  
			return new ValueNumeric(d);
		}
	}
}
