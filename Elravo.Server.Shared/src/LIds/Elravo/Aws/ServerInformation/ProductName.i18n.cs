/*
 * Label and Pattern keys, the same pair that DatabaseSize has.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class ProductName
    {
        public const string Label = "Elravo.Aws.ServerInformation.ProductName.Label";
        public const string Pattern = "Elravo.Aws.ServerInformation.ProductName.Pattern";
    }
}
