namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Threading;

    #endregion

    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        #region Public Methods

        /// <summary>
        /// Gets a label of the thread for log lines: its name (if any) and managed id.
        /// </summary>
        public static string ThreadIdName(this Thread aThread)
        {
            return string.IsNullOrEmpty(aThread.Name)
                ? string.Format("T{0}", aThread.ManagedThreadId)
                : string.Format("{0}(T{1})", aThread.Name, aThread.ManagedThreadId);
        }

        /// <summary>
        /// Writes the bytes as hex digits, two upper case digits per byte.
        /// </summary>
        public static string BytesToHexString(byte[] aBytes)
        {
            return BytesToHexString(aBytes, 0, aBytes.Length);
        }

        /// <summary>
        /// Writes the bytes from the offset to the end as hex digits.
        /// </summary>
        public static string BytesToHexString(byte[] aBytes, int aOffset)
        {
            return BytesToHexString(aBytes, aOffset, aBytes.Length - aOffset);
        }

        /// <summary>
        /// Writes count bytes from the offset as hex digits.
        /// </summary>
        public static string BytesToHexString(byte[] aBytes, int aOffset, int aCount)
        {
            var lBuilder = new StringBuilder(aCount * 2);
            for (int i = aOffset; i < aOffset + aCount; ++i)
            {
                lBuilder.Append(aBytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// Reads hex digits (two per byte, either case) into a new array; null gives null.
        /// </summary>
        public static byte[] HexStringToByteArray(string aHex)
        {
            if (aHex == null)
            {
                return null;
            }

            var lResult = new byte[aHex.Length / 2];
            HexStringToByteArray(aHex, lResult, 0);
            return lResult;
        }

        /// <summary>
        /// Reads hex digits (two per byte) into the target, starting at the offset.
        /// </summary>
        public static void HexStringToByteArray(string aHex, byte[] aTarget, int aOffset)
        {
            for (int i = 0; i + 1 < aHex.Length; i += 2)
            {
                aTarget[aOffset + i / 2] = byte.Parse(aHex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Splits the text at the separator, trims the items and drops the empty ones:
        /// "A, , B" split at "," gives "A" and "B".
        /// </summary>
        public static string[] SplitAndTrim(this string aText, string aSeparator, TrimmingType aTrimming = TrimmingType.Soft, CleanupType aCleanup = CleanupType.RemoveEmpty)
        {
            var lResult = new List<string>();
            foreach (string lItem in aText.Split(new[] { aSeparator }, StringSplitOptions.None))
            {
                string lTrimmed = aTrimming == TrimmingType.Soft ? lItem.Trim() : lItem;
                if (aCleanup == CleanupType.RemoveEmpty && lTrimmed.Length == 0)
                {
                    continue;
                }
                lResult.Add(lTrimmed);
            }
            return lResult.ToArray();
        }

        /// <summary>
        /// Gets the plain text of a secure string; null gives null.
        /// </summary>
        public static string SecureStringToString(SecureString aValue)
        {
            if (aValue == null)
            {
                return null;
            }

            IntPtr lPtr = Marshal.SecureStringToGlobalAllocUnicode(aValue);
            try
            {
                return Marshal.PtrToStringUni(lPtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(lPtr);
            }
        }

        /// <summary>
        /// Makes a read-only secure string of the text; null gives null.
        /// </summary>
        public static SecureString ToSecureString(this string aValue)
        {
            if (aValue == null)
            {
                return null;
            }

            var lResult = new SecureString();
            foreach (char c in aValue)
            {
                lResult.AppendChar(c);
            }
            lResult.MakeReadOnly();
            return lResult;
        }

        /// <summary>
        /// Splits a dotted version into its numbers: "1.2.3" gives {1, 2, 3}. Null or empty gives
        /// an empty array; a part that is no number counts as 0.
        /// </summary>
        public static int[] ConvertVersionToNumbers(string aVersion)
        {
            if (string.IsNullOrEmpty(aVersion))
            {
                return new int[0];
            }

            string[] lParts = aVersion.Split('.');
            var lResult = new int[lParts.Length];
            for (int i = 0; i < lParts.Length; ++i)
            {
                int.TryParse(lParts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lResult[i]);
            }
            return lResult;
        }

        #endregion
    }
}
