using System;
using System.Collections.Generic;

namespace Elravo.Utils.Logger
{
	/// <summary>
	/// A named logger of the process-wide log hub. Every NitroLogger hands its entries, with its
	/// name as source, to the loggers attached to the hub (the console logger and the application's
	/// log file, see ManifestLauncherBase.Setup); with none attached the entries go nowhere.
	/// </summary>
	public class NitroLogger : Logger
	{
		private static readonly object sThisLock = new object();
		private static readonly Dictionary<string, NitroLogger> sLoggers = new Dictionary<string, NitroLogger>();
		private static readonly List<Logger> sTargets = new List<Logger>();

		#region Properties

		/// <summary>
		/// Whether Setup attaches the application's log file (LogPath + technical name + ".log").
		/// </summary>
		public static bool AutoAttachFileLogger { get; set; }

		#endregion

		#region Construction

		public NitroLogger(string aName)
		{
			Name = aName;
		}

		/// <summary>
		/// The logger of that name, created on first use.
		/// </summary>
		public static NitroLogger GetLogger(string aName)
		{
			lock (sThisLock)
			{
				NitroLogger lLogger;
				if (!sLoggers.TryGetValue(aName ?? string.Empty, out lLogger))
				{
					lLogger = new NitroLogger(aName);
					sLoggers.Add(aName ?? string.Empty, lLogger);
				}
				return lLogger;
			}
		}

		#endregion

		#region Targets

		internal static void AttachLogger(Logger aTarget)
		{
			lock (sThisLock)
			{
				sTargets.Add(aTarget);
			}
		}

		/// <summary>
		/// Detaches all targets and closes them.
		/// </summary>
		internal static void DetachAll()
		{
			Logger[] lTargets;
			lock (sThisLock)
			{
				lTargets = sTargets.ToArray();
				sTargets.Clear();
			}
			foreach (Logger lTarget in lTargets)
			{
				lTarget.Dispose();
			}
		}

		#endregion

		protected internal override void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText)
		{
			Logger[] lTargets;
			lock (sThisLock)
			{
				lTargets = sTargets.ToArray();
			}
			foreach (Logger lTarget in lTargets)
			{
				lTarget.WriteEntry(aTime, aType, aSource, aText);
			}
		}
	}
}
