namespace AlteTec.Message
{
    /// <summary>
    /// Every network packet stores the following
    /// 
    /// PacketHeader followed by 
    /// the actual data
    /// 
    /// Message
    /// MessageHeader followed by
    /// data
    /// 
    /// Simple data
    /// data
    /// </summary>
    public class Packet
    {
        public PacketHeader mPacketHeader;
        public MessageHeader mMessageHeader;
        /// <summary>
        /// Set only when mMessageHeader holds a message header. Plain data packets carry just the
        /// packet header and data.
        /// </summary>
        public bool mMessageHeaderValid;
        public byte[] mData;
    }
}
