/*
 * Defines the partition-lock-ending message type that has its own message id and the command name
 * "CommitPtnLock".
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{2FD9BFFA-3BEA-49fb-95D7-FD2BB8AA9A2A}")]
    public class CommitPartitionLockMessage : EndPartitionLockMessage
    {
        public const string CommandName = "CommitPtnLock";

        public CommitPartitionLockMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }
    }
}
