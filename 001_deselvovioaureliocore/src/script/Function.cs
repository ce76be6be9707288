/*
 * Base for script functions, which are themselves script values. Each has a name and a required
 * signature, and subclasses implement apply to compute a result from already evaluated arguments.
 * checkSignature lets callers validate arguments against the signature before calling apply.
 * Functions cannot be assignment targets, and they render as their name or as a call expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script
{
	public abstract class Function : Value
	{
		protected FunctionSignature sig;
		protected String name;

		public abstract Value apply(IList<Value> args, Scope scope, Context context);

		public Function(String name, FunctionSignature sig)
		{
			// A missing signature fails at construction, so every instance starts with one.
			if (sig == null)
			{
				throw new Exception("Function " + name + " has no signature");
			}
			this.sig = sig;
			this.name = name;
		}

		public FunctionSignature getSignature()
		{
			return sig;
		}

		/// <summary>
		/// Returns 0 when the arguments fit, -1 when their count differs from the signature, and
		/// otherwise the 1-based position of the first mismatching argument; a number passed where
		/// the second parameter expects a string gives 2.
		/// </summary>
		public int checkSignature(IList<Value> args) {
             FunctionSignature sig =  getSignature();
             if(args.Count != sig.size()) {
                return -1;
             }
             for(int i = 0; i < args.Count; ++i) {
                    FunctionArgumentDescriptor fArg = sig.at(i);
                    Value arg = args[i];
                    if(fArg.pExpectedType != null) {
                        Type expForm = fArg.pExpectedType;
                        if(!expForm.IsAssignableFrom(arg.GetType())) {
                            // A type mismatch is tolerated only when the parameter is optional and
                            // the argument is a null value.
                            if(!fArg.isOptional || !(arg is ValueNull))
                                return i+1;
                        }
                    }
             }
             return 0;
        }

		public virtual Value assignTo(IList<Value> args, Value src, Scope scope, Context context) {
	        return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Left side cannot be assigned to");
        }

		/// <summary>
		/// Renders a call such as append(a,b), with arguments separated by commas and no spaces;
		/// null args render as name().
		/// </summary>
		public virtual String ToString(IList<Value> args)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(name + "(");
			if(args != null)
			{
				IEnumerator<Value> e = args.GetEnumerator();
				bool hasMore = e.MoveNext();
				while(hasMore)
				{
					Value n = e.Current;
					hasMore = e.MoveNext();
					sb.Append(n.ToString());
					if(hasMore)
						sb.Append(",");
				}
			}
			sb.Append(")");
			return sb.ToString();
        }

		public override String ToString()
		{
			return name != null ? name : "(undefined)";
		}

		public String getName()
		{
			return name;
		}

		public String Name
		{
			get { return getName(); }
		}

		public FunctionSignature Signature
		{
			get { return getSignature(); }
		}
	}
}
