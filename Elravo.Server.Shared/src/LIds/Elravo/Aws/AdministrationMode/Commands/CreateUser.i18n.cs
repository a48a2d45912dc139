/*
 * One DisplayName key; the string repeats namespace, class and member name.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class CreateUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.CreateUser.DisplayName";
    }
}
