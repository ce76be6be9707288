/*
 * Fills an already created low-level protocol object from an XML element. configure picks a parser
 * from the element name together with the object's runtime type, so the two must match: an "ASTM"
 * element sets ASTM options from attributes, a "statemachine" element becomes states and edges,
 * and "NONE" reads nothing. State-machine parsing walks the state elements twice, first creating
 * each named State and then building edges whose next-state may point further down the document.
 * Checksum formulas, conditions, actions and event arguments are parsed as script values by one
 * shared ValueParser. Definition errors are logged and raised as exceptions, stopping at the first
 * one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.IO;
using NHibernate.Util;
using de.selvovio.aurelio.core.connectivity.lowlevel.events;
using de.selvovio.aurelio.core.util;
using log4net;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util.xml;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.parser;

namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	/// <summary>
	/// This class provides methods to configure LowLevelProtocol objects from XML.
	/// Which methods is used to configure the protocol is determined by the type of
	/// the lowLevelProtocol-instance and the name of the XML-element (LLProtocol).
	/// </summary>
	public class XmlLowLevelProtocolConfigurator
	{
		/// <summary>
		/// Shared by debug tracing and by the localized error messages.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger("de.selvovio.aurelio.core");

		public void configure(LowLevelProtocol lowLevelProtocol, XmlElement element)
		{
			// A null protocol or element is ignored silently, unlike a type mismatch, which
			// throws.
			if (lowLevelProtocol == null || element == null)
			{
				return;
			}
			
			// Element names are compared case-sensitively, so an element named "astm" reaches the
			// mismatch exception even though the factory accepts that spelling as a type.
			if (element.Name.Equals("ASTM") && lowLevelProtocol is LowLevelProtocolASTM)
			{
				parseLowLevelASTM((LowLevelProtocolASTM)lowLevelProtocol, element);
			}
			else if (element.Name.Equals("statemachine") && lowLevelProtocol is LowLevelProtocolStateMachine)
			{
				parseLowLevelStatemachine((LowLevelProtocolStateMachine)lowLevelProtocol, element);
			}
			else if (element.Name.Equals("NONE") && lowLevelProtocol is LowLevelProtocolNone)
			{
				parseLowLevelProtocolNone((LowLevelProtocolNone)lowLevelProtocol, element);
			}
			else
			{
				throw new Exception("Type of LowLevelProtocol and element do not match");
			}
		}

		/// <summary>
		/// Parses the definition of a low-level protocol state-machine as described in the
		/// AURELIO user manual.
		/// </summary>
		/// <param name="lowLevelProtocolStateMachine">the state-machine object that should receive the definition</param>
		/// <param name="lowLevelElement"></param>
		protected void parseLowLevelStatemachine(LowLevelProtocolStateMachine lowLevelProtocolStateMachine, XmlElement lowLevelElement)
		{
			// Maps each state name to its State; filled in the first pass so edges in the second
			// pass can name states defined later in the XML.
			IDictionary<String, State> tempStateList = new Dictionary<String, State>();
			// One parser instance serves every formula, condition, action and event argument in
			// this definition.
			ValueParser valParser = new ValueParser();
			
			//parse checksum-element
			XmlElement ckSumElement = (XmlElement)lowLevelElement.SelectSingleNode("checksum");
			if (ckSumElement != null)
			{
				string ckSumFormat = safeGetAttrib(ckSumElement, "format", false);
				string ckSumFormula = safeGetAttrib(ckSumElement, "formula", false);

				// The checksum is set only when both format and formula are non-empty; either one
				// alone is ignored without an error.
				if ((!ckSumFormat.Equals("")) && (!ckSumFormula.Equals("")))
				{
					Scanner ckSumScanner = new Scanner(new StringReader(ckSumFormula));
					Value ckSumValue = valParser.parse(ckSumScanner, null);
					lowLevelProtocolStateMachine.setChecksum(ckSumValue, ckSumFormat);
					debugMessage("Added checksum: \"" + ckSumFormula + "\" in format \"" + ckSumFormat + "\"");
				}
			}

			XmlElement stateElement = null;
			String stateName = null;

			/**loop through all states**/
			//first run to cover forward references
			debugMessage("Scanning states, 1st run");
			// First pass collects names only; an empty name or a repeated name aborts the whole
			// definition.
			foreach (object stateElementObject in lowLevelElement.SelectNodes("state"))
			{
				stateElement = (XmlElement)stateElementObject;
				if (stateElement != null)
				{
					//name of state
					stateName = safeGetAttrib(stateElement, "name", false);
					if (stateName.Equals(""))
					{
						logLowLevelDefinitionError("", "there is at least one state with an empty or no name");
						return;
					}
					else if (tempStateList.ContainsKey(stateName))
					{
						logLowLevelDefinitionError(stateName, "there is more than one state with this name");
						return;
					}
					else
					{
						tempStateList[stateName] = new State(stateName, lowLevelProtocolStateMachine);
					}
				}
			}

			/**loop through all states a second time**/
			XmlElement edgeElement = null;
			int edgeCounter;

			debugMessage("Scanning states, 2nd run");
			foreach (object stateElementObject in lowLevelElement.SelectNodes("state"))
			{
				stateElement = (XmlElement)stateElementObject;
				//name of state
				stateName = safeGetAttrib(stateElement, "name", false);
				// Edge numbering restarts at 1 for each state and appears only in messages.
				edgeCounter = 0;
				debugMessage("Processing state \"" + stateName + "\"...");

				/**loop through edges**/
				String eventString = null;
				String actionString = null;
				String ifString = null;
				String nextString = null;
				foreach (object element in stateElement.SelectNodes("edge"))
				{
					debugMessage(".. processing edge " + (++edgeCounter));
					edgeElement = (XmlElement)element;
					
					eventString = safeGetAttrib(edgeElement, "event", false);
					actionString = safeGetAttrib(edgeElement, "action", false);
					ifString = safeGetAttrib(edgeElement, "if", false);
					nextString = safeGetAttrib(edgeElement, "next", false);

					// An edge needs at least one of the four attributes; one carrying only an
					// action, for example, is accepted and gets no event pattern.
					if (eventString.Equals("") && actionString.Equals("") && ifString.Equals("") && nextString.Equals(""))
					{
						logLowLevelDefinitionError(stateName, edgeCounter, "Edges may not be empty");
						return;
					}

					// set next state to current, if not specified
					if (nextString.Equals(""))
					{
						nextString = stateName;
					}
					
					// Since the first pass registered every state, this lookup fails only for
					// names that appear on no state element.
					if (!tempStateList.ContainsKey(nextString))
					{
						logLowLevelDefinitionError(stateName, edgeCounter, "next-entry \"" + nextString + "\": state does not exist");
						return;
					}

					Edge edge = new Edge();
					edge.setNextState(tempStateList[nextString]);

					// parse if-attribute, if any
					if (!ifString.Equals(""))
					{
						Scanner ifScanner = new Scanner(new StringReader(ifString));
						Value ifValue = valParser.parse(ifScanner, null);
						// Parse errors come back as a ValueInvalid result, not as an exception, so
						// the result type, including subclasses, is checked before use.
						if (typeof(ValueInvalid).IsAssignableFrom(ifValue.GetType()))
						{
							logLowLevelDefinitionError(stateName, edgeCounter, "condition (if) \"" + ifString + "\" is invalid: (" +ifValue.ToString() + ")");
							return;
						}
						edge.setCondition(ifValue);
					}

					// parse action-attribute, if any
					if (!actionString.Equals(""))
					{
						Scanner actionScanner = new Scanner(new StringReader(actionString));
						Value actionValue = valParser.parse(actionScanner, null);
						if (typeof(ValueInvalid).IsAssignableFrom(actionValue.GetType()))
						{
							logLowLevelDefinitionError(stateName, edgeCounter, "action \"" + actionString + "\" is invalid (" + actionValue.ToString() + ")");
							return;
						}
						edge.setAction(actionValue);
					}

					//determine event type, parse event-definition
					if (eventString.Equals("data_to_send"))
					{
						edge.setEventPattern(new EventPatternDataToSend());
					}
					else if (eventString.Equals("recv()"))
					{
						edge.setEventPattern(new EventPatternRecvData(new ValueString("")));
					}
					else if (eventString.Length > 4 && eventString.Substring(0, 5).Equals("recv("))
					{
						Scanner patternScanner = new Scanner(new StringReader(eventString.Substring(4)));
						Value pattern = valParser.parse(patternScanner, null);
						if (typeof(ValueInvalid).IsAssignableFrom(pattern.GetType()))
						{
							logLowLevelDefinitionError(stateName, edgeCounter, "event \"" + eventString + "\" is invalid: (" + pattern.ToString() + ")");
							return;
						}
						edge.setEventPattern(new EventPatternRecvData(pattern));
					}
					else if (eventString.Length > 7 && eventString.Substring(0, 8).Equals("timeout("))
					{
						Scanner timerScanner = new Scanner(new StringReader(eventString.Substring(7)));
						Value timer = valParser.parse(timerScanner, null);
						if (typeof(ValueInvalid).IsAssignableFrom(timer.GetType()))
						{
							logLowLevelDefinitionError(stateName, edgeCounter, "event \"" + eventString + "\" is invalid: (" + timer.ToString() + ")");
							return;
						}
						edge.setEventPattern(new EventPatternTimer(timer));
					}
					else if (eventString.Equals("eof"))
					{
						edge.setEventPattern(new EventPatternEOF());
					}
					else if (!eventString.Equals(""))
					{
						logLowLevelDefinitionError(stateName, edgeCounter, "event \"" + eventString + "\" is unknown");
						return;
					}

					tempStateList[stateName].addEdge(edge);
				}
				// States reach the machine in document order; the edge-count check below runs
				// after the state has been added.
				lowLevelProtocolStateMachine.addState(tempStateList[stateName]);

				if (tempStateList[stateName].getEdges().Count < 1)
				{
					logLowLevelDefinitionError(stateName, "No edges are defined for this state");
					return;
				}
				
				debugMessage("State \"" + stateName + "\" (" + tempStateList[stateName].getEdges().Count + " edges) added to stateMachine");
			}
			log.Debug("LowLevel successfully parsed. Generated statemachine with '" + lowLevelProtocolStateMachine.getStates().Count + "' states.");
		}
		
		/// <summary>
		/// Logs the localized error and then always throws, so every call ends parsing of the whole
		/// definition.
		/// </summary>
		protected static void logLowLevelDefinitionError(String stateName, String message)
		{
			log.Error(new LocalizedErrorMessage("AU-PL-E003", "Definition of state {0} is invalid: {1}", stateName, message));
			throw new Exception("Definition of state " + stateName + " is invalid: " + message);
		}

		/// <summary>
		/// Folds the edge number into the state-name text, e.g. state "idle", edge 2 passes "idle',
		/// edge No. '2" as the name.
		/// </summary>
		protected static void logLowLevelDefinitionError(String stateName, int edgeNo, String message)
		{
			logLowLevelDefinitionError(stateName + "', edge No. '" + edgeNo, message);
		}
		
		/// <summary>
		/// Writes only when debug logging is enabled for this logger.
		/// </summary>
		protected static void debugMessage(String s)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug(s);
			}
		}

		/// <summary>
		/// Parses the definition of an ASTM low-level protocol as described in the
		/// AURELIO user manual.
		/// </summary>
		/// <param name="lowLevelProtocolASTM">a ASTM-object to receive the parsed properties</param>
		/// <param name="astmElement"></param>
		protected void parseLowLevelASTM(LowLevelProtocolASTM lowLevelProtocolASTM, XmlElement astmElement)
		{
			string tmp;

			tmp = XmlTools.safeGetAttrib(astmElement, "framenodelim", false);
			lowLevelProtocolASTM.setFrameNoDelim(tmp);

			bool b = XmlTools.safeGetBooleanAttrib(astmElement, "ackcontention", false);
			lowLevelProtocolASTM.setAckContention(b);

			b = XmlTools.safeGetBooleanAttrib(astmElement, "ignoreframeno", false);
			lowLevelProtocolASTM.setIgnoreFrameNo(b);

			b = XmlTools.safeGetBooleanAttrib(astmElement, "ignorecheck", false);
			lowLevelProtocolASTM.setIgnoreChecksum(b);

			b = XmlTools.safeGetBooleanAttrib(astmElement, "useeotontimeout", false);
			lowLevelProtocolASTM.setUseEOTonTimeout(b);

			// Either attribute being true turns on compact mode; compact is read only when
			// multipleframesperrecord is not true.
			b = XmlTools.safeGetBooleanAttrib(astmElement, "multipleframesperrecord", false);
			if (!b) b = XmlTools.safeGetBooleanAttrib(astmElement, "compact", false);
			lowLevelProtocolASTM.setCompactASTM(b);

			int i;
			i = XmlTools.safeGetIntegerAttrib(astmElement, "framelength", 240);
			lowLevelProtocolASTM.setFrameLength(i);

			i = XmlTools.safeGetIntegerAttrib(astmElement, "delayenq", 0);
			lowLevelProtocolASTM.setDelayENQ(i);

			i = XmlTools.safeGetIntegerAttrib(astmElement, "delayack", 0);
			lowLevelProtocolASTM.setDelayACK(i);

			i = XmlTools.safeGetIntegerAttrib(astmElement, "delayeot", 0);
			lowLevelProtocolASTM.setDelayEOT(i);

			// Timers X1 and X2: Timout for data reception (sending timer) and confirmation (receiving timer).
			// Stated ASTM spec in milliseconds, but we allow to specify in seconds
			i = XmlTools.safeGetIntegerAttrib(astmElement, "sendtimer", 30);
			// The attribute is given in seconds and stored in milliseconds, e.g. 30 becomes 30000.
			lowLevelProtocolASTM.setSendTimer(i * 1000);

			i = XmlTools.safeGetIntegerAttrib(astmElement, "receivetimer", 30);
			lowLevelProtocolASTM.setReceiveTimer(i * 1000);

			i = XmlTools.safeGetIntegerAttrib(astmElement, "retrycount", 6);
			lowLevelProtocolASTM.setMaxRetryCount(i);

			// Unlike the other reads this one passes true; the result is checked for empty before
			// it is used.
			tmp = XmlTools.safeGetAttrib(astmElement, "useetb", true);
			if (!tmp.Equals(""))
			{
				// A value wrapped in single quotes loses its first and last characters, so
				// "'never'" becomes "never"; only the leading quote is checked.
				if (tmp[0] == '\'')
				{
					tmp = tmp.Substring(1, tmp.Length - 2);
				}
				// Mode names are case-sensitive; an unknown mode is logged without throwing and
				// leaves the ETB setting untouched.
				if (tmp.Equals("never"))
				{
					lowLevelProtocolASTM.setUseETB(LowLevelProtocolASTM.EtbMode.NEVER);
				}
				else if (tmp.Equals("wraponly"))
				{
					lowLevelProtocolASTM.setUseETB(LowLevelProtocolASTM.EtbMode.WRAP_ONLY);
				}
				else if (tmp.Equals("allbutlast"))
				{
					lowLevelProtocolASTM.setUseETB(LowLevelProtocolASTM.EtbMode.ALL_BUT_LAST);
				}
				else
				{
					log.Error(new LocalizedErrorMessage("AU-PL-E004", "Unknown mode ''{0}'' for parameter useetb", tmp));
				}
			}

			b = XmlTools.safeGetBooleanAttrib(astmElement, "implicitframedelim", false);
			lowLevelProtocolASTM.setImplicitFrameDelim(b);
		}

		/// <summary>
		/// The NONE protocol takes no settings, so the element's content is not read.
		/// </summary>
		protected void parseLowLevelProtocolNone(LowLevelProtocolNone levelProtocolNone, XmlElement lowLevelElement)
		{
		}

		/// <summary>
		/// Thin wrapper over XmlTools.safeGetAttrib; the state-machine code calls Equals on its
		/// results, so it relies on a string, not null, for a missing attribute.
		/// </summary>
		protected static string safeGetAttrib(XmlElement messagePartElement, string attribute, bool b)
		{
			return XmlTools.safeGetAttrib(messagePartElement, attribute, b);
		}
	}
}
