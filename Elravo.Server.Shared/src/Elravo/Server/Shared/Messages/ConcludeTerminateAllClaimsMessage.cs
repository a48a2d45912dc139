using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// This message represents the client's conclusion to the server, that all clients can be kicked and partitions can be removed.
  /// </summary>
  [MessageIdAttribute( "{9CA61CF4-BD16-4AD2-B0FA-375D5E2A2F09}" )]
  public class ConcludeTerminateAllClaimsMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "ConcTermClaim";

    /// <summary>
    /// The guid of the project the claims are terminated for.
    /// </summary>
    private const string cProjectGuid = "Prj";

    /// <summary>
    /// The token of the transaction.
    /// </summary>
    private const string cToken = "Tk";

    /// <summary>
    /// Indicates whether to commit or cancel the transaction.
    /// </summary>
    private const string cCommit = "Cmt";

    /// <summary>
    /// The list of partitions.
    /// </summary>
    private const string cPartitionList = "PartL";

    /// <summary>
    /// Gets or sets the project guid.
    /// </summary>
    /// <value>The project guid.</value>
    public Guid ProjectGuid
    {
      // Reads as Guid.Empty when absent.
      get { return new Guid( Properties[cProjectGuid, Guid.Empty.ToString()] ); }
      set { Properties[cProjectGuid] = value.ToString(); }
    }

    /// <summary>
    /// Gets or sets the transaction token.
    /// </summary>
    /// <value>The transaction token.</value>
    public string TransactionToken
    {
      // Null when absent.
      get { return Properties[cToken, (string)null]; }
      set { Properties[cToken] = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [commit transaction].
    /// </summary>
    /// <value><c>true</c> if [commit transaction]; otherwise, <c>false</c>.</value>
    public bool CommitTransaction
    {
      // Defaults to false, so a message sent without this flag cancels the transaction instead of
      // committing it.
      get { return Properties[cCommit, false]; }
      set { Properties[cCommit] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Gets or sets the list of partitions.
    /// </summary>
    /// <value>The list of partitions.</value>
    public string PartitionList
    {
      // The list is carried as one opaque string and is null when absent.
      get { return Properties[cPartitionList, (string)null]; }
      set { Properties[cPartitionList] = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:ConcludeTerminateAllClaimsMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public ConcludeTerminateAllClaimsMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }

  }
}
