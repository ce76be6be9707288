/*
 * Describes one node in a tree that defines a free-form text message, and converts in three
 * directions. match parses a slice of raw input into ResultItem entries under a parent item. write
 * renders a ResultItem tree back into text. mapFields builds a ResultItem tree from a flat
 * name-to-value map, and setRelation merges child results into it. Every attribute is an
 * unevaluated Value expression, evaluated against a scope made by createScope from the current
 * ResultItem and the parent scope. Sub-parts combine by SubPartMode, and getRepeatSettings
 * supplies the repetition bounds used by match, writeSubMessagePart and recursiveSetRelation.
 */
using System;
using System.Collections.Generic;
using System.Text;

using log4net;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.connectivity.highlevel;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
	/// <summary>
	/// Instances are built with only a name, parent and protocol, then configured through the
	/// setters; duplicate copies that configuration into a new subtree.
	/// </summary>
	public class MessagePart {

		protected static readonly ILog logger = LogManager.GetLogger(typeof(MessagePart));

		/// <summary>
		/// Used by the constructor to look up translations for the part's name, and handed on to
		/// every clone made by duplicate.
		/// </summary>
		protected HighLevelProtocolFreeForm highLevelProtocol;

		private string name = "";
		/// <summary>
		/// When set, getName evaluates this expression instead of returning the fixed name, so the
		/// result key can depend on runtime data.
		/// </summary>
		private Value nameExpr;
		private bool isTemplate;
		/// <summary>
		/// Key under which match stores results in the parent ResultItem and under which
		/// writeSubMessagePart and getSubPart look them up; equals the name for named parts.
		/// </summary>
		private String id = "";
		private MessagePart parent;
		/// <summary>
		/// Only read by getDescription, where it appears as "#position" in error and debug texts.
		/// </summary>
		private int position;
		private readonly IList<MessagePart> subParts = new List<MessagePart>();
		/// <summary>
		/// Fixed field width; maxLength below overrides it only for the overflow handling in
		/// setMember, through getActualMaxLength.
		/// </summary>
		private Value length;
		private Value maxLength = null;
		private OverflowMode overflowMode = OverflowMode.empty;
		private Value delimiter;
		private Value dateTime;
		private Value fill;
		private Value contents;
		private Value sendIf;
		private Value recvIf;
		private Value required;
		private Value calculate;
		private Value defaultVal;
		private Value minRepeat;
		private Value maxRepeat;
		private Align align = Align.left;
		private bool fullTrim;
		private bool skiplastDelimiter;
		private bool acceptExtraData;
		private bool acceptLessData;
		private Boolean ignoreSend;
		private Boolean ignoreRecv;
		private Boolean ignoreEmpty;
		/// <summary>
		/// When true on a part without a parent, match treats input left over after all repetitions
		/// as an error unless acceptExtraData is set.
		/// </summary>
		protected bool isTopLevel;
		private SubPartMode mode = SubPartMode.sequence;
		private readonly IList<Translation> translations = new List<Translation>();
		private Value quotes;
		/// <summary>
		/// Default asNeeded: write wraps a value in quotes only when it contains the delimiter.
		/// </summary>
		SendQuotesMode sendQuotesMode = SendQuotesMode.asNeeded;
		private Value outlineLevel;
		/// <summary>
		/// Shared counter behind the generated ids of anonymous parts; only accessed through
		/// getNextID.
		/// </summary>
		private static long nextId = 0;
		/// <summary>
		/// Optional variables of this part; createThisScope places them in front of the parent
		/// scope, and getThisEvaluatedScope re-evaluates their identifiers and function calls.
		/// </summary>
		private VariableScope scope;
		/// <summary>
		/// Used only as a sequence number in recursiveSetRelation's debug output.
		/// </summary>
		private long recursion;

		/// <summary>
		/// The translations are added one by one into this part's own list, so a later
		/// addTranslation changes only this part and not the list the protocol returned.
		/// </summary>
		public MessagePart(String name, MessagePart parent,
			HighLevelProtocolFreeForm high)
			: base() {
			this.name = name;
			// A null or empty name makes the part anonymous: it gets a generated id and is
			// excluded from both directions of the ResultItem mapping through the ignore flags.
			if (this.name == null || this.name.Equals("")) {
				// create an id for this anonymous part
				id = "$item$" + getNextID();
				// anonymous parts must be ignored for send/receive
				ignoreSend = true;
				ignoreRecv = true;
			} else {
				id = name;
			}
			highLevelProtocol = high;
			this.parent = parent;
			// look-up and add translations
			IList<Translation> translation = highLevelProtocol.getTranslations(name);
			if (translation != null) {
				foreach(Translation t in translation){
					translations.Add(t);
				}
			}
		}

		/// <summary>
		/// The lock on the type makes concurrent constructions draw distinct numbers; the first
		/// anonymous part gets "$item$0", the next "$item$1".
		/// </summary>
		private static long getNextID() {
			lock (typeof(MessagePart)) {
				return nextId++;
			}
		}

		/// <summary>
		/// Evaluates nameExpr to a string and lowercases it, so a value of "Header" yields
		/// "header". A non-string result is logged and the fixed name is returned instead.
		/// </summary>
		public String getName(Scope scope) {
			if (nameExpr != null) {
				Value nameVal = nameExpr.evaluate(scope, null, typeof(ValueString));
				if (!(nameVal is ValueString)) {
					logger.Error(new LocalizedErrorMessage("AU-MP-E001", "Name of {0} is not a String: {1}", getDescription(), nameVal));
				} else {
					return ((ValueString) nameVal).getVal().ToLower();
				}
			}
			return name;
		}

		public void setIsTemplate(bool b) {
			isTemplate = b;
		}

		public bool getIsTemplate() {
			return isTemplate;
		}

		public IList<MessagePart> getSubParts() {
			return subParts;
		}

		public void setPosition(int pos) {
			position = pos;
		}

		public int getPosition() {
			return position;
		}

		public void setNameExpr(Value nameExpr) {
			this.nameExpr = nameExpr;
		}

		public Value getNameExpr() {
			return nameExpr;
		}

		/// <summary>
		/// Deep copy. Sub-parts are duplicated recursively under the clone, and translations not
		/// already loaded by the constructor for newName are appended after those. An
		/// empty newName throws nothing but keeps the constructor's ignore flags (true), and a null
		/// newName throws on Equals. The scope is not copied.
		/// </summary>
		public MessagePart duplicate(String newName, MessagePart newParent) {
			// The clone runs the normal constructor, so translations registered for newName are
			// loaded first. position, isTemplate and isTopLevel keep their defaults in the clone.
			MessagePart clone = new MessagePart(newName, newParent, highLevelProtocol);
			clone.setLength(length);
			clone.setMaxLength(maxLength);
			clone.setOverflowMode(overflowMode);
			clone.setDelimiter(delimiter);
			clone.setDateTime(dateTime);
			clone.setFill(fill);
			clone.setContents(contents);
			clone.setSendIf(sendIf);
			clone.setRecvIf(recvIf);
			clone.setRequired(required);
			clone.setCalculate(calculate);
			clone.setDefault(defaultVal);
			clone.setMinRepeat(minRepeat);
			clone.setMaxRepeat(maxRepeat);
			clone.setAlign(align);
			clone.setFullTrim(fullTrim);
			clone.setSkipLastDelimiter(skiplastDelimiter);
			clone.setAcceptExtraData(acceptExtraData);
			clone.setAcceptLessData(acceptLessData);
			clone.setQuotes(quotes);
			clone.setSendQuotesMode(sendQuotesMode);
			if (!newName.Equals("")) {
				// anonymous clones keep the ignore settings of their constructor
				clone.setIgnoreSend(ignoreSend);
				clone.setIgnoreRecv(ignoreRecv);
			}
			clone.setIgnoreEmpty(ignoreEmpty);
			clone.setSubPartMode(mode);
			clone.setOutlineLevel(outlineLevel);
			clone.setNameExpr(nameExpr);
			// Each sub-part is duplicated with the clone as its parent, so getDescription and
			// getSubPart inside the copy resolve through the clone and not through the source
			// tree.
			foreach(MessagePart mp in this.subParts) {
				clone.getSubParts().Add(mp.duplicate(mp.name, clone));
			}
			// The Contains check stops a translation that the constructor already loaded for the
			// same name from being applied twice.
			foreach(Translation t in translations) {
				if (!clone.getTranslations().Contains(t)) {
					clone.addTranslation(t);
				}
			}
			return clone;
		}

		public void setLength(Value v) {
			length = v;
		}

		public Value getLength() {
			return length;
		}

		public void setMaxLength(Value v) {
			maxLength = v;
		}

		public Value getMaxLength() {
			return maxLength;
		}

		public void setOverflowMode(OverflowMode overflowMode) {
			this.overflowMode = overflowMode;
		}

		public OverflowMode getOverflowMode() {
			return overflowMode;
		}
		
		/// <summary>
		/// Returns -1 when no length is configured and -2 when it does not evaluate to a number
		/// (after logging). Otherwise it returns the value truncated to int, so 8.9 becomes 8.
		/// </summary>
		public int getActualLength(Scope scope, Context context) {
			if(length == null) {
				return -1;
			}
			Value lengthVal = length.evaluate(scope, context, typeof(ValueNumeric));
			if(!(lengthVal is ValueNumeric)) {
				logger.Error(new LocalizedErrorMessage("AU-MP-E006", "Length of {0} is not a number: {1}", getDescription(), lengthVal));
				return -2;
			}
			return (int) ((ValueNumeric) lengthVal).getVal();
		}

		/// <summary>
		/// Prefers maxLength and falls back to length, with the same -1 and -2 results. setMember
		/// applies overflow handling only when the result is greater than 0.
		/// </summary>
		public int getActualMaxLength(Scope scope, Context context) {
			if(length == null && maxLength == null) {
				return -1;
			}
			Value theMaxLength;
			if(maxLength != null) {
				theMaxLength = maxLength;
			} else {
				theMaxLength = length;
			}
			Value lengthVal = theMaxLength.evaluate(scope, context, typeof(ValueNumeric));
			if(!(lengthVal is ValueNumeric)){
				logger.Error(new LocalizedErrorMessage("AU-MP-E006", "MaxLength of {0} is not a number: {1}", getDescription(), lengthVal));
				return -2;
			}
			return (int) ((ValueNumeric) lengthVal).getVal();
		}

		/// <summary>
		/// Builds the path from the root by recursing through parents, for example "#0/#2(amount)"
		/// for a child at position 2 named amount under an anonymous root at position 0.
		/// </summary>
		public String getDescription() {
			StringBuilder s = new StringBuilder();
			if (parent != null) {
				s.Append(parent.getDescription()).Append("/");
			}
			s.Append("#").Append(position);
			if (name != null && !name.Equals("")) {
				s.Append("(").Append(name).Append(")");
			}
			return s.ToString();
		}

		public void setDelimiter(Value v) {
			delimiter = v;
		}

		public Value getDelimiter() {
			return delimiter;
		}

		public void setDateTime(Value v) {
			dateTime = v;
		}

		public void setFill(Value v) {
			fill = v;
		}

		public void setContents(Value v) {
			contents = v;
		}

		public void setSendIf(Value v) {
			sendIf = v;
		}

		public void setRecvIf(Value v) {
			recvIf = v;
		}

		public void setRequired(Value v) {
			required = v;
		}

		public void setDefault(Value v) {
			defaultVal = v;
		}

		public Value getDefault() {
			return defaultVal;
		}

		/// <summary>
		/// The order of setters matters. When neither length nor delimiter is set yet, a zero
		/// length is installed. A delimiter set later is then shadowed, because match checks length
		/// before delimiter.
		/// </summary>
		public void setCalculate(Value v) {
			calculate = v;
			if (length == null && delimiter == null) {
				// length must be != null so that we do not require any data
				// in the string to be matched when evaluating this messagePart
				setLength(new ValueNumeric(0));
			}
		}


		public Value getDateTime() {
			return dateTime;
		}

		public Value getFill() {
			return fill;
		}

		public Value getContents() {
			return contents;
		}

		public Value getSendIf() {
			return sendIf;
		}

		public Value getRecvIf() {
			return recvIf;
		}

		public Value getRequired() {
			return required;
		}

		public Value getCalculate() {
			return calculate;
		}

		public void setMinRepeat(Value v) {
			minRepeat = v;
		}

		public void setMaxRepeat(Value v) {
			maxRepeat = v;
		}

		public Object getMaxRepeat() {
			return maxRepeat;
		}
		public Object getMinRepeat() {
			return minRepeat;
		}

		public void setAlign(Align a) {
			align = a;
		}

		public Align getAlign() {
			return align;
		}

		public void setFullTrim(bool b) {
			fullTrim = b;
		}

		public Object getFullTrim() {
			return fullTrim;
		}

		public void setSkipLastDelimiter(bool b) {
			this.skiplastDelimiter = b;
		}

		public bool getSkiplastDelimiter
			() {
			return skiplastDelimiter;
		}

		public void setAcceptExtraData(bool b) {
			acceptExtraData = b;
		}

		public bool getAcceptExtraData() {
			return acceptExtraData;
		}

		public void setAcceptLessData(bool b) {
			this.acceptLessData = b;
		}

		public bool getAcceptLessData() {
			return acceptLessData;
		}

		public Boolean getIgnoreSend() {
			return ignoreSend;
		}

		public void setIgnoreSend(Boolean ignoreSend) {
			this.ignoreSend = ignoreSend;
		}

		public Boolean getIgnoreRecv() {
			return ignoreRecv;
		}

		public void setIgnoreRecv(Boolean ignoreRecv) {
			this.ignoreRecv = ignoreRecv;
		}

		public void setIgnoreEmpty(Boolean b) {
			this.ignoreEmpty = b;
		}

		public Boolean getIgnoreEmpty() {
			return ignoreEmpty;
		}

		public SubPartMode getSubPartMode() {
			return mode;
		}

		public void setSubPartMode(SubPartMode mode) {
			this.mode = mode;
		}

		public Value getQuotes() {
			return quotes;
		}

		public void setQuotes(Value quotes) {
			this.quotes = quotes;
		}

		public SendQuotesMode getSendQuotesMode() {
			return sendQuotesMode;
		}

		public void setSendQuotesMode(SendQuotesMode sendQuotesMode) {
			this.sendQuotesMode = sendQuotesMode;
		}

		public void setOutlineLevel(Value v) {
			outlineLevel = v;
		}

		public Object getOutlineLevel() {
			return outlineLevel;
		}

		public VariableScope getScope() {
			return scope;
		}

		public void setScope(VariableScope scope) {
			this.scope = scope;
		}

		public void addTranslation(Translation t) {
			translations.Add(t);
		}

		public IList<Translation> getTranslations() {
			return translations;
		}

		public MessagePart getParent() {
			return parent;
		}
		
		/// <summary>
		/// True for calculated parts and for parts with no length, delimiter or datetime. It lets
		/// match attempt a first repetition even when no input is left.
		/// </summary>
		private bool requiresNoDataToMatch() {
			if (calculate != null) {
				return true;
			}
			if (length == null && delimiter == null && dateTime == null) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fails with a descriptive ValueInvalid for invalid or non-string results, and for
		/// ValueNull when nullAllowed is false. An allowed ValueNull is returned as is, and callers
		/// treat it as empty text.
		/// </summary>
		private Value evaluateAsValueString(Value expr, Scope scope, Context context, String propertyName, bool nullAllowed) {
			Value r = expr.evaluate(scope, context, typeof(ValueString));
			bool invalid = false;
			if (r is ValueInvalid) {
				invalid = true;
			} else if (r is ValueNull) {
				if (!nullAllowed) {
					invalid = true;
				}
			} else if (! (r is ValueString)) {
				invalid = true;
			}
			if (invalid) {
				return new ValueInvalid(propertyName + " of " + getDescription() + " (" + expr.ToString() 
						+ ") does not evaluate to a valid value: " + r);
			}
			return r;
		}

		/// <summary>
		/// Parses the inclusive range start..end of subString's string and adds each accepted
		/// repetition to pResult. It returns null on success or a ValueInvalid. In both cases
		/// subString's end is set to the last consumed index, so the caller can continue right
		/// after it.
		/// </summary>
		public Value match(SubString subString, ResultItem pResult,
			Scope parentScope) {
			int start = subString.getStart();
			int end = subString.getEnd();
			String theString = subString.theString;
			String fullString = theString;
						
			// thisScope adds the part's own variables; scope adds a fresh ResultItem in front of
			// it, so conditions and lengths are evaluated with this part's item and the parent
			// result in view.
			Scope thisScope = createThisScope(parentScope);

			Scope scope = createScope(null, pResult, thisScope);
			
			String n = getName(scope);

			// Anything other than a true boolean rejects the part. In sequence mode the caller
			// treats this like any failed match; in alternate and index modes the caller moves on
			// to the next sub-part.
			if (recvIf != null) {
				Value ok = recvIf.evaluate(scope, null);
				if (ok == null || !(ok is ValueBoolean)
						|| !((ValueBoolean) ok).isTrue()) {
					return new ValueInvalid("Condition does not apply");
				}
			}
			// Invalid repeat expressions abort at once, before any input is consumed.
			RepeatSettings repeatSettings = new RepeatSettings();
			Value repeatSettingsRes = getRepeatSettings(repeatSettings, scope);
			if (repeatSettingsRes != null) {
				return repeatSettingsRes;
			}
			
			int n_ = 0;
			IList<ResultItem> singleOccurrences = new List<ResultItem>();
			int savedStart = start;
			int savedEnd = end;
			// loop [minrepeat..maxrepeat]
			bool requiredFailed = false;
			// Runs at most maxRepeat times while input remains. Once no input is left, only a
			// first repetition of a part that needs no data is tried. Setting repeatSettingsRes
			// and then continue is how a failed repetition leaves the loop.
			while (repeatSettingsRes == null && n_ < repeatSettings.maxRepeat
					&& ((end >= start || (n_ == 0 && requiresNoDataToMatch())))
					&& ! requiredFailed) {
				n_++;
				theString = fullString;
				// try to match one repetition of this messagePart
				ResultItem r = null;
				bool matchToEnd = false;
				bool valueSet = false;
				int takeEndIndex = 0;
				int dataEndIndex = 0;
				// Fill is treated as a set of characters: trimming removes any character found in
				// the fill string. write pads only with its first character.
				String fillChar = " ";
				if (fill != null) {
					Value fillVal = fill.evaluate(scope, null, typeof(ValueString));
					if (!(fillVal is ValueString)) {
						logger.Error(new LocalizedErrorMessage("AU-MP-E002", "Fill of {0} is not a String: {1}", getDescription(), fillVal));
					}
					fillChar = ((ValueString) fillVal).getVal();
				}

				String quotesChar = null;
				if (quotes != null) {
					Value quotesVal = quotes.evaluate(scope, null, typeof(ValueString));
					if (!(quotesVal is ValueString)) {
						logger.Error(new LocalizedErrorMessage("AU-MP-E011", "quotes of {0} is not a String: {1}", getDescription(), quotesVal));
					}
					quotesChar = ((ValueString) quotesVal).getVal();
				}
				// check datetime mode
				if (dateTime != null) {
					Value dateFormatVal = dateTime.evaluate(scope, null, typeof(ValueString));
					if (!(dateFormatVal is ValueString)) {
						repeatSettingsRes = new ValueInvalid("datetime of " + getDescription() + " is not a String: " 
								+ dateFormatVal.ToString());
						continue;
					}
					String dateFormat = ((ValueString) dateFormatVal).getVal();
					int dotIndex = dateFormat.IndexOf(';');
					int dateFmtLength;
					if (dotIndex >= 0) {
						dateFmtLength = dotIndex;
					} else {
						dateFmtLength = dateFormat.Length;
					}
					dataEndIndex = start + dateFmtLength - 1;
					if (dataEndIndex > end) {
						dataEndIndex = end;
					}
					takeEndIndex = dataEndIndex;
					r = new ResultItem(pResult, n, ignoreRecv, this);
					// now trim trailing fill characters
					while (dataEndIndex >= start
							&& fillChar.IndexOf(theString[dataEndIndex]) >= 0) {
						dataEndIndex--;
					}
					// build string from enabled chars:
					String dateString = theString.Substring(start,
							dataEndIndex + 1 - start);
					for(int i = 0;i < fillChar.Length;i++){
						char ch = fillChar[i];
						dateString = dateString.Replace(ch, '0');
					}

					// A date field made only of fill characters yields an empty item instead of a
					// parse error.
					if (dateString.Equals("")) {
						r.setIsEmpty();
						valueSet = true;
					} else {
						Value valueDate = ValueDateTime.create(dateString, dateFormat);
						if (valueDate is ValueInvalid) {
							repeatSettingsRes = new ValueInvalid("Error parsing Date string '" + dateString + "' with date format '" + dateFormat + "'");
							continue;
						}
						if (valueDate is ValueNull) {
							r.setIsEmpty();
							valueSet = true;
						} else {
							r.setVal(valueDate.ToString());
							valueSet = true;
						}
					}
				} else if (length != null) {
					Value lengthVal = length.evaluate(scope, null, typeof(ValueNumeric));
					if (!(lengthVal is ValueNumeric)) {
						repeatSettingsRes = new ValueInvalid("length of " + getDescription()
								+ " is not a number: " + lengthVal.ToString());
						continue;
					}
					int len = (int) ((ValueNumeric) lengthVal).getVal();
					// A length of zero or less consumes nothing. With calculate, the calculated
					// value (or an empty item for ValueNull) is recorded for this repetition.
					// Without calculate, the repetition is dropped. Either way start does not
					// advance, so an unbounded repetition stops once minRepeat is reached.
					if (len <= 0) {
						if (calculate != null) {
							// empty string was indicated in schema with
							// length=0, so just calculate the value and create returnvalue
							Value o = evaluateAsValueString(calculate, scope,
									null, "calculate", true);
							if (o is ValueInvalid) {
								repeatSettingsRes = o;
								continue;
							}
							ResultItem rr = new ResultItem(pResult, n, ignoreRecv, this);
							if (o is ValueString) {
								o = o.evaluate(scope, null, typeof(ValueString));
								rr.setVal(((ValueString) o).getVal());
							} else {
								rr.setIsEmpty();
							}
							singleOccurrences.Add(rr);
						}
						// With a bounded maxRepeat the loop keeps repeating while input remains,
						// and with calculate set each pass adds another calculated item.
						if (repeatSettings.maxRepeat == int.MaxValue && n_ >= repeatSettings.minRepeat) {
							break;
						}
						continue;
					}
					dataEndIndex = start + len - 1;
					if (dataEndIndex > end) {
						dataEndIndex = end;
					}
					takeEndIndex = dataEndIndex;
				} else if (delimiter != null) {
					Value delVal = delimiter.evaluate(scope, null, typeof(ValueString));
					if (!(delVal is ValueString)) {
						repeatSettingsRes = new ValueInvalid("delimiter of " + getDescription() + " is not a string: " 
								+ delVal.ToString());
						continue;
					}
					String del = ((ValueString) delVal).getVal();
					// now search for the delimiter or quotes character
					int index = start;
					bool inQuotes = false;
					bool done = false;
					StringBuilder val = null;
					while (!done) {
						int i1 = -1;
						int i2 = end;
						if (quotesChar != null) {
							int qi = theString.IndexOf(quotesChar, index);
							// A quote or delimiter that would extend past end is ignored, so the
							// scan never reads beyond this part's slice.
							if (qi >= 0 && qi <= end - quotesChar.Length + 1) {
								i1 = qi;
							}
						}
						if (! inQuotes) {
							int fi = theString.IndexOf(del, index);
							if (fi >= 0 && fi <= end - del.Length + 1) {
								i2 = fi;
							} else {
								i2 = end + 1;
							}
						} else if (i1 >= 0) {
							i2 = i1 + 1;
						}

						// Example with delimiter ';' and quote '"' on the input "a;b";c. The
						// opening quote at 0 moves start to 1. The closing quote at 4 collects
						// "a;b". The ';' at 5 ends the field, which consumes through 5 and holds
						// the value a;b.
						if (i1 >= 0 && i1 < i2) {
							// we found the quotes char
							if(i1 == start) {
								start++;
							}
							if (val == null) {
								val = new StringBuilder();
							}
							val.Append(theString.Substring(index, i1 - index));
							inQuotes = !inQuotes;
							index = i1 + 1;
						} else {
							// we found the delimiter
							if (val != null) {
								if (inQuotes) {
									val.Append(theString.Substring(index, i2 + 1 - index));
								} else {
									val.Append(theString.Substring(index, i2 - index));
								}
							}
							index = i2;
							done = true;
						}
					}
					// When quotes were seen, the collected text becomes the value directly, and
					// the range-based item is not created below.
					if (val != null) {
						// quotes were found, the value has been collected
						r = new ResultItem(pResult, n, ignoreRecv, this);
						r.setVal(val.ToString());
						valueSet = true;
					}
					// takeEndIndex includes the delimiter so the next repetition starts after it.
					// dataEndIndex excludes it, and a closing quote right before it is excluded
					// too. Without a delimiter in range the rest of the slice is taken.
					if (index >= start && index <= end - del.Length + 1) {
						takeEndIndex = index - 1 + del.Length;
						dataEndIndex = index - 1;
						if (quotesChar != null
								&& dataEndIndex - quotesChar.Length + 1 >= 0
								&& theString.Substring(dataEndIndex - quotesChar.Length + 1, quotesChar.Length).Equals(quotesChar)) {
							// the closing quotes character is not part of the data
							dataEndIndex -= quotesChar.Length;
						}
					} else {
						dataEndIndex = takeEndIndex = end;
					}
				} else {
					// no length because match to end of string
					matchToEnd = true;
					dataEndIndex = takeEndIndex = end;
				}
				// The value of a range-based item comes from its start..end range in the original
				// string. The trimming below adjusts that range through setStart and setEnd.
				if (r == null) {
					// Absolute indices
					SubString listSubString = new SubString(theString,
							start, dataEndIndex);
					r = new ResultItem(pResult, n, listSubString,
							ignoreRecv, this);
				}
				
				int x1 = start;
				int x2 = dataEndIndex;
				bool alternativeMatched = false;
				SubString subString2 = new SubString(theString, x1, x2);
				StringBuilder r2_ = new StringBuilder(subString2.getString());
				bool applied = false;
				try {
					// Translations in the CHILDREN context rewrite the whole slice before the
					// sub-parts parse it. An exception from a translation becomes a ValueInvalid
					// for this part.
					applied = applyTranslations(r2_, false, TranslationContext.CHILDREN, scope);
				} catch(Exception e) {
					repeatSettingsRes = new ValueInvalid("Error applying translation of value '" + r2_.ToString() + "': " + e);
					continue;
				}
				// When a translation applied, the children parse the translated text from index 0.
				// Shrinking to the children's end is turned off because those indices no longer
				// refer to fullString.
				if (applied) {
					// the children are matched against the translated data
					matchToEnd = false;
					theString = r2_.ToString();
					x1 = 0;
					x2 = theString.Length - 1;
				}
				int childStart = x1;
				int childEnd = x2;
				// In sequence mode each child starts after the previous child's consumed end. In
				// alternate mode the first child that succeeds wins, and a failure resets the
				// range and clears the error. In index mode a success leaves childStart unchanged,
				// and childEnd becomes the end that child consumed.
				for (int i_ = 0; i_ < subParts.Count && repeatSettingsRes == null; i_++) {
					MessagePart p = subParts[i_];
					bool hasNext = i_ + 1 < subParts.Count;
					// check if 'calculate' attribute is present => match
					// against an empty string and no error
					if (childEnd < childStart && acceptLessData) {
						if (p.calculate != null) {
							repeatSettingsRes = p.match(new SubString(""), r, thisScope);
						}
					} else {
						SubString childSubString = new SubString(theString, childStart, childEnd);
						repeatSettingsRes = p.match(childSubString, r, thisScope);
						// The child reports its consumed end through the SubString it was given;
						// this becomes the new upper bound used for the next child and for the
						// extra-data check.
						childEnd = childSubString.getEnd();
						if (repeatSettingsRes != null) {
							// there was an Error in matching
							if (mode != SubPartMode.sequence) {
								childStart = x1;
								childEnd = x2;
								repeatSettingsRes = null;
							}
						} else if (mode == SubPartMode.sequence) {
							// start next check behind this one
							if (hasNext) {
								childStart = childEnd + 1;
								childEnd = x2;
							}
						} else if (mode == SubPartMode.alternate) {
							// exit this loop
							alternativeMatched = true;
							break;
						}
					}
				}
				if (repeatSettingsRes == null) {
					// all mps matched nicely
					if (mode == SubPartMode.alternate && !alternativeMatched) {
						repeatSettingsRes = new ValueInvalid("none of the alternatives in " + getDescription() + " did match");
					} else {
						// Data left after the children is either given back, when the part matches
						// to the end of input, so a following sibling can take it, or rejected
						// unless acceptExtraData is set.
						if (childEnd < x2) {
							if (matchToEnd) {
								takeEndIndex = dataEndIndex = childEnd;
								r.setEnd(dataEndIndex);
							} else if (!acceptExtraData) {
								repeatSettingsRes = new ValueInvalid("extra data '"
										+ theString.Substring(childEnd + 1,
												x2 - childEnd - 1) + "' at the end of "
										+ getDescription());
								continue;
							}
						}
						// Trims fill characters from the original string. Left alignment trims the
						// end and right alignment trims the start, so "ab    " in a left-aligned
						// field yields "ab"; fullTrim trims both ends. The end is kept for values
						// set directly from quotes or dates.
						if (! fillChar.Equals("")) {
							// we have a valid fill character like " " or ""
							// remove trailing occurences of fill
							if (align == Align.left || fullTrim) {
								while (dataEndIndex >= r.getStart() && fillChar.IndexOf(fullString[dataEndIndex]) >= 0) {
									dataEndIndex--;
								}
								if (!valueSet) {
									r.setEnd(dataEndIndex);
								}
							}
							// remove leading occurences of fill
							if (align == Align.right || fullTrim) {
								while (r.getStart() <= dataEndIndex
										&& fillChar.IndexOf(fullString[r.getStart()]) >= 0) {
									r.setStart(r.getStart() + 1);
								}
							}
						}
						// contents and required are checked against the trimmed value; the first
						// failure ends the loop.
						repeatSettingsRes = checkContents(r.getVal(), pResult, scope);
						if (repeatSettingsRes == null) {
							repeatSettingsRes = checkRequired(r.getVal(), scope);
							if (repeatSettingsRes == null) {
								// A repetition that ends up here still counts toward minRepeat,
								// but its item is dropped, and requiredFailed stops any further
								// repetitions.
								if (n_ >= repeatSettings.minRepeat
										&& subParts.Count != 0
										&& r.getSubItems().Count == 0 && mode != SubPartMode.index) {
									// If the part has some subparts defined, but the non of the subparts is available
									// in the actual data the regarding type will not be added to the protocol
									requiredFailed = true;
								} else {
									singleOccurrences.Add(r);
								}
								// start moves past the consumed range including the delimiter. If
								// nothing was consumed on an unbounded repeat after minRepeat is
								// reached, the loop stops instead of producing endless zero-width
								// matches.
								int repetitionStart = start;
								start = takeEndIndex + 1;
								if (start <= repetitionStart && repeatSettings.maxRepeat == int.MaxValue && n_ >= repeatSettings.minRepeat) {
									break;
								}
							}
						}
					}
				}
			}
			// The repetition that failed is not counted. Example: minRepeat 0 and an unbounded
			// maxRepeat, three good repetitions and a fourth failure give n_ = 3, and the error is
			// discarded.
			if(repeatSettingsRes != null) {
				n_--;
			}
			// Reports to the caller that input up to start - 1 has been consumed.
			subString.setEnd(start - 1);
			end = start - 1;
			// Too few repetitions: an error from a failed repetition is kept as the more specific
			// message; otherwise a count message is produced.
			if (n_ < repeatSettings.minRepeat) {
				if(repeatSettingsRes == null) {
					repeatSettingsRes = new ValueInvalid(getDescription() + ": " + n_ + " occurences found and at least " 
							+ repeatSettings.minRepeat + " expected");
					end = savedStart - 1;
				}
			} else {
				repeatSettingsRes = null;
			}
			// Only the root part with isTopLevel set rejects input that no repetition consumed;
			// nested parts leave that to their callers.
			if (repeatSettingsRes == null && parent == null && isTopLevel
					&& !acceptExtraData && end < savedEnd) {
				// end now contains the index of the last character that has
				// successfully been matched
				if (end < 0) {
					end = 0;
				}
				repeatSettingsRes = new ValueInvalid("extra data '"
						+ theString.Substring(end, savedEnd - end) + "' at the end of "
						+ getDescription());
			}
			if (repeatSettingsRes == null) {
				// Index mode stores each non-empty occurrence with its 1-based repetition number,
				// passed through extern-to-intern DEFAULT translations, as its value. Empty
				// repetitions still advance the number, so after an empty second one the next is
				// numbered 3.
				if(mode == SubPartMode.index) {
					int nn = 1;
					foreach(ResultItem rr in singleOccurrences) {
						rr.setVal((String) null);
						if(!rr.isAllEmpty()) {
							StringBuilder ss = new StringBuilder();
							ss.Append(Convert.ToString(nn));
							applyTranslations(ss, false, TranslationContext.DEFAULT, scope);
							rr.setVal(ss.ToString());
							
							pResult.addSubResult(id, rr);
						}
						nn++;
					}
					
				} else {
					// Values get extern-to-intern DEFAULT translations, and empty occurrences are
					// skipped when ignoreEmpty is set. An alternate part stores no item of its
					// own: the first item of the first non-empty child list enumerated is moved
					// into pResult under that child's key.
					foreach (ResultItem rr in singleOccurrences) {
						applyTranslationsExternToIntern(rr, scope);
						if (!ignoreEmpty || !rr.isAllEmpty()) {
							if(mode == SubPartMode.alternate) {
								foreach(KeyValuePair<String, List<Value>> childResultItems in rr.getSubItems()) {
									if(childResultItems.Value.Count > 0) {
										ResultItem childResultItem = (ResultItem) childResultItems.Value[0];
										pResult.addSubResult(childResultItems.Key, childResultItem);
										childResultItem.setParent(pResult);
										break;
									}
								}
							} else {
								pResult.addSubResult(id, rr);
							}
						}
					}
				}
			}
			return repeatSettingsRes;
		}

		/// <summary>
		/// Writes the translated text back only when some translation reported a change, and leaves
		/// the value untouched when the part has no translations.
		/// </summary>
		private void applyTranslationsExternToIntern(ResultItem resultItem, Scope scope) {
			if (translations.Count == 0) {
				return ;
			}
			StringBuilder s = new StringBuilder(resultItem.getVal());
			
			if (applyTranslations(s, false, TranslationContext.DEFAULT, scope)) {
				resultItem.setVal(s);
			}
		}
		
		/// <summary>
		/// Runs only the translations of the given context, in list order, and changes s in place.
		/// A nonzero return marks the text as changed and a negative one also stops the chain:
		/// returns of 1 and then -1 stop after the second translation and yield true.
		/// </summary>
		private bool applyTranslations(StringBuilder s, bool internToExtern, TranslationContext translationContext, Scope scope) {
			bool ret = false;
			int r;
			foreach(Translation t in translations){
				if(t.getTranslationContext() != translationContext){
					continue;
				}
				if(internToExtern) {
					r = t.translateInternToExtern(s, scope);
				} else {
					r = t.translateExternToIntern(s, scope);
				}
				if(r != 0) {
					ret = true;
					if(r < 0) {
						break;
					}
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Used by write to decide whether the children's output must be buffered and translated as
		/// a whole.
		/// </summary>
		private bool hasTranslationForContext(TranslationContext translationContext){
			foreach(Translation t in translations){
				if(t.getTranslationContext() == translationContext){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A required expression that evaluates to true rejects a null or empty value; a
		/// non-boolean result is an error in itself.
		/// </summary>
		private Value checkRequired(String val, Scope scope) {
			if (required == null) {
				return null;
			}
			Value requiredVal = required.evaluate(scope, null);
			if (!(requiredVal is ValueBoolean)) {
				return new ValueInvalid("'required' attribute of "
						+ getDescription() + " is not a valid boolean: "
						+ requiredVal.ToString());
			}
			if (((ValueBoolean) requiredVal).isTrue()) {
				if (val == null || val.Equals("")) {
					return new ValueInvalid(getDescription()
							+ " must not be empty because it is marked as 'required'");
				}
			}
			return null;
		}

		/// <summary>
		/// Binds the matched text as "value" in a child scope before evaluating contents. A true
		/// boolean accepts; a collection accepts if any item's string equals the value; any other
		/// value accepts if its string equals the value. With a list of "A" and "B", the value "C"
		/// fails.
		/// </summary>
		private ValueInvalid checkContents(String val, ResultItem pResult, Scope scope) {
			if (contents == null) {
				return null;
			}
			VariableScope v = new VariableScope(scope);
			v.setValue("value", new ValueString(val), null);
			Value expectedVal = contents.evaluate(v, null, null);
			if (expectedVal is ValueInvalid) {
				return new ValueInvalid("contents of " + getDescription()
						+ " is not a valid value "
						+ expectedVal.ToString());
			}
			if (expectedVal is ValueBoolean) {
				ValueBoolean expBool = (ValueBoolean) expectedVal;
				if (expBool.isTrue()) {
					return null;
				}
			} else if (expectedVal is ValueCollection) {
				ValueCollection lst = (ValueCollection) expectedVal;
				foreach(ValueCollectionItem item in lst) {
					Value val2 = item.getValue().evaluate(null, null, typeof(ValueString));
					if(val2 is ValueString && ((ValueString) val2).getVal().Equals(val)) {
						return null;
					}
				}
			} else {
				Value expectedValString = expectedVal.evaluate(null, null, typeof(ValueString));
				if (expectedValString is ValueString && ((ValueString) expectedValString).getVal().Equals(val)) {
					return null;
				}
			}
			return new ValueInvalid(getDescription()
					+ ": Contents does not match: expected '" + expectedVal.ToString() + "' but found '" + val + "'");
		}

		public String getId() {
			return id;
		}

		/// <summary>
		/// Appends this part's text to destination. Errors are logged and not returned. Every exit
		/// pops the part that was pushed onto pContext, including the one that throws, so the
		/// context's stack stays balanced for the caller.
		/// </summary>
		public void write(ResultItem pResult, WriteContext pContext, Scope parentScope, bool ignoreCondition, StringBuilder destination) {
			logger.Debug("Processing MessagePart " + getDescription() + "   " + getId());
			Scope thisScope = createThisScope(parentScope);
			
			// now create this scope:
			Scope scope = createScope(pResult, null, thisScope);
			
			pContext.pushMessagePart(this);
			// ignoreCondition skips sendIf; otherwise anything but a true boolean writes nothing
			// at all.
			if (!ignoreCondition && sendIf != null) {
				Value ok = sendIf.evaluate(scope, pContext);
				if (ok == null || !(ok is ValueBoolean) || !((ValueBoolean) ok).isTrue()) {
					pContext.popMessagePart();
					return;
				}
			}
			
			// set out line level
			//   must be done after code before the first return statement (msgpart ignored)
			//   because the scope of the message part must be updated so that
			//   lookups return a consistent view
			if(outlineLevel != null) {
				Value outLineLevelVal = outlineLevel.evaluate(scope, pContext);
				if(! (outLineLevelVal is ValueNumeric)) {
					logger.Error(new LocalizedErrorMessage("AU-MP-E003", "Outlinelevel of {0} is not a number: {1}", getDescription(), outLineLevelVal));
				} else {
					int outLineLevel = (int) ((ValueNumeric) outLineLevelVal).getVal();
					pContext.incrementOutLineLevel(outLineLevel);
					pContext.setNCurrentOutlineLevel(outLineLevel);
				}
			}
			
			ValueInvalid ret = null;
			String val2 = "";
			// The text comes from the first source that applies: sub-parts, then contents, then
			// default for a missing or empty result, then the result's own value.
			if (subParts.Count > 0) {
				// The part's variables are evaluated once here and shared by all children written
				// below.
				Scope thisScope_ = getThisEvaluatedScope(thisScope, scope, pContext);
				bool hasTranslationForChildren = hasTranslationForContext(TranslationContext.CHILDREN);
				// With CHILDREN translations, the children write into a separate buffer so the
				// combined text can be translated intern-to-extern before it reaches destination.
				StringBuilder d = hasTranslationForChildren ? new StringBuilder() : destination;
				foreach (MessagePart p in subParts) {
					// check if there is an written subitem of the same name in the resultitem
					// the search should apply_always_ first, because write must
					// be done in the order the messageparts are bound, 
					// this is relevant if there is the same type multiple times
					ResultItem subItem = null;
					
					// Only named sub-parts are looked up, and only the first "$written$" entry is
					// used; its text is appended verbatim instead of rendering the sub-part.
					if(p.name != null && p.name.Length > 0) {
						List<Value> wrList;
						pResult.getSubItems().TryGetValue("$written$" + p.name, out wrList);
						if(wrList != null && wrList.Count > 0) {
							subItem = (ResultItem) wrList[0];
						}
					}
					if(subItem != null) {
						d.Append(subItem.getVal());
					} else {
						// The first child that returns an error stops the remaining children. val2
						// stays empty, so the datetime, length or delimiter handling below still
						// runs on an empty value and its output follows the children's text.
						ret = writeSubMessagePart(this, p, pResult, pContext, parentScope, thisScope_, d);
						if (ret != null) {
							break;
						}
					}
				}
				if(hasTranslationForChildren){
					applyTranslations(d, true, TranslationContext.CHILDREN, scope);
					destination.Append(d);
				}
			} else if (contents != null) {
				// The current value is bound as "value" so contents can be computed from it or
				// validate it.
				String currentVal = "";
				if (pResult != null && !pResult.isAllEmpty()) {
					currentVal = pResult.getVal();
				}
				VariableScope v = new VariableScope(scope);
				v.setValue("value", new ValueString(currentVal), pContext);
				Value r = contents.evaluate(v, pContext);
				if (r is ValueInvalid) {
					ret = new ValueInvalid("contents of " + getDescription() + " is not a valid value: " + r.ToString());
				}
				// For a list: an empty current value takes the first entry, a listed value is
				// kept, and an unlisted value is logged and replaced by the first entry.
				if (r is ValueCollection) {
					ValueCollection lst = (ValueCollection) r;
					if (currentVal.Equals("")) {
						if (lst.getCount() > 0) {
							Value o = ((ValueCollection) r).getValueAt(0);
							Value o2 = o.evaluate(null, pContext, typeof(ValueString));
							if(o2 is ValueString) {
								val2 = ((ValueString) o2).getVal();
							}
						}
					} else {
						// check if currentVal is in the allowed set
						Boolean found = false;
						foreach(ValueCollectionItem item in lst) {
							Value v2 = item.getValue();
							Value v3 = v2.evaluate(null, pContext, typeof(ValueString));
							if(v3 is ValueString && currentVal.Equals(((ValueString) v3).getVal())) {
								val2 = currentVal;
								found = true;
								break;
							}
						}
						if (! found) {
							logger.Error(new LocalizedErrorMessage("AU-MP-E004", "Field {0} contains {1} which is not allowed because contents={2} was defined in the protocol", pResult.getName(), currentVal, r));
							Value o2 = ((ValueCollection) r).getValueAt(0);
							if(o2 != null) {
								Value o3 = o2.evaluate(null, pContext, typeof(ValueString));
								if(o3 is ValueString) {
									val2 = ((ValueString) o3).getVal();
								}
							}
						}
					}
				} else if (r is ValueBoolean) {
					if (! r.isTrue()) {
						logger.Error(new LocalizedErrorMessage("AU-MP-E004", "Field {0} contains {1} which is not allowed because contents={2} was defined in the protocol", pResult.getName(), currentVal, contents.ToString()));
					} else {
						val2 = currentVal;
					}
				} else {
					// Any other contents value is written as its string, replacing a differing
					// current value after logging the mismatch.
					Value r2 = r.evaluate(null, pContext, typeof(ValueString));
					if (! (r2 is ValueString)) {
						pContext.popMessagePart();
						throw new Exception(r2.ToString());
					}
					val2 = ((ValueString) r2).getVal();
					if (! currentVal.Equals("") && !val2.Equals(currentVal)) {
						logger.Error(new LocalizedErrorMessage("AU-MP-E004", "Field {0} contains {1} which is not allowed because contents={2} was defined in the protocol", pResult.getName(), currentVal, r));
					}
				}
				// Storing the written value back lets later lookups in the result tree see what
				// was sent.
				if (pResult != null) {
					pResult.setVal(val2);
				}
			} else if (pResult == null || pResult.isEmpty()) {
				// The default applies only when there is no result or it is empty; a ValueNull
				// default writes "" and is stored back into the result.
				if (defaultVal != null) {
					Value v2 = evaluateAsValueString(defaultVal, scope, pContext, "default", true);
					if (v2 is ValueInvalid) {
						ret = (ValueInvalid) v2;
					} else if (v2 is ValueString) {
						val2 = ((ValueString) v2).getVal();
					} else {
						// ValueNull
						val2 = "";
					}
					if (pResult != null) {
						pResult.setVal(val2);
					}
				}
			} else {
				val2 = pResult.getVal();
			}
			String fillChar = " ";
			// empty string is allowed as fill char (e.g. delimiter messagePart)
			if (fill != null) {
				// A non-string fill is logged and the space default is kept; an empty fill turns
				// padding off below.
				Value fillVal = fill.evaluate(scope, pContext, typeof(ValueString));
				if (!(fillVal is ValueString)) {
					logger.Error(new LocalizedErrorMessage("AU-MP-E005", "fill of {0} is not a string: {1}", getDescription(), fillVal));
				} else {
					fillChar = ((ValueString) fillVal).getVal();
				}
			}
			
			// find (optional) quotes character
			String quotesChar = null;
			if (quotes != null) {
				Value quotesVal = quotes.evaluate(scope, null, typeof(ValueString));
				if (!(quotesVal is ValueString)) {
					logger.Error(new LocalizedErrorMessage("AU-MP-E011", "quotes of {0} is not a String: {1}", getDescription(), quotesVal));
				}
				quotesChar = ((ValueString) quotesVal).getVal();
			}
			
			if (dateTime != null) {
				String dt = "";
				int delta = 0;
				Value dateFormatVal = dateTime.evaluate(scope, pContext, typeof(ValueString));
				if (!(dateFormatVal is ValueString)) {
					ret = new ValueInvalid("datetime of " + getDescription() + " is not a string: " + dateFormatVal.ToString());
				} else {
					dt = ((ValueString) dateFormatVal).getVal();
					int dotIndex = dt.IndexOf(';');
					if (dotIndex >= 0) {
						// The padding width for an empty date is the format before the ';', as
						// match consumes: "yyyyMMdd;x" gives 8.
						delta = dotIndex;
					} else {
						delta = dt.Length;
					}
				}
				// An empty date is padded with the first fill character to the format width. A
				// non-empty value is parsed without a format and then reformatted with the full
				// datetime text.
				if (val2.Equals("")) {
					if (fillChar.Length > 0) {
						val2 = StringUtil.getPaddedString(fillChar[0], delta);
					}
				} else {
					// here: reformat fill char according to dt and val
					Value dt2_ = ValueDateTime.create(val2, "");
					if (dt2_ is ValueDateTime) {
						ValueDateTime dt2 = (ValueDateTime) dt2_;
						val2 = dt2.ToString(dt);
					} else if (dt2_ is ValueInvalid) {
						ret = (ValueInvalid) dt2_;
					} else {
						val2 = "";
					}
				}
			} else if (length != null) {
				// The -2 result for a non-numeric length is also clamped to 0, so that field is
				// written empty.
				int actualLen = getActualLength(scope, pContext);
				// actualLen = -1 -> anyLength
				// actualLen = 0 -> generate no data
				// actualLen = 2 -> two chars fixed length
				if (actualLen < 0) {
					actualLen = 0;
				}
				if (! fillChar.Equals("")) {
					// Example with length 5 and value "42": left alignment gives "42   " and right
					// alignment gives "   42". A value of exactly 5 characters is written
					// unchanged.
					int n = actualLen - val2.Length;
					if (n > 0) {
						if (align == Align.left) {
							val2 += StringUtil.getPaddedString(fillChar[0], n);
						} else {
							val2 = StringUtil.getPaddedString(fillChar[0], n) + val2;
						}
					} else if (actualLen <= 0) {
						// actualLen is 0 (when there is a default value with
						// length = 0)
						val2 = "";
					} else if (val2.Length > actualLen) {
						// the contents does not fit into the field: send it empty
						LocalizedErrorMessage errMsg = new LocalizedErrorMessage("AU-MP-E007",
							"Contents of {0} was sent empty because the field has only {1} characters "
							+ "and is to small to contain {2}.", getDescription(), actualLen, val2);
						logger.Warn(errMsg);
						// An over-long value is replaced by a field of fill characters of the same
						// width, which keeps the positions of the fields after it.
						val2 = StringUtil.getPaddedString(fillChar[0], actualLen);
					}
				}
			} else if (delimiter != null) {
				String delimiter_ = "";
				Value delVal = delimiter.evaluate(scope, pContext, typeof(ValueString));
				if (! (delVal is ValueString)) {
					ret = new ValueInvalid("delimiter of " + getDescription() + " is not a string: " + delVal.ToString());
				} else {
					delimiter_ = ((ValueString) delVal).getVal();
				}
				if (quotesChar != null) {
					// check whether quotes char is needed
					Boolean wantQuotes = false;
					// always wraps every value, asNeeded wraps only values containing the
					// delimiter, and never adds no quotes. With ';' and '"', the value a;b is
					// written as "a;b" followed by the delimiter.
					if (sendQuotesMode == SendQuotesMode.always) {
						wantQuotes = true;
					} else if (sendQuotesMode == SendQuotesMode.asNeeded
							&& val2.Contains(delimiter_)) {
						wantQuotes = true;
					}
					if (wantQuotes) {
						val2 = quotesChar + val2 + quotesChar;
					}
				}
				// The repeat counters come from writeSubMessagePart. With skiplastDelimiter, three
				// repetitions produce "a;b;c", because the third sees repeat 3 of count 3.
				if (!skiplastDelimiter
						|| pContext.getNCurrentRepeat() != pContext
								.getNCurrentRepeatCount()) {
					val2 += delimiter_;
				}
			}
			// Any error found while formatting suppresses this part's own text.
			if (ret != null) {
				logger.Error(new LocalizedErrorMessage("AU-MP-E008", "Error writing messagePart {0}: {1}", getDescription(), ret));
				pContext.popMessagePart();
				return;
			}
			logger.Debug(getDescription() + " has been written as '" + val2 + "'");
			destination.Append(val2);
			pContext.popMessagePart();
		}
		
		/// <summary>
		/// Looks up by name, so anonymous parts are never found here; getSubPart below looks up by
		/// id instead.
		/// </summary>
		public MessagePart getSubMessagePart(String name){
			foreach(MessagePart mp in subParts){
				if(mp.name != null && mp.name.Equals(name)){
					return mp;
				}
			}
			return null;
		}

		/// <summary>
		/// Writes every repetition of one child. The count is the number of stored items clamped to
		/// the child's minRepeat..maxRepeat. For example, one stored item with minRepeat 3 writes
		/// that item and two new empty ones, numbered 1 to 3 of 3.
		/// </summary>
		public ValueInvalid writeSubMessagePart(MessagePart parentMessagePart, MessagePart subMessagePart,
				ResultItem parentResultItem, WriteContext writeContext, Scope parentScope, Scope thisScope,
				StringBuilder destination) {
			ResultItem subResultItem = null;
			List<Value> lst;
			
			parentResultItem.getSubItems().TryGetValue(subMessagePart.getId(), out lst);

			RepeatSettings repeatSettings = new RepeatSettings();

			// The child's repeat bounds are evaluated in a scope built over parentScope, not over
			// the evaluated thisScope used for the write itself.
			ValueInvalid ret = subMessagePart.getRepeatSettings(repeatSettings, subMessagePart.createScope(null, parentResultItem, parentScope));
			if (ret != null) {
				return ret;
			}
			// This part's mode counts here: in an alternate, alternatives without data are not
			// padded out to their minRepeat.
			if (mode == SubPartMode.alternate) {
				repeatSettings.minRepeat = 0;
			}
			int i2 = 0;
			int lstSize;
			if (lst == null) {
				// happens if e.g. minrepeat > 0 in the model but there is no data in the resultItem
				lst = parentResultItem.addSubList(subMessagePart.getId(), null);
				lstSize = 0;
			} else {
				lstSize = lst.Count;
			}
			if(lstSize < repeatSettings.minRepeat) {
				lstSize = repeatSettings.minRepeat;
			}
			if(lstSize > repeatSettings.maxRepeat) {
				lstSize = repeatSettings.maxRepeat;
			}
			// save old values:
			int saveRepeatCount = writeContext.getNCurrentRepeatCount();
			int saveRepeat = writeContext.getNCurrentRepeat();
			while (i2 < lstSize) {
				i2++;
				if (i2 <= lst.Count) {
					subResultItem = (ResultItem) lst[i2 - 1];
				} else {
					// happens if no items in list (because of empty input
					// data) but minRepeat > 0 => parts must be added
					subResultItem = new ResultItem(parentResultItem, subMessagePart.getName(subMessagePart.createScope(null, parentResultItem, parentScope)), subMessagePart.getIgnoreRecv(), subMessagePart);
					subResultItem.setId(subMessagePart.getId());
					lst.Add(subResultItem);
				}
				logger.Debug("ResultItem.getval() == " + subResultItem.getVal());
				writeContext.setNCurrentRepeat(i2);
				writeContext.setNCurrentRepeatCount(lstSize);
				subMessagePart.write(subResultItem, writeContext, thisScope, false, destination);
			}
			// The counters are restored because the child's own sub-parts overwrite them during
			// nested writes.
			writeContext.setNCurrentRepeat(saveRepeat);
			writeContext.setNCurrentRepeatCount(saveRepeatCount);
			return null;
		}

		/// <summary>
		/// Bounds: no attributes give 1..1, only minrepeat gives min..unbounded, only maxrepeat
		/// gives 0..max, and both give min..max; int.MaxValue stands for unbounded. A non-numeric
		/// value is returned as an error, but fallback bounds are still filled in.
		/// </summary>
		private ValueInvalid getRepeatSettings(RepeatSettings repeatSettings, Scope scope) {
			ValueInvalid result = null;

			if (minRepeat != null) {
				Value v = minRepeat.evaluate(scope, null, typeof(ValueNumeric));
				if(!(v is ValueNumeric)) {
					result = new ValueInvalid("minrepeat of " + getDescription() + " is not a number:" + v.ToString());
					repeatSettings.minRepeat = 0;
				} else {
					repeatSettings.minRepeat = (int) ((ValueNumeric) v).getVal();
				}
			} else if (maxRepeat != null) {
				// only include if present
				repeatSettings.minRepeat = 0;
			} else {
				repeatSettings.minRepeat = 1;
			}
			if (maxRepeat != null) {
				Value v;
				v = maxRepeat.evaluate(scope, null, typeof(ValueNumeric));
				if(!(v is ValueNumeric)) {
					result = new ValueInvalid("maxrepeat of " + getDescription() + " is not a number:" + v.ToString());
					if (minRepeat != null) {
						repeatSettings.maxRepeat = int.MaxValue;
					} else {
						repeatSettings.maxRepeat = 1;
					}
				} else {
					repeatSettings.maxRepeat = (int) ((ValueNumeric) v).getVal();
				}
			} else if (minRepeat != null) {
				repeatSettings.maxRepeat = int.MaxValue;
			} else {
				repeatSettings.maxRepeat = 1;
			}
			if (logger.IsDebugEnabled) {
				logger.Debug("evaluated " + getId() 
						+ " minRepeat=" + repeatSettings.minRepeat 
						+ ", maxRepeat=" + repeatSettings.maxRepeat);
			}
			return result;
		}

		/// <summary>
		/// Builds the send-side result from a flat map keyed by field name. Non-alternate parts
		/// produce one ResultItem, alternate parts collect their children in a ValueList, and index
		/// parts produce a ResultItemProxy. Returns null when sendIf is false or nothing is to be
		/// sent.
		/// </summary>
		public Value mapFields(IDictionary<String, Value> map,
				ResultItem parentResult, Scope parentScope) {
			Value result = null;
			
			Scope thisScope = createThisScope(parentScope);
			
			String n = getName(thisScope);

			if (mode != SubPartMode.alternate) {
				result = new ResultItem(parentResult, n, ignoreSend, this);
				// sendIf is evaluated only for non-alternate parts, before any map lookup; a
				// non-boolean result does not suppress the part.
				if (sendIf != null) {
					Scope scope = createScope(null, parentResult, thisScope);
					Value doSend = sendIf.evaluate(scope, null);
					if (doSend is ValueBoolean
							&& !((ValueBoolean) doSend).isTrue()) {
						return null;
					}
				}
			} else {
				// alternates are collected in a list
				result = new ValueList();
			}
			Value val = null;
			if (!ignoreSend) {
				String n2 = n;
				map.TryGetValue(n2, out val);
				// Falls back to the name before the first '.', so "addr.street" is looked up as
				// "addr" when the full name is missing.
				if (val == null && n != null && n.Contains(".")) {
					n2 = n.Substring(0, n.IndexOf('.'));
					map.TryGetValue(n2, out val);
				}
				if (val != null) {
					// The companion entry "name$key" carries keys that setMember stores on the
					// items or uses to repeat the value.
					String key = n2 + "$key";
					Value keyVal;
					map.TryGetValue(key, out keyVal);
					if(mode != SubPartMode.index) {
						result = setMember(result, val, keyVal, thisScope, parentResult); 
					}
				}
			}
			ResultItemProxy index = null;
			if (mode == SubPartMode.index) {
				index = new ResultItemProxy(val, this);
				result = index;
			}
			foreach(MessagePart p in subParts) {
				ResultItem parentResult2 = result is ResultItem ? (ResultItem) result : parentResult;
				Value m = p.mapFields(map, parentResult2, thisScope);
				// In sequence mode the child's result is merged by setRelation, which can replace
				// this part's item with a list of copies, so result is taken back from vc.v1.
				if (m != null && mode == SubPartMode.sequence) {
					// now recursively assign values in resultItem returned from low level to our own resultItems
					ValueContainer vc = new ValueContainer ();
					setRelation (result, m, p, vc, p.mode, thisScope, false, -1);
					result = vc.v1;
					if (logger.IsDebugEnabled) {
						String ggData = ResultItemGraphViz.toGraphViz (result);
						logger.Debug ("Call to setRelation(r1,r2) returned:");
						logger.Debug (ggData);
					}
				} else if(mode == SubPartMode.index) {
					index.addChild(p, m);
				} else if(m != null) {
					// Each alternative that produced data is wrapped in a fresh item for this part
					// before it joins the collected list.
					ResultItem parentResult2_ = new ResultItem (parentResult, n, ignoreSend, this);
					ValueContainer vc = new ValueContainer ();
					setRelation (parentResult2_, m, p, vc, p.mode, thisScope, false, -1);
					((ValueCollection) result).add (vc.v1);
				}
			}
			
			// An alternate part with no data yields null. A single entry is unwrapped only when
			// the part repeats at most once; a non-numeric maxRepeat counts as 0 and keeps the
			// list.
			if(mode == SubPartMode.alternate) {
				ValueCollection col = (ValueCollection) result;
				if(col.getCount() == 0) {
					return null;
				} else if(col.getCount() == 1) {
					int max;
					if(maxRepeat != null) {
						Value mVal = maxRepeat.evaluate(null, null, typeof(ValueNumeric));
						if(mVal is ValueNumeric) {
							max = (int) ((ValueNumeric) mVal).getVal();
						} else {
							max = 0;
						}
					} else if (minRepeat != null) {
						max = int.MaxValue;
					} else {
						max = 1;
					}
					if(max == 1) {
						result = col.getValueAt(0);
					}
				}
			}
			if (logger.IsDebugEnabled) {
				logger.Debug(getId() + ".mapFields returned " + result);
			}
			// An item without any data, or an index part with an empty collection, produces
			// nothing to send.
			if (result is ResultItem && ((ResultItem) result).isAllEmpty()) {
				// no data to send
				result = null;
			}
			if(mode == SubPartMode.index && result is ValueCollection && 
					((ValueCollection) result).getCount() == 0) {
				result = null;
			}
			return result;
		}
		
		/// <summary>
		/// Top-level entry into recursiveSetRelation with bucket renumbering enabled.
		/// </summary>
		public void setRelation(Value parentResultItem, Value subResultItem, MessagePart pSubPart, ValueContainer vc, SubPartMode subPartMode, Scope scope, bool ignoreMaxRepeat, int targetIndex ) {
			recursiveSetRelation(parentResultItem, subResultItem, pSubPart, vc, subPartMode, true, scope, ignoreMaxRepeat, targetIndex);
		}

		/// <summary>
		/// Merges a sub-part's result into a parent result, dispatching on whether each side is a
		/// ResultItem, a collection or a proxy. vc reports the possibly replaced values back, and
		/// callers copy them into their collection items.
		/// </summary>
		private void recursiveSetRelation(Value parentResultItem, Value subResultItem, MessagePart pSubPart, ValueContainer vc, SubPartMode subPartMode, bool allowOverWriteBucketNo, Scope scope, bool ignoreMaxRepeat, int targetIndex ) {
			vc.v1 = parentResultItem;
			vc.v2 = subResultItem;
			
			if (logger.IsDebugEnabled) {
				logger.Debug ((recursion++) + ": Calling SetRelation(" + parentResultItem.ToString () + ", " + subResultItem.ToString () + ")");
			}
			
			// A proxy from an index part is attached as is under the sub-part's id.
			if (parentResultItem is ResultItem && subResultItem is ResultItemProxy) {
				ResultItem r1 = (ResultItem)parentResultItem;
				ResultItemProxy r2 = (ResultItemProxy)subResultItem;
				r1.addSubResultItemProxy(pSubPart.getId(), r2);
			} else if (parentResultItem is ValueCollection && subResultItem is ResultItemProxy) {
				ResultItemProxy proxy = (ResultItemProxy) subResultItem;
				ValueCollection col1 = (ValueCollection) parentResultItem;
				int count = col1.getCount();
				// The proxy is split into as many pieces as the parent list has entries, and the
				// pieces are then paired with the entries like two lists.
				ValueCollection parts = proxy.split(count);
				recursiveSetRelation(col1, parts, pSubPart, vc, subPartMode, allowOverWriteBucketNo, scope, false, targetIndex);
			} else if (parentResultItem is ResultItem && subResultItem is ResultItem) {
				ResultItem r1 = (ResultItem) parentResultItem;
				ResultItem r2 = (ResultItem) subResultItem;
				// An empty sub item with an empty key is not attached. An attached one is
				// reparented and marked as bucket 1 of 1.
				if (! r2.isAllEmpty () ||
					! r2.getKey().Equals("")) {
					r2.setParent(r1);
					r1.addSubResult(pSubPart.getId(), r2, targetIndex);
					r2.setBucketCount(1);
					r2.setBucketNumber(1);
				}
			} else if(parentResultItem is ValueCollection && subResultItem is ValueCollection) {
				ValueCollection col1 = (ValueCollection) parentResultItem;
				ValueCollection col2 = (ValueCollection) subResultItem;
				// For an alternate sub-part, each of its values is merged into the whole parent
				// list in sequence mode.
				if (subPartMode == SubPartMode.alternate) {
					IEnumerator<ValueCollectionItem> it = col2.GetEnumerator();
					ValueContainer vc2 = new ValueContainer();
					while (it.MoveNext()) {
						ValueCollectionItem val = it.Current;
						recursiveSetRelation (col1, val.getValue (), pSubPart, vc2, MessagePart.SubPartMode.sequence, allowOverWriteBucketNo, scope, false, targetIndex);
					}
					return;
				} 
				// Lists of equal length are paired element by element. A single-entry parent takes
				// the whole sub list, and a single sub value is merged into the whole parent list.
				// Any other length mismatch throws.
				if (col1.getCount() == col2.getCount ()) {
					IEnumerator<ValueCollectionItem> it = col1.GetEnumerator();
					IEnumerator<ValueCollectionItem> it2 = col2.GetEnumerator();
					ValueContainer vc2 = new ValueContainer();
					while (it.MoveNext() && it2.MoveNext()) {
						ValueCollectionItem val = it.Current;
						ValueCollectionItem val2 = it2.Current;
						recursiveSetRelation (val.getValue (), val2.getValue (), pSubPart, vc2, subPartMode, allowOverWriteBucketNo, scope, false, targetIndex);
						if(val.getValue() != vc2.v1) {
							val.setValue(vc2.v1);
						}
						if(val2.getValue() != vc2.v2) {
							val2.setValue(vc2.v2);
						}
					}
				} else if (col1.getCount () == 1) {
					Value val = col1.getValueAt(0);
					ValueContainer vc2 = new ValueContainer();
					recursiveSetRelation (val, col2, pSubPart, vc2, subPartMode, allowOverWriteBucketNo, scope, false, targetIndex);
				} else if (col2.getCount () == 1) {
					Value val2 = col2.getValueAt(0);
					ValueContainer vc2 = new ValueContainer();
					recursiveSetRelation (col1, val2, pSubPart, vc2, subPartMode, allowOverWriteBucketNo, scope, false, targetIndex);
				} else {
					logger.Error(new LocalizedErrorMessage("AU-MP-E009", "Two lists with different number of elements {0} and {1} found: {2},{3}", col1.getCount(), col2.getCount(), col1, col2));
					throw new Exception("Two lists with different number of elements (" + col1.getCount() + "," + col2.getCount() + ")found: " + col1 + "  AND  " + col2);
				}
			} else if(parentResultItem is ResultItem && subResultItem is ValueCollection) {
				// Splits the values into buckets of maxRepeat and makes one copy of the parent per
				// bucket. With maxRepeat 2 and five values, the buckets are two, two and one
				// value, so three copies are numbered 1 to 3 with bucket count 3. With maxRepeat
				// 1, each value gets its own copy.
				ResultItem r1 = (ResultItem) parentResultItem;
				ValueCollection r2 = (ValueCollection) subResultItem;
				// create copies of r1, one for each bucket of the list => these list-members will be siblings!
				ValueCollection p1 = new ValueList();
				RepeatSettings repeatSettings = new RepeatSettings();
				int idx_ = 0;
				int bucketCount = 1;
				ValueList val1 = new ValueList();
				ValueList last = null;
				foreach(ValueCollectionItem vcItem in r2) {
					idx_++;
					if(last == null) {
						ResultItem v0 = new ResultItem(r1, r1.getParent(), false);
						if(allowOverWriteBucketNo) {
							v0.setBucketNumber(bucketCount);
						}
						p1.add(v0);
						Scope scope_ = pSubPart.createScope(null, v0, scope);
						// Repeat settings are re-evaluated at the start of each bucket, in a scope
						// over that bucket's copy; ignoreMaxRepeat forces one value per bucket.
						pSubPart.getRepeatSettings(repeatSettings, scope_);
						if(ignoreMaxRepeat) {
							repeatSettings.maxRepeat = 1;
						}
						if(repeatSettings.maxRepeat > 1) {
							last = new ValueList();
							val1.add(last);
						}
					}
					if(repeatSettings.maxRepeat > 1) {
						last.add(vcItem.getValue());
					} else {
						val1.add(vcItem.getValue());
					}
					if (idx_ >= repeatSettings.maxRepeat) {
						idx_ = 0;
						bucketCount++;
						last = null;
					}
				}
				foreach(ValueCollectionItem vcItem in p1){
					if(vcItem.getValue() is ResultItem){
						((ResultItem) vcItem.getValue()).setBucketCount(p1.getCount());
					}
				}
				// With several buckets, or single-value buckets, the parent's existing sub-items
				// are spread onto the copies through the definitions of the sub-part's siblings,
				// and then the buckets are paired with the copies.
				if(val1.getCount() != 1 || repeatSettings.maxRepeat <= 1) {
					foreach(KeyValuePair<String, List<Value>> kv in r1.getSubItems()) {
						List<Value> vect = kv.Value;
						Value val = makeValue(vect);
						MessagePart mp = pSubPart.parent.getSubPart(kv.Key);
						if(mp != null) {
							recursiveSetRelation(p1, val, mp, vc, mp.getSubPartMode(), false, scope, false, targetIndex);
						}
					}
					recursiveSetRelation(p1, val1, pSubPart, vc, subPartMode, false, scope, false, targetIndex);
				} else {
					// A single multi-value bucket is attached directly to the parent. A given
					// targetIndex advances per value so the values keep their order.
					foreach(ValueCollectionItem vcItem in r2) {
						if(vcItem.getValue() is ResultItem) {
							ResultItem v0 = (ResultItem) vcItem.getValue();
							v0.setParent(r1);
							r1.addSubResult (pSubPart.getId(), v0, targetIndex);
						} else if(vcItem.getValue() is ValueCollection) {
							r1.addSubList(pSubPart.getId(), (ValueCollection) vcItem.getValue(), targetIndex);
						}
						if(targetIndex >= 0) {
							targetIndex++;
						}
					}
				}
			} else if(parentResultItem is ValueCollection && subResultItem is ResultItem) {
				// Makes one copy of the sub item per parent entry, spreads the sub item's own
				// children across the copies, and then pairs the copies with the parent list.
				ValueCollection col1 = (ValueCollection) parentResultItem;
				ResultItem r2 = (ResultItem) subResultItem;
				// n times r2.getSubResults()
				int n = col1.getCount();
				ValueCollection p1 = new ValueList();
				for (int x = 0; x < n; x++) {
					ResultItem t = new ResultItem(r2, r2.getParent(), false);
					p1.add(t);
				}
				foreach(KeyValuePair<String, List<Value>> kv in r2.getSubItems()) {
					List<Value> vect = kv.Value;
					Value val = makeValue(vect);
					MessagePart mp = pSubPart.getSubPart(kv.Key);
					if(mp != null) {
						recursiveSetRelation(p1, val, mp, vc, mp.getSubPartMode(), allowOverWriteBucketNo, scope, false, targetIndex);
					}
				}
				recursiveSetRelation(parentResultItem, p1, pSubPart, vc, subPartMode, allowOverWriteBucketNo, scope, false, targetIndex);
			} else {
				throw new Exception("internal error");
			}
			recursion--;
		}
		
		/// <summary>
		/// Looks up by id, so unlike getSubMessagePart it also finds anonymous parts by their
		/// generated id.
		/// </summary>
		private MessagePart getSubPart(String key) {
			foreach(MessagePart mp in subParts) {
				if(mp.getId().Equals(key)) {
					return mp;
				}
			}
			return null;
		}
		
		/// <summary>
		/// A single-element list is unwrapped to its value; any other size, including zero, becomes
		/// a ValueList.
		/// </summary>
		private Value makeValue(List<Value> vect) {
			if(vect.Count == 1) {
				return (Value) vect[0];
			}
			ValueCollection r = new ValueList();
			foreach(Value v in vect) {
				r.add(v);
			}
			return r;
		}

		private Value setMember(Value resultItem, Value val, Value key, Scope scope, ResultItem parent) {
			return setMember(resultItem, val, key, scope, null, parent);
		}

		/// <summary>
		/// Stores a mapped value on the result. A string is first translated intern-to-extern and
		/// then checked against getActualMaxLength; originalValue keeps the untranslated input. It
		/// returns the result, or a list of results when one value became several.
		/// </summary>
		private Value setMember(Value resultItem, Value val, Value key, 
				Scope scope, String originalValue, ResultItem parent) {
			if(val is ValueString) {
				if(originalValue == null) {
					originalValue = ((ValueString) val).getVal();
				}
				// here get the membervalue from resultitem if possible
				ResultItem parentResultItem = resultItem is ResultItem ? 
						(ResultItem) resultItem : null;
				Scope scope_ = createScope(parentResultItem, parent, scope);
				StringBuilder s = new StringBuilder(((ValueString) val).getVal());
				applyTranslations(s, true, TranslationContext.DEFAULT, scope_);
				String s2 = s.ToString();
				val = new ValueString(s2);
				int maxLength = getActualMaxLength(scope, null);
				if(maxLength > 0 && s2.Length > maxLength) {
					// Overflow handling: empty sends a ValueNull after a warning, truncate keeps
					// the first maxLength characters, and wrap splits the text into chunks. With a
					// limit of 4, "abcdefghij" becomes "abcd", "efgh" and "ij".
					if(overflowMode == OverflowMode.empty) {
						logger.Warn(new LocalizedErrorMessage("AU-MP-E007", "Contents of {0} was sent empty because the field has only {1} characters "
								+ "and is to small to contain {2}.", getDescription(), maxLength, s2));
						val = new ValueNull();
					} else if(overflowMode == OverflowMode.truncate) {
						val = new ValueString(s2.Substring(0, maxLength));
					} else if (overflowMode == OverflowMode.wrap) {
						int offset = 0;
						ValueList lst = new ValueList();
						while(offset < s2.Length) {
							int lastIndexExclusive = offset + maxLength;
							if(lastIndexExclusive > s2.Length - 1) {
								lastIndexExclusive = s2.Length;
							}
							String sw = s2.Substring(offset, lastIndexExclusive - offset);
							offset = offset + maxLength;
							lst.add(new ValueString(sw));
						}
						val = lst;
					}
				}
			}
			// A scalar value with several keys is repeated once per key, so the value and key
			// lists can be paired below.
			if (! (val is ValueCollection) && key is ValueCollection) {
				// a key mapped to multiple values => values are repeated
				ValueCollection lst = new ValueList();
				ValueCollection lst2 = (ValueCollection) key;
				foreach(ValueCollectionItem item in lst2) {
					lst.add(val);
				}
				val = lst;
			}
			if (resultItem is ValueCollection && val is ValueCollection) {
				ValueCollection lst1 = (ValueCollection) resultItem;
				ValueCollection lst2 = (ValueCollection) val;
				ValueCollection keysForResultItem = null;
				if (key != null && key is ValueCollection) {
					keysForResultItem = (ValueCollection) key;
				}
				IEnumerator<ValueCollectionItem> it1 = lst1.GetEnumerator ();
				IEnumerator<ValueCollectionItem> it2 = lst2.GetEnumerator ();
				IEnumerator<ValueCollectionItem> it3 = null;
				if (keysForResultItem != null) {
					it3 = keysForResultItem.GetEnumerator ();
				}
				// Target and value lists are paired element by element, together with the keys
				// when they are given. The length check runs after the pairs have been processed
				// and then throws on a mismatch.
				while (it1.MoveNext() && it2.MoveNext()) {
					ValueCollectionItem p1 = it1.Current;
					Value p2 = it2.Current.getValue();
					Value p3 = null;
					if ((it3 != null) && it3.MoveNext()) {
						p3 = it3.Current.getValue();
					}
					Value newVal = setMember (p1.getValue (), p2, p3, scope, parent);
					if(newVal != p1.getValue()) {
						p1.setValue(newVal);
					}
				}
				if (lst1.getCount () != lst2.getCount ()) {
					logger.Error(new LocalizedErrorMessage("AU-MP-E010", "Two lists with differen number of elements found: {0} and {1}", lst1, lst2));
					throw new Exception ("Two lists with differen number of elements found: " + lst1 + " AND " + lst2);
				}
			} else if (!(resultItem is ValueCollection) && val is ValueCollection) {
				ValueCollection lst = (ValueCollection) val;
				ValueCollection r = new ValueList ();
				Value p3 = null;
				ValueCollection keysForResultItem = null;
				IEnumerator<ValueCollectionItem> it3 = null;
				if (key != null && key is ValueCollection) {
					keysForResultItem = (ValueCollection)key;
					it3 = keysForResultItem.GetEnumerator ();
				}
				IEnumerator<ValueCollectionItem> it2 = lst.GetEnumerator ();
				ResultItem prev = null;
				// The first value fills the given item itself, and each further value creates a
				// new item derived from the previous one. Every item records the same
				// originalValue, so wrapped chunks keep the full text.
				while (it2.MoveNext ()) {
					ValueCollectionItem p2 = it2.Current;
					ResultItem p1;
					if (prev == null) {
						p1 = prev = (ResultItem) resultItem;
					} else {
						p1 = new ResultItem(prev, (ResultItem) null, true);
					}
					if (it3 != null && it3.MoveNext ()) {
						p3 = it3.Current.getValue ();
					}
					p1.setOriginalValue(originalValue);
					r.add (setMember (p1, p2.getValue(), p3, scope, originalValue, parent));
				}
				return r;
			} else if (resultItem is ValueCollection && !(val is ValueCollection)) {
				ValueCollection col = (ValueCollection) resultItem;
				ValueCollection keysForResultItem = null;
				Value p3 = null;
				IEnumerator<ValueCollectionItem> it3 = null;
				if (key != null && key is ValueCollection) {
					keysForResultItem = (ValueCollection)key;
					it3 = keysForResultItem.GetEnumerator ();
				}
				// One scalar value is stored into every element of the target list.
				foreach (ValueCollectionItem p1 in col) {
					if (it3 != null && it3.MoveNext ()) {
						p3 = it3.Current.getValue();
					}
					Value newVal = setMember (p1.getValue(), val, p3, scope, parent);
					if(newVal != p1.getValue()) {
						p1.setValue(newVal);
					}
				}
			} else if (!(resultItem is ValueCollection) && !(val is ValueCollection)) {
				ResultItem resultItem_ = (ResultItem) resultItem;
				resultItem_.setOriginalValue(originalValue);
				// ValueNull marks the item empty; otherwise the string becomes its value, and a
				// string key is stored as the item's key.
				if(val is ValueNull) {
					resultItem_.setIsEmpty();
				} else {
					ValueString stringVal = (ValueString) val;
					resultItem_.setVal(stringVal.getVal());
				}
				if(key != null && key is ValueString) {
					resultItem_.setKey(((ValueString) key).getVal());
				}
			} else {
				throw new Exception("Internal error");
			}
			return resultItem;
		}

		/// <summary>
		/// Reuses the part's own scope when its parent is already parentScope; otherwise it
		/// combines the own scope with parentScope. Without an own scope, parentScope is returned
		/// unchanged.
		/// </summary>
		public Scope createThisScope(Scope parentScope) {
			if (scope != null) {
				if(scope.getParentScope().Equals(parentScope)) {
					return scope;
				}
				return new CombinedScope(scope, parentScope);
			}
			return parentScope;
		}

		/// <summary>
		/// Identifiers and function calls among the part's variables are evaluated now, against
		/// scope and context, into a new VariableScope over thisScope; literal values are left to
		/// the existing scope.
		/// </summary>
		public Scope getThisEvaluatedScope(Scope thisScope, Scope scope, Context context) {
			if (this.scope == null) {
				return thisScope;
			}
			VariableScope thisScope2 = null;
			ICollection<String> valKeys = this.scope.getValueMap().Keys;
			foreach(String key in valKeys) {
				Value v = this.scope.getValueMap()[key];
				if (v is Identifier || v is FunctionCall) {
					if (thisScope2 == null) {
						thisScope2 = new VariableScope(thisScope);
					}
					Value val = v.evaluate(scope, context);
					thisScope2.setValue(key, val, context);
				}
			}
			if(thisScope2 != null) {
				return thisScope2;
			}
			return thisScope;
		}

		/// <summary>
		/// The result item is added before the parent scope in the combined scope. Without an item,
		/// a placeholder named by getName is created under parentResultItem with its ignore flag
		/// set to true.
		/// </summary>
		public Scope createScope(ResultItem resultItem, ResultItem parentResultItem, Scope parentScope) {
			if(resultItem == null) {
				resultItem = new ResultItem(parentResultItem, getName(parentScope), true, this);
			}
			CombinedScope scope2_ = new CombinedScope();
			scope2_.addScope(resultItem);
			if (parentScope != null) {
				scope2_.addScope(parentScope);
			}
			return scope2_;
		}

		/// <summary>
		/// Maps index values for sending: collections element by element, strings through
		/// intern-to-extern DEFAULT translations. Empty results become ValueNull. A null index is
		/// translated from "", so a translation table can still supply a value; other types throw.
		/// </summary>
		public Value translateIndex(Value v, Scope scope){
			if(v is ValueCollection) {
				ValueList l = new ValueList();
				ValueCollection c = (ValueCollection) v;
				foreach(ValueCollectionItem item in c) {
					l.add(translateIndex(item.getValue(), scope));
				}
				return l;
			}
			if(v is ValueString) {
				ValueString s = (ValueString) v;
				StringBuilder sb = new StringBuilder(s.getVal());
				applyTranslations(sb, true, TranslationContext.DEFAULT, scope);
				if(sb.Length == 0) {
					return new ValueNull();
				}
				return new ValueString(sb.ToString());
			}
			if(v is ValueNull || v == null) {
				// index has been 'empty' in raw data 
				// => empty stringbuilder will match against "defaultvals" file correctly and set empty data
				StringBuilder sb = new StringBuilder("");
				applyTranslations(sb, true, TranslationContext.DEFAULT, scope);
				if(sb.Length == 0) {
					return new ValueNull();
				}
				return new ValueString(sb.ToString());
			}
			throw new Exception("Cannot translate value " + v);
		}

		/// <summary>
		/// Carries the parent and sub values out of recursiveSetRelation after either may have been
		/// replaced.
		/// </summary>
		public class ValueContainer {
			public Value v1;
			public Value v2;
		}

		/// <summary>
		/// match trims and write pads on the side away from the alignment: left trims and pads the
		/// end.
		/// </summary>
		public enum Align {
			left, right
		};

		public enum SubPartMode {
			sequence, alternate, index
		};

		public enum OverflowMode {
			empty, truncate, wrap
		};

		/// <summary>
		/// Bounds filled in by getRepeatSettings; int.MaxValue stands for unbounded.
		/// </summary>
		private class RepeatSettings {
			public int minRepeat;
			public int maxRepeat;
		}

		public enum SendQuotesMode {
			asNeeded, never, always
		};
	}
}
