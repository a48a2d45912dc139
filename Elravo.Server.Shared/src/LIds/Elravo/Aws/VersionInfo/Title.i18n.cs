/*
 * One Label key; this is yet another Title class, so qualify it when namespaces overlap.
 */
namespace LIds.Elravo.Aws.VersionInfo
{
    public static class Title
    {
        public const string Label = "Elravo.Aws.VersionInfo.Title.Label";
    }
}
