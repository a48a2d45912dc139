/*
 * Signals that no connection is available. The protected constructor lets this serializable
 * exception be rebuilt from serialized data.
 */
namespace AlteTec
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]
    public class NotConnectedException : Exception
    {
        public NotConnectedException(){}

        protected NotConnectedException(SerializationInfo aInfo, StreamingContext aContext)
            : base(aInfo, aContext)
        {
        }
    }
}
