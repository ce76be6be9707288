/*
 * Presents a live .NET ICollection<T> as a script collection without copying it. Reads convert
 * elements to script values on demand through ProxyUtil, and writes convert script values to T
 * before storing them. Items carry no keys, so key lookup returns null and adding with a key
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.proxy
{
	/// <summary>
	/// Proxy class to convert a .NET collection to an aurealio collection.
	/// </summary>
	public class ValueCollectionProxy<T> : ValueCollection
	{
	    /// <summary>
	    /// Refers to the caller's collection, not a copy.
	    /// </summary>
	    private readonly ICollection<T> collection;
		
		public ValueCollectionProxy(ICollection<T> collection)
		{
			this.collection = collection;
		}

	    public override int getCount()
		{
			return collection.Count;
		}
		
		/// <summary>
		/// Position n is zero-based. An IList is indexed directly; any other collection is
		/// enumerated n+1 steps, so n = 2 returns the third element. Positions out of range give
		/// null.
		/// </summary>
		public override ValueCollectionItem getItemAt(int n)
		{
			Object o = null;
			
			if (collection is IList)
			{
				IList list = (IList) collection;
				try
				{
					o = list[n];
				}
				catch (System.ArgumentOutOfRangeException)
				{
					return null;
				}
			}
			else
			{
				if (n < 0)
				{
					return null;
				}
				
				IEnumerator iterator = collection.GetEnumerator();
				while (n >= 0)
				{
					if (!iterator.MoveNext())
						return null;
					o = iterator.Current;
					n--;
				}
			}
			
			return new ValueCollectionItem(null, ProxyUtil.convertJavaObjectToValue(o));
		}

	    public override IEnumerator<ValueCollectionItem> GetEnumerator()
		{
			return new ValueCollectionItemIterator(this.collection.GetEnumerator());
		}
		
		public override void add(Value v, String key)
		{
			if (key != null)
			{
				throw new System.Exception("key not supported in normal collections");
			}
		    var temp = ProxyUtil.convertValueToJavaObject(v, typeof(T) == typeof(object) ? null : typeof(T));
            // The element is converted with the element type, unless object, as preferred type
            // before the cast to T.
            collection.Add((T)temp);
		}
		
		public override ValueCollectionItem getItemAt(String key)
		{
			return null;
		}

	    /// <summary>
	    /// The numeric index is one-based and truncated, so index 1 writes element 0 and 2.9 writes
	    /// element 1. The script value is returned as given, not the converted element. Non-list
	    /// collections and non-numeric indexes are refused with ValueInvalid.
	    /// </summary>
	    public override Value setValue(Value index, Value val, Context context)
	    {
	        if(collection is IList)
	        {
                if(index is ValueNumeric)
	            {
	                var i = (int) ((ValueNumeric) index).getVal();
	                var newVal = ProxyUtil.convertValueToJavaObject(val, typeof(T) == typeof(object) ? null : typeof(T));
                    
                    ((IList<T>) collection)[i-1] = (T)newVal;
	                return val;
	            }
                return new ValueInvalid("only numeric index supported");
	        }
	        return new ValueInvalid("index not supported");
	    }

	    public override int Count
	    {
	        get { return getCount(); }
	    }

	    /// <summary>
		/// Iterator implementation which performs the conversion from .NET objects to
		/// Aurelio Values.
		/// </summary>
		private class ValueCollectionItemIterator : IEnumerator<ValueCollectionItem>
		{
		    /// <summary>
		    /// if iterator.current() is called the first time, construct a ValueCollectionItem for currentObject.  
		    /// </summary>
		    private ValueCollectionItem currentObject;
		    /// <summary>
		    /// The enumerator of the wrapped collection, which yields raw .NET elements.
		    /// </summary>
		    private readonly IEnumerator iterator;
		    
		    public ValueCollectionItemIterator(IEnumerator iterator)
		    {
		        this.iterator = iterator;
		        currentObject = null;
		    }
		    
		    public void Reset()
		    {
		        iterator.Reset();
		        currentObject = null;
		    }

		    object IEnumerator.Current
		    {
		        get
		        {
		            // The conversion runs at most once per position and is cached, so repeated
		            // reads of Current return the same item instance. MoveNext and Reset clear the
		            // cache.
		            if(currentObject == null)
		            {
		                currentObject = new ValueCollectionItem(null, ProxyUtil.convertJavaObjectToValue(iterator.Current));
		            }
		            return currentObject;
		        }
		    }

		    ValueCollectionItem IEnumerator<ValueCollectionItem>.Current
		    {
                get
                {
                    if (currentObject == null)
                    {
                        currentObject = new ValueCollectionItem(null, ProxyUtil.convertJavaObjectToValue(iterator.Current));
                    }
                    return currentObject;
                }
        }

		    public bool MoveNext()
		    {
		        currentObject = null;
		        return iterator.MoveNext();
		    }

            public void Dispose()
            {

            }
		}
	}
}
