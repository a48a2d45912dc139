/*
 * One Label key, valued as its path without "LIds.".
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class DatabasePath
    {
        public const string Label = "Elravo.Aws.ServerInformation.DatabasePath.Label";
    }
}
