using System;
using System.IO;
using System.Text;

namespace Elravo.Utils.Logger
{
	/// <summary>
	/// Writes the entries into a text file, one line each, flushed at once. The folder is created
	/// when missing; other processes may read the file while it is written.
	/// </summary>
	public class FileLogger : Logger
	{
		private readonly object mThisLock = new object();
		private StreamWriter mWriter;

		#region Properties

		/// <summary>
		/// The format of the timestamp at the start of each line.
		/// </summary>
		public string TimeFormatString { get; set; }

		#endregion

		#region Construction

		public FileLogger(string aPath, bool aAppend)
		{
			TimeFormatString = "yyyy-MM-dd HH:mm:ss.fff";

			string lFolder = Path.GetDirectoryName(Path.GetFullPath(aPath));
			if (!string.IsNullOrEmpty(lFolder))
			{
				Directory.CreateDirectory(lFolder);
			}
			var lStream = new FileStream(aPath, aAppend ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			mWriter = new StreamWriter(lStream, new UTF8Encoding(false)) { AutoFlush = true };
		}

		#endregion

		protected internal override void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText)
		{
			string lLine = FormatLine(TimeFormatString, aTime, aType, aSource, aText);
			lock (mThisLock)
			{
				if (mWriter != null)
				{
					mWriter.WriteLine(lLine);
				}
			}
		}

		protected override void Dispose(bool aDisposing)
		{
			lock (mThisLock)
			{
				if (mWriter != null)
				{
					mWriter.Dispose();
					mWriter = null;
				}
			}
			base.Dispose(aDisposing);
		}
	}
}
