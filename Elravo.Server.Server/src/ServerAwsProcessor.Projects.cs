using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.ServiceApi;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The processor's part for projects, users and their sessions: who works where, the project
    /// notifications and the internal SVN server's auth files.
    /// </summary>
    public partial class ServerAwsProcessor
    {
        #region Members

        private readonly object mExclusiveLock = new object();
        private readonly LockManager mLockManager = new LockManager();
        private readonly PartitioningContext mPartitioningContext = new PartitioningContext();
        private SvnAuthUpdateJob mSvnAuthUpdateJob;

        #endregion

        #region Properties

        /// <summary>
        /// Held while project lists are built and projects are opened, so both see one state.
        /// </summary>
        public object ExclusiveLock
        {
            get { return mExclusiveLock; }
        }

        public LockManager LockManager
        {
            get { return mLockManager; }
        }

        /// <summary>
        /// The partitioning workflow while one runs (from StartPartitioning to EndPartitioning),
        /// else null.
        /// </summary>
        public PartitioningContext PartitioningContext
        {
            get { return mPartitioningContext.Active ? mPartitioningContext : null; }
        }

        /// <summary>
        /// The worker's scheduler, which runs the SVN auth update.
        /// </summary>
        public JobScheduler Scheduler { get; set; }

        #endregion

        #region Sessions

        /// <summary>
        /// All sessions, or with aOnlyLoggedIn those of logged in users still connected.
        /// </summary>
        public List<AwsServerSession> GetSessions(bool aOnlyLoggedIn)
        {
            lock (mThisLock)
            {
                return mSessions.Values.Cast<AwsServerSession>().Where(aSession => !aOnlyLoggedIn || IsLoggedIn(aSession)).ToList();
            }
        }

        /// <summary>
        /// True when the user has the project open in another session than aSession.
        /// </summary>
        public bool IsProjectAlreadyOpen(User aUser, Project aProject, AwsServerSession aSession)
        {
            return GetSessions(true).Any(aOther => aOther != aSession && aOther.User.Guid == aUser.Guid &&
                aOther.CurrentProject != null && aOther.CurrentProject.Guid == aProject.Guid);
        }

        /// <summary>
        /// One Session node per session: connection, state, user, machine and open project.
        /// </summary>
        public IQmlSerializable GetSessionDump()
        {
            QmlElementNode lDump = new QmlElementNode("Sessions");
            foreach (AwsServerSession lSession in GetSessions(false))
            {
                lDump.AddNode(new QmlElementNode("Session", new string[]
                {
                    "ConnectionId", lSession.ConnectionId.ToString(),
                    "State", lSession.State.ToString(),
                    "Authenticated", lSession.IsAuthenticated.ToString(),
                    "User", lSession.User != null ? lSession.User.LoginName : string.Empty,
                    "Machine", lSession.MachineName ?? string.Empty,
                    "Project", lSession.CurrentProject != null ? lSession.CurrentProject.Guid.ToString() : string.Empty,
                    "RightLevel", lSession.RightLevel.ToString(),
                    "LastActive", lSession.LastActive.ToString("o")
                }));
            }
            return lDump;
        }

        private static bool IsLoggedIn(AwsServerSession aSession)
        {
            return aSession.IsAuthenticated && aSession.User != null && aSession.State != SessionState.OnDeadList;
        }

        #endregion

        #region Projects

        /// <summary>
        /// Fills the values of the project that the database does not store, as the session sees
        /// them.
        /// </summary>
        public void SetCalculatedProjectProperties(AwsServerSession aSession, Project aProject)
        {
            aProject.UsersCurrentlyWorking = GetUsersWorkingOnProject(aProject.Guid).Count;
            aProject.PartitionsCurrentlyClaimed = LockManager.GetLocks(aProject.Guid).Count;
            aProject.RightLevel = Database.FindPrimaryRight(aSession.User, aProject).RightLevel;
            if (aProject.ExclusivelyLocked)
            {
                User lLocker = Database.FindUser(aProject.IdLocker);
                aProject.LockerName = lLocker != null ? lLocker.DisplayName : null;
            }
            if (IsTemporaryDisabled(aProject.Guid))
            {
                aProject.IsAvailable = false;
                aProject.ReasonCode = Project.ReasonCodes.TerminatePending;
            }
        }

        /// <summary>
        /// Ends the exclusive open of the project, keeping the partition hash and file version the
        /// client worked with.
        /// </summary>
        public void LeaveExclusiveMode(RequestContext aContext, Guid aProject, string aPartitionHash, int aSaveFileVersion)
        {
            Database.UpdateRow("Projects", aProject, new Dictionary<PropertyInfoEx, object>
            {
                { Project.ExclusivelyLockedProperty, false },
                { Project.IdLockerProperty, Guid.Empty },
                { Project.ExclusiveLockedAtProperty, null },
                { Project.PartitionHashProperty, aPartitionHash },
                { Project.SaveFileVersionProperty, aSaveFileVersion }
            });
        }

        /// <summary>
        /// Tells every logged in client that the project list changed.
        /// </summary>
        public void ProjectsChanged(RequestContext aContext)
        {
            ProjectsChanged(aContext, Guid.Empty);
        }

        /// <summary>
        /// Tells every logged in client, the sender too, that the project changed.
        /// </summary>
        public void ProjectsChanged(RequestContext aContext, Guid aProject)
        {
            ProjectsChanged(aContext, aProject, null);
        }

        /// <summary>
        /// Tells every logged in client but those on the connections in aSkipConnections that the
        /// project changed.
        /// </summary>
        public void ProjectsChanged(RequestContext aContext, Guid aProject, List<int> aSkipConnections)
        {
            AwsServerSession lSender = aContext.Session as AwsServerSession;
            ClientNotifyEventMessage lMessage = new ClientNotifyEventMessage(this)
            {
                EventType = ClientNotificationEventType.ProjectsChanged,
                GuidRef = aProject,
                UserName = lSender != null && lSender.User != null ? lSender.User.DisplayName : null
            };
            Broadcast(lMessage, GetSessions(true).Where(aSession => aSkipConnections == null || !aSkipConnections.Contains(aSession.ConnectionId)));
        }

        /// <summary>
        /// Sends the message to the other sessions that have the project open.
        /// </summary>
        public void BroadcastToAllProjectMembersButMe(RequestContext aContext, Guid aProject, MessageBase aMessage)
        {
            BroadcastToAllProjectMembers(aContext, aProject, aMessage, false, null);
        }

        private void Broadcast(MessageBase aMessage, IEnumerable<AwsServerSession> aSessions)
        {
            List<int> lTargets = aSessions.Select(aSession => aSession.ConnectionId).ToList();
            if (lTargets.Count > 0)
            {
                MessageSender.BroadcastMessage(aMessage, lTargets);
            }
        }

        #endregion

        #region SVN

        /// <summary>
        /// Has the SVN auth files rewritten on the scheduler's thread.
        /// </summary>
        public void ScheduleSvnAuthUpdate()
        {
            if (Scheduler == null)
            {
                return;
            }
            if (mSvnAuthUpdateJob == null)
            {
                mSvnAuthUpdateJob = new SvnAuthUpdateJob(this);
            }
            mSvnAuthUpdateJob.RunCount = 1;
            mSvnAuthUpdateJob.NextRunTime = DateTime.UtcNow;
            Scheduler.AddJob(mSvnAuthUpdateJob);
        }

        /// <summary>
        /// Reads the internal SVN server from the server properties (SVN.LocalRepositoryUrl: the
        /// repository's folder as a file URL, SVN.RemoteRepositoryUrl: the URL clients use) and
        /// writes the repository's conf/passwd (each active user's login with the stored password
        /// hash, which clients use as SVN password) and conf/svnserve.conf (the realm GetInfo
        /// reports, the server's Guid). Without both properties there is no internal SVN server.
        /// </summary>
        public void UpdateSvnAuthFiles()
        {
            string lLocalUrl = Database.GetServerProperty(ServerProps.SVN.LocalRepositoryUrl);
            string lRemoteUrl = Database.GetServerProperty(ServerProps.SVN.RemoteRepositoryUrl);
            if (string.IsNullOrEmpty(lLocalUrl) || string.IsNullOrEmpty(lRemoteUrl))
            {
                InternalSvnUrl = null;
                InternalSvnRealm = null;
                return;
            }

            PropertyValue lServerGuid = Database.GetPropertyValue(ServerConsts.ServerGuidPropGuid, false);
            string lRealm = lServerGuid != null ? lServerGuid.ValueText : string.Empty;
            string lConf = Path.Combine(new Uri(lLocalUrl).LocalPath, "conf");
            Directory.CreateDirectory(lConf);

            StringBuilder lPasswd = new StringBuilder("[users]\n");
            foreach (User lUser in Database.GetUserList())
            {
                if (lUser.Active && !string.IsNullOrEmpty(lUser.Password))
                {
                    lPasswd.AppendFormat("{0} = {1}\n", lUser.LoginName, lUser.Password);
                }
            }
            File.WriteAllText(Path.Combine(lConf, "passwd"), lPasswd.ToString());
            File.WriteAllText(Path.Combine(lConf, "svnserve.conf"),
                "[general]\nanon-access = none\nauth-access = write\npassword-db = passwd\nrealm = " + lRealm + "\n");

            InternalSvnUrl = lRemoteUrl;
            InternalSvnRealm = lRealm;
        }

        #endregion
    }
}
