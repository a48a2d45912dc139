/*
 * Registers the SSL authenticator under the name "SSL" with two schemas, TLS at priority 1 and
 * CERT at priority 2. It creates a new SslAuthenticator for whichever schema is requested.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace AlteTec.Authenticators
{
    public class SslAuthenticatorInfo : AuthenticatorInfo
    {
        public SslAuthenticatorInfo()
        {
            Name = "SSL";
            AddSchema(new AuthenticationSchemaInfo(this, "TLS", 1));
            AddSchema(new AuthenticationSchemaInfo(this, "CERT", 2));
        }

        public override IAuthenticator CreateAuthenticator(AuthenticationSchemaInfo aSchema)
        {
            SslAuthenticator authenticator = new SslAuthenticator();
            // Protocol is set to TLS 1.2 before the name check, so both schemas end up with the
            // same protocol.
            authenticator.Protocol = SslProtocols.Tls12;
            if (aSchema.Name == "TLS")
            {
                authenticator.Protocol = SslProtocols.Tls12;
            }

            return authenticator;
        }
    }
}
