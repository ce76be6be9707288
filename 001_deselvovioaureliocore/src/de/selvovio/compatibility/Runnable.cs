namespace de.selvovio.compatibility{
    /// <summary>
    /// Yet another Runnable interface. 
    /// Used to run a thread while being compatible with NINT
    /// Not context sensitive
    /// </summary>
    public interface Runnable{
        /// <summary>
        /// Work run on a thread.
        /// </summary>
        void run();
    }
}
