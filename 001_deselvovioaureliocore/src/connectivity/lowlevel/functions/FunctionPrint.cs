/*
 * Script function print(string), which writes its argument with bytes escaped to the log and
 * returns the argument unchanged.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionPrint:Function
	{
		private readonly ILog logger = LogManager.GetLogger(typeof (FunctionPrint));
	
		/// <summary>
		/// Prints the single parameter to the logger, if debug logging is enabled
		/// </summary>
		public FunctionPrint(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("print", new FunctionSignature(
				"string", typeof(ValueString)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString arg0 = (ValueString) args[0];
			// Nothing is written unless debug logging is enabled for this class's logger; the
			// entry is then written at error level.
			if(logger.IsDebugEnabled)
                logger.Error(new LocalizedErrorMessage("AU-FP-E001", Chars.escapeByteString(arg0.getVal())));
			return args[0];
		}
	}
}
