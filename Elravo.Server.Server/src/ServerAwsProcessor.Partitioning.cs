using System;
using System.Collections.Generic;
using System.Linq;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The processor's part for partitioning: the stored partition infos, the one partitioning
    /// workflow, the projects an admin has disabled to terminate all claims, and the project
    /// members' notifications.
    /// </summary>
    public partial class ServerAwsProcessor
    {
        #region Members

        /// <summary>
        /// The partition info of each project, as last stored.
        /// </summary>
        private readonly Dictionary<Guid, AwsPartitionInfo> mPartitioningInfos = new Dictionary<Guid, AwsPartitionInfo>();

        /// <summary>
        /// Projects disabled by InitTermClaim: project guid, then user guid and token.
        /// </summary>
        private readonly Dictionary<Guid, string> mTemporaryProjectLocks = new Dictionary<Guid, string>();

        #endregion

        #region Partition info

        /// <summary>
        /// The project's partition info, from the PartitioningColoring blob stored under the
        /// project's guid; null while none is stored.
        /// </summary>
        public AwsPartitionInfo GetPartitioningInfo(Guid aProject)
        {
            lock (mPartitioningInfos)
            {
                AwsPartitionInfo lInfo;
                if (!mPartitioningInfos.TryGetValue(aProject, out lInfo))
                {
                    Blob lBlob = Database.FindRowByPrimaryKey<Blob>(aProject);
                    if (lBlob != null && lBlob.BlobType == BlobType.PartitioningColoring && lBlob.BlobData != null)
                    {
                        lInfo = new AwsPartitionInfo(lBlob.BlobData);
                        mPartitioningInfos[aProject] = lInfo;
                    }
                }
                return lInfo;
            }
        }

        /// <summary>
        /// Keeps the info the caller has just stored in the database.
        /// </summary>
        public void SetPartitioningInfo(Guid aProject, AwsPartitionInfo aInfo)
        {
            lock (mPartitioningInfos)
            {
                mPartitioningInfos[aProject] = aInfo;
            }
        }

        #endregion

        #region Partitioning workflow

        /// <summary>
        /// Starts partitioning the session's current project for the session. Returns the logged
        /// in session that already runs it, else null.
        /// </summary>
        public AwsServerSession StartPartitioning(AwsServerSession aSession)
        {
            lock (mPartitioningContext)
            {
                if (mPartitioningContext.Active && mPartitioningContext.ConnectionId != aSession.ConnectionId)
                {
                    AwsServerSession lOther = GetSessions(true).FirstOrDefault(aOther => aOther.ConnectionId == mPartitioningContext.ConnectionId);
                    if (lOther != null)
                    {
                        return lOther;
                    }
                }
                mPartitioningContext.Clear();
                mPartitioningContext.Active = true;
                mPartitioningContext.ConnectionId = aSession.ConnectionId;
                return null;
            }
        }

        /// <summary>
        /// Ends the partitioning the session runs; pending info is dropped.
        /// </summary>
        public void EndPartitioning(AwsServerSession aSession)
        {
            lock (mPartitioningContext)
            {
                if (mPartitioningContext.Active && mPartitioningContext.ConnectionId == aSession.ConnectionId)
                {
                    mPartitioningContext.Clear();
                }
            }
        }

        /// <summary>
        /// Notes the project's last change (its publishing time stamp).
        /// </summary>
        public void UpdateLastChange(Guid aProject)
        {
            Database.UpdateRow("Projects", aProject, new Dictionary<PropertyInfoEx, object>
            {
                { Project.LastPublishingTimeStampProperty, DateTime.UtcNow }
            });
        }

        #endregion

        #region Terminating all claims

        /// <summary>
        /// Makes the project unavailable until the user concludes with the token.
        /// </summary>
        public void TemporaryDisableProject(Guid aProject, Guid aUser, string aToken)
        {
            lock (mTemporaryProjectLocks)
            {
                mTemporaryProjectLocks[aProject] = aUser + "_" + aToken;
            }
        }

        /// <summary>
        /// Makes the project available again; false (nothing changes) unless the user disabled it
        /// with this token.
        /// </summary>
        public bool RemoveTemporaryProjectLock(Guid aProject, Guid aUser, string aToken)
        {
            lock (mTemporaryProjectLocks)
            {
                string lKey;
                if (!mTemporaryProjectLocks.TryGetValue(aProject, out lKey) || lKey != aUser + "_" + aToken)
                {
                    return false;
                }
                return mTemporaryProjectLocks.Remove(aProject);
            }
        }

        private bool IsTemporaryDisabled(Guid aProject)
        {
            lock (mTemporaryProjectLocks)
            {
                return mTemporaryProjectLocks.ContainsKey(aProject);
            }
        }

        #endregion

        #region Project members

        /// <summary>
        /// The logged in sessions that have the project open.
        /// </summary>
        public List<AwsServerSession> GetUsersWorkingOnProject(Guid aProject)
        {
            return GetSessions(true).Where(aSession => aSession.CurrentProject != null && aSession.CurrentProject.Guid == aProject).ToList();
        }

        /// <summary>
        /// Sends the message to the sessions that have the project open, and to the sender when
        /// aIncludeMe is set; preActionPerSession runs on each of them first.
        /// </summary>
        public void BroadcastToAllProjectMembers(RequestContext aContext, Guid aProject, MessageBase aMessage, bool aIncludeMe, Action<AwsServerSession> preActionPerSession)
        {
            List<AwsServerSession> lTargets = GetUsersWorkingOnProject(aProject);
            lTargets.RemoveAll(aSession => aSession.ConnectionId == aContext.SenderId);
            AwsServerSession lSender = aContext.Session as AwsServerSession;
            if (aIncludeMe && lSender != null)
            {
                lTargets.Add(lSender);
            }
            if (preActionPerSession != null)
            {
                lTargets.ForEach(preActionPerSession);
            }
            Broadcast(aMessage, lTargets);
        }

        #endregion
    }
}
