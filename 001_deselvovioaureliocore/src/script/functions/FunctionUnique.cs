using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Removes all duplicates from a list . </summary>
	/// <returns> A list with unique items </returns>
	public class FunctionUnique:Function
	{
		/// <summary>
		/// Registers "unique" with one collection parameter named "list".
		/// </summary>
		public FunctionUnique():base("unique",new FunctionSignature("list",typeof(ValueCollection)))
		{ }
	
        public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			ValueCollection theList = (ValueCollection) args[0];
			ValueCollection uniqueValues = new ValueList();
			// Holds the most recently kept item; items are compared against it rather than against
			// all kept items.
			Value largestValue = null;
			Value v = null;
			System.Collections.Generic.IEnumerator<ValueCollectionItem> iter = theList.GetEnumerator();

			while (iter.MoveNext())
			{
				ValueCollectionItem vci = (ValueCollectionItem) iter.Current;
				v = vci.getValue();
				// The first item is always kept and seeds the comparison.
				if (largestValue == null)
				{
					uniqueValues.add(v , vci.getKey());
					largestValue = v;
					continue;
				}
                // The item is kept when FunctionRelation.compare with operator EQUAL against the
                // last kept item returns a value of zero or less. Kept items keep their original
                // keys.
                if (FunctionRelation.compare(v , FunctionRelation.EQUAL , largestValue , scope , context) <= 0)
				{
					uniqueValues.add(v , vci.getKey());
					largestValue = v;
				}
			}
			return uniqueValues;
		}	
	}
}
