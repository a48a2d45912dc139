/*
 * Holds a Label key and a separate Pattern key, both under DatabaseSize.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class DatabaseSize
    {
        public const string Label = "Elravo.Aws.ServerInformation.DatabaseSize.Label";
        public const string Pattern = "Elravo.Aws.ServerInformation.DatabaseSize.Pattern";
    }
}
