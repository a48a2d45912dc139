/*
 * Defines the "GetInfo" command, which adds no properties of its own beyond what CommandMessage
 * provides.
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  [MessageId( "{9A816063-17B2-4D6E-9CC2-ACB23E48EDDF}" )]
  public class GetServerInfoMessage : CommandMessage
  {
    public const string CommandName = "GetInfo";

    public GetServerInfoMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
