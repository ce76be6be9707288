/*
 * Script function now: takes no arguments and returns the current local date and time as a
 * datetime value. The clock is read anew on each call.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.functions {


    public class FunctionNow : Function {

        public FunctionNow() : base("now", new FunctionSignature()) {

        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            DateTime ts = DateTime.Now;
            return new ValueDateTime(ts);
        }

    }

}
