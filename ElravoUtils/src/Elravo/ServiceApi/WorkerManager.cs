using System;
using System.Collections.Generic;
using Elravo.Utils;

namespace Elravo.ServiceApi
{
	public delegate void WorkerEventHandler(BaseWorkerThread aWorker);

	/// <summary>
	/// Creates, starts and stops the workers of a service or in-process host. When a worker fails
	/// to start, StartFailed is raised and all workers are stopped again; Stopped is raised for
	/// each worker once its thread has ended.
	/// </summary>
	public class WorkerManager
	{
		private readonly object mThisLock = new object();
		private readonly List<KeyValuePair<Type, int>> mWorkerTypes = new List<KeyValuePair<Type, int>>();
		private readonly List<BaseWorkerThread> mWorkers = new List<BaseWorkerThread>();

		#region Properties and events

		public ILogger Logger { get; set; }

		public event WorkerEventHandler StartFailed;
		public event WorkerEventHandler Stopped;

		#endregion

		#region Workers

		public void AddWorker(Type aWorkerType)
		{
			AddWorker(aWorkerType, 1);
		}

		/// <param name="aWorkerType">A class derived from BaseWorkerThread.</param>
		/// <param name="aInstances">How many workers of the type StartAll starts; below 1 means one.</param>
		public void AddWorker(Type aWorkerType, int aInstances)
		{
			lock (mThisLock)
			{
				mWorkerTypes.Add(new KeyValuePair<Type, int>(aWorkerType, Math.Max(1, aInstances)));
			}
		}

		/// <summary>
		/// Creates the added workers and starts them one after the other, each waited for until
		/// its start-up is done. A failed start raises StartFailed, then stops all workers.
		/// </summary>
		public void StartAll(ILogger aLogger)
		{
			List<KeyValuePair<Type, int>> lTypes;
			lock (mThisLock)
			{
				lTypes = new List<KeyValuePair<Type, int>>(mWorkerTypes);
			}

			foreach (KeyValuePair<Type, int> lType in lTypes)
			{
				for (int i = 0; i < lType.Value; i++)
				{
					var lWorker = (BaseWorkerThread)Activator.CreateInstance(lType.Key);
					lock (mThisLock)
					{
						mWorkers.Add(lWorker);
					}
					aLogger.Info("Starting worker {0}", lWorker.Name);
					if (!lWorker.Start(aLogger))
					{
						aLogger.Error("Worker {0} failed to start", lWorker.Name);
						Raise(StartFailed, lWorker);
						StopAll();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Stops the workers in reverse order of their start.
		/// </summary>
		public void StopAll()
		{
			List<BaseWorkerThread> lWorkers;
			lock (mThisLock)
			{
				lWorkers = new List<BaseWorkerThread>(mWorkers);
				mWorkers.Clear();
			}
			lWorkers.Reverse();
			foreach (BaseWorkerThread lWorker in lWorkers)
			{
				lWorker.Stop();
				lWorker.Logger.Info("Worker {0} stopped", lWorker.Name);
				Raise(Stopped, lWorker);
			}
		}

		#endregion

		private static void Raise(WorkerEventHandler aHandler, BaseWorkerThread aWorker)
		{
			if (aHandler != null)
			{
				aHandler(aWorker);
			}
		}
	}
}
