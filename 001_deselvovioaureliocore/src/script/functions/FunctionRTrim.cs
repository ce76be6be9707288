/*
 * Script function rtrim: trims the right side of its string argument through StringUtil with the
 * TrimRight option and returns a new script string.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Trims the right side of a string.
     */

    public class FunctionRTrim : Function {
    
	    public FunctionRTrim() : base("rtrim", new FunctionSignature("str", typeof(ValueString))) {
	    }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            ValueString s = (ValueString)args[0];
            string val = s.getVal();
            return new ValueString(StringUtil.trim(val, StringUtil.TrimOptions.TrimRight));
        }
    }

}
