namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;

    #endregion

    /// <summary>
    /// File and path helpers.
    /// </summary>
    public static class FileUtils
    {
        #region Public Methods

        /// <summary>
        /// Reads the whole file.
        /// </summary>
        public static byte[] ReadFileIntoBuffer(string aPath)
        {
            return File.ReadAllBytes(aPath);
        }

        /// <summary>
        /// Writes the data to the file, replacing it.
        /// </summary>
        public static void WriteBufferToFile(byte[] aData, string aPath)
        {
            File.WriteAllBytes(aPath, aData);
        }

        /// <summary>
        /// Makes a full folder path that ends with a directory separator, so file names can be
        /// appended.
        /// </summary>
        public static string CleanPath(string aPath)
        {
            string lPath = Path.GetFullPath(aPath);
            if (!lPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !lPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                lPath += Path.DirectorySeparatorChar;
            }
            return lPath;
        }

        /// <summary>
        /// Makes a text usable as file name: characters a file name cannot hold become '_'.
        /// </summary>
        public static string ToFilename(string aText)
        {
            char[] lInvalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            var lBuilder = new StringBuilder((aText ?? string.Empty).Trim());
            for (int i = 0; i < lBuilder.Length; ++i)
            {
                if (Array.IndexOf(lInvalid, lBuilder[i]) >= 0)
                {
                    lBuilder[i] = '_';
                }
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// Gets the dotted file version of the file, all four fields.
        /// </summary>
        public static string GetVersionString(string aPath)
        {
            return GetVersionString(aPath, false, 4);
        }

        /// <summary>
        /// Gets the dotted version of the file with the given number of fields.
        /// </summary>
        /// <param name="aPath">The file.</param>
        /// <param name="aProductVersion">Whether the product version is taken instead of the file version.</param>
        /// <param name="aFieldCount">The number of fields.</param>
        public static string GetVersionString(string aPath, bool aProductVersion, int aFieldCount)
        {
            FileVersionInfo lInfo = FileVersionInfo.GetVersionInfo(aPath);
            int[] lFields = aProductVersion
                ? new[] { lInfo.ProductMajorPart, lInfo.ProductMinorPart, lInfo.ProductBuildPart, lInfo.ProductPrivatePart }
                : new[] { lInfo.FileMajorPart, lInfo.FileMinorPart, lInfo.FileBuildPart, lInfo.FilePrivatePart };
            return string.Join(".", lFields.Take(aFieldCount));
        }

        #endregion
    }
}
