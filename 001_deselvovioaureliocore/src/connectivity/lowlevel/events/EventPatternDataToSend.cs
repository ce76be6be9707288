/*
 * Pattern for Event.DATA_TO_SEND that is active for every state machine; EventID returns the same
 * Event as getEventID.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel.events {
	public class EventPatternDataToSend : EventPattern {

		public override Event getEventID() {
			return Event.DATA_TO_SEND;
		}

		public override bool isActive(LowLevelProtocolStateMachine lowLevelMachine) {
			return true;
		}

	    public override Event EventID {
		    get {
			    return getEventID();
		    }
	    }
	}
}
