/*
 * A DisplayName key; this is another of the several Title classes in this tree.
 */
namespace LIds.Elravo.Aws.AdministrationMode.ProjectsPage
{
    public static class Title
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.ProjectsPage.Title.DisplayName";
    }
}
