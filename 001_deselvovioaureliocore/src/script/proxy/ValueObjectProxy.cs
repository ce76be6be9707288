/*
 * Lets scripts use an arbitrary .NET object as a value. Property reads and writes, method lookups
 * and comparisons go through a ClassInfo that is fetched from ClassInfoCache on first use and kept
 * per proxy. Reads convert results to script values with ProxyUtil. Writes convert the script
 * value to the property's type, then either set it only when it differs or update relation ends,
 * and record the object as modified in the context. Equality and hashing follow the wrapped
 * object, so two proxies of the same object compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using log4net;

namespace de.selvovio.aurelio.core.script.proxy
{
	public class ValueObjectProxy : Value
	{
		
		public ValueObjectProxy(Object _object_, Location location) : base(location)
		{
			this._object_ = _object_;
			classInfo = null;
		}

		/// <summary>
		/// Properties take precedence over methods of the same name. A method name yields a
		/// function bound to this object. When no property or method matches, "new" in any letter
		/// case yields a FunctionNew for the object's class.
		/// </summary>
		public override Value getValue(String name, Context context)
		{
			PropertyInfo propertyInfo = getClassInfo().getPropertyInfo(name);
			if (propertyInfo == null)
			{
				var methodInfo = getClassInfo().getMethod(name);
				if (methodInfo != null)
				{
					return new ObjectMethodProxy(_object_, methodInfo);
				}
				else
				{
					if (name.Equals("new", StringComparison.OrdinalIgnoreCase))
					{
						return new FunctionNew(getClassInfo());
					}
					return new ValueInvalid("unknown property " + name);
				}
			}
			object value = getClassInfo().getProperty<object>(_object_, propertyInfo);
			return ProxyUtil.convertJavaObjectToValue(value);
		}

		public override Value setValue(String name, Value val, Context context)
		{
			PropertyInfo propInfo = getClassInfo().getPropertyInfo(name);
			if (propInfo == null)
			{
				return new ValueInvalid("unknown property " + name);
			}
			try
			{
				bool modified = false;
				// The value is first converted toward the property type. The casts below then pick
				// the typed setPropertyIfDifferent overload for each primitive type. A converted
				// value of the wrong type makes the cast throw, which is reported as ValueInvalid.
				Object o = ProxyUtil.convertValueToJavaObject(val, propInfo.getPropertyType());
				if (propInfo.getPropertyType().Equals(typeof(byte)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (byte) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(sbyte)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (sbyte) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(short)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (short) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(ushort)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (ushort) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(int)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (int) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(uint)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (uint) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(long)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (long) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(ulong)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (ulong) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(float)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (float) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(double)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (double) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(decimal)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (decimal) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(bool)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (bool) o);
				}
				else if (propInfo.getPropertyType().Equals(typeof(char)))
				{
					modified = propInfo.setPropertyIfDifferent(_object_, (char) o);
				}
				else if (propInfo.getRelationEnd() != null)
				{
                    var current = new ArrayList(propInfo.getRelationEnd().getReferencedObjects(_object_));
					// For a to-one relation with nothing linked, a non-null value is linked. With
					// one object linked and a different new value, the old link is removed and the
					// new one made, or the property is set to null when the new value is null.
					// Setting the same object again changes nothing.
					if (propInfo.getRelationEnd().getCardinality() == RelationInfo.Cardinality.ONE)
					{
						if (current.Count == 0 && o != null)
						{
							propInfo.getRelationEnd().performRelation(_object_, o);
							modified = true;
						}
						if (current.Count == 1)
						{
							Object old = CollectionUtil.getFirst(current);
							if (!old.Equals(o))
							{
								propInfo.getRelationEnd().deleteRelation(_object_, old);
								if (o == null)
								{
									propInfo.setProperty(_object_, null);
								}
								else
								{
									propInfo.getRelationEnd().performRelation(_object_, o);
								}
								modified = true;
							}
						}
					}
					else
					{
						// A to-many relation is rebuilt in full: every current link is removed,
						// then each element of a collection value, or a single non-null value, is
						// linked. A null value sets the property to null. This case is always
						// counted as modified.
						modified = true;
						foreach(Object old in current) 
						{
							propInfo.getRelationEnd().deleteRelation(_object_, old);
						}
						if (o is ICollection)
						{
							foreach(Object newObj in (ICollection) o)
							{
								propInfo.getRelationEnd().performRelation(_object_, newObj);
							}
						}
						else
						{
							if (o != null)
							{
								propInfo.getRelationEnd().performRelation(_object_, o);
							}
							else
							{
								propInfo.setProperty(_object_, null);
							}
						}
					}
				}
				else
				{
					modified = propInfo.setPropertyIfDifferent(_object_, o);
				}
				
				// Only changed objects are recorded, and only when a context is given.
				if (context != null)
				{
					if (modified)
						context.addModifiedObject(_object_);
				}
			}
			catch (Exception e)
			{
				return new ValueInvalid("setting property '" + name + "' failed (" + e + ")");
			}
			// The property is read back so the caller sees the value as the object stores it after
			// the setter ran.
			Value val2 = getValue(name, context);
			return val2;
		}

		public Object getObject()
		{
			return _object_;
		}

		/// <summary>
		/// Lazy, so the type lookup happens only when a member is first used.
		/// </summary>
		protected ClassInfo getClassInfo()
		{
			if (classInfo == null)
			{
				classInfo = ClassInfoCache.getClassInfo(_object_.GetType());
			}
			return classInfo;
		}

		/// <summary>
		/// For two proxies whose objects are both IComparable, relation codes 1 to 6 map on
		/// CompareTo to equal, not equal, greater or equal, less or equal, less and greater. The
		/// result is 1 for true and -1 for false, so 3 against 5 with code 5 gives 1. Unknown codes
		/// give -1, and a CompareTo that throws gives -99.
		/// </summary>
		public override int compare(Value v1, int relationType, Value v2)
		{
			if (v1 is ValueObjectProxy && v2 is ValueObjectProxy)
			{
				Object o1 = ((ValueObjectProxy) v1).getObject();
				Object o2 = ((ValueObjectProxy) v2).getObject();
				
				if (o1 is IComparable && o2 is IComparable)
				{
					IComparable comparable1 = (IComparable) o1;
					IComparable comparable2 = (IComparable) o2;
					try
					{
						int compareValue = comparable1.CompareTo(comparable2);
						bool answer = false;
						switch (relationType)
						{
							case 1: 
								answer = compareValue == 0; 
								break;
							case 2: 
								answer = !(compareValue == 0); 
								break;
							case 3: 
								answer = compareValue >= 0; 
								break;
							case 4: 
								answer = compareValue <= 0; 
								break;
							case 6: 
								answer = compareValue > 0; 
								break;
							case 5: 
								answer = compareValue < 0; 
								break;
						}
						return answer? 1: -1;
					}
					catch (System.Exception)
					{
						return -99;
					}
				}
				else
				{
					// Objects that are not comparable support only codes 1 and 2, through Equals.
					// Other codes go to the base comparison.
					if (relationType == 1)
					{
						if (!o1.Equals(o2))
						{
							return -1;
						}
						else
						{
							return 1;
						}
					}
					else if (relationType == 2)
					{
						if (!o1.Equals(o2))
						{
							return 1;
						}
						else
						{
							return -1;
						}
					}
					
					return base.compare(v1, relationType, v2);
				}
			}
			else
			{
				return base.compare(v1, relationType, v2);
			}
		}
		
		/// <summary>
		/// Produces text like ValueProxy(a=1, b=x) over all properties. A getter that throws shows
		/// the exception's text, and the look-ahead MoveNext decides whether a separator follows.
		/// </summary>
		public override String ToString()
		{
			Object answer = null;
			StringBuilder sb = new StringBuilder();
			sb.Append("ValueProxy(");
			var en = getClassInfo().getPropertyInfos().Values.GetEnumerator();
			bool hasNext = en.MoveNext();
			while(hasNext)
			{
				PropertyInfo pInfo = en.Current;
				hasNext = en.MoveNext();
				try
				{
					answer = getClassInfo().getProperty<object>(_object_, pInfo);
				}
				catch (System.Exception t)
				{
					answer = t;
				}
				
				sb.Append(pInfo.getName());
				sb.Append("=");
				sb.Append((answer != null?answer.ToString():"null"));
				
				if (hasNext)
					sb.Append(", ");
			}
			sb.Append(")");
			return sb.ToString();
		}
		
		/// <summary>
		/// If we are asked to evaluate as a non-graphical result, use the property marked as default
		/// (The best by-value representation of the object)
		/// If we are asked to evaluate at all, and there is no other interpretation, evaluate to the default value.
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="context"></param>
		/// <param name="preferredType"></param>
		/// <returns></returns>
		public override Value evaluate(Scope scope, Context context, Type preferredType)
		{
			// A preferred type selects the object's default property for that type. Without such a
			// property, evaluation falls to the base class.
			if (preferredType != null)
			{
				PropertyInfo pInfo = getClassInfo().getDefaultPropertyInfo(preferredType);
				if (pInfo != null)
				{
					object o = getClassInfo().getProperty<object>(_object_, pInfo);
					return ProxyUtil.convertJavaObjectToValue(o);
				}
			}
			return base.evaluate(scope, context, preferredType);
		}
		
		/// <summary>
		/// overriden to allow objecteditor (at least!) to take notice of the change
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !obj.GetType().Equals(this.GetType()))
				return false;
			return this._object_.Equals(((ValueObjectProxy)obj)._object_);
		}
		
		/// <summary>
		/// overriden because it is overriden in equals
		/// </summary>
		public override int GetHashCode()
		{
			// Falls back to the proxy's own hash only when no object is wrapped.
			if (_object_ == null)
				return base.GetHashCode();
			return _object_.GetHashCode();
		}


	    public Object Object
	    {
            get { return getObject(); }
	    }
        
		private Object _object_;

		private ClassInfo classInfo;
	}
}
