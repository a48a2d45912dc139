/*
 * Deletes a project that is no longer active, as the project-specific step of
 * ProjectChangeBaseImpl, then announces the change and logs it.
 */
using AlteTec.Message;
using AlteTec.Rpc;

using Elravo.Server.Shared;
using Elravo.Server.Shared.Rows;

using Elravo.Utils.Qml;
using System;


namespace Elravo.Server.Server.RpcImplementations
{
    public class DeleteProjectImpl : ProjectChangeBaseImpl
    {
        public DeleteProjectImpl(RpcImplementation aOther)
            : base(aOther)
        { }

        public DeleteProjectImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase CustomActions( Project aProject )
        {
            // An active project must be deactivated first, through DeactivateProjectImpl.
            if (aProject.Active)
            {
                // can't delete an active project
                throw new AbortProcessingException(RpcStatusCodes.InvalidState);
            }

            Aws.Database.DeleteProject( aProject.Guid );

            // Only the context is passed here, with no project guid, because the project row is
            // already deleted.
            Aws.ProjectsChanged(base.Context);

            // record the action in the event log
            Aws.Database.LogEvent(ServerEventType.DeleteProject, Session.User, null, String.Format("User '{0}' just deleted project '{1}'.", Session.User.ToString(), aProject.ToString()));

            return null;
        }
    }
}
