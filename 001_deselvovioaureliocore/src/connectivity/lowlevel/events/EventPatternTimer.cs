/*
 * Describes a timeout event whose duration comes from a script value; the pattern always reports
 * as active, and getTimeout turns the value into an int on each call.
 */
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.events
{
	public class EventPatternTimer : EventPattern
	{
		private readonly Value timeout;

		public EventPatternTimer(Value timeout)
		{
			this.timeout = timeout;
		}

		public override Event getEventID()
		{
			return Event.TIMEOUT;
		}

		public override bool isActive(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
		{
			/*
			 * this is currently done in the lowlevelprotocol implementations
			 */
			return true;
		}

		public int getTimeout()
		{
			// Evaluated without a scope, so the value cannot draw on record variables; a
			// non-numeric result gives a timeout of 0.
			Value timeoutValue = timeout.evaluate( null,null, typeof(ValueNumeric));
			int timeoutInt = 0;
			if (typeof(ValueNumeric).IsAssignableFrom(timeoutValue.GetType()))
			{
				timeoutInt = (int) ((ValueNumeric) timeoutValue).getVal();				
			}

			return timeoutInt;
		}

		public override Event EventID
		{
			get { return getEventID(); }
		}

		public int Timeout
		{
			get { return getTimeout(); }
		}
	}
}
