using System.Collections.Generic;
using System.Xml.Serialization;

namespace de.selvovio.aurelio.labM.client.UI.components
{
	/// <summary>
	/// Container class holding the properties of one logical style of a stylesheet, e.g.
	/// &lt;Style Name="mainLabel"&gt;&lt;Properties&gt;&lt;Property Name="ForeColor" Value="Navy"/&gt;&lt;/Properties&gt;&lt;/Style&gt;
	/// </summary>
	[System.Serializable()]
	public class Style
	{
		private string name;
		private List<Property> properties = new List<Property>();

		/// <summary>
		/// The logical name controls refer to in StyleSheetManager.SetStyle
		/// </summary>
		[XmlAttribute("Name")]
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The control properties this style sets, in the order they are applied
		/// </summary>
		public List<Property> Properties
		{
			get { return this.properties; }
			set { this.properties = value; }
		}
	}
}
