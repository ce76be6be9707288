/*
 * Holds the state used while writing: outline counters, the current repeat index and repeat count,
 * the current outline level and a stack of message parts. Callers push a MessagePart before
 * working on it and pop it afterwards. ResultItem.getValue reads the top of the stack and the
 * outline number at the current level.
 */
using System;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.script;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
	public class WriteContext : Context
	{
		/// <summary>
		/// One counter per outline level, index 0 being the top level; the list grows on demand.
		/// </summary>
		private IList<int> outlinenumbers = new List<int>();
		private int nCurrentRepeat = 1;
        private int nCurrentRepeatCount = 1;
		private int nCurrentOutlineLevel;

		private Stack<MessagePart> messageParts = new Stack<MessagePart>();

		/// <summary>
		/// Returns -1 for a level that was never reached.
		/// </summary>
		public int getOutlineNumber(int idx)
		{
			if (outlinenumbers.Count <= idx)
			{
				return -1;
			}
			return outlinenumbers[idx];
		}

		/// <summary>
		/// Pads missing levels with 0, adds one at idx and resets every deeper level to 0. Example:
		/// [2,3,1] with idx 1 becomes [2,4,0], and [2] with idx 2 becomes [2,0,1].
		/// </summary>
		public void incrementOutLineLevel(int idx)
		{
			while (outlinenumbers.Count <= idx)
			{
				outlinenumbers.Add(0);
			}
			int val = outlinenumbers[idx];
			outlinenumbers[idx] = val + 1;
			for (int i = idx + 1; i < outlinenumbers.Count; i++)
			{
				outlinenumbers[i] = 0;
			}
		}

		public int getNCurrentRepeat()
		{
			return this.nCurrentRepeat;
		}

		public void setNCurrentRepeat(int currentRepeat)
		{
			this.nCurrentRepeat = currentRepeat;
		}

		public int getNCurrentRepeatCount()
		{
			return this.nCurrentRepeatCount;
		}

		public void setNCurrentRepeatCount(int currentRepeatCount)
		{
			this.nCurrentRepeatCount = currentRepeatCount;
		}

		public int getNCurrentOutlineLevel()
		{
			return this.nCurrentOutlineLevel;
		}

		public void setNCurrentOutlineLevel(int currentOutlineLevel)
		{
			this.nCurrentOutlineLevel = currentOutlineLevel;
		}

		/// <summary>
		/// Returns null when nothing has been pushed.
		/// </summary>
		public MessagePart getCurrentMessagePart()
		{
			if (messageParts.Count == 0)
			{
				return null;
			}
			return messageParts.Peek();
		}

		public void pushMessagePart(MessagePart messagePart)
		{
			messageParts.Push(messagePart);
		}

		/// <summary>
		/// Must match an earlier push; Stack.Pop throws InvalidOperationException when the stack is
		/// empty.
		/// </summary>
		public void popMessagePart()
		{
			messageParts.Pop();
		}

		public MessagePart CurrentMessagePart
		{
			get { return getCurrentMessagePart();}
		}

		public int NCurrentOutlineLevel
		{
			get { return getNCurrentOutlineLevel();}
			set { setNCurrentOutlineLevel(value);}
		}

		public int NCurrentRepeat
		{
			get { return getNCurrentRepeat();}
			set { setNCurrentRepeat(value);}
		}

		public int NCurrentRepeatCount
		{
			get { return getNCurrentRepeatCount();}
			set { setNCurrentRepeatCount(value);}
		}
	}
}
