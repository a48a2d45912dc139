namespace QuataTro.Licensing
{
    public enum LicenseAction
    {
        Activate,
        Refresh,
        Deactivate
    }

    /// <summary>
    /// Each member name matches a text key in LIds.QuataTro.LicenseStatus.
    /// </summary>
    public enum LicenseState
    {
        Licensed,
        Unlicensed,
        LicenseExpired,
        LicenseAboutToExpire,
        LicenseInGracePeriod,
        LicenseNeedsVerification
    }

    public enum LicenseType
    {
        Product,
        ClientAccess,
        Component,
        Maintenance
    }
}
