/*
 * An object node among placeholders: stores property values and named child placeholders, builds
 * an instance from a dictionary of child objects and a MappingContext, and reports minimum and
 * maximum repeat counts toward a given placeholder.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink{
    public interface ObjectPlaceHolder : PlaceHolder{
        void setProperty(string propertyName, Value v);

        IDictionary<string, object> getProperties();

        void addChild(string childName, PlaceHolder childInstances);

        IDictionary<string, PlaceHolder> getChildren();

        object createInstance(IDictionary<string,object> childObjects, MappingContext mappingContext);

        int getMaxRepeatTo(PlaceHolder placeHolder, MappingContext mappingContext);

        int getMinRepeatTo(PlaceHolder placeHolder, MappingContext mappingContext);

    }
}
