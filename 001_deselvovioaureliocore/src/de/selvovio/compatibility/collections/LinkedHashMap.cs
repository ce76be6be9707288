// Java LinkedHashMap replacement for C#
//
// LinkedHashMap.cs

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace de.selvovio.compatibility.collections {
	/// <summary>
	/// A dictionary that enumerates its entries, keys and values in insertion order. Setting the
	/// value of a key already present keeps the key at its first position; removing a key and
	/// adding it again moves it to the end. A null key throws, as with Dictionary.
	/// </summary>
	public class LinkedHashMap<K, V> : IDictionary<K, V> {
		private Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> index;
		private LinkedList<KeyValuePair<K, V>> linkedList;

		public LinkedHashMap() {
			index = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
			linkedList = new LinkedList<KeyValuePair<K, V>>();
		}

		#region IDictionary<K,V> Members

		/// <summary>
		/// Reading a missing key throws KeyNotFoundException. Writing replaces the value in place
		/// or appends a new entry at the end.
		/// </summary>
		public V this[K key] {
			get {
				return index[key].Value.Value;
			}
			set {
				LinkedListNode<KeyValuePair<K, V>> node;
				if (index.TryGetValue(key, out node)) {
					node.Value = new KeyValuePair<K, V>(key, value);
				} else {
					index.Add(key, linkedList.AddLast(new KeyValuePair<K, V>(key, value)));
				}
			}
		}

		/// <summary>
		/// Appends a new entry; a key already present throws ArgumentException.
		/// </summary>
		public void Add(K key, V value) {
			if (index.ContainsKey(key)) {
				throw new ArgumentException("An item with the same key has already been added.");
			}
			index.Add(key, linkedList.AddLast(new KeyValuePair<K, V>(key, value)));
		}

		public bool ContainsKey(K key) {
			return index.ContainsKey(key);
		}

		public bool Remove(K key) {
			LinkedListNode<KeyValuePair<K, V>> node;
			if (!index.TryGetValue(key, out node)) {
				return false;
			}
			index.Remove(key);
			linkedList.Remove(node);
			return true;
		}

		public bool TryGetValue(K key, out V value) {
			LinkedListNode<KeyValuePair<K, V>> node;
			if (index.TryGetValue(key, out node)) {
				value = node.Value.Value;
				return true;
			}
			value = default(V);
			return false;
		}

		/// <summary>
		/// The keys in insertion order, as a read-only copy taken at the time of the call.
		/// </summary>
		public ICollection<K> Keys {
			get {
				List<K> keys = new List<K>(linkedList.Count);
				foreach (KeyValuePair<K, V> entry in linkedList) {
					keys.Add(entry.Key);
				}
				return new ReadOnlyCollection<K>(keys);
			}
		}

		/// <summary>
		/// The values in insertion order of their keys, as a read-only copy taken at the time of
		/// the call.
		/// </summary>
		public ICollection<V> Values {
			get {
				List<V> values = new List<V>(linkedList.Count);
				foreach (KeyValuePair<K, V> entry in linkedList) {
					values.Add(entry.Value);
				}
				return new ReadOnlyCollection<V>(values);
			}
		}

		#endregion

		#region ICollection<KeyValuePair<K,V>> Members

		public int Count {
			get {
				return linkedList.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		public void Add(KeyValuePair<K, V> item) {
			Add(item.Key, item.Value);
		}

		public void Clear() {
			index.Clear();
			linkedList.Clear();
		}

		/// <summary>
		/// True if the key is present with an equal value.
		/// </summary>
		public bool Contains(KeyValuePair<K, V> item) {
			LinkedListNode<KeyValuePair<K, V>> node;
			return index.TryGetValue(item.Key, out node)
				&& EqualityComparer<V>.Default.Equals(node.Value.Value, item.Value);
		}

		/// <summary>
		/// Copies the entries in insertion order into the array, starting at arrayIndex.
		/// </summary>
		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) {
			linkedList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes the entry only if the key is present with an equal value.
		/// </summary>
		public bool Remove(KeyValuePair<K, V> item) {
			if (!Contains(item)) {
				return false;
			}
			return Remove(item.Key);
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumeration follows the linked list, so entries come out in the order they were added.
		/// Changing the map while enumerating throws InvalidOperationException.
		/// </summary>
		public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
			return linkedList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion
	}
}
