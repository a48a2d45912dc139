namespace Elravo.Utils.AsyncHelper
{
    #region Namespace Imports

    using System;
    using System.Threading;

    #endregion

    /// <summary>
    /// An IAsyncResult carrying a value or an exception. The operation completes it once with
    /// SetAsCompleted; EndInvoke waits for that and returns the value or rethrows the exception.
    /// </summary>
    /// <typeparam name="T">The type of the result value.</typeparam>
    public class AsyncResultWithValue<T> : IAsyncResult
    {
        #region Constants

        private const int cStatePending = 0;
        private const int cStateCompletedSynchronously = 1;
        private const int cStateCompletedAsynchronously = 2;

        #endregion

        #region Fields

        private readonly AsyncCallback mCallback;
        private readonly object mState;
        private readonly object mParameters;
        private int mCompletedState = cStatePending;
        private ManualResetEvent mWaitHandle;
        private T mResult;
        private Exception mException;

        #endregion

        #region Constructor

        public AsyncResultWithValue(AsyncCallback aCallback, object aState, object aParameters)
        {
            mCallback = aCallback;
            mState = aState;
            mParameters = aParameters;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parameters given to the constructor.
        /// </summary>
        public object Parameters
        {
            get { return mParameters; }
        }

        public object AsyncState
        {
            get { return mState; }
        }

        public bool CompletedSynchronously
        {
            get { return Thread.VolatileRead(ref mCompletedState) == cStateCompletedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return Thread.VolatileRead(ref mCompletedState) != cStatePending; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (mWaitHandle == null)
                {
                    bool lDone = IsCompleted;
                    var lEvent = new ManualResetEvent(lDone);
                    if (Interlocked.CompareExchange(ref mWaitHandle, lEvent, null) != null)
                    {
                        // another thread created the event first
                        lEvent.Close();
                    }
                    else if (!lDone && IsCompleted)
                    {
                        // completed while the event was being created
                        mWaitHandle.Set();
                    }
                }
                return mWaitHandle;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Completes the operation with a result value.
        /// </summary>
        public void SetAsCompleted(T aResult, bool aCompletedSynchronously)
        {
            mResult = aResult;
            Complete(null, aCompletedSynchronously);
        }

        /// <summary>
        /// Completes the operation with an exception, rethrown by EndInvoke.
        /// </summary>
        public void SetAsCompleted(Exception aException, bool aCompletedSynchronously)
        {
            Complete(aException, aCompletedSynchronously);
        }

        /// <summary>
        /// Waits until the operation has completed and returns its value, or throws the exception
        /// it completed with.
        /// </summary>
        public T EndInvoke()
        {
            if (!IsCompleted)
            {
                AsyncWaitHandle.WaitOne();
            }

            if (mWaitHandle != null)
            {
                mWaitHandle.Close();
            }

            if (mException != null)
            {
                throw mException;
            }
            return mResult;
        }

        #endregion

        #region Private Methods

        private void Complete(Exception aException, bool aCompletedSynchronously)
        {
            mException = aException;
            int lPrevState = Interlocked.Exchange(ref mCompletedState,
                aCompletedSynchronously ? cStateCompletedSynchronously : cStateCompletedAsynchronously);
            if (lPrevState != cStatePending)
            {
                throw new InvalidOperationException("You can set a result only once");
            }

            if (mWaitHandle != null)
            {
                mWaitHandle.Set();
            }

            if (mCallback != null)
            {
                mCallback(this);
            }
        }

        #endregion
    }
}
