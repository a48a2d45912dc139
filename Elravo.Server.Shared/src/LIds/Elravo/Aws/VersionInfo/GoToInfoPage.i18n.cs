/*
 * One Text key whose value repeats namespace, class and member.
 */
namespace LIds.Elravo.Aws.VersionInfo
{
    public static class GoToInfoPage
    {
        public const string Text = "Elravo.Aws.VersionInfo.GoToInfoPage.Text";
    }
}
