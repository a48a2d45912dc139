/*
 * Sets up an access-control manager under the given name that offers a null authenticator, an SSL
 * authenticator and a TCP transporter.
 */
using AlteTec;
using AlteTec.Authenticators;
using AlteTec.Transporter.Tcp;

namespace Elravo.Server.Shared
{
	public class AwsManager : AclManager
	{
		public AwsManager( string aName ) : base( aName )
		{
            AddAuthenticator( new NullAuthenticatorInfo() );
            AddAuthenticator( new SslAuthenticatorInfo() );

            AddTransporter( new TcpTransporterInfo() );
		}
	}
}
