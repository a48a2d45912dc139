/*
 * Label key; it is distinct from ProjectsPage.UserCount, which uses DisplayName.
 */
namespace LIds.Elravo.Aws.ServerInformation
{
    public static class UserCount
    {
        public const string Label = "Elravo.Aws.ServerInformation.UserCount.Label";
    }
}
