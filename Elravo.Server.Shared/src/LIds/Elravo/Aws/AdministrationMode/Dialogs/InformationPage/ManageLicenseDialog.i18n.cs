/*
 * Groups the key strings for a license dialog into nested static classes: one per action
 * (activate, deactivate, refresh) and one for the key field. Each value is the constant's full
 * path minus "LIds.", so moving a class into deeper nesting changes its keys to match.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Dialogs.InformationPage
{
    public static class ManageLicenseDialog
    {
        public static class ActivateLicense
        {
            /// <summary>
            /// Being const, these strings are compiled into every assembly that uses them, so
            /// editing a value means rebuilding those callers.
            /// </summary>
            public const string Title = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.ActivateLicense.Title";
            public const string Description = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.ActivateLicense.Description";
        }

        public static class DeactivateLicense
        {
            public const string Title = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.DeactivateLicense.Title";
            public const string Description = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.DeactivateLicense.Description";
        }

        /// <summary>
        /// LicenseKey holds only a Label, unlike the action classes, which each pair a Title with a
        /// Description.
        /// </summary>
        public static class LicenseKey
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.LicenseKey.Label";
        }

        public static class RefreshLicense
        {
            public const string Title = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.RefreshLicense.Title";
            public const string Description = "Elravo.Aws.AdministrationMode.Dialogs.InformationPage.ManageLicenseDialog.RefreshLicense.Description";
        }
    }
}
