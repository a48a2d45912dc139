namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    #endregion

    /// <summary>
    /// Conversions of byte data.
    /// </summary>
    public static class ConversionUtils
    {
        #region Constants

        private const int cBytesPerLine = 16;

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes a readable dump of all bytes, with addresses and characters.
        /// </summary>
        public static string CreateHexDump(byte[] aData)
        {
            if (aData == null)
            {
                return string.Empty;
            }
            return CreateHexDump(aData, 0, aData.Length, 0, true, true);
        }

        /// <summary>
        /// Makes a readable dump of count bytes from the offset, 16 per line.
        /// </summary>
        /// <param name="aData">The data.</param>
        /// <param name="aOffset">The first byte to dump.</param>
        /// <param name="aCount">The number of bytes to dump.</param>
        /// <param name="aBaseAddress">The address shown for the first byte.</param>
        /// <param name="aShowAddress">Whether each line starts with its address.</param>
        /// <param name="aShowCharacters">Whether each line ends with the bytes as characters.</param>
        public static string CreateHexDump(byte[] aData, int aOffset, int aCount, int aBaseAddress, bool aShowAddress, bool aShowCharacters)
        {
            var lBuilder = new StringBuilder();
            for (int lLine = 0; lLine < aCount; lLine += cBytesPerLine)
            {
                int lLineCount = Math.Min(cBytesPerLine, aCount - lLine);
                if (aShowAddress)
                {
                    lBuilder.AppendFormat("{0:X8}  ", aBaseAddress + lLine);
                }
                for (int i = 0; i < cBytesPerLine; ++i)
                {
                    lBuilder.Append(i < lLineCount ? aData[aOffset + lLine + i].ToString("X2") + " " : "   ");
                }
                if (aShowCharacters)
                {
                    lBuilder.Append(' ');
                    for (int i = 0; i < lLineCount; ++i)
                    {
                        byte b = aData[aOffset + lLine + i];
                        lBuilder.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
                    }
                }
                lBuilder.AppendLine();
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// Compresses the data with gzip.
        /// </summary>
        public static byte[] CompressGzip(byte[] aData)
        {
            using (var lOutput = new MemoryStream())
            {
                using (var lZip = new GZipStream(lOutput, CompressionMode.Compress, true))
                {
                    lZip.Write(aData, 0, aData.Length);
                }
                return lOutput.ToArray();
            }
        }

        /// <summary>
        /// Decompresses gzip data.
        /// </summary>
        public static byte[] DecompressGzip(byte[] aData)
        {
            using (var lZip = new GZipStream(new MemoryStream(aData), CompressionMode.Decompress))
            using (var lOutput = new MemoryStream())
            {
                lZip.CopyTo(lOutput);
                return lOutput.ToArray();
            }
        }

        #endregion
    }
}
