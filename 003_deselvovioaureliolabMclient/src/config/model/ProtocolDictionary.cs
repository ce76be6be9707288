/*
 * Keeps the loaded protocols and a flat list of all their models, both filled through Add. It
 * finds protocols by name and models by description, both regardless of case, and filters models
 * by kind prefix.
 */
using System.Collections.Generic;
using System.Linq;

namespace de.selvovio.aurelio.labM.client.config.model
{
	public class ProtocolDictionary
	{
		public List<Protocol> Protocols { get; private set; }
		public List<Model> Models { get; private set; }

		public ProtocolDictionary()
		{
			Protocols = new List<Protocol>();
			Models = new List<Model>();
		}

		public Protocol GetProtocolByName(string protocolName)
		{
			if(protocolName == null)
			{
				return null;
			}
			protocolName = protocolName.ToLowerInvariant();
			foreach(var protocol in Protocols)
			{
				// Every protocol Name must be non-null here; the first case-insensitive match
				// wins.
				if(protocol.Name.ToLowerInvariant().Equals(protocolName))
				{
					return protocol;
				}
			}
			return null;
		}

		public Model GetModelByName(string modelName, string protocolName)
		{
			if(modelName == null)
			{
				return null;
			}
			// Models are matched on Description, not on Name.
			modelName = modelName.ToLowerInvariant();
			foreach(var model in Models)
			{
				if(model.Description.ToLowerInvariant().Equals(modelName))
				{
					return model;
				}
			}
			// With no description match, falls back to the protocol's first model, or null if
			// that protocol has no models.
			var protocol = GetProtocolByName(protocolName);
			if(protocol != null)
			{
				return protocol.Models.FirstOrDefault();
			}
			return null;
		}

		public void Add(Protocol protocol)
		{
			// Only the protocol's models present at this moment are copied; adding the same
			// protocol twice duplicates entries in both lists.
			Protocols.Add(protocol);
			foreach(var model in protocol.Models)
			{
				Models.Add(model);
			}
		}

		public IList<Model> GetModelsByKind(string kind)
		{
			// Only the argument is lowered, so kind "Serial" matches a model Kind "serial-x" but
			// not "Serial-x"; a null kind throws.
			kind = kind.ToLowerInvariant();
			List<Model> res = new List<Model>();
			foreach(var model in Models)
			{
				if(model.Kind != null && model.Kind.StartsWith(kind))
				{
					res.Add(model);
				}
			}
			return res;
		}
	}
}
