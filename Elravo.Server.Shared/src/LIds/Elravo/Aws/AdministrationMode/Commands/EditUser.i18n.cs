/*
 * One DisplayName key; the value mirrors the namespace and class exactly.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class EditUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.EditUser.DisplayName";
    }
}
