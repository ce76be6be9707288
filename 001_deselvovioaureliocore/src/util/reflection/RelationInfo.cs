using System;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// A relation between two classes with two ends; each end has at most one property, and an end
    /// without one cannot be navigated from its side.
    /// </summary>
    public class RelationInfo
    {
        #region RelationEnd
        public class RelationEnd
        {
            private RelationInfo relationInfo;
            private PropertyInfo propertyInfo;

            public RelationEnd(RelationInfo relationInfo)
            {
                this.relationInfo = relationInfo;
            }

            public PropertyInfo getPropertyInfo()
            {
                return propertyInfo;
            }

            public void setPropertyInfo(PropertyInfo propertyInfo)
            {
                this.propertyInfo = propertyInfo;
            }

            /// Returns this end's cardinality. In fact this methods only checks if the related PropertyInfo is a collection one.
            /// <returns> the cardinality.</returns>
            /// <seealso cref="RelationInfo.Cardinality"/>
            public Cardinality getCardinality()
            {
                // An end without a property reports NONE; getReferencedObjects throws for such an
                // end.
                if (propertyInfo == null)
                {
                    return Cardinality.NONE;
                }

                if (ReflectionUtil.isCollectionType(propertyInfo.getPropertyType()))
                {
                    return Cardinality.MANY;
                }
                else
                {
                    return Cardinality.ONE;
                }
            }

            /// Returns the other end of the relation.
            /// <returns> the other end.</returns>
            public RelationEnd getOtherEnd()
            {
                // Ends are told apart by reference, so only the two instances created by this
                // relation's constructor are valid ends.
                if (this == relationInfo.getFirst())
                {
                    return relationInfo.getSecond();
                }
                else
                {
                    return relationInfo.getFirst();
                }
            }

            /// Returns the relation that this end belongs to.
            /// <returns> the RelationInfo.</returns>
            public RelationInfo getRelationInfo()
            {
                return relationInfo;
            }

            /// Returns the class of the object at the other end of the relation.
            /// <returns> the class of the other-end object.</returns>
            public Type getRelatedClass()
            {
                PropertyInfo otherPi = getOtherEnd().getPropertyInfo();
                
                if (otherPi != null)
                {
                    return otherPi.getClassInfo().getClazz();
                }

                // When the other side has no property, the related type comes from this side: the
                // first generic argument of a generic collection, else the declared type.
                if (propertyInfo.getGenericPropertyType() != null)
                {
                    return propertyInfo.getGenericPropertyType();
                }
               
                return propertyInfo.getPropertyType();
            }

            /// Performs the necessary changes to bind two objects together.
            /// <param name="a">an object.</param>
            /// <param name="b">another object of the other type than a and relatd to a through this
            ///          relation, if the relation is not 1:1.</param>
            public void performRelation(Object a, Object b)
            {
                PropertyInfo pi = propertyInfo;
                PropertyInfo opi = getOtherEnd().getPropertyInfo();

                ClassInfo ci = (pi == null ? null : pi.getClassInfo());
                ClassInfo oci = (opi == null ? null : opi.getClassInfo());

                // If either ONE side already points to the partner, the whole call is skipped;
                // this prevents repeated adds to the MANY side of a link that already exists.
                if (ci != null && getCardinality() == Cardinality.ONE)
                {
                    object instanceB = ci.getProperty<object>(a, pi);
                    if (instanceB == b)
                    {
                        return; //already set
                    }
                }

                if (oci != null && getOtherEnd().getCardinality() == Cardinality.ONE)
                {
                    object instanceA = oci.getProperty<object>(b, opi);
                    if (instanceA == a)
                    {
                        return; //already set
                    }
                }

                if (ci != null)
                {
                    if (getCardinality() == Cardinality.ONE)
                    {
                        // A ONE end is overwritten, and the object it referred to before is not
                        // unlinked from its own side.
                        ci.setProperty<object>(a, pi, b);
                    }
                    else
                    {
                        //never break already set lists.
                        addToCollection(a, ci, pi, b);
                    }
                }

                if (oci != null)
                {
                    if (getOtherEnd().getCardinality() == Cardinality.ONE)
                    { //this->other-end, this b->other-end
                        oci.setProperty<object>(b, opi, a);
                    }
                    else
                    {
                        //never break already set lists.
                        addToCollection(b, oci, opi, a);
                    }
                }

                // If neither end has a property the relation cannot be stored, and this throws
                // only after nothing was changed.
                if (ci == null && oci == null)
                {
                    throw new Exception("Cannot set relation between objects "
                            + a + " and " + b + ": Wrong relation");
                }
            }

            /// Removes an object from the relation for a given object, i.e. sets the attribute to
            /// <code>null</code> if 1:1, removes the removes the object from the list
            /// if relation is 1:*.
            /// <param name="a">the object from which to remove the relation.</param>
            /// <param name="b">the object to delete from the relation.</param>
            public void deleteRelation(Object a, Object b)
            {
                PropertyInfo pi = propertyInfo;
                PropertyInfo opi = getOtherEnd().getPropertyInfo();

                ClassInfo ci = (pi == null ? null : pi.getClassInfo());
                ClassInfo oci = (opi == null ? null : opi.getClassInfo());

                if (ci != null)
                {
                    if (getCardinality() == Cardinality.ONE)
                    {
                        object instanceB = ci.getProperty<object>(a, pi);
                        if (instanceB != b)
                        {
                            // If the ONE side does not point to b, the method returns before the
                            // other side is updated, so a link that exists only on the other side
                            // remains.
                            return; //no relation
                        }

                        // Value types cannot be set to null and would make the setter throw.
                        ci.setProperty<object>(a, pi, null);
                    }
                    else
                    {
                        System.Collections.ICollection instanceB = ci.getProperty<System.Collections.ICollection>(a, pi);
                        if (instanceB != null)
                        {
                            CollectionUtil.removeElement(instanceB, b);
                        }
                    }
                }

                if (oci != null)
                {
                    if (getOtherEnd().getCardinality() == Cardinality.ONE)
                    {
                        object instanceA = oci.getProperty<object>(b, opi);
                        if (instanceA != a)
                        {
                            // Returning here means only a's side was cleared.
                            return; //no relation
                        }
                        oci.setProperty<object>(b, opi, null);
                    }
                    else
                    {
                        System.Collections.ICollection instanceA = oci.getProperty<System.Collections.ICollection>(b, opi);
                        if (instanceA != null)
                        {
                            CollectionUtil.removeElement(instanceA, a);
                        }
                    }
                }

                if (ci == null && oci == null)
                {
                    throw new Exception("Cannot set relation between objects "
                            + a + " and " + b + ": Wrong relation");
                }
            }

            /// Returns the referenced object(s) at the relation end. If the cardinality is
            /// <code>RelationInfo.ONE</code>, the returned collection contains 0 or 1 element.
            /// If the cardinality is <code>RelationInfo.MANY</code> the returned collection
            /// contains any number of objects or 0 (if no object is referenced at this end of the relation).
            /// <param name="_object_">the object to fetch the referenced object at the relation end from</param>
            /// <returns> the referenced object.</returns>
            public ICollection getReferencedObjects(Object _object_)
            {
                // For an end with no property, ci is null and the cardinality is NONE, so this
                // throws below.
                PropertyInfo pi = propertyInfo;
                ClassInfo ci = (pi == null ? null : pi.getClassInfo());

                if (getCardinality() == Cardinality.ONE)
                {
                    ArrayList resultList = new ArrayList();
                    object instance = ci.getProperty<object>(_object_, pi);
                    if (instance != null)
                    {
                        resultList.Add(instance);
                    }
                    return resultList;
                }
                else if (getCardinality() == Cardinality.MANY)
                {
                    object instance = ci.getProperty<object>(_object_, pi);
                    if (instance == null)
                    {
                        return new ArrayList();
                    }

                    if (!(instance is System.Collections.ICollection))
                    {
                        throw new Exception("Internal error. Many-RelationShip returned not a collection instance");
                    }

                    // The live collection is returned, not a copy, so callers that change it
                    // change the object.
                    return (System.Collections.ICollection)instance;
                }
                else
                {
                    throw new Exception("Internal error");
                }
            }

            /// This method adds the given object to a collection. If there is not yet a collection
            /// of the declared associated type, a new instance will be built.
            /// <param name="_object_">the object for which to fetch the relationship collection (one-to-many)</param>
            /// <param name="classInfo">the class information of that object</param>
            /// <param name="propertyInfo">the property info of that object that belongs to this relation end.</param>
            /// <param name="objectToAdd">the object to add to the collection.</param>
            private void addToCollection(Object _object_, ClassInfo classInfo, PropertyInfo propertyInfo, Object objectToAdd)
            {
                object instance = classInfo.getProperty<object>(_object_, propertyInfo);
                if (instance == null)
                {
                    // A missing collection is created from the property's declared type and stored
                    // back before the element is added, so the property must be writable.
                    instance = propertyInfo.newInstance();
                    classInfo.setProperty<object>(_object_, propertyInfo, instance);
                }

                if (instance is System.Collections.ICollection)
                {
                    CollectionUtil.addElement((System.Collections.ICollection)instance, objectToAdd);
                }
                else
                {
                    throw new Exception("Internal error. Many-RelationShip returned not a collection instance");
                }
             }

            //< pure java style methods

            /// <see cref="RelationInfo.RelationEnd.getCardinality()"/>
            public Cardinality Cardinality
            {
                get
                {
                    return getCardinality();
                }
            }

            public RelationEnd OtherEnd
            {
                get
                {
                    return getOtherEnd();
                }
            }



            /// <seealso cref="RelationInfo.RelationEnd.getPropertyInfo()"/> 
            public PropertyInfo PropertyInfo
            {
                get
                {
                    return getPropertyInfo();
                }
                set
                {
                    setPropertyInfo(value);
                }
            }

            /// <seealso cref="RelationInfo.RelationEnd.getRelatedClass()"/> 
            public Type RelatedClass
            {
                get
                {
                    return getRelatedClass();
                }
            }

            /// <seealso cref="RelationInfo.RelationEnd.getRelationInfo()"/> 
            public RelationInfo RelationInfo
            {
                get
                {
                    return getRelationInfo();
                }
            }


            //> pure java style methods
        }
        #endregion
        #region Cardinality
        /// <seealso cref="RelationInfo.RelationEnd.getCardinality()"/>
        public enum Cardinality
        {
            NONE,
            ONE,
            MANY
        }
        #endregion
        #region RelationInfo
        private RelationEnd first;

        private RelationEnd second;

        public RelationInfo()
        {
            // Each relation owns both ends from construction; getOtherEnd depends on these
            // instances never being replaced.
            first = new RelationEnd(this);
            second = new RelationEnd(this);
        }

        /// Returns the first end.
        /// <returns> the first end.</returns>
        public RelationEnd getFirst()
        {
            return first;
        }

        /// Returns the second end.
        /// <returns> the second end.</returns>
        public RelationEnd getSecond()
        {
            return second;
        }

        //< pure java style methods


        public RelationEnd First
        {
            get
            {
                return getFirst();
            }
        }

        public RelationEnd Second
        {
            get
            {
                return getSecond();
            }
        }
        //> pure java style methods
        #endregion
    }
}
