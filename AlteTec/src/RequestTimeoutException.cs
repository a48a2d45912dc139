/*
 * Signals that a request timed out. The protected constructor lets this serializable exception be
 * rebuilt from serialized data.
 */
namespace AlteTec
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]    
    public class RequestTimeoutException : Exception
    {
        public RequestTimeoutException(){}

        protected RequestTimeoutException(SerializationInfo aInfo, StreamingContext aContext)
            : base(aInfo, aContext)
        {
        }
    }
}
