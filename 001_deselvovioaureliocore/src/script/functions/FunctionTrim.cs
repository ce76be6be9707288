using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Remove heading and trailing blanks of a string. </summary>
	/// <returns> String
	/// <p/>Example:
	/// <br/>trim(" hello, world ") -> "hello, world"
	/// </returns>
	public class FunctionTrim:Function
	{
		/// <summary>
		/// Registers "trim" with one ValueString parameter named "str".
		/// </summary>
		public FunctionTrim():base("trim",new FunctionSignature("str",typeof(ValueString)))
		{ }

        public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			ValueString strVal = (ValueString) args[0];
			System.String val = strVal.getVal();
			// Both ends are trimmed in one call. The original ValueString is left untouched and a
			// new one is returned.
			return new ValueString(StringUtil.trim(val,StringUtil.TrimOptions.TrimLeftAndRight));
		}

	}
}
