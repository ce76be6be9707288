/*
 * Base for prioritized messages. Each instance takes the next value from a process-wide counter as
 * its ID when constructed. PriorityComparator orders messages by priority, highest first, and
 * among equal priorities by ID, so earlier messages come first.
 */
namespace de.selvovio.aurelio.core.util
{
	using System;
	using System.Collections.Generic;
	
	/// <summary> Message
	/// </summary>
	public class Message
	{
		public static readonly int PRIORITY_HIGHEST = System.Int32.MaxValue;
		
		private static long messageCounter = 0L;

		/// <summary>
		/// The lock on the type keeps IDs distinct across threads; the first message gets 0.
		/// </summary>
		private static long incrementMessageCounter()
		{
            lock (typeof(Message))
            {
                return messageCounter++;
            }
		}
		
		private long messageID = incrementMessageCounter();
		private int priority;
		
		public Message(int priority)
		{
			this.priority = priority;
		}
		
		public int getPriority()
		{
			return priority;
		}
		
		public void  setPriority(int priority)
		{
			this.priority = priority;
		}
		
		public long getMessageID()
		{
			return messageID;
		}
		
		////////
		#region PriorityComparator

		[Serializable]
        public class PriorityComparator : IComparer<Message>
		{
			private const long serialVersionUID = 1L;
			
			public int Compare(Message m1, Message m2)
			{
				// A negative result sorts m1 first. If m1 has priority 10 and m2 has 5, then 5 -
				// 10 = -5 and m1 comes first.
				int diff = m2.getPriority() - m1.getPriority();
				if (diff == 0)
				{
					diff = (int) (m1.getMessageID() - m2.getMessageID());
				}
				return diff;
			}
		}

        #endregion
        ////////

        public long MessageID { get { return getMessageID(); } }
        public int Priority { get { return getPriority(); } set { setPriority(value); } }
			
    }
}
