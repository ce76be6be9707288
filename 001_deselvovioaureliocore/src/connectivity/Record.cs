using System;
using System.Collections.Generic;
using System.Linq;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.connectivity
{
    /// <summary>
    /// The Record class represents a record in the Aurelio system. The record is
    /// the basic unit of communication and it is composed of a record name (<code>name</code>),
    /// a record buffer (<code>buffer</code>) and
    /// a hashmap of fields. The hashmap is used for script processing and its values can be shared by several
    /// records as they are contained by reference.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// Constant used to determine if a record is an accept.
        /// </summary>
        public const string PREFIX_ACCEPT = "accept";

        /// <summary>
        /// Constant used to determine if a record is an answer.
        /// </summary>
        public const string PREFIX_ANSWER = "answer";

        /// <summary>
        /// Constant used to determine if a record is an empty.
        /// </summary>
        public const string PREFIX_EMPTY = "empty";

        /// <summary>
        /// Constant used to determine if a record is a query.
        /// </summary>
        public const string PREFIX_QUERY = "query";
	
        /// <summary>
	    /// Constant used to identify a record that starts a batch of records. Records of this
	    /// type are automatically created during processing by connections that support batching.
	    /// All batches are ended in a timely manner by records of type <code><em>PREFIX_END_BATCH</em></code>
	    /// </summary>
        public const string PREFIX_BEGIN_BATCH = "beginbatch";
	
        /// <summary>
        /// Constant used to identify a record that ends a batch of records. Records of this
        /// type are automatically created during processing by connections that support batching.
        /// This type of record is always created explicitely by a connection before it closes the record
        /// writer/output steam.
        /// </summary>
        public const string PREFIX_END_BATCH = "endbatch";

        /// <summary>
        /// Shared by all records and only advanced under the lock in incrementRecordCounter, so
        /// every record gets a distinct ID in creation order.
        /// </summary>
        private static long recordCounter = 0;
        //Well known prefixes used when matching for base record names
        private static readonly string[] prefixes = { PREFIX_ACCEPT, PREFIX_ANSWER, PREFIX_EMPTY, PREFIX_QUERY, PREFIX_BEGIN_BATCH, PREFIX_END_BATCH };

        // This variable generates a unique id for each record. This uid can be used for tracking down the 
        // record if the priority are not unique.
        private long recordID = incrementRecordCounter();

        private static long incrementRecordCounter()
        {
            // Locking the Type object serializes the post-increment so two threads never receive
            // the same ID.
            lock (typeof(Record))
            {
                return recordCounter++;
            }
        }

        private string name;
        private string key;
        private IDictionary<string, Value> fields;
        private string buffer;
        private int priority;
        private long time;
        private Record replyToRecord;
        private RecordBatch recordBatch;
        private BaseConnection sourceConnection;

        public Record()
        {
            priority = 0;
            // Time is wall-clock milliseconds since 0001-01-01 UTC, not Unix time; for example
            // 637,000,000,000,000,000 ticks gives 63,700,000,000,000 ms.
            time = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Create a new record by providing the record name.
        /// </summary>
        /// <param name="recordName">the record name</param>
        public Record(string recordName)
            : this()
        {
            // The constructor keeps the name as given, while setName lowercases it, so prefix
            // checks can differ between the two paths.
            name = recordName;
        }

        /// <summary>
        /// Return the name of the record.
        /// </summary>
        /// <returns>the name of the record</returns>
        public string getName()
        {
            return name;
        }

        /// <summary>
        /// Set the record name to the given value.
        /// </summary>
        /// <param name="name">the new record name to set</param>
        public void setName(string name)
        {
            // Throws on a null name; the lowercasing makes the lowercase prefix checks match names
            // set through here.
            this.name = name.ToLower();
        }

        public IDictionary<string, Value> getFields()
        {
            // Null until set by setFields, merge or the copy constructor; the no-argument
            // constructors leave it unset.
            return fields;
        }

        public void setFields(IDictionary<string, Value> fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// Return the octet version of the record. This property will be used by connections that will
        /// only directly work with octet records (TCP/UDP/IRC etc). the connections that work with
        /// structured records (JDBC/JDOM) instead will use the hashmap data instead (located in
        /// the fields property (readable by compiled and interpreted wizards and acts))
        /// </summary>
        /// <returns>the buffer for the record</returns>
        public string getBuffer()
        {
            return buffer;
        }

        /// <summary>
        /// Change the value of the buffer property. The buffer property describes the octet
        /// version of the record. This property will be used by connections that only directly work with
        /// octet records (TCP/UDP/IRC etc).
        /// </summary>
        /// <param name="buffer">the new value for the buffer property</param>
        public void setBuffer(string buffer)
        {
            this.buffer = buffer;
        }

        public int getPriority()
        {
            return priority;
        }

        /// <summary>
        /// Set the priority level for this record.
        /// </summary>
        /// <param name="priority">the new priority level</param>
        public void setPriority(int priority)
        {
            this.priority = priority;
        }

        public long getTime()
        {
            return time;
        }

        public void setTime(long time)
        {
            this.time = time;
        }
    
        public string getKey()
        {
            return key;
        }
    
        public void setKey(string key)
        {
            this.key = key;
        }
    
        /// <summary>
        /// Get the underlying record for a query so that the connection can instruct the receiver
        /// to terminate the correct transaction if a reply record is no longer needed.
        /// </summary>
        /// <returns>the record replied by the source of the query</returns>
        public Record getReplyToRecord()
        {
	        return replyToRecord;
        }
	
        /// <summary>
        /// Set the reply relationship of this record to another record. This is used to 
        /// be able to identify the correct transaction from an external system that sends
        /// a reply and it should be aborted by the receiving connection.
        /// </summary>
        /// <param name="replyToRecord">the reply relationship of this record</param>
        public void setReplyToRecord(Record replyToRecord)
        {
    	    this.replyToRecord = replyToRecord;
        }

        /// <summary>
        /// Generates a unique id when the elemental variable is created
        /// </summary>
        /// <returns>a unique id</returns>
        public long getRecordID()
        {
            return recordID;
        }

        /// <summary>
        /// Strip off any matching prefix to the record name and return the base part.
        /// If the prefix is one of the known prefixes: PREFIX_ANSWER, PREFIX_ACCEPT, PREFIX_EMPTY, PREFIX_QUERY,
        /// PREFIX_BEGIN_BATCH, PREFIX_END_BATCH the base name is returned.
        /// </summary>
        /// <returns>the basename if one of the known prefixes is found, the basename in its entirety otherwise.</returns>
	    public string getBaseName()
        {	
    	    // The first prefix that matches wins, so the order of the array matters; "acceptorder"
    	    // gives "order".
    	    foreach (string prefix in prefixes) {
    		    // Throws if the name is null.
    		    if (name.StartsWith(prefix)) {
    			    return name.Substring(prefix.Length);
    		    }
    	    }
    	    return name;
        }
	
        /// <summary>
        /// append the PREFIX_ACCEPT tag to the record name and return the complete record id
        /// </summary>
        /// <returns>the name of the record preceded by the PREFIX_ACCEPT tag</returns>
        public String getAcceptName() 
        {
            // The prefix is added even if the name already starts with one, so "acceptx" becomes
            // "acceptacceptx".
            return PREFIX_ACCEPT + name;
        }

        /// <summary>
        /// Return if the record is a query. This can be return a true/false right from the record
        /// header. No need to evaluate other states. If query is true, then the record is a query.
        /// </summary>
        /// <returns></returns>
        public bool isQuery()
        {
    	    // The match is case-sensitive, so a name passed in uppercase through the constructor
    	    // is not recognized as a query.
    	    return name.StartsWith(PREFIX_QUERY);
        }

        /// <summary>
        /// Return if the record is an accept. This can be return a true/false right from the record
        /// header. No need to evaluate other states. If accept is true, then the record is a accept.
        /// </summary>
        /// <returns></returns>
        public bool isAccept()
        {
	        return name.StartsWith(PREFIX_ACCEPT);
        }

        /// <summary>
        /// Return if the record is an empty. This can be return a true/false right from the record
        /// header. No need to evaluate other states. If empty is true, then the record is an empty.
        /// </summary>
        /// <returns></returns>
        public bool isEmpty()
        {
            return name.StartsWith(PREFIX_EMPTY);
        }
	

        public bool isBeginBatch()
        {
            return name.StartsWith(PREFIX_BEGIN_BATCH);
        }

        public bool isEndBatch()
        {
	        return name.StartsWith(PREFIX_END_BATCH);
        }

        /// <summary>
	    /// Copy constructor for a the Record.
	    /// </summary>
	    /// <param name="fromRecord">the record object to clone</param>
        public Record(Record fromRecord) 
        {
            // The copy gets a new timestamp and a new record ID; recordBatch is not copied and
            // starts as null.
            time = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

    	    priority = fromRecord.getPriority();
    	    name = fromRecord.getName();
    	    buffer = fromRecord.getBuffer();
    	    replyToRecord = fromRecord.getReplyToRecord();
    	    key = fromRecord.getKey();
    	    sourceConnection = fromRecord.getSourceConnection();
    	    // A new dictionary is created, but the Value objects are shared with the source, so
    	    // changing a value object shows up in both records while adding or removing keys does
    	    // not.
    	    fields = new Dictionary<string, Value>();
    	    // Don't clone the contents of the fields. This way the content is contained by reference which
    	    // transport a common hashmap for a series of records. the records can then be handled in a 
    	    // batched wizard and a common hashmap (container/collection as such). This means that a series of
    	    // records will use a common context in which each record is the atom of the the atomic unit
    	    // but the loop (array/hashmap/list) is the scope (or the context if you will)
    	    foreach (KeyValuePair<string, Value> e in fromRecord.getFields() ?? new Dictionary<string, Value>()) {
    		    fields[e.Key] = e.Value;
    	    }
	    }

        /// <summary>
        /// The first non-null name and key win, the highest priority wins, and each field becomes a
        /// ValueList with one entry per input record in input order. For two records where only the
        /// second has field f, f becomes [ValueNull, value].
        /// </summary>
        public static Record merge(IList<Record> records)
        {
            Record mergedRecord = new Record();
            mergedRecord.setFields(new Dictionary<string, Value>());
            foreach (Record record in records)
            {
                if (mergedRecord.getName() == null)
                {
                    // setName lowercases, so the merged name is always lowercase even when the
                    // source names are not.
                    mergedRecord.setName(record.getName());
                }
                if (mergedRecord.getKey() == null)
                {
                    mergedRecord.setKey(record.getKey());
                }
                // The merged priority starts at 0, so with only negative priorities in the input
                // it stays 0.
                if (mergedRecord.getPriority() < record.getPriority())
                {
                    mergedRecord.setPriority(record.getPriority());
                }
                foreach (KeyValuePair<string, Value> e in record.getFields())
                {
                    // Each key is built only once, from a scan over all records, so later records
                    // cannot overwrite it.
                    if (!mergedRecord.getFields().ContainsKey(e.Key))
                    {
                        ValueList valueList = new ValueList();
                        // Every record gets a slot in the list, so the position of an entry
                        // matches the record's index in the input list.
                        foreach (Record rec in records)
                        {
                            Value value;

                            // Throws if any record has no fields dictionary.
                            rec.getFields().TryGetValue(e.Key, out value);
                            if (value == null)
                            {
                                value = new ValueNull();
                            }
                            valueList.add(value, null);
                        }
                        mergedRecord.getFields()[e.Key] = valueList;
                    }
                }
            }
    	    // An empty list gives a record with a null name, a null key, priority 0 and empty
    	    // fields.
    	    return mergedRecord;
        }

        /// <summary>
        /// This compare method sorts the records based on their priority fields. The higher priority
        /// records are placed first in the queue
        /// </summary>
        [Serializable]
        public class PriorityComparator : IComparer<Record>
        {
            private const long serialVersionUID = 1L;

            public int Compare(Record r1, Record r2)
            {
                // Higher priority sorts first; the subtraction can overflow for priorities near
                // the int limits and reverse the order.
                int diff = r2.getPriority() - r1.getPriority();
                if (diff == 0)
                {
                    // When priorities are equal, the older record (lower ID) comes first; the cast
                    // truncates, so IDs more than int range apart can compare the wrong way.
                    diff = (int)(r1.getRecordID() - r2.getRecordID());
                }
                return diff;
            }
        }

        public RecordBatch getRecordBatch()
        {
            return recordBatch;
        }

        public void setRecordBatch(RecordBatch recordBatch)
        {
            this.recordBatch = recordBatch;
        }

        public BaseConnection getSourceConnection()
        {
            return sourceConnection;
        }
    
        public void setSourceConnection(BaseConnection connection)
        {
            sourceConnection = connection;
        }

        public string AcceptName
        {
            get { return getAcceptName(); }
        }

        public string BaseName
        {
            get { return getBaseName(); }
        }

        public string Buffer
        {
            get { return getBuffer(); }
            set { setBuffer(value); }
        }

        public IDictionary<string, Value> Fields
        {
            get { return getFields(); }
            set { setFields(value); }
        }

        public bool IsAccept
        {
            get { return isAccept(); }
        }

        public bool IsBeginBatch
        {
            get { return isBeginBatch(); }
        }

        public bool IsEmpty
        {
            get { return isEmpty(); }
        }

        public bool IsEndBatch
        {
            get { return isEndBatch(); }
        }

        public bool IsQuery
        {
            get { return isQuery(); }
        }

        public string Key
        {
            get { return getKey(); }
            set { setKey(value); }
        }

        public string Name
        {
            get { return getName(); }
            set { setName(value); }
        }

        public int Priority
        {
            get { return getPriority(); }
            set { setPriority(value); }
        }

        public RecordBatch RecordBatch
        {
            get { return getRecordBatch(); }
            set { setRecordBatch(value); }
        }

        public long RecordID
        {
            get { return getRecordID(); }
        }

        public Record ReplyToRecord
        {
            get { return getReplyToRecord(); }
            set { setReplyToRecord(value); }
        }

        public BaseConnection SourceConnection
        {
            get { return getSourceConnection(); }
            set { setSourceConnection(value); }
        }

        public long Time
        {
            get { return getTime(); }
            set { setTime(value); }
        }
    }
}
