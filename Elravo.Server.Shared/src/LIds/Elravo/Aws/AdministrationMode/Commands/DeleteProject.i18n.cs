/*
 * Holds one DisplayName key; a same-named class exists under Dialogs.ProjectsPage.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class DeleteProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.DeleteProject.DisplayName";
    }
}
