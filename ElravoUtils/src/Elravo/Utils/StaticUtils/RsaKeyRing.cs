namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System.Collections.Generic;
    using System.Security.Cryptography;

    #endregion

    /// <summary>
    /// The process-wide set of named RSA keys. It starts empty: only keys registered at run time
    /// are known.
    /// </summary>
    public static class RsaKeyRing
    {
        #region Static Members

        private static readonly object sThisLock = new object();
        private static readonly Dictionary<string, RSAParameters> sPublicKeys = new Dictionary<string, RSAParameters>();
        private static readonly Dictionary<string, RSAParameters> sPrivateKeys = new Dictionary<string, RSAParameters>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the public key of that name; false (key unchanged) when none is registered.
        /// </summary>
        public static bool GetPublicKey(string aName, ref RSAParameters aKey)
        {
            return GetKey(sPublicKeys, aName, ref aKey);
        }

        /// <summary>
        /// Gets the private key of that name; false (key unchanged) when none is registered.
        /// </summary>
        public static bool GetPrivateKey(string aName, ref RSAParameters aKey)
        {
            return GetKey(sPrivateKeys, aName, ref aKey);
        }

        /// <summary>
        /// Registers (or replaces) a public key.
        /// </summary>
        public static void RegisterPublicKey(string aName, RSAParameters aKey)
        {
            lock (sThisLock)
            {
                sPublicKeys[aName] = aKey;
            }
        }

        /// <summary>
        /// Registers (or replaces) the public and the private key of a name.
        /// </summary>
        public static void RegisterKeyPair(string aName, RSAParameters aPublicKey, RSAParameters aPrivateKey)
        {
            lock (sThisLock)
            {
                sPublicKeys[aName] = aPublicKey;
                sPrivateKeys[aName] = aPrivateKey;
            }
        }

        #endregion

        #region Private Methods

        private static bool GetKey(Dictionary<string, RSAParameters> aKeys, string aName, ref RSAParameters aKey)
        {
            lock (sThisLock)
            {
                RSAParameters lKey;
                if (!aKeys.TryGetValue(aName, out lKey))
                {
                    return false;
                }
                aKey = lKey;
                return true;
            }
        }

        #endregion
    }
}
