/*
 * A state in the low-level protocol state chart, holding its outgoing edges. getNext performs one
 * step. It first takes any active edge that needs no event. Otherwise it waits on the event sink,
 * updates the state machine from the event it gets, and follows the first active edge matching
 * that event. addEdge derives the state's wait timeout and whether it sends data from the edges
 * added.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	using System;
	using System.Collections.Generic;
	using log4net;
	using EventPatternTimer = de.selvovio.aurelio.core.connectivity.lowlevel.events.EventPatternTimer;
	using Chars = de.selvovio.aurelio.core.util.Chars;
	using LocalizedErrorMessage = de.selvovio.aurelio.core.util.LocalizedErrorMessage;
	using de.selvovio.compatibility.collections;
	
	/// <summary> Elements of the Statechart can be represented as State 
	/// The sequence of changing the states are represented as Edges
	/// </summary>
	public class State
	{
		public virtual IList<Edge> Edges
		{
			get
			{
				return getEdges();
			}
			
		}
		public virtual string Name
		{
			get
			{
				return getName();
			}
			
		}
		public virtual State Next
		{
			get
			{
				return getNext();
			}
			
		}
		protected static readonly ILog logger = LogManager.GetLogger(typeof(State));
		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;
		/// <summary>
		/// Wait limit in ms passed to waitForEvent. The default is 300000; any edge with a TIMEOUT
		/// event replaces it, and the last such edge added wins.
		/// </summary>
		private int timeout;
		private System.String name = "";
		
		/// <summary>
		/// Collects the event IDs of edges other than TIMEOUT and UNDEFINED; duplicates are kept
		/// once.
		/// </summary>
		private ISetCollection<Event> waitableEvents;
		private IList<Edge> edges;

        public State(System.String name, LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
		{
			waitableEvents = new HashSetCollection<Event>();
			this.name = name;
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
			timeout = 300000;
			edges = new List<Edge>();
		}
		
		public void  addEdge(Edge edge)
		{
			edges.Add(edge);
			if (edge.getEventPattern() != null)
			{
				Event eventID = edge.getEventPattern().getEventID();
				if (eventID != Event.UNDEFINED)
				{
					if (eventID == Event.TIMEOUT)
					{
						// The cast assumes that a pattern whose event is TIMEOUT is an
						// EventPatternTimer.
						timeout = ((EventPatternTimer) edge.getEventPattern()).getTimeout();
					}
					else
					{
						waitableEvents.Add(eventID);
					}
				}
                // A DATA_TO_SEND edge marks the state as sending, which changes both the start of
                // getNext and the wait call.
                if (eventID == Event.DATA_TO_SEND)
                    hasSendingEdges = true;
			}
		}
		
		public State getNext()
		{
			// On every call for a sending state, before any edge is looked at, the current record
			// is reported as sent successfully and the device buffer is ended.
			if (hasSendingEdges)

			{

				lowLevelProtocolStateMachine.reportCurrentRecordAsSentSuccessful();

				lowLevelProtocolStateMachine.getDevice().onEndBuffer();

			}

			Event _event_;

			Edge activeEdge = null;

            // Edges with no pattern or an UNDEFINED event are tried first, in list order. The
            // first active one runs its actions and decides the next state at once, without
            // waiting for an event. A null next state keeps the machine here.
            foreach (Edge chEdge in edges)
            {
                if (chEdge.getEventPattern() == null || chEdge.getEventPattern().getEventID() == Event.UNDEFINED)
                {
                    if (chEdge.isActive(lowLevelProtocolStateMachine))
                    {
                        if (chEdge.getAction() != null)
                        {
                            logDebug("performing immediate action '" + chEdge.getAction().ToString() + "'");
                        }
                        chEdge.performActions(lowLevelProtocolStateMachine);
                        State edgeState = chEdge.getNextState();
                        if (edgeState != null)
                        {
                            return edgeState;
                        }
                        return this;
                    }
                }
                
            }
			
			logDebug("none of the immediate events was active, checking waitable events,...");
			// hasSendingEdges is passed so the sink knows whether this state can take a
			// DATA_TO_SEND event; timeout bounds the wait.
			_event_ = lowLevelProtocolStateMachine.getEventSink().waitForEvent(hasSendingEdges, timeout);
            // RECV_DATA is logged below, together with the byte received.
            if (_event_ != Event.RECV_DATA)
            {
                logDebug("got event: " + _event_.ToString());

            }

           
			switch (_event_)
			{
				
				case Event.RECV_DATA: 
					byte data = lowLevelProtocolStateMachine.getEventSink().getData();
					logDebug("got event: " + _event_.ToString() + "(" + Chars.ToString(data) + ")");
					// The byte is stored on the machine so edge conditions and actions can test
					// it.
					lowLevelProtocolStateMachine.setCurrentRecvChar(data);
					break;
				
				case Event.DATA_TO_SEND: 
					// The record waiting to be sent becomes the machine's current buffer for the
					// edge actions.
					Record record = lowLevelProtocolStateMachine.getRecordToSend();
					lowLevelProtocolStateMachine.setCurrentBuffer(record);
					break;
				
				case Event.CONNECT: 
					lowLevelProtocolStateMachine.onConnect();
					break;
				
				case Event.DISCONNECT: 
					lowLevelProtocolStateMachine.onDisconnect();
					break;
				
				case Event.END_BUFFER: 
					break;
				
				default: 
					break;
				
			}
			
			// Second pass in list order: edges with no pattern, or whose event equals the one
			// received. The first active edge wins, and a null next state keeps the machine here.
			foreach (Edge chEdge in edges)
			{
                if (chEdge.getEventPattern() == null || chEdge.getEventPattern().getEventID() == _event_)
                {
                    if (chEdge.isActive(lowLevelProtocolStateMachine))
                    {
                        chEdge.performActions(lowLevelProtocolStateMachine);
                        return chEdge.getNextState() == null ? this : chEdge.getNextState();
                    }
                }
				
			}
			// When no edge matched, CONNECT, DISCONNECT, END_BUFFER and TIMEOUT pass silently. An
			// unmatched received byte or any other event is logged as an error. Either way the
			// method returns null.
			if (_event_ != Event.CONNECT &&  
                _event_ != Event.DISCONNECT &&
                _event_ != Event.END_BUFFER &&
                _event_ != Event.TIMEOUT
                )
			{
				if (_event_ == Event.RECV_DATA)
				{
					System.String unexpectedChar = Chars.ToString((int) lowLevelProtocolStateMachine.getCurrentRecvChar().getVal()[0]);
					logger.Error(new LocalizedErrorMessage("AC-LL-E002", "Received unexpected character {0} (state={1})", unexpectedChar, name));
				}
				else
				{
					logger.Error(new LocalizedErrorMessage("AC-LL-E003", "No active edge found for event {0} (state={1})", _event_, name));
				}
			}
			
			return null;
		}
		
		public System.String getName()
		{
			return name;
		}
		
		public IList<Edge> getEdges()
		{
			return edges;
		}
		
		private static void  logDebug(System.String s)
		{
			if (logger.IsDebugEnabled)
			{
				logger.Debug(s);
			}
		}

        private bool hasSendingEdges = false;
	}
}
