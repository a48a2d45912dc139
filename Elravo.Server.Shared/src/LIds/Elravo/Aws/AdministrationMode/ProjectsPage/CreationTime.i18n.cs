/*
 * A single DisplayName key for the projects page creation time.
 */
namespace LIds.Elravo.Aws.AdministrationMode.ProjectsPage
{
    public static class CreationTime
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.ProjectsPage.CreationTime.DisplayName";
    }
}
