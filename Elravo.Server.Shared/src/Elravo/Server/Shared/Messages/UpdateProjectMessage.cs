/*
 * A command message that carries a project row and a CreateNew flag. The row is read lazily from
 * the message's "Row" data and written back into it just before serialization, so edits made
 * between those two points are sent.
 */
using System.Text;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Qml;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{B8561F6D-35C4-4347-932E-260C937D6E20}")]
    public class UpdateProjectMessage : CommandMessage
    {
        public const string CommandName = "UpdPrj";

        private const string cProjectRow = "Row";
        private const string cCreateNew  = "New";

        public bool CreateNew
        {
            get { return Properties[cCreateNew, false]; }
            set { Properties[cCreateNew] = value ? "1" : "0"; }
        }

        private Project mProject;

        public Project Project
        {
            // The first read builds the project from the "Row" data and caches it, so later reads
            // return the same object and edits to it are kept.
            get { return mProject ?? ( mProject = CreateQmlObject<Project>( cProjectRow ) ); }
            set { mProject = value; }
        }

        public UpdateProjectMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
        }

        public override byte[] GetBytes()
        {
            // Storing the cached or assigned project here, before base serialization, is what puts
            // changes made through Project into the bytes.
            SetComplexData( Project, cProjectRow );

            return base.GetBytes();
        }
    }
}
