/*
 * Combines two lists position by position: each pair of elements is passed to the given function,
 * and the results are collected, in order, into a new list. For example, join([1,2],[3,4],f) gives
 * [f(1,3), f(2,4)].
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Implementes the join-function, which combines 2 lists (which have to be of the same size) 
     * with a function into a new list
     */

    public class FunctionJoin : Function {

        public FunctionJoin() : base("join", new FunctionSignature(
                                                             "list1", typeof(ValueCollection),
                                                             "list2", typeof(ValueCollection),
                                                             "function", typeof(Function))) {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            ValueCollection vc1 = (ValueCollection)args[0];
            ValueCollection vc2 = (ValueCollection)args[1];
            Function func = (Function)args[2];
            // Lists of unequal length are rejected before any call, so no partial result is built.
            if (vc1.getCount() != vc2.getCount()) {
                return new ValueInvalid("Join: Both lists must contain the same number of elements");
            }

            // One argument list is reused and cleared on every pass, which means func receives the
            // same list object each time.
            IList<Value> a = new List<Value>();
            Value v;
            ValueCollection vc = new ValueList();
            IEnumerator<ValueCollectionItem> e1 = vc1.GetEnumerator();
            IEnumerator<ValueCollectionItem> e2 = vc2.GetEnumerator();
            // Both enumerators advance together. Because the counts are equal, they run out on the
            // same step.
            while (e1.MoveNext() && e2.MoveNext()) {
                ValueCollectionItem vc1i = e1.Current;
                ValueCollectionItem vc2i = e2.Current;
                a.Clear();
                a.Add(vc1i.getValue());
                a.Add(vc2i.getValue());
                v = FunctionCall.functionApply(func, a, scope, context);
                // Results are added unchecked, so an invalid value returned by func becomes a list
                // element rather than stopping the join.
                vc.add(v);
            }
            return vc;
        }
    }
}
