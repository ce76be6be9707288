/*
 * Per-object decisions during export: whether a parent or a child object is exported, and whether
 * a property is processed.
 */
using System;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.exporter{
    public interface ExportDescriptor{
        
        bool shouldExportParent(Object o, Object parent);

        bool shouldExportChild(Object o, Object child);

        bool shouldProcessProperty(Object o, PropertyInfo propertyInfo);
    }
}
