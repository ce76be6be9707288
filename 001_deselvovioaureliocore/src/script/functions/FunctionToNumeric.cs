using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Projects a String to its numeric value . </summary>
	/// <returns> Numeric
	/// <p/>Example:
	/// <br/>tonumeric("5") -> 5
	/// </returns>
	public class FunctionToNumeric:Function
	{
		/// <summary>
		/// Registers "tonumeric" with one ValueString parameter named "s".
		/// </summary>
		public FunctionToNumeric():base("tonumeric",new FunctionSignature("s",typeof(ValueString)))
		{ }

        public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope , Context context)
		{
			ValueString strVal = (ValueString) args[0];
			// Parsing is left to ValueNumeric.create, and whatever it returns is passed back as
			// is. No location is attached.
			Value ans = ValueNumeric.create(strVal.getVal(),null);
			return ans;
		}

	}
}
