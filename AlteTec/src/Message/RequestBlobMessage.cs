namespace AlteTec.Message
{
    #region Namespace Imports

    using System;
    using AlteTec.Processors;
    using Elravo.Utils.StaticUtils;

    #endregion
    
    /// <summary>
    /// A node request by guid
    /// </summary>
    [MessageId("{257A3481-4E69-4231-AD00-D4E1BABA8F0F}")]
    public class RequestBlobMessage : ShortMessage, ICommandMessage
    {
        #region Constants
        /// <summary>
        /// Command name (SBID/StrID)
        /// </summary>
        public const string CommandName = "ReqBlob";
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets or sets the node guid
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the fingerprint if we have an already imported node
        /// </summary>
        public string FingerPrint { get; set; }

        /// <summary>
        /// Gets the message command 
        /// </summary>
        public string Command
        {
            get
            {
                return RequestBlobMessage.CommandName;
            }
        }
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Creates a new request node message
        /// </summary>
        /// <param name="aOwningProcessor">Owning processor</param>
        public RequestBlobMessage(ProcessorBase aOwningProcessor) : base(aOwningProcessor)
        {}
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the serialized bytes of the message
        /// </summary>
        /// <returns>Byte array of serialized message contents</returns>
        public override byte[] GetBytes()
        {
            // Guid.ToByteArray always gives 16 bytes, and FromBytes reads exactly those 16 back.
            byte[] lGuidBytes = this.Guid.ToByteArray();
            // The fingerprint bytes follow the guid. A null conversion becomes an empty array, so
            // the message is then just 16 bytes. A fingerprint of "0A0B" gives 18 bytes.
            byte[] lFingerPrintBytes = StringUtils.HexStringToByteArray(FingerPrint) ?? new byte[0];
            byte[] lResult = new byte[lGuidBytes.Length + lFingerPrintBytes.Length];

            Array.Copy(lGuidBytes, 0, lResult, 0, lGuidBytes.Length);
            Array.Copy(lFingerPrintBytes, 0, lResult, lGuidBytes.Length, lFingerPrintBytes.Length);

            return lResult;
        }

        /// <summary>
        /// Reads the message from its serialized form
        /// </summary>
        /// <param name="aBytes">Byte array</param>
        public override void FromBytes(byte[] aBytes)
        {
            byte[] lGuidBytes = new byte[16];
            // The input must hold at least 16 bytes. A shorter array makes Array.Copy throw an
            // ArgumentException.
            Array.Copy(aBytes, 0, lGuidBytes, 0, 16);
            this.Guid = new Guid(lGuidBytes);

            // Bytes after the guid are read back as a hex string from offset 16. With exactly 16
            // bytes, FingerPrint keeps its previous value.
            if (aBytes.Length > 16)
            {
                this.FingerPrint = StringUtils.BytesToHexString(aBytes, 16);
            }
        }
        #endregion
    }
}
