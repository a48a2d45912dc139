namespace Elravo.Server.Shared.Database
{
    /// <summary>
    /// Keeps the namespaces that the server's database files import (LicenseOverview,
    /// UserLicense, LdapConnector); they use no type from them.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.Server.Shared.Tables
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.Shared.Process.DataBase
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.ServerShared.Database
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.ServerShared.Database.Tables
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.Shared.Databases.Tables
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.Server.Server.Database.Tables
{
    internal static class NamespaceDoc
    {
    }
}

namespace Elravo.Shared.Shared
{
    internal static class NamespaceDoc
    {
    }
}
