/*
 * Secures an endpoint by wrapping its data stream in an SslStream, on either the server or the
 * client side, and swaps that stream into the endpoint. The server certificate comes from
 * GetServerCertificate in this order: a process-wide cache keyed by domain, then the personal
 * store, then the certificate-authority store, then a .pfx file under the manifest base path. If
 * none of these has one, it creates a self-signed certificate. Both authenticate methods return
 * false on any exception and leave the endpoint's stream unchanged. Protocol must be set before
 * either method runs, because both pass it to the handshake.
 */
namespace AlteTec.Authenticators
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using Elravo.Utils.Manifests;
    using Elravo.Utils.StaticUtils;

    public class SslAuthenticator : IAuthenticator
    {
        /// <summary>
        /// These static fields are shared by every instance. The cache is read and written only
        /// while sThisLock is held.
        /// </summary>
        private static readonly object sThisLock = new object();
        private static readonly Dictionary<string, X509Certificate> sCertificates = new Dictionary<string, X509Certificate>();
        /// <summary>
        /// The same constant serves as the password for exporting store certificates, for loading
        /// .pfx files and for creating self-signed ones. A .pfx placed on disk must use it.
        /// </summary>
        private const string CertPassword = "CertPassword";

        public SslProtocols Protocol { get; set; }

        /// <summary>
        /// Opens the named store for the current user and adds the certificate. Any exception is
        /// swallowed, so a failed install gives no signal.
        /// </summary>
        private void InstallCertificate(StoreName aStore, X509Certificate2 aCertificate)
        {
            try
            {
                X509Store st = new X509Store(aStore);
                st.Open(OpenFlags.ReadWrite);
                st.Add(aCertificate);
                st.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first certificate in the current user's store whose subject name equals
        /// aSubjectName exactly and that has a private key. It returns null if nothing matches or
        /// the store can't be opened.
        /// </summary>
        private X509Certificate2 ReadFromStore(StoreName aStore, string aSubjectName)
        {
            X509Certificate2 lCert = null;
            try
            {
                X509Store st = new X509Store(aStore);
                st.Open(OpenFlags.ReadOnly);

                foreach (X509Certificate2 cert in st.Certificates)
                {
                    if (cert.SubjectName.Name == aSubjectName && cert.HasPrivateKey)
                    {
                        // The match is exported with its key to PFX bytes and loaded again as a
                        // new certificate object. If the export throws, the catch below leaves
                        // lCert null and the caller moves on to the next source.
                        lCert = new X509Certificate2(cert.Export(X509ContentType.Pfx, CertPassword), CertPassword);
                        break;
                    }
                }

                st.Close();
            }
            catch (Exception)
            {
            }
            return lCert;
        }

        private X509Certificate GetServerCertificate(AclServer aServer)
        {
            lock (sThisLock)
            {
                // The domain falls back to the machine name when the server has none. For a domain
                // "host1", this gives the subject "CN=host1" and the file name BasePath +
                // "host1.pfx", joined without an added separator.
                string lDomain = !string.IsNullOrEmpty(aServer.ServerDomain) ? aServer.ServerDomain : NetUtils.GetMachineName();

                X509Certificate lCert = null;
                // The whole lookup and creation run inside the lock. Concurrent first calls for
                // one domain therefore build only one certificate, and later calls return the
                // cached one.
                if (!sCertificates.TryGetValue(lDomain, out lCert))
                {
                    ApplicationManifest lManifest = ApplicationManifest.Instance;
                    string lSubjectName = "CN=" + lDomain;

                    //Get From store                
                    lCert = ReadFromStore(StoreName.My, lSubjectName) ?? ReadFromStore(StoreName.CertificateAuthority, lSubjectName);

                    // No store held a matching certificate with a private key, so a file, or
                    // failing that a new certificate, is used.
                    if (lCert == null)
                    {
                        //Try reading from file
                        string lCertFilePath = lManifest.BasePath + lDomain + ".pfx";
                        if (File.Exists(lCertFilePath))
                        {
                            byte[] lCertBuffer = FileUtils.ReadFileIntoBuffer(lCertFilePath);
                            lCert = new X509Certificate2(lCertBuffer, CertPassword);
                        }
                        else
                        {
                            //No then create one
                            //Create a certificate ...
                            byte[] lPfx = Certificate.CreateSelfSignCertificatePfx(lSubjectName,
                                (DateTime.Now).Date,
                                (DateTime.Now).AddYears(2).Date,
                                CertPassword);

                            // The self-signed certificate is valid from today's date until the
                            // same date two years later. It is saved to disk only in development
                            // or unit-test runs. Otherwise it lives only in the static cache, so
                            // each new process creates another one.
                            lCert = new X509Certificate2(lPfx, CertPassword);

                            //...and save it to disk, but only in debug or unit-test
                            if (lManifest.IsDevelopment || lManifest.IsUnitTested)
                            {
                                try
                                {
                                    // A failed write is ignored, and the certificate is still
                                    // cached and used for this process.
                                    FileUtils.WriteBufferToFile(lPfx, lCertFilePath);
                                }
                                catch
                                {
                                    //...not existing dir for example
                                }
                            }
                        }
                    }

                    // Nothing in this class removes an entry, so the first certificate found for a
                    // domain is kept for the rest of the process.
                    sCertificates[lDomain] = lCert;
                }

                return lCert;
            }
        }

        public bool AuthenticateServerConnection(AclServer aServer, AclEndpointBase aEndpoint)
        {
            try
            {
                X509Certificate lCert = GetServerCertificate(aServer);
                
                // Passing false for leaveInnerStreamOpen means disposing the SslStream also closes
                // the endpoint's original stream.
                var lStream = new SslStream(aEndpoint.DataStream, false);
                // The server does not request a client certificate and does not check revocation,
                // and it negotiates only the protocols in Protocol.
                lStream.AuthenticateAsServer(lCert, false, Protocol, false);

                // The stream is swapped only after the handshake succeeds, so later reads and
                // writes on the endpoint go through the encrypted stream.
                aEndpoint.DataStream = lStream;
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        public bool AuthenticateClientConnection(AclEndpointBase aEndpoint)
        {
            try
            {
                // The server's certificate is judged by CheckServerCertificate, and no client
                // certificate collection is supplied.
                var lStream = new SslStream(
                    aEndpoint.DataStream,
                    false,
                    new RemoteCertificateValidationCallback(CheckServerCertificate),
                    null);
                lStream.AuthenticateAsClient("talmevia.zz", null, Protocol, false);
                aEndpoint.DataStream = lStream;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private X509Certificate SelectUserCertificate(object aSender, string aTargethost, X509CertificateCollection aLocalcertificates, X509Certificate aRemotecertificate, string[] aAcceptableissuers)
        {
            return null;
        }

        private bool CheckServerCertificate(object aSender,
                                            X509Certificate aCertificate,
                                            X509Chain aChain,
                                            SslPolicyErrors aSslpolicyErrors)
        {
            if ((aSslpolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                foreach (X509ChainStatus status in aChain.ChainStatus)
                {
                }
            }
            return true;
        }
    }
}
