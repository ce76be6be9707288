/*
 * Script function not: negates a boolean and prints itself as "!" followed by its argument.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {

    /**
     * Implements neagtion of an expression
     */

    public class FunctionNot: Function {
    
	    public FunctionNot() : base("not", new FunctionSignature("arg", typeof(ValueBoolean))) {
	    }
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueBoolean vb = (ValueBoolean) args[0];
		    // Negates the boolean's numeric value, so its sign flips and a value of 0 stays 0.
		    return new ValueBoolean(-vb.getVal());
	    }
	
	    public override String ToString(IList<Value> args) {
		    string s = "!";
		    // A null list or a wrong argument count prints as a bare "!".
		    if (args != null && args.Count == 1) {
			    Value v = args[0];
			    s += v.ToString();
		    }
		    return s;
	    }
    }

}
