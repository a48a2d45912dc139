/*
 * Starts the server process. Main wraps the manifest named after AwsService.AppTechName in a
 * launcher, chooses logging from the "con" switch, runs Setup, then reads the manifest singleton
 * and creates the AwsService with the boot logger. Before running the service it points the
 * license connector at the profile path. Outside console mode, if redirect.dat in that path holds
 * a valid RSA signature over the Windows product key data, the profile moves to a "Profile" folder
 * under the base path. Run is followed by TearDown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using QuataTro;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;
using QuataTro.StaticUtils;
using Elravo.Utils;
using Elravo.Utils.Bootstrapping;
using Elravo.Utils.Logger;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;

namespace Elravo.Server
{
    // the "Elravo Server" is nothing but the "Elravo Workflow Service" in a new clothing...
    // so we simply present it to the system as an instance of AwsService
    public class WorkflowServer : ManifestLauncherBase
    {
        #region Application name and technical name

        protected override string ApplicationName
        {
            get { return "Elravo Server"; }
        }

        protected override string ApplicationTechnicalName
        {
            // Matches the service name the installer registers, so launcher and service share one
            // technical name.
            get { return AwsService.AppTechName; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Protected, so Main is where instances are created.
        /// </summary>
        protected WorkflowServer(string[] aArgs, string aManifestFilename) : base(aArgs, aManifestFilename)
        {
        }

        #endregion

        #region Main

        // Main Method
        private static void Main(string[] aArgs)
        {
            // Create setup
            var sw = new WorkflowServer(aArgs, AwsService.AppTechName + ".AppManifest");

            // Console?
            bool useConsole = CommandLineParams.HasSwitch("con");
            // Misc stuff
            sw.DisableNitroLogger = !useConsole;
            // With "con", a file logger is auto-attached and a console logger added; without it,
            // the NitroLogger is disabled.
            NitroLogger.AutoAttachFileLogger = useConsole;
            sw.AddConsoleLogger = useConsole;
            sw.Setup();

            // Get the singleton for the Application Manifest
            ApplicationManifest appManifest = ApplicationManifest.Instance;

            sw.BootLogger.AddEntry(LogEntryType.Debug, "creating service object");
            var ms = new AwsService(sw.BootLogger);
            sw.BootLogger.AddEntry(LogEntryType.Debug, "ApplicationProfilePath: {0}", appManifest.ApplicationProfilePath);

            // The license folder gets the profile path as it is before any redirect below.
            NlsConnector.MajorVersion = "2";
            NlsConnector.LicenseFolder = appManifest.ApplicationProfilePath;

            // The file name is appended directly, so the profile path is expected to end with a
            // separator.
            if (File.Exists(appManifest.ApplicationProfilePath + "redirect.dat"))
            {
                if (!useConsole)
                {
                    try
                    {
                        sw.BootLogger.Info("reading redirect.dat");
                        // The file's bytes are treated as a signature, checked below against the
                        // key ring's public key for the given name.
                        byte[] signature = FileUtils.ReadFileIntoBuffer(appManifest.ApplicationProfilePath + "redirect.dat");
                        byte[] data = GeneralUtils.GetWindowsProductKeyData();

                        RSAParameters publicKey = new RSAParameters();
                        RsaKeyRing.GetPublicKey("talmevia", ref publicKey);

                        if (CryptoUtils.RsaVerifyBytes(data, signature, publicKey))
                        {
                            // Only after a successful check: the profile becomes BasePath\Profile,
                            // "Hosted" is set to "1" and the folder is created. A failed check
                            // leaves the profile unchanged and logs nothing extra.
                            appManifest.ApplicationProfilePath = FileUtils.CleanPath(Path.Combine(appManifest.BasePath, "Profile"));
                            appManifest.CustomProperties.Add("Hosted", "1");
                            Directory.CreateDirectory(appManifest.ApplicationProfilePath);
                            sw.BootLogger.Info("redirecting profile to " + appManifest.ApplicationProfilePath);
                        }
                        sw.BootLogger.Info("storing cached license file in: " + appManifest.ApplicationProfilePath);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading or verifying is logged and startup continues
                        // with the original profile path.
                        sw.BootLogger.DumpException(ex, "Failed to redirect");
                    }
                }
            }

            sw.BootLogger.AddEntry(LogEntryType.Debug, "About to enter 'run' loop of service");
            ms.Run();
            sw.BootLogger.AddEntry(LogEntryType.Debug, "About to 'tear down' the service");
            // Reached once Run returns.
            sw.TearDown();
        }
        #endregion
    }
}
