/*
 * Holds the shared constants that server and client code use as keys and values: a required
 * communication version with a version hint, short reason codes with the attribute name that
 * carries them, keys for user, machine, lock and user counts, and abbreviated property names for
 * server status values. ServerProps groups the dotted keys for source-control settings by
 * provider.
 */
using AlteTec.Authenticators;
using AlteTec.Transporter.Tcp;

namespace Elravo.Server.Shared
{
    public static class AwsGlobals
    {
        /// <summary>
        /// Because these are const, the compiler copies their values into every assembly that uses
        /// them, so a change takes effect only in assemblies rebuilt against this one.
        /// </summary>
        public const int    RequiredCommunicationVersion = 12;
        public const string VersionHint                  = "1.4.0";

        // Some results for the return codes
        public const string ReasonCode                   = "Reason";

        public const string UserName                     = "User";
        public const string MachineName                  = "Machine";
        public const string LockCount                    = "#Locks";
        public const string UserCount                    = "#Users";

        /// <summary>
        /// Reason values are short code strings, not readable text, and they are matched by exact
        /// value, so each one must stay distinct from the others.
        /// </summary>
        public const string ReasonAlreadyOpenExclusive   = "rc_aoe";
        public const string ReasonLocksOrUsers           = "rc_lou";
        public const string ReasonAccountUsed            = "rc_au";
        public const string ReasonAlreadyOpen            = "rc_ao";
        public const string ReasonTerminatePending       = "rc_tcp";

        public const string ReasonAlreadyUsed            = "rc_uau";
        public const string ReasonNoMuLicense            = "rc_nmul";

        // Some commonly used XML node names
        public const string TagProperties                = "Properties";

        // Property names
        public const string PropName_ServerGuid          = "ServerGuid";
        /// <summary>
        /// The property-name values are abbreviated keys that differ from the constant names; for
        /// example, PropName_ServerLicenseExpireDate is the key "ExpDate".
        /// </summary>
        public const string PropName_ServerLicensee      = "Licensee";
        public const string PropName_ServerLicenseKey    = "Key";
        public const string PropName_ServerLicenseExpireDate = "ExpDate";
        public const string PropName_MinimumClientVersion = "MinVers";
        public const string PropName_ServerVersion       = "SrvVers";
        public const string PropName_ServerBitCount      = "SrvBits";
        public const string PropName_ServerEdition       = "SrvEdt";
        public const string PropName_DbPath              = "DbPath";
        public const string PropName_DbSize              = "DbSize";
        public const string PropName_TotalUserCount      = "TotUsers";
        public const string PropName_ActiveUserCount     = "ActUsers";
        public const string PropName_TotalProjectCount   = "TotPrj";
        public const string PropName_ActiveProjectCount  = "ActPrj";
        public const string PropName_SvnAvailable        = "SvnAvail";
        public const string PropName_SvnUrl              = "SvnUrl";
        public const string PropName_SvnRealm            = "SvnRealm";
        public const string PropName_ClientVersion       = "CltVers";
        public const string PropName_Extended            = "Ext";

        // Common attributes
        public const string Tag_Token                    = "Token";
    }

    /// <summary>
    /// Each key is prefixed with its group's class name and a dot, such as "P4.HostPort" or
    /// "SCM.DefaultScm".
    /// </summary>
    public static class ServerProps
    {
        public static class P4
        {
            public const string HostPort     = "P4.HostPort";
            public const string DepotPrefix  = "P4.DepotPrefix";
        }

        public static class SCM
        {
            public const string DefaultScm     = "SCM.DefaultScm";
        }

        public static class SVN
        {
            public const string LocalRepositoryUrl  = "SVN.LocalRepositoryUrl";
            public const string RemoteRepositoryUrl = "SVN.RemoteRepositoryUrl";
            /// <summary>
            /// The key value is spelled "SVN.RepositorypathPrefix" with a lowercase "path", so any
            /// lookup must use this exact string.
            /// </summary>
            public const string RepositoryPathPrefix = "SVN.RepositorypathPrefix";
        }

    }
}
