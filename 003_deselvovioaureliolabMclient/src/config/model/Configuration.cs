/*
 * Holds the configuration's connection groups and finds the first connection, across all groups,
 * whose sender number matches regardless of case.
 */
using System.Collections.Generic;

namespace de.selvovio.aurelio.labM.client.config.model
{
	public class Configuration
	{
		public List<ConnectionGroup> ConnectionGroups;

		public Configuration()
		{
			ConnectionGroups = new List<ConnectionGroup>();
		}

		public object GetConnectionBySenderNo(string senderId)
		{
			foreach(var cg in ConnectionGroups)
			{
				foreach(var conn in cg.Connections)
				{
					// senderId must not be null, since Equals is called on it; the first match in
					// group order, then list order, is returned.
					if(senderId.Equals(conn.SenderNo, System.StringComparison.InvariantCultureIgnoreCase))
						return conn;
				}
			}
			return null;
		}
	}
}
