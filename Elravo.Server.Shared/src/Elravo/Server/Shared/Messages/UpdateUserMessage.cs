/*
 * A command message that carries a user row plus CreateNew and NoDowngradeAllowed flags. The flags
 * are stored as "1" or "0" and read as false when absent. The row is read lazily from the "Row"
 * data and written back into it just before serialization, so edits made between those two points
 * are sent.
 */
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Qml;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{20EA089F-10E4-437A-BE88-79EFDFAC2494}")]
    public class UpdateUserMessage : CommandMessage
    {
        public const string CommandName = "UpdUsr";

        private const string cUserRow        = "Row";
        private const string cCreateNew      = "New";
        private const string cNoDowngradeAllowed = "NoDg";

        public bool CreateNew
        {
            get { return Properties[cCreateNew, false]; }
            set { Properties[cCreateNew] = value ? "1" : "0"; }
        }

        public bool NoDowngradeAllowed
        {
            get { return Properties[cNoDowngradeAllowed, false]; }
            set { Properties[cNoDowngradeAllowed] = value ? "1" : "0"; }
        }

        private User mUser;

        public User User
        {
            // The first read builds the user from the "Row" data and caches it, so later reads and
            // edits act on that same object.
            get { return mUser ?? ( mUser = CreateQmlObject<User>( cUserRow ) ); }
            set { mUser = value; }
        }

        public UpdateUserMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }

        public override byte[] GetBytes()
        {
            // Writing the cached or assigned user back here, before base serialization, is what
            // puts changes made through User into the outgoing bytes.
            SetComplexData( User, cUserRow );

            return base.GetBytes();
        }
    }
}
