/*
 * One Text key whose value mirrors its own qualified name.
 */
namespace LIds.Elravo.Aws.VersionInfo
{
    public static class CantOpenBrowser
    {
        public const string Text = "Elravo.Aws.VersionInfo.CantOpenBrowser.Text";
    }
}
