/*
 * Script function remove(string, from, count), which deletes count characters from a string value
 * in place. The start is a 1-based position, or a negative position counted from the end.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionRemove:Function
	{
		public FunctionRemove(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("remove", new FunctionSignature(
				"string", typeof(ValueString),
				"from", typeof(ValueNumeric),
                "count", typeof(ValueNumeric)))
		{
		}

		/// <summary>
		/// For example, "abcdef" with from 2 and count 3 resolves to index 1 and keeps "a" plus
		/// "ef", giving "aef".
		/// </summary>
		public override Value apply(IList<Value> args, Scope scope, Context context) {
			string inputString = ((ValueString) args[0]).getVal();
            int startIndex     = (int)((ValueNumeric)args[1]).getVal();
            int count          = (int)((ValueNumeric)args[2]).getVal();

            // A negative count, or a count longer than the whole string, is rejected before the
            // position is resolved.
            if (count < 0)
            {
                return new ValueInvalid("remove: invalid count '"+count+"'");
            }

            if (count > inputString.Length)
            {
                return new ValueInvalid("remove: string only has length of " + inputString.Length + ", cannot remove " + count + "chars");
            }

            // A negative start counts from the end: on "abcdef", -1 selects index 5 ('f') and -2
            // selects index 4. Positions before the start clamp to 0.
            if (startIndex<0)
            {
                startIndex = inputString.Length + startIndex;
                if(startIndex < 0)
                {
                    startIndex = 0;
                }
            }
            else
            {
                // A positive start is 1-based, so 0 is rejected and 2 becomes index 1; a position
                // past the end leaves the string unchanged.
                if (startIndex == 0)
                {
                    return new ValueInvalid("remove: Invalid index " + startIndex);
                }
                startIndex--;
                if (startIndex>inputString.Length)
                {
                    ((ValueString) args[0]).setVal(inputString);
                    return args[0];                    
                }
            }

            // Removal is clipped at the end of the string: "abcdef" from 5 count 4 gives index 4
            // and count 2, leaving "abcd".
            if (startIndex + count > inputString.Length)
            {
                count = inputString.Length - startIndex;
            }

            ((ValueString)args[0]).setVal(inputString.Substring(0, startIndex) + inputString.Substring(startIndex + count, -startIndex - count + inputString.Length));
			return args[0];
		}
	}
}
