using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Converts its argument to a string. </summary>
	/// <returns> The string representation of the argument
	/// </returns>
	public class FunctionToString:Function
	{
		/// <summary>
		/// Accepts any Value, since the expected type is the base class.
		/// </summary>
		public FunctionToString():base("tostring",new FunctionSignature("any",typeof(Value)))
		{ }

        public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope , Context context)
		{
			Value val = args[0];
			// The text comes from the argument's ToString override, so each Value subclass decides
			// its own script representation.
			ValueString strVal = new ValueString(val.ToString());
			return strVal;
		}

	}
}
