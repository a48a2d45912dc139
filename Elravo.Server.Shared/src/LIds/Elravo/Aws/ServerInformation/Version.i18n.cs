/*
 * The class name matches System.Version, so importing both namespaces makes a plain Version
 * reference ambiguous.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class Version
    {
        public const string Label = "Elravo.Aws.ServerInformation.Version.Label";
    }
}
