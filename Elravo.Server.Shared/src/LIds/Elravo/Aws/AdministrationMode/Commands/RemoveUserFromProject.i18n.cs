/*
 * A single DisplayName key, valued as the class path without the "LIds." prefix.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class RemoveUserFromProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.RemoveUserFromProject.DisplayName";
    }
}
