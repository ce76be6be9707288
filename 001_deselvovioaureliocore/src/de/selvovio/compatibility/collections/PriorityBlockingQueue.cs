// 
// PriorityBlockingQueue.cs
// java.util.concurrent.PriorityBlockingQueue port to C#
//

using System.Threading;
using System.Collections;
using System.Collections.Generic;

using de.selvovio.compatibility.collections;

namespace de.selvovio.compatibility.collections {
/// <summary>
/// Wraps the sorted list of PriorityQueue in a lock on syncRoot, so that threads can share it.
/// Readers wait until Add pulses.
/// </summary>
public class PriorityBlockingQueue<T> : PriorityQueue<T> {
	readonly object syncRoot;
	
	public PriorityBlockingQueue(int initialCapacity, IComparer<T> icomparer) : base(initialCapacity, icomparer){
		syncRoot = new object();
	}

	
	public override void Add(T item) {
		lock (syncRoot) {
			base.Add(item); 
			
			// PulseAll wakes every waiting poller. Each one checks Count again under the lock, so
			// only as many as there are items get one.
			Monitor.PulseAll(syncRoot);
		}
	}

	public override void put(T item) {
		Add(item);
	}

	public T poll(long milliseconds) {
		T result;
		
		lock (syncRoot) {
			while (internalQueue.Count == 0) {
				try {
					// A timeout of -1 waits with no limit, which Poll and take rely on. A false
					// result means the time ran out, and default(T) is returned.
					if (!Monitor.Wait(syncRoot, (int) milliseconds)) {
						return default(T);
					}
				} catch {
					Monitor.PulseAll(syncRoot);
					
					throw;
				}
			}
			
			// Index 0 holds the item that sorts first, because Add sorts the list again after each
			// insert.
			result = internalQueue[0];
			
			internalQueue.RemoveAt(0);
			
			if (internalQueue.Count > 0) {
				Monitor.PulseAll(syncRoot);
			}	
		}
		
		return result;
	}

	public override T Poll() {
		return poll(-1);
	}
	
	public T take() {
		return poll(-1);
	}
	
	public override bool Remove(T item) {
		lock (syncRoot) {
			return base.Remove(item);
		}
	}
	
	public override void Clear() {
		lock (syncRoot) {
			base.Clear();
		}
	}
	
	public override T Peek() {
		lock (syncRoot) {
			return base.Peek();	
		}
	}
	
}
}
