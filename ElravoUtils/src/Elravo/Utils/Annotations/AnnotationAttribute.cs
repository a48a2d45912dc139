namespace Elravo.Utils.Annotations
{
    #region Namespace Imports

    using System;

    #endregion

    /// <summary>
    /// A note for developers attached to a class; metadata only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class AnnotationAttribute : Attribute
    {
        #region Properties

        public string Author { get; set; }

        public AnnotationPriority Priority { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
