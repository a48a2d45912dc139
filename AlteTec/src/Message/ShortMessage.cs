namespace AlteTec.Message
{
    #region Namespace Imports

    using AlteTec.Processors;

    #endregion

    /// <summary>
    /// Represents a message that fits within a single client-server packet.
    /// </summary>
    public abstract class ShortMessage : MessageBase
    {
        #region Public Methods

        /// <summary>
        /// Gets the raw byte array of the message
        /// </summary>
        /// <returns>The byte array of message contents to deliver to a specific client list</returns>
        /// <remarks>Is used for serializing the message</remarks>
        public abstract byte[] GetBytes();

        /// <summary>
        /// Loads the message from its byte representation
        /// </summary>
        /// <param name="aBytes">The buffer to read from.</param>
        public abstract void FromBytes(byte[] aBytes);
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Creates a new message
        /// </summary>
        /// <param name="aOwningProcessor">The owning processor</param>
        protected ShortMessage(ProcessorBase aOwningProcessor) : base(aOwningProcessor) {}
        #endregion
    }
}
