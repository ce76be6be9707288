/*
 * Called when a Value is entered and when it is left during a traversal.
 */
namespace de.selvovio.aurelio.core.script{
    public interface Visitor{
        void beginValue(Value value);
        void endValue(Value value);
    }
}
