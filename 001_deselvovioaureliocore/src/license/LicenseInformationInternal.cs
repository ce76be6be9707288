using System.Xml.Serialization;

namespace de.selvovio.aurelio.core.license
{
	/// <summary>
	/// Internal utility class to hold license information in xml file.
	/// Do not edit!
	/// </summary>
	[XmlRoot("LicenseInformation")]
	public class LicenseInformationInternal
	{
        internal const string LICENSE_PATH = "etc\\license.xml";

        /// <summary>
		/// License serial number. 
		/// </summary>
		[XmlElement("SN")]
		public string SN { get { return _sn; } set { _sn = value; } }
        /// <summary>
        /// Local machine number.
        /// </summary>
		[XmlElement("LMN")]
		public string Lmn { get { return _lmn; } set { _lmn = value; } }

        private string _sn = "";
        private string _lmn = "";
    }
}
