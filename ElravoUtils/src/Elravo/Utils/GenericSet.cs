namespace Elravo.Utils
{
    #region Namespace Imports

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// An unordered set of items; adding an item that is already held changes nothing. Not thread
    /// safe: callers lock.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class GenericSet<T> : HashSet<T>
    {
    }
}
