/*
 * Reshapes a map of field values, where a field may hold a single value, a list or nested lists,
 * into a new map whose lists line up position by position across fields. balanceMap first builds a
 * placeholder tree by walking the property and child names the MappingContext reports for the
 * current object, and it turns an object into a list placeholder wherever a property holds more
 * than one value. It then merges directly nested lists and writes the tree back into a fresh map,
 * guided by the RecordObject's sub-objects. The context's path and current-object stack are pushed
 * and popped around every recursive step, so each level reads the values at its own list
 * positions, and listPos carries the (index, count) pair of every enclosing list while entries are
 * written.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink
{
    public class FieldsMapBalancer
    {
        /// <summary>
        /// Runs the three passes in order: build the tree, flatten it, write it out. listPos starts
        /// empty and no MappingFilter is passed, so the outermost object's fields become plain
        /// entries. fieldsMap is only read; the result is a new dictionary.
        /// </summary>
        public static IDictionary<String, Value> balanceMap(IDictionary<String, Value> fieldsMap, MappingInformation.RecordObject rootObject, MappingContext mappingContext)
        {
            // Starts from whatever object and path the mappingContext currently points to, with no
            // parent placeholder.
            PlaceHolder placeHolder = FieldsMapBalancer.createPlaceHolders(fieldsMap, null, mappingContext);
            placeHolder = FieldsMapBalancer.flattenLists(placeHolder, mappingContext);
            IList<Pair<int, int>> listPos = new List<Pair<int, int>>();
            IDictionary<String, Value> result = new Dictionary<String, Value>();
            FieldsMapBalancer.placeHolderToMap(placeHolder, rootObject, result, listPos, null);
            return result;
        }

        /// <summary>
        /// Rebuilds the tree with one level of list nesting removed: an element that is itself a
        /// list is replaced by its own elements, each flattened in turn, so [[a,b],[c]] becomes
        /// [a,b,c]. Object placeholders are cloned through the context and their children are
        /// flattened. Any other placeholder type throws.
        /// </summary>
        private static PlaceHolder flattenLists(PlaceHolder placeHolder, MappingContext mappingContext)
        {
            if (placeHolder is ObjectPlaceHolder)
            {
                ObjectPlaceHolder objectPlaceHolder = (ObjectPlaceHolder)placeHolder;
                ObjectPlaceHolder resultOP = mappingContext.cloneObjectPlaceHolder(objectPlaceHolder, false);
                foreach (KeyValuePair<String, PlaceHolder> child in objectPlaceHolder.getChildren())
                {
                    resultOP.addChild(child.Key, flattenLists(child.Value, mappingContext));
                }
                return resultOP;
            }
            else if (placeHolder is ListPlaceHolder)
            {
                ListPlaceHolder listPH = (ListPlaceHolder)placeHolder;
                ListPlaceHolder resultLP = mappingContext.newListPlaceHolder(placeHolder.getParent());
                foreach (PlaceHolder ph in listPH)
                {
                    if (ph is ListPlaceHolder)
                    {
                        ListPlaceHolder nestedlist = (ListPlaceHolder)ph;
                        foreach (PlaceHolder nestedel in nestedlist)
                        {
                            resultLP.add(flattenLists(nestedel, mappingContext));
                        }
                    }
                    else
                    {
                        resultLP.add(flattenLists(ph, mappingContext));
                    }
                }
                return resultLP;
            }
            else
            {
                throw new Exception("unknown placeholder type");
            }
        }

        /// <summary>
        /// Builds the placeholder for the context's current object at its current path. Each
        /// property is looked up at that path: a collection counts its elements, a single value
        /// counts one and is kept as a property, and null counts zero. If the largest count is
        /// above one, the object becomes a list placeholder with one entry per position; otherwise
        /// it becomes an object placeholder holding the single values. Example: a=[x,y,z] and b=k
        /// give a list of three objects, a=x/b=k, a=y/b=k and a=z/b=k, because b is shared at every
        /// index.
        /// </summary>
        private static PlaceHolder createPlaceHolders(IDictionary<String, Value> fieldsMap, PlaceHolder parent, MappingContext mappingContext)
        {
            String[] propertyNames = mappingContext.getPropertyNames();
            IDictionary<String, Value> object_properties = new Dictionary<String, Value>();
            int listsize = 0;
            foreach (String pname in propertyNames)
            {
                Value pvalue = getValue(fieldsMap, pname, mappingContext.getPath());
                int listPSize = 0;

                if (pvalue is ValueCollection)
                {
                    listPSize = ((ValueCollection)pvalue).getCount();
                }
                else if (pvalue != null)
                {
                    listPSize = 1;
                    object_properties[pname] = pvalue;
                }

                // Only lists longer than one must agree in length, since getValue shares single
                // values and one-element lists across positions. Counts 3 and 2 throw; counts 3
                // and 1 do not.
                if (listPSize > 1 && listsize > 1 && listPSize != listsize)
                {
                    throw new Exception("Two lists with different number of elements found " + listPSize + " and " + listsize);
                }
                if (listPSize > listsize)
                {
                    listsize = listPSize;
                }
            }

            if (listsize > 1)
            {
                ListPlaceHolder placeHolder = mappingContext.newListPlaceHolder(parent);
                for (int i = 0; i < listsize; i++)
                {
                    // The index is pushed before recursing and popped afterwards, so sibling
                    // positions and the caller see the path unchanged.
                    mappingContext.pushToPath(i);
                    PlaceHolder subph = createPlaceHolders(fieldsMap, placeHolder, mappingContext);
                    placeHolder.add(subph);
                    mappingContext.popFromPah(i);
                }
                return placeHolder;
            }
            else
            {
                ObjectPlaceHolder placeHolder = mappingContext.newObjectPlaceHolder(parent);
                foreach (KeyValuePair<String, Value> property in object_properties)
                {
                    placeHolder.setProperty(property.Key, property.Value);
                }

                String[] childrenNames = mappingContext.getChildrenNames();
                foreach (String cname in childrenNames)
                {
                    // A child is entered by pushing its name as the current object. It keeps the
                    // same path, so a child inside a list position reads that position's values.
                    mappingContext.pushCurrentObject(cname);
                    PlaceHolder subph = createPlaceHolders(fieldsMap, placeHolder, mappingContext);
                    placeHolder.addChild(cname, subph);
                    mappingContext.popCurrentObject();
                }
                return placeHolder;
            }
        }

        /// <summary>
        /// Looks up a field and descends into it along path. The path is copied first because the
        /// recursive overload consumes it element by element, and the context's own path must stay
        /// intact. A null name or a missing key yields null.
        /// </summary>
        private static Value getValue(IDictionary<String, Value> fieldsMap, String name, IList<int> path)
        {
            if (name == null)
            {
                return null;
            }
            IList<int> tmpPath = new List<int>(path);
            Value v;
            fieldsMap.TryGetValue(name, out v);
            return getValue(v, tmpPath);
        }

        /// <summary>
        /// Walks the path one index per level. A scalar met before the path is used up is returned
        /// as is, so a single value is shared by every list position; so is a one-element list, and
        /// an empty list gives null.
        /// </summary>
        private static Value getValue(Value v, IList<int> path)
        {
            if (path.Count == 0)
            {
                return v;
            }
            // CollectionUtil.removeAt takes the first index off the copy, so each recursion level
            // uses the next path element.
            int current = CollectionUtil.removeAt(path, 0);
            if (v is ValueCollection)
            {
                ValueCollection vc = (ValueCollection)v;
                if (current >= vc.getCount())
                {
                    // Reading past the end of a list with more than one element is an error,
                    // because such lists must line up with the path.
                    if (vc.getCount() > 1)
                    {
                        throw new ArgumentOutOfRangeException("No value at position " + current + " of collection " + vc);
                    }
                    if (vc.getCount() == 0)
                    {
                        return null;
                    }
                    current = 0;
                }
                Value vv = vc.getValueAt(current);
                return getValue(vv, path);
            }
            else
            {
                return v;
            }
        }

        /// <summary>
        /// Writes the placeholder tree into map. For a list placeholder, each child is written with
        /// a pair (its index, the list's count) appended to listPos, and the pair is removed again
        /// afterwards. A one-element list adds no pair, so its only child is written as if there
        /// were no list. A null placeholder, as passed for a sub-object with no matching child,
        /// writes nothing.
        /// </summary>
        public static void placeHolderToMap(PlaceHolder _object_, MappingInformation.RecordObject recordObject, IDictionary<String, Value> map, IList<Pair<int, int>> listPos, MappingFilter mappingFilter)
        {
            if (_object_ is ListPlaceHolder)
            {
                ListPlaceHolder listPH = (ListPlaceHolder)_object_;
                ListPlaceHolder listPlaceholder = listPH;
                int count = listPlaceholder.getCount();
                if (count > 0)
                {
                    // One pair object serves every child and only its first element changes; this
                    // works because it is taken off listPos before the next child is written.
                    Pair<int, int> pair = new Pair<int, int>(0, count);
                    int num = 0;
                    foreach (PlaceHolder child in listPlaceholder)
                    {
                        if (pair.getSecond() != 1)
                        {
                            pair.setFirst(num);
                            listPos.Add(pair);
                        }
                        placeHolderToMap(child, recordObject, map, listPos, mappingFilter);
                        if (pair.getSecond() != 1)
                        {
                            listPos.RemoveAt(listPos.Count - 1);
                        }
                        num++;
                    }
                }
            }
            else if (_object_ is ObjectPlaceHolder)
            {
                objectMembersToMap((ObjectPlaceHolder)_object_, recordObject, map, listPos, mappingFilter);
            }
        }

        /// <summary>
        /// Writes the object's own properties first, then descends into sub-objects in the order
        /// the RecordObject lists them. Children are looked up by each sub-object's property name,
        /// so a child with no matching sub-object is never written, and a sub-object with no child
        /// writes nothing.
        /// </summary>
        private static void objectMembersToMap(ObjectPlaceHolder _object_, MappingInformation.RecordObject rootObject, IDictionary<String, Value> map, IList<Pair<int, int>> listPos, MappingFilter mappingFilter)
        {
            Value valueString;
            foreach (KeyValuePair<String, Object> item in _object_.getProperties())
            {
                valueString = objectToValueString(item.Value);
                addFieldsMapEntry(item.Key, valueString, map, listPos);
            }

            String property;
            PlaceHolder subph;
            foreach (MappingInformation.RecordObject subObject in rootObject.getSubObjects())
            {
                property = subObject.getPropertyName();
                _object_.getChildren().TryGetValue(property, out subph);
                placeHolderToMap(subph, subObject, map, listPos, mappingFilter);
            }
        }

        /// <summary>
        /// DateTime values are formatted through DateFormatter with the pattern shown; every other
        /// object goes through ToString.
        /// </summary>
        private static ValueString objectToValueString(object o)
        {
            if (o is System.DateTime)
            {
                System.DateTime datetime = (System.DateTime)o;
                return new ValueString(DateFormatter.formatDateTime(datetime, "#yyyy-MM-dd HH:mm:ss#"));
            }
            else
            {
                return new ValueString(o.ToString());
            }
        }

        /// <summary>
        /// Stores v under fieldName at the position listPos describes. With no enclosing lists the
        /// entry is simply overwritten. Otherwise the existing entry becomes the root list, with a
        /// lone scalar wrapped as its first element, and each level is walked: missing slots around
        /// the target are padded with ValueNull, and the target slot is either descended into or,
        /// at the last level, filled. Example: listPos [(1,3)] on an empty entry gives [null, v,
        /// null]; writing v2 at (2,3) next replaces the ValueNull at index 2, giving [null, v, v2].
        /// </summary>
        private static void addFieldsMapEntry(String fieldName, Value v, IDictionary<String, Value> map, IList<Pair<int, int>> listPos)
        {
            if (listPos.Count <= 0)
            {
                map[fieldName] = v;
            }
            else
            {
                Value old;
                map.TryGetValue(fieldName, out old);
                ValueCollection root;
                if (old == null)
                {
                    root = new ValueList();
                }
                else if (old is ValueCollection)
                {
                    root = (ValueCollection)old;
                }
                else
                {
                    root = new ValueList();
                    root.add(old, null);
                }

                ValueCollection pvalues = root;

                ValueCollection actualCol = pvalues;
                // Nested example: listPos [(0,2),(1,2)] on an empty entry makes [[], null] at the
                // first level, then fills the inner list to [null, v], giving [[null, v], null].
                for (int i = 0; i < listPos.Count; i++)
                {
                    Pair<int, int> pos = listPos[i];
                    for (int j = 0; j < pos.getSecond(); j++)
                    {
                        ValueCollectionItem item = pvalues.getItemAt(j);
                        if (j == pos.getFirst())
                        {
                            if (i + 1 >= listPos.Count)
                            {
                                if (item == null)
                                {
                                    pvalues.add(v, null);

                                }
                                else if (item.getValue() is ValueNull)
                                {
                                    item.setValue(v);
                                }
                                else
                                {
                                    // A slot that already holds a non-null value keeps it: the old
                                    // value, with its key, and v are put together in a new list
                                    // placed in that slot.
                                    ValueCollection hlp = new ValueList();
                                    hlp.add(item.getValue(), item.getKey());
                                    hlp.add(v, null);
                                    item.setValue(hlp);
                                }
                            }
                            else
                            {
                                if (item != null)
                                {
                                    if (item.getValue() is ValueCollection)
                                    {
                                        actualCol = (ValueCollection)item.getValue();
                                    }
                                    else
                                    {
                                        //There exists a sub-list
                                        Pair<int, int> next;
                                        next = listPos[i + 1];
                                        // A non-collection value where a deeper level is needed is
                                        // replaced by a list of ValueNulls sized by the next
                                        // level's count, and the next level then writes into that
                                        // list.
                                        actualCol = new ValueList();
                                        for (int o = 0; o < next.getSecond(); o++)
                                        {
                                            actualCol.add(new ValueNull(), null);
                                        }
                                        item.setValue(actualCol);
                                    }
                                }
                                else
                                {
                                    // new sub-list
                                    actualCol = new ValueList();
                                    // With nothing at the target, an empty list is appended; the
                                    // next level pads it to size.
                                    pvalues.add(actualCol, null);
                                }
                            }
                        }
                        else
                        {
                            // no value, complete list with dummy value
                            if (item == null)
                            {
                                pvalues.add(new ValueNull(), null);
                            }
                        }
                    }
                    // The next level writes into the collection chosen at this level's target
                    // index.
                    pvalues = actualCol;
                }
                // Assigned even when root came from the map, because a wrapped scalar or a newly
                // created list is a different object from the old entry.
                map[fieldName] = root;
            }
        }
    }
}
