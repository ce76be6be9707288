/*
 * Evaluates a call expression: a subclass supplies the callee, and evaluate checks that it is a
 * Function, runs functionApply and may cache the result. functionApply fits the arguments to the
 * function's signature, padding omitted optional ones with ValueNull and coercing each to its
 * declared type. doApply then builds the final argument list entry by entry and, when a collection
 * meets a parameter with a more specific type, calls the function once per element and returns the
 * results as a list. Errors travel as ValueInvalid results rather than exceptions.
 */
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script {
    /*
     * Value resulting fom a call to a function
     */
    public abstract class FunctionCall : Value {
        /// <summary>
        /// With evaluateOnce, the first result is stored in pResult and returned by later evaluate
        /// calls even if scope or context have changed.
        /// </summary>
        protected bool evaluateOnce = false;

        protected Value pResult = null; // cache the result if evaluateOnce is set

        protected IList<Value> args;

        protected string functionName;

        public FunctionCall(IList<Value> args, Location location, bool evaluateOnce) : base(location) {
            this.args = args;
            this.evaluateOnce = evaluateOnce;
        }

        public FunctionCall(IList<Value> args, Location location) : base(location) {
            this.args = args;
            this.evaluateOnce = false;
        }

        public IList<Value> getArgs() {
            return args;
        }

        protected abstract Value getFunction(Scope pScope, Context pContext);

        //
        // Take one compound value argument and evaluate it
        //  return the result
        //
        override
        public Value evaluate(Scope scope, Context context, System.Type preferredReturnType) {
            if (evaluateOnce && pResult != null) {
                return pResult;
            }

            Value vFunctionValue = getFunction(scope, context);
            if (vFunctionValue is ValueInvalid) {
                return vFunctionValue;
            }

            // IsAssignableFrom accepts Function and its subclasses; any other callee becomes a
            // ValueInvalid naming it.
            if (!typeof(Function).IsAssignableFrom(vFunctionValue.GetType())) {
                return new ValueInvalid(getLocation(), ValueInvalid.SEV_ERROR, "Function-call on non-function {1}", vFunctionValue);
            }
            Function pFunction = (Function)vFunctionValue;

            Value vResult = functionApply(pFunction, args, scope, context);

            // ValueInvalid results built in functionApply and doApply have a null location, so
            // they get this call's location here.
            if ((vResult is ValueInvalid) && (null == vResult.getLocation())) {
                vResult.setLocation(getLocation());
            }

            if (null != preferredReturnType) {
                // A result not of the requested type is evaluated again with that type as
                // preference, leaving any conversion to the result's own evaluate.
                if (!preferredReturnType.IsAssignableFrom(vResult.GetType())) {
                    vResult = vResult.evaluate(scope, context, preferredReturnType);
                }
            }

            // Error results are cached too, so a failed call keeps returning the same
            // ValueInvalid.
            if (evaluateOnce) {
                pResult = vResult;
            }

            return vResult;
        }

        //
        // Apply function
        //  Iterate over its arguments, and check each argument
        //  Iterate over signature, and check the argument's type
        //
        static public Value functionApply(
                                            Function fnc,
                                            IList<Value> args,
                                            Scope scope,
                                            Context context) {
            int argNo = 0;
            int sigNo = 0;
            IList<Value> verifiedArgs = new List<Value>();
            FunctionSignature pSignature = fnc.getSignature();

            //
            // Check argument and expected type of function
            //
            if (args.Count > pSignature.size()) { //too many args!
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Wrong number of arguments in call to {1}", fnc.ToString());
            }

            // Walks the signature rather than the arguments, so verifiedArgs ends with one entry
            // per signature entry; e.g. signature (a, optional b) called with one argument yields
            // [a, ValueNull].
            while (sigNo < pSignature.size()) { //while we have signature entries:
                FunctionArgumentDescriptor argInfo = pSignature.at(sigNo);
                Value currentArg;

                if (args.Count > argNo) {
                    currentArg = args[argNo];
                }
                else { // need more args
                    if (argInfo.isOptional) { // if arg is optional
                        currentArg = new ValueNull(); // then use null
                    }
                    else { // else throw an error
                        string functionname = fnc.ToString();
                        return new ValueInvalid(null,
                            1,
                            "Wrong number of arguments in call to {1}",
                            functionname);
                    }
                }


                //
                //
                // Argument Processing
                if (null != argInfo.pExpectedType) {
                    // ValueNull, including the padding above, is left as is; other arguments are
                    // evaluated with the declared type as preference, which may produce a
                    // ValueInvalid that doApply later returns unchanged.
                    if (!(currentArg is ValueNull)) { // do not evaluate null variables against the expected type!
                        currentArg = currentArg.evaluate(scope, context, argInfo.pExpectedType);
                    }
                }

                verifiedArgs.Add(currentArg);

                sigNo++;
                argNo++;
            }
            //
            // End Argument Checking
        
            //
            // Evaluate
            //

            IList<Value> pOriginalArgs = new List<Value>();

            int iArgNo = 0;
            int iSigNo = 0;
            Value currentArg0 = null;

            Value vResult;

            // A signature with no entries calls apply directly, so checkSignature is not
            // consulted.
            if (verifiedArgs.Count == 0) {
                vResult = fnc.apply(verifiedArgs, scope, context);
            }
            else {
                currentArg0 = verifiedArgs[iArgNo];
                // The coerced arguments become doApply's args, and the empty pOriginalArgs becomes
                // the accumulator it fills, starting at signature and argument position 0.
                vResult = doApply(fnc, verifiedArgs, scope, pOriginalArgs, currentArg0, iSigNo, iArgNo, context);
            }
            
            return vResult;
        }

        //
        // apply a function with error checking
        //
        //
        static public Value doApply(
                                    Function fnc,
                                    IList<Value> args,
                                    Scope scope,
                                    IList<Value> verifiedArgs,
                                    Value currentArg,
                                    int sig,
                                    int arg,
                                    Context context) {
            // args is read but never changed; verifiedArgs is an accumulator shared with recursive
            // calls, and argsize records its length on entry so the loop at the end can pop
            // whatever this call appended, letting every broadcast element reuse the same prefix.
            Value ret = null;
            int argsize = verifiedArgs.Count;
            FunctionSignature pSignature = fnc.getSignature();
            bool bDone = false;
            while (false == bDone) {
                FunctionArgumentDescriptor argInfo = pSignature.at(sig);

                //
                // Will result in recursion
                //  if either argument or function 
                //    accept or allow sources to be collections.
                //
                //  if actual argument is a collection then at least 
                //    one signature entry must declare
                //    that it accepts a collection... this is only collections
                //

                if ((currentArg is ValueCollection)
                    && (argInfo.pExpectedType != typeof(ValueCollection))
                    && (argInfo.pExpectedType != typeof(Value))
                    && (argInfo.pExpectedType != null)) {
                    // Broadcast: a parameter typed ValueCollection or Value, or untyped, takes a
                    // collection whole; any other type gets one call per element. E.g. f(x, y)
                    // with x = [1, 2] and y = 3 recurses with 1, appends 1 and 3 and calls f(1,
                    // 3), then does the same with 2, returning [f(1, 3), f(2, 3)]; a collection in
                    // y too gives nested lists.
                    ValueCollection valcol = (ValueCollection)currentArg;
                    ValueCollection result = new ValueList();
                    int innerArg = arg; // inner iteration does not suffer from outer iteration
                    int innerSig = sig;

                    foreach (ValueCollectionItem item in valcol) {
                        Value innerResult = doApply(
                                fnc,
                                args,
                                scope,
                                verifiedArgs,
                                item.getValue(),
                                innerSig,
                                innerArg,
                                context);
                        // Results are added without keys, and a ValueInvalid from one element
                        // becomes a list entry instead of stopping the loop.
                        result.add(innerResult, null);
                    }

                    ret = result;
                    bDone = true;
                }
                else if (currentArg is ValueInvalid) { // preserve Invalid type.
                    ret = currentArg;
                    bDone = true;
                }
                else {
                    // 
                    // An argument is not a collection
                    //

                    // Argument Processing
                   
                    if (!(currentArg is ValueNull)) { // do not evaluate null variables against the expected type!
                        if (null != argInfo.pExpectedType) {
                            // Coercion runs only when the runtime type does not fit, so arguments
                            // that functionApply already brought to the declared type pass
                            // through, while broadcast elements are coerced here for the first
                            // time.
                            if (!argInfo.pExpectedType.IsAssignableFrom(currentArg.GetType())) { // if wrong argument type
                                Value newCurrentArg = currentArg.evaluate(scope, context, argInfo.pExpectedType);
                                currentArg = newCurrentArg;
                            }
                        }
                    }

                    verifiedArgs.Add(currentArg);

                    //
                    //
                    // Argument checking complete.

                    if (verifiedArgs.Count == args.Count) {

                        // 0 means the arguments fit and apply runs, -1 a count mismatch, and any
                        // other value is reported as the number of the argument with the wrong
                        // type.
                        int res = fnc.checkSignature(verifiedArgs);
                        switch (res) {
                            case 0: // success!
                                ret = fnc.apply(verifiedArgs, scope, context);
                                break;
                            case -1:
                                ret = new ValueInvalid(
                                                        null,
                                                        1,
                                                        "Wrong number of arguments in call to {1}",
                                                        fnc.ToString());
                                break;
                            default:
                                ret = new ValueInvalid(
                                                        null,
                                                        1,
                                                        "Argument no. {1} of Function {2} has wrong type",
                                                        res,
                                                        fnc.ToString(verifiedArgs));
                                break;
                        }

                        bDone = true;
                    }
                    else { // we have at least one more argument, so move to the next Signature entry
                        // As called from functionApply, args holds one entry per signature entry,
                        // so sig and arg advance together and args[arg] stays in range.
                        sig++;
                        arg++;
                        currentArg = args[arg];
                    }
                }
            } //while not done

            while (verifiedArgs.Count != argsize) {
                verifiedArgs.RemoveAt(verifiedArgs.Count -1);
            }
            return ret;
        } // end FunctionApply with error checking

        public override string ToString() {
            StringBuilder buffer = new StringBuilder();
            // The callee is resolved against a fresh VariableScope and a null context, not the
            // scope of any real call.
            VariableScope scope = new VariableScope();
            Value f = getFunction(scope, null);
            if (f is Function) {
                Function _function = (Function)f;
                buffer.Append("(" + _function.ToString(args) + ")");
            }
            else {
                buffer.Append(f.ToString() + "(");
                IEnumerator<Value> e = args.GetEnumerator();
                bool more = e.MoveNext();
                while (more) {
                    Value item = e.Current;
                    // The enumerator is advanced before the item is written, so a comma is added
                    // only when another item follows.
                    more = e.MoveNext();

                    buffer.Append(item.ToString());
                    if (more) {
                        buffer.Append(",");
                    }
                }
                buffer.Append(")");
            }

            return buffer.ToString();
        }

        public override Value assignTo(Value val, Scope scope, Context context) {
            // A Function target receives the argument list together with the value; a non-function
            // callee is assigned to directly, and a failed lookup is returned unchanged.
            Value function = getFunction(scope, context);
            if (function is ValueInvalid) {
                return function;
            }
            if (typeof(Function).IsAssignableFrom(function.GetType())) {
                Function _function = (Function)function;
                return _function.assignTo(args, val, scope, context);
            }
            else {
                return function.assignTo(val, scope, context);
            }
        }

        public IList<Value> Args {
            get {
                return getArgs();
            }
        }
    }
}
