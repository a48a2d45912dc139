/*
 * One DisplayName key, valued as its qualified name minus "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.ProjectsPage
{
    public static class CurrentClaims
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.ProjectsPage.CurrentClaims.DisplayName";
    }
}
