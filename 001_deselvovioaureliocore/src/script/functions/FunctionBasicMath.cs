/*
 * Applies one of seven binary operators, chosen by a char at construction, to two numeric values,
 * and renders the expression as text. apply casts both arguments to ValueNumeric and hands them to
 * the matching static helper, and FunctionAvg reuses these helpers. Each helper rejects a null
 * operand, then lets the operand of the more derived runtime type do the work, passing (v1, v2) in
 * that order.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    /**
     * Vector args = Value1 cOperator Value2
     */
    public class FunctionBasicMath : Function
    {
        #region Fields
        /// <summary>
        /// Holds one of '+', '-', '*', '/', '%', 'X' for xor, or '^'; any other char makes apply
        /// return ValueInvalid.
        /// </summary>
        private char cOperator;
        #endregion

        #region Ctor
        public FunctionBasicMath(char _operator_)
            : base(null, new FunctionSignature("a", typeof(ValueNumeric), "b", typeof(ValueNumeric)))
        {
            this.cOperator = _operator_;
        }
        #endregion
    
        #region Methods
        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            // The casts throw InvalidCastException if an argument is not a ValueNumeric.
            ValueNumeric arg1 = (ValueNumeric)args[0];
            ValueNumeric arg2 = (ValueNumeric)args[1];
            Value result = null;
        
            switch(cOperator) {
                case '+': result = add(arg1, arg2); break;
                case '-': result = subtract(arg1, arg2); break;
                case '*': result = multiply(arg1, arg2); break;
                case '/': result = divide(arg1, arg2); break;
                case '%': result = modulo(arg1, arg2); break;
                case 'X': result = xOR(arg1, arg2); break;
                case '^': result = exp(arg1, arg2); break;
            }
            // result stays null only when no case matched the operator char.
            if (result == null) {
                return new ValueInvalid(
                    null,
                    1,
                    "Error in apply ");
            }
            return result;
        }

        public override String ToString(IList<Value> args)
        {
            // Renders exactly two arguments, e.g. "a+b", "a^b" or, for 'X', "a xor b"; any other
            // count returns an error text.
            if (args.Count != 2) return "Error in toString: Vector contains wrong number of elements";
        
            Value arg1 = args[0];
            Value arg2 = args[1];
            String s1 = arg1.ToString(), s2 = arg2.ToString();

            switch (cOperator)
            {
                case 'X':
                    s1 += " xor ";
                    break;
                default:
                    s1 += cOperator;
                    break;
            }

            s1 += s2;
        
            return s1;
        }
        #endregion
        
        #region Utility
        public static Value add(ValueNumeric v1, ValueNumeric v2)
        {
            if (v1 == null || v2 == null)
                return new ValueInvalid(
                    null,
                    1,
                    "Error in add: NULL-Pointer given");

            // If v1's type is v2's type or derived from it, v1 performs the call, and equal types
            // land here. E.g. with D derived from ValueNumeric, add(D, ValueNumeric) calls the D
            // instance here, while add(ValueNumeric, D) falls to the next test.
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.add(v1, v2);
            }

            // Otherwise v2 performs the call if its type derives from v1's, still receiving v1 as
            // the first argument.
            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.add(v1, v2);
            }

            // Neither runtime type derives from the other, so no operand can be chosen.
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.add");            
        }
    
        public static Value subtract(ValueNumeric v1, ValueNumeric v2)
        {
            if ((v1 == null) || (v2 == null))
                return new ValueInvalid(
                    null,
                    1,
                    "Error in substract: NULL-Pointer given");

            // This uses the same dispatch as add, and v1 stays the first argument in both
            // branches.
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.subtract(v1, v2);
            }

            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.subtract(v1, v2);
            }
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.substract");
        }

        public static Value multiply(ValueNumeric v1, ValueNumeric v2)
        {
            if ((v1 == null) || (v2 == null)) {
                return new ValueInvalid(
                    null,
                    1,
                    "Error in FunctionBasicMath.multiply: NULL-Pointer given");
            }
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.multiply(v1, v2);
            }
            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.multiply(v1, v2);
            }
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.multiply");
        }

        public static Value divide(ValueNumeric v1, ValueNumeric v2)
        {
            if (v1 == null || v2 == null) {
                return new ValueInvalid(
                    null,
                    1,
                    "Error in FunctionBasicMath.divide: NULL-Pointer given");
            }
            // Uses the same dispatch as add, with the dividend v1 passed first whichever instance
            // runs the call.
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.divide(v1, v2);
            }
            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.divide(v1, v2);
            }
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.multiply");
        }

        public static Value exp(ValueNumeric v1, ValueNumeric v2)
        {
            if (v1 == null || v2 == null) {
                return new ValueInvalid(
                    null,
                    1,
                    "Error in FunctionBasicMath.exp: NULL-Pointer given");
            }
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.exp(v1, v2);
            }

            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.exp(v1, v2);
            }
        
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.exp");
        }

        public static Value xOR(ValueNumeric v1, ValueNumeric v2)
        {
            if (v1 == null || v2 == null)
                return new ValueInvalid(
                    null,
                    1,
                    "Error in FunctionBasicMath.xor: NULL-Pointer given");

            // Uses the same dispatch as add, so an operand of unrelated type gives the
            // internal-error ValueInvalid below.
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.xOR(v1, v2);
            }
            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.xOR(v1, v2);
            }
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.xor");
        }

        public static Value modulo(ValueNumeric v1, ValueNumeric v2)
        {
            if (v1 == null || v2 == null) {
                return new ValueInvalid(
                    null,
                    1,
                    "Error in FunctionBasicMath.modulo: NULL-Pointer given");
            }
            if (v2.GetType().IsAssignableFrom(v1.GetType())) {
                return v1.modulo(v1, v2);
            }
            if (v1.GetType().IsAssignableFrom(v2.GetType())) {
                return v2.modulo(v1, v2);
            }
            return new ValueInvalid(
                null,
                1,
                "Internal error in BasicMath.modulo");
        }
        #endregion
    }
}
