using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Tells the server to move the given project's partitioning workflow to the given mode.
  /// </summary>
  [MessageIdAttribute( "{B28BA2AB-F474-4414-901C-0D7D581FB148}" )]
  public class SetPartitioningModeMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "SetPtnMode";

    private const string cProjectId = "Prj";

    private const string cMode = "Mode";

    private const string cPartData = "PartData";

    /// <summary>
    /// Gets or sets the project guid.
    /// </summary>
    /// <value>The guid of the project being partitioned.</value>
    public Guid ProjectId
    {
      get { return new Guid( Properties[cProjectId, Guid.Empty.ToString()] ); }
      set { Properties[cProjectId] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets the requested mode. Stored as its integer text; an absent mode reads as -1,
    /// which is no mode.
    /// </summary>
    /// <value>The mode.</value>
    public PartitioningMode Mode
    {
      get { return (PartitioningMode)Properties[cMode, -1]; }
      set { Properties[cMode] = string.Format( "{0}", (int)value ); }
    }

    /// <summary>
    /// Gets or sets the partition info of the client (base64 on the wire); <c>null</c> when not sent.
    /// </summary>
    /// <value>The partition data.</value>
    public byte[] PartData
    {
      get
      {
        string lValue = Properties[cPartData, (string)null];
        return lValue != null ? Convert.FromBase64String( lValue ) : null;
      }
      set { Properties[cPartData] = value != null ? Convert.ToBase64String( value ) : null; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SetPartitioningModeMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor the message is sent on.</param>
    public SetPartitioningModeMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
