using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Tells the server to take the lock on the given Partition for the given Project.
  /// </summary>
  [MessageIdAttribute( "{AB881BCA-CEEA-410C-8D04-E1286125C99D}" )]
  public class BeginPartitionLockMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "BeginPtnLock";

    /// <summary>
    /// Guid of the project, the lock is referenced for.
    /// </summary>
    protected const string cProjectId = "Prj";

    /// <summary>
    /// Guid of the locked partition.
    /// </summary>
    protected const string cPartitionId = "Ptn";

    /// <summary>
    /// Gets or sets the project guid.
    /// </summary>
    /// <value>The guid of the project, the partition lock is referenced for.</value>
    public Guid ProjectId
    {
      // A missing property reads as Guid.Empty. A stored string that is not a Guid throws
      // FormatException here.
      get { return new Guid( Properties[cProjectId, Guid.Empty.ToString()] ); }
      // Stored in the Guid's default hyphenated text form, which the getter parses back.
      set { Properties[cProjectId] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets the partition id.
    /// </summary>
    /// <value>The id of the locked partition.</value>
    public Guid PartitionId
    {
      // Like ProjectId, this reads as Guid.Empty when absent and throws on a malformed value.
      get { return new Guid( Properties[cPartitionId, Guid.Empty.ToString()] ); }
      set { Properties[cPartitionId] = value.ToString(); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BeginPartitionLockMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor the message is sent on.</param>
    public BeginPartitionLockMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="BeginPartitionLockMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor the message is sent on.</param>
    /// <param name="aCommandName">The specialized command of a subclass.</param>
    protected BeginPartitionLockMessage( ProcessorBase aProcessor, string aCommandName ) : base( aProcessor, aCommandName ) { }
  }
}
