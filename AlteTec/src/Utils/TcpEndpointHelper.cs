namespace AlteTec.Utils
{
    #region Namespace Imports

    using System.Net;
    using Elravo.Utils;
    using Elravo.Utils.StaticUtils;

    #endregion

    /// <summary>
    /// Helper class for processing endpoint descriptions 
    /// that are handed over from the service instance to the servers.
    /// </summary>
    public static class TcpEndpointHelper
    {
        /// <summary>
        /// The default TCP port
        /// </summary>
        private const int _DEF_TCP_PORT = Consts.DefaultServerPort;

        /// <summary>
        /// Parses an endpoings string description.
        /// </summary>
        /// <param name="aEndpoint">The endpoint description</param>
        /// <returns>The parsed IP endpoint or null on failure.</returns>
        public static IPEndPoint Parse(EndpointDescription aEndpoint)
        {
            // The endpoint type is dependend, so the implementation hast to deliver the specified
            // endpoint type on parsing. TCP implementation needs an TCP endpoint for example.

            // Get port
            int lPort;
            // The last ':' separates the host from the port, so an IPv6 host keeps its colons. Any
            // text after it must parse as a port number, or the default port is used.
            string lHost;
            int lPortSeperator = aEndpoint.HostPart.LastIndexOf(":");
            if (lPortSeperator < 0)
            {
                // No port
                lHost = aEndpoint.HostPart;
                lPort = _DEF_TCP_PORT;
            }
            else
            {
                // Port given
                lHost = aEndpoint.HostPart.Substring(0, lPortSeperator);
                // A port that does not parse falls back to the default rather than failing, so
                // "srv:abc" gives port 16707.
                if (!int.TryParse(aEndpoint.HostPart.Substring(lPortSeperator + 1), out lPort) || lPort < IPEndPoint.MinPort || lPort > IPEndPoint.MaxPort)
                {
                    lPort = _DEF_TCP_PORT;
                }
            }


            // Check predefined
            if (lHost == "0.0.0.0") 
            {
                return new IPEndPoint(IPAddress.Any, lPort);
            }

            if (lHost == "::0")
            {
                return new IPEndPoint(IPAddress.IPv6Any, lPort);
            }

            // Resolve hostname
            IPAddress lTmpIp = NetUtils.GetIpAddress(lHost, false);
            // A host the resolver cannot map ends in a null return, which callers treat as "host
            // not found".
            if (lTmpIp != null)
            {
                return new IPEndPoint(lTmpIp, lPort);
            }

            // Could not find endpoint
            return null;
        }

        /// <summary>
        /// Gets the port from the command line if a valid port is given. Otherwise returns the default port.
        /// </summary>
        /// <returns>The port for connection</returns>
        public static int GetPortFromCommandLine()
        {
            string lLocationPort = CommandLineParams.GetSwitchValue("listenport");
            int lPort;

            // Only ports 1024..65535 are taken. "80", "70000" or a missing switch all yield the
            // default port.
            if (!string.IsNullOrEmpty(lLocationPort) && int.TryParse(lLocationPort, out lPort))
            {
                // checks for unprivileged ports
                if(lPort > 1023 && lPort < 0x10000)
                {
                    return lPort;
                }
            }
            return _DEF_TCP_PORT;
        }

        /// <summary>
        /// Gets the listenadapter from the command line if given. Otherwise returns the default adapter (all adapters).
        /// </summary>
        /// <returns>The adapter for connection.</returns>
        public static string GetAdapterFromCommandLine()
        {
            return CommandLineParams.GetSwitchValue("adapter", "0.0.0.0");
        }
    }
}
