using System;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    public class PropertyInfo
    {
        private ClassInfo classInfo;
        private System.Reflection.PropertyInfo propertyInfo;
        protected ISetCollection<Type> defaultForClass = new HashSetCollection<Type>();
        private RelationInfo.RelationEnd relationEnd;

        protected PropertyInfo() { }

        public PropertyInfo(System.Reflection.PropertyInfo propertyInfo, ClassInfo classInfo)
        {
            this.propertyInfo = propertyInfo;
            this.classInfo = classInfo;

            foreach (DefaultPropertyAttribute attr in
                        propertyInfo.GetCustomAttributes(typeof(DefaultPropertyAttribute), true))
            {
                defaultForClass.Add(attr.Type);
            }
        }

        public virtual String getName()
        {
            // Names are lowercased, so lookups by name ignore the case of the CLR property name.
            return propertyInfo.Name.ToLower();
        }

        public System.Reflection.PropertyInfo getPropertyInfo()
        {
            return propertyInfo;
        }

        public ClassInfo getClassInfo()
        {
            return classInfo;
        }

        public void setClassInfo(ClassInfo classInfo)
        {
            this.classInfo = classInfo;
        }

        /// Returns the type of this property.
        /// <returns> the type of the property. It can be any kind of Object.</returns>
        public virtual Type getPropertyType()
        {
            return propertyInfo.PropertyType;
        }

        /// If this property uses generics, returns its first generic argument.
        /// <returns> the generic type (e.g. T) or <code>null</code> if this property is not a generic one (e.g. int)</returns>
        public Type getGenericPropertyType()
        {
            if (!propertyInfo.PropertyType.IsGenericType)
            {
                return null;
            }

            // Only the first generic argument is returned; for IDictionary<K,V> this is the key
            // type.
            return propertyInfo.PropertyType.GetGenericArguments()[0];
        }

        public RelationInfo.RelationEnd getRelationEnd()
        {
            return relationEnd;
        }

        public void setRelationEnd(RelationInfo.RelationEnd relationEnd)
        {
            this.relationEnd = relationEnd;
        }

        public ISetCollection<Type> getDefaultForClass()
        {
            return defaultForClass;
        }

        public void setDefaultForClass(Type defaultForClass)
        {
            this.defaultForClass.Clear();
            this.defaultForClass.Add(defaultForClass);
        }

        public void addDefaultForClass(Type defaultForClass)
        {
            this.defaultForClass.Add(defaultForClass);
        }

        public Object newInstance()
        {
            // Concrete types need a public parameterless constructor; Activator throws otherwise.
            if (!propertyInfo.PropertyType.IsInterface)
            {
                return Activator.CreateInstance(propertyInfo.PropertyType);
            }
            else if (!propertyInfo.PropertyType.IsGenericType)
            {
                Type asNotGenericType = propertyInfo.PropertyType;
                Type typeToCreate = null;
                //choose an implementation


                if (asNotGenericType.Equals(typeof(System.Collections.IList)))
                {
                    typeToCreate = typeof(System.Collections.ArrayList);
                }

                if (typeToCreate != null)
                {
                    return Activator.CreateInstance(typeToCreate);
                }
            }
            else //generic type
            {
                Type asGenericType = propertyInfo.PropertyType.GetGenericTypeDefinition();

                Type genericTypeToCreate = null;
                if (asGenericType.Equals(typeof(System.Collections.Generic.IList<>)))
                {
                    genericTypeToCreate = typeof(System.Collections.Generic.List<>);
                }

                if (asGenericType.Equals(typeof(ISetCollection<>)))
                {
                    genericTypeToCreate = typeof(HashSetCollection<>);
                }

                if (asGenericType.Equals(typeof(System.Collections.Generic.IDictionary<,>)))
                {
                    genericTypeToCreate = typeof(System.Collections.Generic.Dictionary<,>);
                }

                //create a generification for the generification, like List<Integer> from List<T>
                if (genericTypeToCreate != null)
                {
                    // The interface's own type arguments are reused, so IDictionary<string,int>
                    // becomes Dictionary<string,int>.
                    genericTypeToCreate = genericTypeToCreate.MakeGenericType(propertyInfo.PropertyType.GetGenericArguments());
                    return Activator.CreateInstance(genericTypeToCreate);
                }
            }

            throw new Exception("Cannot create instance of interface " + this.propertyInfo.PropertyType);
        }

        /// Returns the simple (class name, without package name) name and the attribute name
        /// qualified by the simple object name.
        /// <returns> the qualified name</returns>
        public String getSimpleQualifiedName()
        {
            //class name + prop name qualified name
            return classInfo.getSimpleWrappedClassName() + "." + getName();
        }

        /// Returns the fully qualified name of the property, i.e. fully qualified class name-dot-property name.
        /// <returns> the fully qualified name of the method.</returns>
        public String getQualifiedName()
        {
           return classInfo.getClazz().FullName + "." + getName();
        }

        /// Invokes the "setter" method associated with the property on the specified object to set
        /// the given value.
        /// Throws an exception when trying to set the value on a read-only property.
        /// <param name="o">the object to set the property in.</param>
        /// <param name="value">an instance of th correct type what the setter for the property
        /// expects as the first and only parameter.</param>
        /// <exception cref="Exception"> something goes wrong.</exception>
        public virtual void setProperty(Object o, Object value)
        {
            if (o == null)
            {
                throw new Exception("Property " + getName() +
                       " of class " +
                        classInfo.getSimpleWrappedClassName() +
                        " cannot be accessed with null object");
            }

            // Only a public setter counts, since GetSetMethod() without arguments ignores
            // non-public accessors.
            if (getPropertyInfo().GetSetMethod() == null)
            {
                throw new Exception("Property " + getName() +
                        " of class " + o.GetType() + " is read-only");
            }

            getPropertyInfo().SetValue(o, value, null);
        }

        public bool setPropertyIfDifferent(Object o, Object value)
        {
            if (o == null)
            {
                throw new Exception("Property " + getName() +
                        " of class" +
                        classInfo.getSimpleWrappedClassName() +
                        " cannot be accessed with null object");
            }


            try
            {
                Object oldValue = this.getProperty<object>(o);
                // Equality uses Equals on the old value, so value types boxed to equal values
                // count as unchanged.
                if (oldValue == null && value == null || (oldValue != null && oldValue.Equals(value)))
                {
                    //nothing to change
                    return false;
                }
            }
            catch (Exception) { }

            // When the values differ, this always writes and returns true; exceptions thrown by
            // the setter are passed on.
            setProperty(o, value);
            return true;
        }

        public virtual bool isCalculated()
        {
            return false;
        }

        public virtual T getProperty<T>(Object _object_)
        {
            if (_object_ == null)
            {
                throw new Exception("Property " + getName() +
                       " of class " +
                       classInfo.getSimpleWrappedClassName() +
                       " cannot be accessed with null object");
            }

            if (getPropertyInfo().GetGetMethod() == null)
            {
                throw new Exception("Property " + getName() +
                        " of class " +
                        _object_.GetType() +
                        " is write-only");
            }

            object obj = getPropertyInfo().GetValue(_object_, null);
            // IConvertible targets go through Convert.ChangeType, so a stored int can be read as
            // long; a null value with a value-type T makes ChangeType throw.
            if (typeof(T).GetInterface("IConvertible") != null)
                return (T)Convert.ChangeType(obj, typeof(T));
            else
                return (T)obj;
        }

    public virtual bool canRead()
    {
        return getPropertyInfo().GetGetMethod() != null;
    }

    public virtual bool canWrite()
    {
        return getPropertyInfo().GetSetMethod() != null;
    }
        }
}
