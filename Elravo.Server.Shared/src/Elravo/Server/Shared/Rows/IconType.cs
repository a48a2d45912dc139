/*
 * Image formats for icons, with Unknown as the zero default.
 */
namespace Elravo.Server.Shared.Rows
{
    public enum IconType
    {
        Unknown,

        Jpeg,
        Png,
        Gif,
        Tiff
    }
}
