using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary>
	/// Delivers a subset of a given list.
	/// <p/>Returns all but the first item in the collection as list.
	/// </summary>
	public class FunctionTail:Function
	{
		/// <summary>
		/// Registers the function as "tail" with a single parameter "list" that must be a
		/// ValueCollection.
		/// </summary>
		public FunctionTail():base("tail",new FunctionSignature("list",typeof(ValueCollection)))
		{ }
	
		public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			// The cast relies on the signature having already checked that the argument is a
			// ValueCollection.
			ValueCollection vc = (ValueCollection)args[0];
			System.Collections.Generic.IEnumerator<ValueCollectionItem> vciter =vc.GetEnumerator();
			// The first MoveNext both tests for emptiness and skips the head item, so the loop
			// below starts at the second item.
			if (!vciter.MoveNext())
				return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "Tail: List is empty");
			// The result is always a ValueList, whatever kind of collection came in. Keys are
			// carried over unchanged.
			ValueCollection cvc = new ValueList();
			while (vciter.MoveNext())
			{
				ValueCollectionItem vci = (ValueCollectionItem) vciter.Current;
				cvc.add(vci.getValue() , vci.getKey());
			}
			return cvc;
		}
	}
}
