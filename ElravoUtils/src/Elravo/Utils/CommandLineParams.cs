namespace Elravo.Utils
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Globalization;

    #endregion

    /// <summary>
    /// Gives access to the switches of the current process. A switch is written <c>-name</c> or
    /// <c>-name=value</c>; names are compared without regard to case, arguments without a leading
    /// '-' are no switches.
    /// </summary>
    public static class CommandLineParams
    {
        #region Static Members

        private static readonly object sThisLock = new object();
        private static Dictionary<string, string> sSwitches;

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces the switches read from the process command line by those of the given
        /// arguments (the program's own arguments, without the executable).
        /// </summary>
        /// <param name="aArgs">The arguments to parse.</param>
        public static void Initialize(string[] aArgs)
        {
            var lSwitches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string lArg in aArgs)
            {
                if (lArg.Length < 2 || lArg[0] != '-')
                {
                    continue;
                }

                string lName = lArg.Substring(1);
                string lValue = string.Empty;
                int lSeparator = lName.IndexOf('=');
                if (lSeparator >= 0)
                {
                    lValue = lName.Substring(lSeparator + 1);
                    lName = lName.Substring(0, lSeparator);
                }
                // a later switch of the same name wins
                lSwitches[lName] = lValue;
            }

            lock (sThisLock)
            {
                sSwitches = lSwitches;
            }
        }

        /// <summary>
        /// Tells whether the switch was given, with or without a value.
        /// </summary>
        public static bool HasSwitch(string aName)
        {
            return GetSwitches().ContainsKey(aName);
        }

        /// <summary>
        /// Gets the value of the switch: null when the switch is absent, empty when it has no value.
        /// </summary>
        public static string GetSwitchValue(string aName)
        {
            string lValue;
            return GetSwitches().TryGetValue(aName, out lValue) ? lValue : null;
        }

        /// <summary>
        /// Gets the value of the switch, or the default when the switch is absent or has no value.
        /// </summary>
        public static string GetSwitchValue(string aName, string aDefaultValue)
        {
            string lValue = GetSwitchValue(aName);
            return string.IsNullOrEmpty(lValue) ? aDefaultValue : lValue;
        }

        /// <summary>
        /// Gets the decimal value of the switch, or the default when it is absent or not a number.
        /// </summary>
        public static int GetSwitchValueInt(string aName, int aDefaultValue)
        {
            int lValue;
            return int.TryParse(GetSwitchValue(aName), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue)
                ? lValue
                : aDefaultValue;
        }

        #endregion

        #region Private Methods

        private static Dictionary<string, string> GetSwitches()
        {
            lock (sThisLock)
            {
                if (sSwitches == null)
                {
                    string[] lCommandLine = Environment.GetCommandLineArgs();
                    var lArgs = new string[Math.Max(0, lCommandLine.Length - 1)];
                    Array.Copy(lCommandLine, 1, lArgs, 0, lArgs.Length);
                    Initialize(lArgs);
                }
                return sSwitches;
            }
        }

        #endregion
    }
}
