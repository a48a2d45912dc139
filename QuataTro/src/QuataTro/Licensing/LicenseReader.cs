/*
 * Turns license file bytes into a LicenseManifest: the data starts with a header line and a
 * customer-name line, followed by a 0x1A marker, a method byte and an encrypted payload. For
 * method 0x01 the payload is decrypted with a key and IV taken from a hash of the customer-name
 * line, then parsed as QML and checked against an RSA signature before the LicenseManifest
 * constructor sees it. Every failure path ends in null, and exceptions are logged rather than
 * thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using Elravo.Utils.Manifests;

namespace QuataTro.Licensing
{
    public static class LicenseReader
    {
        public static LicenseManifest ReadLicenseFromFile(string aFilename)
        {
            // Any exception thrown by the file read happens outside ReadLicense's try block and
            // reaches the caller.
            return ReadLicense(FileUtils.ReadFileIntoBuffer(aFilename));            
        }

        public static LicenseManifest ReadLicense(byte[] aData)
        {
            try
            {
                var lStream = new MemoryStream(aData);
                var lReader = new StreamReader((System.IO.Stream) lStream);
                string lHeader = lReader.ReadLine();
                string lCustomerName = lReader.ReadLine();

                if (lHeader != "TalmeviaLicenseFile V1")
                {
                    return null;
                }

                int i = 0;
                // Scans the raw bytes from offset 0, regardless of how far the StreamReader has
                // buffered; with no 0x1A byte the index runs past the end, and that exception is
                // caught and logged, giving null.
                while (aData[i] != 0x1a)
                {
                    ++i;
                }
                ++i;

                byte lMethodId = aData[i];
                // Any method byte other than 0x01 skips decryption and falls through to the final
                // return null.
                if (lMethodId == 0x01)
                {
                    byte[] lKeyData = CryptoUtils.GetHashAsBytes(HashType.Md5, lCustomerName + "MagicString");

                    byte[] lKey = new byte[16];
                    byte[] lIv = new byte[16];

                    Array.Copy(lKeyData, 0, lKey, 0, 16);
                    Array.Copy(lKeyData, 16, lIv, 0, 16);

                    // Steps past the method byte. For example, a marker at index 40 puts the
                    // method byte at 41, and the cipher runs from 42 to the end.
                    ++i;

                    // get cipher data
                    byte[] lCipher = new byte[aData.Length - i];
                    Array.Copy(aData, i, lCipher, 0, lCipher.Length);

                    byte[] lLicenseData = CryptoUtils.RijndaelDecrypt(lCipher, lKey, lIv);

                    var lSettings = new XmlReaderSettings { IgnoreWhitespace = true };

                    QmlDocument lDoc = QmlDocument.CreateFromStream(new MemoryStream(lLicenseData), lSettings);

                    if (!ValidateSignature(lDoc))
                    {
                        // Thrown rather than returned so the catch below logs it; the caller still
                        // sees only null.
                        throw new Exception("Tampered license file");
                    }

                    var lManifest = new LicenseManifest(lDoc);
                    return lManifest;
                }
            }
            catch(Exception e)
            {
                ApplicationManifest.GetLogger().DumpException(e, "Error reading license key file");
            }

            return null;
        }

        private static bool ValidateSignature(QmlDocument aDocument)
        {
            var lContentNode = aDocument["TalmeviaLicenseFile"]["Content"];
            var lSignatureNode = aDocument["TalmeviaLicenseFile"]["Signature"];

            if (lSignatureNode == null || lContentNode == null)
            {
                return false;
            }

            // Content is re-serialized without indentation and with sorted attributes, so the
            // bytes checked don't depend on the file's layout or attribute order.
            var lSettings = new QmlWriteSettings
                                {
                                    IndentionMode = IndentionMode.Off,
                                    AttributeOrderer = new QmlSortedAttributeOrderer()
                                };

            // get the plain content
            var lDataToVerify = lContentNode.GetBytes(lSettings);
            string lSignatureToVerify = lSignatureNode.InnerText;

            if (string.IsNullOrEmpty(lSignatureToVerify) || lSignatureToVerify.Length == 64)
            {
                return false;
            }

            var lSignature = Convert.FromBase64String(lSignatureToVerify);

            RSAParameters rsaKeyInfo = default(RSAParameters);
            // If no public key is found under that name, the signature can't be checked and the
            // file is rejected.
            if (!RsaKeyRing.GetPublicKey("talmevia", ref rsaKeyInfo))
            {
                return false;
            }

            return CryptoUtils.RsaVerifyBytes(lDataToVerify, lSignature, rsaKeyInfo);
        }
    }
}
