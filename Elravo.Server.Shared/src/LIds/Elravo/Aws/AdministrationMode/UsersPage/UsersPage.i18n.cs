/*
 * Three sibling classes for the users page: column header keys, fixed cell texts, and the page
 * title.
 */
namespace LIds.Elravo.Aws.AdministrationMode.UsersPage
{
    /// <summary>
    /// Each column is a nested class with one DisplayName key ending in
    /// Columns.&lt;Name&gt;.DisplayName.
    /// </summary>
    public static class Columns
    {
        public static class LastLoginDate
        {
            public const string DisplayName = "Elravo.Aws.AdministrationMode.UsersPage.Columns.LastLoginDate.DisplayName";
        }

        public static class LicenseType
        {
            public const string DisplayName = "Elravo.Aws.AdministrationMode.UsersPage.Columns.LicenseType.DisplayName";
        }

        public static class Online
        {
            public const string DisplayName = "Elravo.Aws.AdministrationMode.UsersPage.Columns.Online.DisplayName";
        }

        public static class Username
        {
            public const string DisplayName = "Elravo.Aws.AdministrationMode.UsersPage.Columns.Username.DisplayName";
        }
    }

    /// <summary>
    /// Texts.Online and Columns.Online are different keys because their class paths differ; Offline
    /// and NeverLoggedIn have no column counterpart.
    /// </summary>
    public static class Texts
    {
        public const string Online = "Elravo.Aws.AdministrationMode.UsersPage.Texts.Online";
        public const string Offline = "Elravo.Aws.AdministrationMode.UsersPage.Texts.Offline";
        public const string NeverLoggedIn = "Elravo.Aws.AdministrationMode.UsersPage.Texts.NeverLoggedIn";
    }

    /// <summary>
    /// This Title class is separate from the ProjectsPage and InformationPage ones.
    /// </summary>
    public static class Title
    {
        public const string DisplayName = "Elravo.Aws.AdministrationMode.UsersPage.Title.DisplayName";
    }
}
