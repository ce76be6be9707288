using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace de.selvovio.aurelio.labM.client.UI.components
{
	/// <summary>
	/// Container class for loading a stylesheet from a XML file and applying all the
	/// styles defined in that file to concrete controls.
	/// </summary>
	[Serializable()]
	public class StyleSheet 
	{
		/// <summary>
		/// Reads the whole sheet with XmlSerializer. The reader is left open and stays owned by the
		/// caller.
		/// </summary>
		public static StyleSheet Load(StreamReader reader)
		{
			StyleSheet sheet = new StyleSheet();

            XmlSerializer serializer = new XmlSerializer(typeof(StyleSheet));
            
            sheet = (StyleSheet)serializer.Deserialize(reader);

			return sheet;
		}

		public static StyleSheet Load(String fileName)
		{
			StyleSheet sheet = null;
			StreamReader reader = new StreamReader(fileName);

			try
			{
				sheet = StyleSheet.Load(reader);
			}
			finally
			{
				// Runs even when deserialization throws, so the file handle is released and the
				// exception still reaches the caller.
				reader.Close();
			}

			return sheet;
		}

		private List<Style> styles = new List<Style>();
        
        public List<Style> Styles
        {
            get { return this.styles; }
            set { this.styles = value; }
        }

		/// <summary>
		/// Applies the style with the given logical name, as defined in this stylesheet,
		/// to a concrete control
		/// </summary>
		/// <param name="control">the Windows Forms control instance to be styled</param>
		/// <param name="styleName">the logical name of the style to be applied to the control</param>
		public void ApplyStyle(Control control, String styleName)
		{
			// An empty style name leaves the control unchanged. A null name throws here.
			if (! styleName.Equals(String.Empty))
			{
				Style style = GetStyle(styleName);

				if (style == null)
				{
					// A non-empty name that is not in the sheet is treated as an error and never
					// silently skipped.
					throw new Exception("style '" + styleName + "' not defined");
				}

				PropertySetter _setter = new PropertySetter();
				
				// Properties are applied in the order they appear in the style.
				foreach (Property property in style.Properties)
				{
					_setter.Set(styleName, control, property.Name, property.Value);
				}
			}
		}

		/// <summary>
		/// Helper method for determining the configuration data of a <code>Style</code>
		/// instance with a specific logical name
		/// </summary>
		/// <param name="styleName">the logical name of the style to look for</param>
		/// <returns>the apropriate <code>Style</code> instance or <code>NULL</code></returns>
		private Style GetStyle(String styleName)
		{
			// Case-sensitive linear search. The first style with a matching name wins, so later
			// duplicates are never used.
			foreach (Style style in styles)
			{
				if (style.Name == styleName)
				{
					return style;
				}
			}

			return null;
		}
	}
}
