using System;

namespace QuataTro.StaticUtils
{
    /// <summary>
    /// The atrribute describes the former identifier(s) of a class.
    /// It is used for backwards compatibility when reading from file and the like.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PreviousIdentifierAttribute : Attribute
    {
        /// <summary>Create an instance.
        /// </summary>
        /// <param name="aIdentifier">The identifier of the superceded value.</param>
        public PreviousIdentifierAttribute(string aIdentifier)
        {
            this.Identifier = aIdentifier;
        }

        /// <summary>Gets the string repreentation of the superceded identifier.
        /// </summary>
        public string Identifier 
        { 
            // Set only by the constructor. AllowMultiple lets a class carry one attribute per
            // former identifier.
            get;
            private set;
        }
    }
}
