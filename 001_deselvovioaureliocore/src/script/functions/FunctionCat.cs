/*
 * Concatenates two collection arguments into a new ValueList: every item of the first, then every
 * item of the second, each added with its own value and key. The input collections are only read,
 * and the casts throw InvalidCastException if either argument is not a ValueCollection.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionCat : Function
    {
        #region Ctor
        public FunctionCat()
            : base("cat", new FunctionSignature("list1", typeof(ValueCollection),
                "list2", typeof(ValueCollection)))
        { }
        #endregion

        #region Methods
        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            ValueCollection list1 = (ValueCollection)args[0];
            ValueCollection list2 = (ValueCollection)args[1];
            ValueCollection result = new ValueList();

            foreach(var collection in list1)
                result.add(collection.getValue(), collection.getKey());

            foreach (var collection in list2)
                result.add(collection.getValue(), collection.getKey());

            return result;
        }
        #endregion
    }
}
