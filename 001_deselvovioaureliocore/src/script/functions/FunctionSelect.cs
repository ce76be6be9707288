/*
 * Filters a list by calling the given function on each value and keeping, with its key, every
 * value for which it returns true.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the select function
	/// </summary>
	public class FunctionSelect :  Function
	{
		public FunctionSelect():base("select",new  FunctionSignature(
			"list",typeof(ValueCollection),
			"function",typeof(Function)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection) args[0];
			Function f =(Function) args[1];
			IList<Value> invokeArgs = new List<Value>();
			ValueCollection result = new ValueList();

			IEnumerator  <ValueCollectionItem>  iterator = list.GetEnumerator();
			while (iterator.MoveNext())
			{
				ValueCollectionItem val = iterator.Current;
				invokeArgs.Clear();
				invokeArgs.Add(val.getValue());
				Value res = FunctionCall.functionApply(f, invokeArgs, scope, context);
				// An invalid result from the function aborts the filter and is returned instead of
				// a list.
				if (res is ValueInvalid)
				{
					return res;
				}
				// A non-boolean result does not stop the loop; an error value with a null key goes
				// into the result in place of that item.
				if (!(typeof(ValueBoolean).IsAssignableFrom(res.GetType())))
				{
					result.add(new ValueInvalid(null, ValueInvalid.SEV_ERROR, "select condition does not evaluate to a boolean: {1}", res), null);
				}
				else
				{
					ValueBoolean match = (ValueBoolean) res;
					if (match.isTrue())
					{
						result.add(val.getValue(), val.getKey());
					}
				}
			}
			return result;
		}
	}
}
