namespace AlteTec.Message
{
    #region Namespace Imports

    using System.Runtime.InteropServices;
    using AlteTec.Processors;

    #endregion

    /// <summary>
    /// Base class for all messages that are sent from the server to the client and vice versa.
    /// </summary>
    public abstract class MessageBase
    {
        #region Constants

        /// <summary>
        /// Max size of the network packet
        /// </summary>
        public const int MaxPacketSize = 1024;

        #endregion

        #region Static

        /// <summary>
        /// The size of the message header
        /// </summary>
        public static readonly int MessageHeaderSize = Marshal.SizeOf(typeof(MessageHeader));

        /// <summary>
        /// The packet header size
        /// </summary>
        public static readonly int PacketHeaderSize = Marshal.SizeOf(typeof(PacketHeader));

        /// <summary>
        /// The maximum payload size
        /// </summary>
        public static readonly int MaxPayloadSize = MaxPacketSize - 4 - PacketHeaderSize;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the processor that handles this compound
        /// </summary>
        public ProcessorBase Processor { get; set; }

        /// <summary>
        /// Gets or sets if the message is a query
        /// </summary>
        public bool IsQuery { get; set; }

        /// <summary>
        /// Gets or sets if the message is a response to a query
        /// </summary>
        public bool IsResponse { get; set; }

        /// <summary>
        /// Gets or sets which message was queried
        /// </summary>
        public int QueryMessageId { get; set; }

        /// <summary>
        /// Gets or sets if the message is compressed
        /// </summary>
        public bool IsCompressed { get; set; }
        
        /// <summary>
        /// Gets or sets the Id of the message
        /// </summary>
        public int MessageId { get; set; }

        /// <summary>
        /// Gets the priority of the message
        /// </summary>
        public MessagePriority Priority { get; protected set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new message
        /// </summary>
        /// <param name="aOwningProcessor">The owning processor</param>
        protected MessageBase(ProcessorBase aOwningProcessor)
        {
            // The processor is stored as given. Its public setter lets the owner be replaced after
            // construction.
            this.Processor = aOwningProcessor;
            // Every message starts at Normal priority. Only subclasses can change it, through the
            // protected setter.
            this.Priority = MessagePriority.Normal;
            // Compression is off until a caller sets IsCompressed explicitly.
            this.IsCompressed = false;
        }
        #endregion
    }
}
