/*
 * A command message that asks for a project list. Its two options are stored as string properties:
 * IncludeImages as "1" or "0", and ProjectId as a GUID string. The constructor sets IncludeImages
 * to true, so images are requested unless a caller turns them off.
 */
using System;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Data;

namespace Elravo.Server.Shared.Messages
{
    [MessageId("{54483E6A-64BD-4CDF-9DA6-3E018281D1B3}")]
    public class GetProjectListMessage
        : CommandMessage
    {
        public const string CommandName = "GetPrjList";

        private const string cIncludeImages = "IncImg";
        private const string cProjectId     = "Prj";

        public bool IncludeImages
        {
            get { return Properties[cIncludeImages, false]; }
            set { Properties[cIncludeImages] = value ? "1" : "0"; }
        }

        public Guid ProjectId
        {
            // An absent ProjectId reads as Guid.Empty; a stored value that is not a valid GUID
            // string makes the Guid constructor throw here.
            get { return new Guid( Properties[cProjectId, Guid.Empty.ToString()] ); }
            set { Properties[cProjectId] = value.ToString(); }
        }

        public GetProjectListMessage( ProcessorBase aProcessor )
            : base( aProcessor, CommandName )
        {
            IncludeImages = true;
        }
    }
}
