/*
 * Keeps a set of distinct items as the keys of a dictionary whose values are all true, so
 * membership, removal and Count all go straight to that dictionary. Enumeration, toArray and Clone
 * read the dictionary's keys, so element order follows the dictionary's enumeration order. The
 * object overloads of Add and Remove cast to T, so a value of another type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace de.selvovio.compatibility.collections {
	public class HashSetCollection<T> : ISetCollection<T>, ISetCollection, ICloneable {
		/// <summary>
		/// Only the keys carry meaning; every stored value is true.
		/// </summary>
		private Dictionary<T, bool> items = new Dictionary<T, bool>();
		#region Konstruktoren

		public HashSetCollection() {
		}

		public HashSetCollection(ICollection<T> source) {
			foreach (T e in source) {
				Add(e);
			}
		}

		#endregion

		#region ISetCollection<T> Members

		public virtual void Add(T item) {
			// Indexer assignment instead of Dictionary.Add, so adding an item already present
			// overwrites its entry and never throws for a duplicate.
			items[item] = true;
		}
		public void Add(object item) {
			this.Add((T)item);
		}

		public bool Contains(T item) {
			return items.ContainsKey(item);
		}

		public virtual bool Remove(T item) {
			return items.Remove(item);
		}

		public bool Remove(object item) {
			return items.Remove((T)item);
		}

		#endregion

		#region ICollection Members

		object System.Collections.ICollection.SyncRoot {
			get {
				return this;
			}
		}

		#endregion

		#region ICollection<T> Members

		public int Count {
			get {
				return items.Count;
			}
		}

		#endregion

		#region ICollection Members

		bool System.Collections.ICollection.IsSynchronized {
			get {
				return false;
			}
		}

		#endregion

		#region IEnumerable<T> Members

		IEnumerator IEnumerable.GetEnumerator() {
			return items.Keys.GetEnumerator();
		}

		public virtual IEnumerator<T> GetEnumerator() {
			return items.Keys.GetEnumerator();
		}
		#endregion

		#region IComPlusCollection Members

		public virtual void Clear() {
			items.Clear();
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}
		#endregion

		#region TypedList replacement
		public T[] toArray() {
			// Sized from Count before the loop; e.g. a set of three items gives a length-3 array
			// filled in dictionary key order.
			T[] ret = new T[Count];
			int i = 0;
			foreach (KeyValuePair<T, bool> p in items) {
				ret[i] = p.Key;
				i++;
			}
			return ret;
		}
		#endregion

		public void AddRange(IEnumerable<T> items) {
			foreach (T element in items) {
				Add(element);
			}
		}

		#region ICollection Members

		public void CopyTo(Array ignored1, int ignored2) {
		}

		#endregion

		#region ICollection<T> Members

		public void CopyTo(T[] ignored1, int ignored2) {
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Builds a fresh set and re-adds every key, so the two sets change independently while the
		/// element objects themselves are shared.
		/// </summary>
		public object Clone() {
			HashSetCollection<T> newCollection = new HashSetCollection<T>();
			foreach (KeyValuePair<T, bool> p in items) {
				newCollection.Add(p.Key);
			}
			return newCollection;
		}

		#endregion
	}
}
