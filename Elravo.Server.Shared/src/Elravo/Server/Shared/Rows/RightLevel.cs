/*
 * Numbered right levels from NoRight (-1) up to Admin (2).
 */
namespace Elravo.Server.Shared.Rows
{
    public enum RightLevel
    {
        NoRight = -1,
        Guest = 0,
        Worker = 1,
        Admin = 2
    }
}
