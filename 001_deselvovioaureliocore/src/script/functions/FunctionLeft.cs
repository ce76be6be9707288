/*
 * Script function left. The requested count is cut to an int and clamped to the string's bounds,
 * so it never throws.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Delivers the first num characters of a string. E.g. 
     * left('Jupiter', 3) = 'Jup'.
     */

    public class FunctionLeft : Function {
    
	    public FunctionLeft() : base("left", new FunctionSignature("string", typeof(ValueString), "num", typeof(ValueNumeric))) {
	    }
    
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueString s = (ValueString) args[0];
		    ValueNumeric n = (ValueNumeric) args[1];
		    string val = s.getVal();
		    int num = (int) n.getVal();
		    // Examples: left('Jupiter', 10) clamps to 7 and returns the whole word; a negative
		    // count gives ''; 2.9 is cut to 2.
		    if (num > val.Length) num = val.Length;
		    if (num < 0) num = 0;
            string sLeft = val.Substring(0, num);
            return new ValueString(sLeft);
	    }
    }

}
