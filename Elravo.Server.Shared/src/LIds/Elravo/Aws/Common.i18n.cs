/*
 * Groups the shared key strings at the Elravo.Aws root: error texts, notifications, RPC status
 * codes, and a few connection and server-info descriptions. Because these are const, the strings
 * are built into each calling assembly at compile time, so editing a value requires rebuilding
 * those callers. RpcStatusCode holds only strings, and nothing here maps a numeric status to its
 * key.
 */
namespace LIds.Elravo.Aws
{
    /// <summary>
    /// Every key in these files is its own full name with the leading "LIds." dropped. Here that is
    /// "Elravo.Aws" + ".Error" + ".AlreadyUsed". Keep that rule when adding a key, so a key can
    /// always be traced back to its constant.
    /// </summary>
    public static class Error
    {
        /// <summary>
        /// Error keys carry no text, only the key string; AlreadyUsed is the worked example in the
        /// rule above.
        /// </summary>
        public const string AlreadyUsed = "Elravo.Aws.Error.AlreadyUsed";
        public const string NeedMultiUserLicense = "Elravo.Aws.Error.NeedMultiUserLicense";
        public const string Unspecified = "Elravo.Aws.Error.Unspecified";
        /// <summary>
        /// LocksOrUsers is a separate key from the RpcStatusCode keys LocksPresent and
        /// UsersWorking, with its own value.
        /// </summary>
        public const string LocksOrUsers = "Elravo.Aws.Error.LocksOrUsers";
        public const string AlreadyOpenExclusive = "Elravo.Aws.Error.AlreadyOpenExclusive";
        public const string ExclusiveModeActive = "Elravo.Aws.Error.ExclusiveModeActive";
        public const string TerminatePending = "Elravo.Aws.Error.TerminatePending";
    }

    /// <summary>
    /// Each small class here holds one key, and its member name, Text or Description, becomes the
    /// last segment of the key.
    /// </summary>
    public static class NoMessage
    {
        public const string Text = "Elravo.Aws.NoMessage.Text";
    }

    public static class NoServerInfoAvailable
    {
        public const string Description = "Elravo.Aws.NoServerInfoAvailable.Description";
    }

    /// <summary>
    /// Notification keys end in the member name directly, with no .Text or .Caption suffix.
    /// </summary>
    public static class Notifications
    {
        public const string UserDeactivated = "Elravo.Aws.Notifications.UserDeactivated";
        /// <summary>
        /// ProjectDeactivated also exists under RpcStatusCode; the two have different values
        /// because their class paths differ.
        /// </summary>
        public const string ProjectDeactivated = "Elravo.Aws.Notifications.ProjectDeactivated";
        public const string ForceOffline = "Elravo.Aws.Notifications.ForceOffline";
        public const string RemovedFromProject = "Elravo.Aws.Notifications.RemovedFromProject";
        public const string RightsChanged = "Elravo.Aws.Notifications.RightsChanged";
        public const string Disconnected = "Elravo.Aws.Notifications.Disconnected";
        public const string DisconnectedFromSam = "Elravo.Aws.Notifications.DisconnectedFromSam";
    }

