/*
 * Abstract trigger that reports whether it is active for a state machine and which Event it
 * represents.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel.events {
	public abstract class EventPattern {
		public abstract bool isActive(LowLevelProtocolStateMachine lowLevelProtocolStateMachine);
		public abstract Event getEventID();
		public abstract Event EventID {
			get;
		}
	}
}
