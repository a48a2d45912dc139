using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Tells the server to save the current data as file and release the lock on the partition.
  /// </summary>
  [MessageIdAttribute( "{F7A2D38D-B13C-45AA-BB5A-82AFB4DC14C4}" )]
  public class PublishPartitionMessage : EndPartitionLockMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public new const string CommandName = "PublishPartition";

    /// <summary>
    /// Initializes a new instance of the <see cref="PublishPartitionMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor the message shall be sent on.</param>
    public PublishPartitionMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
