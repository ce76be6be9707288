/*
 * Script function clear(data), which empties a string value and treats the state machine's current
 * receive buffer specially.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionClearBuffer: Function
	{
		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;

		public FunctionClearBuffer(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("clear", new FunctionSignature(
				"data", typeof(ValueString)))
		{
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
		}

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			ValueString buffer = (ValueString) args[0];			
			// This is a reference comparison. When the argument is the state machine's current
			// buffer, the value is not modified here; the state machine is asked to clear its
			// buffer and a fresh empty value is returned. Any other value is emptied in place.
			if (buffer == lowLevelProtocolStateMachine.getCurrentBuffer())
			{
				buffer = new ValueString("");
				lowLevelProtocolStateMachine.clearCurrentBuffer();
			}
			else
			{
				buffer.setVal("");
			}
			return buffer;
		}
	}
}
