namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Threading;
    using Elravo.Utils.Manifests;

    #endregion

    /// <summary>
    /// Checks for unexpected states; failures are reported to the application log, never thrown.
    /// </summary>
    public static class DebugUtils
    {
        #region Static Members

        private static int sFinalizerThreadId;
        private static int sProbeStarted;

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells whether the calling thread is the runtime's finalizer thread.
        /// </summary>
        public static bool InFinalizerThread()
        {
            if (Thread.VolatileRead(ref sFinalizerThreadId) == 0 && Interlocked.Exchange(ref sProbeStarted, 1) == 0)
            {
                // the finalizer thread makes itself known by finalizing a probe. The probe is made
                // on a thread of its own, so no stack slot of the caller keeps it alive. Called on
                // the finalizer thread itself, the wait returns at once and the probe runs later.
                var lProbeThread = new Thread(() => new FinalizerProbe());
                lProbeThread.Start();
                lProbeThread.Join();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return Thread.CurrentThread.ManagedThreadId == Thread.VolatileRead(ref sFinalizerThreadId);
        }

        /// <summary>
        /// Reports the message when the condition is false; returns the condition.
        /// </summary>
        public static bool Verify(bool aCondition, string aMessage)
        {
            if (!aCondition)
            {
                Report("Verification failed: " + aMessage);
            }
            return aCondition;
        }

        /// <summary>
        /// Reports an unexpected state.
        /// </summary>
        public static void Fail(string aFormat, params object[] aArgs)
        {
            Report("Failure: " + Logger.Logger.FormatText(aFormat, aArgs));
        }

        #endregion

        #region Private Methods

        private static void Report(string aText)
        {
            ApplicationManifest.GetLogger().Error("{0}{1}{2}", aText, Environment.NewLine, Environment.StackTrace);
        }

        #endregion

        #region Nested Types

        private sealed class FinalizerProbe
        {
            ~FinalizerProbe()
            {
                Thread.VolatileWrite(ref sFinalizerThreadId, Thread.CurrentThread.ManagedThreadId);
            }
        }

        #endregion
    }
}
