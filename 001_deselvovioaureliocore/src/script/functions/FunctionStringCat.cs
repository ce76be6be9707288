/*
 * Concatenates two values as text for the & operator; string values give their raw text and any
 * other value gives its ToString form.
 */
using System.Collections;
using System.Collections.Generic;

using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// implements the cat function for the &amp; operator
	/// </summary>
	public class FunctionStringCat :  Function
	{

		public FunctionStringCat():base("cat",new  FunctionSignature(
			new FunctionArgumentDescriptor("string1",typeof(ValueString),true),
			new FunctionArgumentDescriptor("string2",typeof(ValueString),true)
			))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			Value v0 = args[0];
			Value v1 = args[1];
			return new ValueString(getAsString(v0) + getAsString(v1));
		}

		private string getAsString(Value v0)
		{
			if (v0 is ValueString)
			{
				return ((ValueString) v0).getVal();
			}
			return v0.ToString();
		}
		/// <summary>
		/// Renders the call in operator form, with each side's ToString text around " &amp; ".
		/// </summary>
		public override string ToString(IList<Value> args)
		{
			Value left = args[0];
			Value right = args[1];
			return left.ToString() + " & " + right.ToString();
		}
	}
}
