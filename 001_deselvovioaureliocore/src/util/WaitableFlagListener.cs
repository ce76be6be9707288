/*
 * Callback that receives the new state of a WaitableFlag when it changes.
 */
namespace de.selvovio.aurelio.core.util{
    
    public interface WaitableFlagListener {

        void onFlagChanged(bool newFlagState);
    }
}
