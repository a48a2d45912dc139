using System;
using System.ServiceProcess;
using System.Threading;
using Elravo.Utils;
using Elravo.Utils.Logger;
using Elravo.Utils.Manifests;
using Mono.Unix;
using Mono.Unix.Native;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// The host of a service program. With the "con" switch Run starts the workers in the console
	/// and stops them on Ctrl+C or SIGTERM (also without a terminal); otherwise Run hands the
	/// program to System.ServiceProcess, where mono-service (or the service control manager)
	/// starts and stops it.
	/// </summary>
	public class ServiceProgram : ServiceBase
	{
		private readonly Logger mLogger;
		private bool mStartFailed;

		#region Properties

		protected WorkerManager Manager { get; private set; }

		#endregion

		#region Construction

		public ServiceProgram(Logger aLogger)
		{
			mLogger = aLogger;
			Manager = new WorkerManager { Logger = aLogger };
			Manager.StartFailed += aWorker => mStartFailed = true;
			ServiceName = ApplicationManifest.Instance.ApplicationTechnicalName;
			CanStop = true;
			CanShutdown = true;
		}

		#endregion

		#region Overridables

		/// <summary>
		/// Called when the service (not the console program) starts, before the workers are added.
		/// </summary>
		protected virtual void BeforeServiceStartup()
		{
		}

		/// <summary>
		/// Adds the program's workers to the Manager.
		/// </summary>
		protected virtual void AddDefaultWorkerSet()
		{
		}

		#endregion

		#region Run

		/// <summary>
		/// Runs the program as service or console program; returns when it has stopped.
		/// </summary>
		public void Run()
		{
			if (CommandLineParams.HasSwitch("con"))
			{
				RunInConsole();
			}
			else
			{
				ServiceBase.Run(this);
			}
		}

		protected override void OnStart(string[] aArgs)
		{
			BeforeServiceStartup();
			if (!StartWorkers())
			{
				throw new InvalidOperationException("The workers of " + ServiceName + " failed to start.");
			}
		}

		protected override void OnStop()
		{
			Manager.StopAll();
		}

		protected override void OnShutdown()
		{
			Manager.StopAll();
		}

		private void RunInConsole()
		{
			if (!StartWorkers())
			{
				mLogger.Error("The workers failed to start");
				Environment.ExitCode = 1;
				return;
			}

			mLogger.Info("Running; Ctrl+C or SIGTERM stops");
			var lSignals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
			try
			{
				int lIndex = UnixSignal.WaitAny(lSignals, Timeout.Infinite);
				mLogger.Info("{0} received, stopping", lSignals[lIndex].Signum);
			}
			finally
			{
				foreach (UnixSignal lSignal in lSignals)
				{
					lSignal.Dispose();
				}
			}
			Manager.StopAll();
		}

		/// <returns>Whether all workers started (a failed start has stopped them again).</returns>
		private bool StartWorkers()
		{
			mStartFailed = false;
			AddDefaultWorkerSet();
			Manager.StartAll(mLogger);
			return !mStartFailed;
		}

		#endregion
	}
}
