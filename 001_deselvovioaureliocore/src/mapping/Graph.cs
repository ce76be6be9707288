/*
 * Holds a set of objects as nodes, the relations between them as edges, and a subset of marked
 * nodes. The collection constructor discovers edges by reflection: for each object it asks every
 * property that has a relation end for the objects it references, and records an edge to each one
 * that is itself a node. DefaultObjectReplacer reads a graph like this and builds a new one node
 * by node with addNode and markNode.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.mapping
{
    public class Graph
    {
        private readonly ISetCollection<Edge> edges = new LinkedHashSetCollection<Edge>();
        private readonly IList<object> nodes = new List<object>();
        private readonly IList<object> markedNodes = new List<object>();

        public Graph()
        {
        }

        public Graph(ICollection<object> objects)
        {
            // All nodes go in before any edge is added, because addEdge ignores edges whose ends
            // are not yet nodes; a reference to an object outside the collection therefore
            // produces no edge.
            foreach (object o in objects)
            {
                nodes.Add(o);
            }
            foreach (object o in objects)
            {
                addRelationsToEdgesList(o);
            }
        }

        public void addEdge(object fromNode, PropertyInfo propertyInfo, object toNode)
        {
            // Node membership uses List.Contains, which relies on the objects' Equals, while
            // containsEdge detects duplicate edges by reference.
            if (nodes.Contains(fromNode) && nodes.Contains(toNode) && !containsEdge(fromNode, propertyInfo, toNode))
            {
                edges.Add(new Edge(fromNode, propertyInfo, toNode));
            }
        }

        public bool containsEdge(object fromNode, PropertyInfo propertyInfo, object toNode)
        {
            foreach (Edge edge in edges)
            {
                if (edge.getNode() == fromNode && edge.getAdjacentNode() == toNode && edge.getPropertyInfo() == propertyInfo)
                {
                    return true;
                }
            }
            return false;
        }

        public void addNode(object node)
        {
            // No duplicate check here; callers such as DefaultObjectReplacer test containsNode
            // first.
            nodes.Add(node);
        }

        public void markNode(object node)
        {
            // Only nodes already in the graph can be marked, and each at most once.
            if (nodes.Contains(node) && !markedNodes.Contains(node))
            {
                markedNodes.Add(node);
            }
        }

        public bool isMarkedNode(object node)
        {
            return markedNodes.Contains(node);
        }

        public IList<object> getMarkedNodes()
        {
            return markedNodes;
        }

        private void addRelationsToEdgesList(object o)
        {
            ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());
            IDictionary<string, PropertyInfo> propertyInfos = classInfo.getPropertyInfos();
            foreach (PropertyInfo propertyInfo in propertyInfos.Values)
            {
                if (propertyInfo.getRelationEnd() != null)
                {
                    var incomingObjects = propertyInfo.getRelationEnd().getReferencedObjects(o);
                    foreach (object incoming in incomingObjects)
                    {
                        addEdge(o, propertyInfo, incoming);
                    }
                }
            }
        }

        public ISetCollection<Edge> getEdges()
        {
            return edges;
        }

        public IList<object> getNodes()
        {
            return nodes;
        }

        public bool containsNode(object node)
        {
            return nodes.Contains(node);
        }

        public ISetCollection<Edge> Edges
        {
            get
            {
                return this.getEdges();
            }
        }

        public IList<object> MarkedNodes
        {
            get
            {
                return this.getMarkedNodes();
            }
        }

        public IList<object> Nodes
        {
            get
            {
                return this.getNodes();
            }
        }
    }
}
