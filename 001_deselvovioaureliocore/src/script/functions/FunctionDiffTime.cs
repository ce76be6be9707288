using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// Computes the difference of two datetime values and returns it based on the specified unit.
	/// </summary>
	/// <returns>difference in specified unit of time</returns>
	public class FunctionDiffTime : Function
	{
		public FunctionDiffTime()
			: base("difftime", new FunctionSignature("start", typeof(ValueDateTime), "end", typeof(ValueDateTime), "unit", typeof(ValueNumeric)))
		{ }


		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			var arg_start = (ValueDateTime)args[0];
			var arg_end = (ValueDateTime)args[1];
			var arg_unit = (ValueNumeric)args[2];

			// The unit number is truncated to an int before diff reads it; what each unit value
			// means depends on ValueDateTime.diff.
			var result = arg_start.diff(arg_end, (int)arg_unit.getVal());

			return new ValueNumeric(result);
		}
	}
}
