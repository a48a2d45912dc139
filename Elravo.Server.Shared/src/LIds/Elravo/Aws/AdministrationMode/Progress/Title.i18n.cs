/*
 * Title keys for progress reporting; seven of the eleven names also appear in Progress.Message.
 * Values follow the same rule: the full path minus "LIds.".
 */
namespace LIds.Elravo.Aws.AdministrationMode.Progress
{
    public static class Title
    {
        /// <summary>
        /// EditUserInProject has no message of the same name; the nearest Message key is
        /// UpdateUserInProject.
        /// </summary>
        public const string EditUserInProject = "Elravo.Aws.AdministrationMode.Progress.Title.EditUserInProject";
        public const string ActivateProject = "Elravo.Aws.AdministrationMode.Progress.Title.ActivateProject";
        public const string DeactivateProject = "Elravo.Aws.AdministrationMode.Progress.Title.DeactivateProject";
        public const string DeleteProject = "Elravo.Aws.AdministrationMode.Progress.Title.DeleteProject";
        public const string TerminateAllClaims = "Elravo.Aws.AdministrationMode.Progress.Title.TerminateAllClaims";
        public const string DeleteUser = "Elravo.Aws.AdministrationMode.Progress.Title.DeleteUser";
        /// <summary>
        /// EditUser and CreateUser likewise have titles but no message key with the same name.
        /// </summary>
        public const string EditUser = "Elravo.Aws.AdministrationMode.Progress.Title.EditUser";
        public const string CreateUser = "Elravo.Aws.AdministrationMode.Progress.Title.CreateUser";
        public const string ActivateUser = "Elravo.Aws.AdministrationMode.Progress.Title.ActivateUser";
        public const string DeactivateUser = "Elravo.Aws.AdministrationMode.Progress.Title.DeactivateUser";
        /// <summary>
        /// RefreshingData has no message key with the same name either.
        /// </summary>
        public const string RefreshingData = "Elravo.Aws.AdministrationMode.Progress.Title.RefreshingData";
    }
}
