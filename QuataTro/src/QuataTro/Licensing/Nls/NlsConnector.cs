namespace QuataTro.Licensing.Nls
{
    /// <summary>
    /// Settings of the network license server connection: the major version reported to the
    /// server and the folder that keeps the cached license file.
    /// </summary>
    public static class NlsConnector
    {
        public static string MajorVersion { get; set; }

        public static string LicenseFolder { get; set; }
    }
}
