/*
 * Callback that receives the Timer<T> that fired.
 */
namespace de.selvovio.aurelio.core.util{
    public interface TimerServiceListener<T>{

        void onTimer(Timer<T> timer);
    }
}
