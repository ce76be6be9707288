/*
 * Transition of a low-level protocol state machine, made of an optional script condition, an
 * optional event pattern, an optional action and a target State. isActive decides whether the edge
 * can fire by evaluating the condition in the machine's record scope and then asking the event
 * pattern; performActions runs the action in the same scope. The target state is only stored here
 * and read back through getNextState or NextState.
 */
using System;
using log4net;
using de.selvovio.aurelio.core.connectivity.lowlevel.events;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.lowlevel {
	public class Edge {
		private static readonly ILog logger = LogManager.GetLogger(typeof(Edge));
		private EventPattern eventPattern;
		private Value action;
		private Value condition;
		private State nextState;

		public Edge() {
			this.action = null;
			this.eventPattern = null;
			this.nextState = null;
		}

		/// <summary>
		/// The condition is checked before the event pattern, so a false or non-boolean condition
		/// makes the edge inactive without asking the pattern. An edge with neither a condition nor
		/// a pattern is always active.
		/// </summary>
		public bool isActive(LowLevelProtocolStateMachine lowLevelProtocolStateMachine) {
			if (condition != null) {
				Value conditionResult = condition.evaluate(lowLevelProtocolStateMachine.getRecordScope(), null, typeof(ValueBoolean));
				if (logger.IsDebugEnabled) logger.Debug("Condition " + condition);
				// A non-boolean result is logged and the edge is treated as inactive.
				if (!typeof(ValueBoolean).IsAssignableFrom(conditionResult.GetType())) {
					logger.Error(new LocalizedErrorMessage(
						"AU-ED-E001", "Expected ValueBoolean, got {0}", new object[] { conditionResult.ToString() }));
					return false;
				}
				if (!((ValueBoolean)conditionResult).isTrue()) {
					return false;
				}
			}
			if (eventPattern == null) {
				return true;
			}
			return eventPattern.isActive(lowLevelProtocolStateMachine);
		}

		/// <summary>
		/// The action's result is discarded. Only a result whose type is exactly ValueInvalid is
		/// logged, and nothing is thrown, so a failing action does not interrupt the caller.
		/// </summary>
		public void performActions(LowLevelProtocolStateMachine lowLevelProtocolStateMachine) {
			if (action != null) {
				Value actionResult = action.evaluate(lowLevelProtocolStateMachine.getRecordScope(), null);
				if (typeof(ValueInvalid) == actionResult.GetType()) {
					logger.Error(new LocalizedErrorMessage(
						"AC-ED-E002", "Action {0} evaluated to be invalid: {1}", new object[] { action.ToString(), actionResult.ToString() }));
				}
			}
		}

		public void setEventPattern(EventPattern eventPattern) {
			this.eventPattern = eventPattern;
		}

		public EventPattern getEventPattern() {
			return eventPattern;
		}

		public void setAction(Value action) {
			this.action = action;
		}

		public Value getAction() {
			return action;
		}

		public State getNextState() {
			return nextState;
		}

		public void setNextState(State nextState) {
			this.nextState = nextState;
		}

		public Value getCondition() {
			return condition;
		}

		public void setCondition(Value condition) {
			this.condition = condition;
		}

		public Value Action {
			get {
				return getAction();
			}
			set {
				setAction(value);
			}
		}

		public Value Condition {
			get {
				return getCondition();
			}
			set {
				setCondition(value);
			}
		}

		public EventPattern EventPattern {
			get {
				return getEventPattern();
			}
			set {
				setEventPattern(value);
			}
		}

		public State NextState {
			get {
				return getNextState();
			}
			set {
				setNextState(value);
			}
		}
	}
}
