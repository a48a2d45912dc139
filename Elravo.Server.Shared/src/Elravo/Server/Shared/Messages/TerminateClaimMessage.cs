using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Replies with an OkMessage or a ServerErrorMessage
  /// </summary>
  [MessageId( "{2617DCFA-1E8F-4684-B233-5D0A8F8672DB}" )]
  public class TerminateClaimMessage : EndPartitionLockMessage
  {
    /// <summary>
    /// Shares the EndPartitionLockMessage fields, including HasChanges defaulting to true.
    /// </summary>
    public const string CommandName = "TermClaim";

    public TerminateClaimMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
    }
  }
}
