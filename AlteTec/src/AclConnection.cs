namespace AlteTec
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Net.Security;
    using System.Text;
    using System.Threading;
    using AlteTec.Authenticators;
    using AlteTec.Message;
    using AlteTec.Processors;
    using Elravo.Utils;
    using Elravo.Utils.AsyncHelper;
    using Elravo.Utils.Data;
    using Elravo.Utils.Manifests;
    using Elravo.Utils.StaticUtils;

    #endregion

    /// <summary>
    /// Base class for all communication provider implementations
    /// </summary>
    /// <remarks>
    /// From a base network programming POV it represents an open connection or a 
    /// connection request that is in progress. Clients create an outgoing connection,
    /// e.g over tcp sockets or named pipes. Servers that accepted the incoming request
    /// create an incoming connection.
    /// </remarks>
    public class AclConnection : IDisposable
    {
        #region Events

        /// <summary>
        /// Fires on connection lose
        /// </summary>
        public event EventHandler OnDisconnected;

        #endregion
        #region Properties

        /// <summary>
        /// Gets the connection state
        /// </summary>
        public ConnectionState State { get; protected set; }

        /// <summary>
        /// Gets the last error object, that makes the Manager CloseConnection() function to be called.
        /// </summary>
        public Exception LastException { get; protected set; }

        /// <summary>
        /// Gets the the manager object, the connection belongs to.
        /// </summary>
        public AclManager Manager { get; protected set; }

        /// <summary>
        /// Gets the authenticated data stream for reading or writing messages into the stream.
        /// </summary>
        public AuthenticatedStream DataStream
        {
            get
            {
                // This is read through EndPoint on every access, so it always reflects the
                // endpoint's current stream.
                return EndPoint.DataStream;
            }
        }

        /// <summary>
        /// Gets the connection information.
        /// </summary>
        public ConnectionInfo Info { get; protected set; }

        /// <summary>
        /// Gets the salt of this connection (for client processes)
        /// </summary>
        public string Salt { get; protected set; }
        
        /// <summary>
        /// READ / WRITE: Timeout for synchronous messages
        /// </summary>
        public int RequestTimeout { get; set; }

        /// <summary>
        /// READ / WRITE: 
        /// If true, 'exception' messages will be transformed to .NET exceptions and thrown accordingly
        /// </summary>
        public bool ThrowRequestExceptions { get; set; }

        /// <summary>
        /// Gets or sets the name of the connnection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the message handler
        /// </summary>
        protected MessageHandler MessageHandler { get; set; }

        /// <summary>
        /// Gets the data and message container.
        /// </summary>
        protected AclEndpointBase EndPoint { get; set; }
        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes the connection information.
        /// </summary>
        /// <param name="aEndPoint">end point that specifies the remote host to connect to.</param>
        /// <param name="aManager">the manager instance that belongs to this connection.</param>
        public AclConnection(AclEndpointBase aEndPoint, AclManager aManager) : this(aEndPoint, aManager, new MessageHandler(null))
        {}

        /// <summary>
        /// Sets the end point and message handler.
        /// </summary>
        /// <param name="aEndPoint">end point that specifies the remote host to connect to.</param>
        /// <param name="aManager">the manager instance that belongs to this connection.</param>
        /// <param name="aMessageHandler">The message handler to use</param>
        public AclConnection(AclEndpointBase aEndPoint, AclManager aManager, MessageHandler aMessageHandler)
        {
            this.EndPoint = aEndPoint;
            this.MessageHandler = aMessageHandler;
            this.Manager = aManager;

            // This default applies to the Request and BeginRequest overloads that take no explicit
            // timeout.
            this.RequestTimeout = Consts.RequestTimeout;
            // By default an ExceptionMessage reply completes the request with its exception
            // instead of being returned as a response.
            this.ThrowRequestExceptions = true;
        }

        /// <summary>
        /// Closes the connection. The destructor will call ConnectionWasClosed() if necessary.
        /// </summary>
        ~AclConnection()
        {
            // Dispose(bool) ignores its flag, so finalization runs the same Disconnect and event
            // cleanup as an explicit Dispose.
            Dispose(false);
        }
        #endregion

        #region Remoting Methods

	    /// <summary>
	    /// Checks if there are data waiting to be send.
	    /// </summary>
	    /// <returns>true if there is at least one packet, otherwise false.</returns>
        public bool CanRead()
        {
            return this.EndPoint.CanRead();
        }
        #endregion

        #region Send Messages

        /// <summary>
        /// Posts the given message to the crossover list.
        /// </summary>
        /// <param name="aMessage">Posted message</param>
        public void PostMessage(MessageBase aMessage)
        {
            try
            {
                // A failure while posting closes the connection instead of propagating, so the
                // caller sees no exception.
                this.MessageHandler.PostMessage(aMessage, Info);
            }
            catch (Exception lException)
            {
                CloseConnection(lException, true);
            }
        }
        #endregion

        #region Request Methods
        
        /// <summary>
        /// Sends a message to a client and waits for an answer for the time specified
        /// </summary>
        /// <param name="aMessage">message to handle</param>
        /// <returns>response message</returns>
        /// <exception cref="RequestTimeoutException">If request timed out</exception>
        /// <exception cref="NotConnectedException">If client is disconnected</exception>
        public MessageBase Request(MessageBase aMessage)
        {
            // The synchronous form is BeginRequest followed by a blocking EndRequest. The work
            // runs on a pool thread while the caller waits.
            return EndRequest(BeginRequest(aMessage, RequestTimeout, null, null));
        }

        /// <summary>
        /// Sends a message to a client and waits for an answer for the time specified
        /// </summary>
        /// <param name="aMessage">message to handle</param>
        /// <param name="aTimeOut">Timeout for this request only</param>
        /// <returns>response message</returns>
        /// <exception cref="RequestTimeoutException">If request timed out</exception>
        /// <exception cref="NotConnectedException">If client is disconnected</exception>
        public MessageBase Request(MessageBase aMessage, int aTimeOut)
        {
            return EndRequest(BeginRequest(aMessage, aTimeOut, null, null));
        }


        /// <summary>
        /// Performs an async request
        /// </summary>
        /// <param name="aMessage">Request message</param>
        /// <param name="aCallback">Async Callback</param>
        /// <param name="aState">Async State</param>
        /// <returns>Async Result</returns>
        public IAsyncResult BeginRequest(MessageBase aMessage, AsyncCallback aCallback, object aState)
        {
            return BeginRequest(aMessage, RequestTimeout, aCallback, aState);
        }

        /// <summary>
        /// Performs an async request
        /// </summary>
        /// <param name="aMessage">Request message</param>
        /// <param name="aTimeout">Timeout for this request only</param>
        /// <param name="aCallback">Async Callback</param>
        /// <param name="aState">Async State</param>
        /// <returns>Async Result</returns>
        public IAsyncResult BeginRequest(MessageBase aMessage, int aTimeout, AsyncCallback aCallback, object aState)
        {
            RequestArgs lArgs = new RequestArgs();
            lArgs.mMessage = aMessage;
            lArgs.mTimeout = aTimeout;
            AsyncResultWithValue<MessageBase> lResult = new AsyncResultWithValue<MessageBase>(aCallback, aState, lArgs);

            // The request runs on a thread-pool thread, and completion and any callback happen
            // there.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteRequest), lResult);

            return lResult;
        }

        /// <summary>
        /// Completes a request
        /// </summary>
        /// <param name="aAsyncResult">async result</param>
        /// <returns>response message</returns>
        public MessageBase EndRequest(IAsyncResult aAsyncResult)
        {
            AsyncResultWithValue<MessageBase> lResult = aAsyncResult as AsyncResultWithValue<MessageBase>;
           
            if (lResult == null)
            {
                // Only results created by BeginRequest are accepted.
                throw new NullReferenceException("AsyncResult is either null or of wrong type");
            }

            // This waits for the result that ExecuteRequest completes.
            return lResult.EndInvoke();
        }

        /// <summary>
        /// Executes the request within a pool thread
        /// </summary>
        /// <param name="aAsyncResult">Async callback</param>
        private void ExecuteRequest(object aAsyncResult)
        {
            AsyncResultWithValue<MessageBase> lAsyncResult = (AsyncResultWithValue<MessageBase>) aAsyncResult;
            try
            {
                RequestArgs lArgs = lAsyncResult.Parameters as RequestArgs;
                MessageBase lMessage = lArgs.mMessage;
                int lTimeout = lArgs.mTimeout;
                MessageBase lResult = null;

                // State is checked once before sending. A connection that is not Connected
                // completes with NotConnectedException and nothing is sent.
                if (State == ConnectionState.Connected)
                {
                    lResult = MessageHandler.Request(lMessage, Info, lTimeout);

                    // A null reply from the message handler is treated as a timeout.
                    if (lResult == null)
                    {
                        lAsyncResult.SetAsCompleted(new RequestTimeoutException(), false);
                    }
                    else if (lResult is ExceptionMessage && ThrowRequestExceptions)
                    {
                        // The exception is used only when ThrowRequestExceptions is set. Otherwise
                        // the ExceptionMessage is returned as a normal response.
                        lAsyncResult.SetAsCompleted(((ExceptionMessage)lResult).Exception, false);
                    }
                    else
                    {
                        lAsyncResult.SetAsCompleted(lResult, true);
                    }
                }
                else
                {
                    lAsyncResult.SetAsCompleted(new NotConnectedException(), false);
                }
            }
            catch (Exception lException)
            {
                // An unexpected failure closes the whole connection first, so the waiter sees the
                // exception only after the connection is already closed.
                CloseConnection(lException, true);
                lAsyncResult.SetAsCompleted(lException, false);
            }
        }

        /// <summary>
        /// Aborts an async request
        /// </summary>
        /// <param name="aAsyncResult">The async result instance</param>
        public void AbortRequest(IAsyncResult aAsyncResult)
        {
            AsyncResultWithValue<MessageBase> lAsyncResult = (AsyncResultWithValue<MessageBase>)aAsyncResult;
            RequestArgs lArgs = lAsyncResult.Parameters as RequestArgs;
            // The abort is keyed by the request message's MessageId, so that id must still match
            // the one the message was sent with. A foreign IAsyncResult throws
            // InvalidCastException at the cast.
            this.MessageHandler.AbortRequest(lArgs.mMessage.MessageId);
        }

        /// <summary>
        /// Holds request arguments
        /// </summary>
        private class RequestArgs
        {
            /// <summary>
            /// The actual message
            /// </summary>
            public MessageBase mMessage;

            /// <summary>
            /// timeout for the request
            /// </summary>
            public int mTimeout;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Disconnects the channel
        /// </summary>
        public void Disconnect()
        {
            // A null exception means no warning is logged and LastException is cleared.
            CloseConnection(null, true);
        }

        /// <summary>
        /// Closes the network connection
        /// </summary>
        /// <param name="aException">Exception that forced the connection to be closed</param>
        /// <param name="aForced">If true, terminate synchronously.</param>
        internal virtual void CloseConnection(Exception aException, bool aForced)
        {
            // LastException is overwritten on every close, including with null.
            this.LastException = aException;

            if (aException != null)
            {
                ApplicationManifest.GetLogger().Warning(
                    aException.BuildDevDump("Connection '{0}' was closed due to the following exception", this.EndPoint.ToString())
                );
            }

            // Close Socket (within EndPoint synchronously)
            try
            {
                // Errors while closing are swallowed so the closed notification below still runs.
                this.EndPoint.Close();
            }
            catch (Exception)
            {
            }

            // The State guard keeps ConnectionWasClosed from running twice on a connection that is
            // already Closed.
            if (State != ConnectionState.Closed)
            {
                ConnectionWasClosed();
            }
        }
        
        /// <summary>
        /// Called whenever the socket connection with the counterpart is about to close.
        /// </summary>
        public void ConnectionWasClosed()
        {
            // State is set first, so requests started from here on fail with
            // NotConnectedException.
            State = ConnectionState.Closed;

            // Without Info there is nothing to unregister and no client id to report, but the
            // event below is still raised.
            if (Info != null)
            {
                // Deregister because we won't be able to use this connection any further
                this.MessageHandler.UnregisterConnection(this.Info);

                // The try surrounds the whole loop, so a processor that throws stops notification
                // for the processors after it.
                try
                { 
                    // Inform processors
                    foreach (ProcessorBase lProcessor in Manager.GetProcessors())
                    {
                        lProcessor.ClientDisconnected(Info.Id);
                    }
                }
                catch
                {}
            }

            // Send notification
            try
            {
                // Exceptions from event handlers are swallowed so closing always completes.
                if (this.OnDisconnected != null)
                {
                    this.OnDisconnected(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection is established and the socket 
        /// connection is valid.
        /// </summary>
        /// <returns>Socket connection validity flag</returns>
        public bool IsConnected()
        {
            // Check if socket is null
            if (this.EndPoint == null)
            {                
                // A connection without an endpoint counts as not connected rather than throwing.
                return false;
            }
            
            // Check the stream
            try
            {
                // A disposed stream counts as disconnected rather than an error.
                return EndPoint.IsConnected();
            }
            catch(ObjectDisposedException)
            {
                // Stream was disposed
                return false;
            }
        }
        #endregion

        #region Handshaking methods

        /// <summary>
        /// Sends the negotiation message and waits for the acknowledge message.
        /// </summary>
        /// <param name="aAuthSchemaName">the authentication method to use</param>
        /// <param name="aServer">the server object (only server has to set this to null)</param>
        /// <exception cref="Exception">If authentication fails.</exception>
        protected void StartAuth(string aAuthSchemaName, AclServer aServer)
        {
            AuthenticationSchemaInfo lAuthSchema = this.Manager.FindAuthSchemaFromName(aAuthSchemaName);
            IAuthenticator lAuthHandler = lAuthSchema.AuthenticatorInfo.CreateAuthenticator(lAuthSchema);

            // A non-null server marks the server side. Only the client announces the schema, as a
            // line like "STARTTLS <schema>\r\n", before its authenticator runs.
            if (aServer != null)
            {
                lAuthHandler.AuthenticateServerConnection(aServer, this.EndPoint);
            }
            else
            {
                // Create negotiation message
                WriteLine(string.Format("{0} {1}", Consts.StartTlsCommand, aAuthSchemaName));
                lAuthHandler.AuthenticateClientConnection(this.EndPoint);
            }
        }
        #endregion

        #region Stream Helper Methods
        
        /// <summary>
        /// Blockingly reads a line from the input stream
        /// </summary>
        /// <param name="aTimeout">Timeout IN SECONDS!</param>
        /// <returns>Line that was buffered</returns>
        protected string ReadCommand(long aTimeout)
        {
            // The reader stays attached for the whole wait and is detached on every exit path, a
            // failed read included.
            this.EndPoint.AttachReader();
            // Seconds are converted to ticks, so 5 becomes 50,000,000 ticks.
            aTimeout *= TimeSpan.TicksPerSecond;
            long lExitIfPast = DateTime.UtcNow.Ticks + aTimeout;

            string lTmp;
            do
            {
                try
                {
                    lTmp = this.EndPoint.ReadLine();
                }
                catch
                {
                    this.EndPoint.DetachReader();
                    throw;
                }
                if (lTmp != null)
                {
                    this.EndPoint.DetachReader();
                    return lTmp;
                }
                // A null from ReadLine means no complete line yet. The loop polls every 20 ms
                // until the deadline.
                Thread.Sleep(20);
            }
            while (DateTime.UtcNow.Ticks <= lExitIfPast);

            this.EndPoint.DetachReader();
            // Null signals a timeout. Even with a timeout of 0 the loop reads once before giving
            // up.
            return null;
        }

        /// <summary>
        /// Writes a line to the output stream
        /// </summary>
        /// <param name="aLine">The line</param>
        protected void WriteLine(string aLine)
        {
            // Lines end in CRLF, matching the negotiation line format.
            this.WriteText(aLine + "\r\n");
        }

        /// <summary>
        /// Writes a byte array to the output stream.
        /// </summary>
        /// <param name="aBytes">The byte array</param>
        protected void WriteBytes(byte[] aBytes)
        {
            this.EndPoint.DataStream.Write(aBytes, 0, aBytes.Length);
        }

        /// <summary>
        /// Writes data from a string to the output stream
        /// </summary>
        /// <param name="aText">The string</param>
        protected void WriteText(string aText)
        {
            // Encoding.UTF8.GetBytes emits no byte order mark, so only the text bytes are written.
            byte[] lData = Encoding.UTF8.GetBytes(aText);
            this.WriteBytes(lData);
        }

        /// <summary>
        /// Adds an attribute to the string builder
        /// </summary>
        /// <param name="aBuffer">The string builder</param>
        /// <param name="aName">Attribut name</param>
        /// <param name="aValue">Attribute value</param>
        protected void AddValue(StringBuilder aBuffer, string aName, string aValue)
        {
            // Produces "Name: value" followed by Environment.NewLine, the format
            // ParseNegotiationMessage reads back.
            aBuffer.Append(aName).Append(": ").AppendLine(aValue);
        }

        /// <summary>
        /// Adds a value to the string builder
        /// </summary>
        /// <param name="aBuffer">The string builder</param>
        /// <param name="aName">The list name</param>
        /// <param name="aItems">List items</param>
        protected void AddList(StringBuilder aBuffer, string aName, IEnumerable<string> aItems)
        {
            // Produces "Name: (a, b)". An empty list gives "Name: ()", which parses back to an
            // empty list.
            aBuffer.Append(aName).Append(": (");
            bool lFirstItem = true;

            foreach (string lElement in aItems)
            {
                if (!lFirstItem)
                {
                    aBuffer.Append(", ");
                }

                aBuffer.Append(lElement);
                lFirstItem = false;
            }

            aBuffer.AppendLine(")");
        }

        /// <summary>
        /// Converts a list of lines into a structured dictionary
        /// </summary>
        /// <param name="aLines">The messages lines</param>
        /// <returns>The formatted dictionary</returns>
        protected Dictionary<string, List<string>> ParseNegotiationMessage(List<string> aLines)
        {
            Dictionary<string, List<string>> lResult = new Dictionary<string, List<string>>();
            
            foreach(string lLine in aLines)
            {
                // Only the first ':' splits name from value, so a value may itself contain colons.
                int lPos = lLine.IndexOf(":");
                if (lPos < 0)
                {
                    // Invalid format (property name missing)
                    throw new FormatException("Missing ':' in line '" + lLine + "'");
                }
                // The name is not trimmed, but the value is.
                string lPropName = lLine.Substring(0, lPos);
                string lRight = lLine.Substring(lPos + 1).Trim();
                List<string> lValue = new List<string>();

                // A parenthesised value is a list split on commas, with items trimmed and empty
                // ones dropped. "Auth: (A, , B)" gives ["A", "B"].
                if(lRight.StartsWith("(") && lRight.EndsWith(")"))
                {
                    // Value = list, parse it
                    string[] lItems = lRight.Substring(1, lRight.Length - 2).SplitAndTrim(",", TrimmingType.Soft, CleanupType.RemoveEmpty);
                    lValue.AddRange(lItems);
                } 
                else if (lRight != string.Empty) 
                {
                    // Value = scalar, add it
                    lValue.Add(lRight);
                }

                // An empty scalar stores an empty list, not "". A repeated property name keeps the
                // value from its last line.
                lResult[lPropName] = lValue;
            }

            return lResult;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources and un- registers all event handlers
        /// </summary>
        protected virtual void Dispose(bool aDisposing)
        {
            Disconnect();
            // Handlers are removed only after Disconnect, so OnDisconnected raised during this
            // dispose still reaches its subscribers.
            ReflectUtils.UnregisterAllEvents(this);
        }

	    /// <summary>
	    /// Disconnects the connection and releases its resources.
	    /// </summary>
	    public void Dispose()
	    {
            // Do not change this code. Put cleanup code in Dispose(bool disposing)
            Dispose(true);
            // The finalizer would only repeat the Disconnect already done here.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
