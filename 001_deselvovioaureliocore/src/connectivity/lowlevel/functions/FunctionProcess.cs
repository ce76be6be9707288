/*
 * Script function process(data), which passes a string value to the state machine's buffer
 * processing and returns the same value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionProcess : Function
	{
		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;

		public FunctionProcess(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("process", new FunctionSignature(
				"data", typeof(ValueString)))
		{
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString bufferString = (ValueString) args[0];
			// The ValueString reference is passed rather than its text, so the returned argument
			// is the very object the state machine received.
			lowLevelProtocolStateMachine.processBuffer(bufferString);
			return args[0];
		}
	}
}
