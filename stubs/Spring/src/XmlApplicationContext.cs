// Stand-in for Spring.NET's Spring.Context.Support.XmlApplicationContext (Spring.NET is not served by
// NuGet). Own code written from its callers: it reads the object definitions that the backend's
// etc/spring.xml uses (objects/object with id, type and init-method; property with value or
// ref="id", a nested object, a list of value, ref object="id" or nested object, a dictionary of
// entry key/value), creates every top-level object by reflection, sets the properties (converting
// values to the property types and filling list properties), and calls the init-method once the
// properties are set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Spring.Context.Support
{
    public class XmlApplicationContext : IApplicationContext
    {
        private readonly IDictionary<string, XmlElement> definitions = new Dictionary<string, XmlElement>();
        private readonly IDictionary<string, object> singletons = new Dictionary<string, object>();
        private readonly List<object> creationOrder = new List<object>();

        public XmlApplicationContext(string location)
        {
            XmlDocument document = new XmlDocument();
            document.Load(location);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node is XmlElement element && element.LocalName == "object")
                {
                    definitions[element.GetAttribute("id")] = element;
                }
            }
            // Top-level objects are singletons, created when the context starts, in file order.
            foreach (string id in definitions.Keys)
            {
                GetObject(id);
            }
        }

        public object GetObject(string name)
        {
            object instance;
            if (singletons.TryGetValue(name, out instance))
            {
                return instance;
            }
            XmlElement definition;
            if (!definitions.TryGetValue(name, out definition))
            {
                throw new ArgumentException("No object named '" + name + "' is defined");
            }
            instance = CreateObject(definition);
            singletons[name] = instance;
            creationOrder.Add(instance);
            return instance;
        }

        private object CreateObject(XmlElement definition)
        {
            Type type = ResolveType(definition.GetAttribute("type"));
            object instance = Activator.CreateInstance(type, true);
            foreach (XmlElement property in ChildElements(definition, "property"))
            {
                string propertyName = property.GetAttribute("name");
                PropertyInfo propertyInfo = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
                    ?? type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propertyInfo == null || !propertyInfo.CanWrite)
                {
                    throw new InvalidOperationException("Type " + type.FullName + " has no writable property '" + propertyName + "'");
                }
                propertyInfo.SetValue(instance, PropertyValue(property, propertyInfo.PropertyType), null);
            }
            string initMethod = definition.GetAttribute("init-method");
            if (initMethod.Length > 0)
            {
                MethodInfo method = type.GetMethod(initMethod, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    throw new InvalidOperationException("Type " + type.FullName + " has no method '" + initMethod + "()'");
                }
                method.Invoke(instance, null);
            }
            return instance;
        }

        private object PropertyValue(XmlElement property, Type targetType)
        {
            if (property.HasAttribute("value"))
            {
                return Convert(property.GetAttribute("value"), targetType);
            }
            if (property.HasAttribute("ref"))
            {
                return GetObject(property.GetAttribute("ref"));
            }
            foreach (XmlNode node in property.ChildNodes)
            {
                if (node is XmlElement element)
                {
                    return ElementValue(element, targetType);
                }
            }
            throw new InvalidOperationException("Property '" + property.GetAttribute("name") + "' has no value");
        }

        private object ElementValue(XmlElement element, Type targetType)
        {
            switch (element.LocalName)
            {
                case "value":
                    return Convert(element.InnerText, targetType);
                case "ref":
                    return GetObject(element.GetAttribute("object"));
                case "object":
                    return CreateObject(element);
                case "list":
                    return MakeList(element, targetType);
                case "dictionary":
                    return MakeDictionary(element, targetType);
                default:
                    throw new InvalidOperationException("Unknown element <" + element.LocalName + ">");
            }
        }

        /// <summary>
        /// A list property gets a List of the property's element type (or the property's own
        /// type when it is a concrete list class) holding the converted items.
        /// </summary>
        private object MakeList(XmlElement listElement, Type targetType)
        {
            Type itemType = typeof(object);
            Type listType = typeof(ArrayList);
            if (targetType.IsGenericType)
            {
                itemType = targetType.GetGenericArguments()[0];
                listType = targetType.IsInterface ? typeof(List<>).MakeGenericType(itemType) : targetType;
            }
            else if (!targetType.IsInterface && typeof(IList).IsAssignableFrom(targetType))
            {
                listType = targetType;
            }
            IList list = (IList)Activator.CreateInstance(listType);
            foreach (XmlNode node in listElement.ChildNodes)
            {
                if (node is XmlElement element)
                {
                    list.Add(ElementValue(element, itemType));
                }
            }
            return list;
        }

        /// <summary>
        /// A dictionary property (e.g. ConditionalMessageProcessorFactory.Conditions) gets a
        /// Dictionary of the property's key and value types from entry key="..." value="...".
        /// </summary>
        private object MakeDictionary(XmlElement dictionaryElement, Type targetType)
        {
            Type[] types = targetType.IsGenericType ? targetType.GetGenericArguments() : new[] { typeof(object), typeof(object) };
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(types));
            foreach (XmlNode node in dictionaryElement.ChildNodes)
            {
                if (node is XmlElement entry && entry.LocalName == "entry")
                {
                    dictionary[Convert(entry.GetAttribute("key"), types[0])] = PropertyValue(entry, types[1]);
                }
            }
            return dictionary;
        }

        private static object Convert(string text, Type targetType)
        {
            if (targetType.IsAssignableFrom(typeof(string)))
            {
                return text;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(targetType);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + targetType.FullName);
        }

        /// <summary>
        /// "Namespace.Type, Assembly": looked up by the runtime, and else in the assemblies already
        /// loaded (an exe is not always found by its assembly name).
        /// </summary>
        private static Type ResolveType(string typeName)
        {
            Type type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }
            string[] parts = typeName.Split(new[] { ',' }, 2);
            string assemblyName = parts.Length > 1 ? parts[1].Trim() : null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assemblyName == null || assembly.GetName().Name == assemblyName)
                {
                    type = assembly.GetType(parts[0].Trim(), false);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new TypeLoadException("Cannot resolve type '" + typeName + "'");
        }

        private static IEnumerable<XmlElement> ChildElements(XmlElement parent, string localName)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement element && element.LocalName == localName)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Disposes the singletons that are disposable, in the reverse order of their creation.
        /// </summary>
        public void Dispose()
        {
            for (int i = creationOrder.Count - 1; i >= 0; i--)
            {
                (creationOrder[i] as IDisposable)?.Dispose();
            }
            creationOrder.Clear();
            singletons.Clear();
        }
    }
}
