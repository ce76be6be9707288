using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// Computes GraphViz diagrams (http://www.graphviz.org) for a
    /// group of objects and their relations.
    public class GraphVizUtil
    {
        /// <summary>
        /// Escapes what a dot record label gives a meaning to: "&lt;" opens a port name, and "&gt;",
        /// "|", braces and quotes are escaped as well.
        /// </summary>
        public static string escapeLabel(string val)
        {
            return val.Replace("<", "\\<").Replace(">", "\\>").Replace("|", "\\|")
                .Replace("{", "\\{").Replace("}", "\\}").Replace("\"", "\\\"");
        }

        /// The cache between classes and corresponding colors of the nodes .
        private static IDictionary<ClassInfo, String> colorCache =
                new Dictionary<ClassInfo, String>();

        /// When <code>true</code>, cluster boxes are created, else not.
        /// <remarks>Can cause some graphviz errors on some generated files which are due to
        /// conditions on the cluster borders.
        /// Consequently, use it only if you are sure that everything works fine.</remarks>
        private static bool createCluster = false;

        /// Generate a GraphViz diagram for an object or a collection of objects.
        /// <param name="_object_">Either a single object, or a collection of objects, or an array of objects. Relations which may exist between
        /// those objects will be followed.</param>
        /// <returns> the built string.</returns>
        public static String toGraphViz(Object _object_)
        {
            // The visited set stops cycles in the relation graph: an object already drawn yields
            // an empty string, so each node is emitted at most once per traversal.
            ISetCollection<Object> alreadyProcessed = new HashSetCollection<Object>();

            StringBuilder outputBuilder = new StringBuilder();

            //append the prefix
            outputBuilder.Append(getPrefix());

            // Arrays also implement ICollection, so an array is treated as a group of root
            // objects, as is any list or set.
            if (_object_ is System.Collections.ICollection)
            {
                foreach (Object o in (System.Collections.ICollection)_object_)
                {
                    // Clearing the set before each root lets every root draw its whole reachable
                    // graph, so a node reachable from two roots is emitted twice and each of its
                    // edges twice.
                    alreadyProcessed.Clear(); //we skip the previous objects..
                    outputBuilder.Append(getAsDot(o, alreadyProcessed));
                }
            }
            else
            {
                // A null argument produces only the prefix and postfix, that is, an empty digraph.
                outputBuilder.Append(getAsDot(_object_, alreadyProcessed));
            }

            //append the postfix
            outputBuilder.Append(getPostfix());
            return outputBuilder.ToString();
        }

        /// Returns the prefix of the file. Which contains the style and the begining of the
        /// graph definition.
        /// <returns> the prefix of the file.</returns>
        public static String getPrefix()
        {
            // Built up step by step into one string; the style and node lines have no newline
            // between them, so they share one line of output.
            string file = "\n";
            file = file + "digraph G { \n";
            file = file + "fontname = \"Arial\" \n";
            file = file + "fontsize = 8 \n";
            file = file + "concentrate=true \n";
            file = file + "node [ \n";
            file = file + "  style=filled";
            // The set312 scheme has twelve colors, and the counter in getColor keeps counting past
            // twelve with no wrap.
            file = file + "  colorscheme=set312";
            file = file + "  fontname = \"Arial\" \n";
            file = file + "  fontsize = 8 \n";
            file = file + "  shape = \"record\" \n";
            file = file + "] \n";

            file = file + "edge [ \n";
            file = file + "  fontname = \"Arial\" \n";
            file = file + "  fontsize = 8 \n";
            file = file + "] \n";
            return file;
        }

        /// Returns the postfix of the dot file
        /// <returns> the postfix of the file.</returns>
        private static String getPostfix()
        {
            string file = "}\n\n";
            return file;
        }

        /// Retrieves the color corresponding to the given <code>ClassInfo</code>.
        /// <param name="c">the <code>ClassInfo</code> from which one wants the color.</param>
        /// <returns> the color of the given <code>ClassInfo</code>.</returns>
        private static String getColor(ClassInfo c)
        {
            // Colors are handed out in the order classes first appear: the first class gets "1",
            // the second "2", and so on. The cache is static, so the numbering carries over
            // between calls and is not synchronized.
            String color;
            colorCache.TryGetValue(c, out color);
            if (color == null)
            {
                // With two classes already cached, the next new class gets "3".
                color = "" + (colorCache.Count + 1); //+1 since 0 is an aurelio color and not a color from graphViz
                colorCache[c] = color;
            }
            return color;
        }


        /// Transforms the given objects to a string output following the
        /// GraphViz syntax. If the object is not
        /// defined, only the node will appear and not its edges.
        /// <param name="o">The object to transform.</param>
        /// <param name="alreadyProcessed">objects which should be ignored.</param>
        /// <returns> the done transformation or an empty string if no
        /// transformation has been done.</returns>
        private static String getAsDot(Object o,
                            ISetCollection<Object> alreadyProcessed)
        {
            //If o is null or has already been processed
            if (o == null || alreadyProcessed.Contains(o))
            {
                return "";
            }

            // The object is marked before any relation is followed, so a cycle that leads back to
            // it stops here instead of recursing without end.
            alreadyProcessed.Add(o);

            ClassInfo ci = ClassInfoCache.getClassInfo(o.GetType());

            StringBuilder sb = new StringBuilder();

            //Node name & Properties
            sb.Append(getObjectID(o)).Append(" [ fillcolor=\"" + getColor(ci) + "\", ");
            // Inside a record label, "|" separates fields and "{...}" groups them, so the class
            // name forms the first field and the plain properties form the second.
            sb.Append("label=\"{").Append(ci.getSimpleWrappedClassName()).Append(" | ");

            ICollection<PropertyInfo> properties = ci.getPropertyInfos().Values;

            //We'll print all the properties with the relations later on. (since we should first name all the nodes
            //before creating the edges)
            foreach (PropertyInfo pi in properties)
            {
                RelationInfo.RelationEnd end = pi.getRelationEnd();
                if (end == null)
                {
                    //By convention, all relations should be given in the relations element. So do not print
                    //anything for properties of that kind.
                    try
                    {
                        Object oValue = ci.getProperty<object>(o, pi.getName());
                        // A value whose type shares the owner's namespace is taken as a business
                        // object, not a simple value; Namespace can be null for types without one,
                        // and that would fail here.
                        if (oValue != null && !oValue.GetType().Namespace.Equals(o.GetType().Namespace))
                        {//if the namepsace is equal, then we have no simple type

                            sb.Append(pi.getName()).Append("=");
                            if (oValue is System.Collections.ICollection || oValue is System.Collections.IDictionary)
                            {
                                // Braces are escaped because a plain brace would open a new record
                                // group in the label; "\l" ends a left-justified label line.
                                sb.Append("\\{...\\}\\l");
                            }
                            else if (oValue is char)
                            {
                                char c = (char)oValue;
                                // A zero char is written as "<0>" so that no NUL character ends up
                                // in the output.
                                if (c == 0)
                                {
                                    sb.Append("\\<0\\>").Append("\\l");
                                }
                                else
                                {
                                    sb.Append(c.ToString()).Append("\\l"); ;
                                }
                            }
                            else
                            {
                                sb.Append(escapeLabel(oValue.ToString())).Append("\\l");
                            }
                        }
                        else if (oValue != null) //if oValue != null and same namespace
                        {
                            //if we are here, the auto-detecting of the property has failed, since the value
                            //references a class from the same namespace although the property is not marked as relation.
                            throw new Exception("Internal error: property is not marked as relation but references a class from the same package");
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing property read, including the same-namespace check above, is
                        // written into the label instead of being thrown, so the rest of the
                        // diagram is still produced.
                        sb.Append(pi.getName()).Append("=").Append(e.ToString())
                            .Append("\\l");
                    }
                }
            }

            // This closes the label group, the quoted label and the node attribute list.
            sb.Append("}\" ]\n");

            //Relations
            int childNumber = 1;
            // All edges from this node are written before any referenced node is drawn, so that
            // every node is named before edges are created, as noted above.
            String o_ObjectID = getObjectID(o);

            //Two loops on the properties.
            //First loop: create the needed subgraphs with only their edges
            foreach (PropertyInfo pi in properties)
            {
                RelationInfo.RelationEnd end = pi.getRelationEnd();
                if (end != null)
                {
                    System.Collections.ICollection referencedObjects = end.getReferencedObjects(o);

                    if (createCluster)
                    {
                        // The cluster number comes from this object's ID plus a running count, so
                        // each relation property gets its own subgraph name.
                        sb.Append(" subgraph cluster").Append(o_ObjectID).Append(childNumber++).Append(" { ");
                    }

                    if (referencedObjects != null)
                    {
                        foreach (Object refObject in referencedObjects)
                        {
                            //Create the link: node -> adjacent node
                            sb.Append(o_ObjectID).Append("->").Append(getObjectID(refObject))
                                .Append(";\n");
                        }
                    }

                    if (createCluster)
                    {
                        sb.Append(" } ");
                    }
                }
            }

            //Second loop: generate the nodes of the referenced objects
            foreach (PropertyInfo pi in properties)
            {
                RelationInfo.RelationEnd end = pi.getRelationEnd();
                if (end != null)
                {
                    // The referenced objects are read a second time; the recursion below returns
                    // an empty string for objects already drawn.
                    System.Collections.ICollection referencedObjects = end.getReferencedObjects(o);

                    if (referencedObjects != null)
                    {
                        foreach (Object refObject in referencedObjects)
                        {
                            sb.Append(getAsDot(refObject, alreadyProcessed));
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// Generates the objectID for the given object
        /// <param name="o">the object for which we need to create an ID.</param>
        /// <returns> the ObjectId.</returns>
        public static String getObjectID(Object o)
        {
            // A null entry in a relation collection draws an edge to "<null>", which is not a
            // valid bare identifier in dot.
            if (o == null)
            {
                return "<null>";
            }

            // The ID is the class name followed by GetHashCode read as unsigned; two different
            // objects with equal hash codes and class names merge into one node.
            String name = ReflectionUtil.getSimpleName(o.GetType());
            //we use the hashcode as identification since two objects which are the same should end up having the same id
            return name + (uint)o.GetHashCode();
        }
    }
}
