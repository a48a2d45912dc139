/*
 * Defines the partition-lock-ending message type that has its own message id and the command name
 * "RevertPtnLock".
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{F9C10844-ADAA-462C-9B9C-D90DE1DC462B}")]
    public class RollbackPartitionLockMessage : EndPartitionLockMessage
    {
        public const string CommandName = "RevertPtnLock";

        public RollbackPartitionLockMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }
    }
}
