/*
 * Reads an XML protocol description and builds the free-form high-level protocol from it: reusable
 * class prototypes, named message part templates, and messages made of trees of message parts.
 * configure hands a "highlevel" element to parseHighLevelProtocolFreeform. That method parses
 * class elements first into a local map, then messagepart templates registered on the protocol,
 * then message elements, so later sections can point at earlier ones by class or ref.
 * parseMessagePart and parseMessageParts call each other to walk nested messagepart elements depth
 * first, attaching each child to its parent as they go. Expression attributes become Value objects
 * through getAttribAsValue, and translate and validate elements become Translation objects through
 * makeTranslation. Most bad input is logged under an AU-HC code and then either ignored or ends
 * parsing through a null or false result; an unknown template reference throws instead.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.connectivity.highlevel.translation;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.highlevel
{
    /// <summary>
    /// Has no instance fields, so one instance can configure any number of protocols; apart from
    /// the entry points, the parsing helpers are static and protected so subclasses can reuse them.
    /// </summary>
    public class XmlHighLevelProtocolConfigurator
    {

        /// <summary>
        /// Shared by all instances and the static helpers; every configuration problem reported in
        /// this class goes through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(XmlHighLevelProtocolConfigurator));

        /// <summary>
        /// Does nothing when either argument is null, when the element is not named exactly
        /// "highlevel" (the check is case-sensitive), or when the protocol is not the free-form
        /// kind. An exception thrown for an unknown template reference propagates out of this
        /// method to its caller.
        /// </summary>
        public void configure(HighLevelProtocol highLevelProtocol, XmlElement element)
        {
            if (highLevelProtocol == null || element == null)
            {
                return;
            }
            if (element.Name.Equals("highlevel") && highLevelProtocol is HighLevelProtocolFreeForm)
            {
                parseHighLevelProtocolFreeform((HighLevelProtocolFreeForm)highLevelProtocol, element);
            }
        }

        /// <summary>
        /// Parsing stops at the first class, template or message that fails, but whatever was
        /// already added to pHigh stays there, so a failed call can leave the protocol partly
        /// configured.
        /// </summary>
        protected void parseHighLevelProtocolFreeform(HighLevelProtocolFreeForm pHigh, XmlElement highLevel)
        {
            // Local to this call, so class prototypes are visible only inside this highlevel
            // element; because the map is filled as the loop runs, a class can use only classes
            // that appear before it in document order.
            Dictionary<String, MessagePart> classMap = new Dictionary<String, MessagePart>();
            foreach (XmlElement xClass in highLevel.SelectNodes("class"))
            {
                MessagePart messagePart = parseMessagePart(pHigh, null, xClass, classMap);
                if (messagePart == null)
                {
                    return;
                }
                // Keyed by the name the prototype reports from getName(null); a later class with
                // the same name replaces the earlier one for everything parsed after it.
                classMap[messagePart.getName(null)] = messagePart;
            }
            // Templates are parsed without a parent and registered one at a time, so a ref between
            // templates resolves only if the referenced template appears earlier; messages are
            // parsed afterwards and can reference any of them.
            foreach (XmlElement xType in highLevel.SelectNodes("messagepart"))
            {
                MessagePart messagePart = parseMessagePart(pHigh, null, xType, classMap);
                if (messagePart == null)
                {
                    return;
                }
                pHigh.addMessagePartTemplate(messagePart);
            }

            foreach (XmlElement xMessage in highLevel.SelectNodes("message"))
            {
                // Name
                String name = safeGetAttrib(xMessage, "name", true);

                // Poll
                String poll = safeGetAttrib(xMessage, "poll", true);
                // Only the exact lowercase strings true and false are recognised; an absent or
                // empty attribute keeps false, and any other non-empty value is logged under E001.
                bool bPoll = false;
                if (poll.Equals("true"))
                {
                    bPoll = true;
                }
                else if (poll.Equals("false"))
                {
                    bPoll = false;
                }
                else if (!poll.Equals(""))
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E001", "Error in Message {0}. Attribute 'poll' must contain 'true' or 'false', but not {1}", name, poll));
                }

                // Repeat Poll
                String rPoll = safeGetAttrib(xMessage, "repeat-poll", true);
                // Same recognition rule as poll, but an invalid value ends parsing of the whole
                // highlevel element, not just this message.
                bool bRepeatPoll = false;
                if (rPoll.Equals("true"))
                {
                    bRepeatPoll = true;
                }
                else if (rPoll.Equals("false"))
                {
                    bRepeatPoll = false;
                }
                else if (!rPoll.Equals(""))
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E002", "Error in Message {0}. Attribute 'repeat-poll' must contain 'true' or 'false', but not {1}", name, rPoll));
                    return;
                }

                // Startup
                String startup = safeGetAttrib(xMessage, "startup", true);
                // Same rule again; an invalid value is logged as E003 and ends parsing of the
                // whole highlevel element.
                bool bStartup = false;
                if (startup.Equals("true"))
                {
                    bStartup = true;
                }
                else if (startup.Equals("false"))
                {
                    bStartup = false;
                }
                else if (!startup.Equals(""))
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E003", "Error in Message {0}. Attribute 'startup' must contain 'true' or 'false', but not {1}", name, startup));
                    return;
                }

                // Optional
                String optional = safeGetAttrib(xMessage, "optional", true);
                // Unlike the other flags, optional defaults to true when the attribute is missing
                // or empty.
                bool bOptional = true;
                if (optional.Equals("true"))
                {
                    bOptional = true;
                }
                else if (optional.Equals("false"))
                {
                    bOptional = false;
                }
                else if (!optional.Equals(""))
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E004", "Error in Message {0}. Attribute 'optional' must contain 'true' or 'false', but not {1}", name, optional));
                    return;
                }

                // priority
                String priorityS = safeGetAttrib(xMessage, "priority", true);
                // A value Convert.ToInt32 cannot read, such as "high" or a number beyond the int
                // range, is logged under E005 and priority stays 0. Negative numbers are accepted
                // as they are.
                int priority = 0;
                if (!priorityS.Equals(""))
                {
                    try
                    {
                        priority = Convert.ToInt32(priorityS);
                    }
                    catch (Exception)
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E005", "Error in Message {0} Attribute 'priority' must contain  an integer, but not {1}", name, priorityS));
                    }
                }


                // The constructor takes name, poll, startup, protocol, priority, optional and
                // repeat-poll in that order, which differs from the order in which the attributes
                // are read above.
                freeform.Message message = new freeform.Message(name, bPoll, bStartup, pHigh, priority, bOptional, bRepeatPoll);
                // Child messagepart elements become the message's parts; if any of them fails,
                // this message is never added and the remaining messages are skipped.
                if (!parseMessageParts(pHigh, message, xMessage, classMap))
                {
                    return;
                }

                // The message is registered before its send-if, recv-if and data-acceptance
                // settings are applied, so those setters act on the instance the protocol already
                // holds.
                pHigh.addMessage(message);

                // -- send-if
                Value sendIf = getAttribAsValue(xMessage, "send-if");
                // send-if and recv-if are optional expressions; an unparsable one is still set,
                // because getAttribAsValue returns the invalid value rather than null.
                if (sendIf != null)
                {
                    message.setSendIf(sendIf);
                }

                // -- recv-if
                Value recvIf = getAttribAsValue(xMessage, "recv-if");
                if (recvIf != null)
                {
                    message.setRecvIf(recvIf);
                }

                // -- acceptExtradata
                String acceptextradataS = xMessage.GetAttribute("acceptextradata");
                // Read as plain text, not as an expression; a value other than true or false is
                // logged under E006 and leaves the message's setting unchanged without stopping
                // the parse.
                if (acceptextradataS != null && !acceptextradataS.Equals(""))
                {
                    if (acceptextradataS.Equals("true"))
                    {
                        message.setAcceptExtraData(true);
                    }
                    else if (acceptextradataS.Equals("false"))
                    {
                        message.setAcceptExtraData(false);
                    }
                    else
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E006", "Error in MessagePart {0} Attribute 'acceptextradata' must contain 'true' or 'false', but not {1}", message.getDescription(), acceptextradataS));
                    }
                }

                // -- acceptLessdata
                String acceptlessdataS = xMessage.GetAttribute("acceptlessdata");
                // Handled like acceptextradata, with E007 logged for an invalid value.
                if (acceptlessdataS != null && !acceptlessdataS.Equals(""))
                {
                    if (acceptlessdataS.Equals("true"))
                    {
                        message.setAcceptLessData(true);
                    }
                    else if (acceptlessdataS.Equals("false"))
                    {
                        message.setAcceptLessData(false);
                    }
                    else
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E007", "Error in MessagePart {0}. Attribute 'acceptlessdata' must contain 'true' or 'false', but not {1}", message.getDescription(), acceptlessdataS));
                    }
                }
            }
        }

        /// <summary>
        /// Builds one part from a messagepart or class element and returns it, or returns null
        /// after logging an error; a null result makes every caller up the chain abandon its work.
        /// The part comes from one of three sources, checked in this order: a template reference, a
        /// fresh empty part, or a duplicate of a class prototype. Attributes on the element are
        /// then applied, followed by parameters, translations, validations and finally nested
        /// parts.
        /// </summary>
        protected static MessagePart parseMessagePart(HighLevelProtocol protocol, MessagePart parent, XmlElement messagePartElement, IDictionary<String, MessagePart> classMap)
        {
            // -- Name
            String name = safeGetAttrib(messagePartElement, "name", true);

            // -- Class
            String classname = safeGetAttrib(messagePartElement, "class", true);

            // -- Ref
            String refS = safeGetAttrib(messagePartElement, "ref", true);


            MessagePart messagePart = null;
            // When ref is set, the class attribute is not consulted. The new part wraps the
            // template: the template object itself, not a copy, is added as its first subpart, so
            // every part referencing the same template holds that one object, and the template's
            // position becomes 1.
            if (refS != null && !refS.Equals(""))
            {
                HighLevelProtocolFreeForm pHigh = (HighLevelProtocolFreeForm)protocol;
                MessagePart @ref = pHigh.getMessagePartTemplate(refS);
                if (@ref == null)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E008", "Error in messagepart {0}. Reference to unknown messagepart template {1}", name, refS));
                    // This is the only error in the method that throws instead of returning null,
                    // so it escapes configure to whoever called it.
                    throw new Exception("Error in messagepart '" + name + "': Reference to unknown messagepart template '" + refS + "'");
                }
                messagePart = new MessagePart(name, parent, pHigh);
                messagePart.getSubParts().Add(@ref);
                @ref.setPosition(messagePart.getSubParts().Count);
            }
            else if (classname == null || classname.Equals(""))
            {
                MessagePart placeholder = new MessagePart(name, parent, (HighLevelProtocolFreeForm)protocol);
                messagePart = placeholder;
            }
            else
            {
                MessagePart prototype;
                // TryGetValue leaves prototype null when the class is unknown, and the next check
                // turns that into error E009.
                classMap.TryGetValue(classname, out prototype);

                if (prototype == null)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E009", "Error in messagepart {0}: Unknown class {1}", name, classname));
                    return null;
                }
                // Every element naming this class gets its own part from duplicate, called with
                // this element's name and parent.
                messagePart = prototype.duplicate(name, parent);
            }

            // Positions are 1-based and follow document order among siblings, so the third
            // messagepart child of a parent gets position 3. Top-level classes and templates have
            // no parent and get no position here.
            if (parent != null)
            {
                parent.getSubParts().Add(messagePart);
                messagePart.setPosition(parent.getSubParts().Count);
            }

            // -- name
            Value name2 = getAttribAsValue(messagePartElement, "name-expr");
            // A name expression makes the part active in both directions; the ignore attribute,
            // applied later in this method, can still override both flags.
            if (name2 != null)
            {
                messagePart.setNameExpr(name2);
                messagePart.setIgnoreSend(false);
                messagePart.setIgnoreRecv(false);
            }

            // -- length
            Value lengthExpr = getAttribAsValue(messagePartElement, "length");
            if (lengthExpr != null)
            {
                messagePart.setLength(lengthExpr);
            }

            // -- maxlength
            Value maxLengthExpr = getAttribAsValue(messagePartElement, "maxlength");
            if (maxLengthExpr != null)
            {
                messagePart.setMaxLength(maxLengthExpr);
            }

            // -- delimited
            Value delimiter = getAttribAsValue(messagePartElement, "delimited");
            // The exclusion check relies on length being handled first, and it tests whatever
            // length the part holds at this point, not only this element's length attribute.
            if (delimiter != null)
            {
                if (messagePart.getLength() != null)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E010", "Error in MessagePart {0}. Attributes 'delimiter' and 'length' are mutually exclusive", name));
                    return null;
                }
                messagePart.setDelimiter(delimiter);
            }

            // -- datetime
            Value datetime = getAttribAsValue(messagePartElement, "datetime");
            // Applies the same exclusion against length as delimited does, reported as E011;
            // delimited and datetime are not checked against each other.
            if (datetime != null)
            {
                if (messagePart.getLength() != null)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E011", "Error in MessagePart {0}.. Attributes 'datetime' and 'length' are mutually exclusive", name));
                    return null;
                }
                messagePart.setDateTime(datetime);
            }

            // -- fill
            Value fill = getAttribAsValue(messagePartElement, "fill");
            // fill, contents, send-if, recv-if, required, default, calculate, minrepeat and
            // maxrepeat are plain expression setters: each is applied only when its attribute is
            // non-empty, and an unparsable one is stored exactly as getAttribAsValue returned it.
            if (fill != null)
            {
                messagePart.setFill(fill);
            }

            // -- contents
            Value contents = getAttribAsValue(messagePartElement, "contents");
            if (contents != null)
            {
                messagePart.setContents(contents);
            }

            // -- send-if
            Value sendIf = getAttribAsValue(messagePartElement, "send-if");
            if (sendIf != null)
            {
                messagePart.setSendIf(sendIf);
            }

            // -- recv-if
            Value recvIf = getAttribAsValue(messagePartElement, "recv-if");
            if (recvIf != null)
            {
                messagePart.setRecvIf(recvIf);
            }

            // -- required
            Value required = getAttribAsValue(messagePartElement, "required");
            if (required != null)
            {
                messagePart.setRequired(required);
            }

            // -- default
            Value defaultV = getAttribAsValue(messagePartElement, "default");
            if (defaultV != null)
            {
                messagePart.setDefault(defaultV);
            }

            // -- calculate
            Value calculate = getAttribAsValue(messagePartElement, "calculate");
            if (calculate != null)
            {
                messagePart.setCalculate(calculate);
            }

            // -- minrepeat
            Value minrepeat = getAttribAsValue(messagePartElement, "minrepeat");
            if (minrepeat != null)
            {
                messagePart.setMinRepeat(minrepeat);
            }

            // -- maxrepeat
            Value maxrepeat = getAttribAsValue(messagePartElement, "maxrepeat");
            if (maxrepeat != null)
            {
                messagePart.setMaxRepeat(maxrepeat);
            }

            // -- repeat (=minrepeat + maxrepeat)
            Value repeat = getAttribAsValue(messagePartElement, "repeat");
            // repeat sets both bounds from one expression, so repeat="3" means exactly three. If
            // minrepeat or maxrepeat was already set, E012 is logged, but repeat still overwrites
            // both bounds.
            if (repeat != null)
            {
                if (messagePart.getMinRepeat() != null || messagePart.getMaxRepeat() != null)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E012", "Error in MessagePart {0}. Attribute 'repeat' is not allowed here because 'minrepeat' or 'maxrepeat' was already specified", messagePart.getDescription()));
                }
                messagePart.setMinRepeat(repeat);
                messagePart.setMaxRepeat(repeat);
            }

            // -- align
            String align = messagePartElement.GetAttribute("align");
            // Only the exact lowercase words are accepted; for example, "Right" is rejected and
            // the whole part fails with E013.
            if (align != null && !align.Equals(""))
            {
                if (align.Equals("right"))
                {
                    messagePart.setAlign(MessagePart.Align.right);
                }
                else if (align.Equals("left"))
                {
                    messagePart.setAlign(MessagePart.Align.left);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E013", "Error in MessagePart {0}.. Attribute 'align' must contain 'left' or 'right', but not {1}", messagePart.getDescription(), align));
                    return null;
                }
            }

            // -- fulltrim
            String fulltrim = messagePartElement.GetAttribute("fulltrim");
            // An invalid fulltrim, skiplastdelimiter or acceptextradata value is only logged and
            // leaves the setting unchanged. An invalid acceptlessdata, ignore, ignoreempty, mode,
            // send-quotes or overflow value makes the part fail.
            if (fulltrim != null && !fulltrim.Equals(""))
            {
                if (fulltrim.Equals("true"))
                {
                    messagePart.setFullTrim(true);
                }
                else if (fulltrim.Equals("false"))
                {
                    messagePart.setFullTrim(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E014", "Error in MessagePart {0}. Attribute 'fulltrim' must contain 'true' or 'false', but not {1}", messagePart.getDescription(), fulltrim));
                }
            }
            // -- skiplastdelimiter
            String skiplastdelimiter = messagePartElement.GetAttribute("skiplastdelimiter");
            if (skiplastdelimiter != null && !skiplastdelimiter.Equals(""))
            {
                if (skiplastdelimiter.Equals("true"))
                {
                    messagePart.setSkipLastDelimiter(true);
                }
                else if (skiplastdelimiter.Equals("false"))
                {
                    messagePart.setSkipLastDelimiter(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E015", "Error in MessagePart {0}. Attribute 'skiplastdelimiter' must contain 'true' or 'false', but not {1}", messagePart.getDescription(), skiplastdelimiter));
                }
            }

            // -- AcceptExtraData
            String acceptextradata = messagePartElement.GetAttribute("acceptextradata");
            if (acceptextradata != null && !acceptextradata.Equals(""))
            {
                if (acceptextradata.Equals("true"))
                {
                    messagePart.setAcceptExtraData(true);
                }
                else if (acceptextradata.Equals("false"))
                {
                    messagePart.setAcceptExtraData(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E016", "Error in MessagePart {0}. Attribute 'acceptextradata' must contain 'true' or 'false', but not {1}", messagePart.getDescription(), acceptextradata));
                }
            }

            // -- AcceptLessData
            String acceptlessdata = messagePartElement.GetAttribute("acceptlessdata");
            if (acceptlessdata != null && !acceptlessdata.Equals(""))
            {
                if (acceptlessdata.Equals("true"))
                {
                    messagePart.setAcceptLessData(true);
                }
                else if (acceptlessdata.Equals("false"))
                {
                    messagePart.setAcceptLessData(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E017", "Error in MessagePart {0}. Attribute 'acceptlessdata' must contain 'true' or 'false', but not {1}", messagePart.getDescription(), acceptlessdata));
                    return null;
                }
            }

            // -- Ignore
            String ignore = messagePartElement.GetAttribute("ignore");
            // ignore names the directions to skip: send skips sending only, recv skips receiving
            // only, true skips both and false skips neither. Because it runs after name-expr, it
            // has the last word on both flags.
            if (ignore != null && !ignore.Equals(""))
            {
                if (ignore.Equals("true"))
                {
                    messagePart.setIgnoreRecv(true);
                    messagePart.setIgnoreSend(true);
                }
                else if (ignore.Equals("false"))
                {
                    messagePart.setIgnoreRecv(false);
                    messagePart.setIgnoreSend(false);
                }
                else if (ignore.Equals("send"))
                {
                    messagePart.setIgnoreRecv(false);
                    messagePart.setIgnoreSend(true);
                }
                else if (ignore.Equals("recv"))
                {
                    messagePart.setIgnoreRecv(true);
                    messagePart.setIgnoreSend(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E018", "Error in MessagePart {0}. Attribute 'ignore' must contain 'true', 'false', 'send' or 'recv', but not {1}", messagePart.getDescription(), ignore));
                    return null;
                }
            }

            // -- IgnoreEmpty
            String ignoreempty = messagePartElement.GetAttribute("ignoreempty");
            if (ignoreempty != null && !ignoreempty.Equals(""))
            {
                if (ignoreempty.Equals("true"))
                {
                    messagePart.setIgnoreEmpty(true);
                }
                else if (ignoreempty.Equals("false"))
                {
                    messagePart.setIgnoreEmpty(false);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E019", "Error in MessagePart {0}. Attribute 'ignoreempty' must contain 'true' or 'false', but not {1}", messagePart.getDescription(), ignoreempty));
                    return null;
                }
            }

            // -- Mode
            String mode = messagePartElement.GetAttribute("mode");
            // Selects one of three subpart modes before any children exist; the names are
            // case-sensitive, and anything else fails the part with E020.
            if (mode != null && !mode.Equals(""))
            {
                if (mode.Equals("sequence"))
                {
                    messagePart.setSubPartMode(MessagePart.SubPartMode.sequence);
                }
                else if (mode.Equals("alternate"))
                {
                    messagePart.setSubPartMode(MessagePart.SubPartMode.alternate);
                }
                else if (mode.Equals("index"))
                {
                    messagePart.setSubPartMode(MessagePart.SubPartMode.index);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E020", "Error in MessagePart {0}.. Attribute 'mode' must contain 'sequence', 'alternate' or 'index' , but not {1}", messagePart.getDescription(), mode));
                    return null;
                }
            }

            // -- Quotes
            Value quotes = getAttribAsValue(messagePartElement, "quotes");
            // quotes is parsed as an expression, whereas send-quotes is a fixed keyword whose
            // accepted spelling is the case-sensitive asNeeded.
            if (quotes != null)
            {
                messagePart.setQuotes(quotes);
            }
            // -- Send-Quotes
            String sendQuotes = messagePartElement.GetAttribute("send-quotes");
            if (sendQuotes != null && !sendQuotes.Equals(""))
            {
                if (sendQuotes.Equals("never"))
                {
                    messagePart.setSendQuotesMode(MessagePart.SendQuotesMode.never);
                }
                else if (sendQuotes.Equals("always"))
                {
                    messagePart.setSendQuotesMode(MessagePart.SendQuotesMode.always);
                }
                else if (sendQuotes.Equals("asNeeded"))
                {
                    messagePart.setSendQuotesMode(MessagePart.SendQuotesMode.asNeeded);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E028", "Error in MessagePart {0}.. Attribute 'send-quotes' must contain 'asNeeded' or 'never' or 'always', but not {1}", messagePart.getDescription(), sendQuotes));
                    return null;
                }
            }

            // -- Overflow
            String overflow = messagePartElement.GetAttribute("overflow");
            // Accepts empty, wrap or truncate; as with the other keyword attributes, a wrong value
            // fails the part with E029.
            if (overflow != null && !overflow.Equals(""))
            {
                if (overflow.Equals("empty"))
                {
                    messagePart.setOverflowMode(MessagePart.OverflowMode.empty);
                }
                else if (overflow.Equals("wrap"))
                {
                    messagePart.setOverflowMode(MessagePart.OverflowMode.wrap);
                }
                else if (overflow.Equals("truncate"))
                {
                    messagePart.setOverflowMode(MessagePart.OverflowMode.truncate);
                }
                else
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E029", "Error in MessagePart {0}.. Attribute 'overflow' must contain 'empty' or 'wrap' or 'truncate', but not {1}", messagePart.getDescription(), overflow));
                    return null;
                }
            }

            // -- Outline Level
            Value outlinelevel = getAttribAsValue(messagePartElement, "outlinelevel");
            if (outlinelevel != null)
            {
                messagePart.setOutlineLevel(outlinelevel);
            }

            // -- Parameters
            VariableScope scope = null;
            // Only parameter elements with a non-empty name and a non-empty default reach the
            // scope. The scope is created on the first such parameter, so a part whose parameters
            // all lack defaults gets no scope set here.
            foreach (XmlElement xParameters in messagePartElement.SelectNodes("parameter"))
            {
                String paramname = safeGetAttrib(xParameters, "name", true);
                Value paramDefault = getAttribAsValue(xParameters, "default");
                if (paramDefault != null && !paramname.Equals(""))
                {
                    if (scope == null)
                    {
                        scope = new VariableScope();
                    }
                    scope.setValue(paramname, paramDefault, null);
                }
            }
            if (scope != null)
            {
                messagePart.setScope(scope);
            }

            // -- Translations
            foreach (XmlElement xTranslation in messagePartElement.SelectNodes("translate"))
            {
                Translation translation = makeTranslation(xTranslation, null);
                if (translation == null)
                {
                    String type = safeGetAttrib(xTranslation, "type", false);
                    log.Error(new LocalizedErrorMessage("AU-HC-E031", "Error in Translation for MessagePart {0}. Unknown translation type {1}", messagePart.getDescription(), type));
                }
                else
                {
                    messagePart.addTranslation(translation);
                }
            }

            // -- Validations
            foreach (XmlElement xValidation in messagePartElement.SelectNodes("validate"))
            {
                // Validations go into the same translation list, after all translations. A
                // validate element whose expression fails to parse is logged inside
                // makeTranslation and silently dropped here.
                Translation validation = makeTranslation(xValidation, null);
                if (validation != null)
                {
                    messagePart.addTranslation(validation);
                }
            }

            // -- Recursively parse subparts
            if (!parseMessageParts(protocol, messagePart, messagePartElement, classMap))
            {
                return null;
            }

            return messagePart;
        }

        /// <summary>
        /// Stops at the first child that returns null and reports false, leaving earlier siblings
        /// attached to parent; an element with no messagepart children yields true.
        /// </summary>
        protected static bool parseMessageParts(HighLevelProtocol protocol, MessagePart parent, XmlElement element, IDictionary<String, MessagePart> classMap)
        {
            foreach (XmlElement xParts in element.SelectNodes("messagepart"))
            {
                MessagePart part = parseMessagePart(protocol, parent, xParts, classMap);
                if (part == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary> 
        /// Creates a translations according to the details given by pDetails.
        /// </summary>
        public static Translation makeTranslation(XmlElement pDetails, BaseConnection connection)
        {
            // -- Create Context
            String context = XmlTools.safeGetAttrib(pDetails, "context", true);
            // The context attribute applies to every kind of translation created below,
            // validations included.
            TranslationContext ctx = toTranslationContext(context);


            // The element name, lowercased, decides only whether this is a validation. For any
            // other element the type attribute decides, so a translate element with
            // type="validate" matches none of the branches and yields null.
            String type = pDetails.Name.ToLower();

            // validation 
            if (type.Equals("validate"))
            {
                ValueParser parser = new ValueParser();

                String conditionS = XmlTools.safeGetAttrib(pDetails, "condition", false);
                // Condition and default are each parsed as a single expression; a ValueInvalid
                // from either one logs E021 or E022 and produces no validation at all.
                Scanner scanner = new Scanner(new System.IO.StringReader(conditionS));
                Value roh = parser.parse(scanner, "");
                if (roh is ValueInvalid)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E021", "Error in attribute 'condition': iCalc returned: {0}", roh.ToString()));
                    return null;
                }
                Value condition = roh;

                String defaultS = XmlTools.safeGetAttrib(pDetails, "default", false);
                scanner = new Scanner(new System.IO.StringReader(defaultS));
                roh = parser.parse(scanner, "");
                if (roh is ValueInvalid)
                {
                    log.Error(new LocalizedErrorMessage("AU-HC-E022", "Error in attribute 'default': iCalc returned: {0}", roh.ToString()));
                    return null;
                }
                Value @default = roh;

                return new TranslationValidation(condition, @default, ctx);
            }

            // type must match one of six lowercase keywords exactly; anything else, including a
            // missing type, falls through to null, and the caller reports it.
            type = XmlTools.safeGetAttrib(pDetails, "type", true);
            if (type.Equals("full"))
            {
                String intern = XmlTools.safeGetAttrib(pDetails, "intern", false);
                String @extern = XmlTools.safeGetAttrib(pDetails, "extern", false);
                return new TranslationFull(intern, @extern, ctx);
            }
            else if (type.Equals("part"))
            {
                String intern = XmlTools.safeGetAttrib(pDetails, "intern", false);
                String @extern = XmlTools.safeGetAttrib(pDetails, "extern", false);
                return new TranslationPartial(intern, @extern, ctx);
            }
            else if (type.Equals("astm"))
            {
                // astm reads no attributes besides context.
                return new TranslationASTM(ctx);
            }
            else if (type.Equals("integer"))
            {
                String intern = XmlTools.safeGetAttrib(pDetails, "intern", false);
                String @extern = XmlTools.safeGetAttrib(pDetails, "extern", false);
                // The two directions are converted separately, so intern and extern can use
                // different formats, for example intern decimal and extern hex.
                IntegerFormat internN = toNumberFormat(intern);
                IntegerFormat externN = toNumberFormat(@extern);
                return new TranslationInteger(internN, externN, ctx);
            }
            else if (type.Equals("expr"))
            {
                String intern = XmlTools.safeGetAttrib(pDetails, "intern", false);
                String @extern = XmlTools.safeGetAttrib(pDetails, "extern", false);
                return new TranslationExpression(intern, @extern, ctx);
            }
            else if (type.Equals("numeric"))
            {
                // These defaults are kept when an attribute is absent and restored when it is
                // invalid.
                int exponent = 0;
                int integer = 99;
                int floating = -99;
                bool prefix = false;

                String sx = XmlTools.safeGetAttrib(pDetails, "intdigits", false);
                if (!sx.Equals(""))
                {
                    try
                    {
                        // A parse failure and a negative count both land in the catch below:
                        // intdigits="-3" throws, is logged as E023 with the exception message, and
                        // integer returns to 99. floatdigits and exponentdigits accept negative
                        // numbers.
                        integer = Convert.ToInt32(sx);
                        if (integer < 0)
                        {
                            throw new Exception("intdigits mut not be negative");
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E023", "Invalid setting {0} for intdigits in translation ignored: {1}", sx, e.Message));
                        integer = 99;
                    }
                }

                sx = XmlTools.safeGetAttrib(pDetails, "floatdigits", false);
                if (!sx.Equals(""))
                {
                    try
                    {
                        floating = Convert.ToInt32(sx);
                    }
                    catch (Exception e)
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E024", "Invalid setting {0} for floatdigits in translation ignored: {1}", sx, e.Message));
                        floating = -99;
                    }
                }

                sx = XmlTools.safeGetAttrib(pDetails, "exponentdigits", false);
                if (!sx.Equals(""))
                {
                    try
                    {
                        exponent = Convert.ToInt32(sx);
                    }
                    catch (Exception e)
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E025", "Invalid setting {0} for exponentdigits in translation ignored: {1}", sx, e.Message));
                        exponent = 0;
                    }
                }

                sx = XmlTools.safeGetAttrib(pDetails, "prefix", true);
                if (sx.Equals("false"))
                {
                    prefix = true;
                }
                else if (sx.Equals("true"))
                {
                    prefix = false;
                }
                else
                {
                    if (!sx.Equals(""))
                    {
                        log.Error(new LocalizedErrorMessage("AU-HC-E026", "Invalid setting {0} for 'prefix' in translation ignored", sx));
                    }
                }
                return new TranslationNumeric(integer, floating, exponent, prefix, ctx);
            }

            return null;
        }

        /// <summary>
        /// Matching is case-insensitive, so "HEX" gives HEX_UPPERCASE, and only the spelling
        /// hex_lowercase gives lowercase. Null, empty and unknown strings all end up decimal, but
        /// only the unknown case is logged.
        /// </summary>
        private static IntegerFormat toNumberFormat(String numberFormatString)
        {
            if (numberFormatString == null || numberFormatString.Length == 0 || numberFormatString.Equals("decimal", StringComparison.OrdinalIgnoreCase))
            {
                return IntegerFormat.DECIMAL;
            }
            else if (numberFormatString.Equals("binary", StringComparison.OrdinalIgnoreCase))
            {
                return IntegerFormat.BINARY;
            }
            else if (numberFormatString.Equals("binary_reversed", StringComparison.OrdinalIgnoreCase))
            {
                return IntegerFormat.BINARY_REVERSED;
            }
            else if (numberFormatString.Equals("hex", StringComparison.OrdinalIgnoreCase))
            {
                return IntegerFormat.HEX_UPPERCASE;
            }
            else if (numberFormatString.Equals("hex_lowercase", StringComparison.OrdinalIgnoreCase))
            {
                return IntegerFormat.HEX_LOWERCASE;
            }

            log.Error(new LocalizedErrorMessage("AU-HC-E030", "Invalid setting {0} for numberformat  in translationInteger ignored. Assuming decimal", numberFormatString));
            return IntegerFormat.DECIMAL;
        }

        /// <summary>
        /// Matching is case-insensitive. Only children selects a non-default context; empty,
        /// final-value and unknown names all give DEFAULT, and only the unknown case is logged, as
        /// a plain message without an error code.
        /// </summary>
        private static TranslationContext toTranslationContext(String context)
        {
            if (context == null || context.Length == 0)
            {
                return TranslationContext.DEFAULT;
            }
            else if (context.Equals("children", StringComparison.OrdinalIgnoreCase))
            {
                return TranslationContext.CHILDREN;
            }
            else if (context.Equals("final-value", StringComparison.OrdinalIgnoreCase))
            {
                return TranslationContext.DEFAULT;
            }
            log.Error("TranslationContext '" + context + "' is invalid. Using default ");
            return TranslationContext.DEFAULT;
        }

        protected static String safeGetAttrib(XmlElement messagePartElement, String attribute, bool b)
        {
            return XmlTools.safeGetAttrib(messagePartElement, attribute, b);
        }

        /// <summary>
        /// Returns null when the attribute is missing or empty, since XmlElement.GetAttribute
        /// returns an empty string for a missing attribute. Otherwise the text is parsed as an
        /// expression; a parse failure is logged as E027, but the ValueInvalid is still returned,
        /// so callers store it on the part like any other value.
        /// </summary>
        protected static Value getAttribAsValue(XmlElement element, String name)
        {
            String attrib = element.GetAttribute(name);
            if (attrib == null || attrib.Equals(""))
            {
                return null;
            }
            Scanner scanner = new Scanner(new System.IO.StringReader(attrib));
            ValueParser parser = new ValueParser();
            Value val = parser.parse(scanner, "tistringstream");
            if (val is ValueInvalid)
            {
                log.Error(new LocalizedErrorMessage("AU-HC-E027", "Attribute {0} of Element {1} could not be parsed: {2}", name, element.Name, val));
            }
            return val;
        }

    }
}
