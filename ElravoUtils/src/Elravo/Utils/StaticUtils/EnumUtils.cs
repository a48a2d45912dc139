namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Enum helpers.
    /// </summary>
    public static class EnumUtils
    {
        #region Public Methods

        /// <summary>
        /// Enumerates each single flag set in the value of a [Flags] enum, lowest bit first.
        /// </summary>
        public static IEnumerable<T> GetFlagSetIterator<T>(T aFlags) where T : struct
        {
            Type lUnderlying = Enum.GetUnderlyingType(typeof(T));
            ulong lBits = lUnderlying == typeof(ulong)
                ? Convert.ToUInt64(aFlags)
                : unchecked((ulong)Convert.ToInt64(Convert.ChangeType(aFlags, lUnderlying)));

            for (int i = 0; i < 64 && lBits != 0; ++i)
            {
                ulong lBit = 1UL << i;
                if ((lBits & lBit) != 0)
                {
                    lBits &= ~lBit;
                    yield return (T)Enum.ToObject(typeof(T), lBit);
                }
            }
        }

        #endregion
    }
}
