/*
 * Turns one input object into a list of imported objects.
 */
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.importer{
    public interface Importer{
        IList<object> doImport(object o);
    }
}
