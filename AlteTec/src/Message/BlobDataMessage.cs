/*
 * Carries one binary blob with its numeric type and MD5 fingerprint, plus a state byte that
 * decides whether the data travels at all. GetBytes and FromBytes share one layout: state at byte
 * 0, type id big-endian at bytes 1-4, the 16 fingerprint bytes at 5-20, and the blob from byte 21
 * on.
 */
using System;
using AlteTec.Processors;
using Elravo.Utils.StaticUtils;

namespace AlteTec.Message
{
	[MessageId("{9FE3D48B-10E3-4275-9C40-47C3CE9496BD}")]
	public class BlobDataMessage : ShortMessage
	{
        private String mFingerPrint;

		public Byte[] BlobData { get; set; }
        public Int32 BlobTypeId { get; set; }
        public Int32 BlobSize
		{
			get 
			{
				if (BlobData == null)
				{
					return 0;
				}
				return BlobData.Length;
			}
		}
		public BlobState State { get; set; }
        public String FingerPrint
		{
			get 
			{
				// Computed on first read and then cached. Once computed or set, the value stays
				// even if BlobData is later replaced.
				if( mFingerPrint == null && BlobData != null)
				{
					mFingerPrint = CryptoUtils.GetHashAsString(HashType.MD5, BlobData);
				}
				return mFingerPrint; 
			}
			set { mFingerPrint = value; }
		}

		public BlobDataMessage(ProcessorBase aOwningProcessor) : base( aOwningProcessor )
		{
			Priority = MessagePriority.Background;
		}

		public override byte[] GetBytes()
		{
			Int32 lTotalLength = 1;
			// Only a non-empty blob in DataIncluded state is written; otherwise the message is the
			// single state byte. For example, a 3-byte blob gives 1 + 20 + 3 = 24 bytes.
			if (BlobSize > 0 && (State == BlobState.DataIncluded))
			{
				lTotalLength += BlobSize + 20;
			}

			Byte[] lResult = new Byte[lTotalLength];
			lResult[0] = (Byte)State;

			if (lTotalLength > 1)
			{
				lResult[1] = (Byte)((BlobTypeId >> 24) & 0xFF);
				lResult[2] = (Byte)((BlobTypeId >> 16) & 0xFF);
				lResult[3] = (Byte)((BlobTypeId >> 8) & 0xFF);
				lResult[4] = (Byte)(BlobTypeId & 0xFF);

				StringUtils.HexStringToByteArray(FingerPrint, lResult, 5);

				Array.Copy(BlobData, 0, lResult, 21, BlobSize);
			}

			return lResult;
		}

		public override void FromBytes(byte[] aBytes)
		{
			if (aBytes == null || aBytes.Length < 1)
			{
				throw new ProcessingException("BlobDataMessage: message data is empty.");
			}
			// Lengths 2 to 20 cannot hold the header. A length of exactly 21 yields an empty,
			// non-null BlobData.
			if (aBytes.Length > 1 && aBytes.Length < 21)
			{
				throw new ProcessingException("BlobDataMessage: message data is shorter than its header.");
			}
			State = (BlobState)aBytes[0];
			if (aBytes.Length > 1)
			{
				BlobTypeId = (aBytes[1] << 24) | (aBytes[2] << 16) | (aBytes[3] << 8) | (aBytes[4]);
				FingerPrint = StringUtils.BytesToHexString(aBytes, 5, 16);

				Int32 lBlobLength = aBytes.Length - 21;
				BlobData = new Byte[lBlobLength];
				Array.Copy(aBytes, 21, BlobData, 0, lBlobLength);
			}
			else
			{
				BlobData = null;
				FingerPrint = null;
			}
		}
	}
}
