using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Closes a project. It can also leave exclusive mode, pass a partition hash, request a save file
  /// version, and report the client's highest handed-out id.
  /// </summary>
  [MessageIdAttribute( "{433725EA-306F-40c3-9401-9CF54A7A658C}" )]
  public class CloseProjectMessage : CommandMessage
  {
    /// <summary>
    /// The wire command identifier. The receiving side matches on this text, so it must not change.
    /// </summary>
    public const string CommandName = "ClosePrj";

    private const string cProjectGuid = "Guid";

    private const string cLeaveExclusiveMode = "LEx";

    private const string cPartitionHash = "PH";

    /// <summary>
    /// File version which is used when saving the project to a file via aws. Defaults to 0, which is equal to "default version".
    /// </summary>
    private const string cSaveFileVersion = "SVer";

    /// <summary>
    /// The highest id the client has handed out in the project. Defaults to 0.
    /// </summary>
    private const string cMaxId = "MaxId";

    /// <summary>
    /// Gets or sets the project guid.
    /// </summary>
    /// <value>The project guid.</value>
    public Guid ProjectGuid
    {
      // Reads as Guid.Empty when absent. Malformed text throws FormatException.
      get { return new Guid( Properties[cProjectGuid, Guid.Empty.ToString()] ); }
      set { Properties[cProjectGuid] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether exclusive mode should be quit.
    /// </summary>
    /// <value><c>True</c> if exclusive mode should be quit, otherwise <c>False</c>.</value>
    public bool LeaveExclusiveMode
    {
      get { return Properties[cLeaveExclusiveMode, false]; }
      // Booleans travel as "1" or "0", and the flag reads false when absent.
      set { Properties[cLeaveExclusiveMode] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Gets or sets the partition hash.
    /// </summary>
    /// <value>The partition hash.</value>
    public string PartitionHash
    {
      // Reads as an empty string, not null, when absent.
      get { return Properties[cPartitionHash, string.Empty]; }
      set { Properties[cPartitionHash] = value; }
    }


    /// <summary>
    /// Gets or sets the save file version.
    /// </summary>
    /// <value>The file version this partition should be saved to as file.</value>
    /// <remarks>This is used when the client notices an update of the file format and wants
    /// to update the file as well.</remarks>
    public int SaveFileVersion
    {
      get { return Properties[cSaveFileVersion, 0]; }
      // Absent reads as 0, which the field doc defines as the default file version.
      set { Properties[cSaveFileVersion] = string.Format( "{0}", value ); }
    }

    /// <summary>
    /// Gets or sets the highest id the client has handed out, which the server keeps per client.
    /// </summary>
    /// <value>The highest used id.</value>
    public int MaxId
    {
      // Absent reads as 0.
      get { return Properties[cMaxId, 0]; }
      set { Properties[cMaxId] = string.Format( "{0}", value ); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CloseProjectMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public CloseProjectMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
