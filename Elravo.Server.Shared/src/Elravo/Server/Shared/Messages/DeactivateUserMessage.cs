/*
 * Defines a GUID-reference message type that has its own message id and the command name
 * "DeaUsrMsg".
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{14DE189C-8B2A-426A-90D5-FE1F5E558FA6}")]
    public class DeactivateUserMessage : GuidReferenceMessage
    {
        public const string CommandName = "DeaUsrMsg";

        public DeactivateUserMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }
    }
}
