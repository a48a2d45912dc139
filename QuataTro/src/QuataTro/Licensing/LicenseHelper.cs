using System;
using Elravo.Utils.StaticUtils;

namespace QuataTro.Licensing
{
    public static class LicenseHelper
    {
        /// <summary>
        /// The machine binding sent to the license server and kept as a manifest's BindingKey:
        /// the upper-case hex MD5 of the machine name, the same for every call on one machine.
        /// </summary>
        public static string CreateQueryInfo()
        {
            return CryptoUtils.GetHashAsString(HashType.MD5, Environment.MachineName.ToUpperInvariant());
        }
    }
}
