namespace Elravo.Utils.StaticUtils
{
    /// <summary>
    /// Which items StringUtils.SplitAndTrim drops after trimming.
    /// </summary>
    public enum CleanupType
    {
        /// <summary>Empty items are dropped.</summary>
        RemoveEmpty
    }
}
