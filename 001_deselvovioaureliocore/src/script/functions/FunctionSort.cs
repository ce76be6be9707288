/*
 * Sorts a list's items by value: it copies them into a .NET list, orders them with the nested
 * comparer and copies them back with their keys into a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the sort function
	/// </summary>
	public class FunctionSort : Function
	{
		public FunctionSort():base("sort",new FunctionSignature("list",typeof(ValueCollection)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection) args[0];

			System.Collections.Generic.List<ValueCollectionItem> theList = new System.Collections.Generic.List<ValueCollectionItem>();
			IEnumerator<ValueCollectionItem> iterator = list.GetEnumerator();
			while (iterator.MoveNext())
			{
				theList.Add(iterator.Current);
			}

		   
			// The comparer holds the scope and context because the script relation compare may
			// need them to convert values before comparing.
			System.Collections.Generic.IComparer<ValueCollectionItem> pComparator = new Comp(scope, context);
	
			theList.Sort(pComparator);
	
			ValueCollection result = new ValueList();
			iterator = theList.GetEnumerator();
			while (iterator.MoveNext())
			{
				ValueCollectionItem s = iterator.Current;
				result.add(s.getValue(), s.getKey());
			}
			return result;
		}

		private class Comp : System.Collections.Generic.IComparer<ValueCollectionItem>
		{
			private Scope pScope;
			private Context pContext;
		  
			public Comp(Scope pScope, Context pContext)
			{
				this.pScope = pScope;
				this.pContext = pContext;
			}

			public int Compare(ValueCollectionItem vli1, ValueCollectionItem vli2)
			{
				// Items that the script equality accepts compare as equal; otherwise the result of
				// the smaller-than relation is negated, so a 1 for smaller becomes -1 and puts the
				// first item earlier.
				if (FunctionRelation.compare(vli1.getValue(), FunctionRelation.EQUAL, vli2.getValue(), pScope, pContext) > 0)
				{
					return 0;
				}
				int result = FunctionRelation.compare(vli1.getValue(), FunctionRelation.SMALLER, vli2.getValue(), pScope, pContext);
				return - result;
			}
		}
	}

}
