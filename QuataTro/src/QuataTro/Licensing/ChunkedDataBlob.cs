/*
 * Holds an ordered list of chunks whose first entry is a header. A blob is either built up for
 * writing or read from bytes or a stream, in which case it is read-only and decoded at once.
 * Writers add payload chunks and optionally a public key and signature pair, then GetData or
 * WriteData encode and serialize the whole list through ChunkedDataBlobImpl. Readers look chunks
 * up by FourCc, check their order with MatchChunkStructure and check the signature with Verify,
 * which covers the raw bytes of every chunk placed before the signature chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Elravo.Utils.Data;
using Elravo.Utils.StaticUtils;

namespace QuataTro.Licensing
{
	public class ChunkedDataBlobException : Exception
	{
		public ChunkedDataBlobException(string aMessage)
			: base(aMessage)
		{
		}

		public ChunkedDataBlobException(string aMessage, Exception aInnerEx)
			: base(aMessage, aInnerEx)
		{
		}
	}
	/// <summary>
	/// Thrown by Verify when the signature chunk is missing, appears more than once or does not
	/// match the signed bytes.
	/// </summary>
	public class ReadingChunkedDataBlobException : ChunkedDataBlobException
	{
		public ReadingChunkedDataBlobException(string aMessage)
			: base(aMessage)
		{
		}
		public ReadingChunkedDataBlobException(string aMessage, Exception aInnerEx)
			: base(aMessage, aInnerEx)
		{
		}
	}
	public class WritingChunkedDataBlobException : ChunkedDataBlobException
	{
		public WritingChunkedDataBlobException(string aMessage)
			: base(aMessage)
		{
		}
		public WritingChunkedDataBlobException(string aMessage, Exception aInnerEx)
			: base(aMessage, aInnerEx)
		{
		}
	}

	public class ChunkedDataBlob
	{
		//------------------------------------------------------------------------
		public ChunkedDataBlob()
		{
			// The header sits at index 0; the indexer, Chunks and MatchChunkStructure start at 1
			// to skip it, and AddChunk refuses further headers.
			mInternalChunks = new List<DataBlobChunks.ChunkBase>
					{
						new DataBlobChunks.HeaderChunk()
					};

			mReadOnly = false;
		}

		//------------------------------------------------------------------------
		public ChunkedDataBlob(Stream aStream)
		{
			mInternalChunks = ChunkedDataBlobImpl.ReadChunks(aStream);
			// Blobs read from existing data cannot be extended, so AddChunk and AddSignature throw
			// on them.
			mReadOnly = true;

			Decode();
		}


		//------------------------------------------------------------------------
		public ChunkedDataBlob(byte[] aBuffer)
		{
			mInternalChunks = ChunkedDataBlobImpl.ReadChunks(aBuffer);
			mReadOnly = true;

			Decode();
		}


		//------------------------------------------------------------------------
		public void AddChunk(DataBlobChunks.ChunkBase aChunk)
		{
			if (aChunk == null)
			{
				throw new ArgumentNullException("aChunk");
			}
			if (mReadOnly)
			{
				throw new InvalidOperationException("Chunked data bloc is read only!");
			}
			if (aChunk is DataBlobChunks.HeaderChunk)
			{
				throw new ArgumentException("User is not allowed to add header chunks!", "aChunk");
			}
			if (mInternalChunks.Contains(aChunk))
			{
				throw new ArgumentException("Chunk has already been added!", "aChunk");
			}
			// At most one chunk per concrete type is allowed, so each kind of chunk, the signature
			// included, can appear only once.
			if (mInternalChunks.Any(chunk => chunk.GetType() == aChunk.GetType()))
			{
				throw new ArgumentException("Chunk of type '" + aChunk.FourCc + "' already present!", "aChunk");
			}

			mInternalChunks.Add(aChunk);
		}

		//------------------------------------------------------------------------
		public DataBlobChunks.ChunkBase this[FourCc aCode]
		{
			get
			{
				// Linear search from index 1 that returns the first chunk whose FourCc equals the
				// code, or null when none matches, as with a blob holding only its header.
				for (int i = 1; i < mInternalChunks.Count; i++)
				{
					DataBlobChunks.ChunkBase lChunk = mInternalChunks[i];
					if (lChunk.FourCc == aCode)
					{
						return lChunk;
					}
				}

				return null;
			}
		}

		//------------------------------------------------------------------------
		public void AddSignature(RsaKeyDefinitions.RsaKeyDefinition aRsaKeyDefinition)
		{
			if (aRsaKeyDefinition == null)
			{
				throw new ArgumentNullException();
			}
			if (mReadOnly)
			{
				throw new InvalidOperationException("Chunked data block is read only!");
			}

			DataBlobChunks.ChunkBase lPublicKeyChunk = ChunkedDataBlobImpl.CreatePublicKeyChunk(aRsaKeyDefinition);

			// The public key chunk is added before the signature chunk, so it lies earlier in the
			// list and is among the bytes Verify checks.
			AddChunk(lPublicKeyChunk);

			// new chunk will be signed
			var lSignatureChunk = new DataBlobChunks.SignatureDataChunk(aRsaKeyDefinition.PrivateKey);

			AddChunk(lSignatureChunk);
		}

        /// <summary>
        /// Retrieve chunks without header
        /// </summary>
        public IEnumerable<DataBlobChunks.ChunkBase> Chunks
		{
			get
			{
				return mInternalChunks.GetRange(1, mInternalChunks.Count - 1);
			}
		}

		//------------------------------------------------------------------------
		public byte[] GetData()
		{
			Encode();

			return ChunkedDataBlobImpl.WriteChunks(mInternalChunks);
		}

		//------------------------------------------------------------------------
		public void WriteData(Stream aStream)
		{
			Encode();

			ChunkedDataBlobImpl.WriteChunks(mInternalChunks, aStream);
		}


		//------------------------------------------------------------------------
		public bool MatchChunkStructure(IEnumerable<FourCc> aChunkStructure)
		{
			// the header chunk comes first and is not part of the structure
			int lIndex = 1;
			// A structure longer than the number of non-header chunks cannot match; for example,
			// three codes against a header plus two chunks returns false here.
			if (mInternalChunks.Count - 1 < aChunkStructure.Count())
			{
				return false;
			}

			if (aChunkStructure == null)
			{
				throw new ArgumentNullException("aChunkStructure");
			}
			if (aChunkStructure.Count() == 0)
			{
				throw new ArgumentException("Empty chunk structure!", "aChunkStructure");
			}

			var lLastStructure = aChunkStructure.Last();
			if (lLastStructure.Code != DataBlobChunks.sFourCcSIGN.Code)
			{
				throw new ArgumentException("Chunk structure must end with a signature chunk!");
			}

			// Codes are compared position by position from index 1, and the first SIGN entry ends
			// the check with true, so chunks after the signature are not examined; for example,
			// STAT, SIGN against header, STAT, SIGN, PUBK returns true.
			foreach (var lStructure in aChunkStructure)
			{
				var lCode = mInternalChunks[lIndex].FourCc;
				if (lCode.Code != lStructure.Code)
				{
					return false;
				}
				if (lStructure.Code == DataBlobChunks.sFourCcSIGN.Code)
				{
					return true;
				}

				lIndex++;
			}
			return true;
		}

		//------------------------------------------------------------------------
		public void Verify(RSAParameters aPublicKey)
		{
			// find signature chunk
			var lEnumerable = mInternalChunks.OfType<DataBlobChunks.SignatureDataChunk>();
			// Zero or several signature chunks throw before any bytes are gathered.
			if (lEnumerable.Count() != 1)
			{
				throw new ReadingChunkedDataBlobException("Data blob has to contain exactly one signature chunk!");
			}
			var lSignChunk = lEnumerable.First();
			var lSignChunkIndex = mInternalChunks.FindIndex(aChunk => aChunk == lSignChunk);
			var signedData = new MemoryStream();

			// concatenate blobs until sign chunk
			int i = 0;
			// Copies the Data of each chunk before the signature chunk, header included; with
			// header, PUBK, STAT, SIGN the signed bytes are the header, PUBK and STAT data in list
			// order.
			foreach (var lChunk in mInternalChunks)
			{
				if (i == lSignChunkIndex)
				{
					break;
				}

				signedData.Write(lChunk.Data, 0, (int)lChunk.Length);
				i++;
			}

			// verify the concatenation against the signature
			if (!ChunkedDataBlobImpl.VerifySignature(signedData.ToArray(), lSignChunk.Signature, aPublicKey))
			{
				throw new ReadingChunkedDataBlobException("Failed to verify signed data chunks!");
			}

		}

		// impl --------------------
		private void Encode()
		{
			// Chunks are encoded only when at least one still lacks Data; otherwise, as for a
			// decoded blob, the existing Data buffers are written unchanged.
			if (mInternalChunks.Any(aChunk => aChunk.Data == null))
			{
				ChunkedDataBlobImpl.EncodeChunks(mInternalChunks);
			}
		}

		//------------------------------------------------------------------------
		private void Decode()
		{
			ChunkedDataBlobImpl.DecodeChunks(mInternalChunks);
		}

		private readonly bool mReadOnly;
		private readonly List<DataBlobChunks.ChunkBase> mInternalChunks;
	}
}
