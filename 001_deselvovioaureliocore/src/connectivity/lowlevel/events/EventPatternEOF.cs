/*
 * Pattern for Event.END_BUFFER that is active for every state machine; EventID simply forwards to
 * getEventID.
 */
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.events {
	public class EventPatternEOF : EventPattern {

		public override Event getEventID() {
			return Event.END_BUFFER;
		}

		public override bool isActive(LowLevelProtocolStateMachine lowLevelProtocolStateMachine) {
			return true;
		}

		public override Event EventID {
			get {
				return getEventID();
			}
		}
	}
}
