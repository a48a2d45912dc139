using System;

namespace Elravo.ServiceApi
{
	/// <summary>
	/// A piece of work a JobScheduler runs on its worker's thread when its NextRunTime has come.
	/// </summary>
	public abstract class SchedulerJob
	{
		#region Properties

		public string Name { get; set; }
		public SchedulingMode Mode { get; set; }

		/// <summary>
		/// The runs still to do; each run counts one down, at 0 the job leaves its scheduler.
		/// </summary>
		public int RunCount { get; set; }

		/// <summary>
		/// When the job is due next, in UTC; a new job is due at once.
		/// </summary>
		public DateTime NextRunTime { get; set; }

		#endregion

		#region Construction

		protected SchedulerJob()
		{
			Name = GetType().Name;
			RunCount = 1;
			NextRunTime = DateTime.MinValue;
		}

		#endregion

		protected abstract void DoWork();

		internal void Execute()
		{
			DoWork();
		}
	}
}
