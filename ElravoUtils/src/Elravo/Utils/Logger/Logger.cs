using System;
using System.Text;
using Elravo.Utils.Manifests;

namespace Elravo.Utils.Logger
{
	/// <summary>
	/// Base of all loggers: filters the entries by level, formats them and hands them to
	/// WriteEntry. By default the entries from Debug upwards are written; SetFullLogging adds
	/// Trace and Details. No public method throws.
	/// </summary>
	public abstract class Logger : ILogger, IDisposable
	{
		private volatile LogEntryType mMinimumLevel = LogEntryType.Debug;

		#region Properties

		/// <summary>
		/// The application logger, the same one ApplicationManifest.GetLogger() returns.
		/// </summary>
		public static Logger AppLogger
		{
			get { return ApplicationManifest.AppLogger; }
		}

		/// <summary>
		/// The source written with each entry; null for none.
		/// </summary>
		protected string Name { get; set; }

		#endregion

		#region Entries

		public void AddEntry(LogEntryType aType, string aFormat, params object[] aArgs)
		{
			if (aType < mMinimumLevel)
			{
				return;
			}
			Write(aType, FormatText(aFormat, aArgs));
		}

		public void Trace(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Trace, aFormat, aArgs);
		}

		public void Debug(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Debug, aFormat, aArgs);
		}

		public void Info(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Info, aFormat, aArgs);
		}

		public void Attention(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Attention, aFormat, aArgs);
		}

		public void Warning(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Warning, aFormat, aArgs);
		}

		public void Error(string aFormat, params object[] aArgs)
		{
			AddEntry(LogEntryType.Error, aFormat, aArgs);
		}

		public void DumpException(Exception aException, string aFormat, params object[] aArgs)
		{
			if (LogEntryType.Error < mMinimumLevel)
			{
				return;
			}
			Write(LogEntryType.Error, FormatText(aFormat, aArgs) + Environment.NewLine + aException);
		}

		/// <summary>
		/// Writes every level from now on, Trace and Details included.
		/// </summary>
		public void SetFullLogging()
		{
			mMinimumLevel = LogEntryType.Details;
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes one entry that passed the level filter. Called from any thread; exceptions are
		/// caught by the caller.
		/// </summary>
		protected internal abstract void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText);

		private void Write(LogEntryType aType, string aText)
		{
			try
			{
				WriteEntry(DateTime.Now, aType, Name, aText);
			}
			catch
			{
				// a logger must never throw
			}
		}

		/// <summary>
		/// Composite formatting only when arguments are given; a format that does not fit its
		/// arguments is written as is, followed by the arguments.
		/// </summary>
		internal static string FormatText(string aFormat, object[] aArgs)
		{
			if (aArgs == null || aArgs.Length == 0)
			{
				return aFormat ?? string.Empty;
			}
			try
			{
				return string.Format(aFormat ?? string.Empty, aArgs);
			}
			catch (FormatException)
			{
				var lText = new StringBuilder(aFormat);
				foreach (object lArg in aArgs)
				{
					lText.Append(" | ").Append(lArg);
				}
				return lText.ToString();
			}
		}

		/// <summary>
		/// One log line: time, level, source (when given) and text.
		/// </summary>
		protected static string FormatLine(string aTimeFormat, DateTime aTime, LogEntryType aType, string aSource, string aText)
		{
			return string.IsNullOrEmpty(aSource)
				? string.Format("{0} {1,-9} {2}", aTime.ToString(aTimeFormat), aType, aText)
				: string.Format("{0} {1,-9} [{2}] {3}", aTime.ToString(aTimeFormat), aType, aSource, aText);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Flushes and closes what the logger writes to.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool aDisposing)
		{
		}

		#endregion
	}
}
