/*
 * Runs a function defined in script by evaluating the stored body expression in a new scope where
 * each declared parameter name is bound to the matching call argument. Parameters with an expected
 * type are evaluated in the caller's scope before binding. Parameters without one are bound as the
 * unevaluated argument expression. ToString renders the definition as script text.
 */
using System;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary>Represents a user defined function</summary>
	public class FunctionUser:Function
	{
		/// <summary>The expression that forms the body of the function</summary>
		private Value pExpr;
		
        /// <summary>
        /// The body is stored as given. apply returns an invalid value when it is null.
        /// </summary>
        public FunctionUser(System.String name, FunctionSignature sig, Value expr):base(name, sig)
		{
			pExpr = expr;
		}

        public FunctionUser(FunctionSignature sig, Value expr):base("functionuser",sig)
		{
			pExpr = expr;
		}

        public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope, Context context)
		{
            if (pExpr == null)
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Internal Error in FunctionUser::apply()");
            // For an AliasScope the alias is duplicated on top of a new variable scope under the
            // alias's parent scope. In every other case the new variable scope is a direct child
            // of the caller's scope. Parameters are bound in this new scope.
            Scope localScope;
            if (scope is AliasScope)
            {
                AliasScope asp = (AliasScope)scope;
                localScope = asp.duplicate(new VariableScope(asp.getParentScope()));
            }
            else 
            {
                localScope = new VariableScope(scope);
            }
            System.Collections.Generic.IEnumerator<FunctionArgumentDescriptor> argTypeDescriptions = sig.GetEnumerator();
            System.Collections.Generic.IEnumerator<Value> argIter = args.GetEnumerator();
            // The argument count must equal the parameter count exactly, so the loop below pairs
            // every argument with a descriptor.
            if (sig.size() != args.Count)
                return new ValueInvalid(pExpr.getLocation(), ValueInvalid.SEV_ERROR, "Wrong number of arguments in call of user function {1}", new object[] { pExpr });
            while (argIter.MoveNext() && argTypeDescriptions.MoveNext())
            {
                Value argVal = (Value)argIter.Current;
                FunctionArgumentDescriptor argDesc = (FunctionArgumentDescriptor)argTypeDescriptions.Current;
                // A null expected type marks a lazy parameter: the argument is bound as the
                // unevaluated expression, and only the body evaluates it.
                if (argDesc.pExpectedType != null) 
                {
					argVal = argVal.evaluate(scope, context);
                }
                localScope.setValue(argDesc.sName, argVal, context);
			}

            Value ret = pExpr.evaluate(localScope, context);
            // An invalid result has its location cleared before it is returned to the caller.
            if (ret is ValueInvalid)
            {
                ret.setLocation(null);
            }
            return ret;
        }
		
		public override System.String ToString()
		{
            StringBuilder s = new StringBuilder("function(");
            System.Collections.Generic.IEnumerator<FunctionArgumentDescriptor> argTypeDescriptions = sig.GetEnumerator();
            // MoveNext runs before the current parameter is appended, so notFirst tells whether
            // another parameter follows and a comma is needed. The output looks like
            // "function(x:<type name>,y:lazy) " followed by the body.
            bool notFirst = argTypeDescriptions.MoveNext();
            while (notFirst)
            {
                FunctionArgumentDescriptor argDesc = (FunctionArgumentDescriptor)argTypeDescriptions.Current;
                notFirst = argTypeDescriptions.MoveNext();
                s.Append(argDesc.sName);
                if (argDesc.pExpectedType != null)
                {
                    s.Append(":");
                    s.Append(Value.typeName(argDesc.pExpectedType));
                }
                else
                {
                    s.Append(":");
                    s.Append("lazy");
                }
                if (notFirst)
                {
                    s.Append(",");
                }
            }
            s.Append(") ");
            s.Append(pExpr.ToString());
            return s.ToString();
		}
    }
}
