/*
 * A single DisplayName key, valued as its own path without "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class ActivateUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.ActivateUser.DisplayName";
    }
}
