/*
 * Kinds of stored blob; numbering starts at 1, so 0 matches no member.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum BlobType
    {
        ProjectIcon = 1,
        PartitioningColoring = 2,
    }
}
