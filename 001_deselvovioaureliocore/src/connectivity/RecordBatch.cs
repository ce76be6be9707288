/*
 * Groups Records into an ordered batch with its own sequential ID and a cursor over the records.
 * The batch priority is raised to the highest priority of any record added. Adding a record also
 * links it back to the batch, which lets the static helpers find a record's batch, tell whether
 * the record is last in it, and return the record the batch was created from. PriorityComparator
 * sorts batches by priority, highest first, and then by ID, oldest first.
 */
namespace de.selvovio.aurelio.core.connectivity
{
	using System;
	using System.Collections.Generic;
	using Comparator = System.Collections.Generic.IComparer<de.selvovio.aurelio.core.connectivity.RecordBatch>;

	/// <summary> RecordBatch
	/// </summary>
	public class RecordBatch
	{
		/// <summary>
		/// Shared by all instances and incremented under a lock on the type, so batches built on
		/// different threads still get distinct IDs; the first batch gets 0.
		/// </summary>
		private static long recordBatchCounter;

        public RecordBatch(Record record)
		{
			addRecord(record);
		}
		
		
		public RecordBatch(ICollection<Record> batchRecords)
		{
			foreach (Record record in batchRecords)
			{
				addRecord(record);
			}
		}
		
		private static long incrementRecordBatchCounter()
		{
            lock (typeof(RecordBatch))
            {
                return recordBatchCounter++;
            }
		}


		// Setter list in a way, that we have a immediate access on the current record
		private readonly long recordBatchID = incrementRecordBatchCounter();
		private readonly IList<Record> records = new List<Record>();
		private Record createdFrom;
		private int priority;
		/// <summary>
		/// Starts at 0, so getCurrentRecord returns the first record right after construction.
		/// </summary>
		private int currentRecordIndex;
		
		public Record getCreatedFrom()
		{
			return createdFrom;
		}
		
		public void  setCreatedFrom(Record createdFrom)
		{
			this.createdFrom = createdFrom;
		}
		
		/// <summary>
		/// Advances first and then checks. With two records, the first call moves to index 1 and
		/// returns true; the second moves to 2 and returns false. Later calls keep increasing the
		/// index and keep returning false.
		/// </summary>
		public bool goToNextRecord()
		{
            currentRecordIndex++;
			return (getCurrentRecord() != null);
		}
		
		public Record getCurrentRecord()
		{
            return safeGetRecord(currentRecordIndex);
		}
		
        /// <summary>
        /// Returns null instead of throwing for any index outside 0..Count-1; this null is how the
        /// cursor signals its end.
        /// </summary>
        private Record safeGetRecord(int index)
        {
            if (index >= 0 && index < records.Count)
                return records[index];
            return null;
        }

		public int getPriority()
		{
			return priority;
		}
		
		public void  setPriority(int priority)
		{
			this.priority = priority;
		}

		/// <summary>
		/// Sets the record's back-reference before inserting it. The batch priority only ever
		/// rises, so inserting a lower-priority record leaves it unchanged.
		/// </summary>
		public void insertRecord(int index, Record record)
		{
			record.setRecordBatch(this);
			records.Insert(index, record);
			if (record.getPriority() > priority)
			{
				priority = record.getPriority();
			}
		}

		public void addRecord(Record record)
		{
			insertRecord(records.Count, record);
			if (record.getPriority() > priority)
			{
				priority = record.getPriority();
			}
		}
		
		////////
		#region PriorityComparator

		[Serializable]
        public class PriorityComparator : Comparator
		{
			private const long serialVersionUID = 1L;
			
			/// <summary>
			/// A negative result sorts r1 first. Priorities 3 (r1) and 7 (r2) give 7 - 3 = 4, so
			/// r2, the higher one, comes first. On equal priority the smaller, earlier ID wins.
			/// </summary>
			public int Compare(RecordBatch r1, RecordBatch r2)
			{
				int diff = r2.getPriority() - r1.getPriority();
				if (diff == 0)
				{
					diff = (int) (r1.getRecordBatchID() - r2.getRecordBatchID());
				}
				return diff;
			}
		}

        #endregion
        ////////

		public long getRecordBatchID()
		{
			return recordBatchID;
		}

        private Record getLastInBatch()
        {
            // Assumes the batch holds at least one record.
            return records[records.Count - 1];
        }

        /// <summary>
        /// A record without a batch counts as last, so a lone record behaves like a batch of one.
        /// The comparison is by reference.
        /// </summary>
        public static bool isLastInBatch(Record record)
        {
            RecordBatch recordBatch = record.getRecordBatch();
            return recordBatch == null || record == recordBatch.getLastInBatch();
        }

        public static Record getCreatedFrom(Record record)
        {
            // Gives null when the record belongs to no batch.
            RecordBatch recordBatch = record.getRecordBatch();
            if (recordBatch != null)
            {
                return recordBatch.getCreatedFrom();
            }
            return null;
        }

        public Record CreatedFrom { get { return getCreatedFrom(); } set { setCreatedFrom(value); } }
        public Record CurrentRecord { get { return getCurrentRecord(); } }
        public int Priority { get { return getPriority(); } set { setPriority(value); } }
        public long RecordBatchID { get { return getRecordBatchID(); } }
    }
}
