/*
 * Formats a datetime value as a string by passing the pattern argument's text to
 * ValueDateTime.ToString and wrapping the result in a ValueString.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// formats a datetime
	/// </summary>
	public class FunctionFormatDateTime : Function
	{
		
		public FunctionFormatDateTime() : base("formatdatetime", new FunctionSignature("datetime", typeof(ValueDateTime), "string", typeof(ValueString)))
		{}
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{

			var dt = (ValueDateTime) args[0];
			var pattern = (ValueString) args[1];

			
			return new ValueString(dt.ToString(pattern.getVal()));
		}

	}
}
