/*
 * Implements SessionContextManager on NHibernate's CurrentSessionContext, so checking, binding and
 * unbinding all use the current-session context configured for the factory.
 */
using NHibernate;
using NHibernate.SqlCommand;
using log4net;
using NHibernate.Context;

namespace de.selvovio.aurelio.core.util {
	public class CurrentSessionContextManager : SessionContextManager {
		#region SessionContextManager Members

		public bool hasBoundSession(ISessionFactory sessionFactory) {
			return CurrentSessionContext.HasBind(sessionFactory);

		}

		public void bindSession(ISessionFactory sessionFactory, ISession session) {
			// Bind takes the factory from the session itself, so the sessionFactory argument goes
			// unused here.
			CurrentSessionContext.Bind(session);
		}

		public ISession unbindSession(ISessionFactory sessionFactory) {

			return CurrentSessionContext.Unbind(sessionFactory);
		}
		#endregion
	}
}
