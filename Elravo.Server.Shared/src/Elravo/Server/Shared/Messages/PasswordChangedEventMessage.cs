/*
 * A command message that carries a user name and a password in the "Un" and "Pw" properties; each
 * reads back as null when it is unset.
 */
using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{1F740394-C4F0-4854-BDDF-8047F8AB5697}")]
    public class PasswordChangedEventMessage : CommandMessage
    {
        public const string CommandName = "PwChgEvent";

        private const string cUserName = "Un";
        private const string cPassword = "Pw";

        public string UserName
        {
            get { return Properties[cUserName, (string)null]; }
            set { Properties[cUserName] = value; }
        }

        public string Password
        {
            get { return Properties[cPassword, (string)null]; }
            set { Properties[cPassword] = value; }
        }

        public PasswordChangedEventMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
            // Priority is set to the zero value of MessagePriority, whichever member that enum
            // defines as zero.
            Priority = default( MessagePriority );
        }
    }
}
