using Elravo.Server.Shared.Attributes;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server.Database
{
    /// <summary>
    /// One client access licence type the server hands to its users (UserLicense.IdLicense refers to
    /// its Guid).
    /// </summary>
    [DBTable("Licenses")]
    public class ClientAccessLicense : Row<ClientAccessLicense>
    {
        public string DisplayName { get; set; }

        public ClientAccessLicense() : base()
        {
        }
    }
}