    /// <summary>
    /// One string constant per status code name; their order carries no value, since each is a
    /// string, not a number.
    /// </summary>
    public static class RpcStatusCode
    {
        public const string NoError = "Elravo.Aws.RpcStatusCode.NoError";
        public const string ExceptionCatched = "Elravo.Aws.RpcStatusCode.ExceptionCatched";
        public const string MandatoryParameterMissing = "Elravo.Aws.RpcStatusCode.MandatoryParameterMissing";
        public const string NotANumber = "Elravo.Aws.RpcStatusCode.NotANumber";
        public const string AccessDenied = "Elravo.Aws.RpcStatusCode.AccessDenied";
        public const string InvalidState = "Elravo.Aws.RpcStatusCode.InvalidState";
        public const string DataInconsistent = "Elravo.Aws.RpcStatusCode.DataInconsistent";
        public const string DatabaseException = "Elravo.Aws.RpcStatusCode.DatabaseException";
        /// <summary>
        /// Timeout and RemoteTimeout are distinct keys, as are ExceptionCatched and
        /// RemoteException.
        /// </summary>
        public const string NoSession = "Elravo.Aws.RpcStatusCode.NoSession";
        public const string Timeout = "Elravo.Aws.RpcStatusCode.Timeout";
        public const string RemoteTimeout = "Elravo.Aws.RpcStatusCode.RemoteTimeout";
        public const string RemoteException = "Elravo.Aws.RpcStatusCode.RemoteException";
        public const string NotConnected = "Elravo.Aws.RpcStatusCode.NotConnected";
        public const string ServerDbUnavailable = "Elravo.Aws.RpcStatusCode.ServerDbUnavailable";
        public const string ServerFail = "Elravo.Aws.RpcStatusCode.ServerFail";
        /// <summary>
        /// InvalidPassword here is separate from the edit dialog's password error captions.
        /// </summary>
        public const string UserNotFound = "Elravo.Aws.RpcStatusCode.UserNotFound";
        public const string InvalidPassword = "Elravo.Aws.RpcStatusCode.InvalidPassword";
        public const string LoginNotAllowed = "Elravo.Aws.RpcStatusCode.LoginNotAllowed";
        public const string CantCreateUser = "Elravo.Aws.RpcStatusCode.CantCreateUser";
        public const string CantUpdateUser = "Elravo.Aws.RpcStatusCode.CantUpdateUser";
        /// <summary>
        /// ProjectAlreadyOpen, ProjectAlreadyOpenedExclusive and CantOpenExclusive are three
        /// separate keys.
        /// </summary>
        public const string ProjectNotFound = "Elravo.Aws.RpcStatusCode.ProjectNotFound";
        public const string CantOpenExclusive = "Elravo.Aws.RpcStatusCode.CantOpenExclusive";
        public const string ProjectAlreadyOpen = "Elravo.Aws.RpcStatusCode.ProjectAlreadyOpen";
        public const string LocksPresent = "Elravo.Aws.RpcStatusCode.LocksPresent";
        public const string ProjectAlreadyOpenedExclusive = "Elravo.Aws.RpcStatusCode.ProjectAlreadyOpenedExclusive";
        public const string ProjectDeactivated = "Elravo.Aws.RpcStatusCode.ProjectDeactivated";
        public const string ProjectUnavailable = "Elravo.Aws.RpcStatusCode.ProjectUnavailable";
        public const string UsersWorking = "Elravo.Aws.RpcStatusCode.UsersWorking";
        public const string NoLockPresent = "Elravo.Aws.RpcStatusCode.NoLockPresent";
        /// <summary>
        /// NoCAL, InsufficientCAL and NoCALAvailable are three separate keys, kept as written.
        /// </summary>
        public const string NoLicense = "Elravo.Aws.RpcStatusCode.NoLicense";
        public const string LicenseExpired = "Elravo.Aws.RpcStatusCode.LicenseExpired";
        public const string LicenseAlreadyActivated = "Elravo.Aws.RpcStatusCode.LicenseAlreadyActivated";
        public const string LicenseKeyMismatch = "Elravo.Aws.RpcStatusCode.LicenseKeyMismatch";
        public const string NoApiLicense = "Elravo.Aws.RpcStatusCode.NoApiLicense";
        public const string NoCAL = "Elravo.Aws.RpcStatusCode.NoCAL";
        /// <summary>
        /// DowngradeRequired and EditUserDialog.DowngradeNeeded have different values, so callers
        /// must reference the class they mean.
        /// </summary>
        public const string DowngradeRequired = "Elravo.Aws.RpcStatusCode.DowngradeRequired";
        public const string InsufficientCAL = "Elravo.Aws.RpcStatusCode.InsufficientCAL";
        public const string NoCALAvailable = "Elravo.Aws.RpcStatusCode.NoCALAvailable";
        public const string Underlicensed = "Elravo.Aws.RpcStatusCode.Underlicensed";
    }

    /// <summary>
    /// Each of these classes holds a single Description constant.
    /// </summary>
    public static class ServerInfoTimeout
    {
        public const string Description = "Elravo.Aws.ServerInfoTimeout.Description";
    }

    public static class ServerToOld
    {
        public const string Description = "Elravo.Aws.ServerToOld.Description";
    }

    public static class UnableToConnect
    {
        public const string Description = "Elravo.Aws.UnableToConnect.Description";
    }
}
