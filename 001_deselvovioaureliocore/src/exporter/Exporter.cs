/*
 * Exports a collection of objects as directed by an ExportDescriptor, returning one object.
 */
using System.Collections;

namespace de.selvovio.aurelio.core.exporter{
    public interface Exporter{
    
        object doExport(ICollection _object_, ExportDescriptor ed);
    }
}
