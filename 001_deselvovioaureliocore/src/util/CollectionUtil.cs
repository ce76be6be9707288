/*
 * Static helpers that let callers treat arbitrary objects as collections. They fetch the first or
 * the n-th element by enumeration, count elements, and add or remove an element by checking
 * whether the collection is an IList or an ISetCollection. A collection that is neither is left
 * unchanged by addElement and removeElement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;
using log4net;

namespace de.selvovio.aurelio.core.util {
	public class CollectionUtil {
		public static T getFirst<T>(ICollection<T> collection) {
			IEnumerator<T> e = collection.GetEnumerator();
			// The collection must be non-empty; the result of MoveNext is not checked.
			e.MoveNext();
			return e.Current;
		}
		public static Object getFirst(ICollection collection) {
			IEnumerator e = collection.GetEnumerator();
			e.MoveNext();
			return e.Current;
		}
		public static int count(Object obj) {
			if (!isCollection(obj)) {
				throw new Exception("argument is not a collection");
			}
			// Every IEnumerable passes isCollection, but only an ICollection is counted; e.g. a
			// string is IEnumerable but not ICollection and reaches the NotImplementedException.
			if (obj is ICollection) {
				return ((ICollection)obj).Count;
			}
			throw new NotImplementedException("count on " + obj.GetType().Name);
		}
		public static bool isCollection(Object obj) {
			// Strings count as collections here because they are IEnumerable.
			if (obj is IEnumerable) {
				return true;
			}
			return false;
		}
		public static Object getAt(Object obj, int index) {
			if (index < 0) {
				throw new ArgumentOutOfRangeException();
			}
			if (obj is IEnumerable) {
				IEnumerable e = (IEnumerable)obj;
				IEnumerator it = e.GetEnumerator();
				int i;
				// i starts at -1 and rises once per successful MoveNext, so it reaches index only
				// if index+1 elements exist; e.g. index 2 on a two-element list stops with i at 1
				// and throws.
				for (i = -1; i < index; ++i) {
					if (!it.MoveNext()) {
						break;
					}
				}
				if (i != index) {
					throw new ArgumentOutOfRangeException();
				}
				return it.Current;
			}
			throw new Exception("argument is not a collection");
		}
		public static void removeElement(ICollection collection, Object element) {
			Type t = collection.GetType();
			// IList is checked first, so a type implementing both interfaces is handled as a list.
			if (typeof(IList).IsAssignableFrom(t)) {
				IList l = (IList) collection;
				l.Remove(element);
				return;
			}
			if (typeof(ISetCollection).IsAssignableFrom(t)) {
				ISetCollection s = (ISetCollection) collection;
				s.Remove(element);
			}
		}
		public static void addElement(ICollection collection, Object element) {
			Type t = collection.GetType();
			if (typeof(IList).IsAssignableFrom(t)) {
				IList l = (IList) collection;
				l.Add(element);
				return;
			}
			if (typeof(ISetCollection).IsAssignableFrom(t)) {
				ISetCollection s = (ISetCollection) collection;
				s.Add(element);
			}
		}
		public static T removeAt<T>(IList<T> l, int index) {
			T element = l[index];
			l.RemoveAt(index);
			return element;
		}
	}
	
}
