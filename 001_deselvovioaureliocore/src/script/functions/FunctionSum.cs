/*
 * Adds the numeric values of a list, starting from 0, so an empty list gives 0.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the sum function on lists
	/// </summary>
	public class FunctionSum :  Function
	{

		public FunctionSum():base("sum",new  FunctionSignature("list",typeof(ValueCollection)))
		{
		}
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection) args[0];
			ValueNumeric result = new ValueNumeric(0);
			IEnumerator<ValueCollectionItem> iterator = list.GetEnumerator();
			while (iterator.MoveNext())
			{
				ValueCollectionItem vli = iterator.Current;
				// Each element is first evaluated toward a number, so values that convert to one
				// count; any that do not end the sum with an error.
				Value val = vli.getValue().evaluate(scope, context, typeof(ValueNumeric));
				if (!typeof(ValueNumeric).IsAssignableFrom(val.GetType()))
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "sum: list element {1} is not a number", val);
				}
				ValueNumeric v = (ValueNumeric) val;
				// Addition goes through the shared basic math add, and a non-numeric result from
				// it also ends the sum.
				Value res = FunctionBasicMath.add(result, v);
				if (typeof(ValueNumeric).IsAssignableFrom(res.GetType()))
				{
					result = (ValueNumeric) res;
				}
				else
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Sum: Could not add Value ({1})", res);
				}
			}
			return result;
		}
	}
}
