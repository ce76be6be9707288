/*
 * Holds the details of one connection: its ID, group name, name, sender ID and a string-to-string
 * metadata map. All of them are set once by the constructor and have no setters. Each value can be
 * read through a Java-style getter or through a read-only property that calls that getter.
 */
using System.Collections.Generic;

namespace de.selvovio.aurelio.core
{
    public class ConnectionInfo
    {
        private string connectionID;
        private string name;
        private string senderID;
        private string groupName;
        private IDictionary<string, string> metadata;

        /// <summary>
        /// The parameters come in a different order from the fields (ID, group, name, sender,
        /// metadata), so check call sites when adding one. No argument is checked, so any value may
        /// be null.
        /// </summary>
        public ConnectionInfo(string connectionID, string groupName, string name, string senderID, IDictionary<string, string> metadata)
        {
            this.groupName = groupName;
            this.name = name;
            this.senderID = senderID;
            this.metadata = metadata;
            this.connectionID = connectionID;
        }

        public string getName()
        {
            return name;
        }

        public string getSenderID()
        {
            return senderID;
        }

        public string getGroupName()
        {
            return groupName;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so a caller who changes it changes it for every
        /// holder of this object.
        /// </summary>
        public IDictionary<string, string> getMetadata()
        {
            return metadata;
        }

        public string getConnectionID()
        {
            return connectionID;
        }

        #region Property access
        public string ConnectionID
        {
            get { return getConnectionID(); }
        }

        public string GroupName
        {
            get { return getGroupName(); }
        }

        public IDictionary<string, string> Metadata
        {
            get { return getMetadata(); }
        }

        public string Name
        {
            get { return getName(); }
        }

        public string SenderID
        {
            get { return getSenderID(); }
        }
        #endregion 

    }
}
