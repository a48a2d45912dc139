namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    #endregion

    /// <summary>
    /// Network helpers.
    /// </summary>
    public static class NetUtils
    {
        #region Public Methods

        /// <summary>
        /// Gets the name of this machine, with its DNS domain when it has one.
        /// </summary>
        public static string GetMachineName()
        {
            IPGlobalProperties lProperties = IPGlobalProperties.GetIPGlobalProperties();
            string lDomain = lProperties.DomainName;
            string lHost = string.IsNullOrEmpty(lProperties.HostName) ? Environment.MachineName : lProperties.HostName;
            if (string.IsNullOrEmpty(lDomain) || lDomain == "(none)" || lHost.EndsWith("." + lDomain, StringComparison.OrdinalIgnoreCase))
            {
                return lHost;
            }
            return lHost + "." + lDomain;
        }

        /// <summary>
        /// Gets an address of the host (a name or an address text); an IPv4 address is preferred,
        /// an IPv6 one is taken only when allowed. Null when the host cannot be resolved.
        /// </summary>
        /// <param name="aHost">The host name or address.</param>
        /// <param name="aAllowIpV6">Whether an IPv6 address may be returned.</param>
        public static IPAddress GetIpAddress(string aHost, bool aAllowIpV6)
        {
            IPAddress lAddress;
            if (IPAddress.TryParse(aHost, out lAddress))
            {
                return (lAddress.AddressFamily == AddressFamily.InterNetwork || aAllowIpV6) ? lAddress : null;
            }

            IPAddress[] lAddresses;
            try
            {
                lAddresses = Dns.GetHostAddresses(aHost);
            }
            catch (Exception)
            {
                return null;
            }

            IPAddress lIpV6 = null;
            foreach (IPAddress lCandidate in lAddresses)
            {
                if (lCandidate.AddressFamily == AddressFamily.InterNetwork)
                {
                    return lCandidate;
                }
                if (lIpV6 == null && lCandidate.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    lIpV6 = lCandidate;
                }
            }
            return aAllowIpV6 ? lIpV6 : null;
        }

        #endregion
    }
}
