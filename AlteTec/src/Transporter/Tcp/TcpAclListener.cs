namespace AlteTec.Transporter.Tcp
{
    #region Namespace Imports

    using System;
    using System.Net;
    using System.Net.Sockets;
    using AlteTec.Utils;
    #endregion

    /// <summary>
    /// TCP listener that accepts incoming connections and hands them over to the server.
    /// </summary>
    public class TcpAclListener : AclListenerBase
    {
        #region Members

        /// <summary>
        /// The listener
        /// </summary>
        private TcpListener mListener;

        /// <summary>
        /// If true, all accept callbacks are misused ;)
        /// </summary>
        private bool mShutdownInitiated;
        #endregion
    
        #region Public Methods

        /// <summary>
        /// Starts the listener
        /// </summary>
        public override void StartListening()
        {
            // A BindTo whose host did not resolve leaves no listener, so this does nothing.
            if (this.mListener != null)
            {
                Logger.Debug("S: Starting listening on: {0}", mListener.LocalEndpoint.ToString());
                this.mListener.Start();
                // Passing the listener as async state lets the callback use the instance that
                // began the accept, even after mListener is set to null.
                this.mListener.BeginAcceptSocket(IncommingConnection, this.mListener);
            }
        }

        /// <summary>
        /// Stops the listener
        /// </summary>
        public override void StopListening()
        {
            if (this.mListener != null)
            {
                // The flag is set before Stop so the pending accept, which fails once the listener
                // stops, ends the loop instead of re-arming it.
                this.mShutdownInitiated = true;
                this.mListener.Stop();
                this.Logger.Debug("Stopped listening on: {0}", mListener.LocalEndpoint.ToString());
                // A second call does nothing. Listening again requires another BindTo.
                this.mListener = null;
            }
        }

        /// <summary>
        /// Binds the internal listener to the specified endpoint description.
        /// </summary>
        /// <param name="aDescription">Endpoint description of the server</param>
        public override void BindTo(EndpointDescription aDescription)
        {
            IPEndPoint lEndpoint = TcpEndpointHelper.Parse(aDescription);
            if (lEndpoint != null)
            {
                this.mListener = new TcpListener(lEndpoint);
            }
            else
            {
                Logger.Warning("Host '{0}' not found, skipping listener", aDescription.HostPart);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Attaches the TCP/IP connection to the incoming one.
        /// </summary>
        /// <param name="aAsyncResult">Async result containg the socket</param>
        private void IncommingConnection(IAsyncResult aAsyncResult)
        {
            TcpListener lListener = aAsyncResult.AsyncState as TcpListener;

            Socket lSocket = null;
            try
            {
                lSocket = lListener.EndAcceptSocket(aAsyncResult);
            }
            catch (ObjectDisposedException)
            {
                this.Logger.Debug("S: Connection aborted (disposed)");
            }
            catch (System.IO.IOException)
            {
                this.Logger.Debug("S: Connection aborted (IOEx)");
            }
            catch (SocketException)
            {
                this.Logger.Debug("S: Connection aborted (SocketEx)");
            }
            
            // End accepting connections :)
            if (this.mShutdownInitiated && lSocket == null)
            {
                // fall out if socket was aborted
                return;
            }
            
            // Reenter accept
            lListener.BeginAcceptSocket(this.IncommingConnection, lListener);
            // The accept is re-armed before this socket is handled. An accept that failed without
            // a shutdown still re-arms, and nothing reaches the server.
            this.Logger.Debug("S: Re-entered accept");
            
            // Finally work with the connection
            if (lSocket != null)
            {
                // Setup of this client runs after re-arming, so a slow setup does not hold up
                // further accepts.
                this.Logger.Debug("S: Accepting connection from: " + lSocket.RemoteEndPoint.ToString());
                TcpEndpoint lEndPoint = new TcpEndpoint();
                lEndPoint.BindToSocket(lSocket);
                lEndPoint.Accept();
                // The server receives the endpoint only after Accept has returned.
                this.Server.OnClientConnected(lEndPoint);
            }
        }
        #endregion
    }
}
