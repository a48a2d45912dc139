using System;
using System.Threading;
using Elravo.Utils;
using Elravo.Utils.Manifests;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// A worker of a WorkerManager, running on its own thread: StartWork builds up its work, then
	/// the thread runs the jobs of its Scheduler as they come due until the worker is stopped, and
	/// StopWork tears the work down (also after a failed start). Derived classes need a
	/// parameterless constructor and do their work in StartWork, not in the constructor.
	/// </summary>
	public abstract class BaseWorkerThread
	{
		// waits are cut to this length, so a changed clock delays a job by no more
		private static readonly TimeSpan cMaxWait = TimeSpan.FromMinutes(1);

		private readonly AutoResetEvent mWakeEvent = new AutoResetEvent(false);
		private readonly ManualResetEvent mStartedEvent = new ManualResetEvent(false);
		private volatile bool mStopRequested;
		private bool mStarted;
		private Thread mThread;

		#region Properties

		public string Name { get; private set; }

		/// <summary>
		/// The logger the manager started the worker with.
		/// </summary>
		public ILogger Logger { get; private set; }

		/// <summary>
		/// The jobs this worker's thread runs.
		/// </summary>
		public JobScheduler Scheduler { get; private set; }

		#endregion

		#region Construction

		protected BaseWorkerThread()
		{
			Name = GetType().Name;
			Logger = ApplicationManifest.GetLogger();
			Scheduler = new JobScheduler();
			Scheduler.JobAdded += () => mWakeEvent.Set();
		}

		#endregion

		#region Work

		/// <summary>
		/// Builds up the worker's work, on the worker's thread.
		/// </summary>
		/// <returns>false (or an exception) when the worker could not start.</returns>
		protected abstract bool StartWork();

		/// <summary>
		/// Tears down what StartWork built, on the worker's thread; also called after a failed
		/// start, so it must cope with a partial build-up.
		/// </summary>
		protected abstract void StopWork();

		#endregion

		#region Thread

		/// <summary>
		/// Starts the thread and waits until StartWork has returned.
		/// </summary>
		/// <returns>Whether StartWork succeeded.</returns>
		internal bool Start(ILogger aLogger)
		{
			Logger = aLogger;
			Scheduler.Logger = Logger;
			mThread = new Thread(ThreadLoop) { Name = Name, IsBackground = true };
			mThread.Start();
			mStartedEvent.WaitOne();
			return mStarted;
		}

		/// <summary>
		/// Asks the thread to end and waits until StopWork has returned.
		/// </summary>
		internal void Stop()
		{
			mStopRequested = true;
			mWakeEvent.Set();
			mThread.Join();
		}

		private void ThreadLoop()
		{
			try
			{
				mStarted = StartWork();
			}
			catch (Exception e)
			{
				Logger.DumpException(e, "Worker {0} failed to start", Name);
				mStarted = false;
			}
			mStartedEvent.Set();

			// after a failed start the thread waits for Stop, so StopWork follows the manager's StartFailed
			while (!mStopRequested)
			{
				DateTime lNext = mStarted ? Scheduler.RunDueJobs(DateTime.UtcNow) : DateTime.MaxValue;
				DateTime lNow = DateTime.UtcNow;
				TimeSpan lWait = lNext <= lNow ? TimeSpan.Zero : (lNext - lNow < cMaxWait ? lNext - lNow : cMaxWait);
				mWakeEvent.WaitOne(lWait);
			}

			try
			{
				StopWork();
			}
			catch (Exception e)
			{
				Logger.DumpException(e, "Worker {0} failed to stop", Name);
			}
		}

		#endregion
	}
}
