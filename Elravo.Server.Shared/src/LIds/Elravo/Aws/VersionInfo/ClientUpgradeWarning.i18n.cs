/*
 * A single Text key, valued as its path minus "LIds.".
 */
namespace LIds.Elravo.Aws.VersionInfo
{
    public static class ClientUpgradeWarning
    {
        public const string Text = "Elravo.Aws.VersionInfo.ClientUpgradeWarning.Text";
    }
}
