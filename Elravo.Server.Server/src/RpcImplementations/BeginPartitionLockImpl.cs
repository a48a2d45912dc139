using System;

using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server.RpcImplementations
{
    /// <summary>
    /// Reserves a partition of the session's current project for this session; the answer is the
    /// reservation, whose lock guid CommitPtnLock commits, or with LocksPresent the lock that
    /// blocks the partition.
    /// </summary>
    public class BeginPartitionLockImpl : ServerRpcImplementation
    {
        public BeginPartitionLockImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase DoWork()
        {
            BeginPartitionLockMessage lMsg = mContext.CommandMessage as BeginPartitionLockMessage;
            if (lMsg == null || Session == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing, "wrong message or missing session");
            }

            if (Session.CurrentProject == null || Session.CurrentProject.Guid != lMsg.ProjectId)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent, "wrong project");
            }

            Lock lReservation = Aws.LockManager.CreateLock(Session, lMsg.PartitionId);
            Lock lBlocking = Aws.LockManager.TryLockPartition(lMsg.ProjectId, lReservation);
            if (lBlocking != null)
            {
                // the answer carries the blocking lock, so no exception (it would drop the payload)
                mEnvelope.StatusCode = RpcStatusCodes.LocksPresent;
                mPayload.ContentFrags.Add(lBlocking);
                return null;
            }

            mPayload.ContentFrags.Add(lReservation);
            return null;
        }
    }
}
