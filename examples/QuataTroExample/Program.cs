#region Using Directives

using System;
using System.IO;
using System.Security.Cryptography;
using Elravo.Steam;
using Elravo.Utils.Data;
using Elravo.Utils.StaticUtils;
using NlsServer;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;
using QuataTro.Security;

#endregion

namespace QuataTroExample
{
    /// <summary>
    /// Does a calling program's part of the QuataTro library and prints what comes back: the
    /// password check, a licence file, a signed chunked data blob, the licence server client
    /// (against its stand-in on 127.0.0.1) and the Steam wrapper (against the helper's stand-in).
    /// Usage: QuataTroExample.exe licence-file [password ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] aArgs)
        {
            if (aArgs.Length < 1)
            {
                Console.WriteLine("Usage: QuataTroExample.exe licence-file [password ...]");
                return 2;
            }

            // password check
            var lCheck = new DefaultPasswordConformanceCheck { ReportTooWeakPassword = true };
            for (int i = 1; i < aArgs.Length; i++)
            {
                double lStrength;
                string lErrorId;
                bool lOk = lCheck.CheckPasswordConformance(aArgs[i].ToSecureString(), out lStrength, out lErrorId);
                Console.WriteLine("Password \"{0}\": {1}, strength {2:0.00}, error {3}", aArgs[i], lOk ? "accepted" : "refused", lStrength, lErrorId ?? "none");
            }

            // licence file
            LicenseManifest lManifest = File.Exists(aArgs[0]) ? LicenseReader.ReadLicenseFromFile(aArgs[0]) : null;
            Console.WriteLine("Licence file {0}: {1}", aArgs[0], lManifest != null ? "accepted" : "refused");

            // chunked data blob, signed with a key of the example's own
            RSAParameters lPrivate, lPublic;
            using (var lRsa = new RSACryptoServiceProvider(1024))
            {
                lPrivate = lRsa.ExportParameters(true);
                lPublic = lRsa.ExportParameters(false);
            }
            var lBlob = new ChunkedDataBlob();
            lBlob.AddChunk(new DataBlobChunks.TextDataChunk { Text = "Hello from QuataTro" });
            lBlob.AddSignature(new RsaKeyDefinitions.PlainRsaKey(lPrivate, lPublic));
            byte[] lData = lBlob.GetData();
            var lRead = new ChunkedDataBlob(lData);
            lRead.Verify(lPublic);
            Console.WriteLine("Blob of {0} bytes: text \"{1}\", signature verified", lData.Length, ((DataBlobChunks.TextDataChunk)lRead[DataBlobChunks.sFourCcTEXT]).Text);
            lData[lData.Length - 1] ^= 0x01;
            try
            {
                new ChunkedDataBlob(lData).Verify(lPublic);
                Console.WriteLine("Changed blob: signature verified");
            }
            catch (ReadingChunkedDataBlobException lException)
            {
                Console.WriteLine("Changed blob: refused ({0})", lException.Message);
            }

            // licence server client
            using (var lServer = new NlsServerStandIn())
            {
                new NlsWebClient(lServer.Url).Process("hello", aAnswer =>
                    Console.WriteLine("Licence server {0}: {1}", lServer.Url, (NlsStatusCodes)((DataBlobChunks.StatusCodeDataChunk)aAnswer[DataBlobChunks.sFourCcSTAT]).StatusCode));
            }

            // Steam (the app id comes from the environment variable SteamAppId)
            bool lInitialized = SteamWrapper.Initialize();
            Console.WriteLine("Steam: initialized {0}, app {1} owned: {2}, licence key: {3}", lInitialized, SteamWrapper.AppId,
                SteamWrapper.OwnsApplication(SteamWrapper.AppId), SteamWrapper.LicenseKeyAvailable ? SteamWrapper.LicenseKey : "none");
            SteamWrapper.Shutdown();
            return 0;
        }
    }
}
