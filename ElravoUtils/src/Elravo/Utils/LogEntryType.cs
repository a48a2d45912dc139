namespace Elravo.Utils
{
	/// <summary>
	/// The level of a log entry, from the most detailed to the most severe. A logger writes the
	/// entries from its minimum level upwards.
	/// </summary>
	public enum LogEntryType
	{
		Details,
		Trace,
		Debug,
		Info,
		Attention,
		Warning,
		Error,
		ImplementationError
	}
}
