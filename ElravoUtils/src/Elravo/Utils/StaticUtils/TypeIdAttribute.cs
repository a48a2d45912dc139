namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;

    #endregion

    /// <summary>
    /// A fixed id of a type, kept when the type is renamed or moved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, Inherited = false)]
    public class TypeIdAttribute : Attribute
    {
        #region Constructor

        public TypeIdAttribute(string aId)
        {
            Id = new Guid(aId);
        }

        #endregion

        #region Properties

        public Guid Id { get; private set; }

        #endregion
    }
}
