/*
 * An exception that carries an RPC status code along with an optional formatted message.
 */
namespace AlteTec.Rpc
{
    using System;

    public class AbortProcessingException : Exception
    {
        private readonly RpcStatusCode mStatusCode;

        public RpcStatusCode StatusCode
        {
            get { return mStatusCode; }
        }

        public AbortProcessingException(RpcStatusCode aStatusCode)
            : this(aStatusCode, null)
        {
        }

        /// <summary>
        /// string.Format runs only for a non-empty message. For example, "id {0}" with 5 gives "id
        /// 5", while a null or empty message gives empty text.
        /// </summary>
        public AbortProcessingException(RpcStatusCode aStatusCode, string aMessage, params object[] aValues)
            : base(string.IsNullOrEmpty(aMessage) ? string.Empty : string.Format(aMessage, aValues))
        {
            mStatusCode = aStatusCode;
        }
    }
}
