/*
 * Runs a subclass's repeatUntilStop over and over on a background worker until a stop is
 * requested, with onStart, onStop and onException as hooks around the loop. A stop sets the
 * volatile flag and interrupts the worker. The caller then polls the status, joining and
 * re-interrupting, until the loop has ended or a timeout passes. The status moves from
 * INITIALIZING to RUNNING when run begins, and to STOPPED after onStop.
 */
using System;
using System.Diagnostics;
using System.Threading;
using log4net;

namespace de.selvovio.aurelio.core.util
{
    abstract public class StoppableThread : Thread {
        public enum ThreadStatus { INITIALIZING, RUNNING, STOPPED };

        private volatile ThreadStatus status = ThreadStatus.INITIALIZING;
        protected volatile bool stopRequested = false;

        ILog logger = LogManager.GetLogger(typeof(StoppableThread));

        protected abstract void repeatUntilStop();

        override public void run() { 
                status = ThreadStatus.RUNNING;
                onStart();
                // The flag is checked only between passes, so a pass ends on its own or when an
                // interrupt breaks a blocking call inside it.
                while (!stopRequested) {
                  // An exception does not end the loop; after onException the next pass begins.
                  try {
                      repeatUntilStop();
                  } catch (Exception e) {
                        // interrupts are the way to stop
                        if (!(stopRequested && (e is ThreadInterruptedException))) {
                            // something went wrong
                            onException(e);
                        }
                  }
                }
                onStop();
                status = ThreadStatus.STOPPED;
        }

        protected virtual void onStart() {
            logger.Debug("Started thread " + Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
        }

        protected virtual void onStop() {
            logger.Debug("Stopped thread " + Thread.CurrentThread.Name + " (ThreadID:" + Thread.CurrentThread.ManagedThreadId + ")");
        }

        protected virtual void onException(Exception e) {
            logger.Error(new LocalizedErrorMessage("AU-ST-E001", "Exception in thread ''{0}'' (ThreadID: {1}): {2}", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId, e));
        }
        
        override public void Start() {
            // Background status means a worker that is still running does not keep the process
            // alive.
            IsBackground = true;
            base.Start();
        }

        public virtual void requestStop() {
           // A timeout of 0 means the wait has no time limit.
           waitUntilStopped(0L);
        }

        public virtual bool waitUntilStopped(long timeout) {
            // Before run has set RUNNING, or after the loop has ended, this returns false without
            // setting the stop flag.
            if (this.getStatus() != ThreadStatus.RUNNING) {
                return false;
            }

            stopRequested = true;
            Interrupt();

            // 0 means no timeout
            long stopTime = timeout == 0L ? long.MaxValue : ( DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) + timeout;
            // Times are in milliseconds; with a timeout of 500, the loop runs until 500 ms after
            // the call or until the status is STOPPED, whichever comes first.
            while (( DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) < stopTime && this.getStatus() != ThreadStatus.STOPPED) {
                try {
                    // Interrupting again on each pass catches a worker that entered a new blocking
                    // call after the first interrupt. The join comes first: Mono aborts the process
                    // when a second interrupt hits a thread still raising the first one.
                    Join(10);
                    Interrupt();
              } 
              catch (ThreadInterruptedException) {
                    // The waiting thread itself may be interrupted; this is logged and the wait
                    // continues.
                    logger.Debug("Interrupted while waiting for child thread to stop");
              }
            }
            return this.getStatus() == ThreadStatus.STOPPED;
        }

        public ThreadStatus getStatus() {
            return status;
        }
        public ThreadStatus Status
        {
            get { return this.getStatus(); }
        }

        
        /// <summary>
        /// Calls repeatUntilStop directly on the caller's thread a fixed number of times, without
        /// the run loop, the hooks or any status change. The first exception is written to the
        /// console and rethrown, which skips the remaining passes.
        /// </summary>
        public static void repeat(StoppableThread stoppableThread, int times){
           for(int i = 0; i < times; i++){
             try{
               stoppableThread.repeatUntilStop();        
             } catch(Exception e){
               Console.WriteLine(e.Message);
               throw(e);
             }
           }
        }
    }
}
