using System;

using AlteTec.Rpc;
using AlteTec.Message;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using Elravo.Utils.Logging;

namespace Elravo.Server.Server.RpcImplementations
{
    /// <summary>
    /// Closes the session's current project and releases what the session holds in it; with no open
    /// project, or with a message other than close, logout or open, it does nothing.
    /// </summary>
    public class CloseProjectImpl : ServerRpcImplementation
    {
        public CloseProjectImpl(RpcImplementation aOther)
            : base(aOther)
        { }

        public CloseProjectImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase DoWork()
        {
            CloseProjectMessage lMsg = mContext.CommandMessage as CloseProjectMessage;
            Project lProject = Session.CurrentProject;
            // Logout and OpenProject close the current project as it is, through a close message of their own.
            if (lMsg == null && lProject != null && (mContext.CommandMessage is LogoutMessage || mContext.CommandMessage is OpenProjectMessage))
            {
                lMsg = new CloseProjectMessage(Aws) { ProjectGuid = lProject.Guid };
            }


            if (lProject != null && lMsg != null)
            {
                // logout is the only command that trims a session down to nothing,
                // shy of disconnecting the client
                if (!(mContext.CommandMessage is LogoutMessage) &&
                    !(mContext.CommandMessage is OpenProjectMessage))
                {
                    // cascade prevention: the RPC client is expect to close the project
                    // before health checking an unknown project
                    // which would get us here, so make sure there is no inconsistency

                    if (lProject.Guid != lMsg.ProjectGuid)
                    {
                        throw new AbortProcessingException(RpcStatusCodes.InvalidState);
                    }
                }

                // clean up reservations of the session
                Aws.LockManager.ReleaseLockReservations(Session);

                // release exclusive mode
                if (lMsg.LeaveExclusiveMode)
                {
                    Aws.LeaveExclusiveMode(mContext, lMsg.ProjectGuid, lMsg.PartitionHash, lMsg.SaveFileVersion);
                    Aws.LockManager.DeleteAllLocks( lMsg.ProjectGuid );
                }

                mPayload.ContentFrags.Add(lProject);

                // notify everyone about the project getting locked, even oneself
                Aws.ProjectsChanged(mContext, lProject.Guid);

                // on update failed, on insert success: client didn't delete everything correctly
                // (a close by logout or open carries no MaxId, so the stored one stays)
                if (mContext.CommandMessage is CloseProjectMessage)
                {
                    Aws.Database.UpdateMaxIdForClient(Session.ClientId, lMsg.MaxId);
                }


                // Partitioning started by this connection is cleared, so an abandoned workflow
                // does not block other admins.
                if (Aws.PartitioningContext != null && Session.ConnectionId== Aws.PartitioningContext.ConnectionId)
                {
                    Aws.PartitioningContext.Clear();
                }

                // Cleared last, because the steps above still read the session's project.
                Session.CurrentProject = null;
            }

            return null;
        }
    }
}
