/*
 * Accepts every server and client connection without checking anything.
 */
namespace AlteTec.Authenticators
{
	public class NullAuthenticator : IAuthenticator
	{
		public bool AuthenticateServerConnection(AclServer aServer, AclEndpointBase aEndpoint)
		{
			return true;
		}

		public bool AuthenticateClientConnection(AclEndpointBase aEndpoint)
		{
			return true;
		}
	}
}
