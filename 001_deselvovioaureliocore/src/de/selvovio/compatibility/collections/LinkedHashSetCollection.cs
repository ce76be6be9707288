// Java Linked HashSet Collection implementation ported to C#
//
// LinkedHashSetCollection.cs

using System.Collections;
using System.Collections.Generic;

namespace de.selvovio.compatibility.collections {
	/// <summary>
	/// Set that keeps insertion order. The base set decides membership, and a linked list records
	/// the order used for enumeration.
	/// </summary>
	public class LinkedHashSetCollection<T>:HashSetCollection<T> {
		private LinkedList<T> linkedList;
		
		public LinkedHashSetCollection() {
			linkedList = new LinkedList<T>();
		}

		public override void Add(T item) {
			// Duplicates are ignored, so an item added again keeps its first position.
			if (!Contains(item)) {
				base.Add(item);
				linkedList.AddLast(item);
			}
		}

		public override void Clear() {
			base.Clear();
			linkedList.Clear();
		}

		public override bool Remove(T item) {
			bool result;
			
			result = base.Remove(item);
			
			// The list is updated only when the base set really removed the item, which keeps the
			// two in step.
			if (result) {
				linkedList.Remove(item);
			}
			
			return result;
		}
		

		public override IEnumerator<T> GetEnumerator() {
			return linkedList.GetEnumerator();
		}
		
	}
}
