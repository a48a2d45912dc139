namespace AlteTec
{
    #region Namespace Imports

    using AlteTec.Utils;
    using Elravo.Utils;

    #endregion

    /// <summary>
    /// Represents a network listener.
    /// </summary>
	public abstract class AclListenerBase
	{
        #region Properties
        /// <summary>
        /// Gets or sets the logger for debugging purpose
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets the associated server.
        /// </summary>
        public AclServer Server { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Binds the internal listener to the specified endpoint.
        /// </summary>
        /// <param name="aDescription">Endpoint description of the server</param>
	    public abstract void BindTo(EndpointDescription aDescription);

        /// <summary>
        /// Starts listening with the connection listener
        /// </summary>
        public abstract void StartListening();

        /// <summary>
        /// Stops listening with the connection listener
        /// </summary>
        public abstract void StopListening();
        #endregion

        #region Constructor and Destructor
        #endregion
    }
}
