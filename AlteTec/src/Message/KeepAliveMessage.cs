namespace AlteTec.Message
{
    #region Namespace Imports

    using AlteTec.Processors;
    using Elravo.Utils.StaticUtils;

    #endregion

    /// <summary>
    /// Represents the built in KeepAlive message
    /// </summary>
    [MessageId("{F1FBF78D-3392-4a48-AEAC-C7C3586FA25D}")]
    public class KeepAliveMessage : ShortMessage
    {
        #region Static Members

        /// <summary>
        /// Gets the static ID of the keepalive message
        /// </summary>
        public static ulong KeepAliveMessageId = CryptoUtils.GetHashAsLong(HashType.Md5, typeof(KeepAliveMessage).FullName);

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Creates a new keepalive message
        /// </summary>
        /// <param name="aOwningProcessor">The processor that owns this message</param>
        public KeepAliveMessage(ProcessorBase aOwningProcessor) : base(aOwningProcessor)
        {}
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the raw data of the message
        /// </summary>
        /// <returns>The eby array representing the message</returns>
        public override byte[] GetBytes()
        {
            // A keepalive carries no payload. An empty array, never null, lets callers use Length
            // without a check.
            return new byte[0];
        }

        /// <summary>
        /// Reads the message from its raw form
        /// </summary>
        /// <param name="aBytes">The byte array</param>
        public override void FromBytes(byte[] aBytes)
        {}
        #endregion
    }
}
