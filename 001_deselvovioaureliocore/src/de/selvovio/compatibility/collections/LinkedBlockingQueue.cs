// Java BlockingQueue that can be used as a prebuilt C# replacement instead
// of using the collection.backport library.
//
// LinkedBlockingQueue.cs
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace de.selvovio.compatibility.collections {
/// <summary>
/// Unbounded first-in, first-out queue. Readers block on the monitor of the inner queue until a
/// writer adds an item.
/// </summary>
public class LinkedBlockingQueue<T>: BlockingQueue<T> {
	private Queue<T> items;
	
	public LinkedBlockingQueue() {
		items = new Queue<T>();
	}
	
	public int Count {
		get { return items.Count; }
	}

	public void Clear() {
		lock(items) {
			items.Clear();
		}
	}

	public T Dequeue() {
		T result;
		lock (items) {
			while (items.Count == 0) {
				// Monitor.Wait releases the lock while sleeping. The loop checks Count again,
				// because another reader may take the item before this one wakes.
				Monitor.Wait(items);
			}
			result = items.Dequeue();
		}
		
		return result;
	}

	public void Enqueue(T item) 
	{
		lock (items) {
			items.Enqueue(item);
			// One Pulse for one item wakes a single waiting reader.
			Monitor.Pulse(items);
		}
	}
	
	public void offer(T item) {
		Enqueue(item);
	}

	public void Add(T item) {
		Enqueue(item);
	}

	public T take() {
		T result;
	
		lock (items) {
			while (items.Count == 0) {
				try {
					Monitor.Wait(items);
				} catch {
					// If the wait is broken off, for example by an interrupt, every waiter is
					// woken before rethrowing, so a pulse this thread received is not lost.
					Monitor.PulseAll(items);
						
					throw;
				}
			}
		
			result = items.Dequeue();

			// Items remain after this removal, so waking the other blocked readers lets them take
			// those items.
			if (items.Count > 0) {
				Monitor.PulseAll(items);
			}	
		}
		
		return result;
	}

	public T poll(long milliseconds) {
		T result;
		
		lock (items) {
			while (items.Count == 0) {
				try {
					// Wait returns false when the time runs out with no pulse. The caller then
					// gets default(T), which looks the same as a queued default value. Each
					// wake-up starts the full timeout again.
					if (!Monitor.Wait(items, (int) milliseconds)) {
						return default(T);
					}
				} catch {
					Monitor.PulseAll(items);
					
					throw;
				}
			}
			
			result = items.Dequeue();
			
			if (items.Count > 0) {
				Monitor.PulseAll(items);
			}	
		}
		
		return result;
	}
	
	public void CopyTo(System.Array ignored1, int ignored2) {
		
	}
	
	public void CopyTo(T[] ignored1, int ignored2) {
	
	}

	public bool Contains(T item) {
		bool result;
		
		lock(items) {
			result = items.Contains(item);
		}
		
		return result;
	
	}
	
	public bool Remove(T item) {
		return false;
	}
	
	public bool IsReadOnly {
		get {
			return false;	
		}
	}

	
	
	#region IEnumerable Members

	IEnumerator IEnumerable.GetEnumerator() {
		return items.GetEnumerator();
	}

	#endregion

	 public IEnumerator<T> GetEnumerator() {
		return items.GetEnumerator();
	}
}
}
