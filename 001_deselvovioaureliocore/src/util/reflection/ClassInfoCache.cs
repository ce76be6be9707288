/*
 * Keeps one ClassInfo per type in static maps shared by the whole process, guarded by a lock on
 * the ClassInfoCache type. getClassInfo creates a ClassInfo on first request, registers it by type
 * and by lowercased full name, then lets the current relation policy link its properties to other
 * classes, which may recursively request and create further ClassInfos. The remaining methods
 * adjust properties of cached classes, change the policy, or render every cached class and its
 * relations as a Graphviz DOT graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using log4net;

using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// Creates and stores Classinfo objects (bean wrapper objects)
    /// </summary>
    public class ClassInfoCache
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ClassInfoCache));

        /// <summary>
        /// Primary cache; getClassInfoByName can only find types that were first loaded through
        /// getClassInfo, because this map and the name map are filled together.
        /// </summary>
        private static IDictionary<Type, ClassInfo> classInfoMap = new Dictionary<Type, ClassInfo>();
        private static IDictionary<String, ClassInfo> classInfoMapByFullTypeName = new Dictionary<String, ClassInfo>();

        /// <summary>
        /// Used for every ClassInfo created after it is set; classes already cached keep the
        /// relations built by the earlier policy.
        /// </summary>
        private static RelationPolicy relationPolicy = new DefaultRelationPolicy();

        /// <summary>
        /// Gets the ClassInfo object for a class
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static ClassInfo getClassInfo(Type c)
        {
            // The lock is reentrant for the same thread, which the recursive calls made by the
            // relation policy below rely on.
            lock (typeof(ClassInfoCache))
            {
                // Proxy types are mapped to their base class, so a proxy and its entity share one
                // ClassInfo.
                c = ReflectionUtil.getBaseClassIfProxy(c);
                ClassInfo bean;
                classInfoMap.TryGetValue(c, out bean);
                if (bean == null)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Adding ClassInfo for " + c.Name);
                    }
                    // The new ClassInfo is stored in both maps before relations are resolved, so
                    // when the policy reaches this class again through a cycle such as A to B back
                    // to A, it finds the cached instance instead of building a second one.
                    bean = new ClassInfo(c);
                    classInfoMap[c] = bean;
                    classInfoMapByFullTypeName[c.FullName.ToLower()] = bean;
                    relationPolicy.setRelationsForClass(bean);
                }
                return bean;
            }
        }

        /// <summary>
        /// Clears the cache. This method is mostly used by test code, usually you don't need to clear the cache explicitly.
        /// </summary>
        public static void clear()
        {
            // Only the maps are emptied; PropertyInfos already handed out keep their relation
            // ends.
            lock (typeof(ClassInfoCache))
            {
                classInfoMap.Clear();
                classInfoMapByFullTypeName.Clear();
            }
        }

        /// <summary>
        /// Gets the ClassInfo object for a given class name instead of a given class
        /// </summary>
        /// <param name="fullTypeName"></param>
        /// <returns></returns>
        public static ClassInfo getClassInfoByName(String fullTypeName)
        {
            lock (typeof(ClassInfoCache))
            {
                ClassInfo c;
                // Names match ignoring case; an unknown or not yet cached name returns null.
                classInfoMapByFullTypeName.TryGetValue(fullTypeName.ToLower(), out c);
                return c;
            }
        }

        /// <summary>
        /// Adds a PropertyInfo to the class info for a given class.
        /// </summary>
        /// <param name="clazz"></param>
        /// <param name="p"></param>
        public static void addProperty(Type clazz, PropertyInfo p)
        {
            ClassInfo ci = getClassInfo(clazz);
            // Merge false replaces any property already stored under the same name.
            ci.savePropertyInfo(p, false);
        }

        /// <summary>
        /// Defines which properties are shown by default for a given class.
        /// This information is not part of the property info itself because properties may be defined differently
        /// for different contextes, e.g. in list and in detail view.
        /// </summary>
        /// <param name="clazz"></param>
        /// <param name="propertyName"></param>
        /// <param name="defaultForClass"></param>
        public static void  addDefaultForClass(Type clazz, String propertyName, params Type[] defaultForClass)
        {
            ClassInfo ci = getClassInfo(clazz);
            PropertyInfo p = ci.getPropertyInfo(propertyName);
            if (p == null)
            {
                // Unknown property names fail with a localized error carrying the message code
                // before anything is changed.
                throw new LocalizedRuntimeException("AU-CC-E001", "Property {0} is undefined for class {1}", propertyName, ci.getSimpleWrappedClassName());
            }
            foreach (Type t in defaultForClass)
            {
                p.addDefaultForClass(t);
            }

            // Merge true keeps the existing name entry and only records the new default-for-class
            // types.
            ci.savePropertyInfo(p, true);
        }
        /// <summary>
        /// Sets a relation resolution policy 
        /// </summary>
        /// <param name="policy"></param>
        public static void setRelationPolicy(RelationPolicy policy)
        {
            relationPolicy = policy;
        }

        /// <summary>
        /// Returns the opening of a directed Graphviz graph with shared node and edge styling;
        /// getAsDot supplies the closing brace.
        /// </summary>
        private static string getPrefix()
        {
            String result = "\n";
            result += "digraph G { \n";
            result += "fontname = \"Segoe UI\" \n";
            result += "fontsize = 8 \n";
            result += "concentrate=true \n";
            result += "node [ \n";
            result += "  style=filled";
            result += "  fillcolor=\"#EEEE99\"";
            result += "  bgcolor=\"#990000\"\n";
            result += "  color=\"#202070\"\n";
            result += "  fontname = \"Arial\"\n";
            result += "  fontcolor=\"#101010\"\n";
            result += "  fontsize = 8 \n";
            result += "  shape = \"record\" \n";
            result += "] \n";
            result += "edge [ \n";
            result += "  fontname = \"Segoe UI\" \n";
            result += "  fontsize = 8 \n";
            result += "  color=\"#707070\"\n";
            result += "  labelfontcolor=\"#20209F\"\n";
            result += "  labelfontsize=7\n";
            result += "  labeldistance=2 pt\n";
            result += "] \n";

            return result;
        }

        /// <summary>
        /// Enumerates a copy of the map taken under the lock. Relation targets not yet cached are
        /// added while this runs (getAsDot calls getClassInfo), so the map itself may change.
        /// </summary>
        public static string getAsDot()
        {
            ISetCollection<Object> alreadyProcessed = new HashSetCollection<Object>();
            var sb = new StringBuilder();
            sb.Append(getPrefix());

            ICollection<ClassInfo> classInfos;
            lock (typeof(ClassInfoCache))
            {
                // The values are copied under the lock and rendered outside it, since rendering
                // calls getClassInfo and may add entries to the map.
                classInfos = new List<ClassInfo>(classInfoMap.Values);
            }
            foreach (ClassInfo classInfo in classInfos)
            {
                sb.Append(getAsDot(classInfo, alreadyProcessed));
            }

            sb.Append("}\n");
            return sb.ToString();
        }

        private static string getAsDot(ClassInfo classInfo, ISetCollection<Object> alreadyProcessed)
        {
            // The shared processed set emits each class once and stops recursion on cyclic
            // relations.
            if (alreadyProcessed.Contains(classInfo))
            {
                return "";
            }
            alreadyProcessed.Add(classInfo);

            StringBuilder sb = new StringBuilder();

            sb.Append(GraphVizUtil.getObjectID(classInfo)).Append(" [ ");

            // Record label with three fields: class name, plain properties, then relation
            // properties; the \l escape ends each entry as a left-justified line.
            sb.Append("label=\"{");
            sb.Append(classInfo.getSimpleWrappedClassName()).Append(" |  ");

            ICollection<PropertyInfo> properties = classInfo.getPropertyInfos().Values;
            foreach (PropertyInfo p in properties)
            {
                if (p.getRelationEnd() == null)
                {
                    sb.Append(p.getName()).Append(" : ").Append(p.getPropertyType().Name).Append(" \\l");
                }
            }

            sb.Append(" | ");

            foreach (PropertyInfo p in properties)
            {
                if (p.getRelationEnd() != null)
                {
                    sb.Append(p.getName()).Append(" : ").Append(p.getPropertyType().Name).Append(" \\l");
                }
            }
            sb.Append("}\" ]\n");

            foreach (PropertyInfo p in properties)
            {
                RelationInfo.RelationEnd relationEnd = p.getRelationEnd();
                if (relationEnd != null)
                {
                    // A missing other end is rendered as "NONE", and ToString gives "none" for a
                    // NONE cardinality; the comparison below ignores case, so both count as none.
                    String sourceCardinality = ToString(relationEnd.getCardinality());
                    String targetCardinality = relationEnd.getOtherEnd() != null ? ToString(relationEnd.getOtherEnd().getCardinality()) : "NONE";

                    ClassInfo target = null;
                    // For a collection the element type is the edge target, otherwise the property
                    // type; getClassInfo creates the target's ClassInfo if it is not yet cached.
                    if (p.getGenericPropertyType() != null)
                    {
                        target = getClassInfo(p.getGenericPropertyType());
                    }
                    else
                    {
                        target = getClassInfo(p.getPropertyType());
                    }
                    // The target's node is written before the edge, or nothing if it was already
                    // emitted.
                    sb.Append(getAsDot(target, alreadyProcessed));

                    sb.Append(GraphVizUtil.getObjectID(classInfo)).Append(" -> ").Append(GraphVizUtil.getObjectID(target));

                    // The tail label shows the other end's cardinality and the head label this
                    // end's.
                    sb.Append("[ decorate=true  taillabel=\"");
                    sb.Append(targetCardinality);
                    sb.Append("\" ").Append(" headlabel= \"").Append(sourceCardinality).Append("\"");
                    // Example: a One end whose other end is Many gets constraint=false, so that
                    // edge does not affect node ranking; an end whose other side is none keeps its
                    // ranking effect.
                    if (sourceCardinality.Equals("ONE",StringComparison.OrdinalIgnoreCase) &&
                        !targetCardinality.Equals("NONE",StringComparison.OrdinalIgnoreCase))
                    {
                        sb.Append(" constraint=false");
                    }
                    sb.Append(" ] \n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any cardinality other than the three named ones is rendered as "?".
        /// </summary>
        private static String ToString(RelationInfo.Cardinality cardinality)
        {
            if (cardinality == RelationInfo.Cardinality.MANY)
            {
                return "Many";
            }
            if (cardinality == RelationInfo.Cardinality.ONE)
            {
                return "One";
            }
            if (cardinality == RelationInfo.Cardinality.NONE)
            {
                return "none";
            }
            return "?";
        }

        public static RelationPolicy RelationPolicy
        {
            set { setRelationPolicy(value); }
        }

    }
}
