/*
 * One key constant whose value is its full name minus "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class ActivateProject
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.ActivateProject.DisplayName";
    }
}
