/*
 * Returns the last num characters of a string, with num clamped to the range 0 to the string
 * length.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;


namespace  de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the right function
	/// </summary>
	public class FunctionRight :  Function
	{

		public FunctionRight():base("right",new  FunctionSignature(
			"string",typeof(ValueString),
			"num",typeof(ValueNumeric)))
		{
		}
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString v1 = (ValueString) args[0];
			ValueNumeric    v2 = (ValueNumeric) args[1];
			string str = v1.getVal();
			// The cast drops any fraction; for "hello" and 3 the substring starts at index 2 and
			// gives "llo", while 9 gives the whole string.
			int num = (int)  v2.getVal();
			if (num > str.Length)
			{
				num = str.Length;
			}
			if (num < 0)
			{
				num = 0;
			}
			string res = str.Substring(str.Length - num);
			return new ValueString(res);
		}
	}
}
