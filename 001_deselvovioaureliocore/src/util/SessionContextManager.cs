/*
 * Tracks an NHibernate ISession bound per ISessionFactory: check, bind and unbind, with unbind
 * returning the removed session.
 */
using NHibernate;

namespace de.selvovio.aurelio.core.util{
    public interface SessionContextManager{

        bool hasBoundSession(ISessionFactory sessionFactory);
        void bindSession(ISessionFactory sessionFactory, ISession session);
        ISession unbindSession(ISessionFactory sessionFactory);
    }
}
