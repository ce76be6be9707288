/*
 * Orders objects by the value of a named property read through ClassInfo, putting nulls first both
 * for the objects and for their property values. Strings compare case-insensitively by default,
 * other IComparable values use their own CompareTo, and values of other types compare as equal. A
 * property that cannot be read is treated as null.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace de.selvovio.aurelio.core.util.reflection {
	public class PropertyComparator : IComparer<Object> {

		#region Log4NET
		static readonly ILog logger = LogManager.GetLogger(typeof(PropertyComparator));
		#endregion

		private Boolean ignoreCase;
		private String propertyName;
		public PropertyComparator(String propertyName) {
			this.propertyName = propertyName;
			this.ignoreCase = true;
		}
		public PropertyComparator(String propertyName, Boolean ignoreCase) {
			this.propertyName = propertyName;
			this.ignoreCase = ignoreCase;
		}
		#region IComparer Members
		public int Compare(Object arg0, Object arg1) {
			if (arg0 == null && arg1 == null) {
				return (0);
			} else if (arg0 == null) {
				return (-1);
			} else if (arg1 == null) {
				return (+1);
			}
			// Both objects are read with the class description of arg0's type.
			ClassInfo classInfo = ClassInfoCache.getClassInfo(arg0.GetType());
			Object arg0Value = safeGetValue(classInfo, arg0, propertyName);
			Object arg1Value = safeGetValue(classInfo, arg1, propertyName);
			if (arg0Value == null && arg1Value == null) {
				return (0);
			} else if (arg0Value == null) {
				return (-1);
			} else if (arg1Value == null) {
				return (+1);
			}
			if (arg0Value is String && arg1Value is String) {
				String val0 = (String) arg0Value;
				String val1 = (String) arg1Value;
				if (ignoreCase) {
					// Case-insensitive comparison, so e.g. "apple" and "Apple" compare as 0.
					return String.Compare(val0, val1, true);
				} else {
					return val0.CompareTo(val1);
				}
			}
			if (arg0Value is IComparable) {
				// Falls vergleichbar
				return ((IComparable) arg0Value).CompareTo(arg1Value);
			}
			return 0;
		}
		#endregion
		
		/// <summary>
		/// Any exception from the property read is logged at debug level and swallowed, so a
		/// missing property sorts as a null value instead of failing the sort.
		/// </summary>
		private Object safeGetValue(ClassInfo classInfo, Object _object_, String propertyName) {
			try {
				return classInfo.getProperty<Object>(_object_, propertyName);
			} catch (Exception e) {
				logger.Debug("Error getting property " + propertyName + " from object of class " +
					classInfo.getSimpleWrappedClassName() + ": ", e);
				// Falls Property nicht erreichbar
			}
			return null;
		}
	}
}
