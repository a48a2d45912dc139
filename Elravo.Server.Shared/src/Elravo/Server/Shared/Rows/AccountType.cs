/*
 * Marks an account as either an Elravo account or a directory-service account.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum AccountType
    {
        Elravo = 0,
        DirectoryService = 1,
    }
}
