/*
 * Script function length: returns the element count of a list as a number, which is 0 for an empty
 * list.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Calculates the lentgh of a list.
     */

    public class FunctionLength: Function {
    
	    public FunctionLength() : base( "length", new FunctionSignature("list", typeof(ValueCollection))) {
	    }
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueCollection l = (ValueCollection) args[0];
		    return new ValueNumeric(l.getCount());
	    }
    }

}
