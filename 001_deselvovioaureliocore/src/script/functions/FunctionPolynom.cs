/*
 * Turns a list of coefficients into a callable polynomial. Each coefficient is evaluated to a
 * number, and the coefficients are written as expression text in powers of x. The text is parsed
 * with ValueParser, and the parsed expression is wrapped in a user function with the single
 * numeric parameter x.
 */
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Delivers apolynom created from a list of numbers
     * e.g. 
     * polynom( [1, 2, 3] ) = 1 + 2x + 3x^2
     */

    public class FunctionPolynom: Function {
    
	    public FunctionPolynom() :  base("polynom", new FunctionSignature("list", typeof(ValueCollection))) {
	    }
    
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueCollection vns = (ValueCollection) args[0];
		    if (vns.getCount() == 0) {
			    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "polynom: list is empty");
		    }
		    long n = 0;
		    StringBuilder sb = new StringBuilder();
		
		    foreach (ValueCollectionItem item in vns) {
                // Elements may be expressions. Anything that does not evaluate to a numeric value
                // stops the build.
                Value v = item.getValue().evaluate(scope, context, typeof(ValueNumeric));
			    if (!(typeof(ValueNumeric).IsAssignableFrom(v.GetType()))) {
				    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "polynom: list element {1} cannot be evaluated to a number", v);
			    }
			    ValueNumeric vn = (ValueNumeric) v;
			    double val = vn.getVal();
                // Zero coefficients write nothing, but n still advances so that later exponents
                // stay right: [1, 0, 3] becomes "1+3*x^2".
                if (val != 0) {
                    // A '+' is inserted only before a positive term that is not the first one
                    // written.
                    if (val > 0 && sb.Length > 0) {
                        sb.Append("+");
                    }
                    if (n == 0) {
                        sb.Append(vn.ToString());
                    } else if (n == 1) {
                        sb.Append(vn.ToString() + "*x");
                    } else {
                        sb.Append(vn.ToString() + "*x^" + n);
                    }
                }
			    n++;
		    }
		    // A list of only zeros would leave the text empty, so it becomes the constant "0".
		    if (sb.Length == 0) {
			    sb.Append("0");
		    }
		    System.IO.StringReader sr = new System.IO.StringReader(sb.ToString());
		    Scanner scanner = new Scanner(sr);
		    ValueParser vp = new ValueParser();
		    Value vPolynom = vp.parse(scanner, "FunctionPolynom");
            // A parse failure is returned as is instead of being wrapped in a function.
            if (vPolynom is ValueInvalid) return vPolynom;
		    FunctionSignature sig = new FunctionSignature("x", typeof(ValueNumeric));
            return new FunctionUser(sig, vPolynom);
	    }
    
    }

}
