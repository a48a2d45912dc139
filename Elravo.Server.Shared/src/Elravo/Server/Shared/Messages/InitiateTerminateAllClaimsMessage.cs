using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// This message is used to request the server to initiate a terminate all claims transaction.
  /// </summary>
  [MessageIdAttribute( "{AF01D79C-C2B2-4C66-9922-9D8301B91ADA}" )]
  public class InitiateTerminateAllClaimsMessage : CommandMessage
  {
    /// <summary>
    /// The command this message represents.
    /// </summary>
    public const string CommandName = "InitTermClaim";

    /// <summary>
    /// The guid of the project the claims are terminated for.
    /// </summary>
    private const string cProjectGuid = "Prj";

    /// <summary>
    /// Indicates the flag registered clients as terminatable.
    /// </summary>
    private const string cAllowKick = "Kick";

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
    /// Gets or sets a value indicating whether registered clients may be kicked.
    /// </summary>
    /// <value><c>true</c> if [allow kick]; otherwise, <c>false</c>.</value>
    public bool AllowKick
    {
      // Defaults to false, so registered clients are not kicked unless the flag is sent as "1".
      get { return Properties[cAllowKick, false]; }
      set { Properties[cAllowKick] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InitiateTerminateAllClaimsMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public InitiateTerminateAllClaimsMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
