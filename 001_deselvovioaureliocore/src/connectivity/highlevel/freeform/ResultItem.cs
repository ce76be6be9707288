/*
 * A node in a tree of message values. Each item holds an optional text span (a SubString), an id,
 * a key, bucket counters and named lists of child values; a child may be a ResultItem, a
 * ValueCollection or a ResultItemProxy. Children are attached with addSubResult or addSubList,
 * which record this item as their parent and stamp them with the list's id. Script lookups go
 * through getValue, which answers a few built-in names directly and otherwise searches this item's
 * subtree with collectFields, then climbs parent by parent, skipping the branch it came from. The
 * copy constructor clones the tree on request, and ToString, toString2 and ResultItemGraphViz
 * render it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using de.selvovio.compatibility.collections;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
	public class ResultItem : Value
	{
		private MessagePart messagePart;
		private string name;
		private string id;
		private string key = "";
		private bool ignoreRecv;
		private ResultItem parent;

		/// <summary>
		/// Child values grouped by id. A list may mix ResultItem, ValueCollection and proxy
		/// entries, and it can exist while empty (see addSubList).
		/// </summary>
		private IDictionary<string, List<Value>> subItems = new LinkedHashMap<string, List<Value>>();

		/// <summary>
		/// Null means the item has no value at all (isEmpty). A span whose start is greater than
		/// its end is an empty value that still counts as set.
		/// </summary>
		private SubString buffer = null;

		/// <summary>
		/// Both start at 1 in every constructor and are reported to scripts as bucketno and
		/// bucketcount.
		/// </summary>
		private int bucketNumber;
		private int bucketCount;
		
		
		/// <summary>
		/// When set, collectFields reports this text instead of the buffer contents.
		/// </summary>
		private string originalValue;
		
		public ResultItem(ResultItem parent, string name, SubString seq, bool ignoreRecv, MessagePart messagePart)
		{
			this.parent = parent;
			this.name = name;
			this.buffer = seq;
			this.ignoreRecv = ignoreRecv;
			this.bucketNumber = 1;
			this.bucketCount = 1;
			this.messagePart = messagePart;
		}

		/// <summary>
		/// Leaves buffer null, so the item starts out empty in the isEmpty sense.
		/// </summary>
		public ResultItem(ResultItem parent, string name, bool ignoreRecv, MessagePart messagepart)
		{
			this.parent = parent;
			this.name = name;
			this.ignoreRecv = ignoreRecv;
			this.bucketNumber = 1;
			this.bucketCount = 1;
			this.messagePart = messagepart;
		}

		// creates a copy of the ResultItem structure. 
		// Attention: the parent of the parentResultItem is never copied !!
		public ResultItem(ResultItem copyOf, ResultItem parent, bool deepCopy) : base()
		{
			if (parent != null)
			{
				this.parent = parent;
			}
			else
			{
				this.parent = copyOf.parent;
			}
			this.messagePart = copyOf.messagePart;
			this.name = copyOf.name;
			this.id = copyOf.id;
			this.key = copyOf.key;
			this.ignoreRecv = copyOf.ignoreRecv;
			this.bucketNumber = copyOf.bucketNumber;
			this.bucketCount = copyOf.bucketCount;
			this.originalValue = copyOf.originalValue;


			// The new SubString shares the underlying string but has its own start and end, so
			// setStart or setEnd on the copy leave the source untouched.
			if (copyOf.buffer != null)
			{
				this.buffer = new SubString(copyOf.buffer);
			}

			// Without deepCopy the copy has no sub items at all; its subItems map is fresh, not
			// shared with the source.
			if (deepCopy)
			{
				foreach (KeyValuePair<string, List<Value>> entry in copyOf.subItems)
				{
					List<Value> valuelist = entry.Value;
					foreach (Value subItem in valuelist)
					{
						// A ValueCollection or proxy in the source lists is shared, not copied.
						if (subItem is ResultItem)
						{
							// The copied child gets this copy as its parent, both through the
							// constructor and again in addSubResult.
							addSubResult(entry.Key, new ResultItem((ResultItem)subItem, this, true));
						}
						else
						{
							// addSubList with a null collection only returns or creates the list,
							// so the shared value is appended directly.
							addSubList(entry.Key, null).Add(subItem);
						}
					}
				}
			}
		}
						
		/// <summary>
		/// Built-in names are answered first and win over any field of the same name. currentrepeat
		/// and seqno need a WriteContext and give -1 otherwise, and parent returns the parent item,
		/// which is null at the root.
		/// </summary>
		public override Value getValue(string name, Context context)
		{
			if (name.Equals("currentrepeat"))
			{
				if (context is WriteContext)
				{
					WriteContext writeContext = (WriteContext) context;
					return new ValueNumeric(writeContext.getNCurrentRepeat());
				}
				else
				{
					return new ValueNumeric(-1);
				}

			}

			if (name.Equals("seqno"))
			{
				if (context is WriteContext)
				{
					WriteContext writeContext = (WriteContext) context;
					// Reads the outline counter at the context's current level; WriteContext
					// returns -1 if that level has never been incremented.
					return new ValueNumeric(writeContext.getOutlineNumber(writeContext.getNCurrentOutlineLevel()));
				}
				else
				{
					return new ValueNumeric(-1);
				}
			}

			if (name.Equals("bucketno"))
			{
				return new ValueNumeric(bucketNumber);
			}

			if (name.Equals("bucketcount"))
			{
				return new ValueNumeric(bucketCount);
			}

			if (name.Equals("parent"))
			{
				return parent;
			}

			// While writing, only the item whose id equals the id of the message part on top of
			// the context's stack answers a lookup. Any other item returns null without searching.
			if (context is WriteContext)
			{
				MessagePart currentMessagePart = ((WriteContext) context).getCurrentMessagePart();
				if (!currentMessagePart.getId().Equals(this.id))
				{
					return null;
				}
			}

			Value value = getValue(name, context, null);

			if (value != null)
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// Searches this item's subtree, leaving out the child list the search came up from, and
		/// climbs to the parent only when nothing was found at this level. Example: a lookup from a
		/// leaf first collects the leaf's subtree, then the parent's other branches, then the
		/// grandparent's, and stops at the first level that yields a field.
		/// </summary>
		private Value getValue(string name, Context context, ResultItem excludeChild)
		{
			IDictionary<string, Value> allFieldsUnderThisLevel = this.collectFields(name, excludeChild);
			if (allFieldsUnderThisLevel.Count == 0)
			{
				if (this.parent != null)
				{
					return this.parent.getValue(name, context, this);
				}
				return null;
			}

			Value j;
			allFieldsUnderThisLevel.TryGetValue(name, out j);
			return j;
		}





		/// <summary>
		/// Builds a name-to-value map of the fields in this subtree. Each sub-list is merged with
		/// CombineMode.ALL; the lists are then merged with FIRST when no name is given and with ALL
		/// when one is. Slots for excluded lists and for non-ResultItem entries stay null in the
		/// arrays handed to combineMaps. This item's own value is added last, so it replaces any
		/// child entry with the same name.
		/// </summary>
		public IDictionary<string, Value> collectFields(string sLimitToName, ResultItem excludeChild)
        {
			int size = this.subItems.Count;
			IDictionary<string, Value>[] maps = new IDictionary<string, Value>[size];

			int i = 0;

            foreach (KeyValuePair<string, List<Value>> entry in this.subItems)
            {
                // Skips the whole list that holds excludeChild, not just that child, so its
                // siblings under the same id are skipped too.
                if (excludeChild == null || !entry.Value.Contains(excludeChild))
				{
					int subSize = entry.Value.Count;
					IDictionary<string, Value>[] subMaps = new IDictionary<string, Value>[subSize];
					int j = 0;

					foreach (Value subItem in entry.Value) {
						//only get from result items - valuecollections contain no "field-references"
						if (subItem is ResultItem)
						{
							ResultItem subResultItem = (ResultItem) subItem;
							subMaps[j] = subResultItem.collectFields(sLimitToName, excludeChild);
							j++;
							
						}
					}

					maps[i] = HighLevelUtils.combineMaps(HighLevelUtils.CombineMode.ALL, subMaps);
					i++;
				}
            }

			HighLevelUtils.CombineMode combineMode =
				(sLimitToName == null ? HighLevelUtils.CombineMode.FIRST : HighLevelUtils.CombineMode.ALL);
			IDictionary<string, Value> returnFields =
				HighLevelUtils.combineMaps(combineMode, maps);

			// Guards against a null result from combineMaps, so callers can always test Count.
			if (returnFields == null)
			{
				returnFields = new Dictionary<string, Value>();
			}

			// An item with ignoreRecv set is still reported when it is exactly the name being
			// looked up; otherwise ignoreRecv hides its own value. Its children are collected
			// either way.
			if (!this.ignoreRecv || (sLimitToName != null && sLimitToName.Equals(this.name)))
			{
                if (sLimitToName == null || sLimitToName.Equals(this.name))
				{
					//ich bin die gesuchte loesung, kann ergebnis , wenn vorher noch nicht gefunden haben
					if (this.getOriginalValue() != null)
					{
						Value vPutMeIn = new ValueString(getOriginalValue());
						returnFields[this.name] = vPutMeIn;
					}
					else if (!this.getVal().Equals(""))
					{
						// Reached only when there is no originalValue and the buffer text is
						// non-empty. An empty value adds nothing, so the search can go on to the
						// parent.
						Value vPutMeIn = new ValueString(this.getVal());
						returnFields[this.name] = vPutMeIn;
					}
				}
			}

			return returnFields;
		}

		public override Value setValue(string name, Value value, Context context)
		{
			return base.setValue(name, value, context);
		}

		/// <summary>
		/// A null builder is treated as empty text. Either way buffer becomes non-null, so isEmpty
		/// turns false even for an empty string (span 0 to -1).
		/// </summary>
		public void setVal(StringBuilder s)
		{
			if (s == null)
			{
				s = new StringBuilder("");
			}
			this.buffer = new SubString(s.ToString());
		}

		/// <summary>
		/// Same null handling as the StringBuilder overload.
		/// </summary>
		public void setVal(string s)
		{
			if (s == null)
			{
				s = "";
			}
			this.buffer = new SubString(s);
		}

		public string getName()
		{
			return name;
		}

		/// <summary>
		/// Creates the list for id on first use and gives the child that id. It then inserts the
		/// child at targetIndex, or appends it when targetIndex is -1 or lower; List.Insert throws
		/// if targetIndex exceeds the list's count.
		/// </summary>
		public void addSubResult(string id, ResultItem subResultItem, int targetIndex)
		{
			List<Value> list;
			this.subItems.TryGetValue(id, out list);
			if (list == null)
			{
				list = new List<Value>();
				this.subItems[id] = list;
			}
			subResultItem.id = id;

			if (targetIndex > -1) {
				list.Insert(targetIndex, subResultItem);
			} else {
				list.Add(subResultItem);
			}

			subResultItem.setParent(this);
			subResultItem.setSequenceNo(list.Count);

		}

		private void setSequenceNo(int n)
		{
		}

		/// <summary>
		/// True only when no buffer exists. A buffer spanning zero characters is not empty here,
		/// unlike in isAllEmpty.
		/// </summary>
		public bool isEmpty()
		{
			return this.buffer == null;
		}

		/// <summary>
		/// Drops the buffer; afterwards getVal returns an empty string and getStart returns -1.
		/// </summary>
		public void setIsEmpty()
		{
			this.buffer = null;
		}

		/// <summary>
		/// Ignored when there is no buffer; setStart has no such guard and needs a buffer.
		/// </summary>
		public void setEnd(int e)
		{
			if (this.buffer != null)
			{
				this.buffer.setEnd(e);
			}
		}

		/// <summary>
		/// True when neither this item nor anything below it holds text. A null buffer, or one
		/// whose start exceeds its end, counts as empty; ResultItem children are checked
		/// recursively; any other child value counts as content. Example: an item with span 5 to 4
		/// and one child with a null buffer is all-empty.
		/// </summary>
		public bool isAllEmpty()
		{


			if (!isEmpty() && this.buffer.getStart() <= this.buffer.getEnd())
			{
				return false;
			}

            List<Value> bli;
			foreach (KeyValuePair<string, List<Value>> entry in subItems)
			{
				bli = entry.Value;
                foreach (Value va in bli)
				{
					//only result-items have start and end
					if (va is ResultItem) {
						ResultItem sub = (ResultItem) va;
						if (!sub.isAllEmpty())
						{
							return false;
						}
					} else {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the live map, so changes made by callers alter this item.
		/// </summary>
		public IDictionary<string, List<Value>> getSubItems()
		{
			return this.subItems;
		}

		public void setParent(ResultItem result)
		{
			this.parent = result;

		}

		public string getVal()
		{
			if (buffer == null)
			{
				return "";
			}
			return buffer.getString();
		}

		/// <summary>
		/// -1 signals that there is no buffer.
		/// </summary>
		public int getStart()
		{
            if (buffer == null)
            {
				return -1;
            }
			return buffer.getStart();
		}

		public void setStart(int i)
		{
			buffer.setStart(i);
		}


		public Object getKey()
		{
			return key;
		}

		/// <summary>
		/// With a null collection this only looks up or creates the list for id, which the copy
		/// constructor relies on. Otherwise nested ResultItems inside the collection get this item
		/// as parent and id as their id, and the collection is then inserted or appended.
		/// </summary>
		public List<Value> addSubList(string id, ValueCollection value, int targetIndex)
		{
			List<Value> subList;
			subItems.TryGetValue(id, out subList);
			if (subList == null)
			{
				subList = new List<Value>();
				subItems[id] = subList;
			}
			
			
			if (value != null)
			{
				setParent(value, this, id);

				if (targetIndex > -1) {
					subList.Insert(targetIndex, value);
				} else {
					subList.Add(value);
				}
			}

			return subList;
			
		}
		
		/// <summary>
		/// Unlike the other add methods, this appends the proxy without setting a parent or id.
		/// </summary>
		public void addSubResultItemProxy(string id, ResultItemProxy resultItemProxy)
		{
			List<Value> subList;
			subItems.TryGetValue(id, out subList);
			if (subList == null)
			{
				subList = new List<Value>();
				subItems[id] = subList;
			}
			subList.Add(resultItemProxy);
		}


		/// <summary>
		/// Recurses into nested ValueCollections, so ResultItems at any depth are re-parented;
		/// other values are left alone.
		/// </summary>
		private static void setParent(ValueCollection valueCollection, ResultItem parent, string id)
		{
			foreach (ValueCollectionItem valueCollectionItem in valueCollection)
			{
				if (valueCollectionItem.getValue() is ResultItem)
				{
					((ResultItem) valueCollectionItem.getValue()).setParent(parent);
					((ResultItem) valueCollectionItem.getValue()).id = id;
				}
				else if (valueCollectionItem.getValue() is ValueCollection)
				{
					setParent((ValueCollection) valueCollectionItem.getValue(), parent, id);
				}
			}
		}

		public ResultItem getParent()
		{
			return parent;
		}

		public bool getIgnoreRecv()
		{
			return ignoreRecv;
		}

		public void setKey(string val)
		{
			key = val;
		}

		/// <summary>
		/// Same as ToString, but each child list is prefixed with its id. Example: name n, value v
		/// and one list c holding A and B give &lt;resultitem name="n"
		/// value="v"&gt;["c":A;B]&lt;/resultitem&gt;.
		/// </summary>
		public string toString2()
		{
			StringBuilder text = new StringBuilder();
			text.Append("<resultitem name=\"");
			text.Append(this.name);
            if (!this.key.Equals(""))
			{
				text.Append("\" key=\"");
                text.Append(this.key);
			}
			if (!this.isEmpty())
			{
				text.Append("\" value=\"");
				text.Append(this.getVal());
			}

			if (this.subItems.Count == 0)
			{
				text.Append("\"/>");
			}
			else
			{
				text.Append("\">");

                foreach (KeyValuePair<string, List<Value>> entry in this.subItems)
                {
					text.Append("[\"" + entry.Key + "\":");
                    List<Value> bli = entry.Value;
					for (int i = 0; i < bli.Count; i++)
					{
						text.Append(bli[i].ToString());
						if (i + 1 < bli.Count)
						{
							text.Append(";");
						}
					}
					text.Append("]");
                }

				text.Append("</resultitem>");
			}

			return text.ToString();
		}

		/// <summary>
		/// Writes the attributes inside one quoted run: the name, then the key only if it is
		/// non-empty, then the value only if a buffer exists. With no sub items the tag is
		/// self-closed, so name a with value x gives &lt;resultitem name="a" value="x"/&gt;. Child
		/// values are joined with ; and the lists follow one another with no separator.
		/// </summary>
		public override string ToString() {
			StringBuilder text = new StringBuilder();
			text.Append("<resultitem name=\"");
			text.Append(this.name);
            if (!this.key.Equals(""))
			{
				text.Append("\" key=\"");
                text.Append(this.key);
			}
			if (!this.isEmpty())
			{
				text.Append("\" value=\"");
				text.Append(this.getVal());
			}

			if (this.subItems.Count == 0)
			{
				text.Append("\"/>");
			}
			else
			{
				text.Append("\">");

                foreach (KeyValuePair<string, List<Value>> entry in this.subItems)
				{
					List<Value> bli = entry.Value;
					for (int i = 0; i < bli.Count; i++)
					{
						text.Append(bli[i].ToString());
						if (i + 1 < bli.Count)
						{
							text.Append(";");
						}
					}
                }

				text.Append("</resultitem>");
			}

			return text.ToString();
		}

		public int getBucketNumber()
		{
			return bucketNumber;
		}

		public void setBucketNumber(int bucketNumber)
		{
			this.bucketNumber = bucketNumber;
		}

		public int getBucketCount()
		{
			return bucketCount;
		}

		public void setBucketCount(int bucketCount)
		{
			this.bucketCount = bucketCount;
		}

		public string getId()
		{
			return id;
		}

		public void setId(string id)
		{
			this.id = id;
		}

		public void setOriginalValue(string originalValue)
		{
			this.originalValue = originalValue;
		}

		public string getOriginalValue()
		{
			return originalValue;
		}

		public MessagePart getMessagePart()
		{
			return this.messagePart;
		}

		/// <summary>
		/// Appends; -1 means no target index.
		/// </summary>
		public void addSubResult(string id, ResultItem resultItem)
		{
			addSubResult(id, resultItem, -1);
		}

		public List<Value> addSubList(string id, ValueCollection valueCollection)
		{
			return addSubList(id, valueCollection, -1);
		}
	}
}
