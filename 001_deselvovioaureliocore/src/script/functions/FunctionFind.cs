using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// find the first occurance of a value in a list and return the position
	/// </summary>
	public class FunctionFind : Function
	{
		
		public FunctionFind():base("find", new FunctionSignature("list", typeof (ValueCollection), "any", typeof (Value)))
		{}
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection vl = (ValueCollection)args[0];
			Value val = args[1];
			// Positions are 1-based; 0 means not found.
			int position = 1;
			
			foreach (ValueCollectionItem vci in vl)
			{
				Value _vci = vci.getValue();
				// Operator code 1 is passed to FunctionRelation.compare; a positive result counts
				// as a match.
				if (FunctionRelation.compare(_vci, FunctionRelation.EQUAL, val, scope, context) > 0)
				{
					
					return new ValueNumeric(position);
				}
				position++;
			}
			return new ValueNumeric(0);
		}
	}
}
