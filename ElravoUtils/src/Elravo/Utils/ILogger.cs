using System;

namespace Elravo.Utils
{
	/// <summary>
	/// Writes log entries of the different levels. The text is combined with the arguments by
	/// composite formatting only when arguments are given; without them it is written as is, so
	/// finished text may hold braces. No method throws: loggers are called in catch blocks and on
	/// background threads.
	/// </summary>
	public interface ILogger
	{
		void Trace(string aFormat, params object[] aArgs);
		void Debug(string aFormat, params object[] aArgs);
		void Info(string aFormat, params object[] aArgs);
		void Attention(string aFormat, params object[] aArgs);
		void Warning(string aFormat, params object[] aArgs);
		void Error(string aFormat, params object[] aArgs);

		/// <summary>
		/// Writes the text as an error, followed by the exception with its stack trace.
		/// </summary>
		void DumpException(Exception aException, string aFormat, params object[] aArgs);
	}
}
