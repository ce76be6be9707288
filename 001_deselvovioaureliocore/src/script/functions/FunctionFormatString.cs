using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using System.IO;
using de.selvovio.aurelio.core.script.parser;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// formats a string, replacing each {}-block by the value of the expression it contains
	/// </summary>
	public class FunctionFormatString : Function
	{
		
		public FunctionFormatString() : base("formatstring", new FunctionSignature("string", typeof(ValueString)))
		{
		}
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString vs = (ValueString) args[0];
			String inpString = vs.getVal();

			string outpString = "";
			string blockString = "";

			// parser internal state machine
			//   0 = outside of a {}-block
			//   1 = inside a {}-block
			int state = 0;

			// for all characters/symbols in 'inpString'
			for (int i = 0; i < inpString.Length; i++)
			{
				string symbol = inpString.Substring(i, 1);
				switch (state)
				{
					case 0: // normal text
						if (symbol.Equals("{"))
						{
							// start of a {}-block
							blockString = "";
							state = 1;
						}
						else
						{
							// no {}-block - simply copy the symbol
							outpString = outpString + symbol;
						}
						break;
					case 1: // inside a {}-block
						if (symbol.Equals("}"))
						{
							// end of a {}-block - now locate the value to insert
							ValueParser p = new ValueParser();
							StringReader r = new StringReader(blockString);
							Scanner scanner = new Scanner(r);
							// Each block is parsed as a full expression and evaluated in the
							// caller's scope. Example: "a{1+1}b" gives "a2b".
							Value parsedVal = p.parse(scanner, "Function FormatString");

							Value res = parsedVal.evaluate(scope, context);
							// String results are inserted without quoting; any other value goes
							// through its ToString form.
							if (typeof(ValueString).IsAssignableFrom(res.GetType()))
							{
								ValueString concatTarget = (ValueString)res;
								outpString = outpString + concatTarget.getVal();
							}
							else
							{
								outpString = outpString + res.ToString();
							}
							state = 0;
						}
						else
						{
							// collect the string until the end of the {}-block
							blockString = blockString + symbol;
						}
						break;
				}
			}
			// if the state is still in a {}-block when the scanner proceeded the full string
			if (state != 0)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "formatstring: Missing '}' in {1}", inpString);
			}

			return new ValueString(outpString);
		}
	}
}
