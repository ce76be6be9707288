using System.Collections.Generic;
using System.Threading;
using log4net;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// A two-state flag (raised or lowered) that threads can block on until it is raised.
	/// Listeners hear of every change of state; raising an already raised flag, or lowering a
	/// lowered one, changes nothing and tells nobody. A new flag starts lowered.
	/// </summary>
	public class WaitableFlag {
		private static readonly ILog logger = LogManager.GetLogger(typeof(WaitableFlag));

		/// <summary>
		/// Guards the state and the listener list, and is the monitor waiters sleep on. It is kept
		/// private, so callers that lock on the flag object itself do not interfere with waiters.
		/// </summary>
		private readonly object syncObject = new object();
		private readonly List<WaitableFlagListener> listeners = new List<WaitableFlagListener>();
		private bool raised = false;

		public WaitableFlag() {
		}

		/// <summary>
		/// Raises the flag and wakes every thread blocked in waitForRaisedFlag.
		/// </summary>
		public void raiseFlag() {
			setFlag(true);
		}

		/// <summary>
		/// Lowers the flag; later calls of waitForRaisedFlag block until it is raised again.
		/// </summary>
		public void lowerFlag() {
			setFlag(false);
		}

		/// <summary>
		/// Blocks until the flag is raised, returning at once if it already is. The flag is not
		/// lowered by returning, so all waiters pass. An interrupt of the waiting thread ends the
		/// wait with a ThreadInterruptedException.
		/// </summary>
		public void waitForRaisedFlag() {
			lock (syncObject) {
				// A loop rather than an if: the flag may have been lowered again between the
				// pulse and this thread getting the monitor back.
				while (!raised) {
					Monitor.Wait(syncObject);
				}
			}
		}

		/// <summary>
		/// Registers a listener for state changes. The listener is told the current state once
		/// right away, so it starts in step with the flag even if the flag was raised before. A
		/// listener registered twice is kept once.
		/// </summary>
		public void addWaitableFlagListener(WaitableFlagListener listener) {
			if (listener == null) {
				return;
			}
			lock (syncObject) {
				if (!listeners.Contains(listener)) {
					listeners.Add(listener);
				}
				notifyListener(listener, raised);
			}
		}

		private void setFlag(bool newState) {
			lock (syncObject) {
				if (raised == newState) {
					return;
				}
				raised = newState;
				if (newState) {
					Monitor.PulseAll(syncObject);
				}
				// Listeners are called while the monitor is held, so they always receive the
				// changes in the order they happened.
				foreach (WaitableFlagListener listener in listeners) {
					notifyListener(listener, newState);
				}
			}
		}

		private static void notifyListener(WaitableFlagListener listener, bool state) {
			try {
				listener.onFlagChanged(state);
			} catch (ThreadInterruptedException) {
				// The interrupt is set again instead of thrown, so the remaining listeners are
				// still told; the thread's next blocking call sees it.
				System.Threading.Thread.CurrentThread.Interrupt();
			} catch (System.Exception e) {
				// One failing listener must not keep the others, or the caller, from going on.
				logger.Error(new LocalizedErrorMessage("AU-FL-E001", "Exception in waitable flag listener: {0}", e));
			}
		}
	}
}
