using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace de.selvovio.aurelio.labM.client.UI.components
{
	/// <summary>
	/// Sets a property of a control from its text form, as written in a stylesheet.
	/// </summary>
	public class PropertySetter
	{
		/// <summary>
		/// Converts the value with the property type's TypeConverter, using the invariant culture,
		/// so "DarkOrange" sets a Color, "5, 5, 5, 5" a Padding and "Arial, 10pt, style=Bold" a
		/// Font. An unknown or read-only property, or a value that does not convert, throws with
		/// the style's name in the message.
		/// </summary>
		public void Set(string styleName, Control control, string propertyName, string value)
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(control)[propertyName];
			if (property == null || property.IsReadOnly)
			{
				throw new Exception("style '" + styleName + "': " + control.GetType().Name + " has no writable property '" + propertyName + "'");
			}

			object converted;
			try
			{
				converted = property.Converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
			}
			catch (Exception e)
			{
				throw new Exception("style '" + styleName + "': value '" + value + "' does not fit property '" + propertyName + "'", e);
			}
			property.SetValue(control, converted);
		}
	}
}
