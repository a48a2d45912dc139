/*
 * Checks an endpoint from the server or client side; the bool reports the outcome.
 */
namespace AlteTec.Authenticators
{
    public interface IAuthenticator
    {
        bool AuthenticateServerConnection(AclServer aServer, AclEndpointBase aEndpoint);
        bool AuthenticateClientConnection(AclEndpointBase aEndpoint);
    }
}
