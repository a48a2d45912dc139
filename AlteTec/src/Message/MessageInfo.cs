/*
 * Tracks one queued message together with its target connections. For short messages, it cuts the
 * message into packets on first use and hands them out one at a time. Streaming messages yield no
 * packets through this class.
 */
namespace AlteTec.Message
{
    using System.Collections.Generic;

    public class MessageInfo
    {
        private readonly List<ConnectionInfo> mTargets = new List<ConnectionInfo>();
        private readonly MessageBase mMessage;
        private readonly bool mIsStreamingMessage;
        private List<Packet> mPackets;
        private int mPacketId;

        public List<ConnectionInfo> Targets
        {
            get { return mTargets; }
        }

        public int PacketId
        {
            get { return mPacketId; }
        }

        public int MessageId
        {
            get { return mMessage.MessageId; }
        }

        public MessageInfo(MessageBase aMessage, int aMessageId)
        {
            mMessage = aMessage;
            // The id is stamped onto the message itself, and MessageId reads it back from there.
            mMessage.MessageId = aMessageId;
            mIsStreamingMessage = aMessage is StreamingMessage;
        }

        public bool HasNextMessage()
        {
            if (!mIsStreamingMessage)
            {
                EnsurePackets();
                return mPacketId < mPackets.Count;
            }

            return false;
        }

        /// <summary>
        /// After handing out a packet, this reports whether more remain. For three packets,
        /// successive calls return true, true, false. Calling again after false indexes past the
        /// end, so callers check HasNextMessage first.
        /// </summary>
        public bool GetNextPacket(out Packet aPacket)
        {
            if (!mIsStreamingMessage)
            {
                EnsurePackets();
                aPacket = mPackets[mPacketId++];
                return mPacketId < mPackets.Count;
            }
            aPacket = null;
            return false;
        }

        private void EnsurePackets()
        {
            ShortMessage lShort = mMessage as ShortMessage;
            if (lShort != null && mPackets == null)
            {
                // Packets are built once, from the first target's connection, and reused for every
                // target. Targets must therefore hold at least one entry before packets are first
                // requested.
                mPackets = Targets[0].CreatePackets(lShort);
                mPacketId = 0;
            }
        }
    }
}
