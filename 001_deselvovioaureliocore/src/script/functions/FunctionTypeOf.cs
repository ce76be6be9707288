using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Examines the toplevel type of its only argument and
	/// returns a string that denotes its type. The format is
	/// 'Value*' and can be 'ValueString', 'ValueBoolean',
	/// 'ValueNumeric', 'ValueList', 'ValueName' or 'ValueInvalid'
	/// </summary>
	public class FunctionTypeOf:Function
	{
		/// <summary>
		/// Accepts any Value. Only the runtime type of the argument as passed in is inspected.
		/// </summary>
		public FunctionTypeOf():base("typeof",new FunctionSignature("expr",typeof(Value)))
		{ }
	
        public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			Value val = args[0];
			// Value.typeName maps the runtime class to its script-visible name, as listed in the
			// class summary.
			System.String str = Value.typeName(val.GetType());
			return new ValueString(str);
		}

	}
}
