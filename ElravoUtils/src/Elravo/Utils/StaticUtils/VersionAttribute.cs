namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;

    #endregion

    /// <summary>
    /// The version of a persisted type; a type without it has version 1.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class VersionAttribute : Attribute
    {
        #region Constructor

        public VersionAttribute(int aVersion)
        {
            Version = aVersion;
        }

        #endregion

        #region Properties

        public int Version { get; private set; }

        #endregion
    }
}
