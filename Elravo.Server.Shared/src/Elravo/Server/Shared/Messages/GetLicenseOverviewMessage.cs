using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// This command carries no properties. The command name alone requests the license overview.
  /// </summary>
  [MessageIdAttribute( "{39277525-E8FC-4541-8AB8-8A23EE9606A4}" )]
  public class GetLicenseOverviewMessage : CommandMessage
  {
    public const string CommandName = "GetLicOvrView";

    /// <summary>
    /// Initializes a new instance of the <see cref="GetLicenseOverviewMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public GetLicenseOverviewMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
