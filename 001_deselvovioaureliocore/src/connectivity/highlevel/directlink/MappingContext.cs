/*
 * Holds the state of a mapping walk: property and child names, an integer path with push and pop,
 * current-object and PlaceHolder push and pop, and the Scope; it also creates list and object
 * placeholders under a parent and clones object ones, shallow or deep.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink{

    
    public interface MappingContext {
        String[] getPropertyNames();

        IList<int> getPath();

        void pushToPath(int pos);

        void popFromPah(int pos);

        String[] getChildrenNames();

        void pushCurrentObject(String child);

        void   popCurrentObject();

        ListPlaceHolder newListPlaceHolder(PlaceHolder parent);

        ObjectPlaceHolder newObjectPlaceHolder(PlaceHolder parent);

        ObjectPlaceHolder cloneObjectPlaceHolder(ObjectPlaceHolder placeHolder, bool deepCopy);

        Scope getScope();

        void popPlaceHolder(PlaceHolder placeHolder);
        void pushPlaceHolder(PlaceHolder placeHolder);
    }
}
