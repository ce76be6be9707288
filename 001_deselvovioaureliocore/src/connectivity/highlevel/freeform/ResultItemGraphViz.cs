/*
 * Renders a ResultItem tree or another Value as a GraphViz dot digraph. toGraphViz resets two
 * static caches, wraps the body produced by getAsDot in a fixed header and a closing brace, and
 * returns the text. getAsDot walks the values depth first. It emits a record node for each
 * ResultItem, a small port node for each child list or ValueCollection, and an edge from each port
 * to its element. getObjectID and getColor hand out node names and fill colors from the shared
 * caches, and each call to toGraphViz restarts their numbering.
 */
using System.Text;
using System.Collections.Generic;
using System;
using System.Collections;
using de.selvovio.compatibility.collections;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util.reflection;


namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
	public class ResultItemGraphViz
	{
		/// <summary>
		/// Both caches are static and shared by all callers; colorCache is keyed by runtime type
		/// and idCache by object.
		/// </summary>
		private static IDictionary<object, string> colorCache = new Dictionary<object, string>();
		private static IDictionary<object, string> idCache = new Dictionary<object, string>();

		public static string toGraphViz(Value v)
		{

			// Clearing here restarts numbering, so ids and colors depend only on the current
			// graph.
			colorCache.Clear();
			idCache.Clear();

            // Keeps a value reached along more than one path from being emitted twice.
            ISetCollection<object> alreadyProcessed = new HashSetCollection<object>();
			StringBuilder txt = new StringBuilder();

			txt.Append(getPrefix());
			txt.Append(getAsDot(v, alreadyProcessed));
			txt.Append(getPostfix());
			return txt.ToString();
		}

		private static string getPrefix()
		{
			string output = "\n";

			output += "digraph G { \n";
			output += "fontname = \"Arial\" \n";
			output += "fontsize = 8 \n";
			output += "concentrate=true \n";

			output += "node [ \n";
			output += "  style=filled";
			output += "  colorscheme=set312";
			output += "  fontname = \"Arial\" \n";
			output += "  fontsize = 8 \n";
			output += "  shape = \"record\" \n";
			output += "] \n";

			output += "edge [ \n";
			output += "  fontname = \"Arial\" \n";
			output += "  fontsize = 8 \n";
			output += "] \n";

			return output;
		}

		private static string getPostfix()
		{
			string output = "}\n\n";
			return output;
		}



		/// <summary>
		/// Gives each runtime type the next number, starting at 2, as a color index into the node
		/// colorscheme; all objects of one type share it. Example: the first ResultItem type gets 2
		/// and the first List&lt;Value&gt; gets 3.
		/// </summary>
		private static string getColor(object o)
		{
			string color;
			colorCache.TryGetValue(o.GetType(), out color);
			if (color == null) {
				color = ""+(colorCache.Count+2);
				colorCache[o.GetType()] = color;
			}
			return color;
		}

		/// <summary>
		/// Returns an empty string for null or for a value already emitted. Edges pointing at such
		/// a value are still written by the caller, because its id is cached.
		/// </summary>
		private static string getAsDot(Value v, ISetCollection<object> alreadyProcessed)
		{
			if (v == null || alreadyProcessed.Contains(v))
			{
				return "";
			}
			alreadyProcessed.Add(v);


			StringBuilder txt = new StringBuilder();
			if (v is ResultItem)
			{
				ResultItem resultItem = (ResultItem) v;
				txt.Append(getObjectID(v)).Append(" [ fillcolor=\"" + getColor(resultItem) + "\", ");
				txt.Append("label=\"{").Append(resultItem.getName()).Append(" |");

				// The doubled backslash in the C# literal writes \n into the dot text, which
				// GraphViz reads as a line break inside the label.
				txt.Append(" key=").Append(resultItem.getKey()).Append(" \\n");
				txt.Append(" ignoreRecv=").Append(resultItem.getIgnoreRecv()).Append(" \\n");
				if (resultItem.isEmpty()) {
					txt.Append(" isEmpty=").Append(resultItem.isEmpty()).Append(" \\n");
				} else {
					txt.Append(" val='").Append(doEscape(resultItem.getVal())).Append("' \\n");
				}
				txt.Append("bucket #").Append(resultItem.getBucketNumber()).Append("/").Append(resultItem.getBucketCount()).Append(" \\n");
				txt.Append("} \" ] \n");

				
                IDictionary<string, List<Value>> subs = resultItem.getSubItems();
                foreach (KeyValuePair<string, List<Value>> entry in subs)
				{
					List<Value> bli = entry.Value;
					// Each child list becomes its own node, linked from the item, whose record
					// label has one port li0, li1 and so on for each element.
					txt.Append(getObjectID(resultItem)).Append(" -> ").Append(getObjectID(bli)).Append("\n");
					txt.Append(getObjectID(bli)).Append("[ fillcolor=\"").Append(getColor(bli)).Append("\", width=0.1, height=0.1, label=\"");
					int i;
					for (i=0; i<bli.Count; i++)
					{
						txt.Append("<li").Append(i).Append(">");
						if (i+1<bli.Count)
						{
							txt.Append(" |");
						}
					}
					
					txt.Append("\" ]\n");
					
					// Edges from each port to its element are written before recursing, so an
					// element's node definition follows those edges.
					for (i=0; i<bli.Count; i++)
					{
						txt.Append(getObjectID(bli)).Append(":li").Append(i).Append(" -> ").Append(getObjectID(bli[i])).Append("\n");
					}
					
					for (i=0; i<bli.Count; i++)
					{
						txt.Append(getAsDot(bli[i], alreadyProcessed));
					}
				}
			}


			else if (v is ValueCollection)
			{
				ValueCollection vC = (ValueCollection) v;
				txt.Append(getObjectID(vC)).Append(" [ fillcolor=\"").Append(getColor(vC)).Append("\", width=0.1, height=0.1, label=\"ValueCollection|");
				for (int i=0; i<vC.getCount(); i++)
				{
					txt.Append("<li").Append(i).Append(">");
					if (i+1<vC.getCount())
					{
						txt.Append(" |");
					}
				}
				txt.Append(" \" ]\n ");

				for (int i=0; i<vC.getCount(); i++)
				{
					txt.Append(getObjectID(vC)).Append(":li").Append(i).Append(" -> ").Append(getObjectID(vC.getValueAt(i))).Append("\n");
					txt.Append(getAsDot(vC.getValueAt(i), alreadyProcessed));
				}
			}
			else 
			{
				// Any other value becomes a plain node labelled with its escaped ToString text.
				txt.Append(getObjectID(v)).Append(" [ label=\"").Append(doEscape(v.ToString())).Append("\"]");
			}

			return txt.ToString();
		}

		private static object doEscape(string val) {
			return GraphVizUtil.escapeLabel(val);
		}

		/// <summary>
		/// Names a node by its type name plus the cache size when the object is first seen,
		/// stripping the backtick found in generic type names. Example: with two objects cached, a
		/// List&lt;Value&gt; becomes List`12 and then List12.
		/// </summary>
		private static string getObjectID(object o)
		{

			string id;
			idCache.TryGetValue(o, out id);
			if (id == null) {
				id = o.GetType().Name + idCache.Count;
				id = id.Replace("`", "");
				idCache[o] = id;
			}
			return id;

		}

	}
}
