namespace Elravo.ServiceApi
{
	/// <summary>
	/// How a SchedulerJob is run again (see JobScheduler.RunDueJobs).
	/// </summary>
	public enum SchedulingMode
	{
		/// <summary>
		/// Runs again at once (or at the NextRunTime its work sets) until RunCount runs are done.
		/// </summary>
		Repeat,

		/// <summary>
		/// Runs again only when its work moved NextRunTime ahead, until RunCount runs are done.
		/// </summary>
		UntilNextTime
	}
}
