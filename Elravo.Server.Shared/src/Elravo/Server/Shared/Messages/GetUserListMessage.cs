/*
 * Defines the "GetUsrList" command. It carries no properties of its own; only its command name and
 * message ID identify it.
 */
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Utils.Qml;

namespace Elravo.Server.Shared.Messages
{
  [MessageId( "{938F9C93-5CB7-4E4A-99FF-78183E9346B7}" )]
  public class GetUserListMessage : CommandMessage
  {
    public const string CommandName = "GetUsrList";

    public GetUserListMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
