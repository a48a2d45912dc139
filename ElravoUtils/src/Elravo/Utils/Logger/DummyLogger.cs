using System;

namespace Elravo.Utils.Logger
{
	/// <summary>
	/// Discards every entry.
	/// </summary>
	public class DummyLogger : Logger
	{
		protected internal override void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText)
		{
		}
	}
}
