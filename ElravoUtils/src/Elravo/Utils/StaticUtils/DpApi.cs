namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    #endregion

    /// <summary>
    /// Protects texts with the data protection API (ProtectedData). The description is kept
    /// inside the protected data, as ProtectedData has no field for it.
    /// </summary>
    public static class DpApi
    {
        #region Nested Types

        /// <summary>
        /// Whose key protects the data.
        /// </summary>
        public enum KeyType
        {
            /// <summary>The machine's key: any user of this machine can decrypt.</summary>
            KeyCurrentMachine
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Protects the value with the machine's key and returns the protected data as base64 text.
        /// </summary>
        public static string Encrypt(KeyType aKeyType, string aValue, string aEntropy, string aDescription)
        {
            var lPlain = new MemoryStream();
            using (var lWriter = new BinaryWriter(lPlain, Encoding.UTF8))
            {
                lWriter.Write(aDescription ?? string.Empty);
                lWriter.Write(aValue ?? string.Empty);
            }

            byte[] lProtected = ProtectedData.Protect(lPlain.ToArray(), GetEntropy(aEntropy), DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(lProtected);
        }

        /// <summary>
        /// Recovers a value protected by Encrypt; throws when the text is no such value.
        /// </summary>
        public static string Decrypt(string aValue, string aEntropy, out string aDescription)
        {
            byte[] lPlain = ProtectedData.Unprotect(Convert.FromBase64String(aValue), GetEntropy(aEntropy), DataProtectionScope.LocalMachine);
            using (var lReader = new BinaryReader(new MemoryStream(lPlain), Encoding.UTF8))
            {
                aDescription = lReader.ReadString();
                return lReader.ReadString();
            }
        }

        #endregion

        #region Private Methods

        private static byte[] GetEntropy(string aEntropy)
        {
            return string.IsNullOrEmpty(aEntropy) ? null : Encoding.UTF8.GetBytes(aEntropy);
        }

        #endregion
    }
}
