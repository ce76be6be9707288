using System.Collections.Generic;

namespace de.selvovio.compatibility.collections
{
	/// <summary>
	/// A set of unique items of type T.
	/// </summary>
	public interface ISetCollection<T>: ICollection<T>{
        /// <summary>
		/// returns an array with the items
		/// </summary>
        T[] toArray();


        /// <summary>
        /// Add an array of items to the set
        /// </summary>
        /// <param name="items"></param>
        void AddRange(IEnumerable<T> items);
	}
}
