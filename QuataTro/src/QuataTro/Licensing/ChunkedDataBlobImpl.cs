/*
 * Reads and writes a binary container made of a header table followed by contiguous data chunks,
 * and converts chunk objects to and from their raw bytes. ReadChunks parses the header into one
 * HeaderChunk plus one typed chunk per table entry, then fills each chunk's Data straight from the
 * stream in table order. DecodeChunks then turns that Data into typed properties. For writing,
 * EncodeChunks runs each chunk's Encode until all have produced Data, then WriteChunks
 * concatenates the Data in list order. The offsets written by the header's Encode assume that same
 * order, and ReadData rejects any chunk that does not start exactly where the previous one ended.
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
  public static class ChunkedDataBlobImpl
  {
    /// <summary>
    /// The array is wrapped in a MemoryStream starting at position 0, so the header must sit at the
    /// very start of the array.
    /// </summary>
    public static List<DataBlobChunks.ChunkBase> ReadChunks(byte[] aData)
    {
      return ReadChunks(new MemoryStream(aData));
    }

    /// <summary>
    /// The stream must support Length and Position, because both are read during parsing. The
    /// returned list starts with the HeaderChunk, whose Data holds the raw header bytes. Data
    /// chunks follow in table order, with Data filled but typed properties not yet decoded.
    /// </summary>
    public static List<DataBlobChunks.ChunkBase> ReadChunks(Stream aStream)
    {
      var lChunks = new List<DataBlobChunks.ChunkBase>();
      
      try
      {
        ReadHeader(aStream, lChunks);
      }
      catch(Exception lException)
      {
        throw new ReadingChunkedDataBlobException("Reading header failed!", lException);
      }

      // Data chunks are read back to back. ReadHeader has already consumed the header, so the
      // stream sits at the first data offset.
      foreach (var lChunk in lChunks)
      {
        if (lChunk is DataBlobChunks.HeaderChunk)
          continue;

        try
        {
          ReadData(aStream, lChunk);
        }
        catch(Exception lException)
        {
          throw new ReadingChunkedDataBlobException(String.Format("Reading data chunk '{0}' at offset {1} failed!", lChunk.FourCc, lChunk.Offset), lException);
        }
      }

      return lChunks;
    }

    /// <summary>
    /// This works in two passes. The first pass has no stream and only sums chunk lengths, so the
    /// array gets its exact size; the second pass writes into it. For chunks of 28, 8 and 256 bytes
    /// the array is 292 bytes.
    /// </summary>
    public static byte[] WriteChunks(IEnumerable<DataBlobChunks.ChunkBase> aChunks)
    {
      var lSize = WriteChunks(aChunks, null, false);
      var lReturn = new byte[lSize];
      var lStream = new MemoryStream(lReturn);

      WriteChunks(aChunks, lStream, true);

      return lReturn;
    }

    public static UInt32 WriteChunks(IEnumerable<DataBlobChunks.ChunkBase> aChunks, Stream aStream)
    {
      return WriteChunks(aChunks, aStream, true);
    }

    /// <summary>
    /// With aWrite false the stream is never touched and may be null, which turns this into a pure
    /// size computation. Chunks are written in enumeration order without padding, so they must come
    /// in the order the header's Encode used for offsets.
    /// </summary>
    public static UInt32 WriteChunks(IEnumerable<DataBlobChunks.ChunkBase> aChunks, Stream aStream, bool aWrite)
    {
      if (aWrite && aStream == null)
      {
        throw new ArgumentNullException("aStream");
      }

      if (aChunks.Any(aChunk => aChunk.Data == null))
      {
        throw new ArgumentException("Not all chunks contain data!");
      }

      UInt32 lLength = 0;

      foreach (var lChunk in aChunks)
      {
        lLength += WriteData(lChunk, aStream, aWrite);
      }

      return lLength;
    }

    /// <summary>
    /// This hashes with SHA-1, as SignatureDataChunk.Encode does. So aData has to be the same bytes
    /// signed there: the concatenated Data of the chunks placed before the signature chunk.
    /// </summary>
    public static bool VerifySignature(byte[] aData, byte[] aSignature, RSAParameters aPublicKey)
    {
      return CryptoUtils.RsaVerifyBytes(aData, aSignature, aPublicKey, false, new SHA1CryptoServiceProvider());
    }

    /// <summary>
    /// The chunk class is picked from aDefinition.Type, and aDefinition is cast to the matching
    /// definition class, so Type and the concrete class must agree or the cast throws. A type not
    /// listed returns null. For a plain key, ExportCspBlob(false) exports only the public part.
    /// </summary>
    public static DataBlobChunks.ChunkBase CreatePublicKeyChunk(RsaKeyDefinitions.RsaKeyDefinition aDefinition)
    {
      DataBlobChunks.ChunkBase lChunk = null;

      switch (aDefinition.Type)
      {
        case RsaKeyDefinitions.RsaKeyTypes.Plain:
          {
            var lKeyDefinition = (RsaKeyDefinitions.PlainRsaKey)aDefinition;

            var lCryptoProvider = new RSACryptoServiceProvider();
            lCryptoProvider.ImportParameters(lKeyDefinition.PublicKey);

            lChunk = new DataBlobChunks.PublicKeyDataChunk()
            {
              PlainPublicKey = lCryptoProvider.ExportCspBlob(false)
            };

            break;
          }
        case RsaKeyDefinitions.RsaKeyTypes.KeyIdentifier:
          {
            var lKeyDefinition = (RsaKeyDefinitions.KeyIdentifierRsaKey)aDefinition;

            lChunk = new DataBlobChunks.KeyIdentifierDataChunk()
            {
              KeyIdentifier = lKeyDefinition.KeyIdentifier
            };

            break;
          }
        case RsaKeyDefinitions.RsaKeyTypes.EmbeddedCertificate:
          {
            var lKeyDefinition = (RsaKeyDefinitions.EmbeddedCertificateRsaKey)aDefinition;

            lChunk = new DataBlobChunks.CertificateDataChunk()
            {
              Certificate = lKeyDefinition.Certificate
            };

            break;
          }
      }

      return lChunk;
    }

    /// <summary>
    /// RsaKeyTypes is tested as bit flags, so aAllowedRsaKeyTypes may combine several types. The
    /// first container in enumeration order whose Type overlaps wins, and null means none matched.
    /// For example, allowing Plain and EmbeddedCertificate skips KEYI chunks.
    /// </summary>
    public static byte[] GetPublicKey(System.Collections.Generic.IEnumerable<DataBlobChunks.ChunkBase> aChunks, RsaKeyDefinitions.RsaKeyTypes aAllowedRsaKeyTypes)
    {
      var lContainers = aChunks.OfType<DataBlobChunks.PublicKeyContainerDataChunk>();

      foreach (var lContainer in lContainers)
      {
        if ((lContainer.Type & aAllowedRsaKeyTypes) != 0)
        {
          return lContainer.PublicKey;
        }
      }

      return null;
    }

    /// <summary>
    /// The header bytes are rebuilt through a separate writer as they are read, so the
    /// HeaderChunk's Data equals the table in the stream and can enter the signed bytes. The layout
    /// is a UInt32 count, then that many entries of three UInt32 values each.
    /// </summary>
    private static void ReadHeader(Stream aStream, List<DataBlobChunks.ChunkBase> aChunks)
    {
      var lBinaryReader = new BinaryReader(aStream);
      var lHeader = new DataBlobChunks.HeaderChunk();

      aChunks.Add(lHeader);

      var lHeaderStream = new MemoryStream();
      var lHeaderBinaryWriter = new BinaryWriter(lHeaderStream);

      var lChunkCount = lBinaryReader.ReadUInt32();
      lHeaderBinaryWriter.Write(lChunkCount);

      // each chunk entry consists of fourcc, offset and length
      if (lChunkCount > (aStream.Length - aStream.Position) / 12)
      {
        // The check runs before the loop, so a corrupt count cannot drive it. For a 40-byte
        // stream, 36 bytes remain after the count, so at most 3 entries are accepted.
        throw new InvalidDataException(String.Format("Chunk count {0} exceeds the available data!", lChunkCount));
      }

      for (var i = 0; i < lChunkCount; ++i)
      {
        var lFourCc = new FourCc((UInt32)lBinaryReader.ReadInt32());
        lHeaderBinaryWriter.Write(lFourCc.Code);

        var lOffset = lBinaryReader.ReadUInt32();
        lHeaderBinaryWriter.Write(lOffset);

        var lLength = lBinaryReader.ReadUInt32();
        lHeaderBinaryWriter.Write(lLength);

        // MakeDataChunk throws for upper-case codes it does not know, and ReadChunks reports that
        // as a failed header read.
        var lDataChunk = DataBlobChunks.MakeDataChunk(lFourCc, lOffset, lLength);

        aChunks.Add(lDataChunk);
      }

      // write header chunk raw data
      lHeader.Data = lHeaderStream.ToArray();
      lHeader.Length = (UInt32)lHeader.Data.Length;
    }

    private static void ReadData(Stream aStream, DataBlobChunks.ChunkBase aChunk)
    {
      // Offsets must follow each other without gaps, because the stream is only read forward. A
      // table whose offsets skip or overlap bytes fails here.
      if (aStream.Position != aChunk.Offset)
      {
        throw new InvalidDataException(String.Format("Stream is not at expected position {0}!", aChunk.Offset));
      }

      // This is checked before allocating, so a bogus length fails without creating a huge array.
      if (aChunk.Length > aStream.Length - aStream.Position)
      {
        throw new EndOfStreamException(String.Format("Failed to read {0} bytes from offset {1}!", aChunk.Length, aChunk.Offset));
      }

      aChunk.Data = new byte[aChunk.Length];

      if (aStream.Read(aChunk.Data, 0, (int)aChunk.Length) != aChunk.Length)
      {
        throw new EndOfStreamException(String.Format("Failed to read {0} bytes from offset {1}!", aChunk.Length, aChunk.Offset));
      }
    }

    /// <summary>
    /// Length bytes of Data are written, so Length must not exceed Data.Length. The return value is
    /// summed by WriteChunks in both the sizing pass and the writing pass.
    /// </summary>
    private static UInt32 WriteData(DataBlobChunks.ChunkBase aChunk, Stream aStream, bool aWrite)
    {
      if (aWrite)
      {
        aStream.Write(aChunk.Data, 0, (int)aChunk.Length);
      }

      return aChunk.Length;
    }

    /// <summary>
    /// Every Data must still be null, as it is in new chunks. Each pass calls Encode on chunks that
    /// have not yet succeeded, and a false result means the chunk waits on others. For [header, A,
    /// SIGN], pass one encodes A: the header fails on lengths still 0, and the signature sets its
    /// Length but fails on the header's null Data. Pass two then encodes the header and the
    /// signature.
    /// </summary>
    public static void EncodeChunks(System.Collections.Generic.IEnumerable<DataBlobChunks.ChunkBase> aChunks)
    {
      if (aChunks.Any(aChunk => aChunk.Data != null))
      {
        throw new WritingChunkedDataBlobException("Trying to encode data chunks with already set data blobs!");
      }

      var lSetChunks = new System.Collections.Generic.HashSet<DataBlobChunks.ChunkBase>();
      // aChunks is enumerated on every pass, so it has to yield the same instances each time, as a
      // List does.
      var lNotYetSetChunkCount = aChunks.Count();

      while (lNotYetSetChunkCount > 0)
      {
        var lLastCount = lNotYetSetChunkCount;

        foreach (var lChunk in aChunks)
        {
          // skip already set things
          if (lSetChunks.Contains(lChunk))
          {
            continue;
          }

          if (lChunk.Encode(aChunks))
          {
            lSetChunks.Add(lChunk);

            --lNotYetSetChunkCount;
          }
        }

        // nothing has changed since the last iteration
        // the chunks seem to have a dependency loop
        if (lNotYetSetChunkCount == lLastCount)
        {
          // A pass with no new success means the remaining chunks can never encode, so looping
          // again would not end.
          throw new WritingChunkedDataBlobException("Insufficient information to encode all data chunks!");
        }
      }
    }

    /// <summary>
    /// Every Data must already be set, as ReadChunks leaves it. Exceptions thrown by Decode, such
    /// as from a TIME chunk shorter than 8 bytes, pass through without wrapping.
    /// </summary>
    public static void DecodeChunks(System.Collections.Generic.IEnumerable<DataBlobChunks.ChunkBase> aChunks)
    {
      if (aChunks.Any(aChunk => aChunk.Data == null))
      {
        throw new WritingChunkedDataBlobException("Trying to decode data chunks with unset data blobs!");
      }

      var lNotYetSetChunks = new System.Collections.Generic.HashSet<DataBlobChunks.ChunkBase>();
      var lNotYetSetChunkCount = aChunks.Count();

      while (lNotYetSetChunkCount > 0)
      {
        var lLastCount = lNotYetSetChunkCount;

        foreach (var lChunk in aChunks)
        {
          // skip already set things
          if (lNotYetSetChunks.Contains(lChunk))
          {
            continue;
          }

          // With the chunk types in DataBlobChunks, each Decode returns true, so one pass normally
          // brings the count to zero.
          if (lChunk.Decode(aChunks))
          {
            lNotYetSetChunks.Remove(lChunk);

            --lNotYetSetChunkCount;
          }
        }

        // nothing has changed since the last iteration
        // the chunks seem to have a dependency loop
        if (lNotYetSetChunkCount == lLastCount)
        {
          throw new ReadingChunkedDataBlobException("Insufficient information to decode all data chunks!");
        }
      }
    }

  }
}
