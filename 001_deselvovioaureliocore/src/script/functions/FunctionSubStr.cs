/*
 * Extracts up to len characters starting at a 1-based position; a negative position counts back
 * from the end, and position 0 or a negative length is an error.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the substr function
	/// </summary>
	public class FunctionSubStr :  Function
	{

		public FunctionSubStr():base("substr",new  FunctionSignature("str",typeof(ValueString),"from",typeof(ValueNumeric),"len",typeof(ValueNumeric)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString v0 = (ValueString) args[0];
			ValueNumeric v1 = (ValueNumeric) args[1];
			ValueNumeric v2 = (ValueNumeric) args[2];

			string str = v0.getVal();
			int from = (int) v1.getVal();
			int length = (int) v2.getVal();
			if (length < 0)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "substr: Invalid count {1}", new ValueNumeric(length));
			}
			// For "hello", -2 becomes index 3, and a start before the beginning is clamped to 0; a
			// positive 2 becomes index 1, so length 3 gives "ell".
			if (from < 0)
			{
				from = str.Length + from;
				if (from < 0)
				{
					from = 0;
				}
			}
			else if (from == 0)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "substr: Invalid Index {1}", new ValueNumeric(from));
			}
			else
			{
				from--;
				if (from > str.Length)
				{
					return new ValueString("");
				}
			}
			if (from > str.Length)
			{
				str = "";
			}
			else
			{
				// A length that runs past the end is cut at the end, so "hello" from -2 with
				// length 5 gives "lo".
				if (from + length > str.Length)
				{
					str = str.Substring(from);
				}
				else
				{
					str = str.Substring(from, length);
				}
			}
			return new ValueString(str);
		}
	}
}
