using System.Collections.Generic;

namespace de.selvovio.aurelio.labM.client.config.model
{
	/// <summary>
	/// A named group of connections, as in the connectiongroup element of the startup file.
	/// </summary>
	public class ConnectionGroup
	{
		public ConnectionGroup(string name)
		{
			Name = name;
			Connections = new List<Connection>();
		}

		public string Name { get; private set; }

		/// <summary>
		/// The group's name tells its kind: the group named "host" holds the host connections.
		/// </summary>
		public string Kind
		{
			get { return Name; }
		}

		public List<Connection> Connections { get; private set; }
	}
}
