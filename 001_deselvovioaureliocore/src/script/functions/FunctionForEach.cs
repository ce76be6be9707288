/*
 * Runs a statement once for each leaf of a container. The container is evaluated once, and the
 * private overload then walks it recursively. It assigns each element that is not a collection to
 * the loop variable and evaluates the statement, collecting the results in a list shaped like the
 * container.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// foreach: apply for-i-statement.
	/// </summary>
	public class FunctionForEach : Function
	{
		public FunctionForEach ()
			: base ("foreach", new FunctionSignature ("loopvar", null, "container", null, "statement", null))
		{
		}
		
		public override Value apply (IList<Value> args, Scope scope, Context context)
		{
			Value loopVar = args[0];
			Value cont = args[1];
			Value statement = args[2];
			Value contEval = cont.evaluate (scope, context);
			// An invalid container yields null instead of the error value.
			if (contEval is ValueInvalid)
				return new ValueNull();
			
			return apply (loopVar, contEval, statement, scope, context);
		}
		
		private Value apply (Value loopVar, Value container, Value statement, Scope pScope, Context pContext)
		{
			Value ret = null;
			
			// check, if we have a list of values (= no atomic list) as container, or just a single ValueNumeric (for example)
			if (container is ValueCollection)
			{
				var conlist = (ValueCollection) container;
				var vlIntermediate = new ValueList();
				
				foreach (ValueCollectionItem vci in conlist)
				{
					Value v = vci.getValue();
					ret = apply (loopVar, v, statement, pScope, pContext);
					// The first invalid result stops the loop and is returned in place of the
					// list.
					if (ret is ValueInvalid)
						return ret;
					// Keys are not carried over, so foreach x in (1,(2,3)) do x*2 gives (2,(4,6)),
					// and a container that is not a collection returns the single statement result
					// directly.
					vlIntermediate.add (ret, null);
				}
				ret = vlIntermediate;
			}
			else
			{
				loopVar.assignTo (container, pScope, pContext);
				ret = statement.evaluate (pScope, pContext);
			}
			
			return ret;
		}

		public override string ToString (IList<Value> args)
		{
			var loopVar = args[0];
			var cont = args[1];
			var stmt = args[2];
			return "foreach " + loopVar + " in " + cont + " do " + stmt;
		}
	}
}
