/*
 * One Description key for the server key prompt on the information page.
 */
namespace LIds.Elravo.Aws.AdministrationMode.InformationPage
{
    public static class EnterServerKey
    {
        public const string Description = "Elravo.Aws.AdministrationMode.InformationPage.EnterServerKey.Description";
    }
}
