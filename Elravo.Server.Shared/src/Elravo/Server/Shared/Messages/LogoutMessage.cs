/*
 * Defines a command message that has no payload of its own, only its message id and the command
 * name "Logout".
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{AE8A7F5F-C171-49C5-951F-F774DBFD8953}")]
    public class LogoutMessage
        : CommandMessage
    {
        public const string CommandName = "Logout";

        public LogoutMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }
    }
}
