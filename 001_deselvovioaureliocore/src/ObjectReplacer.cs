/*
 * Maps a T to a T under a WorkflowContext, returning the object to use instead.
 */
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core{
    public interface ObjectReplacer<T>{

        T replaceExistingObjects(T t, WorkflowContext workflowContext);
    }
}
