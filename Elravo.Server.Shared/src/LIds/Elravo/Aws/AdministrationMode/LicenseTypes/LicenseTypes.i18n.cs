/*
 * Declares three sibling classes, one for each license type, and each holds a DisplayName and a
 * Description key.
 */
namespace LIds.Elravo.Aws.AdministrationMode.LicenseTypes
{
    public static class MultiUser
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.LicenseTypes.MultiUser.DisplayName";
        public const string Description = "Elravo.Aws.AdministrationMode.LicenseTypes.MultiUser.Description";
    }

    /// <summary>
    /// NoLicense is a key pair like the other two, so the no-license state gets its own name and
    /// description keys.
    /// </summary>
    public static class NoLicense
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.LicenseTypes.NoLicense.DisplayName";
        public const string Description = "Elravo.Aws.AdministrationMode.LicenseTypes.NoLicense.Description";
    }

    public static class Viewer
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.LicenseTypes.Viewer.DisplayName";
        public const string Description = "Elravo.Aws.AdministrationMode.LicenseTypes.Viewer.Description";
    }
}
