/*
 * Collects the key strings for the users-page edit dialog: flat constants on the outer class for
 * titles, validation and downgrade messages, and nested classes for field labels and password
 * error captions. Each value is the constant's full path minus "LIds.", so every key begins with
 * the same dialog prefix. A class of the same name exists under Dialogs.ProjectsPage, so code that
 * imports both namespaces must qualify the name.
 */
namespace LIds.Elravo.Aws.AdministrationMode.Dialogs.UsersPage
{
    public static class EditUserDialog
    {
        /// <summary>
        /// These are separate keys for the two titles; which one is shown is decided by the caller,
        /// not here.
        /// </summary>
        public const string AddTitle = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.AddTitle";
        public const string EditTitle = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.EditTitle";
        /// <summary>
        /// Each value mirrors its constant name character for character, so renaming a constant
        /// without changing its value breaks the rule that names and keys match.
        /// </summary>
        public const string UserNameEmpty = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.UserNameEmpty";
        public const string NameToShort = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.NameToShort";
        public const string EMailFormatError = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.EMailFormatError";
        /// <summary>
        /// The downgrade and removal keys hold no text of their own, only the key string under this
        /// dialog's path.
        /// </summary>
        public const string DowngradeWarning = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.DowngradeWarning";
        public const string DisallowDowngrade = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.DisallowDowngrade";
        public const string Downgraded = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Downgraded";
        public const string Removed = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Removed";
        public const string DowngradeNeeded = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.DowngradeNeeded";

        /// <summary>
        /// Each field label sits in its own nested class, so every such key ends in ".Label".
        /// </summary>
        public static class CurrentPassword
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.CurrentPassword.Label";
        }

        public static class EMail
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.EMail.Label";
        }

        /// <summary>
        /// This Error class is nested, so its keys contain "EditUserDialog.Error". They stay
        /// distinct from the top-level Elravo.Aws.Error.
        /// </summary>
        public static class Error
        {
            /// <summary>
            /// Each error class holds just a Caption, which gives keys of the form
            /// EditUserDialog.Error.&lt;Name&gt;.Caption.
            /// </summary>
            public static class CurrentPasswordInvalid
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.CurrentPasswordInvalid.Caption";
            }

            public static class FailedToSetPassword
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.FailedToSetPassword.Caption";
            }

            public static class NewPasswordInvalid
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.NewPasswordInvalid.Caption";
            }

            public static class PasswordConfirmationNotIdentical
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.PasswordConfirmationNotIdentical.Caption";
            }

            public static class PasswordInvalidCharacters
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.PasswordInvalidCharacters.Caption";
            }

            public static class PasswordTooShort
            {
                public const string Caption = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Error.PasswordTooShort.Caption";
            }
        }

        /// <summary>
        /// LicenseManagement and MustChangePassword follow the same single-Label pattern as the
        /// field classes.
        /// </summary>
        public static class LicenseManagement
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.LicenseManagement.Label";
        }

        public static class MustChangePassword
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.MustChangePassword.Label";
        }

        /// <summary>
        /// Password and RetypePassword are separate label keys; nothing here compares the two
        /// entries, and PasswordConfirmationNotIdentical only names the caption key for that case.
        /// </summary>
        public static class Password
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.Password.Label";
        }

        public static class RetypePassword
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.RetypePassword.Label";
        }

        public static class UserName
        {
            public const string Label = "Elravo.Aws.AdministrationMode.Dialogs.UsersPage.EditUserDialog.UserName.Label";
        }
    }
}
