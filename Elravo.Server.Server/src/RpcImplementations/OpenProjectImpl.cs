/*
 * Opens a project for the session. It first closes the session's earlier project, then, under
 * Aws.ExclusiveLock, checks in turn that the project exists, is active, the user has some right to
 * it, no claim termination is pending, the user has it open in no other session and no other user
 * holds it exclusively. An exclusive open also needs zero committed partition locks and no logged
 * in session working on it, and is stored in the Projects row. The session then takes the project
 * and right level, the project goes into the answer, and all logged in clients are notified.
 */
using System;
using System.Collections.Generic;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server.RpcImplementations
{
    /// <summary>
    /// Opens a project the user has a right to as the session's current project, exclusively when
    /// asked; the project open before is closed first.
    /// </summary>
    public class OpenProjectImpl : ServerRpcImplementation
    {
        public OpenProjectImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase DoWork()
        {
            OpenProjectMessage lMsg = mContext.CommandMessage as OpenProjectMessage;
            if (lMsg == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing);
            }

            // close the earlier project; its answer is not part of this one
            new CloseProjectImpl(this).IncludePayload();
            mPayload.ContentFrags.Clear();

            // A second open waits here until the first has set its session's project, so its
            // already-open and exclusive checks count that session.
            lock (Aws.ExclusiveLock)
            {
                Project lProject = Aws.Database.FindRowByPrimaryKey<Project>(lMsg.ProjectGuid);
                if (lProject == null)
                {
                    throw new AbortProcessingException(RpcStatusCodes.ProjectNotFound);
                }
                if (!lProject.Active)
                {
                    throw new AbortProcessingException(RpcStatusCodes.ProjectDeactivated);
                }

                PrimaryRight lRight = Aws.Database.FindPrimaryRight(Session.User, lProject);
                if (lRight.RightLevel == RightLevel.NoRight)
                {
                    throw new AbortProcessingException(RpcStatusCodes.AccessDenied);
                }

                // Fills ReasonCode, which is TerminatePending while the project is disabled for
                // terminating all claims, and the exclusive locker's display name read back from
                // IdLocker.
                Aws.SetCalculatedProjectProperties(Session, lProject);
                if (lProject.ReasonCode == Project.ReasonCodes.TerminatePending)
                {
                    mEnvelope.ErrorTags[AwsGlobals.ReasonCode] = AwsGlobals.ReasonTerminatePending;
                    throw new AbortProcessingException(RpcStatusCodes.ProjectUnavailable);
                }
                if (Aws.IsProjectAlreadyOpen(Session.User, lProject, Session))
                {
                    mEnvelope.ErrorTags[AwsGlobals.ReasonCode] = AwsGlobals.ReasonAlreadyOpen;
                    throw new AbortProcessingException(RpcStatusCodes.ProjectAlreadyOpen);
                }
                // The user who holds the exclusive open may reopen the project; anyone else is
                // told the locker's name.
                if (lProject.ExclusivelyLocked && lProject.IdLocker != Session.User.Guid)
                {
                    mEnvelope.ErrorTags[AwsGlobals.ReasonCode] = AwsGlobals.ReasonAlreadyOpenExclusive;
                    mEnvelope.ErrorTags[AwsGlobals.UserName] = lProject.LockerName;
                    throw new AbortProcessingException(RpcStatusCodes.ProjectAlreadyOpenedExclusive);
                }

                if (lMsg.OpenExclusive)
                {
                    // exclusive only while nobody else works in the project and no partition is locked
                    int lLocks = Aws.LockManager.GetLocks(lProject.Guid).Count;
                    // Only committed locks count, not reservations; lUsers counts every logged in
                    // session with the project open, so 0 locks and 1 user already refuses.
                    int lUsers = Aws.GetUsersWorkingOnProject(lProject.Guid).Count;
                    if (lLocks > 0 || lUsers > 0)
                    {
                        mEnvelope.ErrorTags[AwsGlobals.ReasonCode] = AwsGlobals.ReasonLocksOrUsers;
                        mEnvelope.ErrorTags[AwsGlobals.LockCount] = lLocks.ToString();
                        mEnvelope.ErrorTags[AwsGlobals.UserCount] = lUsers.ToString();
                        throw new AbortProcessingException(RpcStatusCodes.CantOpenExclusive);
                    }

                    // LockerName stays on the in-memory project only; later reads derive it from
                    // the stored IdLocker.
                    lProject.ExclusivelyLocked = true;
                    lProject.IdLocker = Session.User.Guid;
                    lProject.ExclusiveLockedAt = Session.MachineName;
                    lProject.LockerName = Session.User.DisplayName;
                    Aws.Database.UpdateRow("Projects", lProject.Guid, new Dictionary<PropertyInfoEx, object>
                    {
                        { Project.ExclusivelyLockedProperty, true },
                        { Project.IdLockerProperty, lProject.IdLocker },
                        { Project.ExclusiveLockedAtProperty, lProject.ExclusiveLockedAt }
                    });
                }

                // Set only after every check has passed, so a refused open assigns no project
                // here.
                Session.CurrentProject = lProject;
                Session.RightLevel = lRight.RightLevel;
                mPayload.ContentFrags.Add(lProject);
            }

            // Runs after the lock is released and reaches all logged in clients, the sender too.
            Aws.ProjectsChanged(mContext, lMsg.ProjectGuid);
            return null;
        }
    }
}
