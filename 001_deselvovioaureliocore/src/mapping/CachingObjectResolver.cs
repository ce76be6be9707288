/*
 * Remembers another ObjectResolver's answers for each object it is given, including the answer
 * that no existing object was found.
 */
namespace de.selvovio.aurelio.core.mapping {

	using System;
	using System.Collections.Generic;

	using log4net;

	using de.selvovio.aurelio.core.workflow;
	

	public class CachingObjectResolver : ObjectResolver {
		
		private ObjectResolver wrappedObjectResolver;
		private IDictionary<Object, Object> cache = new Dictionary<Object, Object>(10);
		/// <summary>
		/// Sentinel stored in the cache for "none exists", distinct from a missing entry, which
		/// reads as null.
		/// </summary>
		private readonly object doesNotExist = new object();

		public CachingObjectResolver(ObjectResolver objectResolver) {
			this.wrappedObjectResolver = objectResolver;
		}


		/// <summary>
		/// On a miss, the sentinel is cached before delegating, and this resolver is passed as the
		/// recursive one, so a nested lookup of the same object returns returnIfNoneExists instead
		/// of recursing. The ignored recursiveObjectResolver argument is replaced by this. Example:
		/// the first call with nothing found caches the sentinel and returns the caller's fallback;
		/// a second call returns the fallback without delegating. A null from the wrapped resolver
		/// is cached as null, so the next call delegates again.
		/// </summary>
		public Object getExistingObject(Object o, ObjectResolver recursiveObjectResolver, Object returnIfNoneExists, WorkflowContext workflowContext) {
			Object ret;
			cache.TryGetValue(o, out ret);
			if (ret == null) {
				cache[o] = doesNotExist;	//to avoid never ending recursion
				ret = wrappedObjectResolver.getExistingObject(o, this, doesNotExist, workflowContext);
				cache[o] = ret;
			} else if (logger.IsDebugEnabled) {
				if (ret == doesNotExist) {
					logger.Debug("CachingobjectResolver returning cached information that object does not exists");
				} else {
					logger.Debug("CachingobjectResolver returning cached instance of class " + ret.GetType());
				}
			}

			if (ret == doesNotExist)
				ret = returnIfNoneExists;
			return ret;
		}

		/// <summary>
		/// Always allows the change, without consulting the wrapped resolver.
		/// </summary>
		public Boolean shouldChangeRelation(Object receivedSource, Object receivedDestination, Object resolvedSource, Object resolvedDestination, WorkflowContext workflowContext) {
			return true;
		}

		/// <summary>
		/// Not cached: it always delegates, passing on the caller's recursive resolver.
		/// </summary>
		public string getKey(Object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext) {
			return wrappedObjectResolver.getKey(o, recursiveObjectResolver, workflowContext);
		}

		private static readonly ILog logger = LogManager.GetLogger(typeof(CachingObjectResolver));
	}

}
