using System;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// Static helpers that look through proxy types and create default collection instances.
    /// </summary>
    public class ReflectionUtil
    {
        /// Checks if a type is a proxy and returns the Class
        /// object for its base class.
        /// AOP-Proxies are sometimes detected in a bad way and are generally ignored.
        /// <param name="t">the type to check.</param>
        /// <returns> the base class if the type is a proxy, the type otherwise.</returns>
        public static Type getBaseClassIfProxy(Type t)
        {
            // DecoratorAopProxy - used by Castle.Core
            // ProxyType25aacfbc4d5345a48c5b53b4523ec260Type for Hibernate 
            string typeName = t.FullName;
            // Proxy detection works on type names alone, so a user type whose name contains
            // "Proxy" and starts with its base class's name is also unwrapped.
            if (typeName.StartsWith("DecoratorAopProxy"))
            {
                t = t.BaseType;
            }
            else if (typeName.Contains("ProxyType") && typeName.Contains("Hibernate"))
            {
                t = t.BaseType;
            }
            else if (typeName.Contains("Proxy"))
            {
                Type baseType = t.BaseType;
                // For other names containing "Proxy", the base class is only taken when the proxy
                // name starts with the base name, for example "OrderProxy" over "Order".
                if (t.Name.StartsWith(baseType.Name))
                {
                    t = baseType;
                }
            }
            return t;
        }


        public static String getSimpleName(Type clazz)
        {
            return getBaseClassIfProxy(clazz).Name;
        }


        public static Object InvokeCommandByReflection(Object obj, Object param, String cmdName)
        {
            if (obj != null && cmdName != null)
            {
                // GetMethod throws if the name is ambiguous among overloads, and returns null if
                // no public method has that name.
                System.Reflection.MethodInfo method = obj.GetType().GetMethod(cmdName);
                if (method.IsGenericMethodDefinition)
                {
                    // The method's own generic parameters are filled with the declaring type's
                    // generic arguments, so the counts must match.
                    method = method.MakeGenericMethod(obj.GetType().GetGenericArguments());
                }
                if (param != null)
                {
                    // A null param means the method is called with no arguments; a method that
                    // takes one argument cannot be given null this way.
                    return method.Invoke(obj, new Object[] { param });
                }
                else
                {
                    return method.Invoke(obj, null);
                }
            }

            return null;
        }

        public static Object CreateCollectionObjectFromInterface(Type type)
        {
            //interfaces are not overridable
            //thus, use a custom implementation if the given type is an interface/abstract class
            if (type.IsGenericType)
            {
                Type typeDef = type.GetGenericTypeDefinition();
                // Only IList<> is mapped to a concrete type; other generic interfaces reach
                // Activator and throw.
                if(typeof(IList<>).Equals(typeDef))
                {
                    return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
                }
                else
                {
                    return Activator.CreateInstance(type);
                }
            }
            

            //fallback, try to create it
            if (typeof(IList).Equals(type))
            {
                return new ArrayList();
            }
            else
            {
                return Activator.CreateInstance(type);
            }
            
        }

        public static bool isNumericType(Type clazz)
        {
            // Decimal, unsigned and sbyte types are not counted as numeric here.
            if (clazz.Equals(typeof(Double)) || clazz.Equals(typeof(Double?))
                || clazz.Equals(typeof(float)) || clazz.Equals(typeof(float?))
                || clazz.Equals(typeof(long)) || clazz.Equals(typeof(long?))
                || clazz.Equals(typeof(int)) || clazz.Equals(typeof(int?))
                || clazz.Equals(typeof(short)) || clazz.Equals(typeof(short?))
                || clazz.Equals(typeof(byte)) || clazz.Equals(typeof(byte?))
                )
            {
                return true;
            }

            return false;
        }

        public static bool isCollectionType(Type clazz)
        {
            // String implements IEnumerable, so a string property is reported as a collection type
            // and counts as MANY.
            if (typeof(IEnumerable).IsAssignableFrom(clazz))
            {
                return true;
            }
            return false;
        }
    }
}
