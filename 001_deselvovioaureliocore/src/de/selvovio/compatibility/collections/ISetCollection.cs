using System;
using System.Collections;

namespace de.selvovio.compatibility.collections {
    /// <summary>
    /// Summary description for SetCollection. This shall fullfill the IEnumerable standard imposed by .NET 1.1
    /// </summary>
    public interface ISetCollection : ICollection, ICloneable {
        /// <summary>
        /// Adds an item to a collection of unique keys. If item is already present, nothing will happen.
        /// </summary>
        void Add(object item);
        
        /// <summary>
        /// Deletes the item from the set
        /// </summary>
        /// <param name="item"></param>
        bool Remove(object item);
    }
}
