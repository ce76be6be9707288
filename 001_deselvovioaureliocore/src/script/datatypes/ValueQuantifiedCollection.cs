/*
 * Wraps a collection produced by any() or all() so that a relation against it is decided by
 * counting matches, instead of yielding a list of per-element results. Storage calls go straight
 * to the wrapped collection. compareAll and doCompare evaluate the threshold into a
 * CompareContext, apply the relation element by element, and stop as soon as the count settles the
 * answer. When both sides are quantified, each element of the left side is checked against the
 * right side under the right side's own threshold. In a boolean context, evaluate compares the
 * collection with true.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script.datatypes
{
    public class ValueQuantifiedCollection : ValueCollection
    {
        private ValueCollection wrappedCollection;
        private QuantifierOperation setOperation;
        /// <summary>
        /// The unevaluated threshold argument from any() or all(). It is evaluated on each compare,
        /// and a null result picks the default for the operation.
        /// </summary>
        private Value threshold;

        public ValueQuantifiedCollection(ValueCollection wrappedCollection, QuantifierOperation setOperation, Value v2)
        {
            this.wrappedCollection = wrappedCollection;
            this.threshold = v2;
            this.setOperation = setOperation;
        }

        /// <summary>
        /// Turns the threshold into a count. A positive number is used as is, with any fraction
        /// dropped by the cast. A script null means every element for ALL and one element for ANY.
        /// Zero, negative or other values give null, which callers report as an invalid threshold.
        /// Example: all over 4 items with no threshold gives t = 4; any(list, 2) gives t = 2.
        /// </summary>
        static private CompareContext makeCompareContext(Value threshold, Scope scope, Context context, long count, QuantifierOperation quantifierOperation)
        {
            long t;
            Value res = threshold.evaluate(scope, context, typeof(ValueNumeric));
            if (res is ValueNumeric)
            {
                t = (long)((ValueNumeric)res).getVal();
                if (t <= 0)
                {
                    return null;
                }
            }
            else if (res is ValueNull)
            {
                t = quantifierOperation == QuantifierOperation.ALL ? count : 1;
            }
            else
            {
                return null;
            }
            return new CompareContext(t, count);
        }

        private class CompareContext
        {
            /// <summary>
            /// threshold is how many true results are needed, found is how many have been seen so
            /// far, and rest is how many elements remain after the current one.
            /// </summary>
            private long threshold;
            private long found;
            private long rest;
            public CompareContext(long t, long rest)
            {
                threshold = t;
                this.rest = rest;
            }

            /// <summary>
            /// checks whether any(all) has to be true(false), regarding treshold, <br>
            /// returns false to continue execution otherwise returns the value
            /// </summary>
            public bool canReturn(Value v)
            {
                // Decremented first, so rest already excludes the value being judged. Example with
                // threshold 3 over three items: a true then a false leaves found 1 and rest 1, and
                // 1 + 1 < 3, so the false value is returned as the result. An invalid value ends
                // the loop immediately and is returned.
                rest--;
                if (v is ValueInvalid)
                {
                    return true;
                }
                if (v.isTrue())
                {
                    found++;
                }
                //exit if threshold is reached
                if (found >= threshold)
                {
                    return true;
                }
                //exit if threshold cannot be reached anymore
                if (found + rest < threshold && !v.isTrue())
                {
                    return true;
                }
                return false;
            }
        }

        public override Value compareAll(Value v1, int relationType, Value v2, Scope scope, Context context)
        {
            // The threshold and count come from this instance, whichever of v1 and v2 is iterated.
            CompareContext compareContext = makeCompareContext(threshold, scope, context, getCount(), setOperation);
            if (compareContext == null)
            {
                return new ValueInvalid("Any: invalid threshold: " + threshold.ToString());
            }
            if (v1 is ValueQuantifiedCollection)
            {
                ValueQuantifiedCollection iteratedItems = (ValueQuantifiedCollection)v1;
                foreach (ValueCollectionItem item in iteratedItems)
                {
                    Value element = doCompare(item.getValue(), relationType, v2, scope, context);
                    if (compareContext.canReturn(element))
                    {
                        return element;
                    }
                }
                // Reached when the loop ends without a decision, for example on an empty
                // collection, so the result is false.
                return new ValueBoolean(false);
            }
            if (v2 is ValueQuantifiedCollection)
            {
                ValueQuantifiedCollection iteratedItems = (ValueQuantifiedCollection)v2;
                foreach (ValueCollectionItem item in iteratedItems)
                {
                    Value element = FunctionRelation.apply(v1, relationType, item.getValue(), scope, context);
                    if (compareContext.canReturn(element))
                    {
                        return element;
                    }
                }
                return new ValueBoolean(false);
            }
            return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "neither {1} nor {2} is a list", new object[] { v1, v2 });
        }

        /// <summary>
        /// Stateless form of the same test: the caller supplies found, rest and threshold, and a
        /// true value is counted as found + 1 before the comparison.
        /// </summary>
        public bool canReturn(Value v, long found, long rest, long threshold)
        {
            if (v is ValueInvalid)
            {
                return true;
            }
            // if a single value is true and it raises the count to the threshold return true 
            if (v.isTrue() && found + 1 >= threshold)
            {
                return true;
            }
            // if a single value is false, and we cannot count high enough to the threshold, return false
            if (!v.isTrue() && (found + rest < threshold))
            {
                return true;
            }
            return false;
        }

        private Value doCompare(Value v1, int relationType, Value v2, Scope scope, Context context)
        {
            // A quantified right-hand side gets its own CompareContext from its own threshold and
            // count, so each left element is judged against the whole right side before the outer
            // count takes it.
            if (v2 is ValueQuantifiedCollection)
            {
                ValueQuantifiedCollection iteratedItems = (ValueQuantifiedCollection)v2;
                CompareContext compareContext2 = makeCompareContext(iteratedItems.threshold, scope, context, iteratedItems.getCount(), iteratedItems.getSetOperation());
                if (compareContext2 == null)
                {
                    return new ValueInvalid("Any: invalid threshold: " + iteratedItems.threshold.ToString());
                }
                foreach (ValueCollectionItem item in iteratedItems)
                {
                    Value element = FunctionRelation.apply(v1, relationType, item.getValue(), scope, context);
                    if (compareContext2.canReturn(element))
                    {
                        return element;
                    }
                }
                return new ValueBoolean(false);
            }

            // A plain collection on either side at this level gives ValueInvalid; only
            // non-collections reach FunctionRelation.apply.
            if (v1 is ValueCollection || v2 is ValueCollection)
            {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot compare values {1} and {2}", new object[] { v1, v2 });
            }
            return FunctionRelation.apply(v1, relationType, v2, scope, context);
        }


        public override void add(Value v, string key)
        {
            wrappedCollection.add(v, key);
        }

        public override int getCount()
        {
            return wrappedCollection.getCount();
        }

        public override ValueCollectionItem getItemAt(int n)
        {
            return wrappedCollection.getItemAt(n);
        }

        public override ValueCollectionItem getItemAt(string key)
        {
            return wrappedCollection.getItemAt(key);
        }

        public override IEnumerator<ValueCollectionItem> GetEnumerator()
        {
            return wrappedCollection.GetEnumerator();
        }

        public ValueCollection getWrappedCollection()
        {
            return wrappedCollection;
        }

        public QuantifierOperation getSetOperation()
        {
            return setOperation;
        }

        public override Value evaluate(Scope scope, Context context, System.Type preferredReturnType)
        {
            // In a boolean context the collection stands for its quantifier applied to its
            // elements compared with true; for example, any(list) is true once the threshold of
            // true elements is met. Other requested types fall back to the base evaluation, which
            // receives no preferred type.
            if (preferredReturnType != null)
            {
                if (typeof(de.selvovio.aurelio.core.script.datatypes.ValueBoolean).IsAssignableFrom(preferredReturnType))
                {
                    ValueBoolean valueBoolean = new ValueBoolean(true);
                    return compareAll(this, FunctionRelation.EQUAL, valueBoolean, scope, context);
                }
            }

            return base.evaluate(scope, context);
        }

        public override int Count
        {
            get
            {
                return this.getCount();
            }
        }

        public QuantifierOperation SetOperation
        {
            get
            {
                return this.getSetOperation();
            }
        }

        public ValueCollection WrappedCollection
        {
            get
            {
                return this.getWrappedCollection();
            }
        }
    }
}
