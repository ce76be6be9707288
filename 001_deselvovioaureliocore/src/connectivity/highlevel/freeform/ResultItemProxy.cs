/*
 * Stands in for a result item that has not been built yet: it keeps the raw field-map value for a
 * MessagePart together with the values mapped to each child part. The actual ResultItem is built
 * only when getResultItem is called with a scope. split cuts one proxy holding list values into
 * one proxy per position, sharing single values and one-element lists across all parts. When the
 * item is built, applyIndexValues lines each child's values up against index values derived from
 * the field-map value, and flat lists are expanded to the largest index, with empty ResultItems
 * filling the gaps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
    public class ResultItemProxy : Value
    {
        private Value fieldsMapValues;
        private MessagePart messagePart;
        /// <summary>
        /// Child values keyed by their MessagePart. addChild overwrites the entry for the same
        /// part, and getResultItem walks the entries in the dictionary's enumeration order.
        /// </summary>
        private readonly IDictionary<MessagePart, Value> mappedChildren = new Dictionary<MessagePart, Value>();

        public ResultItemProxy(Value fieldsMapVal, MessagePart messagePart)
        {
            fieldsMapValues = fieldsMapVal;
            this.messagePart = messagePart;
        }

        /// <summary>
        /// Returns partCount proxies in a list, and a partCount of one returns this proxy itself.
        /// Otherwise the field value must be a single value, a one-element list or a list of
        /// exactly partCount elements, or an exception is thrown. Each new proxy takes element i,
        /// or the shared value. Example: [a,b,c] with child value x, split into 3, gives proxies a,
        /// b and c, each with child x.
        /// </summary>
        public ValueCollection split(int partCount)
        {
            ValueCollection result = new ValueList();

            if (partCount == 1)
            {
                result.add(this, null);
            }
            else
            {
                int listCount = getCount(fieldsMapValues);
                if (listCount != 1 && partCount != listCount)
                {
                    throw new Exception("Cannot split list of " + listCount + " elements into " + partCount + " parts");
                }

                for (int i = 0; i < partCount; i++)
                {
                    ResultItemProxy proxy = new ResultItemProxy(getValue(fieldsMapValues, i), this.messagePart);
                    foreach (KeyValuePair<MessagePart, Value> child in mappedChildren)
                    {
                        Value val = getValue(child.Value, i);
                        proxy.addChild(child.Key, val);
                    }
                    result.add(proxy, null);
                }

            }

            return result;
        }

        /// <summary>
        /// Takes element i of a list, element 0 of a one-element list, and returns anything that is
        /// not a collection unchanged.
        /// </summary>
        private Value getValue(Value val, int i)
        {
            if (val is ValueCollection)
            {
                ValueCollection vc = (ValueCollection)val;
                return vc.getValueAt(vc.getCount() == 1 ? 0 : i);
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// Anything that is not a collection, null included, counts as one element.
        /// </summary>
        private int getCount(Value val)
        {
            if (val is ValueCollection)
            {
                return ((ValueCollection)val).getCount();
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// The MessagePart turns the field value into index values, and a root ResultItem is
        /// created with the part's name and getIgnoreRecv flag. Each child's values are aligned
        /// with the index values and attached through setRelation. The container's v1 after each
        /// call becomes the parent for the next child, so the result is what the last setRelation
        /// left, or the root item when there are no children.
        /// </summary>
        public Value getResultItem(Scope scope)
        {
            Value resultfieldsMapVal = messagePart.translateIndex(fieldsMapValues, scope);
            ResultItem resultItem = new ResultItem(null, this.messagePart.getName(null), this.messagePart.getIgnoreRecv(), this.messagePart);
            Value childrenParent = resultItem;

            foreach (KeyValuePair<MessagePart, Value> child in mappedChildren)
            {
                Value fieldsMapEntry = applyIndexValues(child.Value, resultfieldsMapVal, resultItem, child.Key.getName(null));
                MessagePart.ValueContainer childParentContainer = new MessagePart.ValueContainer();
                this.messagePart.setRelation(childrenParent, fieldsMapEntry, child.Key, childParentContainer, child.Key.getSubPartMode(), null, false, -1);
                childrenParent = childParentContainer.v1;
            }
            return childrenParent;
        }

        public String getId()
        {
            return this.messagePart.getId();
        }

        /// <summary>
        /// Renders a proxy element holding the field value's text. Double quotes are removed so
        /// they do not cut the quoted attribute short.
        /// </summary>
        public String ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("<proxy val=\"");
            result.Append(fieldsMapValues.ToString().Replace("\"", ""));
            result.Append("\" />");
            return result.ToString();
        }

        public void addChild(MessagePart subMessagePart, Value val)
        {
            mappedChildren[subMessagePart] = val;
        }

        /// <summary>
        /// Aligns bitValues with indexValues recursively. When exactly one side is a nested list,
        /// that side is walked and each element is paired with the other side's value at the same
        /// position; a non-list is reused for every position. Two nested lists are paired element
        /// by element, and a flat list against a non-list index pairs every element with that
        /// index. The only rejected case is two lists of different length at the same level.
        /// </summary>
        private Value applyIndexValues(Value bitValues, Value indexValues, ResultItem parentResultItem, String messagePartName)
        {

            Boolean bitsIsNestedList = isNestedList(bitValues);
            ValueCollection bitValuesList = (bitValues is ValueCollection) ? (ValueCollection)bitValues : null;
            Boolean indexIsNested = isNestedList(indexValues);
            ValueCollection indexValuesList = (indexValues is ValueCollection) ? (ValueCollection)indexValues : null;

            if (bitValuesList != null && indexValuesList != null && bitValuesList.getCount() != indexValuesList.getCount())
            {
                throw new Exception("applyIndexProperty: Two lists with different number of elements detected '" + bitValuesList + "' and '" + indexValuesList + "'");
            }

            ValueList result = new ValueList();
            if (indexIsNested && !bitsIsNestedList)
            {
                int outerIndex = 0;
                foreach (ValueCollectionItem subIndexItem in indexValuesList)
                {
                    result.add(applyIndexValues(getValueAt(bitValues, outerIndex), subIndexItem.getValue(), parentResultItem, messagePartName), null);
                    outerIndex++;
                }
            }
            else if (!indexIsNested && bitsIsNestedList)
            {
                int outerBit = 0;
                foreach (ValueCollectionItem bitItem in bitValuesList)
                {
                    result.add(applyIndexValues(bitItem.getValue(), getValueAt(indexValues, outerBit), parentResultItem, messagePartName), null);
                    outerBit++;
                }
            }
            else
            {

                if (bitsIsNestedList && indexIsNested)
                {
                    int outer = 0;
                    foreach (ValueCollectionItem bitItem in bitValuesList)
                    {
                        Value indexItem = indexValuesList.getValueAt(outer);
                        result.add(applyIndexValues(bitItem.getValue(), indexItem, parentResultItem, messagePartName), null);
                        outer++;
                    }
                }
                else if (indexValuesList == null && bitValuesList != null)
                {
                    int i = 0;
                    foreach (ValueCollectionItem bitItem in bitValuesList)
                    {
                        result.add(applyIndexValues(bitItem.getValue(), getValueAt(indexValues, i), parentResultItem, messagePartName), null);
                        i++;
                    }
                }
                else
                { // expand non nested lists based on index property
                    // Expands by index: the result has one entry for each index from 1 to the
                    // largest index. Each entry is the bit found at that index's position, or an
                    // empty ResultItem when the bit is null or ValueNull or no position carries
                    // the index. Example: bit A with index 3 gives [empty, empty, A]; a null or
                    // ValueNull index gives an empty list.
                    int maxIndex = max(indexValues);
                    for (int i = 1; i <= maxIndex; i++)
                    {
                        int pos = containsIndex(indexValues, i);
                        if (pos >= 0)
                        {
                            Value bit = getValueAt(bitValues, pos);
                            if (bit == null || bit is ValueNull)
                            {
                                bit = new ResultItem(parentResultItem, messagePartName, false, this.messagePart);
                            }
                            result.add(bit, null);
                        }
                        else
                        {
                            // insert dummy result item
                            ResultItem item = new ResultItem(parentResultItem, messagePartName, false, this.messagePart);
                            result.add(item, null);
                        }
                    }

                }



            }
            return result;
        }

        /// <summary>
        /// True only for a collection holding at least one element that is itself a collection;
        /// scalars, null and flat lists give false.
        /// </summary>
        public static Boolean isNestedList(Value v)
        {
            if (v is ValueCollection)
            {
                ValueCollection list = (ValueCollection)v;
                foreach (ValueCollectionItem item in list)
                {
                    if (item.getValue() is ValueCollection)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads position i of a list, turning ValueInvalid into ValueNull. A non-list is returned
        /// for every i, with null turned into ValueNull.
        /// </summary>
        private static Value getValueAt(Value v, int i)
        {
            if (v is ValueCollection)
            {
                Value vv = ((ValueCollection)v).getValueAt(i);
                if (vv is ValueInvalid)
                {
                    return new ValueNull();
                }
                return vv;
            }
            else
            {
                if (v == null)
                {
                    return new ValueNull();
                }
                else
                {
                    return v;
                }
            }
        }

        /// <summary>
        /// Gives the zero-based position of index i in value, where a negative result means not
        /// present. For a list, the position is FunctionFind's numeric result minus one. A single
        /// value is evaluated with ValueNumeric preferred and gives 0 only when it equals i after
        /// truncation to int, else -1. Null, or a value that does not evaluate to a number, gives
        /// 0.
        /// </summary>
        private static int containsIndex(Value value, int i)
        {
            VariableScope scope = new VariableScope();
            if (value is ValueCollection)
            {
                ValueCollection vc = (ValueCollection)value;
                FunctionFind find = new FunctionFind();
                IList<Value> ps = new List<Value>();
                ps.Add(vc);
                ps.Add(new ValueNumeric(i));
                ValueNumeric res = (ValueNumeric)find.apply(ps, scope, null);
                return (int)(res.getVal() - 1);
            }
            else if (value != null)
            {
                Value val = value.evaluate(scope, null, typeof(ValueNumeric));
                if (val is ValueNumeric)
                {
                    if ((int)((ValueNumeric)val).getVal() != i)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the largest element of a list, or the value itself, after evaluating with
        /// ValueNumeric preferred, truncated to int. Null and ValueNull give 0. A compare result of
        /// -99 (Value.compare's default) or 0 raises the AU-PC-E001 error, and a positive result
        /// takes the new element as the maximum. A maximum that is not a ValueNumeric throws.
        /// </summary>
        private static int max(Value v)
        {
            VariableScope scope = new VariableScope();
            Value max = null;
            if (v is ValueCollection)
            {
                ValueCollection values = (ValueCollection)v;
                foreach (ValueCollectionItem item in values)
                {
                    Value val = item.getValue();
                    val = val.evaluate(scope, null, typeof(ValueNumeric));
                    if (max == null)
                    {
                        max = val;
                    }
                    else
                    {
                        int f = FunctionRelation.compare(val, Value.RelationType_greater, max, scope, null);
                        if (f == (-99) || f == 0)
                        {
                            throw new LocalizedRuntimeException("AU-PC-E001", "Max: List contains non-comparable elements {0} and {1} ", new Object[] { max, val });
                        }
                        if (f > 0)
                        {
                            max = val;
                        }
                    }
                }
            }
            else
            {
                if (v is ValueNull || v == null)
                {
                    return 0;
                }
                else if (v != null)
                {
                    max = v.evaluate(scope, null, typeof(ValueNumeric));
                }
            }
            if (max is ValueNumeric)
            {
                return (int)((ValueNumeric)max).getVal();
            }
            else
            {
                throw new Exception("Error evaluating max of " + v + ": " + max.ToString());
            }
        }

        public String Id
        {
            get { return this.getId(); }
        }

    }
}
