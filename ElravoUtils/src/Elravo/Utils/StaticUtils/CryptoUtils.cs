namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    #endregion

    /// <summary>
    /// Hashes, RSA and Rijndael helpers. Texts are hashed as UTF-8; hex digests are upper case,
    /// like StringUtils.BytesToHexString. RSA uses PKCS#1 v1.5 padding.
    /// </summary>
    public static class CryptoUtils
    {
        #region Constants

        private const string cCryptoStringChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // DER tags
        private const byte cDerInteger = 0x02;
        private const byte cDerSequence = 0x30;

        #endregion

        #region Hashes

        /// <summary>
        /// Gets the first eight bytes of the digest of the UTF-8 text, read little-endian. The
        /// same text gives the same value in every process.
        /// </summary>
        public static ulong GetHashAsLong(HashType aType, string aText)
        {
            byte[] lDigest = ComputeHash(aType, Encoding.UTF8.GetBytes(aText));
            ulong lResult = 0;
            for (int i = 7; i >= 0; --i)
            {
                lResult = (lResult << 8) | lDigest[i];
            }
            return lResult;
        }

        /// <summary>
        /// Gets the digest of the UTF-8 text as hex digits.
        /// </summary>
        public static string GetHashAsString(HashType aType, string aText)
        {
            return GetHashAsString(aType, Encoding.UTF8.GetBytes(aText));
        }

        /// <summary>
        /// Gets the digest of the data as hex digits.
        /// </summary>
        public static string GetHashAsString(HashType aType, byte[] aData)
        {
            return StringUtils.BytesToHexString(ComputeHash(aType, aData));
        }

        /// <summary>
        /// Gets the hex digest of the UTF-8 text (GetHashAsString) as ASCII bytes: two bytes per
        /// digest byte, so an MD5 gives 32 bytes.
        /// </summary>
        public static byte[] GetHashAsBytes(HashType aType, string aText)
        {
            return Encoding.ASCII.GetBytes(GetHashAsString(aType, aText));
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Reads four bytes at the offset as a little-endian integer.
        /// </summary>
        public static int GetIntFromBytes(byte[] aBuffer, int aOffset)
        {
            return aBuffer[aOffset] | (aBuffer[aOffset + 1] << 8) | (aBuffer[aOffset + 2] << 16) | (aBuffer[aOffset + 3] << 24);
        }

        /// <summary>
        /// Writes the integer as four little-endian bytes (the inverse of GetIntFromBytes).
        /// </summary>
        public static byte[] GetBytesFromInt(int aValue)
        {
            return new[] { (byte)aValue, (byte)(aValue >> 8), (byte)(aValue >> 16), (byte)(aValue >> 24) };
        }

        /// <summary>
        /// Writes the data as URL-safe base64 ('-' and '_' for '+' and '/', no padding).
        /// </summary>
        public static string ToUrlBase64(this byte[] aData)
        {
            return Convert.ToBase64String(aData).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Makes a cryptographically random string of letters and digits.
        /// </summary>
        public static string CreateCryptoString(int aLength)
        {
            var lBuilder = new StringBuilder(aLength);
            var lByte = new byte[1];
            using (var lRandom = new RNGCryptoServiceProvider())
            {
                while (lBuilder.Length < aLength)
                {
                    lRandom.GetBytes(lByte);
                    // values above the last full multiple of the alphabet size would bias the result
                    if (lByte[0] < 256 - 256 % cCryptoStringChars.Length)
                    {
                        lBuilder.Append(cCryptoStringChars[lByte[0] % cCryptoStringChars.Length]);
                    }
                }
            }
            return lBuilder.ToString();
        }

        #endregion

        #region Symmetric

        /// <summary>
        /// Decrypts Rijndael (AES block size, CBC, PKCS#7 padding) cipher data.
        /// </summary>
        public static byte[] RijndaelDecrypt(byte[] aCipher, byte[] aKey, byte[] aIv)
        {
            using (var lRijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform lDecryptor = lRijndael.CreateDecryptor(aKey, aIv))
            {
                return lDecryptor.TransformFinalBlock(aCipher, 0, aCipher.Length);
            }
        }

        #endregion

        #region RSA

        /// <summary>
        /// Verifies a SHA1 signature of the data.
        /// </summary>
        public static bool RsaVerifyBytes(byte[] aData, byte[] aSignature, RSAParameters aPublicKey)
        {
            return RsaVerifyBytes(aData, aSignature, aPublicKey, false, new SHA1CryptoServiceProvider());
        }

        /// <summary>
        /// Verifies a signature of the data.
        /// </summary>
        /// <param name="aData">The signed data, or its hash when aDataIsHash is set.</param>
        /// <param name="aSignature">The signature.</param>
        /// <param name="aPublicKey">The public key.</param>
        /// <param name="aDataIsHash">Whether aData already is the hash.</param>
        /// <param name="aHash">The hash algorithm.</param>
        public static bool RsaVerifyBytes(byte[] aData, byte[] aSignature, RSAParameters aPublicKey, bool aDataIsHash, HashAlgorithm aHash)
        {
            using (RSACryptoServiceProvider lRsa = CreateRsa(aPublicKey))
            {
                return aDataIsHash
                    ? lRsa.VerifyHash(aData, CryptoConfig.MapNameToOID(GetHashName(aHash)), aSignature)
                    : lRsa.VerifyData(aData, aHash, aSignature);
            }
        }

        /// <summary>
        /// Signs the data with SHA1.
        /// </summary>
        public static byte[] RsaSignBytes(this byte[] aData, RSAParameters aPrivateKey)
        {
            return RsaSignBytes(aData, aPrivateKey, false, new SHA1CryptoServiceProvider());
        }

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <param name="aData">The data to sign, or its hash when aDataIsHash is set.</param>
        /// <param name="aPrivateKey">The private key.</param>
        /// <param name="aDataIsHash">Whether aData already is the hash.</param>
        /// <param name="aHash">The hash algorithm.</param>
        public static byte[] RsaSignBytes(byte[] aData, RSAParameters aPrivateKey, bool aDataIsHash, HashAlgorithm aHash)
        {
            using (RSACryptoServiceProvider lRsa = CreateRsa(aPrivateKey))
            {
                return aDataIsHash
                    ? lRsa.SignHash(aData, CryptoConfig.MapNameToOID(GetHashName(aHash)))
                    : lRsa.SignData(aData, aHash);
            }
        }

        /// <summary>
        /// Encrypts data of any length: it is cut into blocks of the key size less 11 bytes, each
        /// encrypted on its own; the cipher blocks are joined.
        /// </summary>
        public static byte[] RsaEncrypt(this byte[] aData, RSAParameters aPublicKey)
        {
            using (RSACryptoServiceProvider lRsa = CreateRsa(aPublicKey))
            {
                int lBlockSize = aPublicKey.Modulus.Length - 11;
                var lResult = new MemoryStream();
                for (int lOffset = 0; lOffset < aData.Length || lOffset == 0; lOffset += lBlockSize)
                {
                    var lBlock = new byte[Math.Min(lBlockSize, aData.Length - lOffset)];
                    Array.Copy(aData, lOffset, lBlock, 0, lBlock.Length);
                    byte[] lCipher = lRsa.Encrypt(lBlock, false);
                    lResult.Write(lCipher, 0, lCipher.Length);
                }
                return lResult.ToArray();
            }
        }

        /// <summary>
        /// Decrypts data made by RsaEncrypt: cipher blocks of the key size.
        /// </summary>
        public static byte[] RsaDecrypt(byte[] aData, RSAParameters aPrivateKey)
        {
            using (RSACryptoServiceProvider lRsa = CreateRsa(aPrivateKey))
            {
                int lBlockSize = aPrivateKey.Modulus.Length;
                var lResult = new MemoryStream();
                for (int lOffset = 0; lOffset < aData.Length; lOffset += lBlockSize)
                {
                    var lBlock = new byte[Math.Min(lBlockSize, aData.Length - lOffset)];
                    Array.Copy(aData, lOffset, lBlock, 0, lBlock.Length);
                    byte[] lPlain = lRsa.Decrypt(lBlock, false);
                    lResult.Write(lPlain, 0, lPlain.Length);
                }
                return lResult.ToArray();
            }
        }

        /// <summary>
        /// Gets the public part of the key as CSP blob (RSACryptoServiceProvider.ImportCspBlob
        /// reads it).
        /// </summary>
        public static byte[] GetRawPublicKey(RSAParameters aKeySet)
        {
            var lPublic = new RSAParameters { Modulus = aKeySet.Modulus, Exponent = aKeySet.Exponent };
            using (RSACryptoServiceProvider lRsa = CreateRsa(lPublic))
            {
                return lRsa.ExportCspBlob(false);
            }
        }

        #endregion

        #region DER

        /// <summary>
        /// Writes the private key as PKCS#1 RSAPrivateKey in DER.
        /// </summary>
        public static byte[] RsaParametersToAsn1DerPrivateKey(RSAParameters aKey)
        {
            var lContent = new MemoryStream();
            WriteDerInteger(lContent, new byte[] { 0 });
            WriteDerInteger(lContent, aKey.Modulus);
            WriteDerInteger(lContent, aKey.Exponent);
            WriteDerInteger(lContent, aKey.D);
            WriteDerInteger(lContent, aKey.P);
            WriteDerInteger(lContent, aKey.Q);
            WriteDerInteger(lContent, aKey.DP);
            WriteDerInteger(lContent, aKey.DQ);
            WriteDerInteger(lContent, aKey.InverseQ);

            var lResult = new MemoryStream();
            WriteDerHeader(lResult, cDerSequence, (int)lContent.Length);
            lContent.WriteTo(lResult);
            return lResult.ToArray();
        }

        /// <summary>
        /// Reads a PKCS#1 RSAPrivateKey in DER. The parts are padded to the lengths
        /// RSACryptoServiceProvider.ImportParameters demands.
        /// </summary>
        public static RSAParameters Ans1DerPrivateKeyToRsaParameters(byte[] aDer)
        {
            int lPos = 0;
            ReadDerHeader(aDer, ref lPos, cDerSequence);
            ReadDerInteger(aDer, ref lPos); // version

            var lKey = new RSAParameters();
            lKey.Modulus = ReadDerInteger(aDer, ref lPos);
            lKey.Exponent = ReadDerInteger(aDer, ref lPos);
            int lHalf = (lKey.Modulus.Length + 1) / 2;
            lKey.D = PadLeft(ReadDerInteger(aDer, ref lPos), lKey.Modulus.Length);
            lKey.P = PadLeft(ReadDerInteger(aDer, ref lPos), lHalf);
            lKey.Q = PadLeft(ReadDerInteger(aDer, ref lPos), lHalf);
            lKey.DP = PadLeft(ReadDerInteger(aDer, ref lPos), lHalf);
            lKey.DQ = PadLeft(ReadDerInteger(aDer, ref lPos), lHalf);
            lKey.InverseQ = PadLeft(ReadDerInteger(aDer, ref lPos), lHalf);
            return lKey;
        }

        /// <summary>
        /// Reads a PKCS#1 RSAPublicKey in DER (the form of a certificate's encoded key value).
        /// </summary>
        public static RSAParameters Asn1DerPublicKeyToRsaParameters(this byte[] aDer)
        {
            int lPos = 0;
            ReadDerHeader(aDer, ref lPos, cDerSequence);

            var lKey = new RSAParameters();
            lKey.Modulus = ReadDerInteger(aDer, ref lPos);
            lKey.Exponent = ReadDerInteger(aDer, ref lPos);
            return lKey;
        }

        #endregion

        #region Private Methods

        private static byte[] ComputeHash(HashType aType, byte[] aData)
        {
            using (HashAlgorithm lHash = CreateHash(aType))
            {
                return lHash.ComputeHash(aData);
            }
        }

        private static HashAlgorithm CreateHash(HashType aType)
        {
            switch (aType)
            {
                case HashType.MD5:
                    return MD5.Create();
                case HashType.SHA1:
                    return SHA1.Create();
                case HashType.Sha256:
                    return SHA256.Create();
                default:
                    throw new ArgumentOutOfRangeException("aType", aType, "Unknown hash type");
            }
        }

        private static string GetHashName(HashAlgorithm aHash)
        {
            if (aHash is MD5)
            {
                return "MD5";
            }
            if (aHash is SHA256)
            {
                return "SHA256";
            }
            return "SHA1";
        }

        private static RSACryptoServiceProvider CreateRsa(RSAParameters aKey)
        {
            var lRsa = new RSACryptoServiceProvider();
            lRsa.ImportParameters(aKey);
            return lRsa;
        }

        private static byte[] PadLeft(byte[] aValue, int aLength)
        {
            if (aValue.Length >= aLength)
            {
                return aValue;
            }
            var lResult = new byte[aLength];
            Array.Copy(aValue, 0, lResult, aLength - aValue.Length, aValue.Length);
            return lResult;
        }

        private static void WriteDerHeader(Stream aStream, byte aTag, int aLength)
        {
            aStream.WriteByte(aTag);
            if (aLength < 0x80)
            {
                aStream.WriteByte((byte)aLength);
                return;
            }

            int lBytes = 0;
            for (int lRest = aLength; lRest > 0; lRest >>= 8)
            {
                ++lBytes;
            }
            aStream.WriteByte((byte)(0x80 | lBytes));
            for (int i = lBytes - 1; i >= 0; --i)
            {
                aStream.WriteByte((byte)(aLength >> (8 * i)));
            }
        }

        private static void WriteDerInteger(Stream aStream, byte[] aValue)
        {
            // unsigned big-endian: no superfluous leading zeros, one zero byte when the high bit is set
            int lStart = 0;
            while (lStart < aValue.Length - 1 && aValue[lStart] == 0)
            {
                ++lStart;
            }
            bool lPad = (aValue[lStart] & 0x80) != 0;
            int lLength = aValue.Length - lStart + (lPad ? 1 : 0);

            WriteDerHeader(aStream, cDerInteger, lLength);
            if (lPad)
            {
                aStream.WriteByte(0);
            }
            aStream.Write(aValue, lStart, aValue.Length - lStart);
        }

        private static int ReadDerHeader(byte[] aDer, ref int aPos, byte aExpectedTag)
        {
            if (aDer[aPos++] != aExpectedTag)
            {
                throw new CryptographicException("Unexpected DER tag");
            }

            int lLength = aDer[aPos++];
            if ((lLength & 0x80) != 0)
            {
                int lBytes = lLength & 0x7F;
                lLength = 0;
                for (int i = 0; i < lBytes; ++i)
                {
                    lLength = (lLength << 8) | aDer[aPos++];
                }
            }
            return lLength;
        }

        private static byte[] ReadDerInteger(byte[] aDer, ref int aPos)
        {
            int lLength = ReadDerHeader(aDer, ref aPos, cDerInteger);
            int lStart = aPos;
            aPos += lLength;
            // drop the sign byte(s)
            while (lLength > 1 && aDer[lStart] == 0)
            {
                ++lStart;
                --lLength;
            }
            var lResult = new byte[lLength];
            Array.Copy(aDer, lStart, lResult, 0, lLength);
            return lResult;
        }

        #endregion
    }
}
