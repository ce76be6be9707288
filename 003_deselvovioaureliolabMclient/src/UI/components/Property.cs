using System.Xml.Serialization;

namespace de.selvovio.aurelio.labM.client.UI.components
{
	/// <summary>
	/// Container class holding configuration data for a single instance property
	/// </summary>
	[System.Serializable()]
	public class Property 
	{
		/// <summary>
		/// Both values come from XML attributes spelled exactly "Name" and "Value". Differently
		/// cased attributes in the stylesheet file are not read.
		/// </summary>
		private string name;
		private string value;

        /// <summary>
        /// The name of the Control instance property
        /// </summary>
        [XmlAttribute("Name")]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// The default value of the Control instance property
        /// </summary>
        [XmlAttribute("Value")]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
	}
}
