/*
 * Keys for a delete-project message box; this DeleteProject differs from Commands.DeleteProject
 * only by namespace, so each value differs too.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Dialogs.ProjectsPage
{
    public static class DeleteProject
    {
        public static class MessageBox
        {
            public const string Title = "Elravo.Aws.AdministrationMode.Dialogs.ProjectsPage.DeleteProject.MessageBox.Title";
            public const string Text = "Elravo.Aws.AdministrationMode.Dialogs.ProjectsPage.DeleteProject.MessageBox.Text";
        }
    }
}
