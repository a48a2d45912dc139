/*
 * DisplayName key; ServerInformation.UserCount uses Label instead and is a different key.
 */
namespace LIds.Elravo.Aws.AdministrationMode.ProjectsPage
{
    public static class UserCount
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.ProjectsPage.UserCount.DisplayName";
    }
}
