/*
 * Turns a lock that the session holds on a partition of its open project into a committed claim,
 * then tells the other project members. The message must name the session's current project. A
 * lock is built from the session, partition guid and lock guid, and the lock manager commits it. A
 * Claimed partition state then goes to every member except the sender, followed by the project
 * change notice.
 */
using System;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.FileUtils;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;

namespace Elravo.Server.Server.RpcImplementations
{
    public class CommitPartitionLockImpl : ServerRpcImplementation
    {
        public CommitPartitionLockImpl( RpcImplementation aOther )
            : base(aOther)
        { }


        public CommitPartitionLockImpl( RequestContext aContext )
            : base(aContext)
        { }


        protected override MessageBase DoWork()
        {
            CommitPartitionLockMessage lMsg = mContext.CommandMessage as CommitPartitionLockMessage;
            // Session is checked here because the project check below reads it.
            if (lMsg == null || Session==null)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing, "wrong message or missing session");
            }

            // Without an open project no project matches.
            if (Session.CurrentProject == null || Session.CurrentProject.Guid != lMsg.ProjectGuid)
            {
                throw new AbortProcessingException( RpcStatusCodes.DataInconsistent, 
                    "wrong project");
            }

            Lock lClaim = Aws.LockManager.CreateLock( Session, lMsg.PartitionGuid, lMsg.LockGuid );

            // this will throw, if lockguid isn't from this session
            Aws.LockManager.CommitPartitionLock( Session.CurrentProject, lClaim );

            PartitionStateNotificationMessage lMachineSpecificMsg = new PartitionStateNotificationMessage(Aws)
            {
                Lock = lClaim,
                EventType = PartitionStateType.Claimed
            };

            // The sender is left out of the Claimed notice and learns of the claim only through
            // the ProjectsChanged call that follows.
            Aws.BroadcastToAllProjectMembersButMe(mContext, lClaim.IdProject, lMachineSpecificMsg);
            Aws.ProjectsChanged( mContext, lClaim.IdProject );
            return null;
        }
    }
}
