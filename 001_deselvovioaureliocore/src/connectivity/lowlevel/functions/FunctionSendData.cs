/*
 * Script function send(data), which converts a string value to bytes, one per character, and hands
 * them to the state machine's device for sending; the argument is returned unchanged.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionSendData : Function
	{
		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;

		public FunctionSendData(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("send", new FunctionSignature(
				"data", typeof(ValueString)))
		{
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
		}

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			ValueString dataString = (ValueString) args[0];
			string data = dataString.getVal();
			char[] characters = data.ToCharArray();
			byte[] bytes = new byte[characters.Length];
			for(int i=0; i<characters.Length; i++)
			{
				// The cast keeps only the low 8 bits of each character, so the string is treated
				// as a byte string: a character 0x0141 goes out as 0x41.
				bytes[i] = (byte)characters[i];
			}
			lowLevelProtocolStateMachine.getDevice().sendData(bytes);
			return args[0];
		}
	}
}
