using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Remoting;
using AlteTec.Streams;
using AlteTec.Utils;

namespace AlteTec.Transporter.Tcp
{
  /// <summary>
  /// TCP endpoint. Connect is used for the outgoing side; Accept expects BindToSocket to have
  /// supplied an already accepted socket first.
  /// </summary>
  public class TcpEndpoint : AclEndpointBase
  {
    #region Private members

    private IPEndPoint mEndpoint;
    private Socket mSocket;
    private EndpointDescription mDescription;
    private NetworkStream mNetworkSteam;

    #endregion

    public override void SetRemoteEndpoint(EndpointDescription aDescription)
    {
      mDescription = aDescription;
    }

    public override void Connect()
    {
      // Resolves the endpoint, initializes the Socket and the data stream
      if (mDescription != null && mEndpoint == null)
      {
        // Resolution runs only once; a later Connect reuses the cached endpoint even if the
        // description has changed.
        mEndpoint = TcpEndpointHelper.Parse(mDescription);
        if (mEndpoint == null)
        {
          throw new NullReferenceException(string.Format("unable to resolve '{0} to a valid TCP/IP endpoint address (Host not found)", mDescription.HostPart));
        }
      }

      // Create the socket object
      mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

      // Connect to tcp client
      mSocket.Connect(mEndpoint);

      // debug option for testing, lingering disabled
      mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
      // Linger is turned off, so the 2 second value is ignored and Close returns at once.
      var lingerOption = new LingerOption(false, 2);
      mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);

      // The stream reads depend on blocking mode; IsConnected flips it off only briefly and then
      // restores it.
      mSocket.Blocking = true;

      // Wrap the tcp stream before reading or writing
      DataStream = new PlainPathThroughStream(SetupNetworkStream(), false); 
    }

    public override void Accept()
    {
      // The true flag marks this side as the server, which IsServer then reports.
      DataStream = new PlainPathThroughStream(SetupNetworkStream(), false, true);
    }

    public override bool IsConnected()
    {
      // A zero-byte send probes the link without putting data on the wire. It returns at once in
      // blocking mode too, and the socket is not switched to non-blocking: the reader thread may
      // start a read at any moment, which would then fail with would-block and drop the link.
      bool blockOldState = mSocket.Blocking;
      bool connected;
      try
      {
        byte[] tmp = new byte[1];

        mSocket.Send(tmp, 0, SocketFlags.None);
        return true;
      }
      catch (SocketException e)
      {
        // 10035 == WSAEWOULDBLOCK
        connected = e.NativeErrorCode.Equals(10035);
      }
      finally
      {
        // Restored on every path, including the early return of true, so callers never see the
        // socket left non-blocking.
        mSocket.Blocking = blockOldState;
      }
      // Any socket error other than would-block means the link is dead.
      return connected;
    }

    public override bool CanRead()
    {
      // Throws before Connect or Accept, because the network stream is only created by
      // SetupNetworkStream.
      return mNetworkSteam.CanRead;
    }


    public void BindToSocket(Socket aServerConnection)
    {
      mSocket = aServerConnection;
    }

    /// <summary>
    /// all network streams should have a generous timeout so that the receiving thread can idle
    /// </summary>
    private NetworkStream SetupNetworkStream()
    {
      // The stream owns the socket, so closing DataStream also closes the socket. A 10 second
      // timeout gives 10000 ms.
      return mNetworkSteam = new NetworkStream(mSocket, true)
      {
        ReadTimeout = 10000,
        WriteTimeout = 10000
      };
    }

    public override string ToString()
    {
      if( mEndpoint == null )
      {
        return base.ToString();
      }
      return string.Format( "{0}:{1}", mEndpoint.Address.ToString(), mEndpoint.Port );
    }
  }
}
