/*
 * Holds both a Caption key and a Label key, with two distinct values.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class Title
    {
        public const string Caption = "Elravo.Aws.ServerInformation.Title.Caption";
        public const string Label = "Elravo.Aws.ServerInformation.Title.Label";
    }
}
