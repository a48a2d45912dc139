/*
 * Deactivates a project as the project-specific step of ProjectChangeBaseImpl. It clears the
 * active flag in the database, sends a ProjectDeactivated event with the acting user's name to the
 * other members, announces the project change and records it in the event log.
 */
using AlteTec.Message;
using AlteTec.Rpc;

using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;

using Elravo.Utils.Qml;

using System;

namespace Elravo.Server.Server.RpcImplementations
{
    public class DeactivateProjectImpl : ProjectChangeBaseImpl
    {
        public DeactivateProjectImpl( RpcImplementation aOther )
            : base(aOther)
        { }

        public DeactivateProjectImpl(RequestContext aContext)
            : base(aContext)
        { }

        protected override MessageBase CustomActions(Project aProject)
        {
            // An inactive project is what DeleteProjectImpl requires before it will delete, so
            // this step must come first.
            Aws.Database.SetProjectActive(aProject.Guid, false);
            ClientNotifyEventMessage lEv = new ClientNotifyEventMessage(base.Context.Processor)
            {
                EventType = ClientNotificationEventType.ProjectDeactivated,
                UserName = Session.User.ToString()
            };
            Aws.BroadcastToAllProjectMembersButMe( base.Context, aProject.Guid, lEv );

            Aws.ProjectsChanged(base.Context, aProject.Guid);

            // record the action in the event log
            Aws.Database.LogEvent(ServerEventType.DeactivateProject, Session.User, null, String.Format("User '{0}' just de-activated project '{1}'.", Session.User.ToString(), aProject.ToString()));

            return null;
        }
    }
}
