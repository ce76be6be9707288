/*
 * Builds a new flat list by recursively expanding every nested collection in place, at any depth.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// flattens a datastructure,
	/// e.g. (0,(1,2,3),4,(5,(6,7),8,9))
	/// will be flattened into (0,1,2,3,4,5,6,7,8,9)
	/// </summary>
	public class FunctionFlatten : Function
	{
		public FunctionFlatten () : base ("flatten", new FunctionSignature ("list", typeof (ValueCollection)))
		{
		}
		
		public override Value apply (IList<Value> args, Scope scope, Context context)
		{
			var valueCollection = (ValueCollection)args[0];
			return doFlatten (valueCollection);
		}
		
		/// <summary>
		/// recursive flatten do method
		/// </summary>
		/// <param name="vl">the collection to flatten</param>
		/// <returns>flattened ValueCollection</returns>
		private ValueCollection doFlatten(ValueCollection vl)
		{
			ValueCollection vlFlat = new ValueList();
			foreach (ValueCollectionItem v in vl)
			{
				if (v.getValue() is ValueCollection)
				{
					var localFlat = doFlatten((ValueCollection)v.getValue());
					foreach (ValueCollectionItem fv in localFlat)
					{
						// Items taken from a nested collection keep their own keys, while the key
						// of the nested collection itself is dropped, and an empty nested list
						// adds nothing.
						vlFlat.add(fv.getValue(), fv.getKey());
					}
				}
				else
				{
					// Items that are not collections are copied as they are, with their key and
					// without evaluation.
					vlFlat.add(v.getValue(), v.getKey());
				}
			}
			return vlFlat;
		}
	}
}
