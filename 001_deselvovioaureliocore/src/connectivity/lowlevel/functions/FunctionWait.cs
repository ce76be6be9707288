/*
 * Script function wait(msecs), which blocks the calling thread for the given number of
 * milliseconds and returns its argument; an interruption is logged instead of being propagated.
 */
using System.Collections.Generic;
using System.Threading;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util;
using log4net;

using Thread = System.Threading.Thread;
namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionWait:Function
	{
		private readonly ILog logger = LogManager.GetLogger(typeof (FunctionChecksumOk));

		public FunctionWait(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("wait", new FunctionSignature(
				"msecs", typeof(ValueNumeric)))
		{
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			try
			{
				// The numeric value is cast to int. Thread.Sleep treats -1 as an indefinite wait
				// and throws for other negative values.
				Thread.Sleep((int)((ValueNumeric) args[0]).getVal());
			}
			catch(ThreadInterruptedException e)
			{
				logger.Error(new LocalizedErrorMessage("AU-FW-E001","wait was interrupted: {0}",  e));
			}
			return args[0];
		}
	}
}
