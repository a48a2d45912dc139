/*
 * One DisplayName key whose value spells out its own qualified name.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class DeactivateUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.DeactivateUser.DisplayName";
    }
}
