/*
 * Registers the TCP transport under the name "tcp". It creates client endpoints aimed at the
 * remote address in a description, and listeners for incoming connections.
 */
namespace AlteTec.Transporter.Tcp
{
    using AlteTec.Utils;

    public class TcpTransporterInfo : TransporterInfo
    {
        public TcpTransporterInfo()
        {
            Name = "tcp";
        } 

        public override AclEndpointBase CreateClientEndpoint(EndpointDescription aDescription)
        {
            TcpEndpoint endpoint = new TcpEndpoint();
            // The endpoint is only pointed at its remote address here; opening the connection is
            // left to its later use.
            endpoint.SetRemoteEndpoint(aDescription);
            return endpoint;
        }

        public override AclListenerBase CreateListener()
        {
            return new TcpAclListener();
        }
    }
}
