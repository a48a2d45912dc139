using System;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// Opens a project by Guid, optionally in exclusive mode. CloseProjectMessage has a flag for
  /// leaving that mode.
  /// </summary>
  [MessageIdAttribute( "{B69A0C73-87F3-4289-88AA-159F824E8395}" )]
  public class OpenProjectMessage : CommandMessage
  {
    public const string CommandName = "OpenPrj";

    private const string cProjectGuid = "Guid";

    private const string cExclusive = "Exc";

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
    /// Gets or sets a value indicating whether project is opened in exclusive mode.
    /// </summary>
    /// <value><c>True</c> if project is opened in exclusive mode, otherwise <c>False</c>.</value>
    public bool OpenExclusive
    {
      // Reads false unless sent as "1".
      get { return Properties[cExclusive, false]; }
      set { Properties[cExclusive] = value ? "1" : "0"; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OpenProjectMessage"/> class.
    /// </summary>
    /// <param name="aProcessor">The processor.</param>
    public OpenProjectMessage( ProcessorBase aProcessor ) : base( aProcessor, CommandName ) { }
  }
}
