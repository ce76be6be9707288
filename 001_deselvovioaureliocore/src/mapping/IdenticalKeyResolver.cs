/*
 * Wraps another resolver and remembers unsaved objects by their key string, so several incoming
 * objects with the same key resolve to one instance before anything is stored. The cache belongs
 * to the resolver instance and is never cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core.mapping {

	public class IdenticalKeyResolver : ObjectResolver {

        private static readonly ILog logger = LogManager.GetLogger(typeof(IdenticalKeyResolver));
		
		private ObjectResolver wrappedObjectResolver;
		private IDictionary<String, Object> objects = new Dictionary<String, Object>();
        
        public IdenticalKeyResolver(ObjectResolver wrappedObjectResolver)
		{
			this.wrappedObjectResolver = wrappedObjectResolver;
		}
		
		public Object getExistingObject(Object o, ObjectResolver recursiveObjectResolver, Object returnIfNoneExists, WorkflowContext workflowContext)
		{
			// The wrapped resolver is called with null as its fallback, so a null answer signals
			// that nothing is stored; a non-null answer is returned directly.
			Object object2 = wrappedObjectResolver.getExistingObject(o, recursiveObjectResolver, null, workflowContext);
			if (object2 == null)
			{
				string key = wrappedObjectResolver.getKey(o, recursiveObjectResolver, workflowContext);
				if ((key != null) && !key.Equals(""))
				{
					// The first object seen with a key is cached, and the caller's fallback is
					// returned for it. Later objects with the same key get that first instance
					// back. A null or empty key bypasses the cache entirely.
					objects.TryGetValue(key, out object2);
					if (object2 == null)
					{
						if (logger.IsDebugEnabled)
						{
							logger.Debug("Adding new unsaved instance of class " + o.GetType().FullName + " with key " + key + " to cache");
						}
						objects[key] = o;
						object2 = returnIfNoneExists;
					}
					else if (logger.IsDebugEnabled)
					{
						logger.Debug("Found cached unsaved instance of class " + o.GetType().FullName + " with key " + key + " in cache");
					}
				}
				else
				{
					object2 = returnIfNoneExists;
				}
			}
			return object2;
		}
		
		public Boolean shouldChangeRelation(Object receivedSource, Object receivedDestination, Object resolvedSource, Object resolvedDestination, WorkflowContext workflowContext)
		{
			return wrappedObjectResolver.shouldChangeRelation(receivedSource, receivedDestination, resolvedSource, resolvedDestination, workflowContext);
		}
		
		public String getKey(Object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext)
		{
			return wrappedObjectResolver.getKey(o, recursiveObjectResolver, workflowContext);
		}
	}
}
