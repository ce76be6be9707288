using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	/// <summary>
	/// CRC-16 over the character codes of a string, each taken as one byte. The calculation is
	/// done by the script function crc (FunctionCrc16); an empty string therefore gives the same
	/// invalid value as an empty list there.
	/// </summary>
	public class FunctionCRC16:Function
	{
		private readonly FunctionCrc16 crc16 = new FunctionCrc16();

		public FunctionCRC16(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("crc16", new FunctionSignature(
				"data", typeof(ValueString)))
		{ 
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueList list = new ValueList();
			char[] chars = ((ValueString) args[0]).getVal().ToCharArray();
			foreach (char charValue in chars)
			{
				list.add(new ValueNumeric((int) charValue), null);
			}
			return crc16.apply(new List<Value> { list }, scope, context);
		}
	}
}
