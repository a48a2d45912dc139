namespace Elravo.Utils.StaticUtils
{
    #region Namespace Imports

    using System;
    using System.Collections;
    using System.Security.Cryptography;
    using Mono.Security.X509;

    #endregion

    /// <summary>
    /// Makes certificates. Built with Mono.Security, as the runtime (Mono) lacks
    /// CertificateRequest.
    /// </summary>
    public static class Certificate
    {
        #region Constants

        private const int cKeySize = 2048;

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes a self-signed certificate with a new RSA key and returns it with its key as a
        /// password-protected PFX (PKCS#12).
        /// </summary>
        /// <param name="aSubject">The subject (and issuer), e.g. "CN=host".</param>
        /// <param name="aNotBefore">Start of validity.</param>
        /// <param name="aNotAfter">End of validity.</param>
        /// <param name="aPassword">The PFX password.</param>
        public static byte[] CreateSelfSignCertificatePfx(string aSubject, DateTime aNotBefore, DateTime aNotAfter, string aPassword)
        {
            using (var lKey = CreateKey())
            {
                var lSerial = new byte[16];
                using (var lRandom = new RNGCryptoServiceProvider())
                {
                    lRandom.GetBytes(lSerial);
                }
                // keep the serial number positive
                lSerial[0] &= 0x7F;

                var lBuilder = new X509CertificateBuilder(3);
                lBuilder.SerialNumber = lSerial;
                lBuilder.IssuerName = aSubject;
                lBuilder.SubjectName = aSubject;
                lBuilder.NotBefore = aNotBefore;
                lBuilder.NotAfter = aNotAfter;
                lBuilder.SubjectPublicKey = lKey;
                lBuilder.Hash = "SHA256";
                byte[] lRawCertificate = lBuilder.Sign(lKey);

                var lAttributes = new Hashtable();
                lAttributes.Add(Mono.Security.X509.PKCS9.localKeyId, new ArrayList { new byte[] { 1, 0, 0, 0 } });

                var lPfx = new PKCS12();
                lPfx.Password = aPassword;
                lPfx.AddCertificate(new X509Certificate(lRawCertificate), lAttributes);
                lPfx.AddPkcs8ShroudedKeyBag(lKey, lAttributes);
                return lPfx.GetBytes();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Makes a new RSA key. Mono pads the key's parts and the PKCS#8 writer keeps the padding, but the
        /// runtime's PFX reader drops a key with a part that starts 0x00 before a byte below 0x80: make another.
        /// </summary>
        private static RSACryptoServiceProvider CreateKey()
        {
            while (true)
            {
                var lKey = new RSACryptoServiceProvider(cKeySize);
                RSAParameters lParameters = lKey.ExportParameters(true);
                if (!Array.Exists(new[] { lParameters.D, lParameters.DP, lParameters.DQ, lParameters.InverseQ, lParameters.P, lParameters.Q },
                                  aPart => aPart.Length > 1 && aPart[0] == 0 && aPart[1] < 0x80))
                {
                    return lKey;
                }
                lKey.Dispose();
            }
        }

        #endregion
    }
}
