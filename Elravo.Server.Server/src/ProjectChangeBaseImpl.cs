using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server
{
    /// <summary>
    /// Base of the commands that change one project named by the message's GuidRef: only the
    /// server admin or an admin of the project may, and the project must exist; the derived class
    /// makes the change.
    /// </summary>
    public abstract class ProjectChangeBaseImpl : ServerRpcImplementation
    {
        #region Construction

        protected ProjectChangeBaseImpl(RequestContext aContext)
            : base(aContext)
        {
        }

        protected ProjectChangeBaseImpl(RpcImplementation aOther)
            : base(aOther)
        {
        }

        #endregion

        protected abstract MessageBase CustomActions(Project aProject);

        protected override MessageBase DoWork()
        {
            GuidReferenceMessage lMessage = mContext.CommandMessage as GuidReferenceMessage;
            if (lMessage == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing);
            }

            Project lProject = Aws.Database.FindRowByPrimaryKey<Project>(lMessage.GuidRef);
            if (lProject == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.ProjectNotFound);
            }

            if (!Session.User.IsServerAdmin())
            {
                PrimaryRight lRight = Aws.Database.FindPrimaryRight(Session.User, lProject);
                if (lRight.RightLevel != RightLevel.Admin)
                {
                    throw new AbortProcessingException(RpcStatusCodes.AccessDenied);
                }
            }

            return CustomActions(lProject);
        }
    }
}
