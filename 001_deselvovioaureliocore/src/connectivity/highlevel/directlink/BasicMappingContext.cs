/*
 * Base for mapping contexts. It tracks the current position as a stack of integer indexes:
 * pushToPath appends an entry and popFromPah removes the last one, throwing when the removed value
 * differs from the value the caller expects. Every push must therefore be matched by a pop with
 * the same value, in reverse order. Subclasses supply the property and child names, navigation
 * into and out of the current object, and placeholder creation. Scope defaults to null and the
 * placeholder push and pop do nothing.
 */
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using System;
using System.Collections.Generic;
namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink
{
	
	/// <summary> Class that outlines how common functionalies inside MappingContext should be. 
	/// Most methods are abstract, and must be implemented by the respective class
	/// to implemant the function for each class of type MappingContext.
	/// </summary>

    public abstract class BasicMappingContext : MappingContext
    {
        /// <summary>
        /// Path and getPath return this same list, not a copy, so callers can see and change the
        /// stack directly.
        /// </summary>
        private readonly IList<int> path = new List<int>();

        public IList<int> Path
        {
            get
            {
                return getPath();
            }
        }

        virtual public Scope Scope
        {
            get
            {
                return getScope();
            }
        }

        public abstract string[] PropertyNames { get; }

        public abstract string[] ChildrenNames { get; }

        public IList<int> getPath()
        {
            return path;
        }

        public void pushToPath(int pos)
        {
            path.Add(pos);
        }

        public void popFromPah(int pos)
        {
            var i = CollectionUtil.removeAt(path, path.Count - 1);
            // Example: after pushToPath(2) and then pushToPath(5), popFromPah(5) followed by
            // popFromPah(2) succeeds, but calling popFromPah(2) first throws.
            if (i != pos)
            {
                throw new Exception("Internal error - unbalanced push and pop in MappingContext");
            }
        }

        public virtual Scope getScope()
        {
            return null;
        }

        public virtual void popPlaceHolder(PlaceHolder placeHolder) { }

        public virtual void pushPlaceHolder(PlaceHolder placeHolder) { }

        public abstract string[] getPropertyNames();

        public abstract string[] getChildrenNames();

        public abstract void pushCurrentObject(string child);

        public abstract void popCurrentObject();

        public abstract ListPlaceHolder newListPlaceHolder(PlaceHolder parent);

        public abstract ObjectPlaceHolder newObjectPlaceHolder(PlaceHolder parent);

        public abstract ObjectPlaceHolder cloneObjectPlaceHolder(ObjectPlaceHolder placeHolder, bool deepCopy);
    }
}
