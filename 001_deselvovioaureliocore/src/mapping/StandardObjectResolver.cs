using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core.mapping
{
	/// <summary>
	/// The standard implementation of an ObjectResolver. Determines object's hashCode and type to create a unique key.
	/// Object resolving is turned off
	/// </summary>
	/// <seealso cref="ObjectResolver"/>
	public class StandardObjectResolver : ObjectResolver
	{
		#region ObjectResolver Members

		/// <see cref="ObjectResolver.getExistingObject"/>
		public object getExistingObject(object o, ObjectResolver recursiveObjectResolver, object returnIfNoneExists, WorkflowContext workflowContext)
		{
			return o;
		}

		/// <see cref="ObjectResolver.shouldChangeRelation"/>
		public bool shouldChangeRelation(object receivedSource, object receivedDestination, object resolvedSource, object resolvedDestination, WorkflowContext workflowContext)
        {
            return true;
		}

        /// <see cref="ObjectResolver.getKey"/>
		public string getKey(object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext)
		{
			// The key combines the full type name with the hash code in hexadecimal, so it is
			// unique only as far as the hash codes are.
			return o.GetType().FullName + '@' + o.GetHashCode().ToString("X");
		}

		#endregion ObjectResolver Members
	}
}
