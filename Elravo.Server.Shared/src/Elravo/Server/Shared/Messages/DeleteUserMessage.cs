/*
 * Defines a GUID-reference message type that has its own message id and the command name
 * "DelUsrMsg".
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{4ADA6FBB-7DA8-4383-BEC9-14C36DFAEB9D}")]
    public class DeleteUserMessage : GuidReferenceMessage
    {
        public const string CommandName = "DelUsrMsg";

        public DeleteUserMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }
    }
}
