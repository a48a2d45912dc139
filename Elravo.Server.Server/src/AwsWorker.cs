using System.Threading;
using AlteTec.Utils;
using Elravo.ServiceApi;
using Elravo.Server.Shared;
using Elravo.Utils.Manifests;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The worker that is the server: it opens the database in the profile folder, builds the
    /// communication stack around the ServerAwsProcessor, listens on the adapter and port the
    /// switches name ("adapter", "listenport", default all adapters and 16707) and schedules the
    /// server's jobs; stopping closes it all again.
    /// </summary>
    public class AwsWorker : BaseWorkerThread
    {
        #region Members

        private static int sInstanceCount;

        private Database.Database mDatabase;
        private AwsManager mManager;

        #endregion

        #region Properties

        /// <summary>
        /// The server's processor, once the worker has started.
        /// </summary>
        public ServerAwsProcessor Aws { get; private set; }

        /// <summary>
        /// The database file, by default in the profile folder.
        /// </summary>
        protected string DatabasePath { get; set; }

        /// <summary>
        /// Where the server listens, as "tcp://adapter:port".
        /// </summary>
        protected string ListenerAddress { get; set; }

        #endregion

        #region Construction

        public AwsWorker()
        {
            DatabasePath = ApplicationManifest.Instance.ApplicationProfilePath + Database.Database.FileName;
            ListenerAddress = string.Format("tcp://{0}:{1}", TcpEndpointHelper.GetAdapterFromCommandLine(), TcpEndpointHelper.GetPortFromCommandLine());
        }

        #endregion

        #region Work

        protected override bool StartWork()
        {
            Logger.Info("Opening database {0}", DatabasePath);
            mDatabase = new Database.Database();
            mDatabase.Open(DatabasePath);

            Aws = new ServerAwsProcessor(mDatabase);
            // every further server in the process needs a name of its own
            int lInstance = Interlocked.Increment(ref sInstanceCount);
            mManager = new AwsManager(lInstance == 1 ? "AwsServer" : "AwsServer" + lInstance);
            mManager.Logger = Logger;
            mManager.AddProcessor(Aws);
            Aws.LoadLicense();

            mManager.CreateServer(null);
            mManager.AddListener(ListenerAddress);
            mManager.Start();
            Logger.Info("Listening on {0}", ListenerAddress);

            Scheduler.AddJob(new LicenseUpdaterJob(Aws));
            Aws.LdapConnector = new LdapConnector(Aws) { Name = LdapConnector.JobName };
            Scheduler.AddJob(Aws.LdapConnector);
            // the SVN auth update also finds the internal SVN server GetInfo reports
            Aws.Scheduler = Scheduler;
            Aws.ScheduleSvnAuthUpdate();
            return true;
        }

        protected override void StopWork()
        {
            if (mManager != null)
            {
                mManager.Dispose();
                mManager = null;
            }
            if (mDatabase != null)
            {
                mDatabase.Close();
                mDatabase = null;
            }
        }

        #endregion
    }
}
