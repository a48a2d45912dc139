/*
 * A single key constant, valued as its path minus the leading "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class DeactivateProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.DeactivateProject.DisplayName";
    }
}
