using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// This message is sent to a server to either lock or unlock a user guid.
  /// </summary>
  [MessageIdAttribute( "{CECDE127-DB2C-4146-8BDB-084B567DE115}" )]
  public class ActivateUserMessage : GuidReferenceMessage
  {
    /// <summary>
    /// 'new' hides the base CommandName, and this value is what goes to the base constructor as the
    /// wire command.
    /// </summary>
    public new const string CommandName = "ActUsrMsg";

    /// <summary>
    /// Initializes a new instance of the <see cref="ActivateUserMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public ActivateUserMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
