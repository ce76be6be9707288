/*
 * Provides a small thread base class that forwards start, interrupt, join and background settings
 * to a wrapped System.Threading.Thread whose entry point is the subclass's run, plus static
 * helpers for sleeping and for the current thread.
 */
using System.Threading;

namespace de.selvovio.aurelio.core.util
{
    public abstract class Thread {
        // We use a real thread as delegate, not inheritance, so we can
        // still support Thread's static methods.
        private System.Threading.Thread workerThread;
        private string name;

        public Thread()
        {
            if (workerThread == null)
            {
                // The worker is created here but not started, and its name is the runtime class
                // name, e.g. "SerialThread".
                workerThread = new System.Threading.Thread(run);
                workerThread.Name = this.GetType().Name;
            }
        }

        public abstract void run();

        virtual public void Start() {
          workerThread.Start();
        }

        public void Interrupt() {
          workerThread.Interrupt();
        }

        public bool isInterrupted() {
              // Always returns false, whether or not Interrupt has been called.
              return false;
        }

        public bool IsBackground {
          get { return workerThread.IsBackground; }
          set { workerThread.IsBackground = value; }
        }

        static public void Sleep(long millisecondsTimeout) {
          // The long timeout is narrowed to int for the framework call.
          System.Threading.Thread.Sleep( (int) millisecondsTimeout);
        }

        static public System.Threading.Thread currentThread() {
          return System.Threading.Thread.CurrentThread;
        }

        public static System.Threading.Thread CurrentThread {
          get { return System.Threading.Thread.CurrentThread; }
        }

        public void setName(string name)
        {
            // The name is only stored in this field; the worker thread's Name stays the type name
            // set in the constructor.
            this.name = name;
        }
        
        public void Join(int timeout)
        {
            // Waits at most timeout milliseconds and discards Join's result, so callers check the
            // state themselves, as waitUntilStopped does with getStatus.
            this.workerThread.Join(timeout);
        }

        public void Join()
        {
            this.workerThread.Join();
        }
    }
}
