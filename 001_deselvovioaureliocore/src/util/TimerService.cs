using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using log4net;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// Runs relative timers on a thread of its own. When a timer becomes due, every registered
	/// listener's onTimer is called on that thread, one timer after the other, in order of due
	/// time (timers due at the same time in the order they were added).
	/// </summary>
	public class TimerService<T> : StoppableThread {
		private static readonly ILog logger = LogManager.GetLogger(typeof(TimerService<T>));

		/// <summary>
		/// Monotonic clock for due times, so changes of the wall clock do not shift timers.
		/// </summary>
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		/// <summary>
		/// Guards the pending timers and is the monitor the service thread sleeps on.
		/// </summary>
		private readonly object syncObject = new object();

		/// <summary>
		/// Pending timers sorted by due time; equal due times keep the order of adding.
		/// </summary>
		private readonly List<Timer<T>> timers = new List<Timer<T>>();

		/// <summary>
		/// Replaced as a whole on change, so the service thread can call listeners from a
		/// snapshot without holding a lock.
		/// </summary>
		private volatile TimerServiceListener<T>[] listeners = new TimerServiceListener<T>[0];

		public TimerService() {
		}

		/// <summary>
		/// Registers a listener for all timers of this service. Adding the same listener twice
		/// has no further effect.
		/// </summary>
		public void addListener(TimerServiceListener<T> listener) {
			if (listener == null) {
				return;
			}
			lock (syncObject) {
				if (Array.IndexOf(listeners, listener) >= 0) {
					return;
				}
				TimerServiceListener<T>[] newListeners = new TimerServiceListener<T>[listeners.Length + 1];
				Array.Copy(listeners, newListeners, listeners.Length);
				newListeners[listeners.Length] = listener;
				listeners = newListeners;
			}
		}

		/// <summary>
		/// Starts the service thread (a background thread).
		/// </summary>
		public void start() {
			Start();
		}

		/// <summary>
		/// Stops the service thread and waits until it has ended. Timers still pending are not
		/// fired. Works also when called right after start, before the thread runs.
		/// </summary>
		public override void requestStop() {
			// Set here as well, because the base class ignores a thread that is not running yet;
			// the loop then ends as soon as it starts.
			stopRequested = true;
			lock (syncObject) {
				Monitor.PulseAll(syncObject);
			}
			// The pulse wakes the thread, which then ends by itself; the base interrupts it only
			// if it has not (a listener still busy). Mono can hang in Thread.Interrupt on a thread
			// that is ending.
			Join(2000);
			base.requestStop();
		}

		/// <summary>
		/// Adds a timer that becomes due delay milliseconds from now (at once if delay is 0 or
		/// less). If period is greater than 0 the timer then fires again every period
		/// milliseconds until it is cancelled; 0 makes a one-shot timer.
		/// </summary>
		/// <param name="kind">what the timer is for, returned by Timer.getKind</param>
		/// <param name="key">which object the timer is about, used for logging</param>
		/// <param name="delay">milliseconds until the first firing</param>
		/// <param name="period">milliseconds between repeated firings, 0 for none</param>
		/// <param name="param">handed to the listeners with the timer</param>
		/// <returns>the new timer, which can be passed to cancelTimer</returns>
		public Timer<T> addRelativeTimer(string kind, string key, long delay, long period, T param) {
			Timer<T> timer = new Timer<T>(kind, key, now() + Math.Max(delay, 0L), Math.Max(period, 0L), param);
			lock (syncObject) {
				insert(timer);
				// Only a new first timer changes how long the service thread has to sleep.
				if (timers[0] == timer) {
					Monitor.PulseAll(syncObject);
				}
			}
			return timer;
		}

		/// <summary>
		/// Cancels the timer: it is taken out of the pending timers and marked cancelled. The
		/// mark is set even if the timer has already fired, so a receiver still holding it can
		/// see it is no longer wanted.
		/// </summary>
		/// <returns>true if the timer was still pending, false if it had already fired or been
		/// cancelled (or is null)</returns>
		public bool cancelTimer(Timer<T> timer) {
			if (timer == null) {
				return false;
			}
			lock (syncObject) {
				timer.markCancelled();
				return timers.Remove(timer);
			}
		}

		/// <summary>
		/// Makes every pending timer due now. The service thread fires each one once, in its
		/// usual order, and repeating timers are not rescheduled after that. Timers added later
		/// are not affected. Returns without waiting for the firing.
		/// </summary>
		public void expireAll() {
			lock (syncObject) {
				if (timers.Count == 0) {
					return;
				}
				long current = now();
				// Lowering due times to at most now keeps the list sorted.
				foreach (Timer<T> timer in timers) {
					timer.Expired = true;
					if (timer.DueTime > current) {
						timer.DueTime = current;
					}
				}
				Monitor.PulseAll(syncObject);
			}
		}

		/// <summary>
		/// One pass of the service thread: sleeps until the first timer is due or something
		/// changes, then fires all timers that are due.
		/// </summary>
		protected override void repeatUntilStop() {
			List<Timer<T>> due = null;

			lock (syncObject) {
				if (stopRequested) {
					return;
				}
				if (timers.Count == 0) {
					Monitor.Wait(syncObject);
					return;
				}
				long current = now();
				long wait = timers[0].DueTime - current;
				if (wait > 0) {
					Monitor.Wait(syncObject, (int) Math.Min(wait, int.MaxValue));
					// The list may have changed while waiting; the next pass looks again.
					return;
				}
				due = new List<Timer<T>>();
				while (timers.Count > 0 && timers[0].DueTime <= current) {
					Timer<T> timer = timers[0];
					timers.RemoveAt(0);
					due.Add(timer);
					if (timer.Period > 0 && !timer.Expired) {
						// The next firing counts from the planned time, but a timer that fell
						// behind is not fired repeatedly to catch up.
						long next = timer.DueTime + timer.Period;
						timer.DueTime = next > current ? next : current + timer.Period;
						insert(timer);
					}
				}
			}

			// Listeners are called without the lock, so they may add or cancel timers.
			foreach (Timer<T> timer in due) {
				fire(timer);
			}
		}

		private void fire(Timer<T> timer) {
			// A timer cancelled after it was taken from the list is not delivered any more.
			if (timer.isCancelled()) {
				return;
			}
			if (logger.IsDebugEnabled) {
				logger.Debug("Timer due: kind '" + timer.getKind() + "', key '" + timer.getKey() + "'");
			}
			foreach (TimerServiceListener<T> listener in listeners) {
				try {
					listener.onTimer(timer);
				} catch (ThreadInterruptedException) {
					// The interrupt is set again instead of thrown, so the other listeners and
					// timers are still served; the next wait of this thread then sees it.
					System.Threading.Thread.CurrentThread.Interrupt();
				} catch (Exception e) {
					logger.Error(new LocalizedErrorMessage("AU-TM-E001", "Exception in listener for timer ''{0}'': {1}", timer.getKind(), e));
				}
			}
		}

		/// <summary>
		/// Puts the timer behind all timers due at the same time or earlier. The caller holds the
		/// lock.
		/// </summary>
		private void insert(Timer<T> timer) {
			int low = 0;
			int high = timers.Count;
			while (low < high) {
				int mid = (low + high) / 2;
				if (timers[mid].DueTime <= timer.DueTime) {
					low = mid + 1;
				} else {
					high = mid;
				}
			}
			timers.Insert(low, timer);
		}

		private static long now() {
			return clock.ElapsedMilliseconds;
		}
	}
}
