/*
 * Does a binary search for a value in an ascending list and returns its 1-based position, or 0
 * when the value is absent or the list is empty.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// find a value in a list which is sorted ascending
	/// </summary>
	public class FunctionFindSort : Function
	{
		public FunctionFindSort()
			: base("findsort", new FunctionSignature("list", typeof (ValueCollection), "any", typeof (Value)))
		{
		}
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection valueCollection = (ValueCollection)args[0];
			Value element = args[1];
			
			int start = 0;
			int end = valueCollection.getCount() - 1;
			
			while (start <= end)
			{
				int middle = (end + start) / 2;
				Value vci = valueCollection.getValueAt(middle);
				// Equality is checked before ordering, so a match returns middle + 1 without the
				// second comparison.
				if (FunctionRelation.compare(vci, FunctionRelation.EQUAL, element, scope, context) > 0)
				{
					return new ValueNumeric(middle + 1);
				}
				int cmp = FunctionRelation.compare(vci, FunctionRelation.GREATER, element, scope, context);
				// A result of -99 or 0 from the ordering comparison is taken to mean the two
				// values cannot be compared.
				if (cmp == -99 || cmp == 0)
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "findsort: Cannot compare {1} and {2}", vci, element);
				}
				// A negative result discards the left half including middle, and any other result
				// discards the right half.
				if (cmp < 0)
				{
					start = middle + 1;
				}
				else
				{
					end = middle - 1;
				}
			}
			return new ValueNumeric(0.0);
		}
	}
}
