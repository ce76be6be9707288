/*
 * Lets a class declare named protocol parameters, each with default value, description and
 * visibility text; several may sit on one class.
 */
namespace de.selvovio.aurelio.core.connectivity
{
	using System;
	
	/// <summary> ProtocolParameterAttribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public class ProtocolParameterAttribute:Attribute
	{
		public String Name { get; set; }
		public String DefaultValue { get; set; }
		public String Description { get; set; }
        public String Visibility { get; set; }
        
	}
}
