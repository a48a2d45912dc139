/*
 * Holds a DisplayName key; several other namespaces here declare their own Title class.
 */
namespace LIds.Elravo.Aws.AdministrationMode.InformationPage
{
    public static class Title
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.InformationPage.Title.DisplayName";
    }
}
