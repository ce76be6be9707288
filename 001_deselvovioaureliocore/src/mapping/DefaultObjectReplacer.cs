/*
 * Turns a graph of in-memory objects into a graph of the matching existing objects found by the
 * ObjectResolver. resolveNodes first maps each node to its resolved counterpart.
 * replaceExistingObjects then walks every edge, moves the relation onto the resolved ends where
 * the resolver asks for it, copies each in-memory object's properties onto its counterpart, and
 * adds the counterpart to the output graph with its mark. Nodes without edges are handled last.
 * The MetaDataPolicy adjusts the state of each counterpart that receives copied properties.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core.mapping
{
    public class DefaultObjectReplacer : ObjectReplacer<Graph>
    {
        private MetaDataPolicy metaDataPolicy = new DefaultMetaDataPolicy();
        /// <summary>
        /// Used both to find existing objects and to decide relation changes, so it should be set
        /// before replaceExistingObjects runs.
        /// </summary>
        private ObjectResolver objectResolver;

        public Graph replaceExistingObjects(Graph inputGraph, WorkflowContext workflowContext)
        {
            Graph outputGraph = new Graph();
            // resolve existing objects and put them into a map
            IDictionary<object, object> map = resolveNodes(inputGraph, workflowContext);
            var edges = inputGraph.getEdges();
            // Working copy of the node list. Nodes met on an edge are removed from it, so what
            // remains afterwards are the nodes that have no edges.
            IList<object> nodes = new List<object>(inputGraph.getNodes());
            // replace edges
            foreach (Edge edge in edges)
            {
                object node = edge.getNode();
                object adjacentNode = edge.getAdjacentNode();
                PropertyInfo propertyInfo = edge.getPropertyInfo();
                object newNode;
                map.TryGetValue(node, out newNode);
                object newAdjacentNode;
                map.TryGetValue(adjacentNode, out newAdjacentNode);
                bool delete = shouldChangeRelation(node, newNode, adjacentNode, newAdjacentNode, workflowContext);
                // When true, the relation is removed between the in-memory ends and recreated
                // between the resolved ends.
                if (delete)
                {
                    propertyInfo.getRelationEnd().deleteRelation(node, adjacentNode);
                    propertyInfo.getRelationEnd().performRelation(newNode, newAdjacentNode);
                }
                // A node on several edges passes here several times. The copy is repeated, but the
                // output graph receives the node only once, because copyPropertiesAndAddToGraph
                // checks containsNode.
                copyPropertiesAndAddToGraph(inputGraph, node, newNode, outputGraph);
                copyPropertiesAndAddToGraph(inputGraph, adjacentNode, newAdjacentNode, outputGraph);
                nodes.Remove(node);
                nodes.Remove(adjacentNode);
            }
            // replace remaining nodes
            foreach (object node in nodes)
            {
                object result;
                map.TryGetValue(node, out result);
                copyPropertiesAndAddToGraph(inputGraph, node, result, outputGraph);
            }
            return outputGraph;
        }

        private void copyProperties(object o, object persistentObject)
        {
            // A node that resolved to itself has nothing to copy onto.
            if (o == persistentObject)
            {
                return;
            }
            // The state is read before the copy and written back after it. A Persistent target
            // ends up Modified, any other defined state is kept as it was, and Undefined leaves
            // the state alone.
            MetaDataState metaDataState = metaDataPolicy.getMetaDataState(persistentObject);
            ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());
            classInfo.copyProperties(o, persistentObject, false, false, false, false);
            if (metaDataState != MetaDataState.Undefined)
            {
                metaDataPolicy.setMetaDataState(persistentObject, metaDataState == MetaDataState.Persistent ? MetaDataState.Modified : metaDataState);
            }
        }

        private void copyPropertiesAndAddToGraph(Graph inputGraph, object source, object destination, Graph outputGraph)
        {
            copyProperties(source, destination);
            if (!outputGraph.containsNode(destination))
            {
                outputGraph.addNode(destination);
            }
            if (inputGraph.isMarkedNode(source))
            {
                outputGraph.markNode(destination);
            }
        }

        private bool shouldChangeRelation(object inMemorySourceNode, object persistentSourceNode, object inMemoryDestinationNode, object persistentDestinationNode, WorkflowContext workflowContext)
        {
            // If neither end was replaced there is nothing to move, and the resolver is not asked.
            if (inMemorySourceNode == persistentSourceNode && inMemoryDestinationNode == persistentDestinationNode)
            {
                return false;
            }
            return objectResolver.shouldChangeRelation(inMemorySourceNode, inMemoryDestinationNode, persistentSourceNode, persistentDestinationNode, workflowContext);
        }

        private IDictionary<object, object> resolveNodes(Graph inputGraph, WorkflowContext workflowContext)
        {
            var resultMap = new Dictionary<object, object>();
            // The caching resolver is built per call, so its cache only spans one replacement run.
            IdenticalKeyResolver keyResolver = new IdenticalKeyResolver(objectResolver);
            CachingObjectResolver cachingObjectResolver = new CachingObjectResolver(keyResolver);
            foreach (object node in inputGraph.getNodes())
            {
                object result = cachingObjectResolver.getExistingObject(node, null, node, workflowContext);
                resultMap[node] = result;
            }
            return resultMap;
        }

        public ObjectResolver getObjectResolver()
        {
            return objectResolver;
        }

        public void setObjectResolver(ObjectResolver objectResolver)
        {
            this.objectResolver = objectResolver;
        }

        public MetaDataPolicy getMetaDataPolicy()
        {
            return metaDataPolicy;
        }

        public void setMetaDataPolicy(MetaDataPolicy metaDataPolicy)
        {
            this.metaDataPolicy = metaDataPolicy;
        }

        public MetaDataPolicy MetaDataPolicy
        {
            get
            {
                return this.getMetaDataPolicy();
            }
            set
            {
                this.setMetaDataPolicy(value);
            }
        }

        public ObjectResolver ObjectResolver
        {
            get
            {
                return this.getObjectResolver();
            }
            set
            {
                this.setObjectResolver(value);
            }
        }

    }
}
