/*
 * Starts a forced end of all work on a project, for an admin of that project. The request passes
 * checks on rights, session state, the server's partitioning mode and users still working. The
 * handler then builds a token, returns it to the caller in a Token QML element, and sends a
 * ClaimKick event to the project members. It then temporarily disables the project under that
 * token and announces the change.
 */
using System;
using System.Collections.Generic;
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.StaticUtils;
using Elravo.Utils.Qml;
using Elravo.Utils.Logging;

namespace Elravo.Server.Server.RpcImplementations
{
    public class InitiateTerminateAllClaimsImpl : ServerRpcImplementation
    {
        public InitiateTerminateAllClaimsImpl( RpcImplementation aOther )
            : base(aOther)
        { }


        public InitiateTerminateAllClaimsImpl( RequestContext aContext )
            : base(aContext)
        { }



        protected override MessageBase DoWork()
        {

            InitiateTerminateAllClaimsMessage lCmdMessage = mContext.CommandMessage as InitiateTerminateAllClaimsMessage;
            if (lCmdMessage == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent);
            }

            Project lProject = Aws.Database.FindRowByPrimaryKey<Project>( lCmdMessage.ProjectGuid );
            if (lProject == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.ProjectNotFound);
            }

            // Only the Admin right level on this particular project passes; any other level is
            // denied.
            PrimaryRight lRights = Aws.Database.FindPrimaryRight( Session.User, lProject );
            if (lRights.RightLevel != RightLevel.Admin)
            {
                throw new AbortProcessingException(RpcStatusCodes.AccessDenied);
            }

            // not just for sanity checking, like in fullrpc to prevent buggy clients
            if (Session.CurrentProject != null)
            {
                throw new AbortProcessingException( RpcStatusCodes.InvalidState );
            }

            // A partitioning run in the preparing, publishing or either commit mode blocks the
            // kick; any other mode, or no run at all, lets it through.
            if (Aws.PartitioningContext != null)
            {
                PartitioningMode lCurr = Aws.PartitioningContext.CurrentMode;
                if (lCurr == PartitioningMode.EnterPublishingMode || 
                    lCurr == PartitioningMode.CommitPartitioningAndKeepClaims ||
                    lCurr == PartitioningMode.CommitPartitioningAndReleaseClaims ||
                    lCurr == PartitioningMode.PreparePartitioningMode)
                {
                    throw new AbortProcessingException( RpcStatusCodes.InvalidState );
                }

            }

            // Working users stop the request only when the caller has not allowed kicking them.
            if (Aws.GetUsersWorkingOnProject(lCmdMessage.ProjectGuid).Count > 0)
            {
                if (lCmdMessage.AllowKick == false)
                {
                    throw new AbortProcessingException( RpcStatusCodes.UsersWorking );
                }
            }

            // The token has the form "<project guid>_<user guid>_<random string>", with the random
            // part from CreateCryptoString(16). The same value is returned to the caller and
            // handed to TemporaryDisableProject.
            String lToken = String.Format( "{0}_{1}_{2}", lProject.Guid, Session.User.Guid, CryptoUtils.CreateCryptoString( 16 ) );

            mPayload.ContentFrags.Add(
                new QmlElementNode("Token",
                    new string[]
            {
                "Value", lToken
            } ) );

            ClientNotifyEventMessage lEv = new ClientNotifyEventMessage(Aws)
            {
                EventType = ClientNotificationEventType.ClaimKick
            };

            // The delegate clears the current project of each session it is run for, so kicked
            // sessions no longer count the project as open.
            Aws.BroadcastToAllProjectMembers(mContext, lProject.Guid, lEv, true, preActionPerSession: delegate(AwsServerSession aSession) { aSession.CurrentProject = null; });

            // The project is disabled only after the kick event has gone out, and the change is
            // announced last.
            Aws.TemporaryDisableProject(lProject.Guid, Session.User.Guid, lToken);
            Aws.ProjectsChanged( mContext, lProject.Guid, new List<int>() );

            return null;
        }
    }
}
