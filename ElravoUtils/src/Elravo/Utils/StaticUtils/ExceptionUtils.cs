namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Text;

    #endregion

    /// <summary>
    /// Exception helpers.
    /// </summary>
    public static class ExceptionUtils
    {
        #region Public Methods

        /// <summary>
        /// Builds a report for developers: the heading, then type, message and stack trace of the
        /// exception and of each inner exception. The result is finished text, not a format.
        /// </summary>
        public static string BuildDevDump(this Exception aException, string aFormat, params object[] aArgs)
        {
            var lBuilder = new StringBuilder();
            lBuilder.AppendLine(Logger.Logger.FormatText(aFormat, aArgs));

            string lIndent = string.Empty;
            for (Exception e = aException; e != null; e = e.InnerException)
            {
                if (e != aException)
                {
                    lBuilder.Append(lIndent).AppendLine("Inner exception:");
                }
                lBuilder.Append(lIndent).Append(e.GetType().FullName).Append(": ").AppendLine(e.Message);
                if (e.StackTrace != null)
                {
                    foreach (string lLine in e.StackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        lBuilder.Append(lIndent).AppendLine(lLine);
                    }
                }
                lIndent += "  ";
            }
            return lBuilder.ToString();
        }

        #endregion
    }
}
