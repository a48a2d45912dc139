/*
 * Message keys for progress reporting: one per administration operation, plus a success outcome
 * and an error outcome. Values repeat the constant names after the class path.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Progress
{
    public static class Message
    {
        public const string ActivateProject = "Elravo.Aws.AdministrationMode.Progress.Message.ActivateProject";
        public const string DeactivateProject = "Elravo.Aws.AdministrationMode.Progress.Message.DeactivateProject";
        public const string DeleteProject = "Elravo.Aws.AdministrationMode.Progress.Message.DeleteProject";
        /// <summary>
        /// TerminateAllClaims has no matching Commands class, but it does have a Progress.Title key
        /// of the same name.
        /// </summary>
        public const string TerminateAllClaims = "Elravo.Aws.AdministrationMode.Progress.Message.TerminateAllClaims";
        /// <summary>
        /// FinishedSuccess and ErrorOccured name outcomes, not operations, so no Title constant
        /// shares their names.
        /// </summary>
        public const string FinishedSuccess = "Elravo.Aws.AdministrationMode.Progress.Message.FinishedSuccess";
        public const string RemoveUserFromProject = "Elravo.Aws.AdministrationMode.Progress.Message.RemoveUserFromProject";
        public const string ErrorOccured = "Elravo.Aws.AdministrationMode.Progress.Message.ErrorOccured";
        public const string UpdateUserInProject = "Elravo.Aws.AdministrationMode.Progress.Message.UpdateUserInProject";
        public const string DeleteUser = "Elravo.Aws.AdministrationMode.Progress.Message.DeleteUser";
        public const string ActivateUser = "Elravo.Aws.AdministrationMode.Progress.Message.ActivateUser";
        public const string DeactivateUser = "Elravo.Aws.AdministrationMode.Progress.Message.DeactivateUser";
        /// <summary>
        /// There are two refresh messages, one for project data and one for user data, against a
        /// single RefreshingData key in Progress.Title.
        /// </summary>
        public const string RefreshProjectData = "Elravo.Aws.AdministrationMode.Progress.Message.RefreshProjectData";
        public const string RefreshUserData = "Elravo.Aws.AdministrationMode.Progress.Message.RefreshUserData";
    }
}
