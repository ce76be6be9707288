/*
 * Base for script values that hold an ordered sequence of items, each with a value and an optional
 * string key. Subclasses supply storage through add, GetEnumerator, getCount and the two getItemAt
 * overloads. This class builds script indexing on top of them: a numeric index counts from 1 and a
 * string index is a key. Reading a name from the collection maps it over every element, and
 * compareAll applies a relation between each element and a single value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes.valuemeasurement;

namespace de.selvovio.aurelio.core.script.datatypes
{
    public abstract class ValueCollection : Value, IEnumerable<ValueCollectionItem>
    {
        public ValueCollection(Location location)
            : base(location)
        {
        }

        public ValueCollection()
            : this(null)
        {
        }

        public override Value getValue(Value index, Context context)
        {
            return getValueAt(index);
        }

        /// <summary>
        /// An existing item is overwritten. A missing string key appends a new item under that key,
        /// and so does any other non-numeric index, using its ToString text as the key. A missing
        /// numeric index returns ValueInvalid instead, so assigning to position 5 of a 3-item list
        /// does not grow it.
        /// </summary>
        public override Value setValue(Value index, Value val, Context context)
        {
            ValueCollectionItem item = getItemAt(index);
            if (item != null)
            {
                item.setValue(val);
            }
            else if (index is ValueString)
            {
                add(val, ((ValueString)index).getVal());
            }
            else if (!(index is ValueNumeric))
            {
                add(val, index.ToString());
            }
            else
            {
                return new ValueInvalid("ListIndex out of Bounds");
            }
            return val;
        }

        public override Value getValue(string name, Context context)
        {
            // Projects the name across the elements and keeps their keys: reading a field from a
            // list of two records yields a ValueList of the two field values, in the same order.
            ValueCollection result = new ValueList();
            IEnumerator<ValueCollectionItem> iter = this.GetEnumerator();
            while (iter.MoveNext())
            {
                ValueCollectionItem element = iter.Current;
                result.add(element.getValue().getValue(name, context), element.getKey());
            }
            return result;
        }

        protected virtual ValueCollectionItem getItemAt(Value v)
        {
            if (v is ValueNumeric)
            {
                // Script indexes start at 1 while getItemAt(int) starts at 0, so index 1 reads
                // item 0; the cast to int drops any fraction.
                return getItemAt((int)((ValueNumeric)v).getVal() - 1);
            }
            else if (v is ValueString)
            {
                return getItemAt(((ValueString)v).getVal());
            }
            return getItemAt(v.ToString());
        }

        protected Value getValueAt(Value v)
        {
            if (v is ValueNumeric)
            {
                return getValueAt((int)((ValueNumeric)v).getVal() - 1);
            }
            else if (v is ValueString)
            {
                return getValueAt(((ValueString)v).getVal());
            }
            return getValueAt(v.ToString());
        }

        public Value getValueAt(int n)
        {
            ValueCollectionItem item = getItemAt(n);
            if (item != null)
            {
                return item.getValue();
            }
            // An out-of-range position yields a ValueInvalid carrying this collection's location
            // rather than an exception.
            return new ValueInvalid(getLocation(), ValueInvalid.SEV_ERROR, "ListIndex out of Bounds");
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ValueCollection))
            {
                return false;
            }
            ValueCollection that = (ValueCollection)obj;
            // Collections are equal when they have the same count and pairwise equal values in
            // order; keys and the concrete subclass are not compared.
            if (that.getCount() != getCount())
            {
                return false;
            }
            IEnumerator<ValueCollectionItem> i1 = this.GetEnumerator();
            IEnumerator<ValueCollectionItem> i2 = that.GetEnumerator();
            while (i1.MoveNext() && i2.MoveNext())
            {
                ValueCollectionItem item1 = i1.Current;
                ValueCollectionItem item2 = i2.Current;
                if (!item1.getValue().Equals((object)item2.getValue()))
                {
                    return false;
                }
            }
            return true;
        }

        public Value getValueAt(string key)
        {
            ValueCollectionItem item = getItemAt(key);
            if (item != null)
            {
                return item.getValue();
            }
            return new ValueInvalid(getLocation(), ValueInvalid.SEV_ERROR, "ListIndex: key not found");
        }

        public override string ToString()
        {
            // Example: a keyed item "a" holding 1 followed by an unkeyed 2 prints as {"a" => 1,2}.
            // The next element is fetched before appending, so a comma is written only between
            // items.
            StringBuilder result = new StringBuilder("{");
            IEnumerator<ValueCollectionItem> it = this.GetEnumerator();
            bool next = it.MoveNext();
            while (next)
            {
                ValueCollectionItem item = it.Current;
                next = it.MoveNext();
                if (item.getKey() != null)
                {
                    result.Append("\"" + item.getKey() + "\" => ");
                }
                result.Append(item.getValue().ToString());
                if (next)
                {
                    result.Append(",");
                }
            }
            result.Append("}");
            return result.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Exactly one side must be a collection. Each of its elements is compared with the other
        /// side through FunctionRelation.apply, and the results are collected, in element order and
        /// without keys, in a new ValueList. Two collections, or two non-collections, give
        /// ValueInvalid.
        /// </summary>
        public virtual Value compareAll(Value v1, int relationType, Value v2, Scope scope, Context context)
        {
            if (v1 is ValueCollection)
            {
                if (v2 is ValueCollection)
                {
                    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot compare values {1} and {2}", new object[] { v1, v2 });
                }
                ValueList result = new ValueList();
                ValueCollection iteratedItems = (ValueCollection)v1;
                foreach (ValueCollectionItem item in iteratedItems)
                {
                    Value element = functions.FunctionRelation.apply(item.getValue(), relationType, v2, scope, context);
                    result.add(element, null);
                }
                return result;
            }
            else
            {
                if (v2 is ValueCollection)
                {
                    ValueList result = new ValueList();
                    ValueCollection iteratedItems = (ValueCollection)v2;
                    foreach (ValueCollectionItem item in iteratedItems)
                    {
                        Value element = functions.FunctionRelation.apply(v1, relationType, item.getValue(), scope, context);
                        result.add(element, null);
                    }
                    return result;
                }
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "neither {1} nor {2} is a list", new object[] { v1, v2 });
            }
        }

        public abstract void add(Value v, string key);

        public void add(Value v) {
            add(v, null);
        }

        public abstract IEnumerator<ValueCollectionItem> GetEnumerator();

        public abstract int getCount();

        public abstract ValueCollectionItem getItemAt(int n);

        public abstract ValueCollectionItem getItemAt(string key);

        public abstract int Count
        {
            get;
        }
    }
}
