/*
 * A single Title key; it shares its class name with UsersPage.EditUserDialog.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Dialogs.ProjectsPage
{
    public static class EditUserDialog
    {
        public const string Title = "Elravo.Aws.AdministrationMode.Dialogs.ProjectsPage.EditUserDialog.Title";
    }
}
