/*
 * Returns the element at index 0 of a list, or an invalid value with an error message when the
 * list is empty; the element is not evaluated here.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// get the first element of a list
	/// </summary>
	public class FunctionFirst : Function
	{
		public FunctionFirst() : base("first", new FunctionSignature("list", typeof (ValueCollection)))
		{
		}
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			var valueCollection = (ValueCollection)args[0];
			Value v;
			if (valueCollection.getCount() > 0) {
				v = valueCollection.getValueAt(0);
			}
			else
			{
				v = new ValueInvalid(null, ValueInvalid.SEV_ERROR, "first: List is empty.");
			}
			return v;
		}
	}
}
