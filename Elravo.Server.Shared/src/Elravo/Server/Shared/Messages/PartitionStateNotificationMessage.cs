using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Message used to inform all clients about changes in the lock state of a certain partition.
  /// </summary>
  [MessageIdAttribute( "{8E7E2D24-8AF3-4547-81D5-FA87EE265D8C}" )]
  public class PartitionStateNotificationMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "PSNotify";

    /// <summary>
    /// Short property keys form the wire format, so renaming them breaks compatibility with the
    /// other side.
    /// </summary>
    private const string cType = "Type";
    private const string cLockRow = "Lck";
    private const string cUserName = "User";
    private const string cHasChanges = "Chg";

    /// <summary>
    /// Caches the Lock object so that edits made through the property survive until GetBytes writes
    /// them out.
    /// </summary>
    private Lock mLock;

    /// <summary>
    /// Gets or sets the type of the event.
    /// </summary>
    /// <value>The type of the event.</value>
    public PartitionStateType EventType
    {
      // Stored as integer text. An absent value reads as 0, cast to whatever PartitionStateType
      // member has that value.
      get { return (PartitionStateType)Properties[cType, 0]; }
      set { Properties[cType] = ( (int)value ).ToString(); }
    }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>The name of the user.</value>
    public string UserName
    {
      get { return Properties[cUserName, string.Empty]; }
      set { Properties[cUserName] = value; }
    }

    /// <summary>
    /// Lock data structure
    /// </summary>
    public Lock Lock
    {
      // On first read, the lock is built from the "Lck" data. Later edits go into message data
      // only in GetBytes.
      get { return mLock ?? ( mLock = CreateQmlObject<Lock>( cLockRow ) ); }
      set { mLock = value; }
    }

    /// <summary>
    /// Indicates, if the partition has changes. 
    /// </summary>
    /// <remarks>
    /// This is appropriate after the partition lock has been received to give the caller a hint 
    /// whether the partition is able to create branches. This information is valueless, if EventType 
    /// is set to PublishPartition or LockLost.
    /// </remarks>
    public bool HasChanges
    {
      // Defaults to true both when absent and in the constructor, so a receiver assumes changes
      // unless told otherwise.
      get { return Properties[cHasChanges, true]; }
      set { Properties[cHasChanges] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PartitionStateNotificationMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public PartitionStateNotificationMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
      // Sent as urgent so lock-state changes reach clients ahead of queued normal messages.
      Priority = MessagePriority.Urgent;
      HasChanges = true;
    }

    /// <summary>
    /// Gets the bytes that represent this message.
    /// </summary>
    /// <returns>
    /// Message as array of bytes
    /// </returns>
    public override byte[] GetBytes()
    {
      // The cached lock must be written into the message data before the base serializes;
      // otherwise edits to Lock would be lost.
      SetComplexData( Lock, cLockRow );
      return base.GetBytes();
    }
  }
}
