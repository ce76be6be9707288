/*
 * Converts between a line-based text format of "key=value" lines and Record objects. On input,
 * matchRecord splits the buffer into lines, turns each value into a string, date or nested list
 * with parse, resolves the record name, and buffers records that arrive between begintransaction
 * and endtransaction. On output, writeRecord can first balance the fields against loaded mapping
 * information using the nested placeholder and context classes, then sorts the fields and
 * serializes each value with valueToString. isRecordSupported filters names against
 * subscriberecord or unsubscriberecord values, which it reads from the scope on first use, so
 * setScope must be called before the first check. The shrink policy is static and shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using de.selvovio.compatibility.collections;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;
using System.Xml;
using System.IO;

namespace de.selvovio.aurelio.core.connectivity.highlevel.directlink
{
    public class HighLevelProtocolDirectLink : HighLevelProtocol
    {
        
        /// <summary>
        /// Structural characters recognised by parse: quotes delimit strings, parentheses open and
        /// close lists, the comma separates items and the backslash escapes the next character.
        /// </summary>
        private static readonly char Quotes = '"';
        private static readonly char StartList = '(';
        private static readonly char StopList = ')';
        private static readonly char ListDelimiter = ',';
        private static readonly char Escape = '\\';
        /// <summary>
        /// Field key that FieldNameComparator sorts ahead of all others, compared
        /// case-insensitively.
        /// </summary>
        private const string identifier = "senderid";
        /// <summary>
        /// Read by getFilter, so it must be set before isRecordSupported runs for the first time.
        /// </summary>
        Scope scope;

        /// <summary>
        /// Stays null until the first isRecordSupported call and is never null afterwards; filter
        /// entries are stored in lower case.
        /// </summary>
        private ISetCollection<string> filterList;
        /// <summary>
        /// True means filterList names the only supported records; false means it names the
        /// excluded ones.
        /// </summary>
        private bool isWhiteListFilter;

        /// <summary>
        /// Non-null only between a begintransaction and an endtransaction record; while set,
        /// matchRecord collects records here instead of returning them.
        /// </summary>
        IList<Record> transactionRecords;

        /// <summary>
        /// When null, writeRecord skips list balancing and writes the fields map as it is.
        /// </summary>
        private MappingInformation mappingInformation = null;

        /// <summary>
        /// Format patterns handed to ValueDateTime, both when reading date fields in asValueString
        /// and when writing #-delimited strings in valueToString.
        /// </summary>
        private String dateTimeFormat = "CCYYMMDDhhmmss";
        private String dateFormat = "CCYYMMDD";

        class FieldNameComparator : IComparer<KeyValuePair<string, Value>>
        {
            /// <summary>
            /// Puts the senderid key (any letter case) before every other key and orders the rest
            /// by a culture-sensitive string comparison; for keys "zeta", "SenderId", "alpha" the
            /// result is SenderId, alpha, zeta.
            /// </summary>
            public int Compare(KeyValuePair<string, Value> o1, KeyValuePair<string, Value> o2)
            {
                bool senderOne = identifier.Equals(o1.Key, StringComparison.OrdinalIgnoreCase);
                bool senderTwo = identifier.Equals(o2.Key, StringComparison.OrdinalIgnoreCase);
                if (senderOne)
                {
                    if (senderTwo) return 0;
                }
                // Reached with senderOne true only when senderTwo is false, so the sender key
                // sorts first.
                if (senderOne) return -1;
                if (senderTwo) return 1;

                return o1.Key.CompareTo(o2.Key);
            }
        }

        #region HighLevelProtocol Members

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(HighLevelProtocolDirectLink));

        public void addTranslation(String fieldName, Translation t)
        {
            // Translations cannot be added; every call throws.
            throw new LocalizedRuntimeException("AU-HD-E001",
                                                "Adding translations to a HighLevelProtocolDirektLink is not supported.");
        }

        public IList<Record> getPollRecords()
        {
            // Returns null rather than an empty list, so callers must check for null.
            return null;
        }

        public Record getStartupRecord()
        {
            return null;
        }


        public bool isRecordOptional(Record record)
        {
            return isRecordOptional(record.getName());
        }

        public bool isRecordOptional(String recordName)
        {
            // Every record name counts as optional; the Record overload above delegates here.
            return true;
        }

        public bool isRecordPoll(Record record)
        {
            return isRecordPoll(record.getName());
        }

        public bool isRecordPoll(String recordName)
        {
            return false;
        }

        public bool isRecordRepeatPoll(Record record)
        {
            return isRecordRepeatPoll(record.getName());
        }

        public bool isRecordRepeatPoll(String recordName)
        {
            return false;
        }

        public bool isRecordStartUp(Record record)
        {
            return isRecordStartUp(record.getName());
        }

        public bool isRecordStartUp(String recordName)
        {
            return false;
        }

        /// <summary>
        /// Rejects names starting with "acceptaccept" before any filter is consulted; that check is
        /// case-sensitive, while filter matching uses the lowercased name. A filter ending in "*"
        /// matches by prefix, any other filter must match exactly. With the whitelist {"order*"},
        /// "OrderCreate" becomes "ordercreate", matches and returns true, while "Invoice" matches
        /// nothing and returns !true, which is false.
        /// </summary>
        public bool isRecordSupported(String recordName)
        {

            // Cannot test accept accept with existing recods!
            if (recordName.StartsWith("acceptaccept")) return false;



            // Filters are read once; later changes to the scope values do not affect this
            // instance.
            if (filterList == null)
            {
                initializeFilters();
            }
            // Lowercasing here pairs with the lowercased entries that addToFilter stores.
            recordName = recordName.ToLower();
            foreach (string filter in filterList)
            {
                if (filter.EndsWith("*"))
                {
                    if (recordName.StartsWith(filter.Substring(0, filter.Length - 1)))
                    {
                        return isWhiteListFilter;
                    }
                }
                else
                {
                    if (filter.Equals(recordName))
                    {
                        return isWhiteListFilter;
                    }
                }
            }
            // No filter matched: a whitelist rejects the name, a blacklist or an empty default set
            // accepts it.
            return !isWhiteListFilter;
        }

        /// <summary>
        /// subscriberecord takes precedence, so when both values are present, unsubscriberecord is
        /// ignored.
        /// </summary>
        private void initializeFilters()
        {
            
            if ((filterList = getFilter("subscriberecord")) != null)
            {
                isWhiteListFilter = true;
            } else
            if ((filterList = getFilter("unsubscriberecord")) != null)
            {
                isWhiteListFilter = false;
            }
            else
            {
                // No filter values are configured: the set is empty and isWhiteListFilter keeps
                // its default false, so every name except the acceptaccept ones is supported.
                filterList = new HashSetCollection<String>();
            }
        }

        /// <summary>
        /// Returns null only when the scope holds no value under the name. A value that yields no
        /// entries, such as ValueNull, still gives a non-null empty set; for subscriberecord that
        /// makes a whitelist with nothing in it, so every record is rejected.
        /// </summary>
        private ISetCollection<string> getFilter(string name)
        {
            Value value = scope.getValue(name, null);
            if (value == null)
            {
                return null;
            }

            ISetCollection<string> filter = new HashSetCollection<string>();
            addToFilter(filter, value);
            return filter;
        }

        /// <summary>
        /// Flattens nested lists recursively. Each string is run through parse like a record value,
        /// so the string (a,b) adds both "a" and "b", and the quoted string "Order*" adds order*.
        /// Values of any other type are skipped without a message.
        /// </summary>
        private void addToFilter(ISetCollection<string> filter, Value v)
        {
            if (v == null || v is ValueNull)
            {
                return;
            }

            if (v is ValueList)
            {
                ValueList values = (ValueList)v;
                foreach (ValueCollectionItem item in values)
                {
                    addToFilter(filter, item.getValue());
                }
            }
            else if (v is ValueString)
            {
                // parse may return a list when the string contains parentheses; that case falls
                // through to the recursive branch below.
                Value p = parse(((ValueString)v).getVal(), false);
                if (p is ValueString)
                {
                    filter.Add(((ValueString)p).getVal().ToLower());
                }
                else
                { // should not happen ... but just in case!
                    addToFilter(filter, p);
                }
            }
        }

        /// <summary>
        /// Parses the newline-separated buffer into the record's fields and name. Returns null on
        /// any malformed line, a missing or non-string name, or a bad command. Returns an empty
        /// Record while a transaction is being collected, and otherwise returns the same record
        /// instance.
        /// </summary>
        public Record matchRecord(Record record)
        {

            IDictionary<string, Value> result = new Dictionary<string, Value>();
            // The fields dictionary is attached before parsing, so it is filled in place, and a
            // record rejected part-way keeps the fields read up to that point.
            record.setFields(result);

            String[] pairsArray = record.getBuffer().Split('\n');

            foreach (String pair in pairsArray)
            {
                String trimmed = pair;
                // Stripping a trailing carriage return lets buffers with CRLF line endings parse
                // like LF ones.
                if (trimmed.EndsWith("\r"))
                {
                    trimmed = trimmed.Substring(0, trimmed.Length - 1);
                }
                if (trimmed.Length == 0)
                {
                    continue;
                }
                // The split limit of 2 keeps later equals signs inside the value: "a=b=c" gives
                // key "a" and value "b=c".
                String[] keyValue = trimmed.Split(new char[] { '=' }, 2);
                if (keyValue.Length == 2)
                {
                    // Keys are lowercased here, so lookups such as "command" and the filter names
                    // work regardless of the case the sender used; writeRecord keeps keys as they
                    // are stored.
                    String key = keyValue[0].ToLower();
                    String value = keyValue[1];

                    bool isDateTime = false;
                    // Any key ending in time, date or birth has its plain string values run
                    // through the date formats in asValueString.
                    if (key.EndsWith("time") || key.EndsWith("date") || key.EndsWith("birth"))
                    {
                        isDateTime = true;
                    }

                    Value parsedValue = parse(value, isDateTime);

                    // The recordtype line sets the record name and is not stored as a field; an
                    // empty value parses to ValueNull and a list parses to ValueList, and both are
                    // rejected.
                    if ("recordtype".Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        if (parsedValue is ValueString)
                        {
                            record.setName(((ValueString)parsedValue).getVal());
                        }
                        else
                        {
                            logger.Error(new LocalizedErrorMessage("AU-HD-E003",
                                                                   "Record name is invalid: {0}",
                                                                   value));
                            return null;
                        }
                    }
                    else
                    {
                        // Empty values are dropped, so "key=" leaves no entry, while "key=\"\""
                        // stores an empty string; a repeated key overwrites the earlier value.
                        if (!(parsedValue is ValueNull))
                        {
                            result[key] = parsedValue;
                        }
                    }
                }
                else
                {
                    // A non-empty line without "=" invalidates the whole record.
                    logger.Error(new LocalizedErrorMessage("AU-HD-E004", "Record is invalid: {0}", record.getBuffer()));
                    return null;
                }
            }
            if (record.getName() == null || record.getName().Equals(""))
            {
                logger.Error(new LocalizedErrorMessage("AU-HD-E005", "Record name is not set"));
                return null;
            }
            // A record of type "command" is renamed to the lowercased value of its command field;
            // that field remains in the fields map.
            if (record.getName().Equals("command", StringComparison.OrdinalIgnoreCase))
            {
                if (!record.getFields().ContainsKey("command"))
                {
                    logger.Error(new LocalizedErrorMessage("AU-HD-E009", "Command is not set"));
                    return null;
                }
                Value command;
                record.getFields().TryGetValue("command", out command);
                if (command is ValueString)
                {
                    record.setName(((ValueString) command).getVal().ToLower());
                }
                else
                {
                    logger.Error(new LocalizedErrorMessage("AU-HD-E010", "Command is not a string"));
                    return null;
                }
            }

            // Applied after the name is resolved and before transaction handling, using the static
            // policy shared by all instances.
            HighLevelUtils.shrinkListOfSameValues(result, shrinkPolicy);


            // begintransaction starts a new, empty collection, replacing any open one, and the
            // caller receives a blank Record instead of the marker.
            if (record.getName().Equals("begintransaction", StringComparison.OrdinalIgnoreCase))
            {
                transactionRecords = new List<Record>();
                return new Record();
            }
            else if (record.getName().Equals("endtransaction", StringComparison.OrdinalIgnoreCase))
            {
                // The collected records are merged into one record, which is returned in place of
                // the endtransaction marker, and collecting stops.
                record = Record.merge(transactionRecords);
                transactionRecords = null;
                return record;
            }

            // The begin and end checks come first, so the markers themselves are never added to
            // the collection.
            if (transactionRecords != null)
            {
                transactionRecords.Add(record);
                return new Record();
            }

            return record;
        }

        public void setScope(Scope scope)
        {
            this.scope = scope;
        }


        /// <summary>
        /// Balances only when mapping information has a send record for this name and that send
        /// record has a record object; otherwise, or if balancing throws, the input map is returned
        /// unchanged.
        /// </summary>
        private IDictionary<String, Value> balanceLists(String recordName, IDictionary<String, Value> fieldsMap)
        {
            if (mappingInformation != null)
            {
                MappingInformation.RecordInfo sendRecord;
                mappingInformation.getSendRecords().TryGetValue(recordName, out sendRecord);
                if (sendRecord != null)
                {
                    MappingInformation.RecordObject recObj = sendRecord.getRecordObject();
                    if (recObj != null)
                    {

                        try
                        {
                            printFieldsMap("before balancing:", fieldsMap);
                            BalancingMappingContext mappingContext = new BalancingMappingContext(recObj);
                            IDictionary<String, Value> balancedMap =
                                FieldsMapBalancer.balanceMap(fieldsMap, mappingContext.getCurrentObject(), mappingContext);

                            // Keys that the balancer did not produce are copied over from the
                            // input, so balancing never drops a field.
                            foreach (KeyValuePair<string, Value> item in fieldsMap)
                            {
                                if (!balancedMap.ContainsKey(item.Key))
                                {
                                    balancedMap[item.Key] = item.Value;
                                }
                            }

                            printFieldsMap("balanced map:", balancedMap);
                            return balancedMap;
                        }
                        catch (Exception e)
                        {
                            logger.Warn("Exception while balancing fieldsMap: " + e);
                        }
                    }
                }
            }
            return fieldsMap;
        }

        /// <summary>
        /// Dumps every entry only when debug logging is enabled, so the loop costs nothing
        /// otherwise.
        /// </summary>
        private void printFieldsMap(String prefix, IDictionary<String, Value> map)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(prefix);
                foreach (KeyValuePair<string, Value> e in map)
                {
                    logger.Debug(e.Key + " = " + e.Value);
                }
            }
        }


        /// <summary>
        /// Mapping context used while the balancer walks the record object tree. A stack of record
        /// objects tracks the current position; the root is pushed in the constructor and must stay
        /// at the bottom, because popCurrentObject peeks at the new top after each pop. The factory
        /// methods supply the entity placeholders that make up the balanced structure.
        /// </summary>
        class BalancingMappingContext : BasicMappingContext
        {
            Stack<PlaceHolder> placeHolders = new Stack<PlaceHolder>();
            Stack<MappingInformation.RecordObject> recordObjects =
                new Stack<MappingInformation.RecordObject>();

            MappingInformation.RecordObject currentObject;

            public BalancingMappingContext(MappingInformation.RecordObject recordObject)
            {
                currentObject = recordObject;
                recordObjects.Push(recordObject);
            }

            public override Scope getScope()
            {
                return null;
            }

            public MappingInformation.RecordObject getCurrentObject()
            {
                return currentObject;
            }

            public override void popPlaceHolder(PlaceHolder placeHolder)
            {
                // The argument is ignored; placeholders are removed strictly in last-in, first-out
                // order.
                placeHolders.Pop();
            }

            public override void pushPlaceHolder(PlaceHolder placeHolder)
            {
                placeHolders.Push(placeHolder);
            }

            /// <summary>
            /// Returns the field names of the current object's members, in member order.
            /// </summary>
            public override String[] getPropertyNames()
            {
                IList<MappingInformation.MemberObject> members = currentObject.getMembers();
                String[] names = new String[members.Count];
                int j = 0;
                foreach (MappingInformation.MemberObject m in members)
                {
                    names[j++] = m.getField();
                }
                return names;
            }

            /// <summary>
            /// Returns the property names of the current object's sub-objects.
            /// </summary>
            public override String[] getChildrenNames()
            {
                IList<MappingInformation.RecordObject> subObjs = currentObject.getSubObjects();
                String[] names = new String[subObjs.Count];
                int j = 0;
                foreach (MappingInformation.RecordObject m in subObjs)
                {
                    names[j++] = m.getPropertyName();
                }
                return names;
            }

            /// <summary>
            /// Descends into the sub-object whose property name equals child exactly. An unknown
            /// name throws; if that exception reaches balanceLists, it logs a warning and returns
            /// the unbalanced map.
            /// </summary>
            public override void pushCurrentObject(String child)
            {
                IList<MappingInformation.RecordObject> subObjs = currentObject.getSubObjects();
                foreach (MappingInformation.RecordObject m in subObjs)
                {
                    if (child.Equals(m.getPropertyName()))
                    {
                        recordObjects.Push(m);
                        currentObject = m;
                        return;
                    }
                }
                throw new Exception("Could not find child '" + child + "' in subobjects");
            }

            /// <summary>
            /// Must be paired with an earlier pushCurrentObject; popping the root leaves an empty
            /// stack for Peek.
            /// </summary>
            public override void popCurrentObject()
            {
                recordObjects.Pop();
                currentObject = recordObjects.Peek();
            }

            public override ListPlaceHolder newListPlaceHolder(PlaceHolder parent)
            {
                return new EntityListPlaceHolder(parent);
            }

            public override ObjectPlaceHolder newObjectPlaceHolder(PlaceHolder parent)
            {
                return new EntityPlaceHolder(parent);
            }

            /// <summary>
            /// Copies only the properties, each converted with ToString into a ValueString;
            /// children are not copied, and deepCopy is not consulted.
            /// </summary>
            public override ObjectPlaceHolder cloneObjectPlaceHolder(ObjectPlaceHolder placeHolder, Boolean deepCopy)
            {
                EntityPlaceHolder placeHolderImpl = (EntityPlaceHolder)placeHolder;
                EntityPlaceHolder clone = new EntityPlaceHolder(placeHolder.getParent());
                foreach (KeyValuePair<string, Object> e in placeHolderImpl.getProperties())
                {
                    clone.setProperty(e.Key, new ValueString(e.Value.ToString()));
                }

                return clone;
            }

            public override String[] ChildrenNames
            {
                get { return getChildrenNames(); }
            }

            public MappingInformation.RecordObject CurrentObject
            {
                get { return getCurrentObject(); }
            }

            public override String[] PropertyNames
            {
                get { return getPropertyNames(); }
            }

            public override Scope Scope
            {
                get { return getScope(); }
            }
        }

        /// <summary>
        /// Common base for entity placeholders: it holds the parent link, always reports itself as
        /// non-empty, and renders itself as an XML document with a root element for ToString. Its
        /// own getXmlElement adds nothing; subclasses override it.
        /// </summary>
        class BaseEntityPlaceHolder : PlaceHolder
        {
            PlaceHolder parent;

            public BaseEntityPlaceHolder(PlaceHolder parent)
            {
                this.parent = parent;
            }

            public virtual XmlElement getXmlElement(XmlElement parentElement, int index, int count)
            {
                return null;
            }

            public bool isEmpty()
            {
                return false;
            }

            public PlaceHolder getParent()
            {
                return parent;
            }

            public bool IsEmpty
            {
                get { return isEmpty(); }
            }

            public PlaceHolder Parent
            {
                get { return getParent(); }
            }

            public override String ToString()
            {
                XmlDocument xmlDocument = XmlTools.createDocument();
                XmlElement xmlElement = XmlTools.addElement(xmlDocument, "root");
                getXmlElement(xmlElement, 0, 1);
                return XmlTools.getDocumentAsString(xmlDocument);
            }
        }

        /// <summary>
        /// Static, so setShrinkPolicy changes the behaviour of matchRecord for every instance.
        /// </summary>
        private static ShrinkPolicy shrinkPolicy = new DefaultShrinkPolicy();

        /// <summary>
        /// Object placeholder that stores properties as strings and named child placeholders;
        /// createInstance returns the placeholder itself, so the balanced map is built from these
        /// objects.
        /// </summary>
        class EntityPlaceHolder : BaseEntityPlaceHolder, ObjectPlaceHolder
        {
            private readonly IDictionary<string, Object> properties = new Dictionary<string, Object>();

            public IDictionary<string, PlaceHolder> children = new LinkedHashMap<string, PlaceHolder>();

            public EntityPlaceHolder(PlaceHolder parent)
                : base(parent)
            { }

            public override String ToString()
            {
                XmlDocument xmlDocument = XmlTools.createDocument();
                XmlElement xmlElement = XmlTools.addElement(xmlDocument, "root");
                getXmlElement(xmlElement, 0, 1);
                return XmlTools.getDocumentAsString(xmlDocument);
            }

            /// <summary>
            /// Writes the properties as XML attributes and adds a pos attribute only when the
            /// element belongs to a list of more than one; the second of three gets pos="2/3".
            /// Children are rendered as single items with index 0 and count 1.
            /// </summary>
            public override XmlElement getXmlElement(XmlElement parentElement, int index, int count)
            {
                XmlElement xe = XmlTools.addElement(parentElement, "EntityPlaceHolder");
                foreach (KeyValuePair<string, Object> entry in properties)
                {
                    XmlTools.addAttribute(xe, entry.Key, entry.Value.ToString());
                }
                if (count > 1)
                {
                    XmlTools.addAttribute(xe, "pos", (index + 1).ToString() + "/" + count);
                }
                foreach (KeyValuePair<string, PlaceHolder> child in children)
                {
                    child.Value.getXmlElement(xe, 0, 1);
                }
                return xe;
            }

            /// <summary>
            /// String values are stored unwrapped; other non-null values are stored as their
            /// ToString text. A null or ValueNull argument leaves any existing entry unchanged.
            /// </summary>
            public void setProperty(String propertyName, Value v)
            {
                if (v is ValueString)
                {
                    properties[propertyName] = ((ValueString)v).getVal();
                }
                else if (v != null && !(v is ValueNull))
                {
                    properties[propertyName] = v.ToString();
                }
            }

            public void addChild(String childName, PlaceHolder childInstances)
            {
                // Adding the same name again replaces the earlier child.
                children[childName] = childInstances;
            }

            public IDictionary<string, PlaceHolder> getChildren()
            {
                return children;
            }

            public IDictionary<string, PlaceHolder> Children
            {
                get { return getChildren(); }
            }

            public Object createInstance(IDictionary<string, Object> childObjects, MappingContext mappingContext)
            {
                return this;
            }

            public int getMaxRepeatTo(PlaceHolder placeHolder, MappingContext mappingContext)
            {
                // Places no upper or lower limit on repetition; getMinRepeatTo below returns zero.
                return int.MaxValue;
            }

            public int getMinRepeatTo(PlaceHolder placeHolder, MappingContext mappingContext)
            {
                return 0;
            }

            public IDictionary<string, Object> getProperties()
            {
                return properties;
            }

            public IDictionary<string, Object> Properties
            {
                get { return getProperties(); }
            }
        }

        /// <summary>
        /// List placeholder holding its items in insertion order; when rendered as XML, each item
        /// receives its position and the list size.
        /// </summary>
        class EntityListPlaceHolder : BaseEntityPlaceHolder, ListPlaceHolder
        {

            IList<PlaceHolder> subObjects = new List<PlaceHolder>();

            public EntityListPlaceHolder(PlaceHolder parent)
                : base(parent)
            { }

            public override String ToString()
            {
                XmlDocument xmlDocument = XmlTools.createDocument();
                XmlElement xmlElement = XmlTools.addElement(xmlDocument, "root");
                getXmlElement(xmlElement, 0, 1);
                return XmlTools.getDocumentAsString(xmlDocument);
            }

            #region IEnumerable<PlaceHolder> Members

            public override XmlElement getXmlElement(XmlElement parentElement, int index, int count)
            {
                XmlElement xe = XmlTools.addElement(parentElement, "EntityListPlaceHolder");
                int pos = 0;
                foreach (PlaceHolder ph in subObjects)
                {
                    ph.getXmlElement(xe, pos++, subObjects.Count);
                }
                return xe;
            }

            public void add(PlaceHolder p)
            {
                subObjects.Add(p);
            }

            public IEnumerator<PlaceHolder> GetEnumerator()
            {
                return subObjects.GetEnumerator();
            }

            #endregion

            #region IListPlaceHolder Members


            public int getCount()
            {
                return subObjects.Count;
            }

            public int Count
            {
                get { return getCount(); }
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        public MappingInformation getMappingInformation()
        {
            return mappingInformation;
        }

        /// <summary>
        /// The new MappingInformation replaces the old one even when load throws; the exception is
        /// only logged.
        /// </summary>
        public void loadMappingInfomation(Stream inputStream)
        {
            MappingInformation mi = new MappingInformation();
            try
            {
                mi.load(inputStream);
            }
            catch (Exception e)
            {
                logger.Error(new LocalizedErrorMessage("AU-XS-E004", "Could not load directLink mapping: {0}", e));
            }
            this.mappingInformation = mi;
        }

        /// <summary>
        /// Builds a single record whose buffer starts with a recordType line taken from the record
        /// name, followed by one "name=value" line per field in comparator order. For name "order"
        /// with fields senderId "A" and qty "2", the buffer is recordType=order, senderId="A",
        /// qty="2", each followed by a line feed.
        /// </summary>
        public IList<Record> writeRecord(Record record)
        {
            IDictionary<String, Value> fieldsMap = record.getFields();

            fieldsMap = balanceLists(record.getName(), fieldsMap);

            // Order fields: SenderId, RecordType, all other fields in alphabetical order
            List<KeyValuePair<string, Value>> entryList = new List<KeyValuePair<string, Value>>(fieldsMap);
            entryList.Sort(new FieldNameComparator());

            StringBuilder sb1 = new StringBuilder();
            sb1.Append("recordType=").Append(record.getName()).Append(Chars.LF);
            foreach (KeyValuePair<string, Value> entry in entryList)
            {
                String fieldName = entry.Key;
                // A field named recordtype is skipped so the type is not written twice.
                if (fieldName.Equals("recordtype", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                Value val = entry.Value;
                sb1.Append(fieldName);
                sb1.Append("=");
                sb1.Append(valueToString(val));
                sb1.Append(Chars.LF);
            }

            Record directLinkRecord = new Record();
            // The returned record carries the original fields dictionary, not the balanced copy;
            // only the buffer reflects balancing.
            directLinkRecord.setFields(record.getFields());
            directLinkRecord.setName(record.getName());
            directLinkRecord.setBuffer(sb1.ToString());

            IList<Record> result = new List<Record>();
            result.Add(directLinkRecord);

            return result;
        }

        /// <summary>
        /// Collections become parenthesised, comma-joined lists of their recursively converted
        /// items, and an empty collection gives "()". ValueNull becomes an empty quoted string,
        /// which parse reads back as an empty string. Strings are quoted with escapes added. All
        /// other values are written with ToString and without quotes, so parse reads them back as
        /// strings.
        /// </summary>
        private String valueToString(Value val)
        {
            if (val is ValueCollection)
            {
                ValueCollection vc = (ValueCollection)val;
                StringBuilder sb = new StringBuilder("(");
                IEnumerator<ValueCollectionItem> iter = vc.GetEnumerator();
                if (iter.MoveNext())
                {
                    for (; ; )
                    {
                        sb.Append(valueToString(iter.Current.getValue()));
                        if (iter.MoveNext())
                        {
                            sb.Append(",");
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                sb.Append(")");
                return sb.ToString();
            }
            if (val is ValueNull)
            {
                return "\"\"";
            }
            if (val is ValueString)
            {
                String s = ((ValueString)val).getVal();
                // A #-delimited string that ValueDateTime accepts is rewritten in the long format
                // when a time is set and in the short format otherwise; if it does not parse, the
                // text is kept as it is.
                if (s.StartsWith("#") && s.EndsWith("#"))
                {
                    Value v = ValueDateTime.create(s, null);
                    if (v is ValueDateTime)
                    {
                        ValueDateTime vd = (ValueDateTime)v;
                        if (vd.isTimeSet())
                        {
                            s = ((ValueDateTime) v).ToString(dateTimeFormat);
                        }
                        else
                        {
                            s = ((ValueDateTime)v).ToString(dateFormat);
                        }
                    }
                }
                // Backslashes are doubled first, so the backslashes added for quotes and newlines
                // are not doubled again; parse reverses all three escapes.
                s = s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");
                return '\"' + s + '\"';
            }
            return val.ToString();
        }

        /// <summary>
        /// Character-level parser for a field value. It returns ValueNull for null or empty text,
        /// the outermost list when the text opens one, and otherwise a single ValueString. Quotes
        /// are dropped, but they keep commas and parentheses inside them literal. A backslash takes
        /// the next character literally, turning n into a newline. "(a,(b,c))" yields a list of "a"
        /// and a nested list of "b" and "c".
        /// </summary>
        private Value parse(String text, Boolean isDateTime)
        {
            if (text == null)
            {
                return new ValueNull();
            }
            if (text.Length == 0)
            {
                return new ValueNull();
            }


            // Holds the enclosing lists while nested lists are open, so a closing parenthesis can
            // return to the parent list.
            Stack<ValueList> parentLists = new Stack<ValueList>();
            // Last structural character seen; a comma or an opening parenthesis here signals an
            // empty item before the next delimiter. "(a,,b)" gives a, ValueNull, b, and "(,)"
            // gives two ValueNull items.
            char lastChar = ' ';
            Boolean inString = false;
            Boolean escapeCharDetected = false;
            StringBuilder currentStringBuilder = null;
            Value currentValue = null;
            Value resultValue = null;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                Boolean wasStringChar = true;

                if (!escapeCharDetected && c == Quotes)
                {
                    inString = !inString;
                    // Creating the builder when the string opens makes "" produce an empty
                    // ValueString rather than ValueNull.
                    if (inString && (currentStringBuilder == null))
                    {
                        currentStringBuilder = new StringBuilder();
                    }
                    wasStringChar = false;
                }

                // Handles the character after a backslash; an escaped quote skipped the toggle
                // above and is appended as a literal.
                if (escapeCharDetected)
                {
                    if (c == 'n') c = '\n';
                    escapeCharDetected = false;
                }
                else if (inString && c == Escape)
                {
                    escapeCharDetected = true;
                    wasStringChar = false;
                }
                else if (!inString)
                {
                    // Outside strings a backslash also escapes, so \( yields a literal parenthesis
                    // instead of opening a list.
                    if (c == Escape)
                    {
                        escapeCharDetected = true;
                        wasStringChar = false;
                    }
                    else if (c == StartList)
                    {
                        // A parenthesis after text has already been collected is literal: "ab(c"
                        // parses to the string "ab(c".
                        if (currentStringBuilder != null)
                        {
                            wasStringChar = true;
                        }
                        else
                        {
                            if (currentValue == null)
                            {
                                currentValue = new ValueList();
                                resultValue = currentValue;
                            }
                            else if (currentValue is ValueList)
                            {
                                ValueList newValueList = new ValueList();
                                ((ValueList)currentValue).add(newValueList, null);
                                parentLists.Push((ValueList) currentValue);
                                currentValue = newValueList;
                            }

                            wasStringChar = false;
                            lastChar = c;
                        }
                    }
                    else if (c == StopList)
                    {
                        if (!(currentValue is ValueList))
                        {
                            wasStringChar = true;
                        }
                        else if ((text.Length == i + 1) || text[i + 1] == ListDelimiter || text[i + 1] == StopList)
                        {
                            // Adds the pending item, or an empty item after a trailing comma; "()"
                            // adds nothing and stays an empty list.
                            if ((lastChar == ListDelimiter) || (currentStringBuilder != null))
                            {
                                addAndGetNewCurrent(asValueString(currentStringBuilder, isDateTime), currentValue);
                            }
                            lastChar = c;
                            currentStringBuilder = null;
                            // The outermost list is never popped and stays current, so text after
                            // it is appended to it.
                            if (parentLists.Count > 0)
                            {
                                currentValue = parentLists.Pop();
                            }
                            wasStringChar = false;
                        }
                        else
                        {
                            wasStringChar = true;
                        }

                    }
                    else if (c == ListDelimiter)
                    {
                        // Outside a list a comma is literal: "a,b" parses to the single string
                        // "a,b".
                        if (currentValue is ValueList)
                        {
                            if ((lastChar == ListDelimiter) || (lastChar == StartList) || (currentStringBuilder != null))
                            {
                                currentValue = addAndGetNewCurrent(asValueString(currentStringBuilder, isDateTime), currentValue);
                            }
                            currentStringBuilder = null;
                            wasStringChar = false;
                        }
                        else
                        {
                            wasStringChar = true;
                        }
                        lastChar = c;
                    }
                }

                if (wasStringChar)
                {
                    if (currentStringBuilder == null)
                    {
                        currentStringBuilder = new StringBuilder();
                    }

                    currentStringBuilder.Append(c);
                }
            }

            // Flushes text left after the last delimiter, or the whole text when no list was
            // opened; an unclosed "(a,b" still yields a list of "a" and "b".
            if (currentStringBuilder != null)
            {
                Value lastValue = asValueString(currentStringBuilder, isDateTime);
                currentValue = addAndGetNewCurrent(lastValue, currentValue);
            }

            if (resultValue == null)
            {
                resultValue = currentValue;
            }
            if (resultValue == null)
            {
                resultValue = new ValueNull();
            }
            return resultValue;
        }

        /// <summary>
        /// A null builder, meaning no characters between delimiters, gives ValueNull. For date
        /// fields the long format is tried before the short one, and on success the text is
        /// replaced by ValueDateTime's default string form; if neither format fits, the raw text is
        /// kept. The result is always a ValueString unless the builder is null.
        /// </summary>
        private Value asValueString(StringBuilder stringBuilder, Boolean isDateTime)
        {
            if (stringBuilder == null)
            {
                return new ValueNull();
            }
            String val = stringBuilder.ToString();
            if (isDateTime)
            { 
                Value dtVal = ValueDateTime.create(val, dateTimeFormat);
                if (dtVal is ValueDateTime)
                {
                    val = ((ValueDateTime)dtVal).ToString();
                }
                else
                {
                    dtVal = ValueDateTime.create(val, dateFormat);
                    if (dtVal is ValueDateTime)

                    {
                        val = ((ValueDateTime)dtVal).ToString();
                    }
                }
            }
            return new ValueString(val);
        }

        /// <summary>
        /// With no current value, the new value becomes the current one (the top-level scalar
        /// case); with a list, it is appended and the list stays current; any other current value
        /// throws.
        /// </summary>
        private static Value addAndGetNewCurrent(Value newValue, Value currentValue)
        {
            if (currentValue == null)
            {
                return newValue;
            }
            if (currentValue is ValueList)
            {
                ((ValueList)currentValue).add(newValue, null);
                return currentValue;
            }
            throw new LocalizedRuntimeException("AU-HD-E006", "Internal error parsing record");
        }

        public static ShrinkPolicy getShrinkPolicy()
        {
            return shrinkPolicy;
        }

        /// <summary>
        /// Replaces the static policy used by every instance.
        /// </summary>
        public static void setShrinkPolicy(ShrinkPolicy shrinkPolicy)
        {
            HighLevelProtocolDirectLink.shrinkPolicy = shrinkPolicy;
        }

        #endregion

        #region Properties

        public MappingInformation MappingInformation
        {
            get { return getMappingInformation(); }
            set { this.setMappingInformation(value); }
        }

        #endregion

        public IList<Record> PollRecords
        {
            get { return getPollRecords(); }
        }

        public Record StartupRecord
        {
            get { return getStartupRecord(); }
        }

        /// <summary>
        /// Write-only; it delegates to setScope, which must run before filters are first read.
        /// </summary>
        public Scope Scope
        {
            set { this.setScope(value); }
        }

        /// <summary>
        /// Passing null turns off list balancing in writeRecord.
        /// </summary>
        public void setMappingInformation(MappingInformation mappingInformation)
        {
            this.mappingInformation = mappingInformation;
        }
    }
}
