/*
 * Supplies a session for an NHibernate session factory, opening and binding a new one only when
 * none is bound to the current context yet. Each instance records whether it opened the session
 * itself, so closeSession flushes, unbinds and disposes only a session it owns and leaves an outer
 * one to its opener. getSession always returns the factory's current session rather than a stored
 * reference.
 */
using System;
using NHibernate;
using NHibernate.SqlCommand;
using log4net;
using System.Threading;

namespace de.selvovio.aurelio.core.util {
	public class OpenSession {
		static readonly ILog logger = LogManager.GetLogger(typeof(OpenSession));

		/// <summary>
		/// Static and public, so replacing it changes binding for every instance created
		/// afterwards.
		/// </summary>
		public static SessionContextManager sessionContextManager = 
			new CurrentSessionContextManager();

		private ISessionFactory sessionFactory;
		/// <summary>
		/// True only if this instance's constructor opened and bound the session.
		/// </summary>
		private Boolean ownsSession;

		public OpenSession(ISessionFactory sessionFactory) {
			this.sessionFactory = sessionFactory;
			if (!hasSession()) {
				ownsSession = true;
				ISession session = sessionFactory.OpenSession();
				sessionContextManager.bindSession(sessionFactory, session);
				logger.Debug("OpenSession: Binding newly opened session to thread " +
					Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
			} else {
				ownsSession = false;
				logger.Debug("OpenSession: Using exising session already bound to thread " +
					Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
			}
		}

		public ISession getSession() {
			logger.Debug("OpenSession: Returning session bound to thread " +
				Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
			return sessionFactory.GetCurrentSession();
		}

		public Boolean hasSession() {
			return sessionContextManager.hasBoundSession(sessionFactory);
		}

		public void closeSession() {
			if (ownsSession) {
				logger.Debug("OpenSession: Closing session bound to thread " +
					Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
				// Unbinding comes before Flush, so the session is no longer bound even if flushing
				// throws, and the finally block still disposes it.
				ISession session = sessionContextManager.unbindSession(sessionFactory);
				try {
					session.Flush();
				} finally {
					session.Dispose();
				}
			} else {
				logger.Debug("OpenSession: Not Closing previously existing session bound to thread " +
					Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
			}
		}
		public ISession Session {
			get {
				return this.getSession();
			}
		}
	}
}
