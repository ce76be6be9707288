/*
 * Top-level MessagePart that stores a priority and four flags (poll, repeat poll, startup,
 * optional) given at construction; each has a getter and a matching read-only property.
 */
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;

namespace de.selvovio.aurelio.core.connectivity.highlevel.freeform
{
	public class Message : MessagePart
	{
		private bool poll;
		private bool repeatPoll;
		private bool startup;
		private int priority;
		private bool optional;


		/// <summary>
		/// Passes null as the second base argument, then marks itself as top level and sets both
		/// ignore flags on itself before it stores the flag values.
		/// </summary>
		public Message(string messageName, bool poll, bool startup, HighLevelProtocolFreeForm high, int priority, bool optional, bool repeatPoll) : base (messageName, null, high)
		{
			this.isTopLevel = true;
			this.setIgnoreRecv(true);
			this.setIgnoreSend(true);
			this.poll = poll;
			this.repeatPoll = repeatPoll;
			this.startup = startup;
			this.priority = priority;
			this.optional = optional;
		}

		public int getPriority()
		{
			return priority;
		}
		
		public bool isPoll()
		{
			return poll;
		}

		public bool isRepeatPoll()
		{
			return repeatPoll;
		}

		public bool isStartup()
		{
			return startup;
		}

		public bool isOptional()
		{
			return optional;
		}

		public bool IsOptional
		{
			get { return isOptional();}
		}

		public bool IsPoll
		{
			get { return isPoll();}
		}

		public bool IsRepeatPoll
		{
			get { return isRepeatPoll();}
		}

		public bool IsStartup
		{
			get { return isStartup();}
		}

		public int Priority
		{
			get { return getPriority();}
		}
	}
}
