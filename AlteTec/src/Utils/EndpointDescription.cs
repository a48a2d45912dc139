namespace AlteTec.Utils
{
    #region Namespace Imports

    using Elravo.Utils.Data;
    using Elravo.Utils.StaticUtils;

    #endregion

    /// <summary>
    /// Wraps the URL style connection strings
    /// </summary>
    public class EndpointDescription
    {
        #region Properties

        /// <summary>
        /// Gets the transporter name (scheme) of the string
        /// </summary>
        public string TransporterName { get; private set; }

        /// <summary>
        /// Gets the host adress from endpoint description
        /// </summary>
        public string HostPart { get; private set; }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Splits the connection string into host and path
        /// </summary>
        /// <param name="aUrl">URL formatted connection string</param>
	    public EndpointDescription(string aUrl)
	    {
            int lPos = aUrl.IndexOf("://");
            // A scheme is taken only when "://" follows at least one character, and it is
            // lowercased. "://host" leaves TransporterName null.
            if (lPos > 0)
            {
                this.TransporterName = aUrl.Substring(0, lPos).ToLower();
                aUrl = aUrl.Substring(lPos + 3);
            }
            
            // Get the host
            lPos = aUrl.IndexOf("/");
            if (lPos < 0)
            {
                this.HostPart = aUrl;
            }
            else
            {
                // Split urlinto host and path
                this.HostPart = aUrl.Substring(0, lPos);
                aUrl = aUrl.Substring(lPos + 1);
            }
		}
        #endregion
    }
}
