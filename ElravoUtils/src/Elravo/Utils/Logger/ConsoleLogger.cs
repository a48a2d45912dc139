using System;

namespace Elravo.Utils.Logger
{
	/// <summary>
	/// Writes the entries handed to it to standard output, one line each. Attached to the
	/// NitroLogger by ManifestLauncherBase when the console logger is wanted.
	/// </summary>
	internal class ConsoleLogger : Logger
	{
		private const string cTimeFormat = "HH:mm:ss.fff";

		protected internal override void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText)
		{
			Console.Out.WriteLine(FormatLine(cTimeFormat, aTime, aType, aSource, aText));
		}
	}
}
