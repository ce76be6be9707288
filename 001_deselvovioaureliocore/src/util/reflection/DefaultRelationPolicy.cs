/*
 * Links the properties of a newly created ClassInfo to properties of other classes by building
 * RelationInfo objects whose two ends sit on the two PropertyInfos. A property's FormsRelationWith
 * attribute decides its partner; otherwise a property whose type, or collection element type, lies
 * in the same namespace is related, and the partner is chosen in the other class either through an
 * attribute pointing back or by type compatibility. A relation with no partner found stays
 * unidirectional, and more than one partner goes to resolveAmbiguousRelation, which subclasses can
 * override. Looking up related classes goes through ClassInfoCache, so relations of those classes
 * are resolved recursively as well.
 */
using System;

using log4net;

using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// Finds related PropertyInfos in other ClassInfos.
    /// 
    /// If the object property is annotated, that has priority.
    /// 
    /// Otherwise, each property is checked to determine whether it is in the same package. If the class of the other
    /// property is able to store the class of this property, a RelationInfo is created.
    /// </summary>
    public class DefaultRelationPolicy : RelationPolicy
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(DefaultRelationPolicy));

        public new ClassInfo RelationsForClass
        {
            set { setRelationsForClass(value); }
        }

        public void setRelationsForClass(ClassInfo classInfo)
        {
            // Properties that already have a relation end were bound as the partner of an earlier
            // class and are skipped.
            foreach (PropertyInfo p in classInfo.getPropertyInfos().Values)
            {
                if (p.getRelationEnd() == null)
                {
                    if (hasFormsRelationAnnotation(p))
                    {
                        PropertyInfo otherPropertyInfo = findRelatedPropertyFromAnnotations(p);
                        // If the attribute names no property, the partner is null and the relation
                        // becomes unidirectional.
                        createRelation(p, otherPropertyInfo);
                    }
                    else
                    {
                        Type otherClazz = p.getPropertyType();
                        if (otherClazz != null)
                        {
                            // A related non-collection type is treated as a to-one relation from
                            // this property.
                            if (isRelatedClass(classInfo, otherClazz))
                            {
                                // property is 1:1 relation
                                ClassInfo otherClassInfo = ClassInfoCache.getClassInfo(otherClazz);
                                createRelation(p, otherClassInfo);
                            }
                            else if (ReflectionUtil.isCollectionType(otherClazz))
                            {
                                // property is 1:n relation
                                otherClazz = p.getGenericPropertyType();
                                // Only collection types with a known element type in the same
                                // namespace form a to-many relation; other collections stay plain
                                // properties.
                                if (otherClazz != null && isRelatedClass(classInfo, otherClazz))
                                {
                                    ClassInfo otherClassInfo = ClassInfoCache.getClassInfo(otherClazz);
                                    createRelation(p, otherClassInfo);
                                }
                            }

                        }

                    }
                }

            }
        }

        private void createRelation(PropertyInfo propertyInfo, PropertyInfo relatedProperty)
        {
            // A property already bound keeps its relation; this also stops the same pair being
            // linked twice from both sides.
            if (propertyInfo.getRelationEnd() != null)
            {
                return;
            }
            var r = new RelationInfo();

            // The first end always belongs to the property being analysed, the second to its
            // partner.
            r.getFirst().setPropertyInfo(propertyInfo);
            propertyInfo.setRelationEnd(r.getFirst());
            // Without a partner the second end stays unbound; the related type is only worked out
            // for the debug message.
            if (relatedProperty != null)
            {
                r.getSecond().setPropertyInfo(relatedProperty);
                relatedProperty.setRelationEnd(r.getSecond());
            }
            else
            {
                // this is a unidirectional relation
                Type relatedClazz = propertyInfo.getGenericPropertyType();
                if (relatedClazz == null)
                {
                    relatedClazz = propertyInfo.getPropertyType();
                }

                logger.Debug("The relation from property " + propertyInfo.getClassInfo().getSimpleWrappedClassName()
                        + "." + propertyInfo.getName() + " to class " + relatedClazz.Name + " is only unidirectional");
            }

        }

        private void createRelation(PropertyInfo propertyInfo, ClassInfo relatedClassInfo)
        {
            // The partner is searched in the related class and may be null.
            PropertyInfo relatedProperty = findRelatedProperty(propertyInfo, relatedClassInfo);
            createRelation(propertyInfo, relatedProperty);
        }

        private PropertyInfo findRelatedProperty(PropertyInfo propertyInfo, ClassInfo relatedClassInfo)
        {
            // The class that owns the analysed property; partner candidates must be able to hold
            // instances of it.
            Type fromClass = propertyInfo.getClassInfo().getClazz();

            // look for annotation first:
            foreach (PropertyInfo p in relatedClassInfo.getPropertyInfos().Values)
            {
                // An attribute on the related class that names this exact property wins over the
                // type-based search.
                PropertyInfo pp = findRelatedPropertyFromAnnotations(p);
                if (propertyInfo == pp)
                {
                    return p;
                }
            }

            // try to automatically compute the related property by comparing the
            // properties types:
            ISetCollection<PropertyInfo> candidates = new HashSetCollection<PropertyInfo>();
            foreach (PropertyInfo p in relatedClassInfo.getPropertyInfos().Values)
            {
                Type propertyType = p.getPropertyType();
                // Properties with the attribute are bound by their own attribute and never chosen
                // by type.
                if (hasFormsRelationAnnotation(p))
                {
                    continue;
                }
                if (propertyType == null)
                {
                    continue;
                }
                // A plain property accepts the owning class if its type is assignable from it,
                // e.g. a property of a base type also matches.
                if (propertyType.IsAssignableFrom(fromClass))
                {
                    candidates.Add(p);
                }
                else if (ReflectionUtil.isCollectionType(propertyType))
                {
                    // try 1:n relation:
                    Type genericPropertyType = p.getGenericPropertyType();
                    // A collection property matches through its element type, giving the other
                    // side of a to-many relation.
                    if (genericPropertyType != null && genericPropertyType.IsAssignableFrom(fromClass))
                    {
                        candidates.Add(p);
                    }
                }
            }
            // more than one candidates are ambiguous
            if (candidates.Count == 0)
            {
                // No candidate leaves the relation unidirectional.
                return null;
            }
            if (candidates.Count == 1)
            {
                return CollectionUtil.getFirst<PropertyInfo>(candidates);
            }

            // Example: if Order has a Customer property and Customer has both List of Order and a
            // single Order property, both match and this call decides.
            return resolveAmbiguousRelation(propertyInfo, relatedClassInfo, candidates);

        }

        /// <summary>
        /// Called if multiple properties are considered to be related to another property. It returns the best match.
        /// </summary>
        /// <param name="fromProperty"></param>
        /// <param name="relatedClassInfo"></param>
        /// <param name="candidates"></param>
        /// <returns></returns>
        protected virtual PropertyInfo resolveAmbiguousRelation(PropertyInfo fromProperty, ClassInfo relatedClassInfo,
                ISetCollection<PropertyInfo> candidates)
        {
            // The default resolution does not pick a candidate: it builds a message listing every
            // candidate name and throws.
            var sb = new System.Text.StringBuilder();
            sb.Append("Cannot determine correct property in class ").Append(relatedClassInfo.getSimpleWrappedClassName());
            sb.Append(" for relation from ").Append(fromProperty.getClassInfo().getSimpleWrappedClassName()).Append(".")
                    .Append(fromProperty.getName());
            sb.Append(", because there is more than one matching property (e.g. ");
            foreach (PropertyInfo p in candidates)
            {
                sb.Append(p.getName()).Append(" ");
            }
            sb.Append(")");
            throw new Exception(sb.ToString());
        }

        private FormsRelationWithAttribute getFormsRelationWithAnnotation(PropertyInfo propertyInfo)
        {
            // Inherited attributes are included; the first FormsRelationWith attribute found is
            // used.
            foreach (System.Attribute a in propertyInfo.getPropertyInfo().GetCustomAttributes(true))
            {
                var a2 = a as FormsRelationWithAttribute;
                if (a2 != null)
                {
                    return a2;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether the property carries a FormsRelationWith attribute
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        private bool hasFormsRelationAnnotation(PropertyInfo propertyInfo)
        {
            FormsRelationWithAttribute b = getFormsRelationWithAnnotation(propertyInfo);
            if (b != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether two classes are related, that is, whether it is considered to create a relation between
        /// two PropertyInfos.
        /// 
        /// By default, two classes are considered related if they reside in the same package.
        /// </summary>
        /// <param name="classInfo"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        protected virtual bool isRelatedClass(ClassInfo classInfo, Type other)
        {
            // Only types whose direct base is Enum are excluded, so enum properties in the same
            // namespace never form relations.
            if (other.BaseType == typeof(Enum))
            {
                return false;
            }
            // Classes are related only when their namespaces are equal.
            return classInfo.getClazz().Namespace.Equals(other.Namespace);
        }

        private PropertyInfo findRelatedPropertyFromAnnotations(PropertyInfo propertyInfo)
        {
            FormsRelationWithAttribute a = getFormsRelationWithAnnotation(propertyInfo);
            if (a == null)
            {
                return null;
            }

            // A missing or empty property name counts as no partner rather than an error.
            if (a.PropertyName == null)
            {
                return null;
            }

            if (a.PropertyName.Equals(""))
            {
                return null;
            }


            // Fetching the related ClassInfo may create it and resolve its relations recursively.
            ClassInfo otherClassInfo = ClassInfoCache.getClassInfo(a.RelatedType);
            // The name is looked up ignoring case; an unknown name throws below.
            PropertyInfo otherPropertyInfo = otherClassInfo.getPropertyInfo(a.PropertyName);
            if (otherPropertyInfo == null)
            {
                throw new Exception("Annotation '@FormsRelationWith' specifies not existent property '" + a.PropertyName + "'");
            }
            // Throws when the two sides' attributes disagree about which class they relate to.
            validateAnnotations(propertyInfo, otherPropertyInfo);
            logger.Debug("Found related property from annotation: " + propertyInfo.getClassInfo().getSimpleWrappedClassName() + "."
                            + propertyInfo.getName() + " --> " + otherClassInfo.getSimpleWrappedClassName() + "." + otherPropertyInfo.getName());
            return otherPropertyInfo;
        }

        private bool validateAnnotations(PropertyInfo p1, PropertyInfo p2)
        {
            FormsRelationWithAttribute a1 = getFormsRelationWithAnnotation(p1);
            FormsRelationWithAttribute a2 = getFormsRelationWithAnnotation(p2);
            // Each attribute present must name the class that declares the other property; a side
            // without an attribute is not checked.
            if (a1 != null && !a1.RelatedType.Equals(p2.getClassInfo().getClazz()))
            {
                throw new Exception("Annotation '@FormsRelationWith' on " + p1.getClassInfo().getClazz().Name + "." + p1.getName()
                                + " specifies clazz attribute '" + a1.RelatedType + "' that does not match the property type  '"
                                + p2.getClassInfo().getClazz() + "'");
            }
            if (a2 != null && !a2.RelatedType.Equals(p1.getClassInfo().getClazz()))
            {
                throw new Exception("Annotation '@FormsRelationWith' on " + p2.getClassInfo().getClazz().Name + "." + p2.getName()
                                + " specifies clazz attribute '" + a2.RelatedType + "' that does not match the property type  '"
                                + p1.getClassInfo().getClazz() + "'");

            }
            // Reached only when both checks pass; a mismatch throws instead of returning false.
            return true;
        }
    }
}
