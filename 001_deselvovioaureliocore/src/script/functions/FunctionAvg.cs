/*
 * Averages the numeric items of one collection argument; e.g. 2, 4 and 6 give a total of 12 over 3
 * items, then FunctionBasicMath.divide(12, 3). Each item is evaluated to a ValueNumeric and added
 * through FunctionBasicMath.add, so the numeric types' own add and divide do the arithmetic.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionAvg : Function
    {
        #region Ctor
        public FunctionAvg()
            : base("avg", new FunctionSignature("list", typeof(ValueCollection)))
        { }
        #endregion

        #region Methods
        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            // The cast throws InvalidCastException if the argument is not a ValueCollection.
            ValueCollection list = (ValueCollection)args[0];
            // lastValue holds the running total, and sum counts the items seen so far rather than
            // adding their values.
            ValueNumeric lastValue = null;
            double sum = 0;
                
            foreach (var item in list)
            {
                Value value = item.getValue().evaluate(scope, context, typeof(ValueNumeric));
                // A non-numeric item ends the walk with a ValueInvalid.
                if (!typeof(ValueNumeric).IsAssignableFrom(value.GetType()))
                {
                    return new ValueInvalid(
                        null,
                        1,
                        "Avg: list element no. {1} ({2}) is not a number", sum + 1, value);
                }
                ValueNumeric newValue = (ValueNumeric)value;
                if (lastValue == null)
                {
                    lastValue = newValue;
                }
                else
                {
                    Value result = FunctionBasicMath.add(lastValue, newValue);
                    // An invalid sum is returned as the error.
                    if (result is ValueInvalid)
                    {
                        return result;
                    }
                    if (!typeof(ValueNumeric).IsAssignableFrom(result.GetType()))
                    {
                        return new ValueInvalid(
                            null,
                            1,
                            "Avg: Could not add {1} and {2}", lastValue, newValue);
                    }
                    lastValue = (ValueNumeric)result;
                }
                sum++;
            }

            // An empty list is reported here instead of passing a null total into divide.
            if (sum == 0)
            {
                return new ValueInvalid(
                    null,
                    1,
                    "Avg: List is empty");
            }
            return FunctionBasicMath.divide(lastValue, new ValueNumeric(sum));
        }
        #endregion
    }
}
