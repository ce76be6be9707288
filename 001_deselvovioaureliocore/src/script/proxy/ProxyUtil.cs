/*
 * Converts values in both directions between the script's Value types and plain .NET objects, for
 * method arguments, results and property access in the proxy classes. convertValueToJavaObject
 * dispatches on the script value's class and then on the preferred target type, and recurses for
 * collection elements. convertJavaObjectToValue dispatches on the runtime type of the .NET object
 * and wraps collections and other objects in proxies that refer to them. mapJavaClassToValueClass
 * maps a .NET parameter type to the script value class used in function signatures.
 */
using de.selvovio.aurelio.core.script.datatypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.script.proxy
{
	public class ProxyUtil
	{
		/// <summary>
		/// preferredClass may be null, in which case each value takes its natural form: a number as
		/// double, text as string, a collection as ArrayList. Values that match no branch fall back
		/// to their ToString text, and so does a collection whose preferred type fits none of the
		/// collection kinds.
		/// </summary>
		public static Object convertValueToJavaObject(Value v, Type preferredClass)
		{
			// A target type that can hold the script value itself receives it unchanged. This
			// includes object and Value, so an untyped target gets the script value rather than a
			// converted one.
			if (preferredClass != null && preferredClass.IsAssignableFrom(v.GetType()))
			{
				return v;
			}
			
			if (v is ValueObjectProxy)
			{
				ValueObjectProxy vop = (ValueObjectProxy) v;
				return vop.getObject();
			}
			
			if (v is ValueNumeric)
			{
				// The casts truncate toward zero, so 3.7 becomes 3 for an int or long target. A
				// null or unlisted target type keeps the double.
				double d = ((ValueNumeric) v).getVal();
				if (preferredClass != null)
				{
					if (preferredClass.Equals(typeof(Double)) || preferredClass.Equals(typeof(System.Double)))
						return d;
					if (preferredClass.Equals(typeof(float)) || preferredClass.Equals(typeof(float?)))
						return (float) d;
					if (preferredClass.Equals(typeof(long)) || preferredClass.Equals(typeof(long?)))
						return (long) d;
					if (preferredClass.Equals(typeof(int)) || preferredClass.Equals(typeof(int?)))
						return Convert.ToInt32((int) d);
					if (preferredClass.Equals(typeof(byte)) || preferredClass.Equals(typeof(byte?)))
						return (byte) d;
					if (preferredClass.Equals(typeof(short)) || preferredClass.Equals(typeof(short?)))
						return (short) d;
					if (preferredClass.Equals(typeof(decimal)) || preferredClass.Equals(typeof(decimal?)))
						return new decimal(d);
					if (preferredClass.Equals(typeof(sbyte)) || preferredClass.Equals(typeof(sbyte?)))
						return (sbyte) d;
					if (preferredClass.Equals(typeof(ushort)) || preferredClass.Equals(typeof(ushort?)))
						return (ushort) d;
					if (preferredClass.Equals(typeof(uint)) || preferredClass.Equals(typeof(uint?)))
						return (uint) d;
					if (preferredClass.Equals(typeof(ulong)) || preferredClass.Equals(typeof(ulong?)))
						return (ulong) d;
				}
				return d;
			}
			
			if (v is ValueBoolean)
			{
				// A boolean is returned as bool whatever the preferred type is.
				return v.isTrue();
			}
			
			if (v is ValueString)
			{
				if (preferredClass != null)
				{
					if (typeof(String).IsAssignableFrom(preferredClass))
					{
						return ((ValueString) v).getVal();
					}
					
					if (preferredClass.Equals(typeof(DateTime)) || preferredClass.Equals(typeof(System.DateTime?)))
					{
						String str = ((ValueString) v).getVal();
						Value dateTimeValue = ValueDateTime.create(str, "");
						if (dateTimeValue is ValueDateTime)
						{
							return ((ValueDateTime) dateTimeValue).getVal();
						}
					}
					else if (preferredClass.Equals(typeof(char)) || preferredClass.Equals(typeof(char?)))
					{
						String str = ((ValueString) v).getVal();
						
						if (str != null && str.Length == 1)
						{
							return str[0];
						}
					}
					else if (isNumericType(preferredClass))
					{
						String str = ((ValueString) v).getVal();
						
						// Text goes through the script's own numeric parser and then back through
						// the numeric branch, so parsed text gets the same casting as a numeric
						// value. Text that fails to parse is returned as a string.
						Value numericValue = ValueNumeric.create(str, null);
						if (!(numericValue is ValueInvalid))
						{
							return convertValueToJavaObject(numericValue, preferredClass);
						}
						return str;
					}
					else if (preferredClass.Equals(typeof(bool)) || preferredClass.Equals(typeof(bool?)))
					{
						String str = ((ValueString) v).getVal();
						if (str != null)
						{
							if (str.Equals("true", StringComparison.OrdinalIgnoreCase))
							{
								return true;
							}
							else if (str.Equals("false", StringComparison.OrdinalIgnoreCase))
							{
								return false;
							}
						}
					}
					else if (typeof(byte[]).IsAssignableFrom(preferredClass))
					{
						String str = ((ValueString) v).getVal();
						// convertJavaObjectToValue also uses Encoding.Default to turn byte arrays
						// back into text, so both directions share one encoding.
						byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
						return bytes;
					}
					else if (preferredClass.IsClass)
					{
						String str = ((ValueString) v).getVal();
						Type constructorType = preferredClass;
						// Any other class target is built with its constructor that takes a single
						// string. A class without such a constructor makes Activator throw, and
						// the exception reaches the caller.
						return Activator.CreateInstance(constructorType, str);
					}
				}
				// Reached when no target-specific conversion applied, for example "yes" for a bool
				// target, "ab" for a char target, or text that ValueDateTime.create does not
				// accept. The text is then returned unchanged.
				return ((ValueString) v).getVal();
			}
			
			if (v is ValueDateTime)
			{
				if (preferredClass != null)
				{
					if (preferredClass.Equals(typeof(DateTime)) || preferredClass.Equals(typeof(DateTime?)))
					{
						return ((ValueDateTime) v).getVal();
					}
				}
				return ((ValueDateTime) v).getVal();
			}
			
			if (v is ValueCollection)
			{
				/* aurelio collection to dotnet conversion */
				
				ValueCollection vc = (ValueCollection) v;
				if (preferredClass == null)
				{
					// Without a target type the collection becomes an ArrayList, which takes the
					// IList branch with untyped elements.
					preferredClass = typeof(ArrayList);
				}
				
				// The collection instance comes from ReflectionUtil and is filled below according
				// to which collection interface the target type has.
				Object result = ReflectionUtil.CreateCollectionObjectFromInterface(preferredClass);
				Type elementPreferredClass = null;
				
				// Order matters: non-generic IList is checked first; its elements take the element
				// type of a generic list interface it also implements, if any other than object.
				if (typeof(IList).IsAssignableFrom(preferredClass))
				{
					/* IList handling */
					elementPreferredClass = null;
					Type genericListInterface = preferredClass.GetInterface("IList`1");
					if (genericListInterface != null && genericListInterface.GetGenericArguments()[0] != typeof(object))
					{
						elementPreferredClass = genericListInterface.GetGenericArguments()[0];
					}
					IList list = (IList) result;
					foreach (ValueCollectionItem aurelioItem in vc)
					{
						Object item = convertValueToJavaObject(aurelioItem.getValue(), elementPreferredClass);
						list.Add(item);
					}
					return result;
				}
				else if (preferredClass.IsGenericType && typeof(IList<>).IsAssignableFrom(preferredClass.GetGenericTypeDefinition()))
				{
					/* IList<> handling */
					elementPreferredClass = preferredClass.GetGenericArguments()[0];
					foreach (ValueCollectionItem aurelioItem in vc)
					{
						Object item = convertValueToJavaObject(aurelioItem.getValue(), elementPreferredClass);
						CollectionUtil.addElement((ICollection) result, item);
					}
					return result;
				}
				else if (typeof(ISetCollection).IsAssignableFrom(preferredClass))
				{
					/* ISetCollection handling */
					if (preferredClass.IsGenericType)
					{
						elementPreferredClass = preferredClass.GetGenericArguments()[0];
					}
					
					ISetCollection set = (ISetCollection) result;
					
					foreach (ValueCollectionItem aurelioItem in vc)
					{
						Object item = convertValueToJavaObject(aurelioItem.getValue(), elementPreferredClass);
						set.Add(item);
					}
					return result;
				}
				else if (typeof(IDictionary).IsAssignableFrom(preferredClass))
				{
					/* Dictionary handling */
					if (preferredClass.IsGenericType)
					{
						// For a generic dictionary the second type argument, the value type,
						// guides element conversion. Keys are taken from the items as they are,
						// without conversion.
						elementPreferredClass = preferredClass.GetGenericArguments()[1];
					}
					
					IDictionary dictionary = (IDictionary) result;
					
					foreach (ValueCollectionItem aurelioItem in vc)
					{
						Object item = convertValueToJavaObject(aurelioItem.getValue(), elementPreferredClass);
						Object key = aurelioItem.getKey();
						dictionary.Add(key, item);
					}
					return result;
				}
			}
			else if (v is ValueNull)
			{
				return null;
			}
			
			// fallback - use toString()
			return v.ToString();
		}

	    /// <summary>
	    /// Lists the plain and nullable numeric types for which text is parsed as a number before
	    /// it is converted.
	    /// </summary>
	    private static bool isNumericType(Type preferredClass)
		{
			if (preferredClass.Equals(typeof(float)) || preferredClass.Equals(typeof(float?)))
				return true;
			if (preferredClass.Equals(typeof(decimal)) || preferredClass.Equals(typeof(decimal?)))
				return true;
			if (preferredClass.Equals(typeof(double)) || preferredClass.Equals(typeof(double?)))
				return true;
			if (preferredClass.Equals(typeof(byte)) || preferredClass.Equals(typeof(byte?)))
				return true;
			if (preferredClass.Equals(typeof(sbyte)) || preferredClass.Equals(typeof(sbyte?)))
				return true;
			if (preferredClass.Equals(typeof(short)) || preferredClass.Equals(typeof(short?)))
				return true;
			if (preferredClass.Equals(typeof(ushort)) || preferredClass.Equals(typeof(ushort?)))
				return true;
			if (preferredClass.Equals(typeof(int)) || preferredClass.Equals(typeof(int?)))
				return true;
			if (preferredClass.Equals(typeof(uint)) || preferredClass.Equals(typeof(uint?)))
				return true;
			if (preferredClass.Equals(typeof(long)) || preferredClass.Equals(typeof(long?)))
				return true;
			if (preferredClass.Equals(typeof(ulong)) || preferredClass.Equals(typeof(ulong?)))
				return true;
			return false;
		}

		/// <summary>
		/// The checks run in order. byte[] is turned into text before the ICollection test could
		/// treat it as a collection of bytes.
		/// </summary>
		public static Value convertJavaObjectToValue(Object o)
		{
			// Aurelio-Objekte direkt durchreichen:
			if (o == null)
			{
				return new ValueNull();
			}
			
			if (o is Value)
			{
				return (Value) o;
			}
			
			if (o is String)
			{
				String str = (String) o;
				return new ValueString(str);
			}
			
			if (o is char)
			{
				// A char becomes one-character text, the reverse of the one-character rule for
				// char targets.
				String str = o.ToString();
				return new ValueString(str);
			}
			
			if (o is bool)
			{
				return new ValueBoolean((Boolean) o);
			}
			
			
			if (o is DateTime)
			{
				return new ValueDateTime((DateTime) o);
			}
			
			if (o is byte[])
			{
				byte[] bytes = (byte[]) o;
				String str = StringUtil.getString(bytes, System.Text.Encoding.Default);
				return new ValueString(str);
			}
			
			if (o is byte)
			{
				return new ValueNumeric((byte) o);
			}
			
			if (o is sbyte)
			{
				return new ValueNumeric((sbyte) o);
			}
			
			if (o is short)
			{
				return new ValueNumeric((short) o);
			}
			
			if (o is ushort)
			{
				return new ValueNumeric((ushort) o);
			}
			
			if (o is int)
			{
				return new ValueNumeric((int) o);
			}
			
			if (o is uint)
			{
				return new ValueNumeric((uint) o);
			}
			
			if (o is long)
			{
				return new ValueNumeric((long) o);
			}
			
			if (o is ulong)
			{
				return new ValueNumeric((ulong)o);
			}
			
			if (o is float)
			{
				return new ValueNumeric((float) o);
			}
			
			if (o is decimal)
			{
				// Decimal is narrowed to double, so digits beyond double precision are lost.
				return new ValueNumeric((double)(decimal) o);
			}
			
			if (o is double)
			{
				return new ValueNumeric((double) o);
			}
			
			if (o is ICollection)
			{
				Type coll_type = o.GetType();
				Type genericType = null;
				Value v = null;
				
				//get generic type of collection
				if (coll_type.IsGenericType)
				{
					// For example a List<int> gives a ValueCollectionProxy<int>, which converts
					// elements only as they are read.
					genericType =  coll_type.GetGenericArguments()[0];
				}
				else
				{
					//use object type as default for collection without specified type
					genericType = typeof(System.Object);
				}
				
				//create ValueCollectionProxy with the corresponding generic type
				Type proxyType = typeof(ValueCollectionProxy<>).MakeGenericType(genericType);
				// The proxy keeps the collection itself, so changes made through either side are
				// seen by the other.
				v = (Value) Activator.CreateInstance(proxyType, o);
				return v;
			}

			// Any other object is wrapped with no source location, which gives scripts access to
			// its properties and methods.
			return new ValueObjectProxy(o, null);
		}
		
		/// <summary>
		/// Used for function signatures. string is tested first, so it maps to ValueString before
		/// the later tests run, and anything that is not string, numeric, a collection or bool maps
		/// to the base Value class.
		/// </summary>
		public static Type mapJavaClassToValueClass(Type c)
		{
			// erkennt instanzen, die von den entsprechenden Value-Klassen abgeleitet sind.
			// und leitet auch zusammengehörige Klassen ab, z.B. alle Integer
			
			if (c.Equals(typeof(string)))
			{
				return typeof(ValueString);
			}
			
			if (ReflectionUtil.isNumericType(c))
			{
				return typeof(ValueNumeric);
			}
			if (ReflectionUtil.isCollectionType(c))
			{
				return typeof(ValueCollection);
			}
			if (c.Equals(typeof(bool)) || c.Equals(typeof(bool?)))
			{
				return typeof(ValueBoolean);
			}
			// Wenn keine Bedingung sonst greift: Object
			return typeof(Value);
		}
	}
}
