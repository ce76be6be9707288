/*
 * Evaluates a list of operands as a three-valued logical AND or OR, chosen by the operator char
 * given at construction. apply walks the single collection argument in order, evaluates each
 * operand to a ValueBoolean and stops at the first deciding value, so later operands are not
 * evaluated. ToString renders the same list joined by the operator word.
 */
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionAndOr : Function
    {
        #region Constants
        public static readonly char AND = 'A';
        public static readonly char OR = 'O';
        #endregion     
     
        #region Fields
        private char cOperator;
        #endregion

        #region Ctor
        public FunctionAndOr(char _operator_)
            : base("", new FunctionSignature("operands", null))
        {
            cOperator = _operator_;
        }
        #endregion
    
        #region Methods    
        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            Value arg = args[0];

            // The only argument must be the operand collection; anything else gives a
            // ValueInvalid.
            if (!(arg is ValueCollection))
                return new ValueInvalid("expected list of operands");
            
            ValueCollection argList = (ValueCollection)arg;
            ValueBoolean result = null;

            foreach (ValueCollectionItem listItem in argList)
            {
                Value op = listItem.getValue();
                Value ev = op.evaluate(scope, context, typeof(ValueBoolean));

                // An invalid operand stops the walk, and its ValueInvalid is returned unchanged.
                if (ev is ValueInvalid)
                    return ev;

                if (!(ev is ValueBoolean))
                {
                    return new ValueInvalid(
                        null,
                        1,
                        "argument {0} does not evaluate to a boolean", op);
                }

                /*
                  F&F	 F
                  F&T	 F
                  T&T	 T
                  F&1	 F
                  T&1	 1
                  1&1	 1
                 */
                ValueBoolean val = (ValueBoolean)ev;

                // For AND, the first false is returned at once. Otherwise an unknown replaces any
                // stored value, and a true is stored only while nothing is. E.g. true, unknown,
                // true yields the unknown, while true, true yields the first true instance.
                if (cOperator == AND)
                {
                    if (val.isFalse())
                        return val;

                    if (val.isUnknown())
                        result = val;

                    else if (result == null)
                        result = val;
                    // true and true = true
                }
                else if (cOperator == OR) {
                    // OR mirrors this: the first true returns at once, an unknown wins over false,
                    // and with only falses the first false instance is returned.
                    if (val.isTrue())
                        return val;

                    if (val.isUnknown())
                        result = val;

                    else if (result == null)
                        result = val;
                    // false or false = false
                }
            }
            // An empty list, or an operator char other than AND or OR once all operands pass the
            // checks, leaves result null and gives new ValueBoolean(0).
            if (result == null)
                return new ValueBoolean(0);

            return result;
        }

        public override string ToString(IList<Value> args)
        {
            if (args.Count != 1 || !(args[0] is ValueCollection))
                return "ERROR in AND/OR toString";

            ValueCollection argList = (ValueCollection)args[0];
            StringBuilder sb = new StringBuilder();
            IEnumerator<ValueCollectionItem> iterator = argList.GetEnumerator();
            // Reading one item ahead shows whether another operand follows, so no separator trails
            // the last one, e.g. "a and b and c".
            bool hasNext = iterator.MoveNext();
            while (hasNext) {
                ValueCollectionItem listItem = iterator.Current;
                hasNext = iterator.MoveNext();

                sb.Append(listItem.getValue().ToString());
                if (hasNext) {
                    if (cOperator == AND)
                        sb.Append(" and ");
                    else if (cOperator == OR)
                        sb.Append(" or ");
                }
            }
            return sb.ToString();
        }
        #endregion
    
        #region Accessors
        public char getOperator() { return cOperator; }

        public char Operator
        {
            get { return getOperator(); }
        }
        #endregion
    }
}
