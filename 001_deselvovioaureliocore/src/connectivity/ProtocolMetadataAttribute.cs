/*
 * Lets a class be tagged with free-text protocol metadata; AllowMultiple means one class may carry
 * several such entries.
 */
namespace de.selvovio.aurelio.core.connectivity
{
	using System;

	/// <summary> ProtocolMetadataAttribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public class ProtocolMetadataAttribute:Attribute
	{
        public String Vendor { get; set; }
        public String Name { get; set; }
        public String Mode { get; set; }
        public string Kind { get; set; }
        
    }
}
