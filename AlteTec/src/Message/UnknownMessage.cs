/*
 * Placeholder that MessageRegistry returns for ids it cannot build. It writes no payload and keeps
 * the bytes it is read from only so ToString can show them.
 */
using System;
using AlteTec.Processors;
using Elravo.Utils.StaticUtils;

namespace AlteTec.Message
{
    [MessageId("{57CCE791-C690-47AE-A1FE-F644E8EB4761}")]
    public class UnknownMessage : ShortMessage
    {
        private byte[] mMessageData;

        public UnknownMessage(ProcessorBase aOwningProcessor)
            : base(aOwningProcessor)
        {
        }

        public override byte[] GetBytes()
        {
            return new Byte[0];
        }

        public override void FromBytes(byte[] aBytes)
        {
            mMessageData = aBytes;
        }

        public override string ToString()
        {
            if (mMessageData == null)
            {
                return string.Empty;
            }
            // The dump is capped at 512 bytes, so a 2,000-byte payload shows only bytes 0 to 511.
            return ConversionUtils.CreateHexDump(mMessageData, 0, Math.Min(mMessageData.Length, 512), 0, true, true);
        }
    }
}
