using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Utils;
using Elravo.Utils.Manifests;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// Holds the scheduled jobs of a worker and runs those that are due. Each BaseWorkerThread
	/// owns one and calls RunDueJobs on its thread; jobs may be added from any thread.
	/// </summary>
	public class JobScheduler
	{
		private readonly object mThisLock = new object();
		private readonly List<SchedulerJob> mJobs = new List<SchedulerJob>();
		private ILogger mLogger;

		/// <summary>
		/// Raised when a job was added (wakes the worker).
		/// </summary>
		internal event Action JobAdded;

		public ILogger Logger
		{
			get { return mLogger ?? ApplicationManifest.GetLogger(); }
			set { mLogger = value; }
		}

		/// <summary>
		/// Adds the job; a job already held is not added twice.
		/// </summary>
		public void AddJob(SchedulerJob aJob)
		{
			lock (mThisLock)
			{
				if (!mJobs.Contains(aJob))
				{
					mJobs.Add(aJob);
				}
			}
			Action lHandler = JobAdded;
			if (lHandler != null)
			{
				lHandler();
			}
		}

		/// <summary>
		/// Runs every job whose NextRunTime is not after aNow (UTC), once. After a run the job
		/// counts one run down and leaves when RunCount reaches 0, or, in UntilNextTime mode, when
		/// its work did not move NextRunTime after aNow. A job that throws is logged and counted
		/// like any other run.
		/// </summary>
		/// <returns>The earliest NextRunTime of the jobs left; DateTime.MaxValue when none.</returns>
		public DateTime RunDueJobs(DateTime aNow)
		{
			List<SchedulerJob> lDue;
			lock (mThisLock)
			{
				lDue = mJobs.Where(j => j.NextRunTime <= aNow).ToList();
			}

			foreach (SchedulerJob lJob in lDue)
			{
				try
				{
					lJob.Execute();
				}
				catch (Exception e)
				{
					Logger.DumpException(e, "Scheduled job {0} failed", lJob.Name);
				}

				lJob.RunCount--;
				if (lJob.RunCount <= 0 || (lJob.Mode == SchedulingMode.UntilNextTime && lJob.NextRunTime <= aNow))
				{
					lock (mThisLock)
					{
						mJobs.Remove(lJob);
					}
				}
			}

			lock (mThisLock)
			{
				return mJobs.Count == 0 ? DateTime.MaxValue : mJobs.Min(j => j.NextRunTime);
			}
		}
	}
}
