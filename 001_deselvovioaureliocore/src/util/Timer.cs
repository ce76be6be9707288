namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// A timer scheduled by a TimerService. It carries a kind (what the timer is for), a key
	/// (which object it is about) and a free parameter that travels with it to the listeners.
	/// Timers are only made by TimerService.addRelativeTimer.
	/// </summary>
	public class Timer<T> {
		private readonly string kind;
		private readonly string key;
		private T param;
		private volatile bool cancelled = false;

		// Scheduling data, guarded by the owning service's lock.
		private long dueTime;
		private long period;
		private bool expired = false;

		internal Timer(string kind, string key, long dueTime, long period, T param) {
			this.kind = kind;
			this.key = key;
			this.dueTime = dueTime;
			this.period = period;
			this.param = param;
		}

		/// <summary>
		/// What the timer is for, as given when it was added.
		/// </summary>
		public string getKind() {
			return kind;
		}

		/// <summary>
		/// The parameter given when the timer was added, or the one set later.
		/// </summary>
		public T getParam() {
			return param;
		}

		/// <summary>
		/// Replaces the parameter; listeners called afterwards see the new one.
		/// </summary>
		public void setParam(T param) {
			this.param = param;
		}

		/// <summary>
		/// True once TimerService.cancelTimer was called for this timer, even if the timer had
		/// already fired by then. A receiver of an already delivered timer uses this to tell that
		/// the timer has since been given up.
		/// </summary>
		public bool isCancelled() {
			return cancelled;
		}

		internal string getKey() {
			return key;
		}

		internal void markCancelled() {
			cancelled = true;
		}

		internal long DueTime {
			get { return dueTime; }
			set { dueTime = value; }
		}

		internal long Period {
			get { return period; }
		}

		/// <summary>
		/// Set by TimerService.expireAll: the timer fires once more, now, and is not repeated.
		/// </summary>
		internal bool Expired {
			get { return expired; }
			set { expired = value; }
		}
	}
}
