/*
 * Hosts the server as a Windows service and provides its installer. AwsService hooks the
 * ServiceProgram lifecycle: it marks the application manifest as non-interactive before startup,
 * and its default worker set is one AwsWorker. AwsServiceInstaller is picked up by installer
 * tooling through RunInstaller and registers the service under the constants declared on
 * AwsService, running as LocalSystem.
 */
using System.ComponentModel;
using System.ServiceProcess;
using Elravo.ServiceApi;
using QuataTro.StaticUtils;
using Elravo.Utils;
using Elravo.Utils.Logger;
using Elravo.Utils.StaticUtils;
using Elravo.Server.Server;

namespace Elravo.Server
{
    public class AwsService : ServiceProgram
    {
        #region Constants

        /// <summary>
        /// Used as the service name by the installer and by WorkflowServer to build the manifest
        /// filename "ElravoServer.AppManifest".
        /// </summary>
        public const string AppTechName = "ElravoServer";
        public const string AppDisplayName = "elravo:server";
        public const string AppDescription = "The service host for the elravo server side services";

        #endregion

        #region Construction

        public AwsService(Logger aLogger) : base(aLogger)
        {
        }

        #endregion

        protected override void BeforeServiceStartup()
        {
            // Set before the base call so the base startup already sees the non-interactive flag.
            Elravo.Utils.Manifests.ApplicationManifest.Instance.IsInteractive = false;
            base.BeforeServiceStartup();
        }

        protected override void AddDefaultWorkerSet()
        {
            base.Manager.AddWorker(typeof (AwsWorker), -1);
        }
    }

    [RunInstaller(true)]
    public class AwsServiceInstaller : EasyServiceInstaller
    {
        private IContainer components;

        #region Construction

        public AwsServiceInstaller()
        {
            InitializeComponent();
        }

        #endregion

        public override void SetProperties()
        {
            ServiceName = AwsService.AppTechName;
            ServiceDisplayName = AwsService.AppDisplayName;
            ServiceDescription = AwsService.AppDescription;
            ServiceAccount = ServiceAccount.LocalSystem;
            // The service control manager starts the LanmanWorkstation service before this one.
            Dependencies = new[] {"LanmanWorkstation"};
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose, not from a finalizer pass.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
