/*
 * Defines the "Dbg" command, whose only payload is an integer InfoCode stored as text under the
 * "IC" key and read back with a default of 0.
 */
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  [MessageId( "{C22CD91B-F471-476F-9EA3-43C4F07AE49E}" )]
  public class DebugMessage : CommandMessage
  {
    public const string CommandName = "Dbg";

    public DebugMessage( ProcessorBase aOwningProcessor )
      : base( aOwningProcessor, CommandName )
    {
    }

    private const string cInfoCode = "IC";

    public int InfoCode
    {
      get { return Properties[cInfoCode, 0]; }
      set { Properties[cInfoCode] = value + ""; }
    }
  }
}
