/*
 * Wraps a Thread for display and routes process-wide unhandled exceptions to one registered
 * handler. Registering subscribes to AppDomain.UnhandledException only while no handler is set;
 * otherwise it just replaces the handler, so the latest one gets each report, tagged with the
 * throwing thread.
 */
using System;
using System.Threading;

namespace Intuit.Spc.Foundations.Portability.Threading
{
    public class SpcfThread
    {
        private static readonly Object sSyncObj = new Object();
        private static ISpcfThreadUncaughtExceptionHandler sHandler = null;
        private Thread mThread;

        public SpcfThread(Thread thread)
        {
            mThread = thread;
        }

        /// <summary>
        /// From now on, hands every exception that no code catches, on any thread, to the handler.
        /// </summary>
        public static void InitializeUncaughtExceptionHandler(ISpcfThreadUncaughtExceptionHandler handler)
        {
            lock (sSyncObj)
            {
                // Subscribing only when no handler is set keeps the event from being attached
                // twice.
                if (sHandler == null)
                {
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                }
                sHandler = handler;
            }
        }

        private static void OnUnhandledException(Object sender, UnhandledExceptionEventArgs args)
        {
            //raised on the thread that threw
            sHandler.HandleException(new SpcfThread(Thread.CurrentThread), args.ExceptionObject as Exception);
        }

        public override String ToString()
        {
            // Uses the thread's name, or its managed ID when it has none, e.g. "Thread 7".
            return "Thread " + (mThread.Name ?? mThread.ManagedThreadId.ToString());
        }
    }
}
