/*
 * Four keys, one per update kind; they are plain strings, so nothing here ranks or orders the
 * kinds.
 */
namespace LIds.Elravo.Aws.VersionInfo
{
    public static class UpdateType
    {
        public const string MajorRelease = "Elravo.Aws.VersionInfo.UpdateType.MajorRelease";
        public const string FeatureUpdate = "Elravo.Aws.VersionInfo.UpdateType.FeatureUpdate";
        public const string ServicePack = "Elravo.Aws.VersionInfo.UpdateType.ServicePack";
        public const string EarlyAdopterRelease = "Elravo.Aws.VersionInfo.UpdateType.EarlyAdopterRelease";
    }
}
