/*
 * A PlaceHolder that collects other PlaceHolder items via add, counts them with getCount and
 * enumerates them as IEnumerable<PlaceHolder>.
 */
using System.Collections;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink{
    public interface ListPlaceHolder : PlaceHolder, IEnumerable<PlaceHolder>, IEnumerable {
        
        void add(PlaceHolder p);

        new IEnumerator<PlaceHolder> GetEnumerator();

        int getCount();
    }
}
