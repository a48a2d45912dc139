namespace QuataTro.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Reflection;
    using Elravo.Utils.StaticUtils;
    using Microsoft.Win32;

    #endregion

    /// <summary>
    /// Application-wide helpers.
    /// </summary>
    public static class GeneralUtils
    {
        #region Constants

        private const string cWindowsVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string cProductIdValue = "DigitalProductId";

        #endregion

        #region Public Methods

        /// <summary>
        /// Compares two versions number by number, a missing number counting as 0; the sign
        /// follows CompareTo.
        /// </summary>
        public static int CompareVersionNumbers(int[] aVersionA, int[] aVersionB)
        {
            for (int i = 0; i < Math.Max(aVersionA.Length, aVersionB.Length); ++i)
            {
                int a = i < aVersionA.Length ? aVersionA[i] : 0;
                int b = i < aVersionB.Length ? aVersionB[i] : 0;
                if (a != b)
                {
                    return a.CompareTo(b);
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the dotted file version of the running application.
        /// </summary>
        public static string GetAppVersionString()
        {
            Assembly lAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return FileUtils.GetVersionString(lAssembly.Location);
        }

        /// <summary>
        /// Gets the Windows product key data of this machine (the DigitalProductId registry
        /// value); null where the system has none, as on Linux.
        /// </summary>
        public static byte[] GetWindowsProductKeyData()
        {
            using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(cWindowsVersionKey))
            {
                return lKey == null ? null : lKey.GetValue(cProductIdValue) as byte[];
            }
        }

        #endregion
    }
}
