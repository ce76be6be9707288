using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using de.selvovio.compatibility.collections;
using log4net;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
    /// <summary>
    /// Implementation of HighLevelProtocol for FreeForm protocols. 
    /// <p/>
    /// In worst case, it must be initialized with a <i>script.Scope</i>, which provides functions and variables which are 
    /// available to all <i>MessagePart</i>s.
    /// All <i>MessagePart</i> definitions which are wrapped under <i>Protocol</i> tags in the Library are available via member methods.
    /// Notes: for optimization reasons, it's also possible to set a <i>script.Scope</i> on each message part 
    /// directly, which only makes those variable available to MessagePart and its children.
    /// </summary>
    public class HighLevelProtocolFreeForm : HighLevelProtocol
    {
        //----constants----
        /** the logger*/
        static readonly ILog logger = LogManager.GetLogger(typeof(HighLevelProtocolFreeForm));

        //----variables----

        /** holds the global scope for script defined with\<Protocol\>-Tags*/
        private Scope parentScope = null;

        /** stores message part templates by \$ref */
        private IDictionary<string, MessagePart> messagePartTemplates = new Dictionary<string, MessagePart>();

        /** stores Messages by name and is a list, so as to keep order of scripts and because names are not unique*/
        private IDictionary<string, IList<Message>> messages = new LinkedHashMap<string, IList<Message>>();

        /** stores Translations by For */
        private IDictionary<string, IList<Translation>> translations = new Dictionary<string, IList<Translation>>();

        //------- the default policy to reduce fields on rendering
        private static ShrinkPolicy shrinkPolicy = new DefaultShrinkPolicy();

        public HighLevelProtocolFreeForm(Scope scope)
        {
            setScope(scope);
        }

        public HighLevelProtocolFreeForm()
        {
        }

        //--------methods--------

        /**
         * Provides the message part for a given $ref-name, for reuse.
         * @param ref a name, to identify the related message part
         * @return the message part, or null if not found
         */
        public MessagePart getMessagePartTemplate(string _ref_)
        {
            MessagePart mp;
            messagePartTemplates.TryGetValue(_ref_, out mp);
            return mp;
        }

        public void addMessagePartTemplate(MessagePart mp)
        {
            mp.setIsTemplate(true);
            // Templates are keyed by name; a later template with the same name replaces the
            // earlier one.
            messagePartTemplates[mp.getName(parentScope)] = mp;
        }

        /// <summary>
        /// Messages with the same name are kept in insertion order under one key, so matching and
        /// writing try them in the order they were added.
        /// </summary>
        public void addMessage(Message message)
        {
            IList<Message> messageList;
            messages.TryGetValue(message.getName(parentScope), out messageList);
            if (messageList == null)
            {
                messageList = new List<Message>();
                messages[message.getName(parentScope)] = messageList;
            }
            messageList.Add(message);
            return;
        }

        //========= Record Functions ===========================================
        #region Record Functions

        /**
         * Matches a given <i>Record</i> against all existing Messages and 
         * identifies the character stream behind it.<br/>
         * Messages will be matched in the order, they where added. 
         * @param record the message string to parse.
         * @return the record with name, fields and priority set, or null if none
         * of the messages parsed the buffer
         */
        public Record matchRecord(Record record)
        {
            // Keeps the failure reason per tried message, only for the warning log when nothing
            // matches.
            IDictionary<Message, ValueInvalid> results = new Dictionary<Message, ValueInvalid>();

            ResultItem resultItem = null;
            int priority = 0;
            String buffer = record.getBuffer();
            IEnumerator<IList<Message>> messagesEntrySetIter = messages.Values.GetEnumerator();
            // Stops at the first message that matches; resultItem stays non-null only on success.
            while (resultItem == null && messagesEntrySetIter.MoveNext() ) {

                IList<Message> list = messagesEntrySetIter.Current;
                // The loop's increment resets resultItem to null, so a failed attempt never
                // survives as a match; a successful match leaves by break and skips the reset.
                for (IEnumerator<Message> messageIter = list.GetEnumerator(); resultItem == null && messageIter.MoveNext(); resultItem = null)
                {

                    Message next = messageIter.Current;

                    //there is no risk to "clone" the substring, since it is just a start position
                    SubString subStr = new SubString(buffer);

                    // A fresh result item per attempt keeps fields from a failed match out of the
                    // next one.
                    resultItem = new ResultItem(null, next.getName(parentScope), subStr, true, next);
                    Value resultVal = next.match(subStr, resultItem, parentScope);

                    // Match returns null on success and a ValueInvalid describing the failure
                    // otherwise.
                    if (resultVal == null)
                    {
                        priority = next.getPriority();
                        break;
                    }
                    // Failures are kept per message; this cast assumes every non-null result is a
                    // ValueInvalid.
                    results[next]=(ValueInvalid)resultVal;
                }

            }

            if (resultItem == null)
            {
                logger.Error(
                    new LocalizedErrorMessage("AU-FF-E001",
                        "None of the message definitions did match this buffer: {0}", buffer)
                        );
                foreach (KeyValuePair<Message, ValueInvalid> result in results)
                {
                    logger.Warn("Message '" + result.Key.getName(parentScope) + "' did not match: "+result.Value.ToString());
                }
                return null;
            }

            logger.Debug("Identified received buffer as '" + resultItem.getName() + "'");

            record.setName(resultItem.getName());

            {
                // Fields are flattened, repeated equal values shrunk, then date and time parts
                // combined; this order fixes what the record finally holds.
                IDictionary<string, Value> reducedResult = resultItem.collectFields(null, null);
                shrinkListOfSameValues(reducedResult);
                HighLevelUtils.combineDateTimeFields(reducedResult);
                record.setFields(reducedResult);

                record.setPriority(priority);

                if (logger.IsDebugEnabled)
                {
                    foreach (KeyValuePair<string, Value> entry in reducedResult)
                    {
                        logger.Debug(entry.Key + " = " + entry.Value);
                    }
                }

                return record;
            }
        }

        /// <summary>
        /// Applies the current static shrink policy, shared by all instances.
        /// </summary>
        public static void shrinkListOfSameValues(IDictionary<string,Value> values)
            {
                HighLevelUtils.shrinkListOfSameValues(values, shrinkPolicy);
            }


        /// <summary>
        /// Returns records from the first message of this name whose written output is non-empty,
        /// or null if the name is unknown or nothing was written.
        /// </summary>
        public IList<Record> writeRecord(Record record)
        {
            List<Record> outRecords = new List<Record>();
            string name = record.getName();
            IList<Message> ml;
            messages.TryGetValue(name, out ml);
            if (ml == null)
            {
                return null;
            }
            IDictionary<string, Value> fields = record.getFields();
            // Shrinks the record's own field map in place before mapping.
            shrinkListOfSameValues(fields);

            if (logger.IsDebugEnabled)
            {
                foreach (KeyValuePair<string, Value> kv in fields)
                {
                    logger.Debug("writeRecord: " + kv.Key + " = " + kv.Value);
                }
            }
            
            foreach (Message m in ml) {
                Value v = m.mapFields(fields, null, parentScope);
                // No mapped fields still yields an empty result item, so a message that writes
                // constant text can produce output.
                if ( v==null) {
                    v = new ResultItem(null, record.getName(), false, m);
                } else {
                    // Proxies must be resolved first; postProcessResultItem throws if any proxy is
                    // still present.
                    v = postProcessResultItemProxy(v);
                    v = postProcessResultItem(v);
                }
                writeResultItemsAsRecord(v, m, outRecords);
                if (outRecords.Count > 0)
                {
                    return outRecords;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces ResultItemProxy children with the items they resolve to, walking the tree depth
        /// first. When a resolved or rewritten child has to be linked elsewhere, the relation is
        /// rebuilt through setRelation and the walk restarts on the returned root.
        /// </summary>
        private Value postProcessResultItemProxy(Value v) 
		{
			if (v is ResultItem) 
			{
				ResultItem iv = (ResultItem) v;
			    // Keys are copied because sub items are removed or replaced while iterating.
			    IList<string> keys = new List<string>(iv.getSubItems().Keys);
				foreach (string key in keys) 
				{
					IList<Value> vl = iv.getSubItems()[key];
					List<Value> fc = new List<Value>();
					foreach (Value cv in vl) 
					{
						Value nc = cv;
						if (cv is ResultItemProxy) 
						{
	            ResultItemProxy rip = (ResultItemProxy) cv;
	            // Proxies resolve against the protocol scope combined with the item that holds
	            // them.
	            CombinedScope scope = new CombinedScope();
	            scope.addScope(parentScope);
	            scope.addScope(iv);
	            nc = rip.getResultItem(scope);
							// A nested list cannot sit under this key, so the key is dropped and
							// the list is attached through the message part relation rules
							// instead.
							if (ResultItemProxy.isNestedList(nc)) {
		            iv.getSubItems().Remove(key);
								Value r = setRelation(v, nc, true, -1);
								return postProcessResultItemProxy(r);
							} else {
		            fc.Add(nc);
		            continue;
							}
						} 
						Value o = postProcessResultItemProxy(nc);
						if (o != nc) 
						{
              int position = -1;
              // The child's old slot is removed; its index is passed on so the replacement lands
              // where the old child was. A sole child removes the whole key, giving index -1.
              if (vl.Count == 1) {
                iv.getSubItems().Remove(key);
              } else {
                position = vl.IndexOf(cv);
                vl.Remove(cv);
              }
							Value r = setRelation(v, o, false, position);
              // The tree has changed, so the returned root is processed again from the top.
              return postProcessResultItemProxy(r);
						} 
						else 
						{
	            fc.Add(nc);
						}
					}
					// Keeps the key even if fc is empty.
					iv.getSubItems()[key] = fc; // do not remove empty lists
				}
			}
			else if (v is ValueCollection) 
			{
				// A new list is returned only if some element changed, so callers can detect
				// changes by reference comparison.
				bool isModified = false;
				ValueList newVect = new ValueList();
				foreach (ValueCollectionItem vc in (ValueCollection) v) 
				{
					Value oldVal = vc.getValue();
					Value newVal = postProcessResultItemProxy(vc.getValue());
					if (oldVal != newVal) {
						isModified = true;
					}
					newVect.add(newVal, null);
				}
				if (isModified) {
					return newVect;
				}
			}
			return v;
		}
		
	       /** link two ResultItems together
      * @param parent the parent of child
      * @param val child
      * @param ignoreMaxRepeat is set to true as this functions should only be used to link dependent fields together
      */
    private Value setRelation(Value parent, Value val, bool ignoreMaxRepeat, int targetIndex) 
    {
        Value first = val;
        //the first should be a Result item, while second is a proxy result item
        MessagePart pmp = getMessagePart(parent);
        MessagePart amp = getMessagePart(first);
        // no items from message templates
        if (amp == null) {
            return parent;
        }
        //the result of the operation setRelation
        MessagePart.ValueContainer resultvc = new MessagePart.ValueContainer();
        //either this message part has submessage parts or not
        MessagePart.SubPartMode mode = pmp.getSubPartMode();
        Scope scope = null;
        // The result is returned through resultvc; scope is always passed as null here.
        pmp.setRelation(parent, first, amp, resultvc, mode, scope, ignoreMaxRepeat, targetIndex);
        return resultvc.v1;
    }

    /// <summary>
    /// Returns the message part of the item, or of the first collection element that has one,
    /// searching depth first; null if none.
    /// </summary>
    private MessagePart getMessagePart(Value v) 
    {
        if (v is ResultItem) 
        {
            return ((ResultItem)v).getMessagePart();
        } 
        else if (v is ValueCollection) 
        {
            ValueCollection vc = (ValueCollection) v;
            foreach (ValueCollectionItem item in vc)
			{
				MessagePart tmp = getMessagePart(item.getValue());
				if (tmp!=null) {
					return tmp;
				}
			}
        }
		return null;
    }
    
		/// <summary>
		/// Flattens collections nested in sub item lists into plain lists and recurses into
		/// children. It expects all proxies to be resolved already.
		/// </summary>
		private Value postProcessResultItem(Value v) 
		{
			if (v is ResultItem) 
			{
			    ResultItem iv = (ResultItem) v;
                IList<string> keys = new List<string>(iv.getSubItems().Keys);
				foreach (string key in keys) 
				{
					IList<Value> vl = iv.getSubItems()[key];
					List<Value> fc = new List<Value>();
					foreach (Value cv in vl) 
					{
                        Value nc = cv;
					    if (cv is ResultItemProxy) 
					    {
                            throw new Exception("Found unexpected ResultItemProxy");
					    }
					    // Nested collections are inlined, so a sub item list never holds a
					    // collection.
					    if (nc is ValueCollection) 
						{
							addCollectionToList (fc, (ValueCollection)nc);
							continue;
						} 
						postProcessResultItem(nc);
					    fc.Add(nc);
    				}
					iv.getSubItems()[key] = fc; // do not remove empty lists
				}
			}
			else if (v is ValueCollection) 
			{
				ValueList newVect = new ValueList();
				foreach (ValueCollectionItem vc in (ValueCollection) v) 
				{
					Value newVal = postProcessResultItem(vc.getValue());
					newVect.add(newVal, null);
				}
				// Collections are always rebuilt, unlike in the proxy pass.
				return newVect;
			}
			return v;
		}

		/// <summary>
		/// Adds leaf values depth first; nested collections contribute only their elements, so
		/// empty ones add nothing.
		/// </summary>
		private void addCollectionToList(List<Value> newVect, ValueCollection vl) 
		{
			ValueCollectionItem vci;
			IEnumerator enumer = vl.GetEnumerator();
			while (enumer.MoveNext()) 
			{
				vci = (ValueCollectionItem) enumer.Current;
				Value cv = vci.getValue();
				if (cv is ValueCollection) 
				{
					addCollectionToList(newVect, (ValueCollection) cv);					
				}  // do not add empty lists recursively 
				else 
				{
					newVect.Add(cv);	
	    	}
			}
		}
		        
		/** writes the result items with the given message and adds a record
    * for each non-empty written buffer.
    * @return the number of records added
    */
		private int writeResultItemsAsRecord(Value resultItems, Message message, IList<Record> records)	
		{
			if (resultItems == null) {
			    return 0;
			}
			int writeSum = 0;
			if (resultItems is ValueCollection) 
			{
	            ValueCollection rvl = (ValueCollection) resultItems;
				IEnumerator<ValueCollectionItem> iter = rvl.GetEnumerator();
				while (iter.MoveNext()) 
				{
					ValueCollectionItem vci = iter.Current;
					writeSum += writeResultItemsAsRecord(vci.getValue(),message, records);
				}
			}
			else 
			{
				ResultItem iv = (ResultItem) resultItems;
				WriteContext context = new WriteContext();
				StringBuilder wbuffer = new StringBuilder();
				message.write(iv, context, parentScope, false, wbuffer);
				
				// Empty output produces no record, which lets writeRecord fall through to the next
				// message of this name.
				if (wbuffer.Length > 0) 
				{
					Record r = new Record();
					r.setBuffer(wbuffer.ToString());
					r.setPriority(message.getPriority());
					r.setName(message.getName(parentScope));
					r.setPriority(message.getPriority());
					records.Add(r);
					writeSum = 1;
				}
			}
			return writeSum;
		}
	
		#endregion Record
		// ==========================================================================
		
		// ====================================================
		#region Getter/Setter
		
		public Scope getParentScope()
		{
		    return parentScope;
		}
		
		/**
	     * Looks up a Message (from a .spec script) for a given name.
	     * Returns the first Message in list of messages with that name, if existing.
	     * @param name the name attribute of a Message spec
	     * @return Message - or null if no Message for name was found.
	     */
		public Message getMessageForName(String name) 
		{
			Message ret = null;
			IList<Message> list;
			messages.TryGetValue(name, out list);
			if ( list!=null && list.Count>0) {
			    ret = list[0];
			}
 			return ret;
		}
		
		/**
		 * Provides all existing Messages
		 * @return Collection of message (specifications) instances, never null
		 */
		public IDictionary<string, IList<Message>> getMessages() 
		{
			return messages;
		}
		
		/**
		 * Provides the list of Translations for a given field 
		 * @param forField - field name (the For-Tag of the Translation) or null
		 * @return the translations, or null if there are none
		 */
		public IList<Translation> getTranslations(String forField) 
		{
			if (forField == null) {
			    return null;
			}
			IList<Translation> translationList;
			translations.TryGetValue(forField.ToLower(), out translationList);
			return translationList;
		}

		/**
		 * adds a transalation to the translations list
		 * @param t translation to add, should not be null.
		 */
		public void addTranslation(String name, Translation t) 
		{
		    name = name.ToLower();
			IList<Translation> transList;
			translations.TryGetValue(name, out transList);
			if (transList == null) {
				transList = new List<Translation>();
				translations[name] = transList;
			}
			transList.Add(t);
		}
		
		/**
		* Sets the scope for this message. 
		* @param scope the new scope.
		*/
		public void setScope(Scope scope) 
		{
			this.parentScope = scope;
		}
		/**
		* Gets the scope for this message. 
		* @return the scope.
		*/
		public Scope getScope() 
		{
			return this.parentScope;
		}

        public bool isRecordSupported(string recordName)
        {
            IList<Message> msg = null;
            messages.TryGetValue(recordName, out msg);
            return msg == null || msg.Count == 0 ? false : true;
        }

        public bool isRecordOptional(Record record)
        {
            return isRecordOptional(record.getName());
        }

        public bool isRecordOptional(string recordName)
        {
            IList<Message> msg = null;
            messages.TryGetValue(recordName, out msg);
            // Unknown names count as optional; only the first message of a name decides.
            return msg == null || msg.Count == 0 ? true : msg[0].isOptional();
        }

        /// <summary>
        /// Returns the first startup message in insertion order as an empty-field record, or null.
        /// </summary>
        public Record getStartupRecord()
        {
            foreach (KeyValuePair<string, IList<Message>> keyvalue in messages)
            {
                foreach (Message mod in keyvalue.Value)
                {
                    if (mod.isStartup())
                    {
                        Record rec = new Record(mod.getName(parentScope));
                        rec.setFields(new Dictionary<string, Value>());
                        return rec;
                    }
                }
            }
            return null;
        }

        public IList<Record> getPollRecords()
        {
            IList<Record> pollRecords = new List<Record>();
            foreach (KeyValuePair<string, IList<Message>> keyvalue in messages)
            {
                foreach (Message mod in keyvalue.Value)
                {
                    // Startup messages are excluded from polling even if marked poll.
                    if (!mod.isStartup() && mod.isPoll())
                    {
                        Record rec = new Record(mod.getName(parentScope));
                        rec.setFields(new Dictionary<string, Value>());
                        pollRecords.Add(rec);
                    } 
                }
            }
            // Returns null rather than an empty list.
            return pollRecords.Count <= 0 ? null : pollRecords;
        }

        public bool isRecordPoll(string recordName)
        {
            IList<Message> msg = null;
            messages.TryGetValue(recordName, out msg);
            return msg == null || msg.Count == 0 ? false : msg[0].isPoll();
        }

        public bool isRecordPoll(Record record)
        {
            return isRecordPoll(record.getName());
        }

        public bool isRecordStartUp(Record record)
        {
            return isRecordStartUp(record.getName());
        }

        public bool isRecordStartUp(string recordName)
        {
            IList<Message> msg = null;
            messages.TryGetValue(recordName, out msg);
            return msg == null || msg.Count == 0 ? false : msg[0].isStartup();
        }

        public bool isRecordRepeatPoll(Record record)
        {
            return isRecordRepeatPoll(record.getName());
        }

        public bool isRecordRepeatPoll(string recordName)
        {
            IList<Message> msg = null;
            messages.TryGetValue(recordName, out msg);
            return msg == null || msg.Count == 0 ? false : msg[0].isRepeatPoll();
        }

        public static ShrinkPolicy getShrinkPolicy()
        {
            return shrinkPolicy;
        }

        /// <summary>
        /// Null restores the default policy; the setting is static and affects every instance.
        /// </summary>
        public static void setShrinkPolicy(ShrinkPolicy shrinkPolicy)
        {
            if (shrinkPolicy != null)
            {
                HighLevelProtocolFreeForm.shrinkPolicy = shrinkPolicy;
            }
            else
            {
                HighLevelProtocolFreeForm.shrinkPolicy = new DefaultShrinkPolicy();
            }
        }

        public IDictionary<string, IList<Message>> Messages
        {
            get { return getMessages(); }
        }

        public Scope ParentScope
        {
            get { return getParentScope(); }
        }

        public IList<Record> PollRecords
        {
            get { return getPollRecords(); }
        }

        public Scope Scope
        {
            get { return getScope(); }
            set { setScope(value); }
        }

        public Record StartupRecord
        {
            get { return getStartupRecord(); }
        }

        #endregion Getter/Setter
		// ====================================================

    }
}
