/*
 * Script conditional whose condition arrives as a boolean. apply evaluates only the chosen branch,
 * so the other branch is never evaluated, and ToString renders the call back as If/Then/Else text.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {

    /**
     * Implementes the if(). 
     */

    public class FunctionIf: Function {
    
	    public FunctionIf() : base("if", new FunctionSignature("cond", typeof(ValueBoolean), "then", null, "else", null)) {
	    }
	
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueBoolean cond = (ValueBoolean) args[0];
		    Value vThen = args[1];
		    Value vElse = args[2];
		    if (cond.isTrue()) {
			    return vThen.evaluate(scope, context);
		    }
		    // A boolean can be neither true nor false. In that case neither branch is evaluated,
		    // and a boolean of value 0 spanning from the condition to the else branch is returned.
		    if (cond.isFalse()) {
			    return vElse.evaluate(scope, context);
		    }
            return new ValueBoolean(0, new Location(cond.getLocation(), vElse.getLocation()));
	    }
    
	    public override string ToString(IList<Value> args) {
		    Value cond = args[0];
		    Value vThen = args[1];
		    Value vElse = args[2];
            String s = "If " + cond.ToString() + " Then ";
		    s += vThen.ToString();
		    // An else branch that is a false boolean is left out of the text, so the result reads
		    // just "If … Then …".
		    if (vElse is ValueBoolean) {
			    ValueBoolean vb = (ValueBoolean) vElse;
			    if (vb.isFalse()) {
				    return s;
			    }
		    }
		    s += " Else ";
		    s += vElse.ToString();
		    return s;
	    }
    
    }

}
