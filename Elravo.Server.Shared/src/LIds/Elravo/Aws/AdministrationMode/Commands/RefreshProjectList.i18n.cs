/*
 * One key constant whose value repeats its own namespace-qualified name.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Commands
{
    public static class RefreshProjectList
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.Commands.RefreshProjectList.DisplayName";
    }
}
