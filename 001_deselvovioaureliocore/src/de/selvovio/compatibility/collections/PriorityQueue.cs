// 
// PriorityQueue.cs
// java.util.PriorityQueue port to C#
//
using System;
using System.Collections;
using System.Collections.Generic;

using de.selvovio.compatibility.collections;

namespace de.selvovio.compatibility.collections {
/// <summary>
/// Priority queue kept as a List sorted by the given comparer, so the head is always at index 0.
/// </summary>
public class PriorityQueue<T>: IEnumerable<T> {
	
	protected List<T> internalQueue;
	protected IComparer<T> specialComparer;
	
	public PriorityQueue(int initialCapacity, IComparer<T> icomparer) {
		specialComparer = icomparer;
		internalQueue = new List<T>(initialCapacity);
	}

	
	public PriorityQueue(IComparer<T> icomparer) {
		specialComparer = icomparer;
		internalQueue = new List<T>();
	}
	
	public int Count {
		get { return internalQueue.Count; }
	}

	public virtual void Clear() {
		internalQueue.Clear();
	}

	public virtual void put(T item) {
		Add(item);
	}
	
	public virtual void Add(T item) {
		internalQueue.Add(item);
		// Sorts the whole list after each insert. List.Sort is not stable, so equal items may swap
		// places. A null comparer falls back to Comparer<T>.Default.
		internalQueue.Sort(specialComparer);
	}

	public virtual bool Remove(T item) {
		return internalQueue.Remove(item);
	}
	
	public bool IsEmpty() {
		return internalQueue.Count == 0;
	}

	public virtual T Peek() {
		if (internalQueue.Count == 0) {
			// An empty queue returns default(T) instead of throwing. Poll does the same.
			return default(T);
		}
		
		return internalQueue[0]; 
	}
	
	public virtual T Poll() {
		if (internalQueue.Count == 0) {
			return default(T);
		}
		
		T result = internalQueue[0];
		
		// RemoveAt(0) shifts every remaining element down one place.
		internalQueue.RemoveAt(0);
		
		return result;
	}

	/// <summary>
	/// Enumerates in priority order, head first. Because this public method is non-generic, foreach
	/// over this type sees items as object.
	/// </summary>
	public IEnumerator GetEnumerator() {
		return internalQueue.GetEnumerator();
	}


	#region IEnumerable<T> Members

	IEnumerator<T> IEnumerable<T>.GetEnumerator() {
		return internalQueue.GetEnumerator();
	}

	#endregion
}
}
