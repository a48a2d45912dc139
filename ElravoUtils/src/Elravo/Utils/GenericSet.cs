namespace Elravo.Utils
{
    #region Namespace Imports

    using System.Collections;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// An unordered set of items; adding an item that is already held changes nothing. Not thread
    /// safe: callers lock.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class GenericSet<T> : IEnumerable<T>
    {
        #region Fields

        private readonly HashSet<T> mItems = new HashSet<T>();

        #endregion

        #region Properties

        public int Count
        {
            get { return mItems.Count; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the item; returns false if it was already in the set.
        /// </summary>
        public bool Add(T aItem)
        {
            return mItems.Add(aItem);
        }

        /// <summary>
        /// Removes the item; returns false if it was not in the set.
        /// </summary>
        public bool Remove(T aItem)
        {
            return mItems.Remove(aItem);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
