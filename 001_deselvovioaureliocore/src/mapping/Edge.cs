/*
 * An immutable directed link from node to adjacentNode through the property described by
 * PropertyInfo, as built by Graph from relation ends. Edge does not override Equals here, so Graph
 * detects duplicate edges itself by comparing the three parts by reference.
 */
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.mapping
{
    public class Edge
    {
        private object node;
        private PropertyInfo propertyInfo;
        private object adjacentNode;

        public Edge(object node, PropertyInfo propertyInfo, object adjacentNode)
        {
            this.node = node;
            this.propertyInfo = propertyInfo;
            this.adjacentNode = adjacentNode;
        }

        public object getNode()
        {
            return node;
        }

        public object getAdjacentNode()
        {
            return adjacentNode;
        }

        public PropertyInfo getPropertyInfo()
        {
            return propertyInfo;
        }

        public object AdjacentNode
        {
            get
            {
                return this.getAdjacentNode();
            }
        }

        public object Node
        {
            get
            {
                return this.getNode();
            }
        }
        public PropertyInfo PropertyInfo
        {
            get
            {
                return this.getPropertyInfo();
            }
        }
    }
}
