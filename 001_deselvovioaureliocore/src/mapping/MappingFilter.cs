/*
 * Decides whether an object is processed, and sorts a list of filtered child objects for a record
 * object type.
 */
using System;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.mapping{

    public interface MappingFilter{

        bool shouldProcessObject(object _object_);
        void sortChildren(List<object> filteredSubObjects, Type recordObjectClass);
    }
}
