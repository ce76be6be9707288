/*
 * Looks up the stored counterpart of an incoming object through NHibernate, using the alternate
 * keys a KeyManager defines for its class. getExistingObject asks the KeyManager for the first
 * complete key, and executeQuery turns that key into an HQL query with positional parameters,
 * returning the single or first matching row. When no key is complete, it instead tries to reach
 * the owner through persisted children that point back to exactly one parent. The KeyManager and
 * the session factory must both be set before any lookup, because neither is checked for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using NHibernate;
using NHibernate.Cfg;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.workflow;


namespace de.selvovio.aurelio.core.mapping {

	public class HibernateObjectResolver : ObjectResolver {

		private KeyManager keymanager;
		private ISessionFactory sessionFactory;

        private static readonly ILog logger = LogManager.GetLogger(typeof(HibernateObjectResolver));

		public virtual Object getExistingObject (Object o, ObjectResolver recursiveObjectResolver, Object returnIfNoneExists, WorkflowContext workflowContext) {
			ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());

			Object result = returnIfNoneExists;
		
			KeyManager.CompleteKey completeKey = keymanager.findCompleteKey(o, recursiveObjectResolver, workflowContext);

			// There are three outcomes. A complete key runs a query. PARENT_IS_NEW means a
			// referenced parent has no id yet, so no stored row can match and returnIfNoneExists
			// is kept. Any other status falls back to the children search and throws if that finds
			// nothing.
			if (completeKey.getStatus() == KeyManager.CompleteKey.KeyStatus.KEY_COMPLETE) {
				Object existingObject = executeQuery(classInfo, completeKey);
	
				if (existingObject != null) {
					result = existingObject;			
				}
			} else if (completeKey.getStatus() != KeyManager.CompleteKey.KeyStatus.PARENT_IS_NEW) {
				Object existingObject = findExistingObjectFromChildren(o, recursiveObjectResolver, workflowContext);
				if (existingObject != null) {
					result = existingObject;
				} else {
					throw new  LocalizedRuntimeException("AU-OR-E003", "None of the keys for object of class {0} is complete", o.GetType());
				}
			}
		
			return result;
		}

		
		public virtual Boolean shouldChangeRelation(Object receivedSource, Object receivedDestination, Object resolvedSource, Object resolvedDestination, WorkflowContext workflowContext) {
			return true;
		}


		protected Object executeQuery(ClassInfo classInfo, KeyManager.CompleteKey key) {
			KeyManager.AlternateKey alternateKey = key.getKey();
			IList<object> keyValues = key.getKeyValues();
			String orderBy = "";
	
			// Ordering only matters for non-unique keys, where the first row of the list is taken;
			// unique keys skip it even when an orderBy is configured.
			if (!alternateKey.isUnique() && !alternateKey.getOrderBy().Equals("")) {
				 orderBy = " ORDER BY " + alternateKey.getOrderBy();
			 }
	
			String hql = "from " + classInfo.getSimpleWrappedClassName() + " as Q";
	
			// With members a=5 and b=null this yields "from X as Q WHERE Q.a=? AND Q.b is NULL",
			// where X is the wrapped simple class name.
			String where = hql + alternateKey.getQueryWhereClause("Q", keyValues) + orderBy;
	
			IList result = null;
			try {
				ISession session = sessionFactory.GetCurrentSession();
				IQuery q = session.CreateQuery(where);
				q.SetCacheable(true);
				// Manual flush mode keeps NHibernate from flushing pending session changes before
				// this lookup runs.
				q.SetFlushMode(FlushMode.Manual);
				int i = 0;
				// Null values were rendered as "is NULL" without a placeholder, so they are
				// skipped. The counter only advances for bound values, which keeps parameter
				// positions aligned with the "?" marks.
				foreach (Object param in keyValues) {
					if (param!=null) q.SetParameter(i++, param);
				}
				result = q.List();
			}
			catch (Exception e) {
				throw new LocalizedRuntimeException("AU-OR-E001", "Executing query {0} caused Exception: {1} ", where, e);
			}
	
			if (logger.IsDebugEnabled) {
				logger.Debug("Executing query '" + where + "' with Parameters = " + keyValues.ToString() + " returned " + result.Count + " entities");
			}
			
			if (result.Count == 0) {
				return null;
			}
	
			if (alternateKey.isUnique() && result.Count > 1) {
				logger.Warn("HQL statement used: " + where);
				throw new LocalizedRuntimeException("AU-OR-E002", "Alternate key {0} of class {1} returned {2} records but is declared as unique", alternateKey.getName(), classInfo.getSimpleWrappedClassName(), result.Count);
			}
	
			return result[0];
		}


		/// <summary>
		/// Scans each property whose opposite relation end has cardinality ONE, so every referenced
		/// object points back to a single owner. An unsaved child (id 0) is first resolved through
		/// the recursive resolver. Once the child has an id, its back-reference is read, and if
		/// that yields exactly one object, it is returned as the existing parent. The first hit
		/// wins; null means no child led to an owner.
		/// </summary>
		private Object findExistingObjectFromChildren(Object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext) {
			ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());
	
			ICollection<PropertyInfo> props = classInfo.getPropertyInfos().Values;

			foreach (PropertyInfo prop in props) {
				RelationInfo.RelationEnd relEnd = prop.getRelationEnd();
				
				if (relEnd!=null && relEnd.getOtherEnd().getCardinality()==RelationInfo.Cardinality.ONE) {
					ICollection childrenEnum = relEnd.getReferencedObjects(o);
					foreach(Object oChild in childrenEnum) {
						Object child = oChild;

						ClassInfo childClassInfo = ClassInfoCache.getClassInfo(child.GetType());
						long id = childClassInfo.getPrimaryKeyValue(child);
						if (id==0) {
							// Find existing child first
							child = recursiveObjectResolver.getExistingObject(child, recursiveObjectResolver, child, workflowContext);
							id = childClassInfo.getPrimaryKeyValue(child);
						}
						
						if (id!=0) {
							RelationInfo.RelationEnd otherEnd = relEnd.getOtherEnd();
							if (otherEnd!=null) {
							ICollection parentsEnum = otherEnd.getReferencedObjects(child);
								if (parentsEnum.Count==1) {
									return CollectionUtil.getFirst(parentsEnum);
								}
							}
						}
					}
				}
					
			}

			return null;	
		}


		/// <summary>
		/// Returns the KeyManager's string form of the first complete key. It returns null when no
		/// key can be built or any step throws, for example for a class without key definitions;
		/// the exception only reaches the debug log.
		/// </summary>
		public virtual String getKey(Object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext) {
			try	{
				KeyManager.CompleteKey completeKey = keymanager.findCompleteKey(o, recursiveObjectResolver, workflowContext);
				return keymanager.getKeyAsString(o, completeKey, workflowContext);
			}
			catch(Exception ex) {
				logger.Debug("Could not determine key for object: " + ex.Message);
			}
			return null;
		}



		public KeyManager getKeyManager() {
			return keymanager;
		}

		public void setKeyManager(KeyManager keymanager) {
			this.keymanager = keymanager;
		}

		public ISessionFactory getSessionFactory() {
			return sessionFactory;
		}

		public void setSessionFactory(ISessionFactory sessionFactory) {
			this.sessionFactory = sessionFactory;
		}

        public KeyManager KeyManager
        {
            get { return getKeyManager(); }
			set { setKeyManager(value); }
        }

        public ISessionFactory SessionFactory
        {
            get { return getSessionFactory(); }
			set { setSessionFactory(value); }
        }
    }
}
