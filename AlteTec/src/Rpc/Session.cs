namespace AlteTec.Rpc
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;

    #endregion
    
    /// <summary>
    /// Represents a client session
    /// </summary>
    public class Session : IDisposable
    {
        #region Properties
        /// <summary>
        /// Gets or sets the state of the session
        /// </summary>
        public SessionState State { get; set; }

        /// <summary>
        /// Gets or sets the flag if the session is authenticated on the server
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Gets the time of the last activity for this session.
        /// </summary>
        public DateTime LastActive { get; private set; }

        /// <summary>
        /// Gets the bound connection id
        /// </summary>
        public int ConnectionId { get; set; }
        
        /// <summary>
        /// Gets or sets the username of the logged in user session
        /// </summary>
        public string Username { get; set; }
        
        /// <summary>
        /// Gets or sets a salt
        /// </summary>
        public string Salt { get; set; }

        /// <summary>
        /// Gets the unique session ID
        /// </summary>
        public Guid SessionId { get; private set; }

        /// <summary>
        /// Gets a list of additional custom properties
        /// </summary>
        public Dictionary<string, object> CustomProperties { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates the last active timestamp
        /// </summary>
        public void Touch()
        {
            // UTC keeps LastActive comparable across local time zone or daylight saving changes.
            this.LastActive = DateTime.UtcNow;
        }

        /// <summary>
        /// Invalidates the current session.
        /// </summary>
        public virtual void Invalidate()
        {
            this.State = SessionState.Active;
            // Only login data and custom properties are reset. SessionId, ConnectionId and Salt
            // stay as they were.
            this.CustomProperties.Clear();
            this.Username = null;
            this.IsAuthenticated = false;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new session
        /// </summary>
        public Session()
        {
            // Stored in UTC, the same as Touch.
            this.LastActive = DateTime.UtcNow;
            this.State = SessionState.Active;
            this.IsAuthenticated = false;
            // A new Guid per instance. The private setter means nothing outside this class can
            // replace it.
            this.SessionId = System.Guid.NewGuid();
            // CustomProperties is never null after construction, so Invalidate can clear it
            // without a check.
            this.CustomProperties = new Dictionary<string, object>(); 
        }

        /// <summary>
        /// Performs cleanup of the session data
        /// </summary>
        /// <param name="aDisposing"></param>
        protected virtual void Dispose(bool aDisposing)
        {
        }


        /// <summary>
        /// Performs cleanup of session data
        /// </summary>
        public void Dispose()
        {
            // If a subclass adds a finalizer, SuppressFinalize keeps it from running again after
            // an explicit Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
