/*
 * Workflow execution states: WAITING, EXECUTING, COMPLETE and ROLLBACK.
 */
namespace de.selvovio.aurelio.core.workflow{
    public enum State{
        WAITING, EXECUTING, COMPLETE, ROLLBACK
    }
}
