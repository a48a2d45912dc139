/*
 * Property value types; _Count follows the last type and equals their number, nine.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum PropertyType
    {
        String,
        Int,
        Long,
        Bool,
        Date,
        Guid,
        Blob,
        Enum,
        Float,

        _Count
    }
}
