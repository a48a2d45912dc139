namespace Elravo.Utils.StaticUtils
{
    /// <summary>
    /// How StringUtils.SplitAndTrim trims the items.
    /// </summary>
    public enum TrimmingType
    {
        /// <summary>Leading and trailing white space is removed.</summary>
        Soft
    }
}
