using System;
using System.Security.Cryptography;
using System.Text;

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
            using (MD5 lMd5 = MD5.Create())
            {
                byte[] lHash = lMd5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return BitConverter.ToString(lHash).Replace("-", string.Empty);
            }
        }
    }
}
