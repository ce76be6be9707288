/*
 * Merges consecutive InlineLogMessage events into one event before passing them to the wrapped
 * log4net appenders, and passes all other events through unchanged. Append holds at most one
 * pending inline event; later inline messages of the same category are added to it while they fall
 * inside the maxInlineDuration window. The pending event is sent on by flush, which runs when an
 * event does not match, when a non-inline event arrives, on close, or from the shared purge
 * thread. Every instance registers with that single purge thread in its constructor and
 * unregisters in OnClose.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using log4net.Appender;
using log4net.Core;
using de.selvovio.aurelio.core.util;
using de.selvovio.compatibility.collections;

using Thread = System.Threading.Thread;
namespace de.selvovio.aurelio.core.logging
{
public class CombineEventAppender :	AppenderSkeleton, IAppenderAttachable
{
    /// <summary>
    /// Static, so setting it through any instance changes the merge window for all instances; the
    /// value is in milliseconds.
    /// </summary>
    private static volatile int maxInlineDuration = 1000;

    /// <summary>
    /// Null when nothing is pending; otherwise the merged event not yet handed to the wrapped
    /// appenders.
    /// </summary>
    private LoggingEvent lastInlineEvent;
    private readonly AppenderCollection wrappedAppenders = new AppenderCollection();

    public CombineEventAppender()
    {
        // Starts the shared purge thread if none is running yet.
        PurgeThread.getCurrent().addCombineEventAppender(this);
    }

    protected override void Append(LoggingEvent _event_)
    {
        if (_event_.MessageObject is InlineLogMessage)
        {
            InlineLogMessage inline = (InlineLogMessage) _event_.MessageObject;
            if (lastInlineEvent != null)
            {
                // With the 1000 ms default, a message of the same category arriving 400 ms after
                // the pending event was created is merged, while one arriving 1200 ms after it
                // flushes the pending event and starts a new one.
                if (shouldAppend(_event_, lastInlineEvent))
                {
                    InlineLogMessage li = (InlineLogMessage) lastInlineEvent.MessageObject;
                    li.appendMessage(inline.getMessage());
                    return;
                }
                else
                {
                    flush();
                }
            }
            LoggingEventData eventData = _event_.GetLoggingEventData();
            // The pending event carries InlineLogMessage.duplicate(inline) rather than inline
            // itself, and later messages are appended onto that held object; its timestamp is
            // taken when this event is created, so the merge window starts here.
            lastInlineEvent = new LoggingEvent(null, _event_.Repository, eventData.LoggerName, eventData.Level,
                                               (Object) InlineLogMessage.duplicate(inline), null);
            // The constructor does not take properties, so each one is copied by key.
            foreach (string key in eventData.Properties.GetKeys())
            {
                lastInlineEvent.Properties[key] = eventData.Properties[key];
            }
        }
        else
        {
            // Sending the pending event first keeps the output in arrival order.
            flush();
            foreach (IAppender appender in wrappedAppenders)
            {
                appender.DoAppend(_event_);
            }
        }
    }

    public void flush()
    {
        if (lastInlineEvent == null)
        {
            return;
        }

        foreach (IAppender appender in wrappedAppenders)
        {
            appender.DoAppend(lastInlineEvent);
        }
        // Cleared only after every wrapped appender got the event, so a throwing appender leaves
        // it pending.
        lastInlineEvent = null;
    }

    public void flushIfExpired()
    {
        if (lastInlineEvent == null)
        {
            return;
        }
        DateTime t = DateTime.Now;
        if (isExpired(t, lastInlineEvent.TimeStamp))
        {
            flush();
        }
    }

    protected virtual bool isExpired(DateTime time1, DateTime time2)
    {
        // The absolute value makes the result the same whatever order the times are passed in; the
        // difference is compared inclusively, so exactly 1000 ms counts as expired.
        return Math.Abs((time2 - time1).TotalMilliseconds) >= maxInlineDuration;
    }

    private bool shouldAppend(LoggingEvent event1,
                              LoggingEvent event2)
    {
        InlineLogMessage i1 = (InlineLogMessage) event1.MessageObject;
        InlineLogMessage i2 = (InlineLogMessage) event2.MessageObject;

        // Category equality is checked before time, so messages of different categories never
        // merge.
        if (!i1.getCategory().Equals(i2.getCategory()))
        {
            return false;
        }
        if (isExpired(event1.TimeStamp, event2.TimeStamp))
        {
            return false;
        }
        return true;
    }

    protected override void OnClose()
    {
        // Unregistering before the final flush keeps the purge thread from holding this appender
        // after it is closed.
        PurgeThread.getCurrent().removeCombineEventAppender(this);
        flush();
        foreach (IAppender appender in wrappedAppenders)
        {
            appender.Close();
        }
    }

    private class PurgeThread : StoppableThread
    {
        /// <summary>
        /// One purge thread for the whole process, created lazily under the type lock.
        /// </summary>
        private static PurgeThread current;

        private ISetCollection<CombineEventAppender> combineEventAppenders =
            new HashSetCollection<CombineEventAppender>();

        private volatile int sleepTime = 1000;

        static PurgeThread()
        {
        }

        private PurgeThread()
        {
            setName("CombineEvent-Purge");
        }

        public static PurgeThread getCurrent()
        {
            lock (typeof (PurgeThread))
            {
                if (current == null)
                {
                    current = new PurgeThread();
                    current.Start();
                }

                return current;
            }
        }

        public static void stopPurgeThread()
        {
            lock (typeof (PurgeThread))
            {
                current.requestStop();
                current = null;
            }
        }

        public int getSleepTime()
        {
            return sleepTime;
        }

        public void setSleepTime(int sleepTime)
        {
            this.sleepTime = sleepTime;
            // Interrupting cuts the current sleep short; repeatUntilStop then returns without
            // flushing for that round.
            Interrupt();
        }

        protected override void repeatUntilStop()
        {
            try
            {
                Thread.Sleep(sleepTime);
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            // Locking the set keeps appenders from being added or removed while it is walked.
            lock (combineEventAppenders)
            {
                foreach (CombineEventAppender c in combineEventAppenders)
                {
                    // log4net's AppenderSkeleton.DoAppend locks on the appender, so this waits up
                    // to 100 ms for a running Append and skips that appender this round if it is
                    // still busy; on each wake-up any pending event is flushed, whatever its age.
                    if (Monitor.TryEnter(c, 100))
                    {
                        try
                        {
                            c.flush();
                        }
                        finally
                        {
                            Monitor.Exit(c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeated registration is ignored because the set already holds the appender.
        /// </summary>
        public void addCombineEventAppender(CombineEventAppender c)
        {
            lock (combineEventAppenders)
            {
                if (!combineEventAppenders.Contains(c))
                {
                    combineEventAppenders.Add(c);
                }
            }
        }

        public void removeCombineEventAppender(CombineEventAppender c)
        {
            lock (combineEventAppenders)
            {
                combineEventAppenders.Remove(c);
            }
        }

        public int SleepTime
        {
            get { return getSleepTime(); }
            set { setSleepTime(value); }
        }
    }

    public void AddAppender(IAppender arg0)
    {
        wrappedAppenders.Add(arg0);
    }

    public AppenderCollection Appenders
    {
        get { return wrappedAppenders; }
    }

    public IAppender GetAppender(String arg0)
    {
        foreach (IAppender auto in wrappedAppenders)
        {
            // Matching is by name and returns the first hit; an appender without a name would
            // throw here.
            if (auto.Name.Equals(arg0))
            {
                return auto;
            }
        }
        return null;
    }

    public bool isAttached(IAppender arg0)
    {
        foreach (IAppender auto in wrappedAppenders)
        {
            if (auto == arg0)
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveAllAppenders()
    {
        wrappedAppenders.Clear();
    }

    public IAppender RemoveAppender(IAppender arg0)
    {
        wrappedAppenders.Remove(arg0);
        // Returns the argument whether or not it was attached.
        return arg0;
    }

    public IAppender RemoveAppender(String arg0)
    {
        foreach (IAppender auto in wrappedAppenders)
        {
            if (auto.Name.Equals(arg0))
            {
                // Returns right after removing, so the collection is not walked further after it
                // has changed.
                wrappedAppenders.Remove(auto);
                return auto;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the shared purge thread's interval, starting that thread if needed.
    /// </summary>
    public static int getSleepTime()
    {
        return PurgeThread.getCurrent().getSleepTime();
    }

    public static void setSleepTime(int sleepTime)
    {
        PurgeThread.getCurrent().setSleepTime(sleepTime);
    }

    public int getMaxInlineDuration()
    {
        return maxInlineDuration;
    }

    public void setMaxInlineDuration(int l)
    {
        maxInlineDuration = l;
    }

    /// <summary>
    /// Lets code in this assembly call the protected Append directly, bypassing DoAppend.
    /// </summary>
    internal void publicAppend(LoggingEvent _event_)
    {
        Append(_event_);
    }

    public int MaxInlineDuration
    {
        get { return getMaxInlineDuration(); }
        set { setMaxInlineDuration(value); }
    }
}
}
