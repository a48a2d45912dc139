using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;
using AlteTec.Rpc;
using Elravo.Server.Server.RpcImplementations;
using Elravo.Server.Shared.Messages;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The server's RPC processor (the "AwsServer" of the command implementations): it holds the
    /// database, the licence and the sessions, answers the registered commands and sends the
    /// broadcasts. Clients talk to it through a processor of the same name.
    /// </summary>
    public partial class ServerAwsProcessor : RpcProcessorBase
    {
        #region Constants

        public const string ProcessorName = "AwsProcessor";

        /// <summary>
        /// The cached licence file in NlsConnector.LicenseFolder.
        /// </summary>
        public const string LicenseFileName = "ElravoServer.lic";

        #endregion

        #region Properties

        public Database.Database Database { get; private set; }

        /// <summary>
        /// The server's licence; null while no valid licence is loaded.
        /// </summary>
        public LicenseManifest LicenseManifest { get; set; }

        /// <summary>
        /// The newest versions the licence server announced; null until it announced any.
        /// </summary>
        public QuataTro.VersionInfo.VersionInfo LatestVersionInfo { get; set; }

        /// <summary>
        /// The internal SVN server; none is configured while InternalSvnUrl is empty.
        /// </summary>
        public string InternalSvnUrl { get; set; }
        public string InternalSvnRealm { get; set; }

        public bool InternalSvnAvailable
        {
            get { return !string.IsNullOrEmpty(InternalSvnUrl); }
        }

        /// <summary>
        /// The worker's LDAP sync job, which checks the passwords of directory accounts.
        /// </summary>
        public LdapConnector LdapConnector { get; set; }

        #endregion

        #region Construction

        public ServerAwsProcessor(Database.Database aDatabase)
            : base(ProcessorName, null)
        {
            Database = aDatabase;
            RegisterHandlers();
            // the messages the server sends on its own
            RegisterMessage(typeof(LicenseServerResponeNotificationMessage));
            RegisterMessage(typeof(ClientNotifyEventMessage));
            RegisterMessage(typeof(PartitionStateNotificationMessage));
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Every command the server answers, under its message's command name. Login and GetInfo
        /// need only a session, all others a login.
        /// </summary>
        private void RegisterHandlers()
        {
            RegisterRequestHandler(new CommandInfo(GetServerInfoMessage.CommandName, ctx => new GetServerInfoImpl(ctx).Execute(), CommandAvailability.Session, typeof(GetServerInfoMessage)));
            RegisterRequestHandler(new CommandInfo(LoginMessage.CommandName, ctx => new LoginImpl(ctx).Execute(), CommandAvailability.Session, typeof(LoginMessage)));
            RegisterRequestHandler(new CommandInfo(LogoutMessage.CommandName, ctx => new LogoutImpl(ctx).Execute(), typeof(LogoutMessage)));
            RegisterRequestHandler(new CommandInfo(GetProjectListMessage.CommandName, ctx => new GetProjectListImpl(ctx).Execute(), typeof(GetProjectListMessage)));
            RegisterRequestHandler(new CommandInfo(GetProjectInfoMessage.CommandName, ctx => new GetProjectInfoImpl(ctx).Execute(), typeof(GetProjectInfoMessage)));
            RegisterRequestHandler(new CommandInfo(GetUserListMessage.CommandName, ctx => new GetUserListImpl(ctx).Execute(), typeof(GetUserListMessage)));
            RegisterRequestHandler(new CommandInfo(ChangePasswordMessage.CommandName, ctx => new ChangePasswordImpl(ctx).Execute(), typeof(ChangePasswordMessage)));
            RegisterRequestHandler(new CommandInfo(OpenProjectMessage.CommandName, ctx => new OpenProjectImpl(ctx).Execute(), typeof(OpenProjectMessage)));
            RegisterRequestHandler(new CommandInfo(CloseProjectMessage.CommandName, ctx => new CloseProjectImpl(ctx).Execute(), typeof(CloseProjectMessage)));
            RegisterRequestHandler(new CommandInfo(DeactivateProjectMessage.CommandName, ctx => new DeactivateProjectImpl(ctx).Execute(), typeof(DeactivateProjectMessage)));
            RegisterRequestHandler(new CommandInfo(DeleteProjectMessage.CommandName, ctx => new DeleteProjectImpl(ctx).Execute(), typeof(DeleteProjectMessage)));
            RegisterRequestHandler(new CommandInfo(DebugMessage.CommandName, ctx => new DebugInfoImpl(ctx).Execute(), typeof(DebugMessage)));
            RegisterRequestHandler(new CommandInfo(BeginPartitionLockMessage.CommandName, ctx => new BeginPartitionLockImpl(ctx).Execute(), typeof(BeginPartitionLockMessage)));
            RegisterRequestHandler(new CommandInfo(CommitPartitionLockMessage.CommandName, ctx => new CommitPartitionLockImpl(ctx).Execute(), typeof(CommitPartitionLockMessage)));
            RegisterRequestHandler(new CommandInfo(InitiateTerminateAllClaimsMessage.CommandName, ctx => new InitiateTerminateAllClaimsImpl(ctx).Execute(), typeof(InitiateTerminateAllClaimsMessage)));
            RegisterRequestHandler(new CommandInfo(ConcludeTerminateAllClaimsMessage.CommandName, ctx => new ConcludeTerminateAllClaimsImpl(ctx).Execute(), typeof(ConcludeTerminateAllClaimsMessage)));
            RegisterRequestHandler(new CommandInfo(SetPartitioningModeMessage.CommandName, ctx => new SetPartitioningModeImpl(ctx).Execute(), typeof(SetPartitioningModeMessage)));
            RegisterRequestHandler(new CommandInfo(RequestBlobMessage.CommandName, ctx => new RequestBlobImpl(ctx).Execute(), typeof(RequestBlobMessage)));
        }

        #endregion

        #region Sessions

        protected override Session CreateSession()
        {
            return new AwsServerSession();
        }

        /// <summary>
        /// The sessions the filter accepts, without the given session when aExcludeSession is set.
        /// </summary>
        public List<AwsServerSession> GetFilteredSessionList(Func<AwsServerSession, object, bool> aFilter, object aContextObject, AwsServerSession aSession, bool aExcludeSession)
        {
            return GetSessions(false).Where(aOther => (!aExcludeSession || aOther != aSession) && aFilter(aOther, aContextObject)).ToList();
        }

        /// <summary>
        /// Sends the message to every connected client except the sender of the request.
        /// </summary>
        public void BroadcastToAllButMe(RequestContext aContext, MessageBase aMessage)
        {
            Broadcast(aMessage, GetSessions(false).Where(aSession => aSession.ConnectionId != aContext.SenderId));
        }

        #endregion

        #region Licences

        /// <summary>
        /// Loads the cached licence from the licence folder. Without a file, or with one that fails
        /// verification, the server stays unlicensed: only the server admin can log in.
        /// </summary>
        public void LoadLicense()
        {
            LicenseManifest = null;
            string lFile = NlsConnector.LicenseFolder != null ? Path.Combine(NlsConnector.LicenseFolder, LicenseFileName) : null;
            if (lFile != null && File.Exists(lFile))
            {
                LicenseManifest = LicenseReader.ReadLicenseFromFile(lFile);
            }
            if (LicenseManifest == null)
            {
                Logger.Warning("No valid licence in {0}: the server runs unlicensed, only the server admin can log in", lFile ?? "(no licence folder)");
            }
        }

        /// <summary>
        /// Tells the client (a server admin) the state of the server's licence.
        /// </summary>
        public void PushLicenseInfo(int aConnectionId)
        {
            LicenseServerResponeNotificationMessage lMessage = new LicenseServerResponeNotificationMessage(this);
            lMessage.NlsStatusCode = LicenseManifest != null ? NlsStatusCodes.InfoPresent : NlsStatusCodes.Unregistered;
            MessageSender.PostMessage(lMessage, aConnectionId);
        }

        /// <summary>
        /// The number of the licence the server's licence holds.
        /// </summary>
        public int GetCurrentNumberOfLicenses(Guid aLicense)
        {
            LicenseManifest lManifest = LicenseManifest;
            return lManifest != null ? lManifest.Licenses.Count(aEntry => aEntry.Id == aLicense) : 0;
        }

        /// <summary>
        /// The number of users the licence is given to.
        /// </summary>
        public int GetNumberOfUsedLicenses(Guid aLicense)
        {
            return Database.CountUserLicenses(aLicense);
        }

        /// <summary>
        /// False when more users hold the licence than the server's licence allows.
        /// </summary>
        public bool LicenseCountsValid(Guid aLicense)
        {
            return GetNumberOfUsedLicenses(aLicense) <= GetCurrentNumberOfLicenses(aLicense);
        }

        #endregion
    }
}
