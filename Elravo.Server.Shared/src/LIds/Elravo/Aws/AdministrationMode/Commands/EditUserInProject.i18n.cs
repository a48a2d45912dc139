/*
 * Holds a single DisplayName key matching its qualified name minus "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class EditUserInProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.EditUserInProject.DisplayName";
    }
}
