/*
 * Matches a regular expression given as the second argument against the whole first string and
 * returns the text of every group capture as a list of strings. An invalid pattern yields an
 * invalid value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
    /**
     * Delivers a list of all matches using a regular
     * expression. E.g.
     * match('30.07.2007', '([\d]+).([\d]+).([\d]+)') =
     * [ '30.07.2007', '30', '07', '2007' ]
     * Non-matching strings render empty lists
     */

    public class FunctionMatch: Function {
    
	    public FunctionMatch() :  base("match", new FunctionSignature("string1", typeof(ValueString), "string2", typeof(ValueString))) {
	    }
	
	
	    public override Value apply(IList<Value> args, Scope scope, Context context) {
		    ValueString s1 = (ValueString) args[0];
		    ValueString s = (ValueString) args[1];
            Match m;
            try {
                // Building the Regex throws on a malformed pattern. The exception text is put into
                // the invalid value.
                m = new Regex(s.getVal()).Match(s1.getVal());
            } catch (Exception ex) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "match: error in regular expression:" + ex.ToString());
            }
            ValueCollection ret = new ValueList();
            // Only a whole-string match counts: the first match must be as long as the input,
            // otherwise the empty list is returned.
            if (!m.Success || m.Groups.Count < 1 || m.Groups[0].Length != s1.getVal().Length) {
                return ret;
            }
            // Every capture of each group is added, starting with group 0. A repeated group adds
            // one element per capture, and a group that took no part adds none, which shifts the
            // positions of later elements.
            for (int i = 0; i < m.Groups.Count; i++) {
                CaptureCollection cc = m.Groups[i].Captures;
                for (int j = 0; j < cc.Count; j++) {
                    ret.add(new ValueString(cc[j].Value));
                }
            }
            return ret;
	    }
    
    }

}
