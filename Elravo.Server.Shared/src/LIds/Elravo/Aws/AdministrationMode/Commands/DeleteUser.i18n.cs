/*
 * A single DisplayName key, its value equal to its path after "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class DeleteUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.DeleteUser.DisplayName";
    }
}
