/*
 * Loads an assembly from a file and turns each type assignable to BaseConnection into a Protocol
 * built from that type's attributes. It adds one Model per ProtocolMetadataAttribute and one
 * ProtocolParameter per ProtocolParameterAttribute. Every protocol is named after the file, so
 * several connection types in one assembly yield protocols with the same name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.labM.client.config.model;

namespace de.selvovio.aurelio.labM.client.config.util
{
	class AssemblyProtocolImporter
	{
		public static List<Protocol> import(string fileName)
		{
			var protocols = new List<Protocol>();

			var assemblyInfo = Assembly.LoadFrom(fileName);
			foreach(var type in assemblyInfo.GetTypes())
			{
				// BaseConnection itself and abstract subclasses also pass this check.
				if(typeof(BaseConnection).IsAssignableFrom(type))
				{
					var metaData = (ProtocolMetadataAttribute[])type.GetCustomAttributes(typeof(ProtocolMetadataAttribute), true);
					// GetCustomAttributes returns an empty array rather than null, so a type
					// without metadata still yields a protocol with no models.
					if(metaData != null)
					{
						var protocol = new Protocol();
						protocol.Name = new FileInfo(fileName).Name;
						protocol.Description = protocol.Name;
						foreach(var metaD in metaData)
						{
							var model = new Model() { 
								Kind = metaD.Kind, 
								Mode = metaD.Mode,
								Name = metaD.Name,
								Protocol = protocol 
							};
							protocol.Models.Add(model);
							// Vendor is overwritten for each attribute, so the last one wins.
							protocol.Vendor = metaD.Vendor;
						}

						var paramData = (ProtocolParameterAttribute[])type.GetCustomAttributes(typeof(ProtocolParameterAttribute), true);
						foreach(var par in paramData)
						{
							// Only a case-insensitive "public" gives PUBLIC; "private", null or
							// any other value stays PRIVATE.
							ProtocolParameterVisibility visib = ProtocolParameterVisibility.PRIVATE;
							if ("private".Equals(par.Visibility, StringComparison.InvariantCultureIgnoreCase))
								visib = ProtocolParameterVisibility.PRIVATE;
							if ("public".Equals(par.Visibility, StringComparison.InvariantCultureIgnoreCase))
								visib = ProtocolParameterVisibility.PUBLIC;
							var parameter = new ProtocolParameter(par.Name, par.DefaultValue, par.Description, visib);
							protocol.Parameters.Add(parameter);
						}
						protocols.Add(protocol);
					}
				}
			}
			return protocols;
		}
	}
}
