/*
 * Implements the := assignment. The first argument performs the assignment through its own
 * assignTo, given the second argument, the scope and the context, and that call's result is
 * returned. ToString renders the expression as "x := 5".
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
    public class FunctionAssign : Function
    {
        #region Ctor
        public FunctionAssign()
            : base(null, new FunctionSignature("Ident", null, "Value", typeof(Value)))
        { }
        #endregion
    
        #region Methods
        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            Value lValue = args[0];
            Value rValue = args[1];
        
            return lValue.assignTo(rValue, scope, context);
        }

        public override string ToString(IList<Value> args)
        {
            Value lValue = args[0];
            Value rValue = args[1];
            return lValue.ToString() + " := " + rValue.ToString();
        }
        #endregion
    }
}
