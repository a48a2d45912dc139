/*
 * Defines a terminate-claim message type with its own message id. The second constructor builds a
 * new message from an existing terminate-claim message by copying its processor and its lock,
 * project and partition GUIDs.
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{D23CB6C4-8004-402B-949F-812B63500089}")]
    public class ClientTerminateClaimMessage
        : TerminateClaimMessage
    {
        public const string CommandName = "TermClaim";

        public ClientTerminateClaimMessage( ProcessorBase aProcessor )
            : base( aProcessor )
        {
        }

        public ClientTerminateClaimMessage( TerminateClaimMessage aInitiatorMessage )
            : base( aInitiatorMessage.Processor )
        {
            base.LockGuid = aInitiatorMessage.LockGuid;
            base.ProjectGuid = aInitiatorMessage.ProjectGuid;
            base.PartitionGuid = aInitiatorMessage.PartitionGuid;
        }
    }
}
