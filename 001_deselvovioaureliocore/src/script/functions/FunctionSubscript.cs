/*
 * Reads or writes an element of a value by index. apply asks the value for the element and turns a
 * missing one into an error, and assignTo evaluates both arguments and stores the new value
 * through setValue.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the subscript function
	/// </summary>
	public class FunctionSubscript :  Function
	{

		public FunctionSubscript():base("subscript",new FunctionSignature("any",typeof(Value),"index",typeof(ValueScalar)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			Value v0 = args[0];
			Value v1 = args[1];
			Value res = v0.getValue(v1, context);
		   if(res== null)
		   {
			   res = new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Invalid Subscript");
		   }
			return res;
		}
		public override string ToString(IList<Value> args)
		{
			Value v0 = args[0];
			Value v1 = args[1];
			string s = v0.ToString();
			s += "[";
			s += v1.ToString();
			s += "]";
			return s;
		}

		public override Value assignTo(IList<Value> args, Value val, Scope scope, Context context)
		{
			// Both arguments are evaluated before setValue, and an invalid result from either is
			// returned without assigning.
			Value v0 = args[0].evaluate(scope, context);
			if (v0 is ValueInvalid)
			{
				return v0;
			}
			Value v1 = args[1].evaluate(scope, context);
			if (v1 is ValueInvalid)
			{
				return v1;
			}
			return v0.setValue(v1, val, context);
		}
	}
}
