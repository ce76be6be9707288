/*
 * Script function append(buffer, data), which concatenates data onto buffer in place and returns
 * the same buffer object.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionAppend:Function
	{
		/// <summary>
		/// Modifies the first parameter and appends the following string to it
		/// </summary>
		public FunctionAppend(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("append", new FunctionSignature(
				"buffer", typeof(ValueString),
				"data", typeof(ValueString)))
		{ 
		}

		/// <summary>
		/// The first argument is mutated, so every holder of that value sees the change; "AB" and
		/// "C" leave buffer as "ABC".
		/// </summary>
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			((ValueString) args[0]).setVal(((ValueString) args[0]).getVal()+((ValueString) args[1]).getVal());
			return args[0];
		}
	}
}
