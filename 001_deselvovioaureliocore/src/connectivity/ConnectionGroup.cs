using System;
using System.Collections.Generic;


using log4net;
using log4net.Config;
using de.selvovio.aurelio.core.connectivity;

namespace de.selvovio.aurelio.core.connectivity
{
    /// <summary>
    /// A ConnectionGroup is used to group up the connections by name.
    /// </summary>
    public class ConnectionGroup
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(ConnectionGroup));
	
	
        private string name;
        private readonly IList<BaseConnection> connections = new List<BaseConnection>();

        /// <summary>
        /// Create a new group with the given name.
        /// </summary>
        /// <param name="name">the name of the connection group</param>
        public ConnectionGroup(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Add a connection to the connection list of the group.
        /// </summary>
        /// <param name="connection">the connection to add</param>
        /// <returns>true if the connection is added, false if the connection was already in the group</returns>
        public bool addConnection(BaseConnection connection)
        {
            // Contains uses BaseConnection equality, so a connection equal to one already held is
            // refused and the list never holds duplicates.
            if (connections.Contains(connection))
            {
                return false;
            }
            connections.Add(connection);
            return true;
        }

        /// <summary>
        /// Retrieve the name of this group.
        /// </summary>
        /// <returns>the name of the group</returns>
        public string getName()
        {
            return name;
        }

        /// <summary>
        /// Return the list of connections contained by the connection group.
        /// </summary>
        /// <returns>the connection list of the group</returns>
        public IList<BaseConnection> getConnections()
        {
            // The live list is returned, not a copy, so a caller adding to it bypasses the
            // duplicate check in addConnection.
            return connections;
        }

        /// <summary>
        /// This method is called by the connection manager to start all the connections
        /// of this group.
        /// </summary>
        public void startConnections()
        {
            logger.Info("Starting connection group " + name);
            // Connections start in the order they were added; if one startConnection throws, the
            // later ones in the list are not started.
            foreach (BaseConnection bc in connections)
            {
                bc.startConnection();
            }
        }

        /// <summary>
        /// This method is called by the connection manager to stop all the connections
        /// of this group.
        /// </summary>
        public void stopConnections()
        {
            logger.Info("Stopping connection group " + name);
            // Stopping uses the same order as starting, and an exception from one connection
            // leaves the rest of the list running.
            foreach (BaseConnection bc in connections)
            {
                bc.stopConnection();
            }
        }

        /// <summary>
        /// The connection group is equal when the names are equal.
        /// </summary>
        /// <param name="obj">the connection group to compare to</param>
        /// <returns>true if the connection groups are equal, false otherwise</returns>
        public override bool Equals(object obj) {
            // Equality depends only on the name, so two groups with different connections but the
            // same name compare equal.
            if (obj == null || !(obj is ConnectionGroup)) {
    		    return false;
    	    }
            ConnectionGroup connectionGroup = (ConnectionGroup) obj;
            // A group built with a null name throws here and in GetHashCode.
            return name.Equals(connectionGroup.getName());
        }
    
        public override int GetHashCode() {
            // Kept consistent with Equals so that groups with the same name land in the same hash
            // bucket.
            return name.GetHashCode();
        }

        public IList<BaseConnection> Connections
        {
            get { return getConnections(); }
        }

        public string Name
        {
            get { return getName(); }
        }
    }
}
