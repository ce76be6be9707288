/*
 * Pairs every item of the first list with every item of the second, calls the given function on
 * each pair, and collects the pairs it accepts. A true result adds a two-item list holding both
 * values with their original keys. A result that is not a boolean adds an error value keyed by the
 * first item, and the scan goes on. An invalid result ends the call and is returned at once.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the relation function
	/// returns a value list
	/// </summary>
	public class FunctionRelate :  Function
	{
		public FunctionRelate():base("relate",new  FunctionSignature("list1", typeof(ValueCollection), "list2", typeof(ValueCollection), "function", typeof(Function)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list1 = (ValueCollection) args[0];
			ValueCollection list2 = (ValueCollection) args[1];
			Function f = (Function) args[2];
			IList<Value> invokeArgs = new List<Value>();
			ValueCollection result = new ValueList();

			IEnumerator<ValueCollectionItem> iterator1 = list1.GetEnumerator();
			while (iterator1.MoveNext())
			{
				ValueCollectionItem val1 = iterator1.Current;
				IEnumerator<ValueCollectionItem> iterator2 = list2.GetEnumerator();
				while (iterator2.MoveNext())
				{
					ValueCollectionItem val2 = iterator2.Current;

					// The argument list is reused for every call, so it is cleared before each
					// pair.
					invokeArgs.Clear();
					invokeArgs.Add(val1.getValue());
					invokeArgs.Add(val2.getValue());
					Value res = FunctionCall.functionApply(f, invokeArgs, scope, context);
					if (res is ValueInvalid)
					{
						return res;
					}
					if (!(typeof(ValueBoolean).IsAssignableFrom(res.GetType())))
					{
						result.add(new ValueInvalid(null, ValueInvalid.SEV_ERROR, "relate condition does not evaluate to a boolean: {1}", res), val1.getKey());
					}
					else
					{
						ValueBoolean match = (ValueBoolean) res;
						if (match.isTrue())
						{
							ValueCollection entry = new ValueList();
							entry.add(val1.getValue(), val1.getKey());
							entry.add(val2.getValue(), val2.getKey());
							result.add(entry, null);
						}
					}
				}
			}
			return result;
		}
	}
}
