/*
 * Script function setdestination(string), which passes the string's text to the state machine's
 * device as its destination and returns the argument.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionSetDestination : Function
	{
		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;

		public FunctionSetDestination(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("setdestination", new FunctionSignature(
				"string", typeof(ValueString)))
		{
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
		}

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			ValueString deviceName = (ValueString) args[0];
			// Only the text is passed, so later changes to the script value leave the destination
			// as it is.
			lowLevelProtocolStateMachine.getDevice().setDestination(deviceName.getVal());
			return args[0];
		}
	}
}
