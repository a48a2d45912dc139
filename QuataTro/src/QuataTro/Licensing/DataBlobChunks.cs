/*
 * Defines the chunk classes of the container. Each class converts between a typed property and its
 * raw Data bytes through Encode and Decode, and a factory creates an empty chunk for a
 * four-character code read from a header table. Encode also sets Length and may return false while
 * it depends on chunks not yet ready. The header needs every other chunk's Length, and the
 * signature needs the Data of every chunk before it. Public-key chunks share a base so a key can
 * be found by type, and codes not listed map to QML or generic chunks by their first character.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Elravo.Utils;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;


namespace QuataTro.Licensing
{

  public class DataBlobChunks
  {
    /// <summary>
    /// These codes are written into header entries, and MakeDataChunk maps each one back to its
    /// chunk class. The header chunk has no code in this set.
    /// </summary>
    public static readonly FourCc sFourCcENCK = new FourCc("ENCK");
    public static readonly FourCc sFourCcSIGN = new FourCc("SIGN");
    public static readonly FourCc sFourCcKEYI = new FourCc("KEYI");
    public static readonly FourCc sFourCcCERT = new FourCc("CERT");
    public static readonly FourCc sFourCcPUBK = new FourCc("PUBK");
    public static readonly FourCc sFourCcSECK = new FourCc("SECK"); /// private key PKCS#1 encoded
    public static readonly FourCc sFourCcTIME = new FourCc("TIME");
    public static readonly FourCc sFourCcSTAT = new FourCc("STAT");
    public static readonly FourCc sFourCcTEXT = new FourCc("TEXT");

    /// <summary>
    /// On read, Offset and Length come from the header table. On write, Encode sets Length and the
    /// header derives offsets from it. Data holds the bytes exactly as stored, and the header's
    /// Encode treats a Length of 0 as not yet encoded.
    /// </summary>
    public abstract class ChunkBase
    {
      public abstract bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks);

      public abstract bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks);

      public abstract FourCc FourCc { get; }

      protected ChunkBase()
      {
      }

      protected ChunkBase(UInt32 aOffset, UInt32 aLength)
      {
        Offset = aOffset;
        Length = aLength;
      }

      public UInt32 Offset { get; set; }
      public UInt32 Length { get; set; }
      public byte[] Data { get; set; }
    }

    /// <summary>
    /// Its Data is the table itself: a count followed by one fourcc, offset and length entry per
    /// data chunk.
    /// </summary>
    public class HeaderChunk : ChunkBase
    {
      public HeaderChunk()
      {
      }

      public HeaderChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get { throw new NotImplementedException(); }
      }

      /// <summary>
      /// The result counts 4-byte words: three per entry plus one for the leading count that Encode
      /// writes. For 2 data chunks that is 4 * (6 + 1) = 28 bytes.
      /// </summary>
      public static UInt32 ComputeLength(UInt32 aChunkCount)
      {
        /// each chunk consists of: fourcc, offset, length
        /// header itself has: length, and fourcc
        return 4 * ((3 * aChunkCount) + 1);
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        /// header has to be first
        /// first offset is header length

        if (aChunks.Any(aChunk => !(aChunk is HeaderChunk) && (aChunk.Length == 0)))
        {
          // Returning false lets EncodeChunks retry once every other chunk has a length. A chunk
          // that encodes to zero bytes, such as a QML chunk without a document, keeps this
          // returning false.
          return false;
        }

        // These checks run after the length test, so a missing, duplicate or misplaced header is
        // only reported once all lengths are set.
        if (aChunks.OfType<HeaderChunk>().Count() != 1)
        {
          // this is a programming error, something bad happened
          throw new WritingChunkedDataBlobException("There has to be exactly one header chunk!");
        }

        if(!(aChunks.First() is HeaderChunk))
        {
          // this is a programming error, something bad happened
          throw new WritingChunkedDataBlobException("The first chunk has to be a header chunk!");
        }

        var lMemory = new MemoryStream();
        var lBinaryWriter = new BinaryWriter(lMemory);

        // write number of chunks
        lBinaryWriter.Write((UInt32)(aChunks.Count() - 1));
        // The count excludes the header itself. With [header, A of 8 bytes, SIGN of 256 bytes],
        // two entries are written and Length is 28.
        Length = ComputeLength((UInt32)(aChunks.Count() - 1));

        // Data starts right after the table, and each offset is the previous offset plus the
        // previous length: A gets 28 and SIGN gets 36. WriteChunks must write the chunks in this
        // same order for the offsets to hold.
        var lOffset = Length;

        // write chunk info
        foreach (var lChunk in aChunks)
        {
          if (lChunk is HeaderChunk)
            continue;

          lBinaryWriter.Write(lChunk.FourCc.Code);
          lBinaryWriter.Write(lOffset);
          lBinaryWriter.Write(lChunk.Length);

          lOffset += lChunk.Length;
        }

        Data = lMemory.ToArray();

        return true;
      }

      /// <summary>
      /// ReadHeader already stored the raw table as Data and parsed its entries into chunks, so
      /// nothing is left to decode.
      /// </summary>
      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // header has no data
        return true;
      }
    }

    /// <summary>
    /// Carries a QmlDocument, and its code must begin with 'Q'. The offset constructor skips that
    /// check because MakeDataChunk only sends 'Q' codes there.
    /// </summary>
    public class QmlDataChunk : ChunkBase
    {
      public QmlDataChunk(FourCc aCode)
      {
        if (aCode.ToString()[0] != 'Q')
        {
          throw new ArgumentException("FourCC code for a QmlDataChunk must start with the letter 'Q'", "aCode");
        }

        mCode = aCode;
        Document = null;
      }

      public QmlDataChunk(FourCc aCode, UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
        mCode = aCode;
      }


      public override FourCc FourCc
      {
        get
        {
          return mCode;
        }
      }

      private readonly FourCc mCode;
      public QmlDocument Document { get; set; }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // A missing document encodes to zero bytes, which the header's Encode treats as not yet
        // encoded.
        if(Document == null)
        {
          Data = new byte[0];
        }
        else
        {
          Data = Document.GetBytes();
        }
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // Empty or null Data decodes to a null Document, mirroring Encode.
        if (Data == null || Data.Length == 0)
        {
          Document = null;
        }
        else
        {
          Document = QmlDocument.CreateFromStream(new MemoryStream(Data));
        }
        return true;
      }
    }

    /// <summary>
    /// Key bytes are stored unchanged. Encode reads Data.Length right after assigning Key, so Key
    /// must be set before encoding or a NullReferenceException follows.
    /// </summary>
    public class EncryptionKeyDataChunk : ChunkBase
    {
      public EncryptionKeyDataChunk()
      {
      }

      public EncryptionKeyDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }



      public override FourCc FourCc
      {
        get { return sFourCcENCK; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Data = Key;
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Key = Data;
        return true;
      }
      public byte[] Key { get; set; }
    }

    /// <summary>
    /// The aPrivateKey constructor is for writing. The offset constructor is for reading, where
    /// PrivateKey stays default and only Data, exposed as Signature, is used.
    /// </summary>
    public class SignatureDataChunk : ChunkBase
    {
      public SignatureDataChunk(RSAParameters aPrivateKey)
      {
        PrivateKey = aPrivateKey;
      }

      public SignatureDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get { return sFourCcSIGN; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // Length is set before the other chunks are checked, so the header, which needs every
        // length, can encode on a later pass even while this chunk is unfinished. With a 2048-bit
        // key the modulus is 256 bytes, so Length is 256.
        Length = (UInt32)PrivateKey.Modulus.Length;

        /// All data chunks have to be set to be able to compute a signature
        foreach (var chunk in aChunks)
        {
          // Only chunks placed before this one, compared by reference, enter the signed bytes;
          // chunks after it are not covered.
          if (chunk == this)
            break;

          if (chunk.Data == null)
            return false;
        }

        var lMemory = new MemoryStream();

        foreach (var chunk in aChunks)
        {
          if (chunk == this)
            break;

          // Length bytes of each earlier chunk are appended in list order, header included.
          // VerifySignature must be given this same concatenation.
          lMemory.Write(chunk.Data, 0, (int)chunk.Length);
        }
        
        // since the format has to preserve backwards compatiblity, this has to stay SHA1CryptoServiceProvider for now
        // if someone is able to find a collision for SHA1, then again we can make another revision 
        Data = CryptoUtils.RsaSignBytes(lMemory.ToArray(), PrivateKey, false, new SHA1CryptoServiceProvider());

        // do not store the private key
        PrivateKey = new RSAParameters();

        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // signature has no data
        return true;
      }

      /// <summary>
      /// This is an alias for Data, so setting it also sets the bytes that get written.
      /// </summary>
      public byte[] Signature { get { return Data; } set { Data = value; } }
      
      public RSAParameters PrivateKey { get; private set; }
    }

    /// <summary>
    /// Common base for the three ways a public key is carried: plain blob, key identifier or
    /// certificate. Type feeds the flag test in ChunkedDataBlobImpl.GetPublicKey.
    /// </summary>
    public abstract class PublicKeyContainerDataChunk : ChunkBase
    {
      protected PublicKeyContainerDataChunk()
      {
      }

      protected PublicKeyContainerDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public abstract byte[] PublicKey { get; }
      public abstract RsaKeyDefinitions.RsaKeyTypes Type { get; }


      /// <summary>
      /// The hex dump reads PublicKey, so it throws whenever that getter throws.
      /// </summary>
      public override string ToString()
      {
        return ConversionUtils.CreateHexDump(PublicKey);
      }
    }

    public class KeyIdentifierDataChunk : PublicKeyContainerDataChunk
    {
      public KeyIdentifierDataChunk()
      {
      }

      public KeyIdentifierDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get
        {
          return sFourCcKEYI;
        }
      }

      /// <summary>
      /// ASCIIEncoding replaces characters outside 7-bit ASCII with '?', so such identifiers do not
      /// survive a round trip.
      /// </summary>
      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lEncoding = new ASCIIEncoding();
        Data = lEncoding.GetBytes(KeyIdentifier);
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lEncoding = new ASCIIEncoding();
        KeyIdentifier = lEncoding.GetString(Data);
        return true;
      }

      public string KeyIdentifier { get; set; }

      public override RsaKeyDefinitions.RsaKeyTypes Type
      {
        get
        {
          return RsaKeyDefinitions.RsaKeyTypes.KeyIdentifier;
        }
      }

      public override byte[] PublicKey
      {
        get
        {
          // should only be called if the instance status is fully set 
          // and chunks are decoded
          // -> KeyIdentifier <=> PublicKey
          // -> the holder (e.g. a DataBlob instance) should have a list of available rsa key definitions
          // it will be a little bit awkward to find the appropriate key I guess, but we really do not
          // need this functionality currently .
          // so this implementation is incomplete
          throw new NotImplementedException();
        }
      }
    }

    public class CertificateDataChunk : PublicKeyContainerDataChunk
    {
      public CertificateDataChunk()
      {
      }

      public CertificateDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get
        {
          return sFourCcCERT;
        }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Data = Certificate;
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Certificate = Data;
        return true;
      }

      public byte[] Certificate { get; set; }

      public override RsaKeyDefinitions.RsaKeyTypes Type
      {
        get
        {
          return RsaKeyDefinitions.RsaKeyTypes.EmbeddedCertificate;
        }
      }

      public override byte[] PublicKey
      {
        get
        {
          if (Certificate == null || Certificate.Length == 0)
          {
            throw new NullReferenceException("Certificate");
          }

          // The stored bytes are parsed on every call. EncodedKeyValue.RawData is the encoded key
          // from the certificate's public key field, not the whole certificate.
          var lCertificate = new X509Certificate2(Certificate);
          
          return lCertificate.PublicKey.EncodedKeyValue.RawData;
        }
      }
    }

    /// <summary>
    /// PlainPublicKey is stored unchanged. CreatePublicKeyChunk fills it with a public-only CSP
    /// blob, and PublicKey returns that same array.
    /// </summary>
    public class PublicKeyDataChunk : PublicKeyContainerDataChunk
    {
      public PublicKeyDataChunk()
      {
      }

      public PublicKeyDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get { return sFourCcPUBK; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Data = PlainPublicKey;
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        PlainPublicKey = Data;
        return true;
      }

      public override RsaKeyDefinitions.RsaKeyTypes Type
      {
        get
        {
          return RsaKeyDefinitions.RsaKeyTypes.Plain;
        }
      }

      public byte[] PlainPublicKey { get; set; }

      public override byte[] PublicKey
      {
        get { return PlainPublicKey; }
      }
    }

    /// <summary>
    /// Stores an RSA private key as DER through CryptoUtils. ToString re-encodes PlainPrivateKey
    /// for its hex dump instead of reading Data.
    /// </summary>
    public class PrivateKeyDataChunk : ChunkBase
    {
      public PrivateKeyDataChunk()
      {
      }

      public PrivateKeyDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get { return sFourCcSECK; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Data = CryptoUtils.RsaParametersToAsn1DerPrivateKey(PlainPrivateKey);
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        PlainPrivateKey = CryptoUtils.Ans1DerPrivateKeyToRsaParameters(Data);

        return PlainPrivateKey.DP.Length == 64
            && PlainPrivateKey.DQ.Length == 64
            && PlainPrivateKey.Q.Length == 64
            && PlainPrivateKey.P.Length == 64 || true;
      }

      public RSAParameters PlainPrivateKey { get; set; }

      public override string ToString()
      {
        return ConversionUtils.CreateHexDump(CryptoUtils.RsaParametersToAsn1DerPrivateKey(PlainPrivateKey));
      }
    }

    /// <summary>
    /// Both constructors set UtcTickCount to the current UTC time. On read, Decode overwrites it
    /// with the stored value.
    /// </summary>
    public class ServerTimeStampDataChunk : ChunkBase
    {
      public ServerTimeStampDataChunk()
      {
        UtcTickCount = DateTime.UtcNow.Ticks;
      }

      public ServerTimeStampDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
        UtcTickCount = DateTime.UtcNow.Ticks;
      }

      public override FourCc FourCc
      {
        get
        {
          return sFourCcTIME;
        }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lMemory = new MemoryStream();
        var lBinaryWriter = new BinaryWriter(lMemory);
        // BinaryWriter writes the Int64 as 8 little-endian bytes, so Length is always 8.
        lBinaryWriter.Write(UtcTickCount);
        
        Data = lMemory.ToArray();
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lMemory = new MemoryStream(Data);
        var lBinaryReader = new BinaryReader(lMemory);

        // Only the first 8 bytes are read, and shorter Data throws EndOfStreamException.
        UtcTickCount = lBinaryReader.ReadInt64();        

        return true;
      }

      public Int64 UtcTickCount { get; set; }

    }

    public class StatusCodeDataChunk : ChunkBase
    {
      public StatusCodeDataChunk()
      {
      }

      public StatusCodeDataChunk(UInt32 aOffset, UInt32 aLength)
        :base (aOffset, aLength)
      {

      }

      public override FourCc FourCc
      {
        get { return sFourCcSTAT; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lMemory = new MemoryStream();
        var lBinaryWriter = new BinaryWriter(lMemory);
        // The status is stored as 4 little-endian bytes, and Decode reads the same 4.
        lBinaryWriter.Write((Int32)StatusCode);
        Data = lMemory.ToArray();
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lMemory = new MemoryStream(Data);
        var lBinaryReader = new BinaryReader(lMemory);

        StatusCode = lBinaryReader.ReadInt32();
        return true;
      }
      
      public Int32 StatusCode { get; set; }
    }

    public class TextDataChunk : ChunkBase
    {
      public TextDataChunk()
      {
      }

      public TextDataChunk(UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
      }

      public override FourCc FourCc
      {
        get { return sFourCcTEXT; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        // Passing false omits the byte order mark, so Data is the bare UTF-8 text. A null Text
        // throws here.
        var lEncoding = new UTF8Encoding(false);
        Data = lEncoding.GetBytes(Text);
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        var lEncoding = new UTF8Encoding();
        Text = lEncoding.GetString(Data);
        return true;
      }

      public string Text { get; set; }
    }

    /// <summary>
    /// Holds an opaque payload under any code. MakeDataChunk uses it for codes whose first
    /// character is not upper case.
    /// </summary>
    public class DataChunk : ChunkBase
    {
      public DataChunk(FourCc aCode, byte[] aPayload)
      {
        mCode = aCode;
        Payload = aPayload;
      }

      public DataChunk(FourCc aCode, UInt32 aOffset, UInt32 aLength)
        : base(aOffset, aLength)
      {
        mCode = aCode;
      }


      public override FourCc FourCc
      {
        get { return mCode; }
      }

      public override bool Encode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Data = Payload;
        Length = (UInt32)Data.Length;
        return true;
      }

      public override bool Decode(System.Collections.Generic.IEnumerable<ChunkBase> aChunks)
      {
        Payload = Data;
        return true;
      }

      public byte[] Payload { get; set; }
      readonly FourCc mCode;
    }

    /// <summary>
    /// Creates an empty chunk for a code read from the header, with Offset and Length set and Data
    /// left for ReadData. Listed codes map to their classes, and other codes are routed by their
    /// first character.
    /// </summary>
    public static ChunkBase MakeDataChunk(FourCc aFourCc, UInt32 aOffset, UInt32 aLength) 
    {
      ChunkBase lChunk;

      if (aFourCc == sFourCcENCK)
      {
        lChunk = new EncryptionKeyDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcSIGN)
      {
        lChunk = new SignatureDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcKEYI)
      {
        lChunk = new KeyIdentifierDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcCERT)
      {
        lChunk = new CertificateDataChunk(aOffset, aLength);
      }
      else if(aFourCc == sFourCcPUBK)
      {
        lChunk = new PublicKeyDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcTIME)
      {
        lChunk = new ServerTimeStampDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcSTAT)
      {
        lChunk = new StatusCodeDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcTEXT)
      {
        lChunk = new TextDataChunk(aOffset, aLength);
      }
      else if (aFourCc == sFourCcSECK)
      {
        lChunk = new PrivateKeyDataChunk(aOffset, aLength);
      }
      else
      {
        var lCode = aFourCc.ToString();

        // 'Q' is tested before the case test, so QML codes pass even though 'Q' is upper case.
        if (lCode[0] == 'Q')
        {
          lChunk = new QmlDataChunk(aFourCc, aOffset, aLength);
        }
        else if (lCode.Substring(0, 1).ToLower() != lCode.Substring(0, 1))
        {
          // This is reached when ToLower changes the first character, meaning an upper-case letter
          // other than 'Q'. "ZZZZ" throws here, while "abcd" and "1abc" both become DataChunk,
          // because lower-case letters and digits are unchanged by ToLower.
          throw new ArgumentException(String.Format("The code '{0}' is tagged as system code but no creation is possible", lCode));
        }
        else
        {
          // only the lower case letters are allowed for customer specific chunks
          lChunk = new DataChunk(aFourCc, aOffset, aLength);
        }
      }

      return lChunk;
    }
  }
}
