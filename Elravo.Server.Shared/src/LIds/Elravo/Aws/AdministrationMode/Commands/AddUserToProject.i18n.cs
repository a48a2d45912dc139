/*
 * Holds one DisplayName key whose value mirrors the class path exactly.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class AddUserToProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.AddUserToProject.DisplayName";
    }
}
