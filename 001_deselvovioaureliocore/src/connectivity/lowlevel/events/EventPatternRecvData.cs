/*
 * Matches a received-data event against an optional expected character. A null or empty
 * expectation accepts any received data; otherwise the expectation is evaluated in the state
 * machine's record scope and compared with the first character currently received.
 */
using System;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.events
{
	public class EventPatternRecvData:EventPattern
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof (EventPatternRecvData));
		private Value expectedChar;

		public EventPatternRecvData()
		{
			// The default expects the empty string, so the pattern accepts every received
			// character.
			expectedChar = new ValueString("");
		}

		public EventPatternRecvData(Value expectedChar)
		{
			this.expectedChar = expectedChar;
		}

		public override Event getEventID()
		{
			return Event.RECV_DATA;
		}

		public override bool isActive(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
		{
			if (expectedChar == null)
			{
				return true;
			}
			else
			{
				/* 
				 * Expected character or expected string
				 */
				Value expectedValue = expectedChar.evaluate(lowLevelProtocolStateMachine.getRecordScope(), null, typeof(ValueString));
				// Evaluation may yield another type; that is logged and the pattern does not
				// match.
				if (!typeof(ValueString).IsAssignableFrom(expectedValue.GetType()))
				{
					logger.Error(new LocalizedErrorMessage("AC-EP-E001", "Expected ValueString, got {0}", expectedValue.GetType()));
					return false;
				}
				String expectedString = ((ValueString) expectedValue).getVal();
				if (expectedString.Equals(""))
				{
					return true;
				}
				else if (expectedString.Length>1)
				{
					logger.Error(new LocalizedErrorMessage("AC-EP-E002", "{0} evaluated to more than 1 character", expectedChar.ToString()));
					return false;
				}
				/* 
				 * The character received
				 */
				String recvString = lowLevelProtocolStateMachine.getCurrentRecvChar().getVal();
				// An empty received string cannot match a single expected character.
				if (recvString.Length < 1 )
				{
					return false;
				}
				else
				{
					// For example, expected "A" with received "A" gives true, and with received
					// "B" gives false.
					return expectedString.Substring(0,1).Equals(recvString.Substring(0, 1));
				}
			}
		}

		public override Event EventID
		{
			get { return getEventID(); }
		}
	}
}
