/*
 * Builds and holds reflection metadata for one class and uses it to read, write, copy and clone
 * that class's objects by property name. The constructor wraps every public property in a
 * PropertyInfo and stores it under its lowercased name; relation ends are attached to those
 * PropertyInfos later, from outside, by the relation policy. copyProperties is the core routine:
 * the Clone overloads create an empty instance and call it, and it copies plain values directly
 * while either re-linking related objects or cloning them through the related class's ClassInfo.
 * Name lookups, relation lookups and default-property lookups all read the two dictionaries filled
 * by savePropertyInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// ClassInfo provides a set of helper functions for accessing properties and relations of a class.
    /// </summary>
    public class ClassInfo
    {
        /// <summary>
        /// The class being described; the clone and copy methods compare an object's exact runtime
        /// type with it, so a subclass instance is rejected as well.
        /// </summary>
        private Type clazz;
        public IDictionary<String, PropertyInfo> getPropertyInfos() { return propertyInfos; }
        /// <summary>
        /// Keyed by lowercased property name, so every lookup by name is case-insensitive, e.g.
        /// "CustomerId" and "customerid" find the same entry.
        /// </summary>
        private IDictionary<String, PropertyInfo> propertyInfos = new Dictionary<String, PropertyInfo>();
        /// <summary>
        /// Maps Type.ToString() of a class to the property marked as its default; a later property
        /// registered for the same class replaces the earlier one.
        /// </summary>
        private IDictionary<String, PropertyInfo> defaultProperties = new Dictionary<String, PropertyInfo>();
        private static log4net.ILog logger = LogManager.GetLogger(typeof(ClassInfo));

        /// <summary>
        /// Analysis runs at once, so the property map is complete before a caller such as
        /// ClassInfoCache attaches relations to it.
        /// </summary>
        public ClassInfo(Type c)
        {
            clazz = c;
            analyzeClass(c);
        }
        /// <summary>
        /// Resolves the name case-insensitively and throws for an unknown property before
        /// delegating to the PropertyInfo overload.
        /// </summary>
        public void setProperty<T>(Object _object_, String propertyName, T value)
        {
            PropertyInfo p;
            propertyInfos.TryGetValue(propertyName.ToLower(), out p);
            if (p == null)
            {
                throw new Exception("Cannot set property " + propertyName + " on object of class " + _object_.GetType() + ": Property is not defined for this class");
            }
            setProperty<T>(_object_, p, value);
        }

        public void setProperty<T>(Object _object_, PropertyInfo p, T value)
        {
            p.setProperty(_object_, value);
        }

        /// <summary>
        /// Same lookup and failure rule as setProperty by name; the value conversion to T is left
        /// to PropertyInfo.getProperty.
        /// </summary>
        public T getProperty<T>(Object _object_, String propertyName)
        {
            PropertyInfo p;
            propertyInfos.TryGetValue(propertyName.ToLower(), out p);
            if (p == null)
            {
                throw new Exception("Cannot get property " + propertyName + " on object of class " + _object_.GetType() + ": Property is not defined for this class");
            }
            return getProperty<T>(_object_, p);
        }

        public T getProperty<T>(Object _object_, PropertyInfo p)
        {
            return p.getProperty<T>(_object_);
        }

        /// <summary>
        /// Returns the relation end of the first property whose related class equals the given
        /// type; a null or empty name matches any property, so with several candidates the result
        /// depends on dictionary enumeration order.
        /// </summary>
        public RelationInfo.RelationEnd getRelationEnd(Type to, String propertyName)
        {
            foreach (PropertyInfo p in propertyInfos.Values)
            {
                if (propertyName == null || propertyName.Equals("") || p.getName().Equals(propertyName.ToLower()))
                {
                    if (p.getRelationEnd() != null && to.Equals(p.getRelationEnd().getRelatedClass()))
                    {
                        return p.getRelationEnd();
                    }
                }
            }
            return null;
        }

        public Object Clone(Object o)
        {
            return Clone(o, null, null);
        }

        public Object Clone(Object o, ISetCollection<Object> allCreatedEntities)
        {
            return Clone(o, null, allCreatedEntities);
        }

        /// <summary>
        /// Creates a blank instance through the parameterless constructor and fills it by
        /// copyProperties; propertyToIgnore is the property that points back to the object being
        /// cloned from, and skipping it keeps the copy from following that relation back to its
        /// origin.
        /// </summary>
        private Object Clone(Object o, PropertyInfo propertyToIgnore, ISetCollection<Object> allCreatedEntities)
        {
            if (o == null)
            {
                return null;
            }

            Object result = null;
            Type otherClazz;
            try
            {
                otherClazz = o.GetType();
                if (!otherClazz.Equals(clazz))
                {
                    throw new Exception("ClassInfo for class " + clazz + " cannot duplicate object of class " + otherClazz);
                }
                result = Activator.CreateInstance(otherClazz);
                // The new object is recorded before its properties are copied, so nested clones
                // created while copying relations are added after it.
                if (allCreatedEntities != null)
                {
                    allCreatedEntities.Add(result);
                }

                // Copies both kinds of relation, leaves the source's relations in place and copies
                // null values too.
                result = copyProperties(o, result, true, true, false, true, propertyToIgnore, allCreatedEntities);

            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        public Object copyProperties(Object source, Object destination, bool includeToOneRelations, bool includeToNRelations,
                bool removePreviousRelation, bool copyNulls)
        {
            return copyProperties(source, destination, includeToOneRelations, includeToNRelations, removePreviousRelation, copyNulls, null, null);
        }

        /// <summary>
        /// Copies readable and writable, non-calculated properties from source onto destination and
        /// returns destination; a null source yields null without touching the destination.
        /// </summary>
        public Object copyProperties(Object source, Object destination, bool includeToOneRelations, bool includeToNRelations,
                bool removePreviousRelation, bool copyNulls, PropertyInfo propertyToIgnore, ISetCollection<Object> allCreatedEntities)
        {
            if (source == null)
            {
                return null;
            }
            Type otherClazz = source.GetType();
            if (!otherClazz.Equals(clazz))
            {
                throw new Exception("ClassInfo for class " + clazz + " cannot duplicate object of class " + otherClazz);
            }
            try
            {
                IDictionary<String, PropertyInfo> ownProperties = getPropertyInfos();
                foreach (PropertyInfo p in ownProperties.Values)
                {
                    if (p == propertyToIgnore)
                    {
                        continue;
                    }
                    if (p.isCalculated())
                    {
                        continue;
                    }
                    if (!p.canRead() || !p.canWrite())
                    {
                        continue;
                    }

                    // Properties without a relation end are plain values; those with one are
                    // handled by the relation branch below.
                    if (p.getRelationEnd() == null)
                    {
                        // not a related type
                        Object value = getProperty<Object>(source, p);
                        // Arrays, lists and set collections are copied shallowly into new containers, so
                        // source and destination do not share one instance while sharing the
                        // elements. Dictionaries throw.
                        if (value is Array)
                        {
                            value = ((Array)value).Clone();
                        }
                        else if (value is IList)
                        {
                            var clone = (IList)Activator.CreateInstance(value.GetType());
                            foreach (Object o in (IList)value)
                            {
                                clone.Add(o);
                            }
                            value = clone;
                        }
                        else if (value is ISetCollection)
                        {
                            value = ((ISetCollection)value).Clone();
                        }
                        else if (value is IDictionary)
                        {
                            throw new Exception("Cannot copy properties of type map");
                        }
                        // With copyNulls false, zero numbers and the default DateTime are treated
                        // as unset: e.g. an Int32 of 0 or a DateTime of 0001-01-01 00:00:00
                        // becomes null and is then not written, leaving the destination's current
                        // value.
                        if (!copyNulls && value is Int64 && ((Int64)value) == 0)
                        {
                            value = null;
                        }
                        if (!copyNulls && value is Int32 && ((Int32)value) == 0)
                        {
                            value = null;
                        }
                        if (!copyNulls && value is DateTime)
                        {
                            DateTime dateTimeValue = (DateTime)value;
                            if (dateTimeValue.Year == 1 && dateTimeValue.Month == 1 && dateTimeValue.Day == 1 && dateTimeValue.Hour == 0
                                    && dateTimeValue.Minute == 0 && dateTimeValue.Second == 0)
                            {
                                value = null;
                            }
                        }

                        // With copyNulls true every value is written, nulls included.
                        if (copyNulls || value != null)
                        {

                            setProperty<Object>(destination, p, value);
                        }
                    }
                    else
                    {
                        // is a related type
                        if ((includeToOneRelations && p.getRelationEnd().getCardinality() == RelationInfo.Cardinality.ONE)
                                || (includeToNRelations && p.getRelationEnd().getCardinality() == RelationInfo.Cardinality.MANY))
                        {
                            // A relation is copied only if its cardinality matches an enabled
                            // flag; ends with any other cardinality are skipped.
                            ICollection relatedInstances = p.getRelationEnd().getReferencedObjects(source);
                            // copy the list first, because the relations are changed while iterating
                            var relatedInstancesClone = new ArrayList(relatedInstances.Count);
                            foreach (Object o in relatedInstances)
                            {
                                relatedInstancesClone.Add(o);
                            }
                            foreach (Object target in relatedInstancesClone)
                            {
                                // Removing the source's relation turns the copy into a move of the
                                // relation from source to destination.
                                if (removePreviousRelation)
                                {
                                    p.getRelationEnd().deleteRelation(source, target);
                                }
                                // If the related object may belong to several owners, or the other
                                // side is not bound, the destination shares the same target; if
                                // the other side allows only one owner, the target is cloned so
                                // the source keeps its own.
                                if (p.getRelationEnd().getOtherEnd().getCardinality() == RelationInfo.Cardinality.MANY ||
                                        p.getRelationEnd().getOtherEnd().getCardinality() == RelationInfo.Cardinality.NONE)
                                {
                                    // relate existing object to the new one
                                    p.getRelationEnd().performRelation(destination, target);
                                }
                                else if (p.getRelationEnd().getOtherEnd().getCardinality() == RelationInfo.Cardinality.ONE)
                                {
                                    // clone the referenced object and then bind it
                                    PropertyInfo other = p.getRelationEnd().getOtherEnd().getPropertyInfo();
                                    // The clone uses the related class's ClassInfo and ignores the
                                    // back-pointing property, which performRelation then sets to
                                    // the destination.
                                    ClassInfo otherClassInfo = other.getClassInfo();
                                    Object clone = otherClassInfo.Clone(target, other, allCreatedEntities);
                                    p.getRelationEnd().performRelation(destination, clone);
                                }
                            }


                        }

                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return destination;
        }

        /// <summary>
        /// The key property is the class name plus "id": for a class Order this reads property
        /// "Orderid", found case-insensitively, and throws if the class has no such property.
        /// </summary>
        public Int64 getPrimaryKeyValue(Object entity)
        {
            String name = getSimpleWrappedClassName() + "id";
            return getProperty<Int64>(entity, name);
        }

        public String getSimpleWrappedClassName()
        {

            return clazz.Name;
        }

        /// <summary>
        /// Every public property, including inherited ones, is registered with merge true, so among
        /// names that differ only in case the first one kept wins.
        /// </summary>
        private void analyzeClass(Type c)
        {
            logger.Debug("Analysing class " + c);
            System.Reflection.PropertyInfo[] properties = clazz.GetProperties();
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                var p = new PropertyInfo(property, this);
                savePropertyInfo(p, true);

            }
        }

        /// <summary>
        /// Stores a propertyInfo in this classinfo
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <param name="merge">if false, any previous existing propertyInfo for this propertyInfo.name will be overwritten</param>
        public void savePropertyInfo(PropertyInfo propertyInfo, bool merge)
        {
            // With merge true an existing entry for the name is kept; with merge false it is
            // replaced.
            String name = propertyInfo.getName().ToLower();
            if (!propertyInfos.ContainsKey(name) || !merge)
            {
                propertyInfos[name] = propertyInfo;
            }
            // Default-for-class entries are always updated, even when merge kept the earlier
            // PropertyInfo under the name.
            if (propertyInfo.getDefaultForClass() != null)
            {
                foreach (System.Type t in propertyInfo.getDefaultForClass())
                {
                    defaultProperties[t.ToString()] = propertyInfo;
                }
            }
        }

        public Object createNewInstance()
        {
            return Activator.CreateInstance(clazz);
        }

        public System.Type getClazz()
        {
            return clazz;
        }

        public PropertyInfo getPropertyInfo(String name)
        {
            PropertyInfo p;
            propertyInfos.TryGetValue(name.ToLower(), out p);
            return p;
        }

        public PropertyInfo getDefaultPropertyInfo(System.Type forClass)
        {
            PropertyInfo p;
            defaultProperties.TryGetValue(forClass.ToString(), out p);
            return p;
        }

        /// <summary>
        /// Returns the first method whose name matches ignoring case; among overloads, which one
        /// comes first depends on the order GetMethods returns.
        /// </summary>
        public MethodInfo getMethod(String methodName)
        {
            foreach (MethodInfo m in clazz.GetMethods())
            {
                if (m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
                {
                    return m;
                }
            }
            return null;
        }

        public Type Clazz
        {
            get { return getClazz(); }
        }

        public IDictionary<String, PropertyInfo> PropertyInfos
        {
            get { return getPropertyInfos(); }
        }

        public String SimpleWrappedClassName
        {
            get { return getSimpleWrappedClassName(); }
        }

    }
}
