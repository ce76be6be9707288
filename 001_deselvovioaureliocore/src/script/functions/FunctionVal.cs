using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Returns the value of a measurement as number (without unit). </summary>
	/// <returns> Returns the value of a measurement as number (without unit).(double)
	/// <p>
	/// Example 
	/// 	val(5mbit/s) -> 5
	/// </returns>
	public class FunctionVal:Function
	{
		/// <summary>
		/// Registers "val" with one numeric parameter named "value".
		/// </summary>
		public FunctionVal():base("val",new FunctionSignature("value",typeof(ValueNumeric)))
		{ }

        public override Value apply(System.Collections.Generic.IList<Value> args, Scope scope , Context context)
		{
			ValueNumeric vn = (ValueNumeric) args[0];
			// Only measurements are changed. A copy has its unit cleared, so the argument itself
			// keeps its unit; plain numerics are returned unchanged.
			if (vn is ValueMeasurement)
			{
				ValueMeasurement vm = (ValueMeasurement) vn.duplicate();
				vm.setUnit(null);
				return vm;
			}
			return vn;
		}

	}
}
