using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core.mapping{
/// <summary>
    /// Interface for all classes responsible for resolving an incomming object with an already
    /// existing one.
    /// </summary>
    public interface ObjectResolver{

        /// <summary>
        /// Resolves an incoming object with an already existing one based on a key
        /// </summary>
        /// <param name="o">an object that can be mapped</param>
        /// <param name="recursiveObjectResolver">provides recursive resolving for other objects</param>
        /// <param name="returnIfNoneExists">object that is to be returned when there is no existing object available</param>
        /// <param name="workflowContext">workflow context</param>
        /// <returns>source with found object or null if no object found or key did not match</returns>
        object getExistingObject(object o, ObjectResolver recursiveObjectResolver, object returnIfNoneExists, WorkflowContext workflowContext);

        /// <summary>
        /// Should change relation?
        /// </summary>
        /// <param name="receivedSource">source to set the relation for</param>
        /// <param name="receivedDestination">destination of the relation</param>
        /// <param name="resolvedSource">if source is present, we should use this object to check for existing relations</param>
        /// <param name="resolvedDestination">if destination is present, we should use the object to check for existing relations</param>
        /// <param name="workflowContext">workflow context</param>
        /// <returns>true if the relation should go over to the next destination object</returns>
        bool shouldChangeRelation(object receivedSource, object receivedDestination, object resolvedSource, object resolvedDestination, WorkflowContext workflowContext);

        /// <summary>
        /// Returns the description of the key (used for logging)
        /// </summary>
        /// <param name="o">processed object</param>
        /// <param name="recursiveObjectResolver">resolver to process keys recursively if necessary</param>
        /// <param name="workflowContext">workflow context</param>
        /// <returns>description of the key</returns>
        string getKey(object o, ObjectResolver recursiveObjectResolver, WorkflowContext workflowContext);
    }
}
